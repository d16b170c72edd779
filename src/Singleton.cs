using UnityEngine;
using Telmeno;

public class Singleton : MonoBehaviour
{
		static Object instance = null;
		void Awake(){
		// check if this instance is the first called one
		if (instance == null)
		{
			Debug.Log("Singleton GameObject[" + gameObject.name + "] first instanced in Scene[" + Application.loadedLevelName + "]");
			
			//calling this function is most important,
			//  and MUST be made in the most top level gameObject
			instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			Debug.Log("Singleton GameObject[" + gameObject.name + "] already instanced, destroy it in Scene[" + Application.loadedLevelName + "]");
			// Destroys the whole GameObject, so a later duplicate goes away together with its
			// children.
			Destroy(gameObject);
		}
	}

}

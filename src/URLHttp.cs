/*
 * Wraps one WWW request, created in the constructor, with two coroutines that log its progress and
 * outcome.
 */
using UnityEngine; 
using System.Collections; 

public class URLHttp 
{ 

	private MonoBehaviour __unity; 
	public WWW www;

    public URLHttp(string url, byte[] data, Hashtable header) {
        www = new WWW(url, data, header);
    }

	public IEnumerator Load()	{ 
		Debug.Log("Start loading : " + www.url); 
		if (www.error != null)	{ 
			Debug.LogError("Loading error : " + www.url + "\n" + www.error); 
		} else { 
			Debug.Log("End loading : " + www.url); 
		}
        yield return www;


	} 

	public IEnumerator LoadWithTip(string resourcesName){ 

		Debug.Log("Start loading : " + www.url); 
		// Polls once per frame until the download finishes, then logs success or the error.
		while (!www.isDone) 
		{ 
			Debug.Log("Start loading bytes: " + www.bytes); 
			yield return 1; 
		} 
		if (www.error != null) 
		{ 
			Debug.LogError("Loading error : " + www.url + "\n" + www.error); 
		} else { 
			Debug.Log("End loading : " + www.url); 
		} 

	} 
}

/*
 * Listens for the "PressStart-Play" event from Awake until OnDestroy. Its handler only returns
 * true.
 */
namespace Telmeno
{
    using com.telrovan.net;
    using com.telrovan.iosGameCenter;
	public class EventToServerSessionMgr : UnityEngine.MonoBehaviour
    {
		public EventToServerSessionMgr ()
		{
		}

		// Use this for initialization
		void Start ()
		{
			
		}
		
		// Update is called once per frame
		void Update ()
		{
            
			
		}

		void Awake(){
			EventManager.AddEventListener(null,"PressStart-Play",OnPressStart);
			
		}
		/// <summary>
		/// Removes the handler that Awake added, so a destroyed instance is no longer called for
		/// the event.
		/// </summary>
		void OnDestroy(){
			EventManager.RemoveEventListener(null,"PressStart-Play",OnPressStart);
			
		}
		bool OnPressStart(string eventID, UnityEngine.Object origSource,
                          bool paramBool, string paramString, object[] paramEX){
			return true;
		}
    }
}

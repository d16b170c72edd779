/*
 * Hooks a load screen into the "LoadScreen" EventStateMachine and mirrors its Loading state into a
 * static flag. StartLoading registers the state callbacks and a LoadScreenIsLoading query, and
 * StopLoading removes them. Pooled instances re-run this pair on the RiseComplete and
 * SinkIntoRecyclePool events, because Start and OnDestroy do not run again when a pooled object is
 * reused.
 */
using UnityEngine;

namespace Telmeno
{
	public class APLoadScreen : MonoBehaviour {
		
		/// <summary>
		/// This is static, so it is shared by every instance. Loading_OnEnter and Loading_OnLeave
		/// set it, and StartLoading resets it.
		/// </summary>
		public static bool isLoading = false;
		
		private EventStateMachine stateMachine;
		/// <summary>
		/// OnCheck sets this when it is handed the LoadScreen.Close state. From then on,
		/// Loading_OnUpdate broadcasts LoadScreen.Close on every update until EventRiseComplete
		/// clears it.
		/// </summary>
		private bool isCallClose = false;
		
		private bool IsLoading(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
			
			if(stateMachine != null)
			{
				EventState state = stateMachine.GetCurrentState();
				// The result is true for any current state whose name contains "Loading", not only
				// the exact Loading state.
				return state.stateName.IndexOf("Loading") >= 0;
			}
			return false;
		}
		
		private void Awake() {
			// Only recycle-pool items listen for pool events. Other instances register once in
			// Start and unregister in OnDestroy.
			if(gameObject != null &&RecyclePool.IsRecycleItem(gameObject.name))
			{
				EventManager.AddEventListener(gameObject, "RiseComplete", EventRiseComplete);
				EventManager.AddEventListener(gameObject, "SinkIntoRecyclePool", EventSinkIntoRecyclePool);
			}
		}
		
		// Use this for initialization
		void Start () {
			StartLoading();
		}
		
		private bool OnCheck(object a, object b) {
			EventState state = b as EventState;
			if(state != null && state.stateName == "LoadScreen.Close" )
			{
				isCallClose = true;
			}			
			// Besides latching the close request, this always returns true for both the Enter and
			// Loading states.
			return true;
		}
		
		private void Loading_OnUpdate(object a) {
			
			if(isCallClose)
			{
				EventManager.Broadcast("LoadScreen.Close", this, true, string.Empty, null, Vector2.one);
			}
		}
		
		private void Loading_OnEnter(object a, object b) {
			print("enter Loading");
			
			isLoading = true;
		}
		
		private void Loading_OnLeave(object a, object b) {
			print("leave Loading");
			
			isLoading = false;
		}
		
		private void OnDestroy() {
			StopLoading();
			
			EventManager.RemoveEventListener(gameObject, "RiseComplete", EventRiseComplete);
			EventManager.RemoveEventListener(gameObject, "SinkIntoRecyclePool", EventSinkIntoRecyclePool);
		}
		
		private void StartLoading() {
			isLoading = false;
			
			EventManager.AddEventListener(gameObject, "LoadScreenIsLoading", IsLoading);
			
			stateMachine = EventStateMachine.Get("LoadScreen");
			if(stateMachine != null)
			{
				stateMachine.RegisterOnCheck("Enter", OnCheck);
				stateMachine.RegisterOnCheck("Loading", OnCheck);
				
				stateMachine.RegisterOnUpdate("Loading", Loading_OnUpdate);
				stateMachine.RegisterOnEnter("Loading", Loading_OnEnter);
				stateMachine.RegisterOnLeave("Loading", Loading_OnLeave);
			}
		}
		
		private void StopLoading() {
			EventManager.RemoveEventListener(gameObject, "LoadScreenIsLoading", IsLoading);

			// The name of the current state is printed only when a state exists.
			EventState state = stateMachine != null ? stateMachine.GetCurrentState() : null;
			if(state != null)
				print(state.stateName);
			
			if(stateMachine != null)
			{
				stateMachine.UnregisterOnCheck("Enter", OnCheck);
				stateMachine.UnregisterOnCheck("Loading", OnCheck);
				
				stateMachine.UnregisterOnUpdate("Loading", Loading_OnUpdate);	
				stateMachine.UnregisterOnEnter("Loading", Loading_OnEnter);		
				stateMachine.UnregisterOnLeave("Loading", Loading_OnLeave);	
			}
			
		}
		
		private bool EventRiseComplete(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {

			// Pool events are broadcast with the item's name in paramString, so each instance
			// reacts only to its own object.
			if(gameObject != null && paramString == gameObject.name)
			{
				// The flag is cleared before re-registering, so a reused screen does not carry
				// over a close request from its previous use.
				isCallClose = false;
				StartLoading();
			}
			return true;
		}
		
		private bool EventSinkIntoRecyclePool(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
			
			if(gameObject != null && paramString == gameObject.name)
			{
				StopLoading();
			}
			return true;
		}
	}
}

/*
 * Checks the basic EventManager contract with an EventToEnable listener: a matching Broadcast
 * reaches it and returns true, an unrelated id changes nothing, SendObjectEvent to its object
 * reaches it with the event's bool, and a destroyed listener hears nothing.
 */
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class EventSystemTests : GameTest
	{
		[Fact]
		public void ListeningComponentReactsToBroadcastAndObjectEvent()
		{
			GameObject target = new GameObject("Target");
			Collider collider = target.AddComponent<BoxCollider>();
			EventToEnable listener = Make<EventToEnable>("Switch", l =>
			{
				l.m_eventID = "TurnOff";
				l.setActive = false;
				l.targetComp = new Component[] { collider };
			});

			Assert.True(EventManager.Broadcast("TurnOff", null));
			Assert.False(collider.enabled);

			collider.enabled = true;
			listener.setActive = true;
			EventManager.Broadcast("SomethingElse", null);
			Assert.True(collider.enabled);

			listener.useParamBool = true;
			EventManager.SendObjectEvent(listener.gameObject, "TurnOff", null, false);
			Assert.False(collider.enabled);
		}

		[Fact]
		public void DestroyedListenerHearsNothing()
		{
			Collider collider = new GameObject("Target").AddComponent<BoxCollider>();
			EventToEnable listener = Make<EventToEnable>("Switch", l =>
			{
				l.m_eventID = "TurnOff";
				l.setActive = false;
				l.targetComp = new Component[] { collider };
			});
			// The destroy finishes at the end of the frame, so Frame runs before the broadcast
			// that must go unheard.
			Object.Destroy(listener.gameObject);
			EngineLoop.Frame();

			EventManager.Broadcast("TurnOff", null);
			Assert.True(collider.enabled);
		}
	}
}

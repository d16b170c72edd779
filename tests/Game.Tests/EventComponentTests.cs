/*
 * Exercises the components that turn EventManager messages into actions: each test builds
 * listeners with Make, or with AddComponent followed by ForceRegister, fires Broadcast or
 * SendObjectEvent carrying a bool and a string, then checks the targets' state. EngineLoop steps
 * frames wherever the effect is spread over time, such as destroys, fades, camera glides and
 * animations. Messages that a component relays onward are caught by UIKit.Listen as "bool:string"
 * entries, so the tests can assert both their count and their parameters.
 */
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class EventComponentTests : GameTest
	{
		[Fact]
		public void EventToEventRelaysToEveryoneOrOnlyToItsTargets()
		{
			Collider mine = new GameObject("Mine").AddComponent<BoxCollider>();
			Collider other = new GameObject("Other").AddComponent<BoxCollider>();
			// Target and Bystander both listen for "Poke" and each turns off its own collider, so
			// the test can tell a targeted relay from a broadcast.
			EventToEnable target = Make<EventToEnable>("Target", l => { l.m_eventID = "Poke"; l.setActive = false; l.targetComp = new Component[] { mine }; });
			Make<EventToEnable>("Bystander", l => { l.m_eventID = "Poke"; l.setActive = false; l.targetComp = new Component[] { other }; });
			List<string> relayed = UIKit.Listen("Relayed");
			Make<EventToEvent>("Relay", r =>
			{
				r.m_eventID = "Go";
				// The relay broadcasts "Relayed" but sends "Poke" only to target's object, so
				// afterwards mine is disabled while other stays enabled.
				r.eventOnEvent = UIKit.Events(UIKit.Element("Relayed"), UIKit.Element("Poke", target));
			});
			// This relay fires only when the incoming string equals ParamString: "Red" is dropped
			// and "Blue" raises relayed from 1 to 2.
			Make<EventToEventWithParamString>("Filter", r =>
			{
				r.m_eventID = "Pick";
				r.ParamString = "Blue";
				r.eventOnEvent = UIKit.Events(UIKit.Element("Relayed"));
			});

			// The relayed entry reads "True:", so the element's own parameters are sent, not the
			// incoming false and "ignored".
			EventManager.Broadcast("Go", null, false, "ignored");
			Assert.Equal(new[] { "True:" }, relayed);
			Assert.False(mine.enabled);
			Assert.True(other.enabled);

			EventManager.Broadcast("Pick", null, true, "Red");
			Assert.Single(relayed);
			EventManager.Broadcast("Pick", null, true, "Blue");
			Assert.Equal(2, relayed.Count);
		}

		[Fact]
		public void ObjectOnlyListenerHearsEventsSentToItsObjectButNoBroadcast()
		{
			Collider col = new GameObject("Door").AddComponent<BoxCollider>();
			EventToEnable listener = Make<EventToEnable>("Switch", l =>
			{
				l.m_eventID = "Open";
				// m_onlyObjectEvent makes the listener deaf to broadcasts, and useParamBool makes
				// its targets follow the event's bool instead of setActive.
				l.m_onlyObjectEvent = true;
				l.useParamBool = true;
				l.targetComp = new Component[] { col };
			});

			// The broadcast is ignored, so col stays enabled even though the bool is false.
			EventManager.Broadcast("Open", null, false, string.Empty);
			Assert.True(col.enabled);
			EventManager.SendObjectEvent(listener.gameObject, "Open", null, false);
			Assert.False(col.enabled);

			// An object event also reaches the listeners on the object's children.
			EventToEnable child = Make<EventToEnable>("Latch", l =>
			{
				l.m_eventID = "Open";
				l.m_onlyObjectEvent = true;
				l.setActive = false;
				l.targetComp = new Component[] { listener };
			});
			// With the listener as its parent, an object event sent to listener's object also
			// reaches child.
			child.transform.parent = listener.transform;
			// With true, listener enables col through useParamBool, while child disables the
			// listener component through setActive false, which ignores the bool.
			EventManager.SendObjectEvent(listener.gameObject, "Open", null, true);
			Assert.True(col.enabled);
			Assert.False(listener.enabled);
		}

		[Fact]
		public void EventToDestroyRemovesItsTargetsAndItselfButSinksPooledPanels()
		{
			// The panel comes out of RecyclePool, and the test expects EventToDestroy to hand it
			// back to the pool shrunk to zero scale rather than destroy it.
			GameObject pooledPrefab = UIKit.Prefab("Prefabs/UI/ShopPanel");
			pooledPrefab.AddComponent<QuickPanel>().m_eventID = "DestroyShopPanel";
			GameObject pooled = RecyclePool.GetItem(pooledPrefab);
			GameObject crate = new GameObject("Crate");
			Collider lid = new GameObject("Box").AddComponent<BoxCollider>();
			EventToDestroy destroyer = Make<EventToDestroy>("Destroyer", d =>
			{
				d.m_eventID = "Clear";
				d.destroySelf = true;
				// The null entry sits between two real targets, and both crate and pooled are
				// still handled, so a hole in the list does not stop the rest.
				d.destroyTargetList = new GameObject[] { crate, null, pooled };
				d.destroyCompList = new Component[] { lid };
			});

			EventManager.Broadcast("Clear", null, true, string.Empty);
			// Object.Destroy takes effect at the end of the frame, hence the Frame before the null
			// checks.
			EngineLoop.Frame();
			Assert.True(crate == null);
			Assert.True(lid == null);
			// Only the BoxCollider listed in destroyCompList is removed; the Box object that held
			// it remains.
			Assert.NotNull(GameObject.Find("Box"));
			Assert.True(destroyer == null);
			Assert.True(pooled != null);
			Assert.True(RecyclePool.InRecyclePool(pooled.name));
			Assert.Equal(Vector3.zero, pooled.transform.localScale);
		}

		[Fact]
		public void EventToAttachMovesTheChildUnderTheParentKeepingItsPlace()
		{
			GameObject hand = new GameObject("Hand");
			hand.transform.position = new Vector3(5, 0, 0);
			GameObject broom = new GameObject("Broom");
			broom.transform.position = new Vector3(6, 1, 0);
			Make<EventToAttach>("Grab", a => { a.m_eventID = "Grab"; a.parent = hand; a.child = broom; });

			EventManager.Broadcast("Grab", null, true, string.Empty);
			Assert.Same(hand.transform, broom.transform.parent);
			// Reparenting keeps the world position (6,1,0), so the local position becomes its
			// offset from hand at (5,0,0), which is (1,1,0).
			Assert.Equal(new Vector3(6, 1, 0), broom.transform.position);
			Assert.Equal(new Vector3(1, 1, 0), broom.transform.localPosition);
		}

		[Fact]
		public void EventToPauseHoldsAndReleasesItsOwnPauseFlag()
		{
			// GamePause follows the event's bool, while Resume always releases the "Game" flag
			// whatever bool it gets.
			Make<EventToPause>("GamePause", p => { p.m_eventID = "GamePause"; p.pauseFlag = "Game"; p.useParamBool = true; });
			Make<EventToPause>("Resume", p => { p.m_eventID = "Resume"; p.pauseFlag = "Game"; p.setPause = false; });

			EventManager.Broadcast("GamePause", null, true, string.Empty);
			Assert.True(TimeManager.IsPausedBy("Game"));
			// A held pause flag sets Time.timeScale to 0, and releasing the last flag sets it back
			// to 1.
			Assert.Equal(0f, Time.timeScale);
			EventManager.Broadcast("GamePause", null, false, string.Empty);
			Assert.False(TimeManager.IsPaused());
			Assert.Equal(1f, Time.timeScale);

			EventManager.Broadcast("GamePause", null, true, string.Empty);
			EventManager.Broadcast("Resume", null, true, string.Empty);
			Assert.False(TimeManager.IsPausedBy("Game"));
		}

		[Fact]
		public void EventToAudioPlaysPausesAndStopsItsSource()
		{
			AudioSource source = new GameObject("Bell").AddComponent<AudioSource>();
			source.clip = new AudioClip();
			EventToAudio onBell = source.gameObject.AddComponent<EventToAudio>();
			onBell.m_eventID = "Ring";
			onBell.useParamBool = true;
			// With useParamBool, true plays the source and false applies the chosen action, which
			// is Pause here.
			onBell.action = EventToAudio.PlayAction.Pause;
			// A component added by AddComponent is registered by hand before the first broadcast.
			onBell.ForceRegister();

			EventManager.Broadcast("Ring", null, true, string.Empty);
			Assert.True(source.isPlaying);
			EventManager.Broadcast("Ring", null, false, string.Empty);
			Assert.False(source.isPlaying);

			// Stop when asked for anything but a pause; the extra clip plays over the source.
			onBell.action = EventToAudio.PlayAction.Stop;
			onBell.useParamBool = false;
			// With useParamBool off, the bool no longer chooses play, so the configured Stop runs
			// even on true.
			EventManager.Broadcast("Ring", null, true, string.Empty);
			Assert.False(source.isPlaying);
			onBell.action = EventToAudio.PlayAction.Play;
			onBell.extraClip = new AudioClip();
			// Play with an extraClip starts playback, and the source is expected to stop on its
			// own within 40 frames.
			EventManager.Broadcast("Ring", null, true, string.Empty);
			Assert.True(source.isPlaying);
			EngineLoop.Run(40);
			Assert.False(source.isPlaying);
		}

		[Fact]
		public void EventToParticleSystemPlaysAndStopsTheSystemWithItsChildren()
		{
			GameObject fx = new GameObject("Sparkle");
			ParticleSystem ps = fx.AddComponent<ParticleSystem>();
			ParticleSystem trail = UIKit.Child(fx, "Trail").AddComponent<ParticleSystem>();
			EventToParticleSystem player = fx.AddComponent<EventToParticleSystem>();
			player.m_eventID = "Sparkle";
			player.useParamBool = true;
			// Registered by hand because the component was added after the object was made.
			player.ForceRegister();

			EventManager.Broadcast("Sparkle", null, true, string.Empty);
			Assert.True(ps.isPlaying);
			Assert.True(trail.isPlaying);
			EventManager.Broadcast("Sparkle", null, false, string.Empty);
			Assert.False(ps.isPlaying);
			Assert.False(trail.isPlaying);

			// With playWithChildren off, Play starts ps only, and trail stays stopped from the
			// previous false.
			player.playWithChildren = false;
			EventManager.Broadcast("Sparkle", null, true, string.Empty);
			Assert.True(ps.isPlaying);
			Assert.False(trail.isPlaying);
		}

		[Fact]
		public void EventToRendererDimsItsOwnMaterialCopyAndRestoresIt()
		{
			Material shared = new Material(Shader.Find("Diffuse"));
			shared.SetColor("_Color", new Color(0.8f, 0.6f, 0.4f, 1f));
			MeshRenderer tree = new GameObject("Tree").AddComponent<MeshRenderer>();
			MeshRenderer bush = new GameObject("Bush").AddComponent<MeshRenderer>();
			tree.sharedMaterial = shared;
			bush.sharedMaterial = shared;
			Make<EventToRenderer>("Dimmer", r =>
			{
				r.m_eventID = "Dim";
				r.m_targetList = new Renderer[] { tree, bush };
				r.m_targetProperties = new[] { "_Color", "_Missing" };
			});
			// After one frame, both renderers share a new copy of the material, so later dimming
			// leaves the original shared untouched.
			EngineLoop.Frame();
			Assert.NotSame(shared, tree.sharedMaterial);
			Assert.Same(tree.sharedMaterial, bush.sharedMaterial);

			EventManager.Broadcast("Dim", null, true, string.Empty);
			Color dim = tree.sharedMaterial.GetColor("_Color");
			// A dim halves each colour channel, 0.8 to 0.4 and 0.6 to 0.3, keeps alpha at 1, and
			// passes over the missing "_Missing" property.
			Assert.Equal(0.4f, dim.r, 3);
			Assert.Equal(0.3f, dim.g, 3);
			Assert.Equal(1f, dim.a, 3);
			Assert.Equal(0.8f, shared.GetColor("_Color").r, 3);

			EventManager.Broadcast("Dim", null, false, string.Empty);
			// A false event puts back the colour the copy had before dimming, (0.8, 0.6, 0.4, 1).
			Assert.Equal(new Color(0.8f, 0.6f, 0.4f, 1f), bush.sharedMaterial.GetColor("_Color"));
		}

		[Fact]
		public void EventToPanelFadeOutFadesThePanelThenRemovesItAndCallsBack()
		{
			UIPanel panel = Make<UIPanel>("Popup");
			Collider button = UIKit.Child(panel.gameObject, "Button").AddComponent<BoxCollider>();
			EventToPanelFadeOut fade = panel.gameObject.AddComponent<EventToPanelFadeOut>();
			fade.m_eventID = "ClosePopup";
			fade.m_callbackEventID = "PopupClosed";
			fade.m_fadeOutTaketime = 0.5f;
			fade.ForceRegister();
			List<string> closed = UIKit.Listen("PopupClosed");

			EventManager.Broadcast("ClosePopup", null, true, string.Empty);
			// The fade turns off colliders under the panel at once, so its buttons can't be
			// pressed while it fades.
			Assert.False(button.enabled);
			EngineLoop.Run(8);
			// Eight frames into the 0.5 s fade, alpha is between its ends; only when the panel is
			// destroyed is "PopupClosed" sent, exactly once.
			Assert.InRange(panel.alpha, 0.01f, 0.99f);
			Assert.Empty(closed);
			Assert.True(EngineLoop.RunUntil(() => panel == null, 20));
			Assert.Single(closed);
		}

		[Fact]
		public void EventToMoveCameraGlidesToTheTargetViewThenReports()
		{
			Camera cam = new GameObject("MainCamera").AddComponent<Camera>();
			cam.fieldOfView = 60f;
			Camera target = new GameObject("BookCamera").AddComponent<Camera>();
			target.transform.position = new Vector3(10, 0, 0);
			target.fieldOfView = 30f;
			List<string> arrived = UIKit.Listen("CameraArrived");
			Make<EventToMoveCamera>("Mover", m =>
			{
				m.m_eventID = "GoBook";
				m.SourceCam = cam;
				m.TargetCam = target;
				m.Duration = 1f;
				m.finishEvent = UIKit.Events(UIKit.Element("CameraArrived"));
			});

			EventManager.Broadcast("GoBook", null, true, string.Empty);
			EngineLoop.Run(15);
			// Fifteen frames into the 1 s glide, the camera is near halfway: x near 5 of 0 to 10,
			// and field of view near 45 of 60 to 30.
			Assert.InRange(cam.transform.position.x, 4f, 6f);
			Assert.InRange(cam.fieldOfView, 42f, 48f);
			Assert.Empty(arrived);
			Assert.True(EngineLoop.RunUntil(() => arrived.Count > 0, 20));
			// At the end the camera takes the target's exact position and field of view, and only
			// then is finishEvent sent.
			Assert.Equal(new Vector3(10, 0, 0), cam.transform.position);
			Assert.Equal(30f, cam.fieldOfView);
		}

		[Fact]
		public void EventToAnimArrayPlaysTheNamedClipAndReportsItsEnd()
		{
			AnimationClip wave = new AnimationClip { name = "Wave" };
			AnimationClip jump = new AnimationClip { name = "Jump" };
			GameObject owl = new GameObject("Owl");
			Animation anim = owl.AddComponent<Animation>();
			anim.AddClip(wave, "Wave");
			anim.AddClip(jump, "Jump");
			List<string> waveStart = UIKit.Listen("WaveStart");
			List<string> waveEnd = UIKit.Listen("WaveEnd");
			EventToAnimArray player = owl.AddComponent<EventToAnimArray>();
			player.m_eventID = "OwlAnim";
			player.AnimationList = new[]
			{
				new EventToAnimArray.AnimListElement { PlayAnimation = wave, OnAnimStart = UIKit.Events(UIKit.Element("WaveStart")), OnAnimFinish = UIKit.Events(UIKit.Element("WaveEnd")) },
				new EventToAnimArray.AnimListElement { PlayAnimation = jump, OnAnimStart = UIKit.Events(), OnAnimFinish = UIKit.Events() },
			};
			player.ForceRegister();

			// The string names which AnimationList entry to play, and its OnAnimStart fires
			// straight away.
			EventManager.Broadcast("OwlAnim", null, true, "Wave");
			Assert.Single(waveStart);
			Assert.True(anim.IsPlaying("Wave"));
			EngineLoop.Run(10);
			Assert.Empty(waveEnd);
			Assert.True(EngineLoop.RunUntil(() => waveEnd.Count > 0, 40));

			// A new clip asked for while one plays ends the old one first.
			EventManager.Broadcast("OwlAnim", null, true, "Wave");
			// Asking for Jump while Wave plays fires Wave's OnAnimFinish at once, raising waveEnd
			// from 1 to 2 before Jump starts.
			EventManager.Broadcast("OwlAnim", null, true, "Jump");
			Assert.Equal(2, waveEnd.Count);
			Assert.True(anim.IsPlaying("Jump"));
		}

		[Fact]
		public void EventToButtonDisableGreysAndLocksOnZero()
		{
			GameObject button = new GameObject("BuyButton");
			Collider col = button.AddComponent<BoxCollider>();
			UISprite sprite = UIKit.Child(button, "Background").AddComponent<UISprite>();
			sprite.color = Color.yellow;
			EventToButtonDisable disabler = button.AddComponent<EventToButtonDisable>();
			disabler.m_eventID = "CanBuy";
			disabler.enableOnStart = true;
			disabler.ForceRegister();
			// With enableOnStart, the button keeps its normal look after the first frame.
			EngineLoop.Frame();
			Assert.Equal(Color.yellow, sprite.color);

			// The string is the count: "0" greys the sprite, locks the button through UILocker and
			// disables its collider, and "1" undoes all three.
			EventManager.Broadcast("CanBuy", null, true, "0");
			Assert.Equal(Color.gray, sprite.color);
			Assert.True(UILocker.IsLock(button));
			Assert.False(col.enabled);
			EventManager.Broadcast("CanBuy", null, true, "1");
			Assert.Equal(Color.yellow, sprite.color);
			Assert.False(UILocker.IsLock(button));
			Assert.True(col.enabled);
		}
	}
}

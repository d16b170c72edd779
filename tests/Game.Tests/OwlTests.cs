using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class OwlTests : GameTest
	{
		Animation m_anim;
		OwlController m_owl;
		List<string> m_heard;

		/// <summary>The owl as its prefab holds it: the model with its clips under the root that tilts, listening for "Owl".</summary>
		void MakeOwl()
		{
			GameObject model = new GameObject("OwlModel");
			m_anim = model.AddComponent<Animation>();
			OwlAnimations clips = UIKit.Clips(new OwlAnimations(), m_anim);
			m_owl = Make<OwlController>("Owl", o =>
			{
				o.m_eventID = "Owl";
				o.m_animClip = clips;
				o.m_owlRoot = model;
				o.m_cameraStandPoint = new GameObject("StandPoint").transform;
				model.transform.parent = o.transform;
			});
			m_heard = UIKit.Log(m_owl.gameObject, "AudioOwl_Hoot", "AudioOwl_Shock", "AudioOwl_Fall", "OwlHitFall");
			EngineLoop.Run(2);
		}

		float Weight(string clip) { return m_anim[clip].weight; }

		[Fact]
		public void PlaysTheClipItIsToldWithItsSoundThenGoesBackToIdle()
		{
			MakeOwl();
			EngineLoop.Run(15);
			Assert.Equal(1f, Weight("Idle"));

			EventManager.Broadcast("Owl", null, true, "Talk");
			EngineLoop.Run(15);
			Assert.Equal(new[] { "AudioOwl_Hoot:True:" }, m_heard);
			Assert.Equal(1f, Weight("Talk"));
			Assert.Equal(0f, Weight("Idle"));

			EngineLoop.Run(30);
			Assert.Equal(1f, Weight("Idle"));
			Assert.Equal(0f, Weight("Talk"));

			// A clip the model lacks plays nothing, makes no sound, and the owl stays idle.
			m_heard.Clear();
			EventManager.Broadcast("Owl", null, true, "Dance");
			EngineLoop.Run(15);
			Assert.Empty(m_heard);
			Assert.Equal(1f, Weight("Idle"));
		}

		[Fact]
		public void FiftyTapsKnockItOverUntilFiveQuietSecondsClearTheCount()
		{
			MakeOwl();
			for (int i = 0; i < 49; i++)
				EventManager.Broadcast("Owl", null);
			Assert.Empty(m_heard);

			EventManager.Broadcast("Owl", null);
			Assert.Equal(new[] { "OwlHitFall:True:", "AudioOwl_Fall:True:" }, m_heard);
			EngineLoop.Run(20);
			Assert.Equal(270f, m_owl.m_owlRoot.transform.eulerAngles.z, 1);
			// Taps while it falls do not knock it over again.
			EventManager.Broadcast("Owl", null);
			Assert.Equal(2, m_heard.Count);
			EngineLoop.Run(20);
			Assert.Equal(90f, m_owl.m_owlRoot.transform.eulerAngles.z, 1);

			// Up again, the count still stands: the next tap knocks it over once more.
			EventManager.Broadcast("Owl", null);
			Assert.Equal(4, m_heard.Count);
			EngineLoop.Run(40);

			// Five seconds with no tap clear the count; a tap then only startles it.
			EngineLoop.Run(160);
			m_heard.Clear();
			EventManager.Broadcast("Owl", null);
			Assert.DoesNotContain("OwlHitFall:True:", m_heard);
		}
	}
}

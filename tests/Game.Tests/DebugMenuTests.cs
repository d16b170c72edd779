/*
 * Tests the debug tools: the debug menu, toggled by Backspace or a three-finger touch, with its
 * pause and hiding of the drag collider and puzzle. It also covers the menu's buttons, release
 * mode, the FPS readout, and the hierarchy toggle with F12 pausing. Input is set through
 * Input.SetKey and SetTouches, and a frame runs after each change.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DebugMenuTests : GameTest
	{
		/// <summary>
		/// Builds a touch 10 pixels below the top edge at the given x.
		/// </summary>
		static Touch TopTouch(float x, TouchPhase phase)
		{
			Touch t = new Touch();
			t.position = new Vector2(x, Screen.height - 10);
			t.phase = phase;
			return t;
		}

		[Fact]
		public void BackspaceOpensTheMenuPausingAndHidingThePuzzleAndAgainClosesIt()
		{
			// Objects with these two names are deactivated while the menu is open and reactivated
			// when it closes.
			GameObject drag = new GameObject("DragCollider");
			GameObject puzzle = new GameObject("PuzzleGameF");
			Make<DebugMenu>("DebugMenu");
			List<string> locker = UIKit.Listen(DebugMenu.debugMenuLocker);

			Input.SetKey(KeyCode.Backspace, true);
			EngineLoop.Frame();
			Assert.True(DebugMenu.isShow);
			Assert.Equal(new[] { "True:" }, locker);
			Assert.True(TimeManager.IsPausedBy("DebugMenu"));
			// While paused by DebugMenu, the time scale is 0.
			Assert.Equal(0f, Time.timeScale);
			Assert.False(drag.activeSelf);
			Assert.False(puzzle.activeSelf);

			// Releasing the key leaves the menu open.
			Input.SetKey(KeyCode.Backspace, false);
			EngineLoop.Frame();
			Assert.True(DebugMenu.isShow);

			// Three fingers at the top of the screen, one lifting, toggle it too.
			Input.SetTouches(TopTouch(10, TouchPhase.Stationary), TopTouch(20, TouchPhase.Stationary), TopTouch(30, TouchPhase.Ended));
			EngineLoop.Frame();
			Assert.False(DebugMenu.isShow);
			Assert.Equal(new[] { "True:", "False:" }, locker);
			Assert.False(TimeManager.IsPaused());
			Assert.Equal(1f, Time.timeScale);
			Assert.True(drag.activeSelf);
			Assert.True(puzzle.activeSelf);
		}

		[Fact]
		public void MenuButtonsChangeTheLanguageAndFillTheEnergy()
		{
			MenuScene.BootToMainMenu();
			Make<DebugMenu>("DebugMenu");
			Input.SetKey(KeyCode.Backspace, true);
			EngineLoop.Frame();
			Input.SetKey(KeyCode.Backspace, false);
			// Each press runs one frame, moving from the Misc page to its language button, then
			// from Cheat to the energy button.
			foreach (string label in new[] { "Misc", "Set Language FRN", "Cheat", "Energy 999" })
			{
				GUI.Press(label);
				EngineLoop.Frame();
			}
			Assert.Equal(Language.FRENCH, StageManager.instance.language);
			Assert.Equal("Français", ConversationTextManager.GetText("LanguageName"));
			Assert.Equal(999, EnergyManager.GetCurrEnergy());
		}

		[Fact]
		public void ReleaseModeRemovesTheMenuAndDropsDebugMessages()
		{
			DebugMenu.AddDebugMessage("GoMainMenu By:Button");
			// Each message is stored with a trailing newline.
			Assert.Equal("GoMainMenu By:Button\n", DebugMenu.m_debugMessage);
			Assert.NotNull(Make<DebugMenu>("DebugMenu"));

			// In release mode new messages are dropped, and a new menu destroys itself after a
			// frame while its GameObject stays.
			DebugMenu.isRelease = true;
			DebugMenu.AddDebugMessage("dropped");
			Assert.Equal("GoMainMenu By:Button\n", DebugMenu.m_debugMessage);
			DebugMenu menu = Make<DebugMenu>("ReleaseDebugMenu");
			EngineLoop.Frame();
			// Compared with == because a destroyed Unity object compares equal to null.
			Assert.True(menu == null);
			Assert.NotNull(GameObject.Find("ReleaseDebugMenu"));

			GUIText fpsText = new GameObject("FPS").AddComponent<GUIText>();
			HUDFPS fps = fpsText.gameObject.AddComponent<HUDFPS>();
			EngineLoop.Frame();
			// In release mode HUDFPS disables itself and its GUIText.
			Assert.False(fps.enabled);
			Assert.False(fpsText.enabled);
		}

		[Fact]
		public void FrameRateReadoutShowsTheAverageEveryInterval()
		{
			GUIText text = new GameObject("FPS").AddComponent<GUIText>();
			text.gameObject.AddComponent<HUDFPS>().updateInterval = 0.5f;
			EngineLoop.Run(10);
			// No readout is shown before the first interval ends.
			Assert.True(string.IsNullOrEmpty(text.text));
			EngineLoop.Run(10);
			// The part before the bracket ends in FPS.
			Assert.EndsWith("FPS", text.text.Split('(')[0].Trim());
			// The first interval counts the frame Start ran in; the next one reads true.
			EngineLoop.Run(15);
			Assert.StartsWith("30.00 FPS", text.text);

			// Without a GUIText there is nothing to show.
			HUDFPS bare = new GameObject("Bare").AddComponent<HUDFPS>();
			EngineLoop.Frame();
			// With no GUIText on its object, HUDFPS disables itself.
			Assert.False(bare.enabled);
		}

		[Fact]
		public void HierarchyToggleListsTheRootObjectsByNameAndF12PausesTheGame()
		{
			GameObject zebra = new GameObject("Zebra");
			UIKit.Child(zebra, "Stripe");
			new GameObject("Apple");
			HierarchyObjectsToggle toggle = new GameObject("Hierarchy Objects Toggle(Clone)").AddComponent<HierarchyObjectsToggle>();

			// The list is still null after the first frames and is filled later.
			EngineLoop.Run(10);
			Assert.Null(toggle.hierarchyObjects);
			EngineLoop.Run(10);
			List<string> names = new List<string>();
			foreach (GameObject go in toggle.hierarchyObjects)
				names.Add(go.name);
			Assert.Contains("Apple", names);
			Assert.Contains("Zebra", names);
			Assert.DoesNotContain("Stripe", names);
			Assert.DoesNotContain(toggle.gameObject.name, names);
			List<string> sorted = new List<string>(names);
			sorted.Sort(System.StringComparer.Ordinal);
			// Names come in ordinal order.
			Assert.Equal(sorted, names);

			Input.SetKey(KeyCode.F12, true);
			EngineLoop.Frame();
			Assert.True(TimeManager.IsPausedBy("DebugMenu"));
			Input.SetKey(KeyCode.F12, false);
			EngineLoop.Frame();
			// A second press after the key is released lifts the pause.
			Input.SetKey(KeyCode.F12, true);
			EngineLoop.Frame();
			Assert.False(TimeManager.IsPausedBy("DebugMenu"));
		}
	}
}

/*
 * Drives the quick UI pieces through the engine loop. A panel spawned by EventToUISpawner slides
 * in from the left with its buttons locked, reports its arrival, and on its close event slides out
 * and goes. With the recycle pool on, a closed panel shrinks to zero, is reused on the next load,
 * and the pool trims down to PoolSize, oldest first. QuickButton clicks sound and lock their panel
 * for a while, QuickCurve supplies the slide curve, and UIShelf moves an anchor away and back.
 */
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class QuickUITests : GameTest
	{
		/// <summary>
		/// A QuickPanel prefab: a left-pinned bar holding a 200-wide sprite and two buttons, closed
		/// by closeEvent, telling "ShopPanelIn" once it has slid in.
		/// </summary>
		static GameObject PanelPrefab(string name, string closeEvent)
		{
			GameObject prefab = UIKit.Prefab("Prefabs/UI/" + name);
			prefab.AddComponent<UIPanel>();
			QuickPanel qp = prefab.AddComponent<QuickPanel>();
			qp.m_eventID = closeEvent;
			// The arrival event is the panel name plus In, so ShopPanel tells ShopPanelIn.
			qp.moveInDone = UIKit.Events(UIKit.Element(name + "In"));
			GameObject bar = UIKit.Child(prefab, "LeftBar");
			UIAnchor anchor = bar.AddComponent<UIAnchor>();
			anchor.side = UIAnchor.Side.Left;
			// The bar rests 20 pixels in from the left; the 200-wide sprite sets how far
			// off-screen it starts.
			anchor.pixelOffset = new Vector2(20, 0);
			UIKit.Child(bar, "Background").AddComponent<UISprite>().SetDimensions(200, 100);
			foreach (string button in new[] { "BuyButton", "BackButton" })
			{
				GameObject b = UIKit.Child(bar, button);
				b.AddComponent<BoxCollider>();
				// Each button tells its name plus Pressed, which the tests listen for to see
				// whether a click got through.
				b.AddComponent<NGUIToEvent>().eventOnNGUI = UIKit.Events(UIKit.Element(button + "Pressed"));
			}
			return prefab;
		}

		/// <summary>
		/// The tests read the slide position from this anchor's pixelOffset.x.
		/// </summary>
		static UIAnchor Bar(GameObject panel)
		{
			return panel.transform.Find("LeftBar").GetComponent<UIAnchor>();
		}

		[Fact]
		public void PanelSlidesInLockedThenSlidesOutAndGoes()
		{
			// With the pool off, a closed panel is destroyed instead of kept.
			RecyclePool.useRecyclePool = false;
			Make<EventToUISpawner>("ShopSpawner", s => { s.m_eventID = "LoadShopPanel"; s.prefab = PanelPrefab("ShopPanel", "DestroyShopPanel"); });
			List<string> arrived = UIKit.Listen("ShopPanelIn");
			List<string> buy = UIKit.Listen("BuyButtonPressed");

			EventManager.Broadcast("LoadShopPanel", null, true, string.Empty);
			GameObject panel = UISystem.GetObject("ShopPanel");
			UIAnchor bar = Bar(panel);
			GameObject buyButton = bar.transform.Find("BuyButton").gameObject;
			Assert.NotNull(GameObject.Find("UI_In"));
			// Right after the load the bar sits its width further left, scaled from a 720-high
			// layout: with Screen.height 720 that is 20 - 200 = -180.
			Assert.Equal(20f - 200f * Screen.height / 720f, bar.pixelOffset.x, 2);

			// A click while the panel is still sliding is swallowed; it only counts after arrival.
			UICamera.Click(buyButton);
			Assert.Empty(buy);
			EngineLoop.Run(6);
			// After 6 frames the bar has moved at least a pixel but has not yet reached 20.
			Assert.InRange(bar.pixelOffset.x, 20f - 200f * Screen.height / 720f + 1f, 19f);
			Assert.Empty(arrived);
			Assert.True(EngineLoop.RunUntil(() => arrived.Count > 0, 20));
			Assert.Equal(20f, bar.pixelOffset.x, 2);
			// Further frames do not send the arrival event again.
			EngineLoop.Run(3);
			Assert.Single(arrived);
			UICamera.Click(buyButton);
			Assert.Single(buy);

			Assert.Null(GameObject.Find("UI_Out"));
			EventManager.Broadcast("DestroyShopPanel", null, true, string.Empty);
			// Closing creates a UI_Out object, as loading made UI_In, and locks the buttons again
			// for the slide out.
			Assert.NotNull(GameObject.Find("UI_Out"));
			Assert.True(UILocker.IsLock(buyButton));
			EngineLoop.Run(6);
			Assert.True(bar.pixelOffset.x < 20f);
			// A destroyed object compares equal to null, which is what ends this wait.
			Assert.True(EngineLoop.RunUntil(() => panel == null, 20));
			Assert.Null(UISystem.GetObject("ShopPanel"));
		}

		[Fact]
		public void ClosedPanelSinksIntoThePoolAndRisesAgainOnTheNextLoad()
		{
			GameObject prefab = PanelPrefab("ShopPanel", "DestroyShopPanel");
			GameObject title = UIKit.Child(prefab, "Title");
			// StartToEvent on a child tells ShopOpened when it starts, which counts how many times
			// the panel opens.
			title.AddComponent<StartToEvent>().eventOnStart = UIKit.Events(UIKit.Element("ShopOpened"));
			Make<EventToUISpawner>("ShopSpawner", s => { s.m_eventID = "LoadShopPanel"; s.prefab = prefab; });
			List<string> opened = UIKit.Listen("ShopOpened");

			EventManager.Broadcast("LoadShopPanel", null, true, string.Empty);
			GameObject panel = UISystem.GetObject("ShopPanel");
			EngineLoop.Run(20);
			Assert.Single(opened);
			// The first load makes a Newborn pool item.
			Assert.Equal(RecyclePool.RecycleItemStatus.Newborn, RecyclePool.GetRecycleItemStatus("ShopPanel"));

			EventManager.Broadcast("DestroyShopPanel", null, true, string.Empty);
			EngineLoop.Run(20);
			// Closing keeps the object alive but shrinks it to zero scale, marks it as in the pool
			// and drops it from UISystem's lookup.
			Assert.True(panel != null);
			Assert.True(RecyclePool.InRecyclePool("ShopPanel"));
			Assert.Equal(Vector3.zero, panel.transform.localScale);
			Assert.Null(UISystem.GetObject("ShopPanel"));
			// While sunk it hears nothing.
			EventManager.Broadcast("DestroyShopPanel", null, true, string.Empty);
			EngineLoop.Run(20);
			Assert.Equal(Vector3.zero, panel.transform.localScale);

			// The next load at once hands back the same object at full scale with status Rise, its
			// bar off-screen left again to slide in.
			EventManager.Broadcast("LoadShopPanel", null, true, string.Empty);
			Assert.Same(panel, UISystem.GetObject("ShopPanel"));
			Assert.Equal(Vector3.one, panel.transform.localScale);
			Assert.Equal(RecyclePool.RecycleItemStatus.Rise, RecyclePool.GetRecycleItemStatus("ShopPanel"));
			Assert.True(Bar(panel).pixelOffset.x < 0f);
			EngineLoop.Run(20);
			Assert.Equal(20f, Bar(panel).pixelOffset.x, 2);
			// ShopOpened is heard a second time for the reused panel.
			Assert.Equal(2, opened.Count);

			EventManager.Broadcast("DestroyShopPanel", null, true, string.Empty);
			EngineLoop.Run(20);
			Assert.True(RecyclePool.InRecyclePool("ShopPanel"));
		}

		[Fact]
		public void PoolKeepsOnlyItsSizeDroppingTheOldestSunkPanels()
		{
			// With PoolSize 2, three panels are sunk one after another.
			RecyclePool.PoolSize = 2;
			List<GameObject> panels = new List<GameObject>();
			foreach (string name in new[] { "APanel", "BPanel", "CPanel" })
			{
				GameObject item = RecyclePool.GetItem(PanelPrefab(name, "Destroy" + name));
				RecyclePool.RecycleItem(item);
				panels.Add(item);
				EngineLoop.Run(3);
			}
			// On the next frame the oldest, APanel, is destroyed and unknown to the pool, while
			// BPanel and CPanel stay.
			EngineLoop.Frame();
			Assert.True(panels[0] == null);
			Assert.False(RecyclePool.IsRecycleItem("APanel"));
			Assert.True(RecyclePool.InRecyclePool("BPanel"));
			Assert.True(RecyclePool.InRecyclePool("CPanel"));

			// A panel in use is never destroyed by the trim and keeps its slot.
			GameObject b = RecyclePool.GetItem(PanelPrefab("BPanel", "DestroyBPanel"));
			Assert.Same(panels[1], b);
			// Shrinking the pool to 1 leaves BPanel, now in use, alive and still known as a pool
			// item.
			RecyclePool.PoolSize = 1;
			EngineLoop.Frame();
			Assert.True(b != null);
			Assert.True(RecyclePool.IsRecycleItem("BPanel"));
		}

		[Fact]
		public void ClickedButtonSoundsAndLocksItsPanelForAWhile()
		{
			UIPanel panel = Make<UIPanel>("OptionPanel");
			GameObject ok = UIKit.Child(panel.gameObject, "OKButton");
			ok.AddComponent<BoxCollider>();
			UIKit.Child(ok, "Background").AddComponent<UISprite>();
			ok.AddComponent<QuickButton>();
			GameObject other = UIKit.Child(panel.gameObject, "OtherButton");
			other.AddComponent<BoxCollider>();
			other.AddComponent<NGUIToEvent>().eventOnNGUI = UIKit.Events(UIKit.Element("OtherPressed"));
			List<string> otherPressed = UIKit.Listen("OtherPressed");
			// QuickButton adds UIButton and UIButtonScale within this frame.
			EngineLoop.Frame();
			Assert.NotNull(ok.GetComponent<UIButton>());
			Assert.NotNull(ok.GetComponent<UIButtonScale>());

			// The click makes a UI_ButtonClick object at once; from the next frame the other
			// button in the panel is locked and its clicks are lost.
			UICamera.Click(ok);
			Assert.NotNull(GameObject.Find("UI_ButtonClick"));
			EngineLoop.Frame();
			Assert.True(UILocker.IsLock(other));
			UICamera.Click(other);
			Assert.Empty(otherPressed);

			// Still locked after 41 frames in all and free within 10 more, so the lock ends
			// between 42 and 51 frames after the click.
			EngineLoop.Run(40);
			Assert.True(UILocker.IsLock(other));
			Assert.True(EngineLoop.RunUntil(() => !UILocker.IsLock(other), 10));
			UICamera.Click(other);
			Assert.Single(otherPressed);
		}

		[Fact]
		public void PanelSlidesAlongTheCurveGivenByQuickCurve()
		{
			RecyclePool.useRecyclePool = false;
			// This curve reaches 1 halfway through and stays there, so the slide is done by its
			// midpoint.
			AnimationCurve fast = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 1f));
			Make<QuickCurve>("Curves", c => { c.curveName = "MoveInX"; c.curve = fast; });
			// A curve registered under MoveInX comes back as the same object.
			Assert.Same(fast, QuickCurve.GetCurve("MoveInX"));
			GameObject panel = Object.Instantiate(PanelPrefab("ShopPanel", "DestroyShopPanel")) as GameObject;
			EngineLoop.Run(8);
			// With this curve, 8 frames are enough for the bar to rest at 20.
			Assert.Equal(20f, Bar(panel).pixelOffset.x, 2);
			// MoveOutX was not registered, so a different curve comes back for it.
			Assert.NotSame(fast, QuickCurve.GetCurve("MoveOutX"));
		}

		[Fact]
		public void ShelfSlidesAwayLockedAndBackOnItsEvent()
		{
			GameObject barObj = new GameObject("TopBar");
			UIAnchor bar = barObj.AddComponent<UIAnchor>();
			// The bar is shown at -0.1 on y; hideVector is 0.2 and the move takes 0.3 seconds.
			bar.relativeOffset = new Vector2(0f, -0.1f);
			Collider button = UIKit.Child(barObj, "MenuButton").AddComponent<BoxCollider>();
			List<string> shelved = UIKit.Listen("TopBarHidden");
			List<string> shown = UIKit.Listen("TopBarShown");
			Make<UIShelf>("Shelf", s =>
			{
				s.m_eventID = "ShowTopBar";
				s.barAnchor = bar;
				s.hideVector = new Vector2(0f, 0.2f);
				s.blendTime = 0.3f;
				s.eventOnShelf = UIKit.Events(UIKit.Element("TopBarHidden"));
				s.eventOnShow = UIKit.Events(UIKit.Element("TopBarShown"));
			});
			EngineLoop.Run(2);

			EventManager.Broadcast("ShowTopBar", null, false, string.Empty);
			EngineLoop.Run(4);
			// Part way through the move the bar lies between its two ends, and the button's
			// collider is off.
			Assert.InRange(bar.relativeOffset.y, -0.09f, 0.19f);
			Assert.False(button.enabled);
			Assert.Empty(shelved);
			EngineLoop.Run(10);
			// The hidden bar ends at 0.2, the hideVector itself, not -0.1 + 0.2, and the collider
			// is back on.
			Assert.Equal(0.2f, bar.relativeOffset.y, 3);
			Assert.True(button.enabled);
			Assert.Single(shelved);

			// A second ShowTopBar with Immediate puts the bar back at -0.1 within one frame.
			EventManager.Broadcast("ShowTopBar", null, true, "Immediate");
			EngineLoop.Frame();
			Assert.Equal(-0.1f, bar.relativeOffset.y, 3);
			Assert.True(button.enabled);
		}
	}
}

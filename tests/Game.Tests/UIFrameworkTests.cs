/*
 * Checks StageManager's stage changes, where UIManager places screens, and a UIBase screen's units
 * and click handlers against a small NGUI root. UIRootWithAnchors builds the root, camera and
 * three anchors before UIManager.init. The tests then create, reuse, hide and unload the loading
 * screen. Count scans scene objects by name to show that a stage's server object is made once.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class UIFrameworkTests : GameTest
	{
		/// <summary>The boot scene's NGUI root: camera with its three anchors.</summary>
		static GameObject UIRootWithAnchors()
		{
			GameObject root = new GameObject("UI Root");
			root.AddComponent<UIRoot>();
			GameObject cam = UIKit.Child(root, "Camera");
			cam.AddComponent<Camera>();
			cam.AddComponent<UICamera>();
			foreach (string anchor in new[] { "UI_Anchor_Top", "UI_Anchor_Center", "UI_Anchor_Bottom" })
				UIKit.Child(cam, anchor);
			// The anchors exist before init. The first test expects the loading screen under
			// UI_Anchor_Center.
			UIManager.instance.init();
			return root;
		}

		static int Count(string name)
		{
			int n = 0;
			// FindObjectsOfType returns only active objects, so inactive ones are not counted.
			foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject)))
				if (go.name == name) n++;
			return n;
		}

		[Fact]
		public void ChangeStageShowsTheLoadingScreenAndStartsTheStageOnceThenResumesIt()
		{
			UIRootWithAnchors();
			new GameObject("Http").AddComponent<HttpHandler>();
			StageManager.instance.init();
			List<StageType> changes = new List<StageType>();
			StageManager.stageChangeCB cb = t => changes.Add(t);
			StageManager.instance.registerStageChangeCB(cb);
			// The same callback is registered twice, yet the first change records one entry. A
			// repeated registration is not called twice.
			StageManager.instance.registerStageChangeCB(cb);

			StageManager.instance.changeStage(StageType.STAGE_INIT);
			Assert.Equal(new[] { StageType.STAGE_INIT }, changes);
			Assert.False(StageManager.instance.isChangingStage());
			Assert.IsType<InitStage>(StageManager.instance.getNowStage());
			GameObject loading = UIManager.instance.getUIGObj(UIType.UI_LOADING);
			Assert.Equal("LoadingUI", loading.name);
			Assert.Same(GameObject.Find("UI_Anchor_Center").transform, loading.transform.parent);
			Assert.True(loading.activeSelf);
			Assert.Equal(1, Count("ServerEmulator"));

			// The stage runs while it is current.
			StageManager.instance.update(0.1f);
			Assert.True(EngineLoop.RunUntil(() => LevelInfoManager.instance != null, 2));

			BasicStage first = StageManager.instance.getNowStage();
			// Changing to the same type with false keeps the same stage object and makes no second
			// ServerEmulator. The callback still fires.
			StageManager.instance.changeStage(StageType.STAGE_INIT, null, false);
			Assert.Same(first, StageManager.instance.getNowStage());
			Assert.Equal(StageType.STAGE_INIT, StageManager.instance.getPreviousStageType());
			Assert.Equal(1, Count("ServerEmulator"));
			Assert.Equal(2, changes.Count);

			StageManager.instance.removeStageChangeCB(cb);
			// After removal, a further change calls nothing.
			StageManager.instance.changeStage(StageType.STAGE_INIT, null, false);
			Assert.Equal(2, changes.Count);
		}

		[Fact]
		public void AfterTheMainMenuLoadsDialogsAndScreensGoUnderItsCentreAnchor()
		{
			MenuScene.BootToMainMenu();
			// A new root and anchors are built after the menu has booted. Both a requested dialog
			// and the loading screen end up under this new centre anchor.
			GameObject cam = UIKit.Child(new GameObject("UI Root"), "Camera");
			foreach (string anchor in new[] { "UI_Anchor_Top", "UI_Anchor_Center", "UI_Anchor_Bottom" })
				UIKit.Child(cam, anchor);
			Transform centre = cam.transform.Find("UI_Anchor_Center");

			DialogSystem.RequestDialog("DialogOK", "note");
			Assert.StartsWith("DialogPanel-OK", centre.GetChild(0).name);
			Assert.Same(centre, UIManager.instance.getUIGObj(UIType.UI_LOADING).transform.parent);
		}

		[Fact]
		public void ScreenFindsItsUnitsAndItsButtonHandlerRunsWhenClicked()
		{
			UIRootWithAnchors();
			// Unloading first makes showUI build the screen from the prefab edited below.
			UIManager.instance.unloadAllUIGObj();
			GameObject prefab = UIKit.Prefab(UtilityConfig.instance.getPrefabsUIPath() + "LoadingUI");
			UIKit.Child(prefab, "Title").AddComponent<UILabel>();
			GameObject buttons = UIKit.Child(prefab, "Buttons");
			buttons.AddComponent<UIGroup>();
			UIKit.Child(buttons, "RetryButton").AddComponent<BoxCollider>();

			// getUnitByName finds RetryButton under the Buttons group. getUnitInGroup looks only
			// inside the named UIGroup, so Title, which is outside it, gives null.
			UIBase ui = UIManager.instance.showUI(UIType.UI_LOADING);
			Assert.IsType<LoadingUI>(ui);
			Assert.False(ui.IsHide());
			Assert.True(ui.checkHasUnit("Title"));
			GameObject retry = ui.getUnitByName("RetryButton");
			Assert.Same(retry, ui.getUnitInGroup("Buttons", "RetryButton"));
			Assert.Null(ui.getUnitInGroup("Buttons", "Title"));

			List<GameObject> clicked = new List<GameObject>();
			ui.setClickCB("RetryButton", go => clicked.Add(go));
			UICamera.Click(retry);
			Assert.Equal(new[] { retry }, clicked);

			// Hiding deactivates the screen's objects, and a click on the inactive button reaches
			// no handler.
			UIManager.instance.hideUI(UIType.UI_LOADING);
			Assert.True(ui.IsHide());
			Assert.False(retry.activeInHierarchy);
			UICamera.Click(retry);
			Assert.Single(clicked);

			GameObject screen = UIManager.instance.getUIGObj(UIType.UI_LOADING);
			// The unloaded object is destroyed by the next frame. getUI afterwards returns a
			// different screen instance.
			UIManager.instance.unloadUIGObj(UIType.UI_LOADING);
			EngineLoop.Frame();
			Assert.True(screen == null);
			Assert.False(UIManager.instance.isUIExist(UIType.UI_LOADING));
			Assert.NotSame(ui, UIManager.instance.getUI(UIType.UI_LOADING));
		}
	}
}

/*
 * Builds the avatar store in code and drives it through clicks and broadcast events. Store() makes
 * the costume prefabs, the store model with its slots, the outfit list and the icons, then fires
 * the panel's init and ready events. It runs frames so the store clones the model and fills the
 * list, leaving m_scrollView and m_character pointing at the live list and model. Each test sets
 * unlock flags and coins first and creates its buttons and listeners. It then reads results
 * through Worn, the Costume save lookup, MoneyMgr and the recorded event strings. The constructor
 * boots to the main menu and saves the tutorial unlock flag before each test.
 */
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The avatar store: outfits tried on the character, unlocked, bought with coins through MoneyMgr
	/// and worn, with CostumeExchange dressing the model from the costume prefabs and HatSystem
	/// keeping each wearer's hat.
	/// </summary>
	public class AvatarStoreTests : GameTest
	{
		/// <summary>
		/// Set by Store(): the list the outfit icons sit under, the panel passed in the panel
		/// events, and the model clone the store made.
		/// </summary>
		UIScrollView m_scrollView;
		GameObject m_panel;
		GameObject m_character;

		public AvatarStoreTests()
		{
			MenuScene.BootToMainMenu();
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "AvatarStoreSystemTutorial");
		}

		/// <summary>
		/// Creates a prefab at path under parent; given a mesh name, it also gets a MeshFilter
		/// whose mesh carries that name, which is what Worn reads back.
		/// </summary>
		static GameObject Part(GameObject parent, string path, string mesh = null)
		{
			GameObject part = UIKit.Prefab(path);
			part.transform.parent = parent.transform;
			if (mesh != null)
			{
				part.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = mesh };
				part.AddComponent<MeshRenderer>();
			}
			return part;
		}

		/// <summary>A costume prefab under Prefabs/Avatar/Gretel: the parts it dresses, each with its mesh.</summary>
		static void Costume(string name, params string[] parts)
		{
			GameObject costume = UIKit.Prefab("Prefabs/Avatar/Gretel/" + name);
			// For example, Costume("Witch", "Helmet") yields Prefabs/Avatar/Gretel/Witch/Helmet
			// with a mesh named WitchHelmet.
			foreach (string part in parts)
				Part(costume, "Prefabs/Avatar/Gretel/" + name + "/" + part, name + part);
		}

		/// <summary>
		/// Builds an outfit icon with one UISprite child per name, a click that sends
		/// OnAvatarOutfitClick, and centring on click, so a click both selects the outfit and moves
		/// the list.
		/// </summary>
		static GameObject Icon(string path, params string[] sprites)
		{
			GameObject icon = UIKit.Prefab(path);
			foreach (string sprite in sprites)
				Part(icon, path + "/" + sprite).AddComponent<UISprite>();
			icon.AddComponent<NGUIToEvent>().eventOnNGUI = UIKit.Events(UIKit.Element("OnAvatarOutfitClick"));
			icon.AddComponent<UICenterOnClick>();
			return icon;
		}

		/// <summary>The avatar panel as its prefab holds it, with the store model of Gretel.</summary>
		AvatarStoreSystem Store()
		{
			// Default and Star dress the cap, while Witch and Knight dress the helmet; Knight also
			// has a mask and no hands.
			Costume("Default", "Cap", "Body", "HandR", "HandL");
			Costume("Witch", "Helmet", "Body", "HandR", "HandL");
			Costume("Knight", "Helmet", "Mask", "Body");
			Costume("Star", "Cap", "Body");

			GameObject model = UIKit.Prefab("Prefabs/Avatar/GretelStore");
			CostumeExchange cx = model.AddComponent<CostumeExchange>();
			cx.playerName = "Gretel";
			// The cap, helmet, mask and hand slots start with a mesh named Model, which differs
			// from every costume mesh name.
			cx.playerCap = Part(model, "Prefabs/Avatar/GretelStore/Cap", "Model");
			cx.playerHelmet = Part(model, "Prefabs/Avatar/GretelStore/Helmet", "Model");
			cx.playerMask = Part(model, "Prefabs/Avatar/GretelStore/Mask", "Model");
			// Head and body get SkinnedMeshRenderers, so Worn reads their mesh from the renderer
			// instead of a MeshFilter.
			cx.playerHead = Part(model, "Prefabs/Avatar/GretelStore/Head");
			cx.playerHead.AddComponent<SkinnedMeshRenderer>();
			cx.playerBody = Part(model, "Prefabs/Avatar/GretelStore/Body");
			cx.playerBody.AddComponent<SkinnedMeshRenderer>();
			cx.playerHandR = Part(model, "Prefabs/Avatar/GretelStore/HandR", "Model");
			cx.playerHandL = Part(model, "Prefabs/Avatar/GretelStore/HandL", "Model");
			cx.playerEyes = new[] { Part(model, "Prefabs/Avatar/GretelStore/Eyes") };
			cx.costumeUpperPrefab = new GameObject[0];
			cx.costumeUnderPrefab = new GameObject[0];
			cx.Costumes = new[]
			{
				new CostumeState { costumeName = "Default", hasEyes = true },
				new CostumeState { costumeName = "Witch", hasEyes = false },
				new CostumeState { costumeName = "Knight", hasEyes = false },
				new CostumeState { costumeName = "Star", hasEyes = true },
			};

			m_panel = new GameObject("AvatarPanel");
			// The list carries UICenterOnChild so the drag test can recentre it on the nearest
			// icon.
			GameObject list = new GameObject("OutfitList", typeof(UIPanel), typeof(UIScrollView), typeof(UICenterOnChild));
			list.transform.parent = m_panel.transform;
			m_scrollView = list.GetComponent<UIScrollView>();

			AvatarStoreSystem store = Make<AvatarStoreSystem>("AvatarStoreSystem", s =>
			{
				s.m_characterData = new[] { new CharacterData { characterName = "Gretel", prefabObj = model } };
				s.GretelSuit = Icon("Prefabs/AvatarIcon/GretelSuit", "head", "body", "Using");
				s.GretelHat = Icon("Prefabs/AvatarIcon/GretelHat", "icon", "Using");
				s.GretelClothes = Icon("Prefabs/AvatarIcon/GretelClothes", "icon", "Using");
				s.AvatarTutorial = UIKit.Prefab("Prefabs/Tutorial/AvatarTutorial");
			});
			EngineLoop.Frame();
			// Init fires before ready, and the frames after both let the store clone the model and
			// fill the list before GretelStore(Clone) is looked up.
			EventManager.Broadcast("AvatarPanelInit", m_panel, true, string.Empty);
			EventManager.Broadcast("AvatarPanelReady", m_panel, true, string.Empty);
			EngineLoop.Run(60);
			m_character = GameObject.Find("GretelStore(Clone)");
			return store;
		}

		GameObject OutfitIcon(string id)
		{
			// Icons are found by child name under the list, for example 1Witch for a suit or 1011
			// for a hat.
			return m_scrollView.transform.Find(id).gameObject;
		}

		/// <summary>
		/// Returns null for a hidden slot; otherwise it returns the mesh name from the slot's
		/// skinned renderer, or from its mesh filter. With the Witch suit on, Helmet gives
		/// WitchHelmet and Cap gives null.
		/// </summary>
		string Worn(string part)
		{
			GameObject model = m_character.transform.Find(part).gameObject;
			if (!model.activeSelf)
				return null;
			SkinnedMeshRenderer skinned = model.GetComponent<SkinnedMeshRenderer>();
			return skinned != null ? skinned.sharedMesh.name : model.GetComponent<MeshFilter>().sharedMesh.name;
		}

		/// <summary>
		/// Reads a costume save value for Gretel with a default of 0; key 1Witch_Unlocked reads
		/// Gretel1Witch_Unlocked.
		/// </summary>
		static object Costume(string key)
		{
			return SaveSlot.instance.GetData(SaveSlot.savetype.CHARACTER_COSTUME, "Gretel" + key, 0);
		}

		[Fact]
		public void ASuitIsTriedOnUnlockedBoughtWithCoinsAndWorn()
		{
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Chapter_02Lock");
			MoneyMgr.Add("1000", MoneyType.SYSTEM);
			// The buttons and listeners are made before Store(), so events sent while the store
			// opens are recorded too.
			GameObject buy = UIKit.Button("BuyButton", "OnBuyAvatarButtonClick");
			GameObject select = UIKit.Button("SelectButton", "OnSelectAvatarButtonClick");
			List<string> cost = UIKit.Listen("SetAvatarCoinCost");
			List<string> showBuy = UIKit.Listen(AvatarStoreSystem.EVENT_SHOW_BUTTON_BUY);
			Store();
			Assert.Equal("DefaultCap", Worn("Cap"));
			// The save starts on the default suit, so the model wears its cap.
			Assert.Equal("1Default", Costume("Suits_SelectID"));

			UICamera.Click(OutfitIcon("1Witch"));
			EngineLoop.Run(60);
			Assert.Equal("WitchHelmet", Worn("Helmet"));
			Assert.Null(Worn("Cap"));
			Assert.Equal("WitchBody", Worn("Body"));
			// Stage01-05 is cleared (chapter 2 is open), so the suit unlocks and shows its price.
			Assert.Equal(1, Costume("1Witch_Unlocked"));
			// Exactly one cost event was sent, and it carries the suit's price of 800.
			Assert.Equal(new[] { "True:800" }, cost);
			Assert.Equal("True:", showBuy[^1]);

			UICamera.Click(buy);
			// The buy click asks for confirmation, and broadcasting the dialog's Yes event
			// confirms the purchase.
			EventManager.Broadcast("DialogYesNo-Yes", null, true, string.Empty);
			// 1000 − 800 leaves 200.
			Assert.Equal("200", MoneyMgr.Get());
			// A bought item reads 0 here, while one never bought falls back to the default of -1,
			// as the next test shows.
			Assert.Equal(0, SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, "1011", -1));
			// The suit's two items, 1011 and 1012, are listed and joined by a bar.
			Assert.Equal("1011|1012", AvatarStoreSystem.GetPurchasedItemID());

			UICamera.Click(select);
			Assert.Equal("1Witch", Costume("Suits_SelectID"));
			Assert.Equal("1011", Costume("Hat_SelectID"));
			// Selecting sets the worn item 1012 to 1 and drops item 1002 to 0.
			Assert.Equal(1, SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, "1012", -1));
			Assert.Equal(0, SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, "1002", -1));

			// After a restart the stage's player is dressed from the save.
			CostumeExchange.gretelUpperNumber = 0;
			CostumeExchange.gretelUnderNumber = 0;
			GameObject player = (GameObject)UnityEngine.Object.Instantiate(UIKit.Prefab("Prefabs/Avatar/GretelStore"));
			// The fresh clone still wears the prefab's default cap until the store's
			// CostumeExchange runs on it.
			Assert.Equal("DefaultCap", player.transform.Find("Cap").GetComponent<MeshFilter>().sharedMesh.name);
			// MotionPlayer names the character whose saved costume is applied.
			player.AddComponent<MotionPlayer>().m_myCharacterName = "Gretel";
			AvatarStoreSystem.CostumeExchange(player);
			Assert.Equal("WitchHelmet", player.transform.Find("Helmet").GetComponent<MeshFilter>().sharedMesh.name);
		}

		[Fact]
		public void OutfitsShortOfCoinsOrStarsCannotBeBought()
		{
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Chapter_02Lock");
			MoneyMgr.Add("300", MoneyType.SYSTEM);
			GameObject buy = UIKit.Button("BuyButton", "OnBuyAvatarButtonClick");
			Store();
			// These listeners are made after Store(), so they record only what the clicks cause.
			List<string> buyEnabled = UIKit.Listen("SetBuyAvatarButtonDisable");
			List<string> stars = UIKit.Listen("SetAvatarUnlockStarNum");
			List<string> needUnlock = UIKit.Listen(AvatarStoreSystem.EVENT_SHOW_BUTTON_NEED_UNLOCK);

			// The knight suit asks for 15 stars.
			UICamera.Click(OutfitIcon("1Knight"));
			EngineLoop.Run(60);
			Assert.Equal("True:", needUnlock[^1]);
			// Stars are shown as held/needed: 0 of 15.
			Assert.Equal("True:0/15", stars[^1]);
			Assert.Equal(0, Costume("1Knight_Unlocked"));

			// The witch hat alone: unlocked with chapter 2, 400 coins asked, 300 held.
			EventManager.Broadcast("OnAvatarPartsClick", null, true, "1");
			EngineLoop.Run(60);
			UICamera.Click(OutfitIcon("1011"));
			EngineLoop.Run(60);
			Assert.Equal(2, Costume("1011_Unlocked"));
			// False:0 means the buy button is disabled, since the 300 coins held are below the 400
			// asked.
			Assert.Equal("False:0", buyEnabled[^1]);

			UICamera.Click(buy);
			// With too few coins the buy click opens no dialog, so coins and items stay as they
			// were.
			Assert.False(DialogSystem.AnyDialogExist());
			Assert.Equal("300", MoneyMgr.Get());
			Assert.Equal(-1, SaveSlot.instance.GetData(SaveSlot.savetype.AVATAR_ITEM, "1011", -1));
		}

		[Fact]
		public void TheHatRowDraggedToRestShowsTheCentredHatsPriceOrLock()
		{
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Chapter_02Lock");
			MoneyMgr.Add("950", MoneyType.SYSTEM);
			Store();
			EventManager.Broadcast("OnAvatarPartsClick", null, true, "1");
			EngineLoop.Run(60);
			List<string> cost = UIKit.Listen("SetAvatarCoinCost");
			List<string> buyEnabled = UIKit.Listen("SetBuyAvatarButtonDisable");
			List<string> stars = UIKit.Listen("SetAvatarUnlockStarNum");
			UICenterOnChild center = m_scrollView.GetComponent<UICenterOnChild>();

			// Dragged one icon along and let go, the row rests on the witch hat: 400 of the 950 held.
			m_scrollView.MoveRelative(new Vector3(-170f, 0f, 0f));
			// Recenter snaps the list to the icon nearest the centre, as a release after dragging
			// would.
			center.Recenter();
			EngineLoop.Run(60);
			Assert.Equal("True:400", cost[^1]);
			// True:1 means buy is enabled, since the 950 held covers the 400 asked.
			Assert.Equal("True:1", buyEnabled[^1]);

			// One more: the knight hat asks for 15 stars and stays locked.
			m_scrollView.MoveRelative(new Vector3(-170f, 0f, 0f));
			center.Recenter();
			EngineLoop.Run(60);
			Assert.Equal("True:0/15", stars[^1]);
			Assert.Equal(0, Costume("1021_Unlocked"));
		}

		[Fact]
		public void ASuitWithAPieceOwnedCostsOnlyTheMissingPieces()
		{
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Chapter_02Lock");
			MoneyMgr.Add("1000", MoneyType.SYSTEM);
			GameObject buy = UIKit.Button("BuyButton", "OnBuyAvatarButtonClick");
			Store();

			EventManager.Broadcast("OnAvatarPartsClick", null, true, "1");
			EngineLoop.Run(60);
			UICamera.Click(OutfitIcon("1011"));
			EngineLoop.Run(60);
			UICamera.Click(buy);
			EventManager.Broadcast("DialogYesNo-Yes", null, true, string.Empty);
			// 1000 − 400 for the hat leaves 600.
			Assert.Equal("600", MoneyMgr.Get());

			List<string> cost = UIKit.Listen("SetAvatarCoinCost");
			List<string> buyEnabled = UIKit.Listen("SetBuyAvatarButtonDisable");
			EventManager.Broadcast("OnAvatarPartsClick", null, true, "0");
			EngineLoop.Run(60);
			UICamera.Click(OutfitIcon("1Witch"));
			EngineLoop.Run(60);
			// The suit's 800 drops to the clothes' 400 once the hat is owned, within the 600 held.
			Assert.Equal("True:400", cost[^1]);
			Assert.Equal("True:1", buyEnabled[^1]);
		}

		[Fact]
		public void HatSystemRestoresEachWearersHat()
		{
			GameObject[] hats = { UIKit.Prefab("Prefabs/Hat/Hat0"), UIKit.Prefab("Prefabs/Hat/Hat1") };
			hats[1].transform.position = new Vector3(0f, 2f, 0f);
			// No hat has been sent to Gretel yet, so the object starts with no children.
			HatSystem gretel = Make<HatSystem>("Gretel", h => { h.m_hatPrefab = hats; h.m_wearerName = "Gretel"; });
			EngineLoop.Frame();
			Assert.Equal(0, gretel.transform.childCount);

			// Sends hat index 1 to this wearer only; the new child takes the prefab's position (0,
			// 2, 0) as its local position.
			EventManager.SendObjectEvent(gretel.gameObject, "ChangeAvatarHat", null, true, "1");
			EngineLoop.Frame();
			Assert.Equal(1, gretel.transform.childCount);
			Assert.Equal(new Vector3(0f, 2f, 0f), gretel.transform.GetChild(0).localPosition);

			// Another scene: Gretel comes back wearing hat 1, Hansel has none.
			UnityEngine.Object.Destroy(gretel.gameObject);
			EngineLoop.Frame();
			gretel = Make<HatSystem>("Gretel", h => { h.m_hatPrefab = hats; h.m_wearerName = "Gretel"; });
			HatSystem hansel = Make<HatSystem>("Hansel", h => { h.m_hatPrefab = hats; h.m_wearerName = "Hansel"; });
			EngineLoop.Frame();
			// The choice is kept per wearer, so only Gretel's new HatSystem clones Hat1.
			Assert.Equal("Hat1(Clone)", gretel.transform.GetChild(0).name);
			Assert.Equal(0, hansel.transform.childCount);
		}
	}
}

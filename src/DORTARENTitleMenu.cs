/*
 * Drives a title screen that waits for a first touch, then swaps the title art for a menu of four
 * category buttons plus an edit button. Choosing a category parks the category buttons and reveals
 * that category's level buttons with a back button, and back reverses this. Start records every
 * button's layout position before parking all of them at (-10,0,0). Every later show or hide step
 * moves buttons between those recorded positions and the parked point, so the position fields must
 * be filled before any menu callback runs. A separate fade branch in Update blends a black overlay
 * to opaque over half a second and then loads m_startLevel.
 */
using UnityEngine;

public class DORTARENTitleMenu : MonoBehaviour
{
	public string m_startLevel;
	public GameObject m_fadeoutBlackTexture;
	public AudioClip m_titleBGM;

	public GameObject menuBack;
	public GameObject menuTextHint;
	public GameObject titleObj;

	public GameObject buttonBasic;
	public GameObject buttonSpecial;
	public GameObject buttonMulti;
	public GameObject buttonPuzzle;
	public GameObject buttonBack;
	public GameObject buttonEdit;

	public GameObject[] listBasic;
	public GameObject[] listSpecial;
	public GameObject[] listMulti;
	public GameObject[] listPuzzle;

	/// <summary>
	/// Layout positions captured in Start, used to put each button back after it has been parked.
	/// </summary>
	Vector3 posBasic;
	Vector3 posSpecial;
	Vector3 posMulti;
	Vector3 posPuzzle;
	Vector3 posBack;
	Vector3 posEdit;

	/// <summary>
	/// Parallel to the list array of the same name: element i holds the captured position of list
	/// element i, so both arrays must keep the same length and order.
	/// </summary>
	Vector3[] posListBasic;
	Vector3[] posListSpecial;
	Vector3[] posListMulti;
	Vector3[] posListPuzzle;

	float fadeoutTimer = 0.0f;
	bool fadeStart = false;
	/// <summary>
	/// The fade runs from fully transparent black to opaque black.
	/// </summary>
	static Color fromColor = new Color( 0.0f, 0.0f, 0.0f, 0.0f );
	static Color toColor = new Color( 0.0f, 0.0f, 0.0f, 1.0f );

	/// <summary>
	/// Set by the first touch in Update so the type menu opens only once; nothing here clears it.
	/// </summary>
	bool MenuShowed = false;


	void Start()
	{
		Time.timeScale = 1.0f;
		fadeStart = false;
		// Adds an AudioSource when the object has none, so PlayOneShot below has a source to play
		// through.
		if( !this.audio ) this.gameObject.AddComponent( typeof(AudioSource) );
		if( m_titleBGM ) this.audio.PlayOneShot( m_titleBGM );

		// Positions must be read before the parking lines below move the buttons, or the parked
		// point would be recorded as the layout position.
		posBasic = buttonBasic.transform.position;
		posSpecial = buttonSpecial.transform.position;
		posMulti = buttonMulti.transform.position;
		posPuzzle = buttonPuzzle.transform.position;
		posBack = buttonBack.transform.position;
		posEdit = buttonEdit.transform.position;

		buttonBasic.transform.position = new Vector3(-10, 0, 0);
		buttonSpecial.transform.position = new Vector3(-10, 0, 0);
		buttonMulti.transform.position = new Vector3(-10, 0, 0);
		buttonPuzzle.transform.position = new Vector3(-10, 0, 0);
		buttonBack.transform.position = new Vector3(-10, 0, 0);
		buttonEdit.transform.position = new Vector3(-10, 0, 0);

		// Each handler receives a bool; every handler in this class acts only when it is false and
		// does nothing when it is true.
		JalviRex.UIHelpButton.Register(buttonBasic, EnterBasicMenu);
		JalviRex.UIHelpButton.Register(buttonSpecial, EnterSpecialMenu);
		JalviRex.UIHelpButton.Register(buttonMulti, EnterMultiMenu);
		JalviRex.UIHelpButton.Register(buttonPuzzle, EnterPuzzleMenu);
		JalviRex.UIHelpButton.Register(buttonBack, BackButton);
		JalviRex.UIHelpButton.Register(buttonEdit, GoEditLevel);

		int count;
		count = listBasic.Length;
		posListBasic = new Vector3[count];
		for(int i=0;i<count;i++)
		{
			posListBasic[i] = listBasic[i].transform.position;
		}

		count = listSpecial.Length;
		posListSpecial = new Vector3[count];
		for(int i=0;i<count;i++)
		{
			posListSpecial[i] = listSpecial[i].transform.position;
		}

		count = listMulti.Length;
		posListMulti = new Vector3[count];
		for(int i=0;i<count;i++)
		{
			posListMulti[i] = listMulti[i].transform.position;
		}

		count = listPuzzle.Length;
		posListPuzzle = new Vector3[count];
		for(int i=0;i<count;i++)
		{
			posListPuzzle[i] = listPuzzle[i].transform.position;
		}

		// Level buttons start parked too, so only the title shows until the first touch.
		HideLevelButton();

		m_fadeoutBlackTexture.guiTexture.enabled = false;
	}
	
	/// <summary>
	/// The back button is left out here; it is placed only while a level list is shown.
	/// </summary>
	void EnterTypeMenu()
	{
		buttonBasic.transform.position = posBasic;
		buttonSpecial.transform.position = posSpecial;
		buttonMulti.transform.position = posMulti;
		buttonPuzzle.transform.position = posPuzzle;
		buttonEdit.transform.position = posEdit;
	}
	
	void LeaveTypeMenu()
	{
		buttonBasic.transform.position = new Vector3(-10, 0, 0);
		buttonSpecial.transform.position = new Vector3(-10, 0, 0);
		buttonMulti.transform.position = new Vector3(-10, 0, 0);
		buttonPuzzle.transform.position = new Vector3(-10, 0, 0);
		buttonEdit.transform.position = new Vector3(-10, 0, 0);
	}

	void EnterBasicMenu(bool hit)
	{
		// Replaces the type buttons with the basic level list, puts each item back at its captured
		// position, and shows back.
		if( hit )
		{}else{
		LeaveTypeMenu();

		int count;
		count = listBasic.Length;
		for(int i=0;i<count;i++)
		{
			listBasic[i].transform.position = posListBasic[i];
		}

		buttonBack.transform.position = posBack;
		}
	}
	
	void EnterSpecialMenu(bool hit)
	{
		if( hit )
		{}else{
		LeaveTypeMenu();

		int count;
		count = listSpecial.Length;
		for(int i=0;i<count;i++)
		{
			listSpecial[i].transform.position = posListSpecial[i];
		}
		
		buttonBack.transform.position = posBack;
		}
	}
	
	void EnterMultiMenu(bool hit)
	{
		if( hit )
		{}else{
		LeaveTypeMenu();

		int count;
		count = listMulti.Length;
		for(int i=0;i<count;i++)
		{
			listMulti[i].transform.position = posListMulti[i];
		}
		
		buttonBack.transform.position = posBack;
		}
	}
	
	void EnterPuzzleMenu(bool hit)
	{
		if( hit )
		{}else{
		LeaveTypeMenu();
		
		int count;
		count = listPuzzle.Length;
		for(int i=0;i<count;i++)
		{
			listPuzzle[i].transform.position = posListPuzzle[i];
		}
		
		buttonBack.transform.position = posBack;
		}
	}

	void HideLevelButton()
	{
		int count;
		count = listBasic.Length;
		for(int i=0;i<count;i++)
		{
			listBasic[i].transform.position = new Vector3(-10, 0, 0);
		}

		count = listSpecial.Length;
		for(int i=0;i<count;i++)
		{
			listSpecial[i].transform.position = new Vector3(-10, 0, 0);
		}

		count = listMulti.Length;
		for(int i=0;i<count;i++)
		{
			listMulti[i].transform.position = new Vector3(-10, 0, 0);
		}

		count = listPuzzle.Length;
		for(int i=0;i<count;i++)
		{
			listPuzzle[i].transform.position = new Vector3(-10, 0, 0);
		}
	}

	void BackButton(bool hit)
	{
		if( hit )
		{}else{
		// Parks every list, not only the open one, so back works whichever category was entered.
		HideLevelButton();

		buttonBack.transform.position = new Vector3(-10, 0, 0);

		EnterTypeMenu();
		}
	}

	void GoEditLevel(bool hit)
	{
		if( hit )
		{}else{
		Application.LoadLevel("EditLevel");
		}
	}

	void Update()
	{
		if( MenuShowed == false )
		{
			// Any touch in its Began phase opens the menu; the break stops after the first one so
			// the setup runs at most once.
			foreach (DORTARENTouch touch in DORTARENControl.touches.Values)
			{
				if (touch.phase == TouchPhase.Began)
				{
					menuBack.guiTexture.enabled = true;
					menuTextHint.guiText.enabled = true;
					titleObj.guiTexture.enabled = false;
					
					EnterTypeMenu();
					MenuShowed = true;
					break;
				}
			}
		}

		if( fadeStart )
		{
			// The fade lasts 0.5 seconds: at 0.25 s fLerp is 0.5 and the overlay is half opaque;
			// once fLerp passes 1 it is clamped and the start level is loaded.
			float fLerp = fadeoutTimer / 0.5f;

			if (fLerp > 1)
			{
				fLerp = 1.0f;
				Application.LoadLevel(m_startLevel);
			}
			m_fadeoutBlackTexture.guiTexture.color = Color.Lerp(fromColor, toColor, fLerp);
			// The timer advances after the color is set, so the first fading frame is drawn fully
			// transparent.
			fadeoutTimer += Time.deltaTime;
		}
	}
}

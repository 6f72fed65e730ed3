/*
 * Runs the game's menu and mission flow as a single persistent Unity object that draws every
 * screen in OnGUI according to one state value. The State setter does exit work for the old state
 * and entry work for the new one. Teachers start a scenario from a prefab or a magic word, and
 * pupils only from a magic word. Each path instantiates a Scenario, enters MissionLoading and
 * loads a level, and OnLevelWasLoaded then switches to Mission. While a teacher plays, a side
 * panel edits the scenario, re-encodes it as a syllable word and shrinks the main camera to make
 * room. Static helpers let other code ask whether input belongs to the world or to this GUI.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System;
using System.Text;

public class MissionManager : Singleton<MissionManager>
{
	/// <summary>
	/// Vertical offset below the screen centre where the back button and the scenario and
	/// magic-word areas begin.
	/// </summary>
	const float CENTER_TO_GUI_AREA = 130;

	/// <summary>
	/// Current screen; change it through State, never directly, so the setter's exit and entry work
	/// runs (static queries read this field directly).
	/// </summary>
	MissionManagerState mState;
	/// <summary>
	/// Set when a scenario is started from a teacher screen and cleared on the pupil path; it
	/// enables the customization panel and hides the countdown timer.
	/// </summary>
	bool mbIsTeacher;
	string mstrPassword = string.Empty;
	
	const float PANEL_WIDTH = 400;
	const float OPEN_TIME = 0.25f;
	Vector2 mvScrollPosition = Vector2.zero;
	
	public Scenario[] maPredefinedScenarioPrefabs;
	public Texture2D mMagicIcon;
	Scenario mCurrentScenario;
	int miCurrentScenarioMission;
	
	public Texture2D mBlack;
	public Texture2D mQuitIcon;
	public GUISkin mSkin;
	
	bool mbInvalidPassword;

	const float RENDER_CAM_ASPECT_RATIO = 0.6f;
	const float RENDER_TEXTURE_WIDTH = 300;
	const float RENDER_TEXTURE_HEIGHT = 500;

	/// <summary>
	/// Animation state of the teacher side panel; Update advances the Opening and Closing states,
	/// and clicks on the tab start them.
	/// </summary>
	PanelStatus mIngamePanelStatus;
	/// <summary>
	/// Panel openness from 0 (hidden) to 1 (fully shown); it scales both the panel's x position and
	/// the main camera's width.
	/// </summary>
	float mfAperture;
	/// <summary>
	/// Filled only while the panel or menu is drawn in the current GUI pass, so MouseIsOverPanel
	/// reports only visible widgets.
	/// </summary>
	Rect mPanelRect;
	Rect mTabRect;
	Rect mMenuRect;
	
	/// <summary>
	/// Index into maPredefinedScenarioPrefabs whose predefined word prefills the pupil's magic-word
	/// field.
	/// </summary>
	int miDefaultPupilScenario;
	public GameObject mRenderCameraPivot;
	public Camera mRenderCamera;
	public Camera foregroundCamera;
	
	Character mInfoSheetCharacter;
	public GameObject mInfoSheetModelClone;
	Rect mInfoSheetTextureRect;

	bool mbTimeout;

	public Texture mLogos;
	public TextAsset mLegalInfo;
	public TextAsset mCredits;
	Vector2 mvCreditsScroll;
	Vector2 mvLegalInfoScroll;
	
	public TextAsset mMagicSyllablesFile;
	/// <summary>
	/// Syllable table where the syllable at index b encodes byte value b, so it needs at least 256
	/// distinct entries; checksum and byte indexes range from 0 to 255.
	/// </summary>
	string[] maMagicSyllabes;
	/// <summary>
	/// Character limit of both magic-word text fields.
	/// </summary>
	const int MAX_LENGTH_MAGIC_WORD = 27;
	/// <summary>
	/// Number decoded by ConvertToMagicNumber and consumed, bit by bit, by
	/// StartScenarioWithMagicNumber, so the two must be called in that order.
	/// </summary>
	ulong mlMagicNumber;
	bool mbInvalidMagicWord;
	
	public Texture2D mDarkVeil;
	public Texture2D[] maHelpIllustrations;
	public Texture2D[] maHelpIllustrations_Touch;

	/// <summary>
	/// Panel labels indexed by character-type bit position; the loop in DisplayCustomizationPanel
	/// needs one entry per CharacterType name, and the text before the first colon is shown bold.
	/// </summary>
	string[] maCharacterTypeNames = new string[]{"Préfet : Intérêts nationaux",
		"Fonctionnaire de l'Union Européenne : Intérêts de l'Europe",
		"Président du Conseil Régional : Intérêts de la région",
		"Chargé de mission de la DREAL : Politiques écologiques de la région",
		"Banquier : L'intéret des investisseurs",
		"Chef de grande entreprise concessionnaire : Rentabilité de la ligne",
		"Maires des villes : Intérêts des agglomérations",
		"Maires des villages : Intérêts des communes rurales",
		"Conseiller municipal d'opposition : Problématique des villes dortoirs",
		"Naturaliste, marais : Espèces fictives et amusantes, rebondissement avec chasseur",
		"Naturaliste, ripisylve : L'exemple de la grande mulette. (Personnage apparait seulement quand on traverse la zone.)",
		"Naturaliste, coteau calcaire : L'exemple des orchidées",
		"Responsable de parc régional : Différences parc régional - parc national ",
		"Employé de l'ARS : Zones de protection d'eau",
		"Archéologue de l'INRAP\t: Protection des sites archéologiques",
		"Riverains : Intéret des riverains urbains et ruraux",
		"Agriculteurs : Intéret des agriculteurs, remembrement",
		"Chasseur : Protection du gibier, rebondissement avec Naturaliste (marais) et préfet",
		"Petits entrepreneurs : Intéret des entrepreneurs BTP et autres"
		};
	
	string[] maVocabularyLevels = {"5ème", "3ème", "Lycée"};
	string[] maDifficultyLevels = {"Très facile", "Facile", "Moyen", "Difficile"};
	string mstrMagicWord = "Ratimalakorato";
	/// <summary>
	/// Prefab index set when the typed word equals a predefined word, otherwise -1; it tells
	/// StartScenarioWithMagicNumber to skip bit decoding.
	/// </summary>
	int miScenarioWithPredefinedMagicWord = -1;
	
	public override void AwakeSingleton()
	{
		// Both objects must survive Application.LoadLevel, because this manager drives level
		// changes and keeps the scenario as a child.
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(foregroundCamera.gameObject);
		
		// Decompose the syllabes file.
		maMagicSyllabes = Regex.Replace(mMagicSyllablesFile.text, @"\r\n?|\n", " ").Split(' ');

		// Each byte value 0 to 255 needs a unique syllable: with duplicates, Array.IndexOf in
		// decoding would return the first match and produce a different byte than was encoded.
		for (int i = 0; i < 256; ++i)
		{
			for (int u = i + 1; u < 256; ++u)
			{
				if (maMagicSyllabes[i] == maMagicSyllabes[u])
				{
					Debug.LogError("Double magic syllabe " + maMagicSyllabes[i]);
				}
			}
		}
		
		// 0.6 equals RENDER_TEXTURE_WIDTH / RENDER_TEXTURE_HEIGHT (300 / 500), so the model
		// renders undistorted into the info sheet slot. The camera stays off until a sheet opens.
		mRenderCamera.aspect = RENDER_CAM_ASPECT_RATIO;
		mRenderCamera.enabled = false;
	}
	
	/// <summary>
	/// Null until a scenario has been started; otherwise the mission at miCurrentScenarioMission.
	/// </summary>
	public Mission CurrentMission
	{
		get
		{
			if (mCurrentScenario == null)
			{
				return null;
			}
			
			return mCurrentScenario.maMissions[miCurrentScenarioMission];
		}
	}

	public MissionManagerState State
	{
		get { return mState; }
		set
		{
			// Exit actions for the state being left: leaving Mission hides the panel and gives the
			// main camera the full screen again, and leaving the info sheet stops the render
			// camera.
			switch (mState)
			{
				case MissionManagerState.Mission:
					mIngamePanelStatus = PanelStatus.Hidden;
					mfAperture = 0;
					AdjustMainCameraRect();
					break;
				case MissionManagerState.CharacterInfoSheet:
					mRenderCamera.enabled = false;
					break;
			}
			
			mState = value;
			
			// Entry actions run even when the new value equals the old one, so reassigning a state
			// also resets its fields.
			switch (mState)
			{
				case MissionManagerState.TeacherPassword:
					mbInvalidPassword = false;
					mstrPassword = string.Empty;
					break;
				case MissionManagerState.TeacherMagicWord:
					mbInvalidMagicWord = false;
					mstrMagicWord = string.Empty;
					break;
				case MissionManagerState.PupilMagicWord:
					mbInvalidMagicWord = false;
					mstrMagicWord = maPredefinedScenarioPrefabs[miDefaultPupilScenario].mstrPredefinedMagicalWord;
					break;
				case MissionManagerState.Mission:
					// Only teachers get the panel, and it starts Closed; OnLevelWasLoaded then
					// sets it Opening. Entering Mission also clears a previous timeout.
					if (mbIsTeacher)
					{
						mIngamePanelStatus = PanelStatus.Closed;
					}
					mbTimeout = false;
					break;
				case MissionManagerState.EndScreen:
					Singleton<InputControl>.Instance.OnEnterFinalOverview();
					break;
			}
		}
	}
	
	public void OnGUI()
	{
		GUI.skin = mSkin;
		GUI.depth = -10000;
		
		// Reset on every GUI event, so a panel or tab that is not drawn this pass no longer blocks
		// world input.
		mPanelRect = new Rect();
		mTabRect = new Rect();
		
		// mMenuRect is cleared only on Repaint, because the menus reassign it only on Repaint; the
		// last painted menu area stays valid through the input events that follow.
		if (Event.current.type == EventType.Repaint)
		{
			if (foregroundCamera != null)
			{
				foregroundCamera.Render();
			}
			mMenuRect = new Rect();
		}
		
		// Enter in a text field arrives as a KeyDown with character '\n' and acts like the OK
		// button on the password and magic-word screens.
		bool bPressedEnter = Event.current.type == EventType.KeyDown && Event.current.character == '\n';
		switch(mState)
		{
			case MissionManagerState.StartScreen:
				break;
			case MissionManagerState.TeacherPassword:
				
				float fLogoHeight = Screen.height/5;
				if( GUI.Button( new Rect( 0, Screen.height/2 + fLogoHeight, 50, 200 ), string.Empty, mSkin.FindStyle("BackButton") ) )
				{
					State = MissionManagerState.StartScreen;
				}
				
				GUILayout.BeginArea(new Rect(0, Screen.height/2 + fLogoHeight, Screen.width, Screen.height/2 - fLogoHeight));
				MyGUILayout.BeginCenter();
				GUILayout.Label(Localized.Text("#menu.password", "blue"), mSkin.FindStyle("MenuLabel"));
				GUILayout.BeginHorizontal();
				// The field accepts at most 20 characters and masks them with '*'. Any edit clears
				// the previous error message.
				string check = GUILayout.PasswordField(mstrPassword, '*', 20, mSkin.FindStyle("MenuTextField"), GUILayout.Height(70));
				if( check != mstrPassword )
				{
					mbInvalidPassword = false;
				}
				mstrPassword = check;
				if(GUILayout.Button(Localized.Text("#generic.interface.ok", "blue"), mSkin.FindStyle("MenuButton"), GUILayout.Width(100)) || bPressedEnter)
				{
					// Success moves straight to the scenario list; the password itself stays in
					// mstrPassword until the next entry into TeacherPassword clears it.
					if( IsValidTeacherPassword(mstrPassword) )
					{
						State = MissionManagerState.TeacherChoiceScenario;
					}
					else
					{
						mbInvalidPassword = true;
					}
				}
				GUILayout.EndHorizontal();
				if( mbInvalidPassword )
				{
					GUI.color = Color.red;
					GUILayout.Label(Localized.Text("#menu.password.bad", "blue"), mSkin.FindStyle("MenuLabel"));
					GUI.color = Color.white;
				}
				else
				{
					// Blank label keeps the error row's height reserved, so the layout does not
					// jump when the message appears.
					GUILayout.Label("   ", mSkin.FindStyle("MenuLabel"));
				}
				MyGUILayout.EndCenter();
				GUILayout.EndArea();
				break;
			case MissionManagerState.TeacherChoiceScenario:
				if( GUI.Button( new Rect( 0, Screen.height/2 + CENTER_TO_GUI_AREA, 50, 200 ), string.Empty, mSkin.FindStyle("BackButton") ) )
				{
					State = MissionManagerState.StartScreen;
				}
				
				int iMaxButtonCount = maPredefinedScenarioPrefabs.Length + 1;
				
				GUILayout.BeginArea(new Rect(0, Screen.height/2 + CENTER_TO_GUI_AREA, Screen.width, Screen.height/2 - CENTER_TO_GUI_AREA));
				MyGUILayout.BeginCenter();
				GUILayout.BeginHorizontal();
				// One button per predefined prefab, then a final button leading to magic-word
				// entry.
				for(int i = 0; i < maPredefinedScenarioPrefabs.Length; i++)
				{
					Scenario scenario = maPredefinedScenarioPrefabs[i];
					if(GUILayout.Button(new GUIContent("\n" + scenario.mstrDescription, scenario.mImage), mSkin.FindStyle("ScenarioButton")))
					{
						mbIsTeacher = true;
						StartPredefinedScenario(i);
					}
				}
				if(GUILayout.Button(new GUIContent(Localized.Text("#menu.scenario", "blue"), mMagicIcon), mSkin.FindStyle("ScenarioButton")))
				{
					State = MissionManagerState.TeacherMagicWord;
				}
				GUILayout.EndHorizontal();
				MyGUILayout.EndCenter();
				GUILayout.EndArea();
				break;
			case MissionManagerState.TeacherMagicWord:
				if( GUI.Button( new Rect( 0, Screen.height/2 + CENTER_TO_GUI_AREA, 50, 200 ), string.Empty, mSkin.FindStyle("BackButton") ) )
				{
					State = MissionManagerState.TeacherChoiceScenario;
				}
				
				GUILayout.BeginArea(new Rect(0, Screen.height/2 + CENTER_TO_GUI_AREA, Screen.width, Screen.height/2 - CENTER_TO_GUI_AREA));
				MyGUILayout.BeginCenter();
				GUILayout.Label(Localized.Text("#menu.magic", "blue"), mSkin.FindStyle("MenuLabel"));
				GUILayout.BeginHorizontal();
				// Input is lowercased every frame and limited to MAX_LENGTH_MAGIC_WORD characters.
				string strMagicWordCheck = GUILayout.TextField(mstrMagicWord, MAX_LENGTH_MAGIC_WORD, mSkin.FindStyle("MagicTextField"), GUILayout.Width(700)).ToLower();
				if( strMagicWordCheck != mstrMagicWord )
				{
					mbInvalidMagicWord = false;
				}
				mstrMagicWord = strMagicWordCheck;
				if(GUILayout.Button(Localized.Text("#generic.interface.ok", "blue"), mSkin.FindStyle("MenuButton"), GUILayout.Width(100)) || bPressedEnter)
				{
					// ConvertToMagicNumber stores the decoded number (or a predefined index),
					// which StartScenarioWithMagicNumber then consumes.
					if( ConvertToMagicNumber(mstrMagicWord) )
					{
						mbIsTeacher = true;
						StartScenarioWithMagicNumber();
					}
					else
					{
						mbInvalidMagicWord = true;
					}
				}
				GUILayout.EndHorizontal();
				if( mbInvalidMagicWord )
				{
					GUI.color = Color.red;
					GUILayout.Label(Localized.Text("#menu.magic.bad", "blue"), mSkin.FindStyle("MenuLabel"));
					GUI.color = Color.white;
				}
				else
				{
					GUILayout.Label("   ", mSkin.FindStyle("MenuLabel"));
				}
				MyGUILayout.EndCenter();
				GUILayout.EndArea();
				break;
			case MissionManagerState.LegalInfo:
				GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
				mvLegalInfoScroll = GUILayout.BeginScrollView( mvLegalInfoScroll );
				GUILayout.BeginHorizontal();
				GUILayout.Space(50);
				// The "#version" placeholder in the text asset is replaced with the running
				// version string.
				GUILayout.Label(mLegalInfo.text.Replace("#version", Singleton<Version>.Instance.mstrVersion), mSkin.FindStyle("LegalInfo"));
				GUILayout.EndHorizontal();
				GUILayout.EndScrollView();
				GUILayout.EndArea();
				if( GUI.Button( new Rect( 0, Screen.height/2 - 100, 50, 200 ), string.Empty, mSkin.FindStyle("BackButton") ) )
				{
					State = MissionManagerState.StartScreen;
				}
				break;
			case MissionManagerState.Credits:
				GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
				mvCreditsScroll = GUILayout.BeginScrollView( mvCreditsScroll );
				GUILayout.BeginHorizontal();
				GUILayout.Space(50);
				GUILayout.Label(mCredits.text.Replace("#version", Singleton<Version>.Instance.mstrVersion), mSkin.FindStyle("LegalInfo"));
				GUILayout.EndHorizontal();
				GUILayout.EndScrollView();
				GUILayout.EndArea();
				
				if( GUI.Button( new Rect( 0, Screen.height/2 - 100, 50, 200 ), string.Empty, mSkin.FindStyle("BackButton") ) )
				{
					State = MissionManagerState.StartScreen;
				}
				break;
			case MissionManagerState.ScreenNotYetImplemented:
				if( GUI.Button( new Rect( 0, Screen.height/2 + CENTER_TO_GUI_AREA, 50, 200 ), string.Empty, mSkin.FindStyle("BackButton") ) )
				{
					State = MissionManagerState.StartScreen;
				}
				
				GUILayout.BeginArea(new Rect(0, Screen.height/2 + CENTER_TO_GUI_AREA, Screen.width, Screen.height/2 - CENTER_TO_GUI_AREA));
				MyGUILayout.BeginCenter();
				GUILayout.Label(Localized.Text("#generic.notimplemented.screen", "blue"), mSkin.FindStyle("MenuLabel"));
				MyGUILayout.EndCenter();
				GUILayout.EndArea();
				break;
			case MissionManagerState.MissionLoading:
				Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);
				GUI.DrawTexture(screenRect, mBlack);
				
				GUILayout.BeginArea(screenRect);
				MyGUILayout.BeginCenter();
				GUILayout.Label(Localized.Text("#generic.interface.loading", "blue"), mSkin.FindStyle("MenuLabel"));
				MyGUILayout.EndCenter();
				GUILayout.EndArea();
				break;
			case MissionManagerState.Mission:
				// While the menu is closed, only the compact timer is drawn; the teacher panel is
				// drawn on top in both cases.
				if( Singleton<InputControl>.Instance.ShallIDisplayMenu )
				{
					DisplayIngameMenu();
				}
				else
				{
					DisplayTimerInCorner();
				}
				if( mbIsTeacher )
				{
					DisplayCustomizationPanel();
				}
				break;
			case MissionManagerState.Instructions:
				DisplayHelpScreen();
				break;
			case MissionManagerState.CharacterInfoSheet:
				DisplayCharacterInfoSheet();
				break;
			case MissionManagerState.EndScreen:
				DisplayEndScreenMenu();
				break;
			case MissionManagerState.PupilMagicWord:
				float fLogoHeight2 = Screen.height/5;
				if( GUI.Button( new Rect( 0, Screen.height/2 + fLogoHeight2, 50, 200 ), string.Empty, mSkin.FindStyle("BackButton") ) )
				{
					State = MissionManagerState.StartScreen;
				}
				
				GUILayout.BeginArea(new Rect(0, Screen.height/2 + fLogoHeight2, Screen.width, Screen.height/2 - CENTER_TO_GUI_AREA));
				MyGUILayout.BeginCenter();
				GUILayout.Label(Localized.Text("#menu.magic", "blue"), mSkin.FindStyle("MenuLabel"));
				GUILayout.BeginHorizontal();
				// Same entry logic as the teacher magic-word screen, except that a successful
				// start clears mbIsTeacher, so no panel appears and the timer is shown.
				strMagicWordCheck = GUILayout.TextField(mstrMagicWord, MAX_LENGTH_MAGIC_WORD, mSkin.FindStyle("MagicTextField"), GUILayout.Width(700)).ToLower();
				if( strMagicWordCheck != mstrMagicWord )
				{
					mbInvalidMagicWord = false;
				}
				mstrMagicWord = strMagicWordCheck;
				if(GUILayout.Button(Localized.Text("#generic.interface.ok", "blue"), mSkin.FindStyle("MenuButton"), GUILayout.Width(100)) || bPressedEnter)
				{
					if( ConvertToMagicNumber(mstrMagicWord) )
					{
						mbIsTeacher = false;
						StartScenarioWithMagicNumber();
					}
					else
					{
						mbInvalidMagicWord = true;
					}
				}
				GUILayout.EndHorizontal();
				if( mbInvalidMagicWord )
				{
					GUI.color = Color.red;
					GUILayout.Label(Localized.Text("#menu.magic.bad", "blue"), mSkin.FindStyle("MenuLabel"));
					GUI.color = Color.white;
				}
				else
				{
					GUILayout.Label("   ", mSkin.FindStyle("MenuLabel"));
				}
				MyGUILayout.EndCenter();
				GUILayout.EndArea();

				break;
				
		}
	}
	
	/// <summary>
	/// Draws the teacher panel that edits mCurrentScenario in place. Every change calls
	/// OnSettingChanged, which rebuilds the magic word shown at the bottom and refreshes active
	/// characters. Choosing another map reloads the level.
	/// </summary>
	void DisplayCustomizationPanel()
	{
		Mission mission = mCurrentScenario.maMissions[miCurrentScenarioMission];

		BeginPanel();
		GUILayout.Label(Localized.Text("#settings.general", "blue"), mSkin.FindStyle("MenuLabel"));
		
		// Time limit
		if(mCurrentScenario.miTimeLimit > 0)
		{
			GUILayout.BeginHorizontal();
			if(!GUILayout.Toggle(true, Localized.Text("#settings.time", "blue") + " : " + mCurrentScenario.miTimeLimit + " min", mSkin.FindStyle("PanelToggleWhite")))
			{
				mCurrentScenario.miTimeLimit = 0;
				OnSettingChanged();
			}
			if(GUILayout.Button("+", GUILayout.Width(25), GUILayout.Height(25)) && mCurrentScenario.miTimeLimit < 60)
			{
				mCurrentScenario.miTimeLimit += 10;
				OnSettingChanged();
			}
			if(GUILayout.Button("-", GUILayout.Width(25), GUILayout.Height(25)) && mCurrentScenario.miTimeLimit > 10)
			{
				mCurrentScenario.miTimeLimit -= 10;
				OnSettingChanged();
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		else if(GUILayout.Toggle(false, Localized.Text("#settings.time", "blue"), mSkin.FindStyle("PanelToggleWhite")))
		{
			mCurrentScenario.miTimeLimit = 20;
			OnSettingChanged();
		}
		GUILayout.Label("", mSkin.FindStyle("-------"));
		
		// Vocabulary
		GUILayout.Label(Localized.Text("#settings.vocabulary", "blue"));
		GUILayout.BeginHorizontal();
		for(int i = 0; i < maVocabularyLevels.Length; i++)
		{
			// Toggles act as radio buttons: the selected level is drawn as always on, and clicking
			// another one selects it.
			if( mCurrentScenario.miVocabulary == i )
			{
				GUILayout.Toggle(true, maVocabularyLevels[i], mSkin.FindStyle("Button"));
			}
			else
			{
				if(GUILayout.Toggle(false, maVocabularyLevels[i], mSkin.FindStyle("Button")))
				{
					mCurrentScenario.miVocabulary = i;
					OnSettingChanged();
				}
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.Label(string.Empty, mSkin.FindStyle("-------"));
		
		// Difficulty
		GUILayout.Label(Localized.Text("#settings.difficulty", "blue"));
		GUILayout.BeginHorizontal();
		for(int i = 0; i < maDifficultyLevels.Length; i++)
		{
			if( mCurrentScenario.miDifficulty == i )
			{
				GUILayout.Toggle(true, maDifficultyLevels[i], mSkin.FindStyle("Button"));
			}
			else
			{
				if(GUILayout.Toggle(false, maDifficultyLevels[i], mSkin.FindStyle("Button")))
				{
					mCurrentScenario.miDifficulty = i;
					OnSettingChanged();
				}
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.Label(string.Empty, mSkin.FindStyle("-------"));
		
		// Map buttons appear only for multi-mission scenarios. Clicking one enters MissionLoading
		// before loading, so OnLevelWasLoaded returns to Mission.
		if(mCurrentScenario.maMissions.Length > 1)
		{
			// Maps
			GUILayout.Label(Localized.Text("#settings.map", "blue"));
			GUILayout.BeginHorizontal();
			for(int i = 0; i < mCurrentScenario.maMissions.Length; i++)
			{
				if( i == miCurrentScenarioMission )
				{
					GUILayout.Toggle(true, mCurrentScenario.maMissions[i].mstrName, mSkin.FindStyle("Button"));
				}
				else
				{
					if(GUILayout.Button(mCurrentScenario.maMissions[i].mstrName, mSkin.FindStyle("Button")))
					{
						miCurrentScenarioMission = i;
						State = MissionManagerState.MissionLoading;
						Application.LoadLevel(mCurrentScenario.maMissions[miCurrentScenarioMission].mstrLevel);
					}
				}
			}
			GUILayout.EndHorizontal();
		}
		
		// Characters
		GUILayout.Label("", mSkin.FindStyle("-------"));
		GUILayout.Label(Localized.Text("#settings.actors", "blue"), mSkin.FindStyle("MenuLabel"));
		
		mvScrollPosition = GUILayout.BeginScrollView( mvScrollPosition );
		
		for ( int i = 0; i < System.Enum.GetNames(typeof(CharacterType)).Length; ++i )
		{
			if ( i > 0 )
			{
				GUILayout.Label("", mSkin.FindStyle("-------"));
			}
			
			// Bit i of the mission mask corresponds to the i-th CharacterType name. Because the
			// bit's state is tested first, -= and += here clear and set just that bit.
			int iFlag = 1 << i;
			string strText = "<b>" + maCharacterTypeNames[i].Replace(":", "</b>: \n");
			if( (mission.mCharacterTypeMask & (CharacterType)iFlag) != 0)
			{
				if( !GUILayout.Toggle(true, strText, mSkin.FindStyle("PanelToggle")) )
				{
					mission.mCharacterTypeMask -= iFlag;
					OnSettingChanged();
					// Removing the type of the selected character also deselects it, so no
					// selection refers to a type that was hidden.
					if( Character.SelectedCharacter != null && Character.SelectedCharacter.mCharacterType == (CharacterType)iFlag )
					{
						Character.Unselect();
					}
				}
			}
			else
			{
				if( GUILayout.Toggle(false, strText, mSkin.FindStyle("PanelToggle")) )
				{
					mission.mCharacterTypeMask += iFlag;
					OnSettingChanged();
				}
			}
		}
			
		GUILayout.EndScrollView();
		
		GUILayout.Label("", mSkin.FindStyle("-------"));
		
		GUILayout.Label(Localized.Text("#menu.magic.settings", "blue"));
		// Return value is discarded, so the field only displays the current word for copying; it
		// cannot be edited.
		GUILayout.TextField(mstrMagicWord, mSkin.FindStyle("MagicWord"));
		GUILayout.Label(Localized.Text("#menu.magic.instructions", "blue"));
		
		if(GUILayout.Button(Localized.Text("#generic.interface.back", "blue")))
		{
			State = MissionManagerState.TeacherChoiceScenario;
			Application.LoadLevel("StartMenu");
		}
		EndPanel();
	}
	
	bool IsValidTeacherPassword(string strPassword)
	{
		// Lowercasing and trimming make the password case-insensitive and ignore surrounding
		// spaces before hashing.
		strPassword = strPassword.ToLower().Trim();
		return GetStringSha1Hash(strPassword) == "463153256836DBDC1A8FB73C489A90536486D2F4";
	}
	bool IsOldTeacherPassword(string strPassword)
	{
		strPassword = strPassword.ToLower().Trim();
		return GetStringSha1Hash(strPassword) == "876098221828FE0436F2B9BEE1775265A77B9BDE";
	}
	
	/// <summary>
	/// Returns the SHA-1 of the UTF-8 bytes as 40 uppercase hex characters with the dashes from
	/// BitConverter removed; empty input returns an empty string without hashing.
	/// </summary>
	string GetStringSha1Hash(string text)
	{
		// For string use UTF8 encoding
		if (text == string.Empty) return string.Empty;
	 
		var sha1 = new SHA1Managed();
 
		byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
		byte[] hash = sha1.ComputeHash(data);
		return System.BitConverter.ToString(hash).Replace("-", string.Empty);
	
	}
	
	void BeginPanel()
	{
		// Panel slides in from the right edge: with a width of 1600 and aperture 0.5, x = 1600 -
		// 400 * 0.5 = 1400.
		mPanelRect = new Rect(Screen.width - PANEL_WIDTH * mfAperture, 0, PANEL_WIDTH, Screen.height);
		GUILayout.BeginArea(mPanelRect, mSkin.FindStyle("Panel"));
	}
	
	void EndPanel()
	{

		GUILayout.EndArea();
		
		// Tab sits just left of the panel's edge and near the bottom. Its style shows close when
		// the panel is Open and open otherwise.
		GUIStyle sTabStyle = mIngamePanelStatus == PanelStatus.Open ? mSkin.FindStyle("PanelTabClose") : mSkin.FindStyle("PanelTabOpen");
		mTabRect = new Rect(Screen.width - PANEL_WIDTH * mfAperture - sTabStyle.fixedWidth + 1, Screen.height - sTabStyle.fixedHeight - 10, sTabStyle.fixedWidth, sTabStyle.fixedHeight);
		if(GUI.Button(mTabRect, string.Empty, sTabStyle))
		{
			Debug.Log("mIngamePanelStatus = " + mIngamePanelStatus);
			// Clicks during Opening or Closing are ignored, so an animation always runs to its
			// end.
			switch(mIngamePanelStatus)
			{
				case PanelStatus.Open:   mIngamePanelStatus = PanelStatus.Closing; break;
				case PanelStatus.Closed: mIngamePanelStatus = PanelStatus.Opening; break;
			}
		}
	}

	void DisplayIngameMenu()
	{
		// The -10 is to remove an artifact seen when hidden outside the main camera bounds.
		GUILayout.BeginArea(new Rect(0, 10, Screen.width - 10 - PANEL_WIDTH * mfAperture, 500));
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical(GUILayout.MinWidth(220));
					if(GUILayout.Button(Localized.Text("#game.menu.end", "blue")))	State = MissionManagerState.EndScreen;
					if(GUILayout.Button(Localized.Text("#game.menu.retry", "blue")))
					{
						// Retry reloads the current level through MissionLoading, which restarts
						// Time.timeSinceLevelLoad and therefore the countdown.
						State = MissionManagerState.MissionLoading;
						Application.LoadLevel(Application.loadedLevel);
					}
                    switch (Application.platform)
                    {
                        case RuntimePlatform.WindowsPlayer:
                        case RuntimePlatform.WindowsEditor:
                            if(GUILayout.Button(Localized.Text("#game.glossary", "blue")))
                            {
                                Debug.Log("file:///" + Application.streamingAssetsPath + "/Glossaire.pdf");
                                Application.OpenURL("file:///" + Application.streamingAssetsPath + "/Glossaire.pdf");
                            }
                            break;
                        case RuntimePlatform.OSXEditor:
                        case RuntimePlatform.OSXPlayer:
                            if (GUILayout.Button(Localized.Text("#game.glossary", "blue")))
                            {
                                // Spaces in the streaming-assets path are encoded as %20 only for
                                // the macOS file URL.
                                Debug.Log(("file:///" + Application.streamingAssetsPath + "/Glossaire.pdf").Replace(" ", "%20"));
                                Application.OpenURL(("file:///" + Application.streamingAssetsPath + "/Glossaire.pdf").Replace(" ", "%20"));
                            }
                            break;
                    }
					if(GUILayout.Button(Localized.Text("#game.menu.howto", "blue")))	State = MissionManagerState.Instructions;
					DisplayTimer(false);
					GUILayout.Space(20);
				GUILayout.EndVertical();
				if( Event.current.type == EventType.Repaint )
				{
					mMenuRect = GUILayoutUtility.GetLastRect();
				}
			GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

    void DisplayEndScreenMenu()
	{
		// La valeur 10 est utilisée sur la largeur pour supprimer un artefact qui apparaît lorsque l'écran est hors de la caméra principale.
		GUILayout.BeginArea(new Rect(0, 10, Screen.width - 10, 500));
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical(GUILayout.MinWidth(220));
					// Once time has run out, the timeout notice replaces the button that returns
					// to the mission.
					if(mbTimeout)
					{
						DisplayTimeout();
					}
					else
					{
						if(GUILayout.Button(Localized.Text("#game.menu.mission", "blue")))		State = MissionManagerState.Mission;
					}
                    switch (Application.platform)
                    {
                        case RuntimePlatform.OSXEditor:
                        case RuntimePlatform.OSXPlayer:
                        case RuntimePlatform.WindowsPlayer:
                        case RuntimePlatform.WindowsEditor:
                            if (GUILayout.Button(Localized.Text("#game.screenshot", "blue")))			StartCoroutine(SaveScreenshot());
                            break;
                    }
					if(GUILayout.Button(Localized.Text("#game.menu", "blue")))
					{
						State = MissionManagerState.StartScreen;
						Application.LoadLevel("StartMenu");
					}
					// Next is offered only when a later mission exists in the scenario; the index
					// is advanced before its level is loaded.
					if(miCurrentScenarioMission < mCurrentScenario.maMissions.Length-1 && GUILayout.Button(Localized.Text("#game.menu.next", "blue")))
					{
						State = MissionManagerState.MissionLoading;
						miCurrentScenarioMission++;
						Application.LoadLevel(mCurrentScenario.maMissions[miCurrentScenarioMission].mstrLevel);
					}
					
					DisplayTimer(false);
					GUILayout.Space(20);
				GUILayout.EndVertical();
				if( Event.current.type == EventType.Repaint )
				{
					mMenuRect = GUILayoutUtility.GetLastRect();
				}
			GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}

	void DisplayTimerInCorner()
	{
		GUILayout.BeginArea(new Rect(0, 2, Screen.width - 2, 500));
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				DisplayTimer(true);
			GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Countdown shown only to pupils with a time limit. Remaining seconds = limit * 60 -
	/// floor(time since level load); for a 20-minute limit after 1190.4 s this is 10, drawn as
	/// "0:10" and flashing red and yellow each half second because it is under 15. Under 60 it is
	/// yellow.
	/// </summary>
	void DisplayTimer(bool bShort = false)
	{
		if(!mbIsTeacher && mCurrentScenario.miTimeLimit > 0 && !mbTimeout)
		{
			int iTime = (mCurrentScenario.miTimeLimit * 60) - Mathf.FloorToInt(Time.timeSinceLevelLoad);
			if(iTime < 15)
			{
				if( Time.timeSinceLevelLoad % 1.0f < 0.5f )
				{
					GUI.color = Color.red;
				}
				else
				{
					GUI.color = Color.yellow;
				}
			}
			else if(iTime < 60)
			{
				GUI.color = Color.yellow;
			}
			GUILayout.Label((bShort ? string.Empty : Localized.Text("#game.time.left", "blue")) + iTime / 60 + ":" + (iTime % 60).ToString("D2"), mSkin.FindStyle("Timeout"));
			GUI.color = Color.white;
			// Timeout is detected only on Repaint, so it happens once per drawn frame; it sets
			// mbTimeout, which stops the timer and moves Mission to the end screen.
			if(iTime <= 0 && Event.current.type == EventType.Repaint)
			{
				mbTimeout = true;
				if(State == MissionManagerState.Mission)
				{
					State = MissionManagerState.EndScreen;
				}
			}
		}
	}

	IEnumerator SaveScreenshot()
	{
		// Numbering persists in PlayerPrefs starting at 1, giving names such as
		// Screenshot_001.png, and advances after every attempt, even failed ones.
		int iScreenshotNumber = PlayerPrefs.GetInt("ScreenshotNumber", 1);
		string strFilePathAndName = Application.persistentDataPath + "/Screenshots/Screenshot_" + iScreenshotNumber.ToString("D3") + ".png";
		try
		{
			if( !System.IO.Directory.Exists(Application.persistentDataPath + "/Screenshots") )
			{
				System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/Screenshots");
			}
			Application.CaptureScreenshot( strFilePathAndName );
			Debug.Log("Storing screenshot at " + strFilePathAndName);
		}
		catch(Exception e)
		{
			Debug.LogException(e);
		}

		int iSecurityCounter = 0;
		// The file is written only after the capture call returns, so the coroutine polls once per
		// frame for up to about 1000 frames before opening it.
		while(!System.IO.File.Exists(strFilePathAndName) && iSecurityCounter++ < 1000)
		{
			yield return null;
		}
		if(iSecurityCounter < 1000)
		{
			try
			{
				System.Diagnostics.Process.Start("file://" + strFilePathAndName);
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}
		}
		else
		{
			Debug.LogError("Screenshot not saved after 1000 frames");
		}

		PlayerPrefs.SetInt("ScreenshotNumber", iScreenshotNumber + 1);
	}

	void DisplayTimeout()
	{
		GUI.color = Color.red;

		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
			GUILayout.Label(Localized.Text("#game.time.elapsed", "blue"), mSkin.FindStyle("Timeout"));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUI.color = Color.white;
	}
	
	void DisplayHelpScreen()
	{
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), mDarkVeil);

		MyGUILayout.BeginAreaScreen();
		MyGUILayout.BeginCenter();
		GUILayout.BeginVertical(mSkin.FindStyle("Box"), GUILayout.MaxWidth(1000));
		GUILayout.Space(20);
	
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
			GUILayout.Label(new GUIContent(Localized.Text("#game.help1", "blue"), maHelpIllustrations[0]), mSkin.FindStyle("HelpBlock"));
			GUILayout.Label(new GUIContent(Localized.Text("#game.help2", "blue"), maHelpIllustrations[1]), mSkin.FindStyle("HelpBlock"));
			GUILayout.Label(new GUIContent(Localized.Text("#game.help3", "blue"), maHelpIllustrations[2]), mSkin.FindStyle("HelpBlock"));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
			GUILayout.Label(new GUIContent(Localized.Text("#game.help4", "blue"), maHelpIllustrations[3]), mSkin.FindStyle("HelpBlock"));
			GUILayout.Label(new GUIContent(Localized.Text("#game.help5", "blue"), maHelpIllustrations[4]), mSkin.FindStyle("HelpBlock"));
			GUILayout.Label(new GUIContent(Localized.Text("#game.help6", "blue"), maHelpIllustrations[5]), mSkin.FindStyle("HelpBlock"));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if(GUILayout.Button(Localized.Text("#generic.interface.ok", "blue"), mSkin.FindStyle("BigButton"), GUILayout.Width(200)))
		{
			State = MissionManagerState.Mission;
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(10);
		
		GUILayout.EndVertical();
		MyGUILayout.EndCenter();
		 GUILayout.EndArea();
	}
	
	/// <summary>
	/// Shows the selected character's job, role and objectives beside the render camera's texture
	/// of the cloned model.
	/// </summary>
	void DisplayCharacterInfoSheet()
	{
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), mDarkVeil);
		
		MyGUILayout.BeginAreaScreen();
		MyGUILayout.BeginCenter();
		GUILayout.BeginVertical(mSkin.FindStyle("Box"), GUILayout.MaxWidth(1000));
		GUILayout.Label(Localized.Text(mInfoSheetCharacter.mstrJob, "blue"), mSkin.FindStyle("InfoSheetHeader"));
		GUILayout.Label("", mSkin.FindStyle("-------"));
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("", GUILayout.Width(RENDER_TEXTURE_WIDTH), GUILayout.Height(RENDER_TEXTURE_HEIGHT));
		// The reserved 300x500 slot's position is known only after layout, so it is captured on
		// Repaint; before that its width is 0 and nothing is drawn.
		if(Event.current.type == EventType.Repaint)
		{
			mInfoSheetTextureRect = GUILayoutUtility.GetLastRect();
		}
		if(mInfoSheetTextureRect.width > 0)
		{
			GUI.DrawTexture(mInfoSheetTextureRect, mRenderCamera.targetTexture);
		}
		
		GUILayout.BeginVertical();
		GUILayout.Label(Localized.Text("#game.interface.role", "blue"), mSkin.FindStyle("InfoSheetTitle"));
		GUILayout.Label(Localized.Text(mInfoSheetCharacter.Mindset.mstrLocalizationRoot + ".info.function", "orange"), mSkin.FindStyle("InfoSheetText"));
		GUILayout.Label(Localized.Text("#game.interface.objectives", "blue"), mSkin.FindStyle("InfoSheetTitle"));
		GUILayout.Label(Localized.Text(mInfoSheetCharacter.Mindset.mstrLocalizationRoot + ".info.objectives", "orange"), mSkin.FindStyle("InfoSheetText"));
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		if(GUILayout.Button(Localized.Text("#generic.interface.ok", "blue"), mSkin.FindStyle("BigButton"), GUILayout.Width(200)))
		{
			CloseCharacterInfoSheet();
		}
		
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.Space(10);
		GUILayout.EndVertical();
		MyGUILayout.EndCenter();
		
		// Block mouse events
		if(Event.current.isMouse)
		{
			Event.current.Use();
		}
		
		GUILayout.EndArea();
	}

	/// <summary>
	/// Clones the model at the pivot's pose under this persistent object and moves every child to
	/// the "CharacterInInfoSheet" layer. CloseCharacterInfoSheet destroys the clone, so open and
	/// close must be paired.
	/// </summary>
	public void OpenCharacterInfoSheet(Character character)
	{
		mInfoSheetCharacter = character;
		mInfoSheetModelClone = (GameObject)Instantiate(mInfoSheetCharacter.mModel);
		mInfoSheetModelClone.transform.position = mRenderCameraPivot.transform.position;
		mInfoSheetModelClone.transform.rotation = mRenderCameraPivot.transform.rotation;
		mInfoSheetModelClone.transform.localScale = mRenderCameraPivot.transform.localScale;
		mInfoSheetModelClone.transform.parent = transform;
		MoveToLayer(mInfoSheetModelClone, LayerMask.NameToLayer("CharacterInInfoSheet"));
		
		mRenderCamera.enabled = true;
		
		State = MissionManagerState.CharacterInfoSheet;
	}
	
	public void CloseCharacterInfoSheet()
	{
		Destroy(mInfoSheetModelClone);

		mRenderCamera.enabled = false;
		
		State = MissionManagerState.Mission;
	}
	
	/// <summary>
	/// Recursive, so every descendant is moved and not just the root.
	/// </summary>
	void MoveToLayer(GameObject root, int layer)
	{
		root.layer = layer;
		foreach(Transform child in root.transform)
		{
			MoveToLayer(child.gameObject, layer);
		}
	}
	
	public void Update()
	{
		// Shortcut for manual tests.
		if( Application.isEditor && Input.GetKeyDown(KeyCode.T))
		{
			// Integer halving: 20 becomes 10, then 5, 2, 1 and 0.
			mCurrentScenario.miTimeLimit = mCurrentScenario.miTimeLimit / 2;
		}
		
		
		switch(mIngamePanelStatus)
		{
			case PanelStatus.Opening: 
				// Dividing by OPEN_TIME makes a full open or close take 0.25 s whatever the frame
				// rate; the aperture is clamped to 0 or 1 when the state finishes.
				mfAperture += Time.deltaTime / OPEN_TIME;
				if(mfAperture >= 1)
				{
					mfAperture = 1;
					mIngamePanelStatus = PanelStatus.Open;
				}
				AdjustMainCameraRect();
				break;
			case PanelStatus.Closing: 
				mfAperture -= Time.deltaTime / OPEN_TIME;
				if(mfAperture <= 0)
				{
					mfAperture = 0;
					mIngamePanelStatus = PanelStatus.Closed;
				}
				AdjustMainCameraRect();
				break;
		}
	}
	void AdjustMainCameraRect()
	{
		// Main camera loses the panel's screen fraction: with a width of 1600 and aperture 1, 400
		// / 1600 = 0.25, so its viewport width becomes 0.75.
		float fApertureRelativeToScreenWidth = PANEL_WIDTH * mfAperture / Screen.width;
		Camera.main.rect = new Rect(0, 0, 1.0f - fApertureRelativeToScreenWidth, 1);
	}
	
	void OnLevelWasLoaded(int iLevel)
	{
		Debug.Log("OnLevelWasLoaded");
		// Only loads started by this manager (through MissionLoading) enter Mission; other loads,
		// such as the start menu, leave the state unchanged.
		if(mState == MissionManagerState.MissionLoading)
		{
			State = MissionManagerState.Mission;
			Character.OnLevelLoaded();
			if(mbIsTeacher)
			{
				mIngamePanelStatus = PanelStatus.Opening;
			}
		}
	}
	/// <summary>
	/// Input.mousePosition has its origin at the bottom, GUI rects at the top, so y is flipped:
	/// with a height of 1080, a mouse y of 1000 becomes 80.
	/// </summary>
	public static bool MouseIsOverPanel()
	{
		if(Singleton<MissionManager>.InstanceIfAny == null)
		{
			return false;
		}
		
		Vector2 v = Input.mousePosition;
		v.y = Screen.height - v.y;
		
		if( Singleton<MissionManager>.Instance.mPanelRect.Contains(v) ||
		    Singleton<MissionManager>.Instance.mTabRect.Contains(v) ||
			Singleton<MissionManager>.Instance.mMenuRect.Contains(v) )
		{
			return true;
		}
		
		return false;
	}
	/// <summary>
	/// Without a manager the world is always interactive; with one, only in Mission and outside the
	/// panel, tab and menu.
	/// </summary>
	public static bool CanInteractWithWorld()
	{
		if(Singleton<MissionManager>.InstanceIfAny == null)
		{
			return true;
		}
		
		MissionManagerState state = Singleton<MissionManager>.Instance.mState;
		if( state == MissionManagerState.Mission )
		{
			return !MouseIsOverPanel();
		}
		
		return false;
	}
	
	/// <summary>
	/// Like CanInteractWithWorld, but camera navigation is also allowed on the end screen.
	/// </summary>
	public static bool CanNavigateInWorld()
	{
		if(Singleton<MissionManager>.InstanceIfAny == null)
		{
			return true;
		}
		
		MissionManagerState state = Singleton<MissionManager>.Instance.mState;
		switch(state)
		{
			case MissionManagerState.Mission:
			case MissionManagerState.EndScreen:
				return !MouseIsOverPanel();
		}
		
		return false;
	}
	
	public static bool IsInEndScreen()
	{
		if(Singleton<MissionManager>.InstanceIfAny == null)
		{
			return false;
		}
		
		return Singleton<MissionManager>.Instance.mState == MissionManagerState.EndScreen;
	}
	
	/// <summary>
	/// Defaults to 2 when no manager exists; the scenario itself is not checked for null here.
	/// </summary>
	public static int Difficulty
	{
		get
		{
			if(Singleton<MissionManager>.InstanceIfAny == null)
			{
				return 2;
			}
			return Singleton<MissionManager>.Instance.mCurrentScenario.miDifficulty;
		}
	}
	
	public static int Vocabulary
	{
		get
		{
			if(Singleton<MissionManager>.InstanceIfAny == null)
			{
				return 0;
			}
			
			return (Singleton<MissionManager>.Instance.mCurrentScenario == null) ? 0 : Singleton<MissionManager>.Instance.mCurrentScenario.miVocabulary;
		}
	}
	
	/// <summary>
	/// Called after every panel edit, so the displayed word always matches the current settings.
	/// </summary>
	void OnSettingChanged()
	{
		ComputeMagicWord();
		Character.UpdateActiveCharacters();
	}
	
	void ComputeMagicWord()
	{
		// Composition of magic word number (from least significant bit)
		// 2 bits maps code
		// 3 bits time limit
		// 2 bits difficulty
		// 2 bits vocabulary
		// 19 bits first mission code
		// 19 bits second mission code
		String strSeparator = "-";

		// 19 bits, one per character type, as in maCharacterTypeNames.
		ulong lMask19Bits = (1 << 19) - 1;

		bool bOneMissionOnly = mCurrentScenario.maMissions.Length == 1;
		ulong lMapsCode = (ulong)mCurrentScenario.miMapsCode;
		ulong lTimeLimit = (ulong)mCurrentScenario.miTimeLimit / 10;
		ulong lDifficulty = (ulong)mCurrentScenario.miDifficulty;
		ulong lVocabulary = (ulong)mCurrentScenario.miVocabulary;
		ulong lMission1Code = bOneMissionOnly ? 0 : (ulong)mCurrentScenario.maMissions[1].mCharacterTypeMask & lMask19Bits;
		ulong lMission0Code = (ulong)mCurrentScenario.maMissions[0].mCharacterTypeMask & lMask19Bits;
		
		// Example: maps code 1, 20 min (2), difficulty 2, vocabulary 1, mask 5 gives 1 + 8 + 64 +
		// 128 + 2560 = 2761. The value uses at most 47 bits, so six bytes hold it.
		ulong lMagicNumber = lMapsCode + (lTimeLimit << 2) + (lDifficulty << 5) + (lVocabulary << 7) + (lMission0Code << 9) + (lMission1Code << 28);
		
		// Split the magic number into its bytes and compute their checksum.
		int[] MagicBytes = new int[6];
		for(int i = 0; i < 6 ; ++i)
		{
			MagicBytes[i] = (int)(lMagicNumber & 0xFF);
			lMagicNumber /= 256;
		}
		// XOR of the bytes: for 2761 the bytes are 201, 10, 0, 0, 0, 0, giving a checksum of 201 ^
		// 10 = 195, which is appended as the last syllable.
		int iChecksum = MagicBytes[0] ^ MagicBytes[1] ^ MagicBytes[2] ^ MagicBytes[3] ^ MagicBytes[4] ^ MagicBytes[5];

		// Find corresponding syllabs
		if(bOneMissionOnly)
		{
			// Five syllabs.
			mstrMagicWord = (maMagicSyllabes[MagicBytes[3]] + strSeparator
						   + maMagicSyllabes[MagicBytes[2]] + strSeparator
						   + maMagicSyllabes[MagicBytes[1]] + strSeparator
				           + maMagicSyllabes[MagicBytes[0]] + strSeparator
						   + maMagicSyllabes[iChecksum]);
		}
		else
		{
			// Seven syllabs.
			mstrMagicWord = (maMagicSyllabes[MagicBytes[5]] + strSeparator
						   + maMagicSyllabes[MagicBytes[4]] + strSeparator
						   + maMagicSyllabes[MagicBytes[3]] + strSeparator
						   + maMagicSyllabes[MagicBytes[2]] + strSeparator
				           + maMagicSyllabes[MagicBytes[1]] + strSeparator
				           + maMagicSyllabes[MagicBytes[0]] + strSeparator
						   + maMagicSyllabes[iChecksum]);
		}
	}
	
	/// <summary>
	/// Accepts either a predefined word or a syllable word whose checksum and length are right.
	/// Trimming, turning spaces into '-' and lowercasing let typed variants match. On success it
	/// leaves state for StartScenarioWithMagicNumber.
	/// </summary>
	bool ConvertToMagicNumber(string strMagicWord)
	{
		// Sanity checks.
		miScenarioWithPredefinedMagicWord = -1;
		strMagicWord = strMagicWord.Trim().Replace(" ", "-").ToLower();
		if(strMagicWord == string.Empty)
		{
			Debug.Log("Magic word is empty");
			return false;
		}
		
		// For now, it is easier to first check if the word is one of the predefined ones.
		for(int i = 0 ; i < maPredefinedScenarioPrefabs.Length ; ++i)
		{
			if(strMagicWord == maPredefinedScenarioPrefabs[i].mstrPredefinedMagicalWord)
			{
				Debug.Log("Magic word is ok (predefined)");
				mlMagicNumber = 0;
				miScenarioWithPredefinedMagicWord = i;
				return true;
			}
		}
		
		// Check if all syllabs are found.
		string [] aSyllables = strMagicWord.Split('-');
		mlMagicNumber = 0;
		int iCheckSum = 0;
		// Every syllable except the last is a byte, read most significant first: 0, 0, 10, 201
		// gives ((0 * 256 + 0) * 256 + 10) * 256 + 201 = 2761, and the XOR of the same bytes is
		// 195.
		for(int i = 0 ; i < aSyllables.Length - 1 ; ++i)
		{
			string strSyllab = aSyllables[i];
			int iReadByte = System.Array.IndexOf(maMagicSyllabes, strSyllab);
			if(iReadByte == -1)
			{
				Debug.Log("Syllabe not found: " + strSyllab);
				return false;
			}
			mlMagicNumber *= 256;
			mlMagicNumber += (ulong)iReadByte;
			iCheckSum ^= iReadByte;
		}
		
		if(maMagicSyllabes[iCheckSum] != aSyllables[aSyllables.Length - 1])
		{
			Debug.Log("Checksum syllabe doesn't match: Is " + aSyllables[aSyllables.Length - 1] + ", should be " + maMagicSyllabes[iCheckSum]);
			return false;
		}
		
		Debug.Log("mlMagicNumber = " + mlMagicNumber);
		// Length is tied to the maps code in the low 2 bits: codes 0 and 1 need five syllables,
		// codes 2 and 3 need seven. For 2761, 2761 & 3 = 1, so five are required.
		if((mlMagicNumber & 3) < 2)
		{
			if(aSyllables.Length != 5)
			{
				Debug.Log("Word should have five syllabes, has " + aSyllables.Length);
				return false;
			}
		}
		else
		{
			if(aSyllables.Length != 7)
			{
				Debug.Log("Word should have seven syllabes, has " + aSyllables.Length);
				return false;
			}
		}
		
		Debug.Log("Magic word is ok");
		return true;
	}
	
	/// <summary>
	/// Replaces any existing scenario with a fresh prefab copy parented to this persistent object,
	/// starts at its first mission and shows its predefined word in the panel.
	/// </summary>
	void StartPredefinedScenario(int i)
	{
		if(mCurrentScenario != null)
		{
			Destroy(mCurrentScenario.gameObject);
		}
		
		mCurrentScenario = ((GameObject)Instantiate(maPredefinedScenarioPrefabs[i].gameObject)).GetComponent<Scenario>();
		mCurrentScenario.transform.parent = transform;
		miCurrentScenarioMission = 0;
		State = MissionManagerState.MissionLoading;
		mstrMagicWord = mCurrentScenario.mstrPredefinedMagicalWord;
		
		Application.LoadLevel(mCurrentScenario.maMissions[0].mstrLevel);
	}
	
	void StartScenarioWithMagicNumber()
	{
		if(miScenarioWithPredefinedMagicWord >= 0)
		{
			StartPredefinedScenario(miScenarioWithPredefinedMagicWord);
			return;
		}
		
		if(mCurrentScenario != null)
		{
			Destroy(mCurrentScenario.gameObject);
		}
		
		// Unpacks fields in the order ComputeMagicWord packed them, shifting each off the number:
		// 2761 gives maps 1, time 2 (20 min), difficulty 2, vocabulary 1 and mission mask 5.
		ulong lMask19Bits = (1 << 19) - 1;

		ulong lMapsCode = mlMagicNumber & 3;
		mlMagicNumber >>= 2;
		ulong lTimeLimit = mlMagicNumber & 7;
		mlMagicNumber >>= 3;
		ulong lDifficulty = mlMagicNumber & 3;
		mlMagicNumber >>= 2;
		ulong lVocabulary = mlMagicNumber & 3;
		mlMagicNumber >>= 2;
		ulong lMission0Code = mlMagicNumber & lMask19Bits;
		mlMagicNumber >>= 19;
		ulong lMission1Code = mlMagicNumber & lMask19Bits;

		// The first prefab with a matching maps code is instantiated and overwritten with the
		// decoded settings; if none matches, an error is logged and no scenario is started.
		for(int iStartedScenario = 0 ; iStartedScenario < maPredefinedScenarioPrefabs.Length ; ++iStartedScenario)
		{
			if(maPredefinedScenarioPrefabs[iStartedScenario].miMapsCode == (int)lMapsCode)
			{
				mCurrentScenario = ((GameObject)Instantiate(maPredefinedScenarioPrefabs[iStartedScenario].gameObject)).GetComponent<Scenario>();
				mCurrentScenario.transform.parent = transform;
				mCurrentScenario.miDifficulty = (int)lDifficulty;
				mCurrentScenario.miTimeLimit = (int)lTimeLimit * 10;
				mCurrentScenario.miVocabulary = (int)lVocabulary;
				if(mCurrentScenario.maMissions.Length == 1)
				{
					mCurrentScenario.maMissions[0].mCharacterTypeMask = (CharacterType)lMission0Code;
				}
				else
				{
					mCurrentScenario.maMissions[0].mCharacterTypeMask = (CharacterType)lMission0Code;
					mCurrentScenario.maMissions[1].mCharacterTypeMask = (CharacterType)lMission1Code;
				}
				miCurrentScenarioMission = 0;
				State = MissionManagerState.MissionLoading;

				Application.LoadLevel(mCurrentScenario.maMissions[0].mstrLevel);

				return;
			}
		}
		
		Debug.LogError("Couldn't find scenario with maps code " + lMapsCode);
	}
}

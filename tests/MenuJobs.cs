/*
 * Walks the start menu, the teacher's and pupil's entry screens, the settings panel and the
 * in-mission menu by feeding the host clicks, typed text, scrolls and waits through Play.Run.
 * After each step it checks MissionManager's state, the loaded level or the printed screen. In
 * that screen text, buttons show as names in brackets, toggles as [x] or [ ], and colours as words
 * in parentheses. One test reads the scenario word off the screen, enters it again from the
 * teacher's word screen, and checks that the settings and casts come back.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1 to 7: the menus, the teacher's screens and the in-mission menu.
/// </summary>
public class MenuJobs
{
	/// <summary>
	/// Braces around seven lowercase words joined by hyphens, with group 1 holding the words
	/// without the braces: "{ab-cd-ef-gh-ij-kl-mn}" gives "ab-cd-ef-gh-ij-kl-mn".
	/// </summary>
	const string MAGIC_WORD = @"\{([a-z]+(-[a-z]+){6})\}";

	static MissionManagerState State { get { return MissionManager.Instance.State; } }

	[Fact]
	public void StartMenuButtonsSwitchTheScreenAndQuitEnds()
	{
		Assert.Contains( "[ButtonTeacher]", Play.Start() );
		// Clicking the teacher button replaces the start screen, so that button is no longer
		// printed.
		Assert.DoesNotContain( "[ButtonTeacher]", Play.Run( "click ButtonTeacher" ) );
		Assert.Equal( MissionManagerState.TeacherPassword, State );
		Play.Run( "click BackButton", "click ButtonStudent" );
		Assert.Equal( MissionManagerState.PupilMagicWord, State );
		Play.Run( "click BackButton", "click ButtonLegal" );
		Assert.Equal( MissionManagerState.LegalInfo, State );
		Play.Run( "click BackButton", "click ButtonCredits" );
		Assert.Equal( MissionManagerState.Credits, State );
		Assert.Contains( "[ButtonQuit]", Play.Run( "click BackButton" ) );
		Play.Run( "click ButtonQuit" );
		// Quitting only raises the engine's flag; the test process keeps running.
		Assert.True( Engine.QuitRequested );
	}

	[Fact]
	public void WrongOrEmptyPasswordIsRefusedUntilTypingAgain()
	{
		Play.Start();
		string strBad = Play.Text( "#menu.password.bad" );
		// Typed password letters are masked: the five letters of "wrong" show as five stars.
		Assert.Contains( "{*****}", Play.Run( "click ButtonTeacher", "type wrong" ) );
		Assert.Contains( strBad, Play.Run( "click OK" ) );
		// Typing again clears the refusal, and an empty entry confirmed with enter is refused as
		// well.
		Assert.DoesNotContain( strBad, Play.Run( "type wrongs" ) );
		Assert.Contains( strBad, Play.Run( "type", "enter" ) );
		Assert.Equal( MissionManagerState.TeacherPassword, State );
		Play.Run( "click BackButton" );
		Assert.Equal( MissionManagerState.StartScreen, State );
	}

	[Fact]
	public void TeacherStartsAPredefinedScenarioWithTheSettingsPanelOpening()
	{
		Assert.Contains( "Un tracé régional", Play.Teacher() );
		string strScreen = Play.Run( "click Un tracé régional", "wait 1" );
		Assert.Equal( MissionManagerState.Mission, State );
		// The predefined scenario loads level 1, and going back returns to level 0.
		Assert.Equal( 1, Application.loadedLevel );
		Assert.Contains( Play.Text( "#settings.general" ), strScreen );
		Assert.Contains( "[PanelTabClose]", strScreen );
		Play.Run( "click " + Play.Text( "#generic.interface.back" ) );
		Assert.Equal( MissionManagerState.TeacherChoiceScenario, State );
		Assert.Equal( 0, Application.loadedLevel );
		Play.Run( "click " + Play.Text( "#menu.scenario" ) );
		Assert.Equal( MissionManagerState.TeacherMagicWord, State );
		Play.Run( "click BackButton" );
		Assert.Equal( MissionManagerState.TeacherChoiceScenario, State );
	}

	[Fact]
	public void PupilsWordStartsItsScenarioWithEnter()
	{
		Play.Start();
		Assert.Contains( "{ratimalakorato}", Play.Run( "click ButtonStudent" ) );
		// The word is typed in mixed case and still starts its two-mission scenario.
		Play.Run( "type BorizouKavel", "enter", "wait 1" );
		Assert.Equal( MissionManagerState.Mission, State );
		Assert.Equal( 2, Play.CurrentScenario.maMissions.Length );
	}

	[Fact]
	public void SettingsPanelChangesTheMissionAndItsWord()
	{
		Play.Teacher();
		Play.Run( "click Deux tracés", "wait 1" );
		Assert.Contains( "[PanelTabOpen]", Play.Run( "click PanelTabClose", "wait 0.5" ) );
		Assert.Contains( "[PanelTabClose]", Play.Run( "click PanelTabOpen", "wait 0.5" ) );
		string strTime = Play.Text( "#settings.time" );
		// The time limit goes from 10 to 20 minutes with "+" and back to 10 with "-". Unchecking
		// and checking the label brings it back at 20 minutes.
		Assert.Contains( "[x] " + strTime + " : 20 min", Play.Run( "click +" ) );
		Assert.Contains( "[x] " + strTime + " : 10 min", Play.Run( "click -" ) );
		Assert.Contains( "[ ] " + strTime, Play.Run( "click " + strTime ) );
		Assert.Contains( "[x] " + strTime + " : 20 min", Play.Run( "click " + strTime ) );

		string strHelp = Play.Text( "#game.help1" );
		Play.Run( "click Lycée" );
		// "Lycée" selects vocabulary 2, which changes the help text.
		Assert.Equal( 2, MissionManager.Vocabulary );
		Assert.NotEqual( strHelp, Play.Text( "#game.help1" ) );

		CheckPoint cost = Play.Who( "Prefect" ).Mindset.mChecklist.maCheckpoints[0];
		// "Difficile" lowers the prefect's first checkpoint limit from 35 to 30.
		Assert.Equal( 35, cost.MaxValue );
		Play.Run( "click Difficile" );
		Assert.Equal( 30, cost.MaxValue );

		// Removing the hunter deactivates him and changes the scenario word, so the new word is
		// read again from the screen.
		string strWord = Regex.Match( Play.Screen, MAGIC_WORD ).Groups[1].Value;
		Character hunter = Play.Who( "Hunter" );
		Assert.True( hunter.Active );
		string strScreen = Play.Run( "click Chasseur" );
		Assert.False( hunter.Active || hunter.gameObject.activeSelf );
		Assert.Contains( "[ ] <b>Chasseur", strScreen );
		Assert.DoesNotContain( "{" + strWord + "}", strScreen );
		strWord = Regex.Match( strScreen, MAGIC_WORD ).Groups[1].Value;
		CharacterType firstCast = MissionManager.Instance.CurrentMission.mCharacterTypeMask;

		// "Local" loads level 2.
		Play.Run( "click Local", "wait 1" );
		Assert.Equal( 2, Application.loadedLevel );
		Play.Run( "click " + Play.Text( "#generic.interface.back" ) );
		Assert.Equal( MissionManagerState.TeacherChoiceScenario, State );

		// The word typed in upper case restores difficulty 3, vocabulary 2, 20 minutes and maps
		// code 2. The first mission keeps the cast without the hunter, the second keeps the
		// predefined one, and no object named Hunter exists.
		Play.Run( "click " + Play.Text( "#menu.scenario" ), "type " + strWord.ToUpper(), "enter", "wait 1" );
		Assert.Equal( MissionManagerState.Mission, State );
		Scenario scenario = Play.CurrentScenario;
		Assert.Equal( new[] { 3, 2, 20, 2 }, new[] { MissionManager.Difficulty, MissionManager.Vocabulary, scenario.miTimeLimit, scenario.miMapsCode } );
		Assert.Equal( firstCast, scenario.maMissions[0].mCharacterTypeMask );
		Assert.Equal( MissionManager.Instance.maPredefinedScenarioPrefabs[1].maMissions[1].mCharacterTypeMask, scenario.maMissions[1].mCharacterTypeMask );
		Assert.Null( GameObject.Find( "Hunter" ) );
	}

	[Fact]
	public void LegalInformationAndCreditsShowTheVersionAndScroll()
	{
		Play.Start();
		foreach( string strButton in new[] { "ButtonLegal", "ButtonCredits" } )
		{
			string strScreen = Play.Run( "click " + strButton );
			// Both screens show the version and never the raw key, and scrolling by -1 moves them
			// off offset 0.
			Assert.Contains( "1.0", strScreen );
			Assert.DoesNotContain( "#version", strScreen );
			Assert.Contains( "(scroll 0 of", strScreen );
			Assert.Matches( @"\(scroll [1-9]", Play.Run( "scroll -1" ) );
			Play.Run( "click BackButton" );
			Assert.Equal( MissionManagerState.StartScreen, State );
		}
	}

	[Fact]
	public void InMissionMenuEndsRetriesAndHelps()
	{
		Play.Pupil();
		float fSatisfaction = Evaluator.Instance.mfCurrentOverallMoodAsFloat01;
		// The platform is set to Windows so that the glossary link is a file URL under
		// streamingAssetsPath.
		Application.platform = RuntimePlatform.WindowsPlayer;
		Play.Run( "click " + Play.Text( "#game.glossary" ) );
		Assert.Contains( "[OpenURL] file:///" + Application.streamingAssetsPath + "/Glossaire.pdf", Play.Screen );
		string strHelp = Play.Run( "click " + Play.Text( "#game.menu.howto" ) );
		Assert.Equal( MissionManagerState.Instructions, State );
		Assert.Contains( "<Help6> " + Play.Text( "#game.help6" ), strHelp );
		Play.Run( "click OK", "wait 2" );
		Assert.Equal( MissionManagerState.Mission, State );
		// This drag angers two characters. Retrying restarts the level, and after a second the
		// satisfaction is back to its starting value.
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 1.5f, -3f );
		// The naturalist and the hunter are angry.
		Assert.Equal( 2, Character.Scandals );
		Play.Run( "click " + Play.Text( "#game.menu.retry" ) );
		Assert.True( Time.timeSinceLevelLoad < 0.5f );
		Play.Run( "wait 1" );
		Assert.Equal( fSatisfaction, Evaluator.Instance.mfCurrentOverallMoodAsFloat01 );
		Play.Run( "click " + Play.Text( "#game.menu.end" ) );
		Assert.Equal( MissionManagerState.EndScreen, State );
	}

	[Fact]
	public void PupilsTimeLimitWarnsThenEndsTheMission()
	{
		Play.Pupil( "borizoukavel" );
		// From 9:59 at the start, 546 seconds later about 0:53 is left, shown in yellow. About 45
		// seconds after that, the last seconds blink between red and yellow. Ten seconds later the
		// end screen shows the elapsed time in red and no mission menu entry.
		Assert.Contains( Play.Text( "#game.time.left" ) + "9:59", Play.Screen );
		Assert.Contains( "(yellow) " + Play.Text( "#game.time.left" ) + "0:5", Play.Run( "wait 546" ) );
		string strBlinking = Play.Run( "wait 45" ) + Play.Run( "wait 0.5" );
		Assert.Contains( "(red) " + Play.Text( "#game.time.left" ) + "0:0", strBlinking );
		Assert.Contains( "(yellow) " + Play.Text( "#game.time.left" ) + "0:0", strBlinking );
		string strEnd = Play.Run( "wait 10" );
		Assert.Equal( MissionManagerState.EndScreen, State );
		Assert.Contains( "(red) " + Play.Text( "#game.time.elapsed" ), strEnd );
		Assert.DoesNotContain( Play.Text( "#game.menu.mission" ), strEnd );
	}
}

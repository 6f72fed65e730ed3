/*
 * These tests drive the game through Play's command host and then check both the screen text that
 * Play returns and the live game objects: the MissionManager state, the Evaluator's cost, the
 * Railroad's measures and each character's mood. Every test begins with Play.Pupil, which starts
 * the host and enters a scenario, so the singletons read afterwards belong to that fresh session.
 * Each step is a text command such as click, mouse, press, wait or drag, and the screen text after
 * the last command is what the assertions search. Play.Screen and the singletons are shared across
 * the whole session.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 8 to 12: the end screen, the info sheet, the track, the camera and the characters.
/// </summary>
public class MissionJobs
{
	/// <summary>
	/// Reads MissionManager.Instance on every access, so an assertion sees the state left by the
	/// commands just run.
	/// </summary>
	static MissionManagerState State { get { return MissionManager.Instance.State; } }

	[Fact]
	public void EndScreenShowsFinalBubblesThatPushApart()
	{
		Play.Pupil( "borizoukavel" );
		// Set after Pupil, because Play.Start sets the platform to LinuxPlayer.
		Application.platform = RuntimePlatform.WindowsPlayer;
		// A new empty folder for each run, so the first screenshot is expected to be numbered 001.
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		Character village = Play.Who( "VillageMayor" ), prefect = Play.Who( "Prefect" );
		// The cost before any answer, so the assertions below measure only what the answers add.
		int iCost = Evaluator.Instance.Cost;
		Play.Click( village );
		Play.Click( "#village.a2" );
		Play.Click( "#village.a4" );
		// The two answers add up: 5 for a2 plus 4 for a4. Compare the other test, where a4
		// replaces the 20 from a1.
		Assert.Equal( iCost + 5 + 4, Evaluator.Instance.Cost );
		// The village payment solution appears only after the 1.5 s wait while LeftAlt is held.
		// Moving the mouse away and releasing the key hides it again.
		Assert.Contains( Play.Text( "#pay.village" ), Play.Run( "wait 1.5", "hold LeftAlt" ) );
		Assert.DoesNotContain( Play.Text( "#pay.village" ), Play.Run( "mouse 5 5", "let LeftAlt" ) );

		// The 3 s wait lets the end screen settle before its text is captured.
		string strEnd = Play.Run( "click " + Play.Text( "#game.menu.end" ), "wait 3" );
		// The end screen moves the camera pivot onto FinalOverviewMarker.
		Assert.Equal( GameObject.Find( "FinalOverviewMarker" ).transform.position, GameObject.Find( "CameraPivot" ).transform.position );
		Assert.Contains( Play.Text( "#sol.detour" ), strEnd );
		Assert.Contains( Play.Text( "#pay.village" ), strEnd );
		// The end screen lists the first checkpoint of the prefect's checklist in its short form,
		// after a bullet.
		Assert.Contains( "● " + prefect.Mindset.mChecklist.maCheckpoints[0].LocalizedTextShort, strEnd );
		Assert.Contains( "Pas de virages serrés !", strEnd );
		// A non-zero offset and rectangles that do not overlap show that the final bubbles were
		// pushed apart.
		Assert.NotEqual( Vector2.zero, village.mvFinalBubbleOffset );
		Assert.False( village.mFinalBubbleRect.Overlaps( prefect.mFinalBubbleRect ) );

		Play.Click( "#game.screenshot" );
		Assert.True( File.Exists( Application.persistentDataPath + "/Screenshots/Screenshot_001.png" ) );
		// From the end screen the mission menu entry returns to the Mission state.
		Play.Click( "#game.menu.mission" );
		Assert.Equal( MissionManagerState.Mission, State );
		// End followed by next loads level 2 after a 1 s wait.
		Play.Run( "click " + Play.Text( "#game.menu.end" ), "click " + Play.Text( "#game.menu.next" ), "wait 1" );
		Assert.Equal( 2, Application.loadedLevel );
		Play.Run( "click " + Play.Text( "#game.menu.end" ), "click " + Play.Text( "#game.menu" ) );
		Assert.Equal( MissionManagerState.StartScreen, State );
		Assert.Equal( 0, Application.loadedLevel );
	}

	[Fact]
	public void QuestionMarkShowsTheCharactersInfoSheet()
	{
		Play.Pupil();
		Play.Click( Play.Who( "TownMayor" ) );
		// Selecting the mayor first gives the question mark a character, and its sheet places an
		// InfoSheetModel clone.
		string strSheet = Play.Run( "click QMark" );
		Assert.Equal( MissionManagerState.CharacterInfoSheet, State );
		Assert.Contains( Play.Text( "#job.mayor" ), strSheet );
		// The second argument of Text is the colour; here it is orange instead of the default
		// blue.
		Assert.Contains( Play.Text( "#mayor.info.function", "orange" ), strSheet );
		Assert.Contains( Play.Text( "#mayor.info.objectives", "orange" ), strSheet );
		Assert.Contains( "<InfoSheetModel> at", strSheet );
		GameObject model = MissionManager.Instance.mInfoSheetModelClone;
		// The clone sits on its own layer, at the render camera pivot, apart from the scene's
		// characters.
		Assert.Equal( LayerMask.NameToLayer( "CharacterInInfoSheet" ), model.layer );
		Assert.Equal( MissionManager.Instance.mRenderCameraPivot.transform.position, model.transform.position );
		Play.Run( "click OK" );
		Assert.Equal( MissionManagerState.Mission, State );
		// Uses Unity's == so that a destroyed object compares equal to null: closing the sheet
		// destroys the clone.
		Assert.True( model == null );
	}

	[Fact]
	public void DraggingTheTrackMovesTheLineAndWhatMeasuresIt()
	{
		Play.Pupil();
		Play.Click( Play.Who( "TownMayor" ) );
		Play.Click( "#mayor.a1" );
		// Saying goodbye closes the dialog, and the 1.5 s wait lets the track become draggable.
		Play.Run( "click " + Play.Text( "#generic.bye" ), "wait 1.5" );
		Railroad railroad = Railroad.Instance;
		// Child 3 of the railroad is one of its control points.
		Transform point = railroad.transform.GetChild( 3 );
		string strHover = Play.Run( Play.Mouse( point.position ) );
		Assert.Contains( "cursor: CursorHand", strHover );
		Assert.Contains( Play.Text( "#game.help3" ), strHover );
		float fLength = railroad.TotalLength;
		// Before the drag there is one river bridge, one road bridge and no warning.
		Assert.Equal( new[] { 1, 1, 0 }, new[] { railroad.NumberOfRiverBridges, railroad.NumberOfRoadBridges, railroad.Warnings } );
		Assert.Equal( new[] { Mood.Happy, Mood.Content, Mood.Happy }, new[] { Play.Who( "Banker" ).Mood, Play.Who( "RegionalPresident" ).Mood, Play.Who( "Concessionaire" ).Mood } );

		// Cost 35, delay 97 and ride time 5:15 lie in the president's zone (35 - 20) / 3 = 5, the
		// banker's (97 - 60) / 5 = 7 and the concessionaire's (315 - 180) / 15 = 9.
		string strStats = Play.Drag( point, 8f, -6f );
		// Drag glues (8, 0, -6) to the ground, so only x is compared exactly, to two decimals.
		Assert.Equal( 8f, point.position.x, 2 );
		Assert.NotEqual( fLength, railroad.TotalLength );
		// Each stats line ends in a newline, so the trailing "\n" pins the whole number.
		Assert.Contains( Play.Text( "#game.evaluator1" ) + "35\n", strStats );
		Assert.Contains( Play.Text( "#game.evaluator2" ) + "97\n", strStats );
		Assert.Contains( Play.Text( "#game.evaluator3" ) + "5:15\n", strStats );
		Assert.Equal( new[] { Mood.Unhappy, Mood.Meh, Mood.Angry }, new[] { Play.Who( "Banker" ).Mood, Play.Who( "RegionalPresident" ).Mood, Play.Who( "Concessionaire" ).Mood } );
		Assert.Equal( 2, railroad.Warnings );
		// Counts the objects that carry a Bridge, which must match the railroad's two bridge
		// counts after the rebuild.
		int iBridges = 0;
		foreach( GameObject go in Engine.Objects )
			if( go.GetComponent<Bridge>() != null )
				iBridges++;
		Assert.Equal( railroad.NumberOfRiverBridges + railroad.NumberOfRoadBridges, iBridges );

		// Field reads the mayor's zone centre by reflection, because it may be non-public.
		Vector3 vZone = Play.Field<Vector3>( Play.Who( "TownMayor" ), "mvZoneCenter" );
		Vector3 vStation = GameObject.Find( "Structure station(Clone)" ).transform.position;
		// The station sits on the curve point nearest the mayor's zone centre, to within 1e-3.
		Assert.True( ( railroad.CurvePoint( railroad.ArcLengthOfNearestPointTo( vZone ) ) - vStation ).magnitude < 1e-3f );
	}

	[Fact]
	public void CameraScrollsWithinLimitsZoomsAndFollowsDialogs()
	{
		Play.Pupil();
		Transform pivot = GameObject.Find( "CameraPivot" ).transform, camera = Camera.main.transform;
		// Holding button 1 hides the cursor. [^1] takes the last line of the screen text, which is
		// the cursor line.
		Assert.Equal( "cursor: hidden", Play.Run( "mouse 640 400", "press 1" ).Split( '\n' )[^1] );
		Assert.True( InputControl.Instance.mScrollArrow.activeSelf );
		Play.Run( "mouse 700 300" );
		// Moving from (640, 400) to (700, 300) while held scrolls the pivot below z = -0.5.
		Assert.True( pivot.position.z < -0.5f );
		Play.Run( "mouse 1279 0" );
		// Even at the screen corner the pivot stops at z = -5, the scroll limit.
		Assert.Equal( -5f, pivot.position.z, 3 );
		Play.Run( "release 1" );
		Assert.False( InputControl.Instance.mScrollArrow.activeSelf );

		Vector3 vForward = camera.forward;
		// One scroll step sets the camera to local z = -8 and also tilts it, so forward changes.
		Play.Run( "scroll 1" );
		Assert.Equal( -8f, camera.localPosition.z, 3 );
		Assert.NotEqual( vForward, camera.forward );

		Vector3 vPivot = pivot.position;
		Play.Run( "mouse 640 400" );
		Play.Click( Play.Who( "Banker" ) );
		// Talking to a character zooms to -1.5. Closing the dialog restores -8 without moving the
		// pivot.
		Assert.Equal( -1.5f, camera.localPosition.z, 3 );
		Play.Run( "click " + Play.Text( "#generic.bye" ), "wait 1.5" );
		Assert.Equal( -8f, camera.localPosition.z, 3 );
		Assert.Equal( vPivot, pivot.position );
	}

	[Fact]
	public void TalkingAppliesTheAnswersSolutionsAndNextSituations()
	{
		Play.Pupil();
		Character village = Play.Who( "VillageMayor" );
		// The same spot Play.Click aims at: 0.25 above the model's origin in model space.
		string strTip = Play.Run( Play.Mouse( village.mModel.transform.TransformPoint( new Vector3( 0f, 0.25f, 0f ) ) ) );
		Assert.Contains( "cursor: CursorTalk", strTip );
		// The tooltip shows the job name and then, on its next line, a smiley.
		Assert.Contains( Play.Text( "#job.village" ) + "\n<Smiley", strTip );

		string strDialog = Play.Run( "press 0", "release 0", "wait 1" );
		Assert.Same( village, Character.SelectedCharacter );
		Assert.Contains( Play.Text( "#village.s1" ), strDialog );
		// Answers are shown in square brackets.
		Assert.Contains( "[" + Play.Text( "#village.a2" ) + "]", strDialog );
		int iCost = Evaluator.Instance.Cost;
		// Answer a1 leads to s2, adds 20 to the cost and places a tunnel.
		Assert.Contains( Play.Text( "#village.s2" ), Play.Click( "#village.a1" ) );
		Assert.Equal( iCost + 20, Evaluator.Instance.Cost );
		Assert.NotNull( GameObject.Find( "Structure tunnel(Clone)" ) );
		// Answer a4 ends the dialog, removes the tunnel and leaves a cost of base plus 4.
		Play.Click( "#village.a4" );
		Assert.Null( Character.SelectedCharacter );
		Assert.Equal( iCost + 4, Evaluator.Instance.Cost );
		Assert.Null( GameObject.Find( "Structure tunnel(Clone)" ) );
		Assert.Contains( Play.Text( "#sol.detour" ), Play.Run( "wait 1.5" ) );
	}

	[Fact]
	public void InfoQuestionOpensTheInfoDialogUntilItsAnswersLeadNowhere()
	{
		Play.Pupil();
		Play.Click( Play.Who( "MarshNaturalist" ) );
		// The info question opens its own dialog, whose first line is in italics instead of the
		// regular s1.
		string strInfo = Play.Click( "#naturalist.info.question" );
		Assert.Contains( "<i>" + Play.Text( "#naturalist.info.s1" ) + "</i>", strInfo );
		Assert.DoesNotContain( Play.Text( "#naturalist.s1" ), strInfo );
		Assert.Contains( Play.Text( "#naturalist.info.s2" ), Play.Click( "#naturalist.info.a1" ) );
		// Thanks goes back to the regular dialog at s1.
		Assert.Contains( Play.Text( "#naturalist.s1" ), Play.Click( "#generic.thanks" ) );
	}

	[Fact]
	public void FailedTantrumAndChecklistShowTheirBubbleWithOK()
	{
		Play.Pupil();
		Character residents = Play.Who( "Residents" ), councillor = Play.Who( "OppositionCouncillor" ), prefect = Play.Who( "Prefect" );
		Assert.Equal( Mood.Content, councillor.Mood );
		// Moving child 2 to (1.5, -3) makes both the residents and the councillor Meh.
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 1.5f, -3f );
		Assert.Equal( new[] { Mood.Meh, Mood.Meh }, new[] { residents.Mood, councillor.Mood } );
		// Moving child 3 to (1.5, 4) fails the residents' tantrum checkpoint, and both become
		// Angry.
		Play.Drag( Railroad.Instance.transform.GetChild( 3 ), 1.5f, 4f );
		Assert.False( residents.mTantrumCheckPoint.Valid );
		Assert.Equal( new[] { Mood.Angry, Mood.Angry }, new[] { residents.Mood, councillor.Mood } );
		// Clicking the angry residents shows their failed checkpoint, and OK closes it and
		// deselects them.
		Assert.Contains( residents.mTantrumCheckPoint.LocalizedText, Play.Click( residents ) );
		Play.Run( "click OK", "wait 1.5" );
		Assert.Null( Character.SelectedCharacter );

		CheckList checklist = prefect.Mindset.mChecklist;
		string strChecklist = Play.Click( prefect );
		Assert.Contains( Play.Text( checklist.mstrHeader ), strChecklist );
		foreach( CheckPoint checkPoint in checklist.maCheckpoints )
			Assert.Contains( ( checkPoint.Valid ? "<CheckOn>\n" : "<CheckOff>\n" ) + checkPoint.LocalizedText, strChecklist );
		// The footer is chosen by the checklist's overall Valid flag.
		Assert.Contains( Play.Text( checklist.Valid ? checklist.mstrFooterWin : checklist.mstrFooterLoose ), strChecklist );
		Play.Run( "click OK" );
		Assert.Null( Character.SelectedCharacter );
	}

	[Fact]
	public void AngryCharactersRantWithTheirAssociatesAndTheirAssociationsName()
	{
		Play.Pupil();
		Character naturalist = Play.Who( "MarshNaturalist" );
		// The same drag as in the tantrum test angers the naturalist and shows her association.
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 1.5f, -3f );
		Assert.True( naturalist.maAssociation[0].activeSelf );
		string strTip = Play.Run( Play.Mouse( naturalist.mModel.transform.TransformPoint( new Vector3( 0f, 0.25f, 0f ) ) ), "wait 1" );
		Assert.Contains( "Les Amis du Marais", strTip );
		Assert.True( naturalist.mModel.GetComponent<Animation>().IsPlaying( "upright_ranting" ) );
		// Hovering makes both the naturalist and her associate play the ranting animation.
		Assert.True( naturalist.maAssociation[1].GetComponent<Animation>().IsPlaying( "upright_ranting" ) );
		Play.Run( "mouse 5 5" );
		// Moving the mouse away returns the naturalist to the waiting animation.
		Assert.True( naturalist.mModel.GetComponent<Animation>().IsPlaying( "upright_waiting" ) );
	}
}

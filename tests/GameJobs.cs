/*
 * Plays short pupil missions through the Play helper: each test starts a mission, clicks
 * characters, answers and screen buttons, runs host commands such as waits, key presses and mouse
 * moves, then checks moods, evaluator values and the printed screen. Texts are mostly looked up
 * through Play.Text rather than written out, so the expected strings follow the loaded vocabulary
 * and language. Some checks reach private state by reflection or through public fields. Two small
 * MonoBehaviours at the end act as probes: one counts the language-change calls it receives, and
 * the other feeds the in-game shift toggle its own last result on every OnGUI.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 13 to 18: moods and evaluation, texts, names, siblings, auto-rotation, the shift toggle.
/// </summary>
public class GameJobs
{
	[Fact]
	public void MoodsFollowTheLineAndTheDealsAndTheStatsShowTheChange()
	{
		Play.Pupil();
		Character president = Play.Who( "RegionalPresident" );
		Play.Click( Play.Who( "Concessionaire" ) );
		Play.Click( "#company.a1" );
		// The speed deal ends the dialog: cost 21 + 10 puts the president in zone 3 of "44433221100"
		Assert.Equal( Mood.Content, president.Mood );
		// The satisfaction line is matched as a pattern, not a number: a percentage with two
		// decimals after a comma, then a red drop in points.
		Assert.Matches( Play.Text( "#game.evaluator4" ) + @"\d+,\d\d%\n\(red\)  \(-\d+,\d\d points\)", Play.Run( "wait 1" ) );

		Play.Click( president );
		Play.Click( "#president.a1" );
		// The stats are read from the same run that says goodbye, moves the mouse and waits one
		// and a half seconds.
		string strStats = Play.Run( "click " + Play.Text( "#generic.bye" ), "mouse 5 5", "wait 1.5" );
		// Back at cost 21 he would be happy, but the region's payment costs him one step
		Assert.Equal( Mood.Content, president.Mood );
		// After the president's answer, cost shows a green drop of 10, while delay and the other
		// values show grey with no change, and satisfaction stays at 87,90%.
		Assert.Contains( Play.Text( "#game.evaluator1" ) + Evaluator.Instance.Cost + "\n<IconCost>\n(green)  (-10)", strStats );
		Assert.Contains( Play.Text( "#game.evaluator2" ) + Evaluator.Instance.Delay + "\n<IconMonths>\n(grey)  (±0)", strStats );
		Assert.Contains( "(grey)  (± 0 min)", strStats );
		Assert.Contains( Play.Text( "#game.evaluator4" ) + "87,90%\n(grey)  (±0 points)", strStats );

		Play.Click( Play.Who( "MarshNaturalist" ) );
		Play.Click( "#naturalist.a2" );
		Play.Run( "click " + Play.Text( "#generic.bye" ), "mouse 5 5", "wait 1.5" );
		// The naturalist's second answer adds one marsh sin, which makes the prefect angry and
		// sets the veto, and both veto icons appear on screen.
		Assert.Equal( 1, Evaluator.Instance.GetSinMultiplicity( "marsh" ) );
		Assert.Equal( Mood.Angry, Play.Who( "Prefect" ).Mood );
		Assert.True( Evaluator.Instance.mbVetoed );
		Assert.Contains( "<SmileyVeto> at", Play.Screen );
		Assert.Contains( "<Veto> at", Play.Screen );
	}

	[Fact]
	public void LocalizedTextsFollowTheVocabularyAndFallBack()
	{
		Play.Pupil( "borizoukavel" );
		// The expected text is the sixth tab-separated field of the row whose key is #village.s2
		// in Texts.tsv, so no wording is written into the test.
		string strLine = System.Array.Find( Levels.Text( "Texts.tsv" ).text.Split( '\n' ), l => l.Contains( "\t#village.s2\t" ) );
		Assert.Equal( strLine.Split( '\t' )[5], Play.Text( "#village.s2" ) );
		// Worked example: "  a [b]<n>c " with colour "red" is trimmed, [b] becomes bold text in
		// that colour, and <n> becomes a newline.
		Assert.Equal( "a <b><color=red>b</color></b>\nc", Play.Text( "  a [b]<n>c ", "red" ) );
		// An unknown key gives a visible marker rather than an exception.
		Assert.Equal( "<Entry not found: #nothing>", Play.Text( "#nothing" ) );

		// The subscriber list is read by reflection and emptied so that only the three listeners
		// made below are counted.
		List<GameObject> lSubscribers = Play.Field<List<GameObject>>( Localized.Instance, "_subscribers" );
		lSubscribers.Clear();
		LanguageListener active = new GameObject( "Active" ).AddComponent<LanguageListener>();
		LanguageListener inactive = new GameObject( "Inactive" ).AddComponent<LanguageListener>();
		LanguageListener dead = new GameObject( "Dead" ).AddComponent<LanguageListener>();
		foreach( LanguageListener listener in new[] { active, inactive, dead } )
			Localized.Instance.Subscribe( listener );
		inactive.gameObject.SetActive( false );
		Object.Destroy( dead.gameObject );
		// A frame passes so that the destroyed object is really gone before the language changes.
		Play.Run( "wait 0.1" );
		Localized.Instance.ChangeCurrentLanguage( 1 );
		Assert.Equal( Language.English, Localized.Instance.CurrentLanguage );
		// Only the active listener is called: the inactive one is skipped but kept as a
		// subscriber, and the destroyed one is dropped from the list.
		Assert.Equal( new[] { 1, 0, 0 }, new[] { active.miCalls, inactive.miCalls, dead.miCalls } );
		Assert.Equal( new[] { active.gameObject, inactive.gameObject }, lSubscribers );
	}

	[Fact]
	public void EmptyNamesAreDrawnFromTheListsUntilTheyRunOut()
	{
		Play.Pupil();
		string[] aName = Play.Who( "VillageMayor" ).mstrName.Split( ' ' );
		Assert.Contains( aName[0], Levels.Text( "MaleNames.txt" ).text.Split( '\n' ) );
		Assert.Contains( aName[1], Levels.Text( "FamilyNames.txt" ).text.Split( '\n' ) );
		List<string> lNames = new List<string>();
		// Nineteen more male first names are all different and never the mayor's. The next draw
		// then puts a placeholder in place of the first name.
		for( int i = 0; i < 19; i++ )
			lNames.Add( Baptistry.Instance.GetRandomName( true ).Split( ' ' )[0] );
		Assert.DoesNotContain( aName[0], lNames );
		Assert.Equal( 19, lNames.Distinct().Count() );
		Assert.StartsWith( "<List empty> ", Baptistry.Instance.GetRandomName( true ) );
		for( int i = 0; i < 3; i++ )
			Baptistry.Instance.GetRandomName( false );
		Assert.EndsWith( " <List empty>", Baptistry.Instance.GetRandomName( false ) );
	}

	[Fact]
	public void SiblingsShareNameAndDiscussionAndOnlyTheOneWithAMoodShows()
	{
		Play.Pupil();
		Character farmerA = Play.Who( "FarmerA" ), farmerB = Play.Who( "FarmerB" );
		SiblingsGroup group = farmerA.mSiblingsGroup;
		Assert.Equal( "Jean Fabre", farmerB.mstrName );
		// Only FarmerA is shown at the start: FarmerB has no mood and its model is hidden.
		Assert.Same( farmerA, group.ShownSibling );
		Assert.Equal( Mood.Indifferent, farmerB.Mood );
		Assert.False( farmerB.mModel.activeSelf );

		Play.Click( farmerA );
		Play.Click( "#farmers.a1" );
		// After FarmerA's answer, both siblings stand at the same panel index and share the
		// solution text.
		int iSituation = System.Array.IndexOf( farmerA.Discussion.GetPanels(), farmerA.Discussion.CurrentSituation );
		Assert.Equal( iSituation, System.Array.IndexOf( farmerB.Discussion.GetPanels(), farmerB.Discussion.CurrentSituation ) );
		Assert.Equal( Play.Text( "#sol.land" ), farmerB.Discussion.mstrTextSolution );
		Play.Run( "click " + Play.Text( "#generic.bye" ), "wait 1.5" );

		// Moving these two children of the railroad makes FarmerB the shown sibling and hides
		// FarmerA's model.
		Play.Drag( Railroad.Instance.transform.GetChild( 3 ), 6.5f, -0.5f );
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 2f, 4f );
		Assert.Same( farmerB, group.ShownSibling );
		Assert.False( farmerA.mModel.activeSelf );
		// With no shown sibling, both models stay hidden.
		group.ShownSibling = null;
		Assert.False( farmerB.mModel.activeSelf );
	}

	[Fact]
	public void AutoRotateTurnsTheScrollArrowByItsRotationPerSecond()
	{
		Play.Pupil();
		Transform arrow = InputControl.Instance.mScrollArrow.transform;
		// After "press 1", one second of waiting should turn the arrow 90 degrees about the
		// vertical axis, within 0.02. For example, a forward of (0, 0, 1) should end near (1, 0,
		// 0).
		Play.Run( "press 1" );
		Vector3 vForward = arrow.forward;
		Play.Run( "wait 1" );
		Assert.True( ( arrow.forward - Quaternion.Euler( 0f, 90f, 0f ) * vForward ).magnitude < 0.02f );
	}

	[Fact]
	public void ShiftTouchDrawsItsToggleAndReturnsItsNewState()
	{
		Play.Pupil();
		ShiftTouch shift = new GameObject( "ShiftTouch" ).AddComponent<ShiftTouch>();
		// After one frame the toggle is drawn unchecked. Clicking "Shift" draws it checked and the
		// probe keeps the returned true.
		Assert.Contains( "[ ] <ShiftOff>", Play.Run( "wait 0.1" ) );
		Assert.Contains( "[x] <ShiftOn>", Play.Run( "click Shift" ) );
		Assert.True( shift.mbShift );
	}
}

public class LanguageListener : MonoBehaviour
{
	public int miCalls;

	/// <summary>
	/// Counts each call so the test can tell which subscribers were told of the language change.
	/// </summary>
	void OnLanguageChanged() { miCalls++; }
}

public class ShiftTouch : MonoBehaviour
{
	public bool mbShift;

	/// <summary>
	/// Passes the toggle its own last result, so the value only changes when the toggle returns a
	/// new state.
	/// </summary>
	void OnGUI() { mbShift = IngameInterface.Instance.DisplayShiftTouch( mbShift ); }
}

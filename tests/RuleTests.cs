/*
 * These tests check the rules beneath the mission jobs: refusing magic words, moods picked by
 * zones, satisfaction weighted by influence, the cost and delay formulas, the rail's geometry and
 * checkpoint limits. Some tests start through Play.Pupil and then call game methods directly, such
 * as SetCharacterActive, UpdatePopulationHappyness or UpdateValidity, to recompute a value without
 * going through the input commands. Each rule is checked against numbers taken from the live
 * singletons.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
	[Fact]
	public void MagicWordsThatDontDecodeAreRefused()
	{
		Play.Start();
		Play.Run( "click ButtonStudent" );
		string strBad = Play.Text( "#menu.magic.bad" );
		// Syllables 0, 1, 2, then the checksum 0 ^ 1 ^ 2 = 3; the number's maps code 2 asks for seven.
		foreach( string strWord in new[] { "", "ba-xyz-bi-bo-bu", "ba-be-bi-bu-ba", "ba-be-bi-bo" } )
		{
			// Typing alone shows no error. The refusal appears only on enter, and the state stays
			// at the magic-word prompt.
			Assert.DoesNotContain( strBad, Play.Run( "type " + strWord ) );
			Assert.Contains( strBad, Play.Run( "enter" ) );
			Assert.Equal( MissionManagerState.PupilMagicWord, MissionManager.Instance.State );
		}
		// The last word has four syllables, and its refusal is logged to the screen.
		Assert.Contains( "[Log] Word should have seven syllabes, has 4", Play.Screen );
	}

	[Fact]
	public void EachCriterionPicksTheAttitudeOfItsZone()
	{
		Play.Pupil();
		Character naturalist = Play.Who( "MarshNaturalist" ), hunter = Play.Who( "Hunter" );
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 1f, -2f );
		// The line passes 1.1 from the centre of the naturalist's zone, of radius 3: zone 3 of
		// "00011223344". The hunter's zone is her opposition value, 3, of "00112233444".
		Assert.Equal( 1.1f, Railroad.Instance.RailDistanceTo( Play.Field<Vector3>( naturalist, "mvZoneCenter" ) ), 1 );
		// The hunter's mood comes from this opposition value, not from a distance.
		Assert.Equal( 3, naturalist.OppositionValue );
		Assert.Equal( new[] { Mood.Unhappy, Mood.Unhappy }, new[] { naturalist.Mood, hunter.Mood } );
	}

	[Fact]
	public void SatisfactionIsWeightedByInfluenceOrNeutral()
	{
		Play.Pupil();
		CharacterType kept = CharacterType.Prefect | CharacterType.TownMayor | CharacterType.Farmers | CharacterType.Residents;
		foreach( Character c in Character.GetAllCharacters() )
			c.SetCharacterActive( ( c.mCharacterType & kept ) != 0 );
		Character.UpdatePopulationHappyness();
		// The prefect Happy (weight 8), the town mayor Content (3), farmer A Unhappy (0), the
		// residents Indifferent: ( 8 * 4 + 3 * 3 + 0 * 1 ) / ( 8 + 3 + 0 ) = 41 / 11.
		Assert.Equal( 41f / 11f, Evaluator.Instance.mfCurrentOverallMoodAsFloat, 4 );
		// 41 / 11 is about 3.73, and the test expects it to read as Happy.
		Assert.Equal( Mood.Happy, Evaluator.Instance.mCurrentOverallMood );

		foreach( Character c in Character.GetAllCharacters() )
			c.SetCharacterActive( c.mCharacterType == CharacterType.Farmers );
		Character.UpdatePopulationHappyness();
		// With only the farmers active, the result is the neutral middle, 0.5 on the 0 to 1 scale,
		// read as Meh.
		Assert.Equal( 0.5f, Evaluator.Instance.mfCurrentOverallMoodAsFloat01 );
		Assert.Equal( Mood.Meh, Evaluator.Instance.mCurrentOverallMood );
	}

	[Fact]
	public void CostAndDelayAddBasesModifiersLengthAndBridges()
	{
		Play.Pupil();
		Play.Click( Play.Who( "Banker" ) );
		Play.Click( "#banker.a1" );
		Play.Run( "wait 1.5" );
		// Moving child 2 to (7, 0) yields one river bridge and three road bridges.
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 7f, 0f );
		Railroad railroad = Railroad.Instance;
		Assert.Equal( new[] { 1, 3 }, new[] { railroad.NumberOfRiverBridges, railroad.NumberOfRoadBridges } );
		// The length is scaled by the mission factor before it is rounded into cost and delay.
		float fLength = railroad.TotalLength * railroad.mfMissionFactor_LengthScale;
		int iCostModifiers = Character.GetAllCharacters().Sum( c => c.CostModifier );
		int iDelayModifiers = Character.GetAllCharacters().Sum( c => c.DelayModifier );
		Assert.Equal( -5, iDelayModifiers );
		// Cost is 3, plus the modifiers, plus the rounded length, plus 5 per river bridge and 3
		// per road bridge. Here the bridges add 5 + 9 = 14.
		Assert.Equal( 3 + iCostModifiers + Mathf.RoundToInt( fLength ) + 5 * railroad.NumberOfRiverBridges + 3 * railroad.NumberOfRoadBridges, Evaluator.Instance.Cost );
		// Delay is 12, plus the modifiers, plus the rounded length times 5, plus 2 per river
		// bridge and 1 per road bridge. Here the bridges add 2 + 3 = 5.
		Assert.Equal( 12 + iDelayModifiers + Mathf.RoundToInt( 5f * fLength ) + 2 * railroad.NumberOfRiverBridges + railroad.NumberOfRoadBridges, Evaluator.Instance.Delay );
	}

	[Fact]
	public void RailwayMeasuresNearestPointsAndNormals()
	{
		Play.Pupil();
		Railroad railroad = Railroad.Instance;
		float fArcLength = railroad.TotalLength * 0.3f;
		Vector3 vRight = railroad.RightHandNormal3D( fArcLength ), vUp = railroad.UpwardsNormal3D( fArcLength );
		// A point 0.5 to the right of the curve, 30% of the way along its length.
		Vector3 vPoint = railroad.CurvePoint( fArcLength ) + 0.5f * vRight;
		Assert.Equal( fArcLength, railroad.ArcLengthOfNearestPointTo( vPoint ), 2 );
		Assert.Equal( 0.5f, railroad.RailDistanceTo( vPoint ), 2 );
		// The two normals are perpendicular, and the upward normal is close to vertical.
		Assert.Equal( 0f, Vector3.Dot( vUp, vRight ), 4 );
		Assert.True( vUp.y > 0.9f );
		// For this point the nearest-point search returns 0, the start of the curve.
		Assert.Equal( 0f, railroad.ArcLengthOfNearestPointTo( new Vector3( -20f, 0f, -8f ) ) );
	}

	[Fact]
	public void CheckPointsCompareTheirCriterionWithTheLimitOfTheDifficulty()
	{
		Play.Pupil();
		// Adds one sin, which matches the fixed count of 1 in aValues.
		Evaluator.Instance.AddSin( "marsh" );
		int[] aValues = { Evaluator.Instance.Cost, Evaluator.Instance.Delay, (int)System.Math.Ceiling( Evaluator.Instance.RideTime ), Character.Scandals, 1, Railroad.Instance.Warnings };
		MoodCriterium[] aCriteria = { MoodCriterium.Cost, MoodCriterium.Delay, MoodCriterium.RideTime, MoodCriterium.Scandals, MoodCriterium.Sins, MoodCriterium.Warnings };
		CheckPoint checkPoint = new GameObject( "CheckPoint" ).AddComponent<CheckPoint>();
		checkPoint.maSins = new[] { "forest", "marsh" };
		for( int i = 0; i < aCriteria.Length; i++ )
		{
			checkPoint.mMoodCriterium = aCriteria[i];
			// A check passes when the value is at or below the limit. If the cost were 30,
			// difficulty 0 would allow 30 and pass, while difficulty 1 would allow 29 and fail.
			checkPoint.maMaxValueByDifficulty = new[] { aValues[i], aValues[i] - 1, 0, 0 };
			// The limit is read at the current scenario's difficulty.
			Play.CurrentScenario.miDifficulty = 1;
			checkPoint.UpdateValidity();
			Assert.False( checkPoint.Valid, aCriteria[i].ToString() );
			Play.CurrentScenario.miDifficulty = 0;
			checkPoint.UpdateValidity();
			Assert.True( checkPoint.Valid, aCriteria[i].ToString() );
		}
		// With the track distance criterion, even limits of -1 leave the check valid.
		checkPoint.mMoodCriterium = MoodCriterium.TrackDistance;
		checkPoint.maMaxValueByDifficulty = new[] { -1, -1, -1, -1 };
		checkPoint.UpdateValidity();
		Assert.True( checkPoint.Valid );
	}
}

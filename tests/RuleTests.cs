using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
	static Scenario CurrentScenario { get { return MissionManager.Instance.CurrentMission.transform.parent.GetComponent<Scenario>(); } }

	[Fact]
	public void MagicWordCarriesTheSettingsToTheScenarioItStarts()
	{
		Play.Teacher();
		Play.Run( "click Deux tracés", "wait 1", "click Difficile", "click Lycée", "click +", "click Chasseur" );
		string strWord = Regex.Match( Play.Screen, @"\{([a-z]+(-[a-z]+){6})\}" ).Groups[1].Value;
		CharacterType firstCast = MissionManager.Instance.CurrentMission.mCharacterTypeMask;
		Assert.Equal( 0, (int)( firstCast & CharacterType.Hunter ) );

		Play.Run( "click " + Play.Text( "#generic.interface.back" ), "click " + Play.Text( "#menu.scenario" ), "type " + strWord.ToUpper(), "enter", "wait 1" );
		Assert.Equal( MissionManagerState.Mission, MissionManager.Instance.State );
		Assert.Equal( new[] { 3, 2, 20, 2 }, new[] { MissionManager.Difficulty, MissionManager.Vocabulary, CurrentScenario.miTimeLimit, CurrentScenario.miMapsCode } );
		Assert.Equal( firstCast, CurrentScenario.maMissions[0].mCharacterTypeMask );
		Assert.Equal( MissionManager.Instance.maPredefinedScenarioPrefabs[1].maMissions[1].mCharacterTypeMask, CurrentScenario.maMissions[1].mCharacterTypeMask );
		Assert.Null( GameObject.Find( "Hunter" ) );
	}

	[Fact]
	public void MagicWordsThatDontDecodeAreRefused()
	{
		Play.Start();
		Play.Run( "click ButtonStudent" );
		string strBad = Play.Text( "#menu.magic.bad" );
		// Syllables 0, 1, 2, then the checksum 0 ^ 1 ^ 2 = 3; the number's maps code 2 asks for seven.
		foreach( string strWord in new[] { "", "ba-xyz-bi-bo-bu", "ba-be-bi-bu-ba", "ba-be-bi-bo" } )
		{
			Assert.DoesNotContain( strBad, Play.Run( "type " + strWord ) );
			Assert.Contains( strBad, Play.Run( "enter" ) );
			Assert.Equal( MissionManagerState.PupilMagicWord, MissionManager.Instance.State );
		}
		Assert.Contains( "[Log] Word should have seven syllabes, has 4", Play.Screen );
	}

	[Fact]
	public void EachCriterionPicksTheAttitudeOfItsZone()
	{
		Play.Pupil( "borizoukavel" );
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 1f, -2f );
		foreach( Character c in Character.GetAllCharacters().Where( c => c.Active ) )
		{
			Mindset m = c.Mindset;
			int iZone = 0;
			switch( m.mMoodCriterium )
			{
				case MoodCriterium.TrackDistance:
					float fDistance = Railroad.Instance.RailDistanceTo( Play.Field<Vector3>( c, "mvZoneCenter" ) );
					iZone = Mathf.FloorToInt( 10f * fDistance / Play.Field<float>( c, "mfZoneRadius" ) );
					break;
				case MoodCriterium.Cost: iZone = ( Evaluator.Instance.Cost - m.miDefaultValue ) / m.miValueStep; break;
				case MoodCriterium.Delay: iZone = ( Evaluator.Instance.Delay - m.miDefaultValue ) / m.miValueStep; break;
				case MoodCriterium.RideTime: iZone = ( Mathf.RoundToInt( Evaluator.Instance.RideTime ) - m.miDefaultValue ) / m.miValueStep; break;
				case MoodCriterium.Scandals: iZone = Character.Scandals; break;
				case MoodCriterium.Opposition: iZone = c.mOtherCharacter.OppositionValue; break;
				case MoodCriterium.Warnings: iZone = Railroad.Instance.Warnings; break;
			}
			Assert.Same( m.maAttitudesByDistance[Mathf.Clamp( iZone, 0, 10 )], Play.Field<Attitude>( c, "mAttitude" ) );
		}
		Assert.Equal( Character.GetAllCharacters().Count( c => c.Active && c.Mood == Mood.Angry && c.mModel.activeSelf ), Character.Scandals );
	}

	[Fact]
	public void SatisfactionIsWeightedByInfluenceVetoedOrNeutral()
	{
		Play.Pupil();
		float[] aWeights = { 8, 3, 1, 0 };
		float fScore = 0f, fWeights = 0f;
		foreach( Character c in Character.GetAllCharacters().Where( c => c.Active && c.Mood != Mood.Indifferent ) )
		{
			fScore += (int)c.Mood * aWeights[(int)c.Mindset.mInfluence];
			fWeights += aWeights[(int)c.Mindset.mInfluence];
		}
		Assert.Equal( fScore / fWeights, Evaluator.Instance.mfCurrentOverallMoodAsFloat, 4 );
		Assert.Equal( (Mood)Mathf.RoundToInt( fScore / fWeights ), Evaluator.Instance.mCurrentOverallMood );

		foreach( Character c in Character.GetAllCharacters() )
			c.SetCharacterActive( c.mCharacterType == CharacterType.Farmers );
		Character.UpdatePopulationHappyness();
		Assert.Equal( 0.5f, Evaluator.Instance.mfCurrentOverallMoodAsFloat01 );
		Assert.Equal( Mood.Meh, Evaluator.Instance.mCurrentOverallMood );

		Play.Who( "FarmerA" ).Mindset.mbVeto = true;
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), -2f, -2f );
		Assert.Equal( Mood.Angry, Play.Who( "FarmerA" ).Mood );
		Assert.True( Evaluator.Instance.mbVetoed );
		Assert.Equal( 0f, Evaluator.Instance.mfCurrentOverallMoodAsFloat01 );
		Assert.Equal( Mood.Angry, Evaluator.Instance.mCurrentOverallMood );
	}

	[Fact]
	public void CostAndDelayAddBasesModifiersLengthAndBridges()
	{
		Play.Pupil();
		Play.Click( Play.Who( "Banker" ) );
		Play.Click( "#banker.a1" );
		Play.Run( "wait 1.5" );
		Play.Drag( Railroad.Instance.transform.GetChild( 2 ), 7f, 0f );
		Railroad railroad = Railroad.Instance;
		Assert.Equal( 3, railroad.NumberOfRoadBridges );
		float fLength = railroad.TotalLength * railroad.mfMissionFactor_LengthScale;
		int iCostModifiers = Character.GetAllCharacters().Sum( c => c.CostModifier );
		int iDelayModifiers = Character.GetAllCharacters().Sum( c => c.DelayModifier );
		Assert.Equal( -5, iDelayModifiers );
		Assert.Equal( 3 + iCostModifiers + Mathf.RoundToInt( fLength ) + 5 * railroad.NumberOfRiverBridges + 3 * railroad.NumberOfRoadBridges, Evaluator.Instance.Cost );
		Assert.Equal( 12 + iDelayModifiers + Mathf.RoundToInt( 5f * fLength ) + 2 * railroad.NumberOfRiverBridges + railroad.NumberOfRoadBridges, Evaluator.Instance.Delay );
	}

	[Fact]
	public void DiscussionTotalsAddSolutionAndPaymentAndANullSolutionKeepsThePayment()
	{
		Play.Pupil();
		Discussion discussion = (Discussion)Object.Instantiate( Play.Who( "VillageMayor" ).Mindset.maAttitudesByDistance[0].mDiscussionPrefab );
		discussion.Initialize( null );
		Spaghetti.Panel[] aPanels = discussion.GetPanels();
		discussion.CurrentSolution = aPanels.First( p => p.FindSlot( "ID" ) != null && p.FindSlot( "ID" ).GetDataString() == "tunnel" );
		discussion.ApplyPayment( aPanels.First( p => p.FindSlot( "Text" ) != null && p.FindSlot( "Text" ).GetDataString() == "#pay.village" ) );
		Assert.Equal( new[] { 25, 20, 5, 6, 3 }, new[] { discussion.TotalPayment, discussion.SolutionPayment, discussion.SidePayment, discussion.Delay, discussion.MoodModifier } );
		Assert.Equal( Play.Text( "#pay.village" ), discussion.mstrTextPayment );
		discussion.CurrentSolution = null;
		Assert.Equal( new[] { 5, 0, 1 }, new[] { discussion.TotalPayment, discussion.Delay, discussion.MoodModifier } );
		Assert.Equal( string.Empty, discussion.mstrTextSolution );
	}

	[Fact]
	public void RailwayMeasuresNearestPointsCrossingsAndWarnings()
	{
		Play.Pupil();
		Railroad railroad = Railroad.Instance;
		float fArcLength = railroad.TotalLength * 0.3f;
		Vector3 vRight = railroad.RightHandNormal3D( fArcLength ), vUp = railroad.UpwardsNormal3D( fArcLength );
		Vector3 vPoint = railroad.CurvePoint( fArcLength ) + 0.5f * vRight;
		Assert.Equal( fArcLength, railroad.ArcLengthOfNearestPointTo( vPoint ), 2 );
		Assert.Equal( 0.5f, railroad.RailDistanceTo( vPoint ), 2 );
		Assert.Equal( 0f, vRight.y );
		Assert.Equal( 0f, Vector3.Dot( vUp, vRight ), 4 );
		Assert.True( vUp.y > 0.9f );
		Assert.Equal( 0f, railroad.ArcLengthOfNearestPointTo( new Vector3( -20f, 0f, -8f ) ) );

		Play.Drag( railroad.transform.GetChild( 2 ), 7f, 0f );
		Assert.Equal( new[] { 1, 3, 2 }, new[] { railroad.NumberOfRiverBridges, railroad.NumberOfRoadBridges, railroad.Warnings } );
		Assert.Null( railroad.FindEngineeringStructurePrefab( "detour" ) );
		Assert.Equal( "tunnel", railroad.FindEngineeringStructurePrefab( "tunnel" ).mstrID );
	}

	[Fact]
	public void CheckPointsCompareTheirCriterionWithTheLimitOfTheDifficulty()
	{
		Play.Pupil();
		Evaluator.Instance.AddSin( "marsh" );
		int[] aValues = { Evaluator.Instance.Cost, Evaluator.Instance.Delay, (int)System.Math.Ceiling( Evaluator.Instance.RideTime ), Character.Scandals, 1, Railroad.Instance.Warnings };
		MoodCriterium[] aCriteria = { MoodCriterium.Cost, MoodCriterium.Delay, MoodCriterium.RideTime, MoodCriterium.Scandals, MoodCriterium.Sins, MoodCriterium.Warnings };
		CheckPoint checkPoint = new GameObject( "CheckPoint" ).AddComponent<CheckPoint>();
		checkPoint.maSins = new[] { "forest", "marsh" };
		for( int i = 0; i < aCriteria.Length; i++ )
		{
			checkPoint.mMoodCriterium = aCriteria[i];
			checkPoint.maMaxValueByDifficulty = new[] { aValues[i], aValues[i] - 1, 0, 0 };
			CurrentScenario.miDifficulty = 1;
			checkPoint.UpdateValidity();
			Assert.False( checkPoint.Valid, aCriteria[i].ToString() );
			CurrentScenario.miDifficulty = 0;
			checkPoint.UpdateValidity();
			Assert.True( checkPoint.Valid, aCriteria[i].ToString() );
		}
		checkPoint.mMoodCriterium = MoodCriterium.TrackDistance;
		checkPoint.maMaxValueByDifficulty = new[] { -1, -1, -1, -1 };
		checkPoint.UpdateValidity();
		Assert.True( checkPoint.Valid );
	}

	[Fact]
	public void AttitudeMoodsCycleThroughIndifferent()
	{
		Attitude attitude = new Attitude();
		attitude.mMood = Mood.Happy;
		attitude.IncrementMood();
		Assert.Equal( Mood.Indifferent, attitude.mMood );
		attitude.IncrementMood();
		Assert.Equal( Mood.Angry, attitude.mMood );
		attitude.DecrementMood();
		attitude.DecrementMood();
		Assert.Equal( Mood.Happy, attitude.mMood );
	}
}

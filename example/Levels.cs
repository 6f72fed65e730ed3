/*
 * The levels that the engine would load from the game's scenes, built in code on the engine
 * stand-in and registered in the order of the build list: the start menu, then two mission maps
 * that share one builder, with another line and cast. Art is blank placeholders; the texts, names,
 * magic syllables and dialogue graphs come from src/Resources.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Levels
{
	/// <summary>
	/// Each flag is one bit, so OR-ing them gives a set of eleven character types; NewMission
	/// stores it as the mission's mCharacterTypeMask, while BuildCast still builds every character
	/// on both maps.
	/// </summary>
	const CharacterType LEVEL1_CAST = CharacterType.Prefect | CharacterType.RegionalPresident | CharacterType.Banker
		| CharacterType.Concessionaire | CharacterType.TownMayor | CharacterType.VillageMayor | CharacterType.OppositionCouncillor
		| CharacterType.MarshNaturalist | CharacterType.Residents | CharacterType.Farmers | CharacterType.Hunter;
	/// <summary>
	/// Seven of the first map's eleven types: Banker, Concessionaire, OppositionCouncillor and
	/// Hunter are left out.
	/// </summary>
	const CharacterType LEVEL2_CAST = CharacterType.Prefect | CharacterType.RegionalPresident | CharacterType.TownMayor
		| CharacterType.VillageMayor | CharacterType.MarshNaturalist | CharacterType.Residents | CharacterType.Farmers;
	/// <summary>
	/// The one graph asset that the level's discussion prefabs share.
	/// </summary>
	static TextAsset mLevelGraph;
	/// <summary>
	/// In the order of Mood's values 0 to 4, so index i names the mood whose value is i.
	/// </summary>
	static readonly string[] MOOD_NAMES = { "Angry", "Unhappy", "Meh", "Content", "Happy" };

	/// <summary>
	/// Host.Start calls this only once, guarded by its own flag. The lambdas put off building until
	/// the engine loads a level by name. Both missions use BuildMission and differ only in the
	/// line's control points.
	/// </summary>
	public static void Register()
	{
		Engine.RegisterLevel( "StartMenu", BuildStartMenu );
		Engine.RegisterLevel( "Level1", () => BuildMission( false ) );
		Engine.RegisterLevel( "Level2", () => BuildMission( true ) );
	}

	#region Assets
	/// <summary>
	/// Reads a resource embedded in this assembly by its manifest name and wraps the text in a
	/// TextAsset named after it. For an unknown name GetManifestResourceStream returns null, and
	/// the StreamReader constructor then throws.
	/// </summary>
	public static TextAsset Text( string strFile )
	{
		using( StreamReader reader = new StreamReader( Assembly.GetExecutingAssembly().GetManifestResourceStream( strFile ) ) )
		{
			TextAsset asset = new TextAsset( reader.ReadToEnd() );
			asset.name = strFile;
			return asset;
		}
	}

	/// <summary>
	/// A blank texture whose only use here is its name: Host prints the cursor texture's name, so
	/// the cursor textures read as CursorDefault and the like.
	/// </summary>
	static Texture2D Tex( string strName, int iWidth = 32, int iHeight = 32 )
	{
		Texture2D texture = new Texture2D( iWidth, iHeight );
		texture.name = strName;
		return texture;
	}

	/// <summary>
	/// One texture a mood, from Angry to Happy, after one for Indifferent when asked.
	/// </summary>
	static Texture2D[] ByMood( string strPrefix, bool bIndifferentFirst )
	{
		// With Indifferent first there are six textures: index 0 is Indifferent, and index i from
		// 1 to 5 takes MOOD_NAMES[i - 1]. The array is then indexed by the Mood value plus one,
		// since Indifferent is -1. Without it there are five textures, indexed by the mood value
		// itself.
		int iOffset = bIndifferentFirst ? 1 : 0;
		Texture2D[] aTextures = new Texture2D[MOOD_NAMES.Length + iOffset];
		for( int i = 0; i < aTextures.Length; i++ )
			aTextures[i] = Tex( strPrefix + ( i < iOffset ? "Indifferent" : MOOD_NAMES[i - iOffset] ), 64, 64 );
		return aTextures;
	}

	/// <summary>
	/// The position is set in world space after parenting, so children sit where they are asked,
	/// whatever the parent's place.
	/// </summary>
	static GameObject Make( string strName, Transform parent, Vector3 vPosition )
	{
		GameObject go = new GameObject( strName );
		go.transform.parent = parent;
		go.transform.position = vPosition;
		return go;
	}

	/// <summary>
	/// Hands a point at height 0 to Gravity.GlueToGround and returns what it gives back.
	/// BuildMission builds the terrain before any call to this.
	/// </summary>
	static Vector3 Ground( float x, float z ) { return Gravity.GlueToGround( new Vector3( x, 0f, z ) ); }
	#endregion

	#region Start menu
	/// <summary>
	/// The camera is tagged MainCamera so that Camera.main finds it, which Host.Look relies on.
	/// </summary>
	static void BuildStartMenu()
	{
		GameObject camera = Make( "Main Camera", null, new Vector3( 0f, 1f, -10f ) );
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();

		MissionManager manager = Make( "MissionManager", null, Vector3.zero ).AddComponent<MissionManager>();
		// Two scenarios: the first has one mission on Level1, and the second has Level1 then
		// Level2 with a time limit of 10. NewMission is called anew for each scenario, so no
		// Mission object is shared between them.
		manager.maPredefinedScenarioPrefabs = new[] {
			ScenarioPrefab( "Un tracé régional", "ratimalakorato", 0, 0, 0, 1, NewMission( "Level1", "Régional", LEVEL1_CAST ) ),
			ScenarioPrefab( "Deux tracés, en temps limité", "borizoukavel", 2, 10, 1, 2,
				NewMission( "Level1", "Régional", LEVEL1_CAST ), NewMission( "Level2", "Local", LEVEL2_CAST ) ) };
		manager.mMagicIcon = Tex( "MagicIcon" );
		manager.mBlack = Tex( "Black" );
		manager.mSkin = new GUISkin();
		// The render camera and its pivot sit at x = 100, far from the menu camera. What it films
		// goes to a 300 by 500 render texture with a 16-bit depth buffer.
		GameObject renderPivot = Make( "RenderCameraPivot", manager.transform, new Vector3( 100f, 0f, 0f ) );
		manager.mRenderCameraPivot = renderPivot;
		manager.mRenderCamera = Make( "RenderCamera", renderPivot.transform, new Vector3( 100f, 0.3f, -1.5f ) ).AddComponent<Camera>();
		manager.mRenderCamera.targetTexture = new RenderTexture( 300, 500, 16 );
		manager.mRenderCamera.targetTexture.name = "InfoSheetModel";
		manager.foregroundCamera = Make( "ForegroundCamera", null, Vector3.zero ).AddComponent<Camera>();
		manager.mLegalInfo = Text( "LegalInfo.txt" );
		manager.mCredits = Text( "Credits.txt" );
		manager.mMagicSyllablesFile = Text( "MagicSyllables.txt" );
		manager.mDarkVeil = Tex( "DarkVeil" );
		manager.maHelpIllustrations = new Texture2D[6];
		// i + 1 makes the names run from Help1 to Help6.
		for( int i = 0; i < 6; i++ )
			manager.maHelpIllustrations[i] = Tex( "Help" + ( i + 1 ), 200, 120 );

		Make( "Localized", null, Vector3.zero ).AddComponent<Localized>().mTextTable = Text( "Texts.tsv" );
		Make( "Version", null, Vector3.zero ).AddComponent<Version>().mstrVersion = "1.0";

		// Host.Output lists every active child of a CanvasMenu object as "[name]". Host.Click
		// sends a message named after the button to this parent, so each button's name must match
		// a method of CanvasMenu.
		GameObject menu = Make( "StartMenu", null, Vector3.zero );
		menu.AddComponent<CanvasMenu>();
		foreach( string strButton in new[] { "ButtonTeacher", "ButtonStudent", "ButtonLegal", "ButtonCredits", "ButtonQuit" } )
			Make( strButton, menu.transform, Vector3.zero );
	}

	/// <summary>
	/// The object is named after the level. ScenarioPrefab then reparents it under its scenario.
	/// </summary>
	static Mission NewMission( string strLevel, string strName, CharacterType cast )
	{
		Mission mission = new GameObject( strLevel ).AddComponent<Mission>();
		mission.mstrLevel = strLevel;
		mission.mstrName = strName;
		mission.mCharacterTypeMask = cast;
		return mission;
	}

	/// <summary>
	/// The missions become children of the scenario, so that each copy of it has its own.
	/// </summary>
	static Scenario ScenarioPrefab( string strDescription, string strMagicWord, int iMapsCode, int iTimeLimit, int iVocabulary, int iDifficulty, params Mission[] aMissions )
	{
		// The image's name comes from the maps code, so the two scenarios get Scenario0 and
		// Scenario2.
		Scenario scenario = new GameObject( "Scenario " + strMagicWord ).AddComponent<Scenario>();
		scenario.mstrDescription = strDescription;
		scenario.mImage = Tex( "Scenario" + iMapsCode, 200, 120 );
		scenario.mstrPredefinedMagicalWord = strMagicWord;
		scenario.miMapsCode = iMapsCode;
		scenario.miTimeLimit = iTimeLimit;
		scenario.miVocabulary = iVocabulary;
		scenario.miDifficulty = iDifficulty;
		scenario.maMissions = aMissions;
		// The missions are parented before MakePrefab, so the prefab holds them.
		foreach( Mission mission in aMissions )
			mission.transform.parent = scenario.transform;
		Engine.MakePrefab( scenario.gameObject );
		return scenario;
	}
	#endregion

	#region Missions
	/// <summary>
	/// Terrain comes first because every Ground call below needs the ground. The cast comes last
	/// because it reads the level graph that BuildCast loads itself.
	/// </summary>
	static void BuildMission( bool bSecondMap )
	{
		BuildTerrain();

		GameObject pivot = Make( "CameraPivot", null, Vector3.zero );
		GameObject verticalPivot = Make( "VerticalCameraPivot", pivot.transform, Vector3.zero );
		// The chain is CameraPivot, then VerticalCameraPivot, then the camera 12 units behind them
		// on local z. InputControl gets both pivots to turn and move the view.
		GameObject cameraObject = Make( "Main Camera", verticalPivot.transform, Vector3.zero );
		cameraObject.transform.localPosition = new Vector3( 0f, 0f, -12f );
		cameraObject.tag = "MainCamera";
		GameObject arrow = Make( "ScrollArrow", null, Vector3.zero );
		arrow.AddComponent<MC_AutoRotate>().rotation = new Vector3( 0f, 90f, 0f );
		Make( "FinalOverviewMarker", null, new Vector3( 0f, 0f, 1f ) );

		Railroad railroad = Make( "Railroad", null, Vector3.zero ).AddComponent<Railroad>();
		railroad.mfMissionFactor_StructuresScale = 0.3f;
		railroad.mfMissionFactor_LengthScale = 0.5f;
		// Child order is line order: Railroad.Rebuild reads its children in order, and
		// OnDraggingStarted only picks children 1 to childCount - 2. So StationA and StationB, the
		// first and last, stay fixed, and Point1 to Point3 can be dragged.
		Vector3[] avControlPoints = bSecondMap
			? new[] { Ground( -8.5f, 3f ), Ground( -4f, 2f ), Ground( 1f, -1f ), Ground( 5f, -3f ), Ground( 8.5f, -4f ) }
			: new[] { Ground( -8.5f, -5f ), Ground( -5f, -3f ), Ground( 0f, 0f ), Ground( 4f, 2f ), Ground( 8.5f, 5f ) };
		for( int i = 0; i < avControlPoints.Length; i++ )
			Make( i == 0 ? "StationA" : i == avControlPoints.Length - 1 ? "StationB" : "Point" + i, railroad.transform, avControlPoints[i] );
		// Both maps share these lines, whose children are read in pairs by FindCrossings. The
		// river runs from z = -12 to 12 across the whole 24-unit terrain, and the road lies along
		// x = 6. A line from x = -8.5 to 8.5 will cross both.
		railroad.maRivers = new[] { Line( "River", Ground( -1f, -12f ), Ground( 0f, -4f ), Ground( 1f, 4f ), Ground( 1f, 12f ) ) };
		railroad.maRoads = new[] { Line( "Road", Ground( 6f, -12f ), Ground( 6f, 12f ) ) };
		// Railroad instantiates one copy of this bridge for each crossing it finds, and destroys
		// any it no longer needs.
		GameObject bridge = new GameObject( "Bridge" );
		railroad.mBridgePrefab = bridge.AddComponent<Bridge>();
		Engine.MakePrefab( bridge );
		// Railroad.FindEngineeringStructurePrefab looks these up by their mstrID.
		railroad.maEngineeringStructurePrefabs = new[] { Structure( "station", 0f ), Structure( "tunnel", 0f ), Structure( "ecoduct", 0.5f ) };

		InputControl input = Make( "InputControl", null, Vector3.zero ).AddComponent<InputControl>();
		// The Camera is added to the MainCamera-tagged object, so Camera.main, which Railroad uses
		// to ray-cast from the mouse, is this camera.
		input.mCamera = cameraObject.AddComponent<Camera>();
		input.mCameraPivot = pivot;
		input.mVerticalCameraPivot = verticalPivot;
		input.mScrollArrow = arrow;
		input.mCursorDefault = Tex( "CursorDefault" );
		input.mCursorHand = Tex( "CursorHand" );
		input.mCursorGrab = Tex( "CursorGrab" );
		input.mCursorTalk = Tex( "CursorTalk" );
		input.mRailroad = railroad;
		input.mTrackMaterial = new Material();
		input.mTrackMaterial.name = "Track";

		Evaluator evaluator = Make( "Evaluator", null, Vector3.zero ).AddComponent<Evaluator>();
		// Five faces, indexed by mood 0 to 4. The small smileys below get six, with Indifferent at
		// index 0.
		evaluator.maBigSmileyFacesByMood = ByMood( "Face", false );
		evaluator.maBigSmileyBase = Tex( "FaceBase", 64, 64 );
		// A 256 by 1 strip.
		evaluator.maBigSmileyGradient = Tex( "FaceGradient", 256, 1 );
		evaluator.mTextureVeto = Tex( "Veto" );
		evaluator.mIconMonths = Tex( "IconMonths" );
		evaluator.mIconCost = Tex( "IconCost" );

		IngameInterface ingameInterface = Make( "IngameInterface", null, Vector3.zero ).AddComponent<IngameInterface>();
		ingameInterface.maBigSmileysByMood = ByMood( "BigSmiley", false );
		ingameInterface.maSmileysByMood = ByMood( "Smiley", true );
		ingameInterface.mSmileyVeto = Tex( "SmileyVeto" );
		ingameInterface.mIconDelay = Tex( "IconDelay" );
		ingameInterface.mIconCost = Tex( "IconCost" );
		ingameInterface.mCheck_on = Tex( "CheckOn" );
		ingameInterface.mCheck_off = Tex( "CheckOff" );
		ingameInterface.mShift_on = Tex( "ShiftOn" );
		ingameInterface.mShift_off = Tex( "ShiftOff" );
		ingameInterface.mSkin = new GUISkin();

		Baptistry baptistry = Make( "Baptistry", null, Vector3.zero ).AddComponent<Baptistry>();
		baptistry.mMaleNames = Text( "MaleNames.txt" );
		baptistry.mFemaleNames = Text( "FemaleNames.txt" );
		baptistry.mFamilyNames = Text( "FamilyNames.txt" );

		BuildCast();
	}

	/// <summary>
	/// Gentle hills over 24 by 24 units, on the "Terrain" layer.
	/// </summary>
	static void BuildTerrain()
	{
		// With N = 24 there are 25 × 25 = 625 vertices and 24 × 24 × 6 = 3456 triangle indices. x
		// and z run from -12 to 12 because N / 2 is the integer 12. The height
		// 0.4·sin(0.35x)·cos(0.3z) uses the grid index, stays within ±0.4, and is 0 all along x =
		// 0.
		const int N = 24;
		Vector3[] avVertices = new Vector3[( N + 1 ) * ( N + 1 )];
		int[] aiTriangles = new int[N * N * 6];
		for( int z = 0; z <= N; z++ )
			for( int x = 0; x <= N; x++ )
				avVertices[z * ( N + 1 ) + x] = new Vector3( x - N / 2, 0.4f * (float)( System.Math.Sin( 0.35 * x ) * System.Math.Cos( 0.3 * z ) ), z - N / 2 );
		for( int z = 0, t = 0; z < N; z++ )
		{
			for( int x = 0; x < N; x++, t += 6 )
			{
				// i is the quad's lower-left vertex and i + N + 1 is the vertex one row up. For x
				// = z = 0 this gives the triangles (0, 25, 1) and (1, 25, 26).
				int i = z * ( N + 1 ) + x;
				aiTriangles[t] = i;
				aiTriangles[t + 1] = i + N + 1;
				aiTriangles[t + 2] = i + 1;
				aiTriangles[t + 3] = i + 1;
				aiTriangles[t + 4] = i + N + 1;
				aiTriangles[t + 5] = i + N + 2;
			}
		}
		GameObject terrain = Make( "Terrain", null, Vector3.zero );
		// Railroad's ground raycast only hits the "Terrain" layer, and it needs the MeshCollider
		// below to hit anything.
		terrain.layer = LayerMask.NameToLayer( "Terrain" );
		Mesh mesh = new Mesh();
		mesh.vertices = avVertices;
		mesh.triangles = aiTriangles;
		terrain.AddComponent<MeshFilter>().mesh = mesh;
		terrain.AddComponent<MeshCollider>().sharedMesh = mesh;
	}

	/// <summary>
	/// Points become children named strName0, strName1 and so on, in order, which is how
	/// FindCrossings pairs neighbouring points into segments.
	/// </summary>
	static Transform Line( string strName, params Vector3[] avPoints )
	{
		GameObject line = Make( strName, null, Vector3.zero );
		for( int i = 0; i < avPoints.Length; i++ )
			Make( strName + i, line.transform, avPoints[i] );
		return line.transform;
	}

	static EngineeringStructure Structure( string strID, float fGlueToGroundPointDistance )
	{
		EngineeringStructure structure = new GameObject( "Structure " + strID ).AddComponent<EngineeringStructure>();
		structure.mstrID = strID;
		structure.mfGlueToGroundPointDistance = fGlueToGroundPointDistance;
		Engine.MakePrefab( structure.gameObject );
		return structure;
	}
	#endregion

	#region Cast
	/// <summary>
	/// Every character of both maps; the mission's cast leaves out the others.
	/// </summary>
	static void BuildCast()
	{
		// Must come before any Talk call, because every Discussion takes this graph.
		mLevelGraph = Text( "Level.graph.txt" );
		// The prefect has no discussion and has a veto. Its eleven moods fall from Happy at zone 0
		// to Angry from zone 7 on.
		Mindset prefectMindset = Mind( "prefect", MoodCriterium.Scandals, Influence.Alpha, "44322110000", null );
		prefectMindset.mbVeto = true;
		prefectMindset.mMoodUpdatePriority = MoodUpdatePriority.AfterOthers;
		CheckList checklist = prefectMindset.gameObject.AddComponent<CheckList>();
		checklist.mstrHeader = "#checklist.prefect.header";
		checklist.mstrFooterWin = "#checklist.prefect.win";
		checklist.mstrFooterLoose = "#checklist.prefect.lose";
		// Each checkpoint gets four limits, and all three go on the prefect's mindset object. The
		// marsh checkpoint alone passes a sin, "marsh", through Check's params.
		checklist.maCheckpoints = new[] {
			Check( prefectMindset.gameObject, "#checkpoint.cost", MoodCriterium.Cost, new[] { 45, 40, 35, 30 } ),
			Check( prefectMindset.gameObject, "#checkpoint.marsh", MoodCriterium.Sins, new[] { 0, 0, 0, 0 }, "marsh" ),
			Check( prefectMindset.gameObject, "#checkpoint.scandals", MoodCriterium.Scandals, new[] { 3, 2, 1, 0 } ) };
		prefectMindset.mChecklist = checklist;
		// The arguments after the mindset are the character's x and z, then the zone centre's x
		// and z, then the zone radius.
		Person( "Prefect", "Hélène Marchal", CharacterType.Prefect, "#job.prefect", prefectMindset, 0f, 6f, 0f, 6f, 2f ).mbMale = false;

		// Only the president, banker and concessionaire pass a default value and step to Mind. The
		// others keep 0 and 1.
		Person( "RegionalPresident", "Bernard Lefort", CharacterType.RegionalPresident, "#job.president",
			Mind( "president", MoodCriterium.Cost, Influence.Alpha, "44433221100", Talk( "president" ), 20, 3 ), -9f, 3f, -9f, 3f, 2f );
		Person( "Banker", "Paul Rivière", CharacterType.Banker, "#job.banker",
			Mind( "banker", MoodCriterium.Delay, Influence.Beta, "44433221100", Talk( "banker" ), 60, 5 ), 8f, -4.5f, 8f, -4.5f, 2f );
		Person( "Concessionaire", "Anne Girard", CharacterType.Concessionaire, "#job.company",
			Mind( "company", MoodCriterium.RideTime, Influence.Beta, "44433221100", Talk( "company" ), 180, 15 ), 9f, 2f, 9f, 2f, 2f ).mbMale = false;
		Person( "TownMayor", "Marc Aubert", CharacterType.TownMayor, "#job.mayor",
			Mind( "mayor", MoodCriterium.TrackDistance, Influence.Beta, "44433221100", Talk( "mayor" ) ), -6f, -1f, -6f, -1.5f, 4f );
		// The village mayor's moods rise with the zone index, the reverse of the town mayor's, and
		// it has no name of its own.
		Person( "VillageMayor", string.Empty, CharacterType.VillageMayor, "#job.village",
			Mind( "village", MoodCriterium.TrackDistance, Influence.Beta, "00112233444", Talk( "village" ) ), 3f, 5f, 3f, 4.5f, 4f );

		Mindset naturalistMindset = Mind( "naturalist", MoodCriterium.TrackDistance, Influence.Gamma, "00011223344", Talk( "naturalist" ) );
		// The naturalist alone gets an info discussion, with its own graph, as well as the shared
		// one.
		InfoDiscussion info = new GameObject( "InfoDiscussion naturalist" ).AddComponent<InfoDiscussion>();
		info.mSpaghettiGraph = Text( "NaturalistInfo.graph.txt" );
		Engine.MakePrefab( info.gameObject );
		naturalistMindset.mInfoDiscussionPrefab = info;
		Character naturalist = Person( "MarshNaturalist", "Lucie Moreau", CharacterType.MarshNaturalist, "#job.naturalist", naturalistMindset, 1.5f, -4f, 1.5f, -3f, 3f );
		naturalist.mbMale = false;
		naturalist.mstrAssociationName = "Les Amis du Marais";
		// The associates become animated children of the naturalist, placed near her.
		naturalist.maAssociation = new[] { Associate( naturalist, 1.9f, -4.3f ), Associate( naturalist, 1.1f, -4.4f ) };

		Mindset hunterMindset = Mind( "hunter", MoodCriterium.Opposition, Influence.Gamma, "00112233444", Talk( "hunter" ) );
		hunterMindset.mMoodUpdatePriority = MoodUpdatePriority.AfterOthers;
		// The hunter points at the naturalist through mOtherCharacter, and it updates AfterOthers,
		// like the councillor, which points at the residents.
		Person( "Hunter", "Gérard Colin", CharacterType.Hunter, "#job.hunter", hunterMindset, 4f, -4.8f, 4f, -4.8f, 2f ).mOtherCharacter = naturalist;

		SiblingsGroup farmers = Make( "Farmers", null, Vector3.zero ).AddComponent<SiblingsGroup>();
		Discussion farmersTalk = Talk( "farmers" );
		// A single Discussion is shared by both farmers, but Mind runs once for each farmer, so
		// each has its own mindset. A negative x picks FarmerA. The farm's z is used, and its y is
		// not.
		foreach( Vector3 vFarm in new[] { new Vector3( -2f, 0f, -2.5f ), new Vector3( 6.5f, 0f, -1f ) } )
		{
			Character farmer = Person( vFarm.x < 0f ? "FarmerA" : "FarmerB", vFarm.x < 0f ? "Jean Fabre" : "Pierre Fabre", CharacterType.Farmers, "#job.farmer",
				Mind( "farmer", MoodCriterium.TrackDistance, Influence.Delta, "0112-------", farmersTalk ), vFarm.x, vFarm.z, vFarm.x, vFarm.z + 0.5f, 2.5f );
			farmer.mSiblingsGroup = farmers;
			farmer.mbHideIfIndifferent = true;
		}

		Character residents = Person( "Residents", "Les riverains", CharacterType.Residents, "#job.residents",
			Mind( "residents", MoodCriterium.Warnings, Influence.Gamma, "-2100000000", Talk( "residents", "Pas de virages serrés !" ) ), -7f, -4.5f, -7f, -4.5f, 2f );
		// The tantrum checkpoint is added to the residents' own object, not their mindset.
		residents.mTantrumCheckPoint = Check( residents.gameObject, "#checkpoint.warnings", MoodCriterium.Warnings, new[] { 2, 1, 1, 0 } );

		// Every zone gives Meh. With CopyOther, the councillor's mOtherCharacter is set to the
		// residents below.
		Mindset councillorMindset = Mind( "councillor", MoodCriterium.CopyOther, Influence.Gamma, "22222222222", Talk( "councillor", "Comme les riverains." ) );
		councillorMindset.mMoodUpdatePriority = MoodUpdatePriority.AfterOthers;
		Person( "OppositionCouncillor", "Sylvie Roche", CharacterType.OppositionCouncillor, "#job.councillor", councillorMindset, -4f, 4f, -4f, 4f, 2f ).mOtherCharacter = residents;
	}

	/// <summary>
	/// A character with its "Model" (animated), and its zone projector above the zone, looking
	/// down: the zone's radius is the projector's height.
	/// </summary>
	static Character Person( string strObjectName, string strName, CharacterType type, string strJob, Mindset mindset, float x, float z, float fZoneX, float fZoneZ, float fZoneRadius )
	{
		// The Model child starts at the character's own ground point. The zone is lifted by its
		// radius above its ground centre, so a radius of 2 puts the projector 2 units up.
		GameObject go = Make( strObjectName, null, Ground( x, z ) );
		Character character = go.AddComponent<Character>();
		character.mstrName = strName;
		character.mCharacterType = type;
		character.mstrJob = strJob;
		character.mMindsetPrefab = mindset;
		Animated( Make( "Model", go.transform, go.transform.position ) );
		GameObject zone = Make( "Zone", go.transform, Ground( fZoneX, fZoneZ ) + Vector3.up * fZoneRadius );
		// This makes the projector face straight down, with its up axis along world forward.
		zone.transform.rotation = Quaternion.LookRotation( -Vector3.up, Vector3.forward );
		character.mZoneProjector = zone.AddComponent<Projector>();
		return character;
	}

	static GameObject Associate( Character leader, float x, float z )
	{
		return Animated( Make( "Associate", leader.transform, Ground( x, z ) ) );
	}

	/// <summary>
	/// The two clips are empty and exist only under their names. The cross-fade starts each model
	/// in the waiting pose.
	/// </summary>
	static GameObject Animated( GameObject model )
	{
		Animation animation = model.AddComponent<Animation>();
		animation.AddClip( new AnimationClip(), "upright_ranting" );
		animation.AddClip( new AnimationClip(), "upright_waiting" );
		animation.CrossFade( "upright_waiting" );
		return model;
	}

	/// <summary>
	/// strMoods gives the attitude's mood in each zone, 0 to 10: '-' for indifferent, else the
	/// mood's number. The attitude of zone i opposes with the value i.
	/// </summary>
	static Mindset Mind( string strRoot, MoodCriterium criterium, Influence influence, string strMoods, Discussion discussion, int iDefaultValue = 0, int iValueStep = 1 )
	{
		// The mood string's length sets the number of attitudes. '-' gives Indifferent, and a
		// digit gives the mood of that value: "-21" gives Indifferent, Meh, Unhappy.
		Mindset mindset = new GameObject( "Mindset " + strRoot ).AddComponent<Mindset>();
		mindset.mstrLocalizationRoot = "#" + strRoot;
		mindset.mstrShortJob = "#" + strRoot + ".short";
		mindset.mMoodCriterium = criterium;
		mindset.mInfluence = influence;
		mindset.miDefaultValue = iDefaultValue;
		mindset.miValueStep = iValueStep;
		mindset.maAttitudesByDistance = new Attitude[strMoods.Length];
		for( int i = 0; i < strMoods.Length; i++ )
		{
			Attitude attitude = new Attitude();
			attitude.mMood = strMoods[i] == '-' ? Mood.Indifferent : (Mood)( strMoods[i] - '0' );
			attitude.miOppositionValue = i;
			// Every attitude shares the same Discussion prefab, which is null for the prefect.
			attitude.mDiscussionPrefab = discussion;
			mindset.maAttitudesByDistance[i] = attitude;
		}
		Engine.MakePrefab( mindset.gameObject );
		return mindset;
	}

	/// <summary>
	/// The short version is empty unless given, as it is for the residents and the councillor. The
	/// graph is whatever BuildCast last loaded into mLevelGraph.
	/// </summary>
	static Discussion Talk( string strID, string strShortVersion = "" )
	{
		Discussion discussion = new GameObject( "Discussion " + strID ).AddComponent<Discussion>();
		discussion.mstrShortVersion = strShortVersion;
		discussion.mSpaghettiGraph = mLevelGraph;
		discussion.mstrDiscussionID = strID;
		Engine.MakePrefab( discussion.gameObject );
		return discussion;
	}

	static CheckPoint Check( GameObject owner, string strText, MoodCriterium criterium, int[] aiMaxValueByDifficulty, params string[] aSins )
	{
		// Adds a new component each time, so one owner can carry several checkpoints. With no sins
		// given, aSins is an empty array.
		CheckPoint checkPoint = owner.AddComponent<CheckPoint>();
		checkPoint.mstrText = strText;
		checkPoint.mMoodCriterium = criterium;
		checkPoint.maMaxValueByDifficulty = aiMaxValueByDifficulty;
		checkPoint.maSins = aSins;
		return checkPoint;
	}
	#endregion
}

/*
 * Each Character adds itself to a static list when it starts. It turns its Mindset's criterion
 * into a zone index from 0 to 10, picks the Attitude at that index, and derives a Mood from it.
 * The criterion can be rail distance to its zone, cost, delay, ride time, scandals, warnings, or
 * another character's opposition or mood. UpdatePopulationHappyness recomputes every active
 * character in MoodUpdatePriority order and feeds sins and the scandal count to the Evaluator.
 * Mood changes switch association flags, rant animations and engineering structures, and OnGUI
 * draws smileys, dialogs and tooltips. OnLevelLoaded must run before characters start, so the list
 * and scandal count are reset.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
	
public class Character : MonoBehaviour 
{	
	public GameObject mModel;
	public Projector mZoneProjector;
	public bool mbThisIsActuallySomeoneElsesZoneProjector;
	public CharacterType mCharacterType;
	
	public Projector mFieldProjector;
	public Material mFieldMaterialUnconsolidated;
	public Material mFieldMaterialConsolidated;
	/// <summary>
	/// Set in Start to the projector's distance from where it hits the terrain. It is the
	/// denominator for both the TrackDistance zone and the consolidation ratio.
	/// </summary>
	float mfZoneRadius;
	Vector3 mvZoneCenter;
	/// <summary>
	/// Ratio of rail distance to zone radius at or below which the field projector shows the
	/// consolidated material.
	/// </summary>
	float CONSOLIDATION_DISTANCE = 1f;
	/// <summary>
	/// Shared by every character. It stays null until OnLevelLoaded or the first Start creates it.
	/// </summary>
	static List<Character> mlAllCharacters = null;
	
	public Mindset mMindsetPrefab;
	Mindset mMindset;
	
	Discussion mDiscussion;

	Mood mMood = Mood.Indifferent;
	public bool mbMale = true;
	public string mstrName = "John Doe";
	public string mstrJob = "#whatever";
	bool mbActive = true; //activeness in the current mission.
														  
	public int miVisualSize = 1;
	/// <summary>
	/// Indexed by miVisualSize, so valid sizes are 0 to 3, and size 0 gives a scale of zero.
	/// </summary>
	float[] maScaleByVisualSize = new float[] {0f,1.0f, 1.3f, 1.6f};
	
	public static Character mTargetedCharacter;
	static Character mSelectedCharacter;
	/// <summary>
	/// Recounted at the end of every UpdatePopulationHappyness pass.
	/// </summary>
	static int miScandals;
	
	
	#region final bubbles
	public Vector2 mvFinalBubbleOffsetUnsmoothed;
	public Vector2 mvFinalBubbleOffset;
	public Rect mFinalBubbleRect;
	public bool mbFinalBubbleDisplayed;
	#endregion
	
	public Character mOtherCharacter;
	
	Attitude mAttitude;
	EngineeringStructure mMyEngineeringStructure;
	List<string> mlSinsMadeHere;
	public string mstrAssociationName = string.Empty;
	
	public CheckPoint mTantrumCheckPoint;
	public Character mIfThisGuyIsntActiveIgnoreTheTantrumCheckpoint;
	
	public bool mbHideIfIndifferent;
	public SiblingsGroup mSiblingsGroup;

	bool mbHidden; // just a safety, so characters don't think they're visible, etc.
	
	public GameObject mVisibleEvenWhenImNotThere;
	
	public Rect mTooltipRect;
	
	public GameObject[] maAssociation;
	public bool mbOnBubble; // prevents Character from re-considering a vanishing Association's clickability
						
	
	void Awake() {
		if ( mModel==null || mModel.name != "Model" )
			mModel = transform.Find( "Model" ).gameObject;
		
		AddCapsuleCollider( mModel, true );
		
		//scale by tallness
		float height = mbMale ? 1.0f : 1.1f;
		// A female of size 2 gets 1.1 × 1.3 = 1.43.
		float size = maScaleByVisualSize[ miVisualSize ];
		mModel.transform.localScale = Vector3.one * height * size;
		
		//general
		if ( mMindsetPrefab != null ) {
			mMindset = Mindset.Instantiate(mMindsetPrefab) as Mindset;
			mMindset.transform.parent = transform;
			mMindset.Initialize(this);
		}
		
		mlSinsMadeHere = new List<string>();
		
		if ( mVisibleEvenWhenImNotThere != null )
			mVisibleEvenWhenImNotThere.transform.parent = transform.parent;
		
		// Associates stay hidden until the mood first turns Angry, and they get the shorter
		// collider.
		foreach ( GameObject associate in maAssociation ) {
			associate.SetActive(false);
			AddCapsuleCollider(associate, false);
		}
	}
	
	/// <summary>
	/// Keeps any existing collider as it is, but always sets the layer to Character. The long
	/// capsule spans 0 to 0.5 up the model and the short one 0 to 0.4; direction 1 is the Y axis.
	/// </summary>
	void AddCapsuleCollider( GameObject model, bool bLong ) {
		if ( model.GetComponent<CapsuleCollider>() == null ) {
			CapsuleCollider capsule = model.AddComponent<CapsuleCollider>();
			if (bLong) {
				capsule.center = new Vector3( 0f, .25f, 0f );
				capsule.height = .5f;
			}
			else {
				capsule.center = new Vector3( 0f, .2f, 0f );
				capsule.height = .4f;
			}
			
			capsule.radius = .1f;
			capsule.direction = 1;
		}
		model.layer = LayerMask.NameToLayer("Character");
	}
	
	/// <summary>
	///  Called from Baptistry - a bit hacky because Character was created before more strictly-controlled initialization pipeline of stage management)
	/// </summary>
	public static void OnLevelLoaded() {
		mlAllCharacters = new List<Character>();
		miScandals = 0;
	}
	
	public void Start() {
		// Without a Baptistry the character switches itself off and never registers, so no
		// population update touches it.
		if ( Baptistry.InstanceIfAny == null ) {
			this.enabled = false;
			return;
		}
		
		//just as double assurance, since OnLevelLoaded() should already take care of this
		if (mlAllCharacters == null)
			mlAllCharacters = new List<Character>();
		// Registration comes before the mission check. A character the mission disallows therefore
		// stays in the list, and UpdateActiveCharacters can turn it back on later.
		mlAllCharacters.Add(this);
		
		if (mZoneProjector!=null) {
			Ray ray = new Ray( mZoneProjector.transform.position, mZoneProjector.transform.forward );
			RaycastHit hit = new RaycastHit();
			int mask = 1 << LayerMask.NameToLayer( "Terrain" );
			// The zone center is where the projector's forward ray meets the Terrain layer within
			// 1000 units, and the radius is the projector's distance to that point.
			if ( Physics.Raycast( ray, out hit, 1000f, mask ) ) {
				mvZoneCenter = hit.point;
				mfZoneRadius = ( mZoneProjector.transform.position - mvZoneCenter ).magnitude;
			}
			else {
				mfZoneRadius = 1f;
				Debug.Log( "Bad positioned zone projector of " + name );
				mZoneProjector.name += "_bad_positioned";
				// Debug.Break pauses the editor so the misplaced projector can be inspected.
				Debug.Break();
			}
				
		}
		else if ( mMindset != null && mMindset.mMoodCriterium == MoodCriterium.TrackDistance ) {
			Debug.LogError( "Character " + name+ " doesn't have a zone projector. That's very bad, because he needs it to know here 'his' zone is. Please put it back. You might deactivate it, but don't remove it.\nLove, Sam");
			Debug.Break();
		}
		
		if ( mModel == null ) {
			Debug.Log( name + ".mModel = null " );
		}
		else if ( mModel.GetComponent<Animation>() == null ) {
			Debug.Log( name + ".mModel.animation = null " );
		}
		else if ( mModel.GetComponent<Animation>()["upright_ranting"] == null ) {
			Debug.Log( name + ".mModel.animation['upright_ranting'] = null " );
		}		
		else
			mModel.GetComponent<Animation>()["upright_ranting"].speed = 2f;		
		
		if ( mstrName == string.Empty )
			mstrName = Singleton<Baptistry>.Instance.GetRandomName( mbMale );
		
		if ( mSiblingsGroup != null ) {
			// If the group returns a sibling, this character takes over that sibling's name.
			Character sameNameCharacter = mSiblingsGroup.RegisterSibling( this );
			
			if ( sameNameCharacter != null ) {
				mstrName = sameNameCharacter.mstrName;
			}
		}
			
		if ( MissionManager.InstanceIfAny != null && !MissionManager.Instance.CurrentMission.Allows( this ) ) {
			SetCharacterActive( false );
			return;
		}
		
		// Characters deactivated above return early and never run LateStart.
		StartCoroutine( LateStart() );
	}
	
	IEnumerator LateStart() {
		if ( mMindset == null ) {
			Debug.LogError( name + " doesn't have Mindset, verboten!");
			yield break;
		}
		// Waits priority+1 frames: priority 0 updates after one frame and priority 2 after three,
		// matching the order UpdatePopulationHappyness uses.
		for (int i = 0; i < (int)mMindset.mMoodUpdatePriority+1; i++)
			yield return null;
		UpdateHappyness();	
	}
	
	/* Attitude selection happens in three steps:
	 * 1. The current Zone is determined
	 * 2. From that, the Attitude is selected
	 * 3. Possibly, the Panel state is changed, resulting in Sins
	 */
	public void UpdateHappyness() {
		Mood oldMood = mMood;
		Attitude oldAttitude = mAttitude;
		
		// Stays 0 for CopyOther, so such characters always use the first attitude.
		int iZone = 0;
		
		bool bForcedAngry = false;
		if (mMindset.mChecklist != null) {
			mMindset.mChecklist.UpdateValidity();
			
			if (!mMindset.mChecklist.Valid)
				bForcedAngry = true;
		}
		if ( mTantrumCheckPoint != null ) {
			// The tantrum checkpoint counts only while the linked character is absent or active.
			if (mIfThisGuyIsntActiveIgnoreTheTantrumCheckpoint == null || mIfThisGuyIsntActiveIgnoreTheTantrumCheckpoint.Active) {
				mTantrumCheckPoint.UpdateValidity();
				
				if (!mTantrumCheckPoint.Valid)
					bForcedAngry = true;
			}
		}
		
		switch ( mMindset.mMoodCriterium ) { 
		case MoodCriterium.TrackDistance :
			float fCurrentDistance = Railroad.Instance.RailDistanceTo( mvZoneCenter );
			// For example, rail distance 3.7 with radius 10 gives floor(3.7) = 3. Anything at or
			// beyond the radius caps at 10.
			iZone = Mathf.Clamp( Mathf.FloorToInt( 10f * fCurrentDistance / mfZoneRadius ), 0, 10 );
			break;
		case MoodCriterium.Cost :
			// Integer division truncates: Cost 250, default 100 and step 50 give 150/50 = 3. A
			// cost below the default goes negative and clamps to 0. miValueStep must not be zero.
			iZone = Mathf.Clamp( ( Evaluator.Instance.Cost - mMindset.miDefaultValue ) / mMindset.miValueStep, 0, 10 );
			break;
		case MoodCriterium.Delay :
			iZone = Mathf.Clamp( ( Evaluator.Instance.Delay - mMindset.miDefaultValue ) / mMindset.miValueStep, 0, 10 );
			break;
		case MoodCriterium.RideTime :
			iZone = Mathf.Clamp( ( Mathf.RoundToInt( Evaluator.Instance.RideTime ) - mMindset.miDefaultValue ) / mMindset.miValueStep, 0, 10 );
			break;
		case MoodCriterium.Scandals :
			// Reads the count from the previous population pass, because miScandals is recomputed
			// only after all moods are updated.
			iZone = Mathf.Clamp( ( Scandals - mMindset.miDefaultValue ) / mMindset.miValueStep, 0, 10 );
			break;
		case MoodCriterium.Opposition:
			// Reads the other character's value as computed so far. OppositionValue returns 0 if
			// that character has never updated.
			iZone = mOtherCharacter.OppositionValue;
			break;
		case MoodCriterium.CopyOther:
			//done in second step
			break;
		case MoodCriterium.Warnings:
			iZone = Railroad.Instance.Warnings;
			break;
		}

		
		// The attitude array needs an entry for every zone index that can be reached.
		mAttitude = mMindset.maAttitudesByDistance[ iZone ];
		mDiscussion = mAttitude.Discussion;

		
		if ( bForcedAngry ) {
			mMood = Mood.Angry;
		}
		else if ( mMindset.mMoodCriterium == MoodCriterium.CopyOther ) {
			// An indifferent character being copied still makes the copier Content.
			mMood = mOtherCharacter.mMood == Mood.Indifferent ? Mood.Content : mOtherCharacter.mMood;
		}
		else if ( mAttitude.mMood == Mood.Indifferent ) {
			mMood = Mood.Indifferent;
		}
		else {
			
			// The discussion's modifier shifts the attitude's mood, and the result is clamped
			// between Angry and Happy.
			int iMood = (int)mAttitude.mMood;
			if ( mDiscussion != null )
				iMood = iMood + mDiscussion.MoodModifier;
			mMood = (Mood)Mathf.Clamp( iMood, (int)Mood.Angry, (int)Mood.Happy );
			
		}		

		if ( mbHideIfIndifferent ) {
			if ( mMood != Mood.Indifferent ) {
				// In a siblings group, the group decides which sibling is shown instead of this
				// character showing itself.
				if ( mSiblingsGroup != null ) {
					mSiblingsGroup.ShownSibling = this;
				}
				else {
					Show ();
				}
			}
			else {
				// Only the currently shown sibling clears the group's choice; any other
				// indifferent character hides itself directly.
				if ( mSiblingsGroup != null && mSiblingsGroup.ShownSibling == this )
				 	mSiblingsGroup.ShownSibling = null;
				else
					Hide();
			}
		}
		
		//projector changes
		if ( mFieldProjector != null ) {

			float fCurrentDistance = Railroad.Instance.RailDistanceTo( mvZoneCenter );
			// For example, distance 12 with radius 10 gives 1.2, which is above 1, so the
			// unconsolidated material is used.
			if ( fCurrentDistance / mfZoneRadius > CONSOLIDATION_DISTANCE ) { //not consolidated
				mFieldProjector.material = mFieldMaterialUnconsolidated;
			}
			else { // consolidated
				mFieldProjector.material = mFieldMaterialConsolidated;
			}
		}
		
		//register sin
		mlSinsMadeHere = new List<string>();
		if ( mDiscussion != null && mDiscussion.CurrentSituation != null ) {
			Spaghetti.Slot sinSlot = mDiscussion.CurrentSituation.FindSlot("Sin");
			if ( sinSlot != null ) {
				// sins can be comma-separated
				string[] sins = sinSlot.GetDataString().Trim().Replace(" ", string.Empty).Split( new char[] {','} );
				foreach ( string sin in sins ) {
					if ( sin != string.Empty ) {
						// UpdatePopulationHappyness clears the Evaluator's sins before each pass,
						// so repeated passes don't pile up.
						Evaluator.Instance.AddSin( sin );
					}
				}
			}
		}
		
		
		if ( oldAttitude != mAttitude ) {
			OnAttitudeChanged( mAttitude );
		}
		
		// Flags are toggled only when the mood moves into or out of Angry, not on every update.
		if ( oldMood != Mood.Angry && mMood == Mood.Angry ) {
			foreach ( GameObject associationFlag in maAssociation ) {
				associationFlag.SetActive( true );
			}
		}
		else if ( oldMood == Mood.Angry && mMood != Mood.Angry ) {
			foreach ( GameObject associationFlag in maAssociation ) {
				associationFlag.SetActive( false );
			}
		}
		
	}
	
	public static int Scandals {
		get {
			return miScandals;
		}
	}
	
	/// <summary>
	/// Only the model is deactivated, so Update keeps running while OnGUI returns early. The
	/// mbHidden guard makes repeated calls do nothing.
	/// </summary>
	public void Hide() {
		if ( mbHidden )
			return;
		
		mModel.SetActive(false);

		mbHidden = true;
	}
	
	public void Show() {
		if ( !mbHidden )
			return;
		mModel.SetActive(true);
		mbHidden = false;
	}
	
	public int OppositionValue {
		get {
			if ( mAttitude == null ) { // if me as character happens to be the OtherCharacter of another, and that one attempts to get its CURRENT opposition value before I even had a chance to run UpdateHappyness once... ugly, but yeah
				return 0;
			}
			
			// Without a current solution the attitude's raw value is returned. With one, its
			// "Opposition modifier" slot is added and the sum clamped, e.g. 7 + 5 gives 10.
			if ( mAttitude.Discussion==null || mAttitude.Discussion.CurrentSolution == null ) {
				return mAttitude.miOppositionValue;
			}
			else {
				return Mathf.Clamp( mAttitude.miOppositionValue + mAttitude.Discussion.CurrentSolution.FindSlot("Opposition modifier").GetDataInt(), 0, 10 );
			}
		}		
	}
	
	public int CostModifier {
		get {
			if ( mDiscussion!=null ) {
				return mDiscussion.TotalPayment;
			}
			return 0;
		}
	}
	public int DelayModifier {
		get {
			if ( mDiscussion!=null ) {
				return mDiscussion.Delay;
			}
			return 0;
		}
	}

	public Discussion Discussion {
		get {
			return mDiscussion;
		}
	}

	/// <summary>
	/// Re-applies the current mission's rules to every registered character, then recomputes all
	/// moods.
	/// </summary>
	public static void UpdateActiveCharacters() {
		foreach ( Character character in mlAllCharacters ) {
			if ( MissionManager.InstanceIfAny != null ) {
				character.SetCharacterActive( MissionManager.Instance.CurrentMission.Allows( character ) );
			}
			else {
				character.SetCharacterActive( true );
			}
		}
		
		UpdatePopulationHappyness();
	}
	
	public void SetCharacterActive( bool bActive ) {
		mbActive = bActive;
		gameObject.SetActive( bActive );
		
		// A projector flagged as belonging to someone else is left to its owner.
		if ( mZoneProjector != null && !mbThisIsActuallySomeoneElsesZoneProjector )
			mZoneProjector.enabled = bActive;
	}
	
	public static void UpdatePopulationHappyness() {
		
		// Sins are rebuilt from scratch each pass. The evaluation is refreshed first so cost,
		// delay and ride time are current before any mood is computed.
		Evaluator.Instance.ClearSins();
		Singleton<Evaluator>.Instance.UpdateEvaluation();
		
		// One sweep per MoodUpdatePriority value, so a character reading another of lower priority
		// sees that one already updated. A priority whose integer value falls outside 0 to count-1
		// is never reached.
		for ( int i = 0; i < System.Enum.GetNames( typeof(MoodUpdatePriority) ).Length; i++ ) {
			foreach ( Character character in mlAllCharacters ) {
				// If we cleared the Characters array during a level carnage even though users hit the door, some null references might be in the array but not yet updated
				if ( character == null ) { 
					Debug.LogWarning( "mlAllCharacters contains null characters!" );
				}
				else if ( ( character.mMindset != null && (int)character.mMindset.mMoodUpdatePriority == i && character.mbActive ) ) 
					character.UpdateHappyness();
			}
		}
		
		// Counts characters that are angry, not hidden, active, and whose mindset counts for
		// scandals.
		miScandals = 0;
		foreach ( Character character in mlAllCharacters ) {
			if ( character.mMood == Mood.Angry && character.mMindset.mbCountsForScandals && !character.mbHidden && character.mbActive )
				miScandals ++;
		}
		
		// The second evaluation picks up the new moods and scandal count.
		Singleton<Evaluator>.Instance.UpdateEvaluation();
	}
	
	public static void MoveEngineeringStructures() {
		foreach ( Character character in mlAllCharacters ) {
			if ( character.mMyEngineeringStructure!=null ) {
				character.mMyEngineeringStructure.ComputePosition();
			}
		}
	}
	
	public static List<Character> GetAllCharacters() {
		return mlAllCharacters;
	}
	
	public void Select() {
		mSelectedCharacter = this;
	
		InputControl.Instance.OnDialogStarted( this );
	}
	
	public void Target() {
		// Only the first character to be targeted is kept; later calls do nothing until
		// mTargetedCharacter is null again.
		if ( mTargetedCharacter == null ) {
			mTargetedCharacter = this;
		
			InputControl.Instance.OnCharacterTargeted();
		}
	}
	
	public Mood Mood {
		get {
			return mMood;
		}
	}
	
	public bool Active {
		get {
			return mbActive;
		}
	}
	
	public static void Unselect() {
		if ( mSelectedCharacter != null ) {
			mSelectedCharacter = null;
			InputControl.Instance.OnDialogEnded();
		}
	}
	
	public static Character SelectedCharacter {
		get {
			return mSelectedCharacter;
		}
	}
	
	public Mindset Mindset {
		get {
			return mMindset;
		}
	}
	
	public Vector3 SmileyPoint {
		
		get {
			
			// TransformPoint includes the model's scale, so the smiley sits higher on taller
			// characters.
			return mModel.transform.TransformPoint( .45f*Vector3.up );
		}
	}
	
	public bool HasFoundedAssociation {
		get {
			return mMood == Mood.Angry && maAssociation.Length > 0;
		}
	}
	
	
	void OnGUI() {
		if ( mbHidden ) return;
		
		if ( MissionManager.IsInEndScreen() || Input.GetKey( KeyCode.LeftAlt ) ) {
			// A lower GUI.depth draws on top, so bubbles lower on screen cover those above them.
			GUI.depth = 100 - Mathf.RoundToInt( mFinalBubbleRect.y );
			Singleton<IngameInterface>.Instance.DisplayFinalInfo(this);
		}
		else {
			// For example, x = 2.5 gives 75. The targeted character subtracts 1000 and every other
			// adds 1000, so it is drawn above the rest.
			GUI.depth = 100 - Mathf.RoundToInt( 10*transform.position.x ) + (mTargetedCharacter==this?-1000:1000);
		
			//smileys
			if ( mSelectedCharacter == null && mTargetedCharacter != this ) {
				Vector3 vScreenPos = Camera.main.WorldToScreenPoint( SmileyPoint );
				// Screen space counts y from the bottom and GUI from the top, hence the flip; z >
				// 0 means the point is in front of the camera.
				vScreenPos.y = Screen.height - vScreenPos.y;
				if ( vScreenPos.z > 0f ) {
					if ( (int)mMood >= IngameInterface.Instance.maSmileysByMood.Length ) {
						Debug.Log( "mMood = " + mMood + ", IngameInterface.Instance.maSmileysByMood.Length = " + IngameInterface.Instance.maSmileysByMood.Length);	
					}
					
					Texture2D texSmiley = null;
						
					switch ( mMood ) {
					case Mood.Indifferent:
						break;
					case Mood.Angry:
						if (mMindset.mbVeto)
							texSmiley = Singleton<IngameInterface>.Instance.mSmileyVeto;
						else
							texSmiley = IngameInterface.Instance.maSmileysByMood[ (int)mMood+1 ];
						break;
					default:
						texSmiley = IngameInterface.Instance.maSmileysByMood[ (int)mMood+1 ];
						break;
					}
					
					if ( texSmiley!=null ) {

						// The smiley is centered horizontally on the point with its bottom edge on
						// it. Hovering it targets this character.
						Rect rPlacement = new Rect( vScreenPos.x - texSmiley.width*.5f, vScreenPos.y - texSmiley.height, texSmiley.width, texSmiley.height );
						if ( rPlacement.Contains( Event.current.mousePosition ) ) {
							Target();
						}
						
						GUI.DrawTexture( rPlacement, texSmiley );
					}
				}
			}

					
			//dialog
			if ( mSelectedCharacter == this && mTantrumCheckPoint != null && !mTantrumCheckPoint.Valid
				&& (mIfThisGuyIsntActiveIgnoreTheTantrumCheckpoint == null || mIfThisGuyIsntActiveIgnoreTheTantrumCheckpoint.Active) ) { // note: Vital for this to still work if (at our mid-level death) mIfThisGuyIsntActiveIgnoreTheTantrumCheckpoint was deleted!
				// Precedence is an invalid tantrum checkpoint, then a checklist, then the
				// discussion. Only when not selected does the targeted character get a tooltip.
				IngameInterface.Instance.DisplayTantrum( this, mTantrumCheckPoint );
			}		
			else if ( mSelectedCharacter == this && mMindset != null && mMindset.mChecklist != null ) {
				IngameInterface.Instance.DisplayChecklist( this, mMindset.mChecklist );
			}
			else if ( mSelectedCharacter == this && mDiscussion != null ) {
				IngameInterface.Instance.DisplayDialog( this, mDiscussion );
			}
			//tooltip
			else if ( mTargetedCharacter == this ) {
				IngameInterface.Instance.DisplayTooltip( this, mDiscussion );
			}	
		}
	}
	
	public void OnSolutionSelected( Spaghetti.Panel solution, Discussion discussion ) {
		string ID = solution.FindSlot("ID").GetDataString();
		
		if ( mMyEngineeringStructure != null ) {
			// The same solution ID keeps the existing structure; a different one destroys it and
			// continues to build the new one.
			if ( mMyEngineeringStructure.mstrID != ID ) {
				Destroy( mMyEngineeringStructure.gameObject ); 
				mMyEngineeringStructure = null; 
			}
			else {
				return;
			}
		} 
		
		EngineeringStructure structurePrefab = Railroad.Instance.FindEngineeringStructurePrefab( ID );
		
		//not every solution leads to an engineering structure
		if ( structurePrefab != null ) {
			mMyEngineeringStructure = (GameObject.Instantiate( structurePrefab.gameObject ) as GameObject).GetComponent<EngineeringStructure>(); 
			// The new structure is placed from this character's zone center.
			mMyEngineeringStructure.Initialize( mvZoneCenter );
		}
	}
		
	public void SynchronizeWithSiblings( Discussion myDiscussion ) {
		if ( mSiblingsGroup != null ) {
			mSiblingsGroup.SynchronizeDiscussion( this, myDiscussion  );
		}
	}
	
	public void SynchronizeDiscussion( Discussion mastersDiscussion ) {
		mMindset.SynchronizeDiscussion( mastersDiscussion );
	}
	
	/// <summary>
	/// Attitude has been selected - what does this imply?
	/// </summary>
	public void OnAttitudeChanged( Attitude newAttitude ) {

		// No current solution means no structure, so any existing one is removed.
		if ( newAttitude.Discussion == null || newAttitude.Discussion.CurrentSolution == null ) {
			if ( mMyEngineeringStructure ) {
				Destroy( mMyEngineeringStructure.gameObject );
				mMyEngineeringStructure = null;
			}
		}
		else {
			OnSolutionSelected( newAttitude.Discussion.CurrentSolution, newAttitude.Discussion );
		}
		
	}
	
	public void Update() {
		
		// Final screen bubble physics
		if ( MissionManager.IsInEndScreen() ) {
			// Runs before the animation check, so bubbles move even for models without an
			// Animation.
			ApplyFinalBubblesRepulsiveForces();
		}
		
		if ( mModel.GetComponent<Animation>() == null )
			return;
		
		// Angry characters rant only while targeted or selected.
		bool bNeedRanting = mMood == Mood.Angry && (this == mTargetedCharacter || this == mSelectedCharacter);
		bool bAlreadyRanting = mModel.GetComponent<Animation>().IsPlaying( "upright_ranting" );
		
		if      ( !bAlreadyRanting &&  bNeedRanting ) {
			//leader
			mModel.GetComponent<Animation>().CrossFade("upright_ranting");
			//associates
			foreach ( GameObject associate in maAssociation ) {
				// Started by name so StopCoroutine("WaitAndRant") below can cancel associates that
				// are still waiting.
				StartCoroutine( "WaitAndRant", associate );
			}
		}
		else if ( bAlreadyRanting && !bNeedRanting ) {
			mModel.GetComponent<Animation>().CrossFade("upright_waiting");
			StopCoroutine( "WaitAndRant" );
			foreach ( GameObject associate in maAssociation ) {
				associate.GetComponent<Animation>().CrossFade("upright_waiting");
			}
		}
	}
	
	IEnumerator WaitAndRant( GameObject model ) {
		// Random.value is between 0 and 1, so associates join the rant at staggered times within a
		// second.
		float fSeconds = UnityEngine.Random.value;
		yield return new WaitForSeconds( fSeconds );
		model.GetComponent<Animation>().CrossFade("upright_ranting");
	}
	
	void ApplyFinalBubblesRepulsiveForces() {
		float fMoveBackForce = 1;
		float fRepulsiveForce = 100;
		
		Vector2 vForce = Vector2.zero;
		
		if ( !mbFinalBubbleDisplayed ) {
			return;
		}
		
		Vector2 vMove = Vector2.zero;

		
		// A 10-pixel margin around the bubble: touching another bubble only within this margin
		// stops the drift back without pushing.
		Rect expandedBubbleRect = new Rect( mFinalBubbleRect.x - 10f, mFinalBubbleRect.y - 10f, mFinalBubbleRect.width + 20f, mFinalBubbleRect.height + 20f );
		bool bEnclosed = false;
		
		foreach ( Character otherCharacter in mlAllCharacters ) {
			if ( otherCharacter != this ) {
				if ( otherCharacter.mbFinalBubbleDisplayed ) {
					if ( otherCharacter.mFinalBubbleRect.Overlaps( mFinalBubbleRect ) ) {
						bEnclosed = true;
						
						float W = mFinalBubbleRect.width / 2f + otherCharacter.mFinalBubbleRect.width / 2f;
						float H = mFinalBubbleRect.height / 2f + otherCharacter.mFinalBubbleRect.height / 2f;
						
						Vector2 vMainMagnitudes = new Vector2();
						// The center offset is corrected by how far the unsmoothed offset leads
						// the smoothed one, then divided by the combined half sizes.
						vMainMagnitudes.x = mFinalBubbleRect.center.x - otherCharacter.mFinalBubbleRect.center.x + mvFinalBubbleOffsetUnsmoothed.x - mvFinalBubbleOffset.x; 
						vMainMagnitudes.y = mFinalBubbleRect.center.y - otherCharacter.mFinalBubbleRect.center.y + mvFinalBubbleOffsetUnsmoothed.y - mvFinalBubbleOffset.y;
						vMainMagnitudes.x /= W;
						vMainMagnitudes.y /= H;
						float fMaximumVMainMagnitude = Mathf.Max( Mathf.Abs(vMainMagnitudes.x), Mathf.Abs(vMainMagnitudes.y) );
					
					  // ie. where we're EXACTLY over the other one, there's no repulsive direction defined
						if ( vMainMagnitudes == Vector2.zero) {
							// Exactly coincident bubbles get a random direction. The maximum is 0
							// here, so the push can reach the full 100.
							vForce = UnityEngine.Random.insideUnitCircle * fRepulsiveForce * (1f - fMaximumVMainMagnitude);
						}
						else {
							vForce = vMainMagnitudes.normalized * fRepulsiveForce;
						}
						
						// Pushes from all overlapping bubbles add up.
						vMove += vForce;
					}else if ( !bEnclosed && otherCharacter.mFinalBubbleRect.Overlaps( expandedBubbleRect ) ) {
						bEnclosed = true; // mark that we will immediately stop trying to move 
					}
						
				}
			}
		}
		
		if ( !bEnclosed) {
			// With no other bubble nearby, the bubble springs back toward offset zero.
			vMove -= fMoveBackForce * mvFinalBubbleOffset;
		}
		
		mvFinalBubbleOffsetUnsmoothed.x += vMove.x * Time.deltaTime;
		mvFinalBubbleOffsetUnsmoothed.y += vMove.y * Time.deltaTime;

		// Exponential smoothing: an unsmoothed value of 10 starting from 0 gives 1, then 1.9,
		// approaching 10.
		mvFinalBubbleOffset = .9f * mvFinalBubbleOffset + .1f * mvFinalBubbleOffsetUnsmoothed;
	}
}

/*
 * Drives the camera and the mouse through a small state machine. Update first handles input or
 * camera transitions for the current InputStatus, then sets the cursor and the track highlight for
 * the state it ends in. A right-drag on terrain pans the pivot, a left-click selects a character
 * or starts a rail drag forwarded to mRailroad, and the scroll wheel zooms. OnDialogStarted,
 * OnDialogEnded and OnEnterFinalOverview start timed camera moves that TransitionFromTo advances
 * each frame. OnDialogEnded plays back the positions stored by OnDialogStarted, so those two calls
 * must come in that order.
 */
using UnityEngine;

public class InputControl : Singleton<InputControl>
{
	public Camera mCamera;
	public GameObject mCameraPivot;
	public GameObject mVerticalCameraPivot;
	public GameObject mScrollArrow;

	public Texture2D mCursorDefault;
	public Texture2D mCursorHand;
	public Texture2D mCursorGrab;
	public Texture2D mCursorTalk;

	public Railroad mRailroad;
	
	/// <summary>
	/// Half-width of the square, centred on the world origin, inside which scrolling keeps the
	/// pivot's x and z.
	/// </summary>
	private float PIVOT_SCROLL_LIMIT = 5f;

	private enum InputStatus
	{
		Default,
		Scrolling,
		DraggingRail,
		ZoomInForDialog,
		Dialog,
		ZoomOutAfterDialog,
		ZoomOutForFinalOverview
	}

	/// <summary>
	/// Local z offsets of the camera from its pivot: the wheel keeps z between MIN_ZOOM and
	/// MAX_ZOOM, while dialog transitions set DIALOG_ZOOM directly, which is nearer than the wheel
	/// allows.
	/// </summary>
	private float DIALOG_ZOOM = -1.5f;
	private float MAX_ZOOM = -3f;
	private float MIN_ZOOM = -12f;
	private float ANGLE_NEAR = 20f;
	private float ANGLE_FAR = 60f;
	private float ZOOM_SPEED = 4f;
	/// <summary>
	/// Multiplies deltaTime when advancing transition progress, so at 1 a transition lasts one
	/// second and larger values make it shorter.
	/// </summary>
	private float TRANSITION_TIME = 1f;
	private float DIALOG_VERTICAL_OFFSET = 0.1f;
	private float CAMERA_DIALOG_CENTER = 0.9f;

	public float mfTouchRadius = 0.075f;
	
	private InputStatus mInputStatus;
	
	private Vector3 mvPivotPositionBeforeTransit;
	private float mfZoomBeforeTransition;
	private Vector3 mvPivotPositionAfterTransit;
	private float mfTransitionProgress;
	
	private Vector3 mvLastDragPosition;
	
	private bool mbAimingTrack = false;
	
	void Start()
	{
		mScrollArrow.SetActive(false);
		AdjustCameraAngle();
	}
	
	public void OnDialogStarted(Character character)
	{		
		mvPivotPositionBeforeTransit = mCameraPivot.transform.position;
		mfZoomBeforeTransition = mCamera.transform.localPosition.z;
		// The target point is 90% of the way from the selected character's position to its
		// SmileyPoint.
		mvPivotPositionAfterTransit = Vector3.Lerp( Character.SelectedCharacter.transform.position, Character.SelectedCharacter.SmileyPoint, CAMERA_DIALOG_CENTER );
		mfTransitionProgress = 0;
		mInputStatus = InputStatus.ZoomInForDialog;		
		
		Evaluator.Instance.MemorizeValuesForDifferenceDisplay();
	}
	
	public void OnDialogEnded()
	{
		// Only resets progress; the reverse move reuses the before and after values stored by
		// OnDialogStarted.
		mfTransitionProgress = 0;
		mInputStatus = InputStatus.ZoomOutAfterDialog;
	}
	
	public void OnEnterFinalOverview()
	{
		mvPivotPositionBeforeTransit = mCameraPivot.transform.position;
		mfZoomBeforeTransition = mCamera.transform.localPosition.z;
		mvPivotPositionAfterTransit = GameObject.Find("FinalOverviewMarker").transform.position;
		mfTransitionProgress = 0;
		mInputStatus = InputStatus.ZoomOutForFinalOverview;
	}
	
	/// <summary>
	/// True only in the three interactive states, so stats are hidden during dialog zooms, the
	/// dialog itself and the final overview move.
	/// </summary>
	public bool ShallIDisplayStats
	{
		get
		{
			switch (mInputStatus)
			{
				case InputStatus.Default:
				case InputStatus.Scrolling:
				case InputStatus.DraggingRail:
					return true;
				default:
					return false;
			}
		}
	}
	
	public bool ShallIDisplayMenu
	{
		get
		{
			switch (mInputStatus)
			{
				case InputStatus.Default:
				case InputStatus.Scrolling:
				case InputStatus.DraggingRail:
					return true;
				default:
					return false;
			}
		}
	}

	void Update()
	{	
		// nullify return value of OnMouseOver
		Character.mTargetedCharacter = null; 
		mbAimingTrack = false;
		
		switch (mInputStatus)
		{
			case InputStatus.Default:
				HandleZoomInput();
				
				// A right-click starts scrolling only if the ray hits the Terrain layer within
				// 1000 units; the arrow marks the grabbed ground point.
				if (CanNavigateInWorld() && Input.GetMouseButtonDown(1))
				{
					Ray ray = mCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit hitInfo = new RaycastHit();
	
					int iMask = 1 << LayerMask.NameToLayer( "Terrain" );
					if (Physics.Raycast(ray, out hitInfo, 1000f, iMask))
					{
						mInputStatus = InputStatus.Scrolling;
						mScrollArrow.SetActive(true);
						mScrollArrow.transform.position = hitInfo.point;
					}
				}
				else if (GUIUtility.hotControl == 0 && CanInteractWithWorld() && Input.GetMouseButtonDown(0))
				{
					// A left-click is ignored while an IMGUI control holds the mouse (hotControl
					// nonzero). A Character hit selects the Character on the collider's parent,
					// and any other hit on this mask is Track, which starts a rail drag.
					Ray ray = mCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit hitInfo = new RaycastHit();
					
					int iMask = 1 << LayerMask.NameToLayer( "Track" ) | 1 <<  LayerMask.NameToLayer( "Character" );
					if (Physics.Raycast(ray, out hitInfo, 1000f, iMask))
					{
						if ( hitInfo.collider.gameObject.layer == LayerMask.NameToLayer( "Character" ) )
						{
							hitInfo.collider.transform.parent.GetComponent<Character>().Select();
						}
						else
						{
							mInputStatus = InputStatus.DraggingRail;
							mvLastDragPosition = Input.mousePosition;
							mRailroad.OnDraggingStarted();
						}
					}
				}
			
				break;
			
			case InputStatus.Scrolling:
				HandleZoomInput();
				if (Input.GetMouseButtonUp(1))
				{
					mInputStatus = InputStatus.Default;
					mScrollArrow.SetActive(false);
				} 
				else
				{
					// Pans so that the ground point under the cursor stays under the arrow: the
					// cursor ray meets the horizontal plane through the arrow, and the pivot moves
					// by arrow minus hit. Example: pivot (0,0,0), arrow (2,0,0) and hit (3,0,0)
					// give (-1,0,0), which is then clamped to ±5 and flattened to y 0.
					Plane plane = new Plane( Vector3.up, mScrollArrow.transform.position ) ;
					Ray ray = mCamera.ScreenPointToRay( Input.mousePosition );
					
					float t;
					if (plane.Raycast(ray, out t))
					{
						Vector3 vHit = ray.GetPoint(t);
						Vector3 v = mCameraPivot.transform.position + mScrollArrow.transform.position - vHit;
						
						v.x = Mathf.Clamp( v.x, -PIVOT_SCROLL_LIMIT, PIVOT_SCROLL_LIMIT);
						v.y = 0;
						v.z = Mathf.Clamp( v.z, -PIVOT_SCROLL_LIMIT, PIVOT_SCROLL_LIMIT);
						
						mCameraPivot.transform.position = v;
					}
				}
			
				break;
			
			case InputStatus.DraggingRail:
				HandleZoomInput();
				if (Input.GetMouseButtonUp(0))
				{
					mInputStatus = InputStatus.Default;					
					mRailroad.OnDraggingFinished();
				} 
				else if (Input.mousePosition != mvLastDragPosition)
				{
					// OnDragging is forwarded only on frames where the mouse has moved since the
					// last forwarded position.
					mRailroad.OnDragging();

					mvLastDragPosition = Input.mousePosition;
				}
				break;
				
			case InputStatus.ZoomInForDialog:
			
				// Stays in this state until progress reaches 1; the Dialog state then waits with
				// no input until OnDialogEnded.
				if ( TransitionFromTo( mvPivotPositionBeforeTransit, mfZoomBeforeTransition, mvPivotPositionAfterTransit, DIALOG_ZOOM ) )
				{
					mInputStatus = InputStatus.Dialog;
				}
				break;
				
			case InputStatus.ZoomOutForFinalOverview:
			
				if ( TransitionFromTo( mvPivotPositionBeforeTransit, mfZoomBeforeTransition, mvPivotPositionAfterTransit, MIN_ZOOM ) )
				{
					mInputStatus = InputStatus.Default;
				}
				break;
				
			case InputStatus.Dialog:
			
				break;
				
			case InputStatus.ZoomOutAfterDialog:
				
				if ( TransitionFromTo( mvPivotPositionAfterTransit, DIALOG_ZOOM, mvPivotPositionBeforeTransit, mfZoomBeforeTransition ) )
				{
					mInputStatus = InputStatus.Default;
				}
				break;

			default:
				break;
		}
		
		// The highlight is cleared every frame and set again only while the mouse is over a track
		// in Default.
		TrackFocus = false;
		switch (mInputStatus)
		{
			case InputStatus.Default:
				{
					Ray ray = mCamera.ScreenPointToRay(Input.mousePosition);
					RaycastHit hitInfo = new RaycastHit();
					
					// This hover check repeats the click raycast; a Character hit calls Target on
					// the parent's Character and sets no cursor here.
					int iMask = 1 << LayerMask.NameToLayer( "Track" ) | 1 << LayerMask.NameToLayer( "Character" );
					if (CanInteractWithWorld() && Physics.Raycast(ray, out hitInfo, 1000f, iMask))
					{
						if ( hitInfo.collider.gameObject.layer == LayerMask.NameToLayer( "Track" ) )
						{
							Cursor.visible = true;
							Cursor.SetCursor(mCursorHand, new Vector2(16.0f, 16.0f), mCursorMode);
							TrackFocus = true;
							mbAimingTrack = true;
						}
						else
						{
							hitInfo.collider.transform.parent.GetComponent<Character>().Target();
						}
					}
					else
					{
						Cursor.visible = true;
						Cursor.SetCursor(mCursorDefault, Vector2.zero, mCursorMode);
					}
				}
				break;
			
			case InputStatus.Scrolling:
				Cursor.visible = false;
				break;
				
			case InputStatus.DraggingRail:
				Cursor.visible = true;
				Cursor.SetCursor(mCursorGrab, new Vector2(16.0f, 16.0f), mCursorMode);
				break;
				
			default:
				Cursor.visible = true;
				Cursor.SetCursor(mCursorDefault, Vector2.zero, mCursorMode);
				break;
		}
	}
	
	public void OnCharacterTargeted()
	{
		Cursor.visible = true;
		Cursor.SetCursor(mCursorTalk, new Vector2(16.0f, 16.0f), mCursorMode);
	}
	
	private void AdjustCameraAngle()
	{
		// Maps zoom to 0..1 (far to near) and eases the pitch with its square: angle = 60 - 40f².
		// Example: z -7.5 gives f 0.5 and 50°, and z -3 gives 20°. DIALOG_ZOOM clamps to f 1, so
		// it also gives 20°.
		float f = Mathf.Clamp01( ( mCamera.transform.localPosition.z - MIN_ZOOM ) / ( MAX_ZOOM - MIN_ZOOM ) );
		float fAngle = ANGLE_FAR + f * f * (ANGLE_NEAR - ANGLE_FAR);
		mVerticalCameraPivot.transform.localEulerAngles = new Vector3( fAngle, 0, 0 );
	}
	
	private void HandleZoomInput()
	{
		float fInput = Input.GetAxis("Mouse ScrollWheel");
		// The wheel delta is scaled by ZOOM_SPEED; a delta of 0.1 moves z by 0.4 before clamping.
		if ( 0 != fInput && CanNavigateInWorld() )
		{
			Vector3 v = mCamera.transform.localPosition;
			v.z += fInput * ZOOM_SPEED;
			v.z = Mathf.Clamp( v.z, MIN_ZOOM, MAX_ZOOM);
			mCamera.transform.localPosition = v;
			
			AdjustCameraAngle();
		}
	}
	
	private bool TransitionFromTo( Vector3 vPos1, float fZoom1, Vector3 vPos2, float fZoom2)
	{
		// Progress is clamped so the last frame lands exactly on 1, which the equality test at the
		// end relies on.
		mfTransitionProgress = Mathf.Clamp01( mfTransitionProgress + Time.deltaTime * TRANSITION_TIME);
		
		// Smoothstep 3t²-2t³ eases in and out; t 0.25 gives 0.15625 and t 0.5 gives 0.5.
		float f = 3 * mfTransitionProgress * mfTransitionProgress - 
			  2 * mfTransitionProgress * mfTransitionProgress * mfTransitionProgress;
		
		mCameraPivot.transform.position = vPos1 + f * ( vPos2 - vPos1 );
		Vector3 v = mCamera.transform.localPosition;
		v.z = fZoom1 + f * ( fZoom2 - fZoom1 );
		mCamera.transform.localPosition = v;
		
		AdjustCameraAngle();
		return (mfTransitionProgress == 1);
	}
	
	void OnGUI()
	{		
		// Help text is shown in a 100-pixel band at the bottom only on frames when Update found
		// the cursor over a track.
		if (mbAimingTrack) {
			GUILayout.BeginArea(new Rect(0, Screen.height - 100, Screen.width, 100));
			
			GUILayout.FlexibleSpace();
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.Label(Localized.Text("#game.help3", "blue"), Singleton<IngameInterface>.Instance.mSkin.FindStyle("ScreenText"));
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			
			GUILayout.EndArea();
		}
	}
	
	public static bool CanNavigateInWorld()
	{
		return MissionManager.CanNavigateInWorld();
	}
	
	public static bool CanInteractWithWorld()
	{
		return MissionManager.CanInteractWithWorld();
	}
	
	public Material mTrackMaterial;
	private Color mTrackFocusColor = new Color( 0.5f, 1f, 1f );
	
	private CursorMode mCursorMode;
	
	private bool TrackFocus
	{
		set
		{
			// The track tint changes only on Windows platforms; elsewhere the setter does nothing.
			switch (Application.platform)
			{
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsWebPlayer:
					mTrackMaterial.color = value ? mTrackFocusColor : Color.white;
					break;
				default:
					break;
			}
		}
	}
}

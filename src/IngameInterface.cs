/*
 * Draws the negotiation interface with Unity's immediate-mode GUI: a speech bubble above a
 * character, the answer buttons below it, small summary bubbles and a toggle. Each public Display
 * method lays out one pass and must be called again on every pass. A button returns true only on
 * the pass in which it is clicked, so answer handling happens inside the drawing code. Public
 * dialog methods first check the character's info discussion; while it has a current situation,
 * that side dialog takes over the whole display. Tooltip and final bubbles record their measured
 * rectangles on the character during Repaint and use them for placement on the next call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Spaghetti;

// Manages the dialogs.
public class IngameInterface : Singleton<IngameInterface>
{
	/// <summary>
	/// Indexed directly by (int)character.Mood; never read for Mood.Indifferent.
	/// </summary>
	public Texture2D[] maBigSmileysByMood;
	/// <summary>
	/// Indexed with (int)character.Mood + 1, so it needs one more slot than the highest mood value
	/// used.
	/// </summary>
	public Texture2D[] maSmileysByMood;
	public Texture2D mSmileyVeto;
	public Texture2D mIconDelay;
	public Texture2D mIconCost;
	public Texture2D mCheck_on;
	public Texture2D mCheck_off;
	public Texture2D mShift_on;
	public Texture2D mShift_off;
	public GUISkin mSkin;
	
	// Use this for initialization
	public void Start()
	{
		// Happiness is computed from a coroutine rather than here, so the calculation runs one
		// frame later.
		StartCoroutine( LateStart() );
	}

	private IEnumerator LateStart()
	{
		// Resumes on the next frame, after every Start called in the first frame has run.
		yield return null;
		Character.UpdatePopulationHappyness();
	}

	// Display a dialog with a person, e.g. open an info panel or discussion option.
	public void DisplayDialog( Character character, Discussion discussion )
	{
		// An open info discussion replaces the normal dialog until its CurrentSituation becomes
		// null again.
		if( character.Mindset.InfoDiscussion != null && character.Mindset.InfoDiscussion.CurrentSituation != null )
		{
			DisplayInfoDialog( character, discussion );
			return;
		}

		// The skin is set before the null check, so it stays applied even when nothing else is
		// drawn.
		GUI.skin = mSkin;
		if( discussion == null )
			return;
		Spaghetti.Panel discussionSituation = discussion.CurrentSituation;
		DisplayBubble( character, Localized.Text( discussionSituation.FindSlot( "Text" ).GetDataString(), "blue" ), discussion );
		
		// A full-screen area whose flexible space pushes the answer buttons to the bottom edge.
		GUILayout.BeginArea( new Rect( 0, 0, Screen.width, Screen.height ) );
		GUILayout.FlexibleSpace();

		Spaghetti.Slot[] choices = discussionSituation.FindSlot( "Answers" ).GetConnectedSlots();
		for( int i=0; i < choices.Length; ++i )
		{
			Spaghetti.Panel panel = choices[ i ].GetPanel();
			if( DisplayAnswer( Localized.Text( panel.FindSlot( "Text" ).GetDataString(), "blue" ) ) )
			{
				// A click applies the answer's solution, payment and next situation, then
				// happiness is recomputed at once so moods react to the choice.
				OnAnswerSelected( character, discussion, panel );
				Character.UpdatePopulationHappyness();
			}
		}

		// Offers the info discussion's opening question under the answers; choosing it sets
		// CurrentSituation, so the next call goes to DisplayInfoDialog.
		if( character.Mindset.InfoDiscussion != null )
		{
			GUILayout.Space( 20 );
			if( DisplayAnswer( "<i>" + Localized.Text( character.Mindset.InfoDiscussion.StartQuestion, "blue" ) + "</i>" ) )
			{
				character.Mindset.InfoDiscussion.CurrentSituation = character.Mindset.InfoDiscussion.StartSituation;
			}
		}
		GUILayout.EndArea();
	}

	/// <summary>
	/// Draws the current situation of the character's info discussion in italics. The discussion
	/// argument is used only for the solution and payment lines in the bubble.
	/// </summary>
	public void DisplayInfoDialog( Character character, Discussion discussion )
	{
		GUI.skin = mSkin;
		Spaghetti.Panel discussionSituation = character.Mindset.InfoDiscussion.CurrentSituation;
		DisplayBubble( character, "<i>" + Localized.Text( discussionSituation.FindSlot( "Text" ).GetDataString(), "blue" ) + "</i>", discussion  );
		
		GUILayout.BeginArea( new Rect( 0, 0, Screen.width, Screen.height ) );
		GUILayout.FlexibleSpace();

		Spaghetti.Slot[] choices = discussionSituation.FindSlot( "Answers" ).GetConnectedSlots();
		for( int i=0; i < choices.Length; ++i )
		{
			Spaghetti.Panel panel = choices[ i ].GetPanel();
			if( DisplayAnswer( "<i>" + Localized.Text( panel.FindSlot( "Text" ).GetDataString(), "blue" ) + "</i>" ) )
			{
				// Moves to the answer's "Next" panel; when that panel is null the info discussion
				// closes and the normal dialog comes back.
				character.Mindset.InfoDiscussion.CurrentSituation = panel.FindSlot( "Next" ).GetConnectedPanel();
			}
		}

		GUILayout.EndArea();
	}


	/// <summary>
	/// Shows a tantrum checkpoint's text with a single OK button that unselects the character.
	/// </summary>
	public void DisplayTantrum( Character character, CheckPoint tantrumCheckPoint )
	{
		if( character.Mindset.InfoDiscussion != null && character.Mindset.InfoDiscussion.CurrentSituation != null )
		{
			DisplayInfoDialog( character, null );
			return;
		}

		GUI.skin = mSkin;
		DisplayBubble( character, tantrumCheckPoint.LocalizedText, null );
		
		GUILayout.BeginArea( new Rect( 0, 0, Screen.width, Screen.height ) );
		GUILayout.FlexibleSpace();

		if( DisplayAnswer( Localized.Text( "#generic.interface.ok", "blue" ) ) )
		{
			Character.Unselect();
		}

		if( character.Mindset.InfoDiscussion != null )
		{
			GUILayout.Space( 20 );
			if( DisplayAnswer( "<i>" + Localized.Text( character.Mindset.InfoDiscussion.StartQuestion, "blue" ) + "</i>" ) )
			{
				character.Mindset.InfoDiscussion.CurrentSituation = character.Mindset.InfoDiscussion.StartSituation;
			}
		}
		GUILayout.EndArea();
	}

	/// <summary>
	/// Shows a checklist bubble with one OK button that unselects the character; info discussions
	/// take over as in the other dialogs.
	/// </summary>
	public void DisplayChecklist( Character character, CheckList checklist )
	{
		if( character.Mindset.InfoDiscussion != null && character.Mindset.InfoDiscussion.CurrentSituation != null )
		{
			DisplayInfoDialog( character, null );
			return;
		}

		GUI.skin = mSkin;
		DisplayChecklistBubble( character, checklist );

		GUILayout.BeginArea( new Rect( 0, 0, Screen.width, Screen.height ) );
		GUILayout.FlexibleSpace();

		if( DisplayAnswer( Localized.Text( "#generic.interface.ok", "blue" ) ) )
		{
			Character.Unselect();
		}

		if( character.Mindset.InfoDiscussion != null )
		{
			GUILayout.Space( 20 );
			if( DisplayAnswer( "<i>" + Localized.Text( character.Mindset.InfoDiscussion.StartQuestion, "blue" ) + "</i>" ) )
			{
				character.Mindset.InfoDiscussion.CurrentSituation = character.Mindset.InfoDiscussion.StartSituation;
			}
		}
		GUILayout.EndArea();
	}

	/// <summary>
	/// Lays out a 900-pixel-wide bubble whose bottom sits at the character's smiley point: title,
	/// question-mark button, optional solution and payment lines, text, then the mood smiley and
	/// veto mark.
	/// </summary>
	private void DisplayBubble( Character character, string strText, Discussion discussion )
	{
		Vector3 wp = Camera.main.WorldToScreenPoint( character.SmileyPoint );
		// WorldToScreenPoint counts y from the bottom; GUI rectangles count from the top.
		wp.y = Screen.height - wp.y;

		float width = 900.0f;
		// Keeps the bubble fully on screen; e.g. with wp.x = 100 and a width of 900, x becomes 450
		// and the area starts at 0.
		float x = Mathf.Clamp( wp.x, width*0.5f, Screen.width-width*0.5f );
		// The area runs from the top of the screen down to the smiley point, and the flexible
		// space below it pushes the bubble to the bottom of that area.
		Rect rect = new Rect( x - width*0.5f, 0.0f, width, wp.y );
		GUILayout.BeginArea( rect );
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal( mSkin.GetStyle( "Box" ) );

		GUILayout.BeginVertical();

		GUILayout.BeginHorizontal();
		GUILayout.Label( character.mstrName + ", " + Localized.Text( character.mstrJob, "blue" ), mSkin.GetStyle( "DialogTitle" ) );
		// An empty button styled as a question mark; clicking it opens the character's info sheet.
		if( GUILayout.Button( string.Empty, mSkin.GetStyle( "QMark" ) ) )
		{
			Singleton<MissionManager>.Instance.OpenCharacterInfoSheet( character );
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		if( discussion != null )
		{
			DisplaySolution( discussion, 30, false );
			DisplaySidePayment( discussion, 30, false );
		}

		GUILayout.Label( string.Empty, mSkin.FindStyle( "-------" ) );

		GUILayout.Label( strText, mSkin.GetStyle( "DialogText" ) );

		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		if( character.Mood != Mood.Indifferent )
		{
			Texture2D smiley = maBigSmileysByMood[ (int)character.Mood ];
			GUILayout.Label( smiley );
			// The veto mark appears only when the mood is Bad and the character's mindset has
			// mbVeto set.
			if( character.Mood == Mood.Bad && character.Mindset.mbVeto )
			{
				GUILayout.BeginHorizontal();
				GUILayout.Space( 20 );
				GUILayout.Label( Singleton<Evaluator>.Instance.mTextureVeto );
				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		// The offset is measured from the clamped area, so the pointer stays under the character;
		// with wp.x = 100 and rect.x = 0 it is indented 100 pixels.
		GUILayout.Space( wp.x - rect.x );
		GUILayout.Label( string.Empty, mSkin.GetStyle( "DialogTriangle" ) );
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.EndArea();
	}

	/// <summary>
	/// Same layout as DisplayBubble, with the text replaced by the checklist header, one row per
	/// checkpoint and a footer.
	/// </summary>
	private void DisplayChecklistBubble( Character character, CheckList checklist )
	{
		Vector3 wp = Camera.main.WorldToScreenPoint( character.SmileyPoint );
		wp.y = Screen.height - wp.y;

		float width = 900.0f;
		float x = Mathf.Clamp( wp.x, width*0.5f, Screen.width-width*0.5f );
		Rect rect = new Rect( x - width*0.5f, 0.0f, width, wp.y );
		GUILayout.BeginArea( rect );
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal( mSkin.GetStyle( "Box" ) );

		GUILayout.BeginVertical();

		GUILayout.BeginHorizontal();
		GUILayout.Label( character.mstrName + ", " + Localized.Text( character.mstrJob, "blue" ), mSkin.GetStyle( "DialogTitle" ) );
		if( GUILayout.Button( string.Empty, mSkin.GetStyle( "QMark" ) ) )
		{
			Singleton<MissionManager>.Instance.OpenCharacterInfoSheet( character );
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.Label( string.Empty, mSkin.FindStyle( "-------" ) );

		GUILayout.Label( Localized.Text( checklist.mstrHeader, "blue" ), mSkin.GetStyle( "DialogText" ) );

		// Starts true, so an empty checkpoint list shows the win footer; any invalid checkpoint
		// switches to the lose footer.
		bool checkListOk = true;
		foreach( CheckPoint checkPoint in checklist.maCheckpoints )
		{
			GUILayout.BeginHorizontal();
			if( checkPoint.Valid )
			{
				GUILayout.Label( mCheck_on );
				GUILayout.Label( checkPoint.LocalizedText, mSkin.GetStyle( "DialogText" ) );
			}
			else
			{
				GUILayout.Label( mCheck_off );
				GUILayout.Label( checkPoint.LocalizedText, mSkin.GetStyle( "DialogText" ) );
				checkListOk = false;
			}
			GUILayout.EndHorizontal();
		}

		if( checkListOk )
			GUILayout.Label( Localized.Text( checklist.mstrFooterWin, "blue" ), mSkin.GetStyle( "DialogText" ) );
		else
			GUILayout.Label( Localized.Text( checklist.mstrFooterLoose, "blue" ), mSkin.GetStyle( "DialogText" ) );

		GUILayout.EndVertical();

		GUILayout.BeginVertical();
		if( character.Mood != Mood.Indifferent )
		{
			Texture2D smiley = maBigSmileysByMood[ (int)character.Mood ];
			GUILayout.Label( smiley );
			if( character.Mood == Mood.Bad && character.Mindset.mbVeto )
			{
				GUILayout.BeginHorizontal();
				GUILayout.Space( 20 );
				GUILayout.Label( Singleton<Evaluator>.Instance.mTextureVeto );
				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Space( wp.x - rect.x );
		GUILayout.Label( string.Empty, mSkin.GetStyle( "DialogTriangle" ) );
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		GUILayout.EndArea();
	}

	/// <summary>
	/// Draws the solution text followed by its cost and delay, skipping values of zero. In compact
	/// mode the numbers move to a second, centered row.
	/// </summary>
	private void DisplaySolution( Discussion discussion, int iIndent = 30, bool bCompactDisplay = false )
	{
		GUIStyle infoStyle = bCompactDisplay ? mSkin.GetStyle( "SmallInfo" ) : mSkin.GetStyle( "DialogInfo" );
		GUIStyle iconStyle = mSkin.GetStyle( "DialogInfo" );
		if( discussion != null && discussion.mstrTextSolution != string.Empty )
		{
			GUILayout.BeginHorizontal();
			GUILayout.Space( iIndent );
			GUILayout.Label( discussion.mstrTextSolution, infoStyle );
			if( bCompactDisplay )
			{
				// Ends the text row and opens a new one, so the icons and numbers appear centered
				// below the text.
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
			}
			else
			{
				GUILayout.Space( 10 );
			}

			if( discussion.SolutionPayment != 0 )
			{
				GUILayout.Label( mIconCost, iconStyle );
				GUILayout.Label( string.Empty + discussion.SolutionPayment, infoStyle );
				GUILayout.Space( 10 );
			}
			if( discussion.Delay != 0 )
			{
				GUILayout.Label( mIconDelay, iconStyle );
				GUILayout.Label( string.Empty + discussion.Delay, infoStyle );
			}
			if( bCompactDisplay )
			{
				GUILayout.FlexibleSpace();
			}
			GUILayout.EndHorizontal();
		}
	}

	/// <summary>
	/// Same layout as DisplaySolution for the side payment text, but the cost is always shown, even
	/// when it is zero.
	/// </summary>
	private void DisplaySidePayment( Discussion discussion, int iIndent = 30, bool bCompactDisplay = false )
	{
		GUIStyle infoStyle = bCompactDisplay ? mSkin.GetStyle( "SmallInfo" ) : mSkin.GetStyle( "DialogInfo" );
		GUIStyle iconStyle = mSkin.GetStyle( "DialogInfo" );

		if( discussion != null && discussion.mstrTextPayment != string.Empty )
		{
			GUILayout.BeginHorizontal();
			GUILayout.Space( iIndent );
			GUILayout.Label( discussion.mstrTextPayment, infoStyle );
			if( bCompactDisplay )
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
			}
			else
			{
				GUILayout.Space( 10 );
			}

			GUILayout.Label( mIconCost, iconStyle );
			GUILayout.Label( string.Empty + discussion.SidePayment, infoStyle );
			if( bCompactDisplay )
			{
				GUILayout.FlexibleSpace();
			}
			GUILayout.EndHorizontal();
		}
	}

	// The tooltip when the character isn't selected, giving its mood and solution.
	public void DisplayTooltip( Character character, Discussion discussion )
	{
		// Uses the small smileys with an index offset of one, unlike the big bubble.
		Texture2D moodTexture = character.Mood == Mood.Indifferent ? null : maSmileysByMood[ (int)character.Mood +1 ];

		float margin = 20.0f;
		Vector3 wp = Camera.main.WorldToScreenPoint( character.SmileyPoint );
		wp.y = Screen.height - wp.y;
		// Clamps the anchor only 20 pixels from the screen edges; the actual horizontal fit is
		// done with the tooltip width measured on an earlier pass.
		wp.x = Mathf.Clamp( wp.x, margin, Screen.width-margin );

		float width = 900.0f;
		Rect rect = new Rect( wp.x - width*0.5f, 0.0f, width, wp.y );
		// Width is zero until the first Repaint has measured the tooltip, so the first pass draws
		// it unshifted.
		if( character.mTooltipRect.width > 0.0f )
		{
			float halfTooltipWidth = character.mTooltipRect.width / 2.0f;
			if( rect.center.x < halfTooltipWidth )
			{
				// Moves the area right until the tooltip's left edge reaches the screen edge; e.g.
				// with a measured width of 300 and a center of 20, rect.x grows by 130.
				rect.x += character.mTooltipRect.width / 2.0f - rect.center.x;
			}
			else if( rect.center.x > Screen.width - halfTooltipWidth )
			{
				// Mirrors the left case: moves the area left until the tooltip's right edge is at
				// Screen.width.
				rect.x -= rect.center.x - Screen.width + halfTooltipWidth;
			}
		}

		// Kind of a mini event handler
		if( rect.Contains( new Vector2( Input.mousePosition.x, Screen.height-Input.mousePosition.y ) ) )
		{
			// Uses the raw mouse position against the whole 900-pixel area, so a left click
			// anywhere in that area selects the character, including beside the tooltip box.
			if( Event.current.type == EventType.MouseDown && Event.current.button == 0 )
			{
				character.Select();
			}
		}

		GUILayout.BeginArea( rect );
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical( mSkin.GetStyle( "Box" ) );

		GUILayout.BeginHorizontal();
		if( character.HasFoundedAssociation )
		{
			GUILayout.Label( character.mstrAssociationName, mSkin.GetStyle( "Tooltip" ) );
		}
		else
		{
			GUILayout.Label( Localized.Text( character.mstrJob, "blue" ), mSkin.GetStyle( "Tooltip" ) );
		}
		GUILayout.Space( 10 );
		GUILayout.Label( moodTexture, mSkin.GetStyle( "Tooltip" ) );
		GUILayout.EndHorizontal();

		if( discussion != null )
		{
			if( discussion.mstrTextSolution != string.Empty ||  discussion.mstrTextPayment != string.Empty )
			{
				GUILayout.Label( string.Empty, mSkin.FindStyle( "-------" ) );
			}
		}
		DisplaySolution( discussion, 0 );
		DisplaySidePayment( discussion, 0 );

		GUILayout.EndVertical();

		// GetLastRect is only meaningful during Repaint; it returns the box that was just closed,
		// in coordinates relative to the area.
		if( Event.current.type == EventType.Repaint )
		{
			character.mTooltipRect = GUILayoutUtility.GetLastRect();
			character.mTooltipRect.x = rect.x;
		}

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Space( wp.x - rect.x );
		GUILayout.Label( string.Empty, mSkin.GetStyle( "DialogTriangle" ) );
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();

		if( Event.current.type == EventType.Repaint )
		{
			Rect triangleRect = GUILayoutUtility.GetLastRect();
			// Adds the pointer triangle's height, so the stored height covers the box and its
			// pointer.
			character.mTooltipRect.height += triangleRect.height;
		}
		GUILayout.EndArea();
	}

	// Display the information about the character after a mission segment has been validated.
	public void DisplayFinalInfo( Character character )
	{
		// A checklist always shows the bubble; otherwise a discussion with at least one non-empty
		// text is needed.
		bool hasChecklist = character.Mindset.mChecklist != null;
		if( !hasChecklist 
		    && ( character.Discussion == null 
		    || ( character.Discussion.mstrTextSolution == string.Empty 
		    && character.Discussion.mstrTextPayment == string.Empty 
		    && character.Discussion.mstrShortVersion == string.Empty ) ) )
		{
			// Cleared here so that other code reading mbFinalBubbleDisplayed knows no bubble is on
			// screen this pass.
			character.mbFinalBubbleDisplayed = false;
			return;
		}

		character.mbFinalBubbleDisplayed = true;
		// True when only the short version will be shown, which centers a narrow bubble instead of
		// filling the full 170 pixels.
		bool displaySituation = character.Discussion == null || ( character.Discussion.mstrTextSolution == string.Empty && character.Discussion.mstrTextPayment == string.Empty );

		Vector3 wp = Camera.main.WorldToScreenPoint( character.SmileyPoint );
		wp.y = Screen.height - wp.y;

		// Circumvents a Unity bug where tooltips do not update fast enough.
		float triangleX = wp.x;
		if( character.mFinalBubbleRect.width > 0.0f )
		{
			// Keeps the pointer at least 14 pixels inside the bubble measured on the last pass,
			// using screen coordinates.
			triangleX = Mathf.Clamp( wp.x, character.mFinalBubbleRect.xMin + 14.0f, character.mFinalBubbleRect.xMax - 14.0f );
		}

		float width = 170.0f;
		// A 500-pixel-tall area ending at the smiley point and moved by the character's bubble
		// offset; the flexible space pushes the bubble to its bottom.
		Rect rect = new Rect( wp.x - width*0.5f + character.mvFinalBubbleOffset.x, wp.y + character.mvFinalBubbleOffset.y - 500.0f, width, 500.0f );
		GUILayout.BeginArea( rect );
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		if( displaySituation )
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
		}
		GUILayout.BeginVertical( mSkin.GetStyle( "Box" ) );

		GUILayout.BeginHorizontal();
		GUILayout.Label( Localized.Text( character.Mindset.mstrShortJob, "blue" ), mSkin.GetStyle( "SmallInfo" ) );
		Texture2D moodTexture = character.Mood == Mood.Indifferent ? null : maSmileysByMood[ (int)character.Mood +1 ];
		GUILayout.Label( moodTexture, mSkin.GetStyle( "SmallSmiley" ) );
		GUILayout.EndHorizontal();

		GUILayout.Label( string.Empty, mSkin.FindStyle( "-------" ) );
		if( hasChecklist )
		{
			foreach( CheckPoint checkPoint in character.Mindset.mChecklist.maCheckpoints )
			{
				GUIStyle textStyle = checkPoint.Valid ? mSkin.GetStyle( "SmallInfo" ) : mSkin.GetStyle( "SmallInfoRed" );
				// Filled bullets mark valid checkpoints, hollow ones invalid; the red style marks
				// invalid ones too.
				string strBullet = checkPoint.Valid ? "● " : "◌ ";
				GUILayout.Label( strBullet + checkPoint.LocalizedTextShort, textStyle );
			}
		}
		else
		{
			// The early return guarantees a non-null Discussion in this branch.
			if( character.Discussion.mstrTextSolution != string.Empty ||  character.Discussion.mstrTextPayment != string.Empty )
			{
				DisplaySolution( character.Discussion, 0, true );
				DisplaySidePayment( character.Discussion, 0, true );
			}
			else
			{
				GUILayout.Label( character.Discussion.mstrShortVersion, mSkin.GetStyle( "SmallInfo" ) );
			}
		}

		GUILayout.EndVertical();

		if( Event.current.type == EventType.Repaint )
		{
			// Converts the area-relative rectangle to screen coordinates by adding the area
			// origin.
			character.mFinalBubbleRect = GUILayoutUtility.GetLastRect();
			character.mFinalBubbleRect.x += rect.x;
			character.mFinalBubbleRect.y += rect.y;
		}

		if( displaySituation )
		{
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		GUILayout.BeginHorizontal();
		GUILayout.Space( triangleX - rect.x );
		GUILayout.Label( string.Empty, mSkin.GetStyle( "DialogTriangle" ) );
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		GUILayout.EndArea();
	}

	/// <summary>
	/// Draws a bottom-left toggle and returns its new state; the caller must keep the returned
	/// value, because nothing is stored here.
	/// </summary>
	public bool DisplayShiftTouch( bool shift )
	{
		GUILayout.BeginArea( new Rect( 10, 0, Screen.width, Screen.height-10) );
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		bool newValue = GUILayout.Toggle( shift, shift ? mShift_on : mShift_off, mSkin.GetStyle("Shift") );
		GUILayout.EndVertical();
		GUILayout.EndArea();
		return newValue;
	}

	private bool DisplayAnswer( string strText )
	{
		return GUILayout.Button( strText );
	}
	
	/// <summary>
	/// Applies a chosen answer in a fixed order: the optional solution, then the optional payment,
	/// then the move to the next situation.
	/// </summary>
	private void OnAnswerSelected( Character character, Discussion discussion, Spaghetti.Panel answerPanel )
	{
		// Solution
		Spaghetti.Panel solutionPanel = answerPanel.FindSlot( "Solution" ).GetConnectedPanel();
		if( solutionPanel != null )
		{
			discussion.CurrentSolution = solutionPanel;
		}
		
		// Payment
		Spaghetti.Panel paymentPanel = answerPanel.FindSlot( "Payment" ).GetConnectedPanel();
		if( paymentPanel != null )
		{
			discussion.ApplyPayment( paymentPanel );
		}
		
		// Next
		Spaghetti.Panel nextPanel = answerPanel.FindSlot( "Next" ).GetConnectedPanel();
		// An answer without a "Next" panel ends the conversation by unselecting the character; the
		// discussion's situation is left unchanged.
		if( nextPanel == null )
		{
			Character.Unselect();
		}
		else
		{
			discussion.CurrentSituation = nextPanel;
		}
	}
}

/*
 * The host's side of the engine stand-in: each command stands for the player's input; after it,
 * a few frames run and the host prints what the GUI drew on the last frame, the cursor that is
 * set and what the game printed meanwhile.
 *
 *   click <text>          a GUI control by its text (or its style's name when it has no text), or
 *                         a start menu button by its object's name
 *   type <text>           the next text or password field drawn gets this text
 *   enter                 the Enter key
 *   mouse <x> <y>         moves the mouse, in GUI coordinates (y from the top)
 *   press <0|1>           a mouse button goes down at the mouse; release <0|1> lets it go
 *   scroll <amount>       the wheel; positive rolls up (zooms in)
 *   hold <key>            a key (a KeyCode name, such as LeftAlt) is held; let <key> lets it go
 *   wait <seconds>        lets that much game time pass
 *   look                  each active object, and where it stands on the screen
 *   quit
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Host
{
	const int SETTLE_FRAMES = 3;
	static bool mbLevelsRegistered;

	/// <summary>
	/// Starts the game afresh on the start menu.
	/// </summary>
	public static string Start()
	{
		if( !mbLevelsRegistered )
		{
			Levels.Register();
			mbLevelsRegistered = true;
		}
		Engine.Reset();
		Input.mousePosition = new Vector3( Screen.width / 2, Screen.height / 2, 0f );
		Application.LoadLevel( "StartMenu" );
		Frames( SETTLE_FRAMES );
		return Output();
	}

	public static string Run( string strCommand )
	{
		string[] aWords = strCommand.Trim().Split( new[] { ' ' }, 2 );
		string strArgument = aWords.Length > 1 ? aWords[1].Trim() : string.Empty;
		int iFrames = SETTLE_FRAMES + 1;
		switch( aWords[0] )
		{
			case "click": Click( strArgument ); break;
			case "type": GUI.Type( strArgument ); break;
			case "enter": GUI.PressEnter(); break;
			case "mouse":
				string[] aXY = strArgument.Split( ' ' );
				Input.mousePosition = new Vector3( Number( aXY[0] ), Screen.height - Number( aXY[1] ), 0f );
				break;
			case "press": Input.SetMouseButton( int.Parse( strArgument ), true ); break;
			case "release": Input.SetMouseButton( int.Parse( strArgument ), false ); break;
			case "scroll": Input.Scroll( Number( strArgument ) ); break;
			case "hold": Input.SetKey( Enum.Parse<KeyCode>( strArgument ), true ); break;
			case "let": Input.SetKey( Enum.Parse<KeyCode>( strArgument ), false ); break;
			case "wait": iFrames = Mathf.Max( 1, Mathf.RoundToInt( Number( strArgument ) / Time.deltaTime ) ); break;
			case "look": return Look();
			case "quit": Application.Quit(); return string.Empty;
			default: return "unknown command: " + aWords[0];
		}
		Frames( iFrames );
		return Output();
	}

	static float Number( string strNumber ) { return float.Parse( strNumber, CultureInfo.InvariantCulture ); }

	static void Frames( int iCount )
	{
		for( int i = 0; i < iCount && !Engine.QuitRequested; i++ )
			Engine.Frame();
	}

	/// <summary>
	/// A start menu button is an object under the CanvasMenu, named after the method it calls, as
	/// the engine's UI button would.
	/// </summary>
	static void Click( string strText )
	{
		GameObject button = GameObject.Find( strText );
		if( button != null && button.transform.parent != null && button.transform.parent.GetComponent<CanvasMenu>() != null )
			button.transform.parent.gameObject.SendMessage( strText );
		else
			GUI.Click( strText );
	}

	static string Output()
	{
		StringBuilder sb = new StringBuilder();
		foreach( GameObject go in Engine.Objects )
			if( go.activeInHierarchy && go.transform.parent != null && go.transform.parent.GetComponent<CanvasMenu>() != null )
				sb.AppendLine( "[" + go.name + "]" );
		foreach( string strLine in GUI.Drawn )
			sb.AppendLine( strLine );
		sb.AppendLine( "cursor: " + ( !Cursor.visible ? "hidden" : Cursor.texture == null ? "default" : Cursor.texture.name ) );
		foreach( string strLine in Engine.Console )
			sb.AppendLine( strLine );
		Engine.Console.Clear();
		return sb.ToString().TrimEnd();
	}

	static string Look()
	{
		StringBuilder sb = new StringBuilder();
		foreach( GameObject go in Engine.Objects )
			if( go.transform.parent == null )
				Look( go, 0, sb );
		return sb.ToString().TrimEnd();
	}

	/// <summary>
	/// Where an object stands on the screen: the middle of its capsule when it has one.
	/// </summary>
	static void Look( GameObject go, int iDepth, StringBuilder sb )
	{
		if( !go.activeInHierarchy )
			return;
		CapsuleCollider capsule = go.GetComponent<CapsuleCollider>();
		Vector3 vPoint = capsule == null ? go.transform.position : go.transform.TransformPoint( capsule.center );
		Vector3 vScreen = Camera.main == null ? new Vector3( 0f, 0f, -1f ) : Camera.main.WorldToScreenPoint( vPoint );
		sb.Append( new string( ' ', 2 * iDepth ) + go.name );
		sb.AppendLine( vScreen.z > 0f ? " at " + Mathf.RoundToInt( vScreen.x ) + " " + Mathf.RoundToInt( Screen.height - vScreen.y ) : string.Empty );
		foreach( Transform child in go.transform )
			Look( child.gameObject, iDepth + 1, sb );
	}
}

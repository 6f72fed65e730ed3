using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Plays the game through example/'s host, as its commands do, and reads the game's objects.
/// </summary>
static class Play
{
	public static string Screen;

	public static string Start()
	{
		Application.platform = RuntimePlatform.LinuxPlayer;
		return Screen = Host.Start();
	}

	public static string Run( params string[] aCommands )
	{
		foreach( string strCommand in aCommands )
			Screen = Host.Run( strCommand );
		return Screen;
	}

	/// <summary>
	/// A pupil starts the scenario of this magic word.
	/// </summary>
	public static string Pupil( string strWord = "ratimalakorato" )
	{
		Start();
		return Run( "click ButtonStudent", "type " + strWord, "enter", "wait 1" );
	}

	/// <summary>
	/// Behind the password check, as CanvasMenu sets states.
	/// </summary>
	public static string Teacher()
	{
		Start();
		MissionManager.Instance.State = MissionManagerState.TeacherChoiceScenario;
		return Run( "wait 0.1" );
	}

	public static Scenario CurrentScenario { get { return MissionManager.Instance.CurrentMission.transform.parent.GetComponent<Scenario>(); } }

	public static string Text( string strKey, string strColor = "blue" ) { return Localized.Text( strKey, strColor ); }

	public static string Click( string strKey ) { return Run( "click " + Text( strKey ) ); }

	public static Character Who( string strObject ) { return GameObject.Find( strObject ).GetComponent<Character>(); }

	/// <summary>
	/// Moves the mouse onto the character's model, presses and lets go the left button.
	/// </summary>
	public static string Click( Character character )
	{
		return Run( Mouse( character.mModel.transform.TransformPoint( new Vector3( 0f, 0.25f, 0f ) ) ), "press 0", "release 0", "wait 1" );
	}

	public static string Drag( Transform point, float x, float z )
	{
		return Run( Mouse( point.position ), "press 0", Mouse( Gravity.GlueToGround( new Vector3( x, 0f, z ) ) ), "release 0", "wait 0.2" );
	}

	/// <summary>
	/// The command that moves the mouse onto a point of the world.
	/// </summary>
	public static string Mouse( Vector3 vWorld )
	{
		Vector3 v = Camera.main.WorldToScreenPoint( vWorld );
		return "mouse " + Mathf.RoundToInt( v.x ) + " " + Mathf.RoundToInt( UnityEngine.Screen.height - v.y );
	}

	public static T Field<T>( object o, string strField )
	{
		for( System.Type t = o.GetType(); t != null; t = t.BaseType )
		{
			FieldInfo f = t.GetField( strField, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic );
			if( f != null )
				return (T)f.GetValue( o );
		}
		throw new System.MissingFieldException( strField );
	}
}

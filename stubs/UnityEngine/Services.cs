/*
 * Stand-in for the engine's services: Time, Screen, Input, Application, PlayerPrefs, Debug, Cursor,
 * Random, and the assets TextAsset and Texture. Not the engine: the host (example/) sets the input,
 * the screen's size and the platform, and reads what the scripts printed and the cursor they set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsWebPlayer, WindowsEditor, LinuxPlayer }

	public enum KeyCode { T, LeftAlt }

	public enum CursorMode { Auto }

	public static class Time
	{
		/// <summary>
		/// Fixed at a thirtieth of a second here, whereas Unity measures each frame.
		/// </summary>
		public static float deltaTime { get { return 1f / 30f; } }
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 800;
	}

	/// <summary>
	/// The host sets the mouse, buttons, keys and wheel before a frame; "down" and "up" last one
	/// frame.
	/// </summary>
	public static class Input
	{
		public static Vector3 mousePosition;
		static bool[] mabHeld = new bool[3];
		static bool[] mabDown = new bool[3];
		static bool[] mabUp = new bool[3];
		static HashSet<KeyCode> mHeldKeys = new HashSet<KeyCode>();
		static HashSet<KeyCode> mDownKeys = new HashSet<KeyCode>();
		static float mfScroll;

		public static bool GetMouseButtonDown( int button ) { return mabDown[button]; }
		public static bool GetMouseButtonUp( int button ) { return mabUp[button]; }
		public static bool GetKey( KeyCode key ) { return mHeldKeys.Contains( key ); }
		public static bool GetKeyDown( KeyCode key ) { return mDownKeys.Contains( key ); }
		/// <summary>
		/// Any other axis gives 0 here; Unity throws for an axis that is not set up in its input
		/// settings.
		/// </summary>
		public static float GetAxis( string axisName ) { return axisName == "Mouse ScrollWheel" ? mfScroll : 0f; }

		public static void SetMouseButton( int button, bool bPressed )
		{
			if( bPressed && !mabHeld[button] )
				mabDown[button] = true;
			if( !bPressed && mabHeld[button] )
				mabUp[button] = true;
			mabHeld[button] = bPressed;
			GUI.SetEvent( bPressed ? EventType.MouseDown : EventType.MouseUp, button, '\0', 0f );
		}

		public static void SetKey( KeyCode key, bool bHeld )
		{
			if( bHeld && mHeldKeys.Add( key ) )
				mDownKeys.Add( key );
			if( !bHeld )
				mHeldKeys.Remove( key );
		}

		public static void Scroll( float fAmount )
		{
			mfScroll = fAmount;
			GUI.SetEvent( EventType.ScrollWheel, 0, '\0', -fAmount );
		}

		internal static void EndFrame()
		{
			mabDown = new bool[3];
			mabUp = new bool[3];
			mDownKeys.Clear();
			mfScroll = 0f;
		}

		internal static void Reset()
		{
			EndFrame();
			mabHeld = new bool[3];
			mHeldKeys.Clear();
		}
	}

	public static class Application
	{
		public static RuntimePlatform platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
			: OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "RailwayGame" );
		public static string streamingAssetsPath = Path.Combine( persistentDataPath, "StreamingAssets" );

		public static bool isEditor { get { return false; } }
		public static int loadedLevel { get; internal set; }

		public static void LoadLevel( int index ) { Engine.RequestLevel( index ); }
		public static void LoadLevel( string name ) { Engine.RequestLevel( Engine.LevelIndex( name ) ); }
		public static void Quit() { Engine.QuitRequested = true; }

		/// <summary>
		/// There is no viewer to hand the URL to: it is printed.
		/// </summary>
		public static void OpenURL( string url ) { Engine.Print( "[OpenURL] " + url ); }

		/// <summary>
		/// There is no renderer: writes a blank (black) PNG of the screen's size.
		/// </summary>
		public static void CaptureScreenshot( string filename )
		{
			MemoryStream pixels = new MemoryStream();
			using( ZLibStream z = new ZLibStream( pixels, CompressionLevel.Optimal, true ) )
			{
				byte[] row = new byte[1 + Screen.width * 3];
				for( int y = 0; y < Screen.height; y++ )
					z.Write( row, 0, row.Length );
			}
			using( FileStream file = File.Create( filename ) )
			{
				file.Write( new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8 );
				MemoryStream header = new MemoryStream();
				WriteBigEndian( header, Screen.width );
				WriteBigEndian( header, Screen.height );
				header.Write( new byte[] { 8, 2, 0, 0, 0 }, 0, 5 );
				WriteChunk( file, "IHDR", header.ToArray() );
				WriteChunk( file, "IDAT", pixels.ToArray() );
				WriteChunk( file, "IEND", new byte[0] );
			}
		}

		static void WriteBigEndian( Stream s, int i )
		{
			s.Write( new byte[] { (byte)( i >> 24 ), (byte)( i >> 16 ), (byte)( i >> 8 ), (byte)i }, 0, 4 );
		}

		static void WriteChunk( Stream s, string strType, byte[] data )
		{
			byte[] typeAndData = new byte[4 + data.Length];
			for( int i = 0; i < 4; i++ )
				typeAndData[i] = (byte)strType[i];
			data.CopyTo( typeAndData, 4 );
			uint crc = 0xFFFFFFFF;
			foreach( byte b in typeAndData )
			{
				crc ^= b;
				for( int k = 0; k < 8; k++ )
					crc = ( crc & 1 ) != 0 ? ( crc >> 1 ) ^ 0xEDB88320 : crc >> 1;
			}
			WriteBigEndian( s, data.Length );
			s.Write( typeAndData, 0, typeAndData.Length );
			WriteBigEndian( s, (int)~crc );
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Kept in memory only, unlike Unity's PlayerPrefs, which persist between runs.
		/// </summary>
		static Dictionary<string, int> mInts = new Dictionary<string, int>();

		public static int GetInt( string key, int defaultValue )
		{
			int i;
			return mInts.TryGetValue( key, out i ) ? i : defaultValue;
		}

		public static void SetInt( string key, int value ) { mInts[key] = value; }
	}

	/// <summary>
	/// Prints to the host's console, each line tagged; nothing is drawn.
	/// </summary>
	public static class Debug
	{
		public static void Log( object message ) { Engine.Print( "[Log] " + message ); }
		public static void LogWarning( object message ) { Engine.Print( "[Warning] " + message ); }
		public static void LogError( object message ) { Engine.Print( "[Error] " + message ); }
		public static void LogException( Exception exception ) { Engine.Print( "[Exception] " + exception ); }
		/// <summary>
		/// Both do nothing here; in Unity, DrawLine draws in the Scene view and Break pauses the
		/// Editor.
		/// </summary>
		public static void DrawLine( Vector3 start, Vector3 end, Color color, float duration ) { }
		public static void Break() { }
	}

	public static class Cursor
	{
		public static bool visible = true;

		/// <summary>
		/// The texture last set, for the host to show.
		/// </summary>
		public static Texture2D texture { get; private set; }

		/// <summary>
		/// The hotspot and mode are ignored in this stub.
		/// </summary>
		public static void SetCursor( Texture2D texture, Vector2 hotspot, CursorMode cursorMode ) { Cursor.texture = texture; }
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with 1, and reseeded the same way by Reset, so every run draws the same numbers;
		/// Unity seeds its generator differently.
		/// </summary>
		static System.Random mRandom = new System.Random( 1 );

		internal static void Reset() { mRandom = new System.Random( 1 ); }

		public static int Range( int min, int max ) { return mRandom.Next( min, max ); }
		public static float value { get { return (float)mRandom.NextDouble(); } }

		public static Vector2 insideUnitCircle
		{
			get
			{
				double fAngle = mRandom.NextDouble() * 2 * Math.PI;
				double fRadius = Math.Sqrt( mRandom.NextDouble() );
				return new Vector2( (float)( fRadius * Math.Cos( fAngle ) ), (float)( fRadius * Math.Sin( fAngle ) ) );
			}
		}
	}

	public class TextAsset : Object
	{
		public string text;

		public TextAsset( string text ) { this.text = text; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	/// <summary>
	/// A blank placeholder of one colour.
	/// </summary>
	public class Texture2D : Texture
	{
		public Texture2D( int width, int height ) { this.width = width; this.height = height; }

		public Color GetPixel( int x, int y ) { return Color.white; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture( int width, int height, int depth ) { this.width = width; this.height = height; }
	}
}

/*
 * Stand-in for the engine's player loop, for the host program (example/) that plays the engine's
 * part: it registers the levels, steps frames and passes input on. Each frame runs a pending level
 * load, Start, Update, coroutines, the GUI passes and the end-of-frame destroys. Not the engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		static List<KeyValuePair<string, Action>> mlLevels = new List<KeyValuePair<string, Action>>();
		static List<GameObject> mlObjects = new List<GameObject>();
		static List<Object> mlToDestroy = new List<Object>();
		static List<Coroutine> mlCoroutines = new List<Coroutine>();
		static Dictionary<string, MethodInfo> mMethods = new Dictionary<string, MethodInfo>();
		static bool mbBuilding;
		static int miPendingLevel = -1;
		internal static int miFrame;

		/// <summary>
		/// What the scripts printed (Debug, OpenURL) since the host last cleared it.
		/// </summary>
		public static readonly List<string> Console = new List<string>();
		public static bool QuitRequested;

		public static void Print( string strLine ) { Console.Add( strLine ); }

		/// <summary>
		/// Levels get their indexes in the order they are registered, as in the engine's build list.
		/// </summary>
		public static void RegisterLevel( string strName, Action build )
		{
			mlLevels.Add( new KeyValuePair<string, Action>( strName, build ) );
		}

		/// <summary>
		/// Takes an object tree out of the scene: it never wakes, starts or updates, and level loads
		/// keep it; Instantiate gives live copies of it.
		/// </summary>
		public static void MakePrefab( GameObject go )
		{
			go.mbPrefab = true;
			mlObjects.Remove( go );
			foreach( Transform child in go.transform )
				MakePrefab( child.gameObject );
		}

		/// <summary>
		/// Destroys every object, kept ones too, and forgets time, input and coroutines.
		/// </summary>
		public static void Reset()
		{
			foreach( GameObject go in mlObjects.ToArray() )
				DestroyNow( go );
			mlToDestroy.Clear();
			mlCoroutines.Clear();
			miPendingLevel = -1;
			miFrame = 0;
			Time.time = 0f;
			Time.timeSinceLevelLoad = 0f;
			QuitRequested = false;
			Console.Clear();
			Input.Reset();
			GUI.Reset();
			Random.Reset();
		}

		public static void Frame()
		{
			if( miPendingLevel >= 0 )
				LoadPendingLevel();

			bool bStarted = true;
			while( bStarted )
			{
				bStarted = false;
				foreach( MonoBehaviour mb in Behaviours() )
				{
					if( mb.mbAwoken && !mb.mbStarted && IsRunning( mb ) )
					{
						mb.mbStarted = true;
						bStarted = true;
						Call( mb, "Start" );
					}
				}
			}

			foreach( MonoBehaviour mb in Behaviours() )
				if( mb.mbStarted && IsRunning( mb ) )
					Call( mb, "Update" );

			foreach( Coroutine co in mlCoroutines.ToArray() )
			{
				if( miFrame >= co.miResumeFrame && Time.time >= co.mfResumeTime - 1e-4f )
				{
					mlCoroutines.Remove( co );
					Resume( co );
				}
			}

			GUI.RunPasses( Behaviours().Where( mb => mb.mbAwoken && IsRunning( mb ) && FindMethod( mb.GetType(), "OnGUI", 0 ) != null ).ToList() );

			foreach( Object obj in mlToDestroy.ToArray() )
				DestroyNow( (GameObject)obj );
			mlToDestroy.Clear();

			Input.EndFrame();
			miFrame++;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;
		}

		/// <summary>
		/// The live objects of the scene, in the order they were made.
		/// </summary>
		public static IEnumerable<GameObject> Objects { get { return mlObjects.ToArray(); } }

		internal static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach( GameObject go in mlObjects.ToArray() )
				foreach( Component c in go.mlComponents.ToArray() )
					if( c is MonoBehaviour && !c.mbDestroyed )
						l.Add( (MonoBehaviour)c );
			return l;
		}

		/// <summary>
		/// The enabled components of type T on active objects of the scene.
		/// </summary>
		internal static IEnumerable<T> Live<T>() where T : Behaviour
		{
			foreach( GameObject go in mlObjects.ToArray() )
				if( go.activeInHierarchy )
					foreach( Component c in go.mlComponents )
						if( c is T && ( (T)c ).enabled )
							yield return (T)c;
		}

		internal static bool IsRunning( MonoBehaviour mb )
		{
			return !mb.mbDestroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		internal static void Register( GameObject go ) { mlObjects.Add( go ); }

		internal static void ScheduleDestroy( Object obj )
		{
			if( obj != null )
				mlToDestroy.Add( obj );
		}

		static void DestroyNow( GameObject go )
		{
			foreach( Transform child in go.transform )
				DestroyNow( child.gameObject );
			foreach( Component c in go.mlComponents )
				c.mbDestroyed = true;
			go.mbDestroyed = true;
			go.transform.SetParentLocal( null );
			mlObjects.Remove( go );
		}

		internal static int LevelIndex( string strName )
		{
			return mlLevels.FindIndex( kv => kv.Key == strName );
		}

		internal static void RequestLevel( int iLevel )
		{
			if( iLevel < 0 || iLevel >= mlLevels.Count )
				Debug.LogError( "Level " + iLevel + " is not in the build list" );
			else
				miPendingLevel = iLevel;
		}

		/// <summary>
		/// Destroys the scene's roots that are not kept, builds the level, wakes its objects, then
		/// tells every live script which level was loaded.
		/// </summary>
		static void LoadPendingLevel()
		{
			int iLevel = miPendingLevel;
			miPendingLevel = -1;
			foreach( GameObject go in mlObjects.ToArray() )
				if( go.transform.parent == null && !go.mbKeptOnLoad )
					DestroyNow( go );
			Application.loadedLevel = iLevel;
			Time.timeSinceLevelLoad = 0f;
			mbBuilding = true;
			try
			{
				mlLevels[iLevel].Value();
			}
			finally
			{
				mbBuilding = false;
			}
			foreach( GameObject go in mlObjects.ToArray() )
				if( go.transform.parent == null )
					Wake( go );
			foreach( MonoBehaviour mb in Behaviours() )
				if( mb.mbAwoken && mb.gameObject.activeInHierarchy )
					Call( mb, "OnLevelWasLoaded", iLevel );
		}

		/// <summary>
		/// Calls Awake once on each script of the active part of the tree. While a level's builder
		/// runs, waking waits until it returns, so that the fields it sets are in place.
		/// </summary>
		internal static void Wake( GameObject go )
		{
			if( mbBuilding || go.mbPrefab || go.mbDestroyed || !go.activeInHierarchy )
				return;
			foreach( Component c in go.mlComponents.ToArray() )
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if( mb != null && !mb.mbAwoken && !mb.mbDestroyed )
				{
					mb.mbAwoken = true;
					Call( mb, "Awake" );
				}
			}
			foreach( Transform child in go.transform )
				Wake( child.gameObject );
		}

		/// <summary>
		/// Finds a method by name, public or private, in the type or its bases, as the engine does.
		/// </summary>
		internal static MethodInfo FindMethod( Type t, string strName, int iParameters )
		{
			string strKey = t.FullName + "." + strName + "/" + iParameters;
			MethodInfo found;
			if( mMethods.TryGetValue( strKey, out found ) )
				return found;
			for( Type tBase = t; tBase != null && found == null; tBase = tBase.BaseType )
				found = tBase.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly )
					.FirstOrDefault( m => m.Name == strName && m.GetParameters().Length == iParameters );
			mMethods[strKey] = found;
			return found;
		}

		/// <summary>
		/// Calls the script's method if it has one; an exception is logged and the frame goes on,
		/// as in the engine. Returns whether the method exists.
		/// </summary>
		internal static bool Call( MonoBehaviour mb, string strMethod, params object[] aArgs )
		{
			MethodInfo method = FindMethod( mb.GetType(), strMethod, aArgs.Length );
			if( method == null )
				return false;
			try
			{
				method.Invoke( mb, aArgs );
			}
			catch( TargetInvocationException e )
			{
				Debug.LogException( e.InnerException );
			}
			return true;
		}

		internal static void StopCoroutines( MonoBehaviour owner, string methodName )
		{
			mlCoroutines.RemoveAll( co => co.mOwner == owner && co.mstrMethodName == methodName );
		}

		/// <summary>
		/// Runs a coroutine to its next yield and schedules it: null resumes on the next frame,
		/// WaitForSeconds after that much game time. It stops with its object.
		/// </summary>
		internal static void Resume( Coroutine co )
		{
			if( co.mOwner.mbDestroyed || !co.mOwner.gameObject.activeInHierarchy )
				return;
			try
			{
				if( !co.mRoutine.MoveNext() )
					return;
			}
			catch( Exception e )
			{
				Debug.LogException( e );
				return;
			}
			WaitForSeconds wait = co.mRoutine.Current as WaitForSeconds;
			co.miResumeFrame = miFrame + 1;
			co.mfResumeTime = wait == null ? 0f : Time.time + wait.mfSeconds;
			mlCoroutines.Add( co );
		}
	}
}

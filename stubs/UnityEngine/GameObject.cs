/*
 * Stand-in for the engine's GameObject, Component, Behaviour and MonoBehaviour (with coroutines),
 * and the inspector attributes. Not the engine: the lifecycle that calls the scripts is in Engine.cs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Field )]
	public class SerializeField : Attribute { }

	[AttributeUsage( AttributeTargets.Field )]
	public class HideInInspector : Attribute { }

	public sealed class GameObject : Object
	{
		internal List<Component> mlComponents = new List<Component>();
		internal bool mbActiveSelf = true;
		internal bool mbKeptOnLoad;
		internal bool mbPrefab;
		public int layer;
		public string tag = "Untagged";

		public GameObject( string name )
		{
			this.name = name;
			Attach( new Transform() );
			Engine.Register( this );
		}

		public Transform transform { get { return (Transform)mlComponents[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mbActiveSelf; } }

		public bool activeInHierarchy
		{
			get { return mbActiveSelf && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy ); }
		}

		public void SetActive( bool bActive )
		{
			mbActiveSelf = bActive;
			if( bActive )
				Engine.Wake( this );
		}

		internal void Attach( Component c )
		{
			c.mGameObject = this;
			mlComponents.Add( c );
		}

		/// <summary>
		/// As the engine's serializer does, null public arrays become empty.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			for( Type t = typeof( T ); t != typeof( Component ); t = t.BaseType )
			{
				foreach( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly ) )
				{
					if( f.GetValue( c ) != null || f.IsInitOnly )
						continue;
					if( f.FieldType.IsArray )
						f.SetValue( c, Array.CreateInstance( f.FieldType.GetElementType(), 0 ) );
				}
			}
			Attach( c );
			Engine.Wake( this );
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach( Component c in mlComponents )
				if( c is T && !c.mbDestroyed )
					return (T)c;
			return null;
		}

		/// <summary>
		/// The first active object of that name.
		/// </summary>
		public static GameObject Find( string name )
		{
			foreach( GameObject go in Engine.Objects )
				if( go.name == name && go.activeInHierarchy )
					return go;
			return null;
		}

		/// <summary>
		/// Calls the method of that name, public or private, on each script that has it.
		/// </summary>
		public void SendMessage( string methodName )
		{
			bool bReceived = false;
			foreach( Component c in mlComponents.ToArray() )
			{
				if( c is MonoBehaviour && Engine.Call( (MonoBehaviour)c, methodName ) )
					bReceived = true;
			}
			if( !bReceived )
				Debug.LogError( "SendMessage " + methodName + " has no receiver!" );
		}
	}

	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }

		public T GetComponent<T>() where T : Component { return mGameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool mbEnabled = true;

		public bool enabled { get { return mbEnabled; } set { mbEnabled = value; } }
	}

	public class Coroutine
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal string mstrMethodName;
		internal int miResumeFrame;
		internal float mfResumeTime;
	}

	public class WaitForSeconds
	{
		internal float mfSeconds;

		public WaitForSeconds( float seconds ) { mfSeconds = seconds; }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mbAwoken;
		internal bool mbStarted;
		internal int miGuiDepth;

		/// <summary>
		/// Runs the routine at once up to its first yield; Engine resumes it on later frames.
		/// </summary>
		public Coroutine StartCoroutine( IEnumerator routine )
		{
			Coroutine co = new Coroutine();
			co.mOwner = this;
			co.mRoutine = routine;
			Engine.Resume( co );
			return co;
		}

		public Coroutine StartCoroutine( string methodName, object value )
		{
			MethodInfo method = Engine.FindMethod( GetType(), methodName, 1 );
			Coroutine co = StartCoroutine( (IEnumerator)method.Invoke( this, new object[] { value } ) );
			co.mstrMethodName = methodName;
			return co;
		}

		/// <summary>
		/// Stops every waiting coroutine of this behaviour that was started by this method name.
		/// </summary>
		public void StopCoroutine( string methodName ) { Engine.StopCoroutines( this, methodName ); }
	}
}

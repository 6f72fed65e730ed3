/*
 * Stand-in for the engine's UnityEngine.Object: a name, Instantiate's copy of an object tree,
 * Destroy at the end of the frame, DontDestroyOnLoad, and a destroyed object that equals null.
 * Not the engine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string mstrName = string.Empty;
		internal bool mbDestroyed;

		public virtual string name { get { return mstrName; } set { mstrName = value; } }

		public static bool operator ==( Object a, Object b )
		{
			bool bANull = ReferenceEquals( a, null ) || a.mbDestroyed;
			bool bBNull = ReferenceEquals( b, null ) || b.mbDestroyed;
			if( bANull || bBNull )
				return bANull && bBNull;
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b ) { return !( a == b ); }

		public static implicit operator bool( Object o ) { return o != null; }

		public static void Destroy( Object obj ) { Engine.ScheduleDestroy( obj ); }

		public static void DontDestroyOnLoad( Object obj )
		{
			( (GameObject)obj ).mbKeptOnLoad = true;
		}

		/// <summary>
		/// Copies the whole tree of the given object (a GameObject, or a component's GameObject) and
		/// returns the copy of what was passed. References into the tree point into the copy; arrays,
		/// lists and serializable classes are copied deeply; other references stay.
		/// </summary>
		public static Object Instantiate( Object original )
		{
			GameObject source = original as GameObject ?? ( (Component)original ).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>( ReferenceEqualityComparer.Instance );
			List<Component> lSources = new List<Component>();
			GameObject clone = CloneTree( source, null, map, lSources );
			clone.name = source.name + "(Clone)";
			clone.transform.localPosition = source.transform.position;
			clone.transform.localRotation = source.transform.rotation;
			clone.transform.localScale = source.transform.localScale;
			foreach( Component c in lSources )
				CopyFields( c, map[c], map, c.GetType(), typeof( Component ) );
			Engine.Wake( clone );
			return (Object)map[original];
		}

		static GameObject CloneTree( GameObject source, Transform parent, Dictionary<object, object> map, List<Component> lSources )
		{
			GameObject clone = new GameObject( source.name );
			clone.layer = source.layer;
			clone.tag = source.tag;
			clone.mbActiveSelf = source.mbActiveSelf;
			map[source] = clone;
			map[source.transform] = clone.transform;
			if( parent != null )
				clone.transform.SetParentLocal( parent );
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;
			foreach( Component c in source.mlComponents )
			{
				if( c is Transform )
					continue;
				Component copy = (Component)Activator.CreateInstance( c.GetType(), true );
				clone.Attach( copy );
				map[c] = copy;
				lSources.Add( c );
			}
			foreach( Transform child in source.transform )
				CloneTree( child.gameObject, clone.transform, map, lSources );
			return clone;
		}

		/// <summary>
		/// Copies the fields that the engine serializes (public, or marked SerializeField) of type t
		/// and its bases, up to but not including tStop.
		/// </summary>
		static void CopyFields( object source, object target, Dictionary<object, object> map, Type t, Type tStop )
		{
			for( ; t != null && t != tStop; t = t.BaseType )
			{
				foreach( FieldInfo f in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					if( IsSerialized( f ) )
						f.SetValue( target, CloneValue( f.GetValue( source ), map ) );
				}
			}
		}

		internal static bool IsSerialized( FieldInfo f )
		{
			return !f.IsInitOnly && ( ( f.IsPublic && !f.IsNotSerialized ) || f.IsDefined( typeof( SerializeField ), false ) );
		}

		static object CloneValue( object value, Dictionary<object, object> map )
		{
			if( value == null )
				return null;
			if( value is Object )
			{
				object mapped;
				return map.TryGetValue( value, out mapped ) ? mapped : value;
			}
			Type t = value.GetType();
			if( t.IsValueType || value is string )
				return value;
			if( value is Array )
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance( t.GetElementType(), source.Length );
				for( int i = 0; i < source.Length; i++ )
					copy.SetValue( CloneValue( source.GetValue( i ), map ), i );
				return copy;
			}
			if( value is IList && t.IsGenericType )
			{
				IList copy = (IList)Activator.CreateInstance( t );
				foreach( object o in (IList)value )
					copy.Add( CloneValue( o, map ) );
				return copy;
			}
			if( t.IsDefined( typeof( SerializableAttribute ), false ) )
			{
				object copy = Activator.CreateInstance( t, true );
				CopyFields( value, copy, map, t, typeof( object ) );
				return copy;
			}
			// The engine does not serialize other classes: the copy has none.
			return null;
		}
	}
}

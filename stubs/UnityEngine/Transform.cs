/*
 * Stand-in for the engine's Transform: a local position, rotation and scale under a parent, the
 * world values computed through the parents, and the children. Not the engine.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Vector3 mvLocalPosition = Vector3.zero;
		Quaternion mLocalRotation = Quaternion.identity;
		Vector3 mvLocalScale = Vector3.one;
		Transform mParent;
		internal List<Transform> mlChildren = new List<Transform>();

		/// <summary>
		/// Setting the parent keeps the world position, rotation and scale.
		/// </summary>
		public Transform parent
		{
			get { return mParent; }
			set
			{
				Vector3 vPosition = position;
				Quaternion qRotation = rotation;
				Vector3 vScale = lossyScale;
				SetParentLocal( value );
				position = vPosition;
				rotation = qRotation;
				Vector3 vParentScale = mParent == null ? Vector3.one : mParent.lossyScale;
				localScale = new Vector3( vScale.x / vParentScale.x, vScale.y / vParentScale.y, vScale.z / vParentScale.z );
			}
		}

		internal void SetParentLocal( Transform newParent )
		{
			if( mParent != null )
				mParent.mlChildren.Remove( this );
			mParent = newParent;
			if( mParent != null )
				mParent.mlChildren.Add( this );
		}

		public Vector3 localPosition { get { return mvLocalPosition; } set { mvLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mvLocalScale; } set { mvLocalScale = value; } }
		/// <summary>
		/// There is only a setter here; Unity's localEulerAngles can be read as well.
		/// </summary>
		public Vector3 localEulerAngles { set { mLocalRotation = Quaternion.Euler( value ); } }

		public Vector3 position
		{
			get { return mParent == null ? mvLocalPosition : mParent.TransformPoint( mvLocalPosition ); }
			set { mvLocalPosition = mParent == null ? value : mParent.InverseTransformPoint( value ); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Quaternion.Inverse( mParent.rotation ) * value; }
		}

		public Vector3 lossyScale
		{
			get { return mParent == null ? mvLocalScale : Vector3.Scale( mParent.lossyScale, mvLocalScale ); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public void Rotate( Vector3 eulers ) { mLocalRotation = mLocalRotation * Quaternion.Euler( eulers ); }

		public void LookAt( Vector3 worldPosition, Vector3 worldUp )
		{
			rotation = Quaternion.LookRotation( worldPosition - position, worldUp );
		}

		public Vector3 TransformPoint( Vector3 v )
		{
			Vector3 vInParent = mvLocalPosition + mLocalRotation * Vector3.Scale( mvLocalScale, v );
			return mParent == null ? vInParent : mParent.TransformPoint( vInParent );
		}

		public Vector3 InverseTransformPoint( Vector3 v )
		{
			Vector3 vInParent = mParent == null ? v : mParent.InverseTransformPoint( v );
			Vector3 vUnscaled = Quaternion.Inverse( mLocalRotation ) * ( vInParent - mvLocalPosition );
			return new Vector3( vUnscaled.x / mvLocalScale.x, vUnscaled.y / mvLocalScale.y, vUnscaled.z / mvLocalScale.z );
		}

		public int childCount { get { return mlChildren.Count; } }
		public Transform GetChild( int i ) { return mlChildren[i]; }

		/// <summary>
		/// Matches only a direct child's name in this stub; Unity's Find also takes a
		/// slash-separated path to deeper descendants.
		/// </summary>
		public Transform Find( string name )
		{
			foreach( Transform child in mlChildren )
				if( child.name == name )
					return child;
			return null;
		}

		public IEnumerator GetEnumerator() { return mlChildren.ToArray().GetEnumerator(); }
	}
}

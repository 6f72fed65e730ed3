/*
 * Stand-in for the engine's scene components: Camera (a perspective projection, no rendering),
 * Physics.Raycast against capsule and mesh colliders, Mesh and MeshFilter, LayerMask, Projector,
 * Material and Animation (which clip plays; nothing moves). Not the engine.
 */
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public Rect rect = new Rect( 0f, 0f, 1f, 1f );
		public RenderTexture targetTexture;
		[SerializeField] float mfAspect;

		/// <summary>
		/// The active, enabled camera tagged "MainCamera".
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach( Camera c in Engine.Live<Camera>() )
					if( c.gameObject.tag == "MainCamera" )
						return c;
				return null;
			}
		}

		/// <summary>
		/// Follows the pixel rect's shape until set.
		/// </summary>
		public float aspect
		{
			get { return mfAspect > 0f ? mfAspect : PixelRect.width / PixelRect.height; }
			set { mfAspect = value; }
		}

		Rect PixelRect
		{
			// Always measured against Screen's size, even with a targetTexture set; Unity measures
			// against the target texture in that case.
			get { return new Rect( rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height ); }
		}

		float TanHalfFov { get { return (float)System.Math.Tan( fieldOfView * 0.5f * Mathf.Deg2Rad ); } }

		/// <summary>
		/// Pixels from the bottom left, and z the depth in front of the camera.
		/// </summary>
		public Vector3 WorldToScreenPoint( Vector3 v )
		{
			Vector3 d = v - transform.position;
			float x = Vector3.Dot( d, transform.right );
			float y = Vector3.Dot( d, transform.up );
			float z = Vector3.Dot( d, transform.forward );
			Rect r = PixelRect;
			float fNdcX = x / ( z * TanHalfFov * aspect );
			float fNdcY = y / ( z * TanHalfFov );
			return new Vector3( r.x + ( fNdcX + 1f ) * 0.5f * r.width, r.y + ( fNdcY + 1f ) * 0.5f * r.height, z );
		}

		public Ray ScreenPointToRay( Vector3 v )
		{
			Rect r = PixelRect;
			float fNdcX = ( v.x - r.x ) / r.width * 2f - 1f;
			float fNdcY = ( v.y - r.y ) / r.height * 2f - 1f;
			Vector3 vDirection = transform.forward + transform.right * ( fNdcX * TanHalfFov * aspect ) + transform.up * ( fNdcY * TanHalfFov );
			return new Ray( transform.position, vDirection );
		}

		/// <summary>
		/// There is no renderer: nothing is drawn.
		/// </summary>
		public void Render() { }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider collider;
	}

	public abstract class Collider : Behaviour
	{
		internal abstract bool Intersect( Ray ray, out float fDistance, out Vector3 vNormal );
	}

	/// <summary>
	/// A capsule in its object's space: direction 0, 1 or 2 is its x, y or z axis.
	/// </summary>
	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float height = 2f;
		public float radius = 0.5f;
		public int direction = 1;

		internal override bool Intersect( Ray ray, out float fDistance, out Vector3 vNormal )
		{
			Vector3 vAxis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
			float fHalf = Mathf.Max( 0f, height * 0.5f - radius );
			Vector3 a = transform.TransformPoint( center - vAxis * fHalf );
			Vector3 b = transform.TransformPoint( center + vAxis * fHalf );
			Vector3 s = transform.lossyScale;
			// Here the radius scales with the largest of all three axes; Unity uses only the two
			// axes across the capsule's direction.
			float fRadius = radius * Mathf.Max( Mathf.Abs( s.x ), Mathf.Max( Mathf.Abs( s.y ), Mathf.Abs( s.z ) ) );

			// Closest approach between the ray and the segment a-b.
			Vector3 u = ray.direction, w = b - a, r = ray.origin - a;
			float fW2 = Vector3.Dot( w, w ), fUW = Vector3.Dot( u, w ), fUR = Vector3.Dot( u, r ), fWR = Vector3.Dot( w, r );
			float fDenominator = fW2 - fUW * fUW;
			float t = fW2 < 1e-8f ? 0f : Mathf.Clamp01( fDenominator > 1e-8f ? ( fWR - fUW * fUR ) / fDenominator : 0f );
			float sRay = Mathf.Max( 0f, Vector3.Dot( a + w * t - ray.origin, u ) );
			t = fW2 < 1e-8f ? 0f : Mathf.Clamp01( Vector3.Dot( ray.GetPoint( sRay ) - a, w ) / fW2 );
			Vector3 vOnAxis = a + w * t;
			float fMiss = ( ray.GetPoint( sRay ) - vOnAxis ).magnitude;
			fDistance = sRay - Mathf.Sqrt( Mathf.Max( 0f, fRadius * fRadius - fMiss * fMiss ) );
			vNormal = ( ray.GetPoint( fDistance ) - vOnAxis ).normalized;
			return fMiss <= fRadius && fDistance >= 0f;
		}
	}

	/// <summary>
	/// The triangles of its mesh, placed by its object's transform.
	/// </summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override bool Intersect( Ray ray, out float fDistance, out Vector3 vNormal )
		{
			fDistance = float.MaxValue;
			vNormal = Vector3.up;
			if( sharedMesh == null || sharedMesh.vertices == null || sharedMesh.triangles == null )
				return false;
			Vector3[] aWorld = new Vector3[sharedMesh.vertices.Length];
			for( int i = 0; i < aWorld.Length; i++ )
				aWorld[i] = transform.TransformPoint( sharedMesh.vertices[i] );
			int[] aTriangles = sharedMesh.triangles;
			for( int i = 0; i + 2 < aTriangles.Length; i += 3 )
			{
				// Moeller-Trumbore.
				Vector3 p0 = aWorld[aTriangles[i]];
				Vector3 e1 = aWorld[aTriangles[i + 1]] - p0, e2 = aWorld[aTriangles[i + 2]] - p0;
				Vector3 p = Vector3.Cross( ray.direction, e2 );
				float fDet = Vector3.Dot( e1, p );
				// Triangles are hit from either side here; by default Unity's raycasts miss the
				// back faces of mesh colliders.
				if( Mathf.Abs( fDet ) < 1e-9f )
					continue;
				Vector3 s = ray.origin - p0;
				float u = Vector3.Dot( s, p ) / fDet;
				Vector3 q = Vector3.Cross( s, e1 );
				float v = Vector3.Dot( ray.direction, q ) / fDet;
				float t = Vector3.Dot( e2, q ) / fDet;
				if( u < 0f || v < 0f || u + v > 1f || t < 0f || t >= fDistance )
					continue;
				fDistance = t;
				vNormal = Vector3.Cross( e1, e2 ).normalized;
				if( Vector3.Dot( vNormal, ray.direction ) > 0f )
					vNormal = -vNormal;
			}
			return fDistance < float.MaxValue;
		}
	}

	public static class Physics
	{
		/// <summary>
		/// The nearest hit among the enabled colliders of active objects on the mask's layers.
		/// </summary>
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask )
		{
			hitInfo = new RaycastHit();
			float fBest = maxDistance;
			bool bHit = false;
			foreach( Collider c in Engine.Live<Collider>() )
			{
				float fDistance;
				Vector3 vNormal;
				if( ( ( 1 << c.gameObject.layer ) & layerMask ) != 0 && c.Intersect( ray, out fDistance, out vNormal ) && fDistance <= fBest )
				{
					fBest = fDistance;
					hitInfo.point = ray.GetPoint( fDistance );
					hitInfo.normal = vNormal;
					hitInfo.collider = c;
					bHit = true;
				}
			}
			return bHit;
		}
	}

	public static class LayerMask
	{
		static readonly string[] maLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain", "Track", "Character", "CharacterInInfoSheet" };

		public static int NameToLayer( string layerName )
		{
			return string.IsNullOrEmpty( layerName ) ? -1 : System.Array.IndexOf( maLayers, layerName );
		}
	}

	public class Mesh : Object
	{
		/// <summary>
		/// Plain fields here, so editing an element changes the mesh in place; Unity's mesh
		/// properties hand back copies.
		/// </summary>
		public Vector3[] vertices;
		public int[] triangles;
		public Vector2[] uv;
		public Color[] colors;
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Material : Object
	{
		public Color color = Color.white;
	}

	public class Projector : Behaviour
	{
		public Material material;
	}

	public class AnimationClip : Object { }

	[System.Serializable]
	public class AnimationState
	{
		public string name;
		public float speed = 1f;
	}

	/// <summary>
	/// Keeps which of its clips is playing; there is nothing to animate.
	/// </summary>
	public class Animation : Behaviour
	{
		[SerializeField] List<AnimationState> mlStates = new List<AnimationState>();
		[SerializeField] string mstrPlaying;

		public AnimationState this[string name] { get { return mlStates.Find( s => s.name == name ); } }

		public void AddClip( AnimationClip clip, string newName )
		{
			// The clip is ignored and only a named state is added; Unity's AddClip stores the
			// clip.
			AnimationState state = new AnimationState();
			state.name = newName;
			mlStates.Add( state );
		}

		public bool IsPlaying( string name ) { return mstrPlaying == name; }

		public void CrossFade( string animation )
		{
			if( this[animation] != null )
				mstrPlaying = animation;
		}
	}
}

/*
 * Stand-in for the engine's math types (Vector2, Vector3, Quaternion, Mathf, Rect, Color, Ray, Plane),
 * written for this project's scripts and host; not the engine. Left-handed, y up, as the engine.
 */
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2( float x, float y ) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2( 0f, 0f ); } }
		public float magnitude { get { return (float)Math.Sqrt( x * x + y * y ); } }
		public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

		public static Vector2 operator +( Vector2 a, Vector2 b ) { return new Vector2( a.x + b.x, a.y + b.y ); }
		public static Vector2 operator -( Vector2 a, Vector2 b ) { return new Vector2( a.x - b.x, a.y - b.y ); }
		public static Vector2 operator *( Vector2 a, float f ) { return new Vector2( a.x * f, a.y * f ); }
		public static Vector2 operator *( float f, Vector2 a ) { return a * f; }
		public static Vector2 operator /( Vector2 a, float f ) { return new Vector2( a.x / f, a.y / f ); }
		public static bool operator ==( Vector2 a, Vector2 b ) { return ( a - b ).magnitude < 1e-5f; }
		public static bool operator !=( Vector2 a, Vector2 b ) { return !( a == b ); }
		public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }
		public override bool Equals( object o ) { return o is Vector2 && this == (Vector2)o; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2; }
		public override string ToString() { return "(" + x.ToString( "F1" ) + ", " + y.ToString( "F1" ) + ")"; }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
		public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }
		public static Vector3 up { get { return new Vector3( 0f, 1f, 0f ); } }
		public static Vector3 right { get { return new Vector3( 1f, 0f, 0f ); } }
		public static Vector3 forward { get { return new Vector3( 0f, 0f, 1f ); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt( sqrMagnitude ); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public void Normalize() { this = normalized; }

		public static float Dot( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross( Vector3 a, Vector3 b )
		{
			return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
		}
		public static Vector3 Lerp( Vector3 a, Vector3 b, float t ) { return a + ( b - a ) * Mathf.Clamp01( t ); }
		public static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float f ) { return new Vector3( a.x * f, a.y * f, a.z * f ); }
		public static Vector3 operator *( float f, Vector3 a ) { return a * f; }
		public static Vector3 operator /( Vector3 a, float f ) { return new Vector3( a.x / f, a.y / f, a.z / f ); }
		public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 1e-10f; }
		public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }
		public override bool Equals( object o ) { return o is Vector3 && this == (Vector3)o; }
		public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2; }
		public override string ToString() { return "(" + x.ToString( "F1" ) + ", " + y.ToString( "F1" ) + ", " + z.ToString( "F1" ) + ")"; }
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion( 0f, 0f, 0f, 1f ); } }

		/// <summary>
		/// This helper is private in this stub, while Unity's Quaternion.AngleAxis is public.
		/// </summary>
		static Quaternion AngleAxis( float fDegrees, Vector3 vAxis )
		{
			float fHalf = fDegrees * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin( fHalf );
			return new Quaternion( vAxis.x * s, vAxis.y * s, vAxis.z * s, (float)Math.Cos( fHalf ) );
		}

		/// <summary>
		/// Rotates about z, then x, then y, as the engine does.
		/// </summary>
		public static Quaternion Euler( float fX, float fY, float fZ )
		{
			return AngleAxis( fY, Vector3.up ) * AngleAxis( fX, Vector3.right ) * AngleAxis( fZ, Vector3.forward );
		}

		public static Quaternion Euler( Vector3 v ) { return Euler( v.x, v.y, v.z ); }

		public static Quaternion Inverse( Quaternion q ) { return new Quaternion( -q.x, -q.y, -q.z, q.w ); }

		public static Quaternion LookRotation( Vector3 vForward, Vector3 vUp )
		{
			Vector3 vZ = vForward.normalized;
			if( vZ == Vector3.zero )
				return identity;
			Vector3 vX = Vector3.Cross( vUp, vZ ).normalized;
			if( vX == Vector3.zero )
				vX = Vector3.Cross( Mathf.Abs( vZ.y ) < 0.9f ? Vector3.up : Vector3.right, vZ ).normalized;
			Vector3 vY = Vector3.Cross( vZ, vX );
			// The basis vectors are the columns of the rotation matrix.
			float fTrace = vX.x + vY.y + vZ.z;
			if( fTrace > 0f )
			{
				float s = (float)Math.Sqrt( fTrace + 1f ) * 2f;
				return new Quaternion( ( vY.z - vZ.y ) / s, ( vZ.x - vX.z ) / s, ( vX.y - vY.x ) / s, 0.25f * s );
			}
			if( vX.x > vY.y && vX.x > vZ.z )
			{
				float s = (float)Math.Sqrt( 1f + vX.x - vY.y - vZ.z ) * 2f;
				return new Quaternion( 0.25f * s, ( vY.x + vX.y ) / s, ( vZ.x + vX.z ) / s, ( vY.z - vZ.y ) / s );
			}
			if( vY.y > vZ.z )
			{
				float s = (float)Math.Sqrt( 1f + vY.y - vX.x - vZ.z ) * 2f;
				return new Quaternion( ( vY.x + vX.y ) / s, 0.25f * s, ( vZ.y + vY.z ) / s, ( vZ.x - vX.z ) / s );
			}
			float t = (float)Math.Sqrt( 1f + vZ.z - vX.x - vY.y ) * 2f;
			return new Quaternion( ( vZ.x + vX.z ) / t, ( vZ.y + vY.z ) / t, 0.25f * t, ( vX.y - vY.x ) / t );
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			Vector3 u = new Vector3( q.x, q.y, q.z );
			Vector3 t = 2f * Vector3.Cross( u, v );
			return v + q.w * t + Vector3.Cross( u, t );
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Clamp( float f, float fMin, float fMax ) { return f < fMin ? fMin : f > fMax ? fMax : f; }
		public static int Clamp( int i, int iMin, int iMax ) { return i < iMin ? iMin : i > iMax ? iMax : i; }
		public static float Clamp01( float f ) { return Clamp( f, 0f, 1f ); }
		public static int FloorToInt( float f ) { return (int)Math.Floor( f ); }
		public static int RoundToInt( float f ) { return (int)Math.Round( f ); }
		public static float Min( float a, float b ) { return a < b ? a : b; }
		public static int Min( int a, int b ) { return a < b ? a : b; }
		public static float Max( float a, float b ) { return a > b ? a : b; }
		public static int Max( int a, int b ) { return a > b ? a : b; }
		public static float Abs( float f ) { return Math.Abs( f ); }
		public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }
		/// <summary>
		/// The argument is clamped to [-1, 1] before the arccosine, so 1.0001 gives 0; Unity's
		/// Mathf.Acos does not clamp and gives NaN for values outside that range.
		/// </summary>
		public static float Acos( float f ) { return (float)Math.Acos( Clamp( f, -1f, 1f ) ); }
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect( float x, float y, float width, float height ) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMin { get { return x; } }
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }
		public Vector2 center { get { return new Vector2( x + width * 0.5f, y + height * 0.5f ); } }

		public bool Contains( Vector2 v ) { return v.x >= x && v.x < xMax && v.y >= y && v.y < yMax; }
		public bool Overlaps( Rect r ) { return r.xMax > x && r.x < xMax && r.yMax > y && r.y < yMax; }
		public override string ToString() { return "(" + x.ToString( "F0" ) + "," + y.ToString( "F0" ) + " " + width.ToString( "F0" ) + "x" + height.ToString( "F0" ) + ")"; }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color( float r, float g, float b ) : this( r, g, b, 1f ) { }

		public static Color white { get { return new Color( 1f, 1f, 1f ); } }
		public static Color red { get { return new Color( 1f, 0f, 0f ); } }
		public static Color green { get { return new Color( 0f, 1f, 0f ); } }
		public static Color blue { get { return new Color( 0f, 0f, 1f ); } }
		public static Color cyan { get { return new Color( 0f, 1f, 1f ); } }
		public static Color grey { get { return new Color( 0.5f, 0.5f, 0.5f ); } }
		public static Color yellow { get { return new Color( 1f, 0.92f, 0.016f ); } }

		/// <summary>
		/// Each component is compared exactly, so colours that differ only by float rounding are
		/// unequal here; Unity's Color equality counts colours within a tiny distance of each other
		/// as equal.
		/// </summary>
		public static bool operator ==( Color c, Color d ) { return c.r == d.r && c.g == d.g && c.b == d.b && c.a == d.a; }
		public static bool operator !=( Color c, Color d ) { return !( c == d ); }
		public override bool Equals( object o ) { return o is Color && this == (Color)o; }
		public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2; }

		/// <summary>
		/// The colour's name among the named ones, else its components, as the host prints it.
		/// </summary>
		public override string ToString()
		{
			// Each named colour is matched with the exact equality above, alpha included, so
			// (1,0,0,1) prints "red" but (1,0,0,0.5) falls through to the components, and the
			// fallback leaves alpha out. Unity's Color.ToString prints no names, only an RGBA form
			// with all four components.
			foreach( string strName in new[] { "white", "red", "green", "blue", "cyan", "grey", "yellow" } )
				if( (Color)typeof( Color ).GetProperty( strName ).GetValue( null ) == this )
					return strName;
			return "(" + r.ToString( "F2" ) + "," + g.ToString( "F2" ) + "," + b.ToString( "F2" ) + ")";
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray( Vector3 origin, Vector3 direction ) { this.origin = origin; this.direction = direction.normalized; }

		public Vector3 GetPoint( float fDistance ) { return origin + direction * fDistance; }
	}

	public struct Plane
	{
		Vector3 mvNormal;
		float mfDistance;

		public Plane( Vector3 inNormal, Vector3 inPoint )
		{
			mvNormal = inNormal.normalized;
			mfDistance = -Vector3.Dot( mvNormal, inPoint );
		}

		public bool Raycast( Ray ray, out float enter )
		{
			float fDot = Vector3.Dot( ray.direction, mvNormal );
			enter = 0f;
			if( Mathf.Abs( fDot ) < 1e-6f )
				return false;
			enter = -( Vector3.Dot( ray.origin, mvNormal ) + mfDistance ) / fDot;
			return enter > 0f;
		}
	}
}

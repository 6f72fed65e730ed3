/*
 * Plain data holders for building a mesh. A vertex keeps its position, index, UV and color (white
 * by default), and a triangle holds three vertices plus its own index.
 */
using UnityEngine;

public class Vertex {
	public Vector3 mvPosition; //we'll need it if we change it later
	public int miIndex;
	public Vector2 mvUV;
	public Color mColor = Color.white;
	
	/// <summary>
	/// Leaves the position at zero for the caller to set later.
	/// </summary>
	public Vertex( int i ) {
		miIndex = i;
	}
	
	public Vertex( Vector3 vPosition, int i ) {
		mvPosition = vPosition;
		miIndex = i;
	}
	
	public void SetUV(float u, float v) {
		mvUV = new Vector2( u, v );
	}
}


public class Triangle {
	public Vertex mA;
	public Vertex mB;
	public Vertex mC;
	public int miIndex;
	
	public Triangle( Vertex A, Vertex B, Vertex C, int i ) {
		mA = A;
		mB = B;
		mC = C;
		miIndex = i;
	}
	
}

/*
 * The railway line that the player drags. It runs through its child transforms, the control
 * points (the first and the last are the stations and stay put), smoothed between them and glued
 * to the ground. The rest of the game measures it: length, nearest points and normals, bridges
 * where it crosses the level's rivers and roads, warnings at sharp turns, and the ride time.
 */
using UnityEngine;
using System.Collections.Generic;

public class Railroad : Singleton<Railroad>
{
	public float mfMissionFactor_StructuresScale = 1f;
	public float mfMissionFactor_LengthScale = 1f;

	public Bridge mBridgePrefab;
	public EngineeringStructure[] maEngineeringStructurePrefabs;
	/// <summary>
	/// Each river or road is a transform whose children are the points of its line.
	/// </summary>
	public Transform[] maRivers;
	public Transform[] maRoads;

	const int SAMPLES_PER_SEGMENT = 12;
	/// <summary>
	/// In degrees: a control point where the line turns more sharply gives a warning.
	/// </summary>
	const float MAX_TURN_ANGLE = 60f;
	/// <summary>
	/// Length units, at the level's scale, per second.
	/// </summary>
	const float TRAIN_SPEED = 0.05f;
	const float TRACK_HALF_WIDTH = 0.12f;
	const float TRACK_HEIGHT = 0.03f;

	List<Vector3> mlPoints = new List<Vector3>();
	List<float> mlArcLengths = new List<float>();
	List<Bridge> mlBridges = new List<Bridge>();
	int miNumberOfRiverBridges;
	int miNumberOfRoadBridges;
	int miWarnings;
	Transform mDraggedPoint;
	Mesh mMesh;

	void Start()
	{
		gameObject.layer = LayerMask.NameToLayer( "Track" );
		mMesh = new Mesh();
		gameObject.AddComponent<MeshFilter>().mesh = mMesh;
		gameObject.AddComponent<MeshCollider>().sharedMesh = mMesh;
		Rebuild();
	}

	#region Measures
	public float TotalLength { get { return mlArcLengths.Count > 0 ? mlArcLengths[mlArcLengths.Count - 1] : 0f; } }

	public int NumberOfRiverBridges { get { return miNumberOfRiverBridges; } }

	public int NumberOfRoadBridges { get { return miNumberOfRoadBridges; } }

	public int Warnings { get { return miWarnings; } }

	public Vector3 CurvePoint( float fArcLength )
	{
		int i = SegmentAt( fArcLength );
		float fSegment = mlArcLengths[i + 1] - mlArcLengths[i];
		float t = fSegment > 0f ? ( fArcLength - mlArcLengths[i] ) / fSegment : 0f;
		return Vector3.Lerp( mlPoints[i], mlPoints[i + 1], t );
	}

	public float ArcLengthOfNearestPointTo( Vector3 vPoint )
	{
		float fBestDistance = float.MaxValue;
		float fBestArcLength = 0f;
		for ( int i = 0; i + 1 < mlPoints.Count; i++ )
		{
			Vector3 vSegment = mlPoints[i + 1] - mlPoints[i];
			float t = vSegment.sqrMagnitude > 0f ? Mathf.Clamp01( Vector3.Dot( vPoint - mlPoints[i], vSegment ) / vSegment.sqrMagnitude ) : 0f;
			float fDistance = ( mlPoints[i] + vSegment * t - vPoint ).magnitude;
			if ( fDistance < fBestDistance )
			{
				fBestDistance = fDistance;
				fBestArcLength = mlArcLengths[i] + t * vSegment.magnitude;
			}
		}
		return fBestArcLength;
	}

	public float RailDistanceTo( Vector3 vPoint )
	{
		return ( CurvePoint( ArcLengthOfNearestPointTo( vPoint ) ) - vPoint ).magnitude;
	}

	/// <summary>
	/// Horizontal, to the right of the direction of travel.
	/// </summary>
	public Vector3 RightHandNormal3D( float fArcLength )
	{
		Vector3 vDirection = Direction( fArcLength );
		return new Vector3( vDirection.z, 0f, -vDirection.x ).normalized;
	}

	/// <summary>
	/// Square to the direction of travel and to the right-hand normal.
	/// </summary>
	public Vector3 UpwardsNormal3D( float fArcLength )
	{
		return Vector3.Cross( Direction( fArcLength ), RightHandNormal3D( fArcLength ) ).normalized;
	}

	Vector3 Direction( float fArcLength )
	{
		int i = SegmentAt( fArcLength );
		return ( mlPoints[i + 1] - mlPoints[i] ).normalized;
	}

	int SegmentAt( float fArcLength )
	{
		int i = 0;
		while ( i + 2 < mlArcLengths.Count && mlArcLengths[i + 1] < fArcLength )
			i++;
		return i;
	}

	public EngineeringStructure FindEngineeringStructurePrefab( string ID )
	{
		foreach ( EngineeringStructure structure in maEngineeringStructurePrefabs )
		{
			if ( structure.mstrID == ID )
				return structure;
		}
		return null;
	}
	#endregion

	#region Dragging
	public void OnDraggingStarted()
	{
		Vector3 vGround;
		mDraggedPoint = null;
		if ( !GroundPointUnderMouse( out vGround ) )
			return;
		float fBestDistance = float.MaxValue;
		for ( int i = 1; i < transform.childCount - 1; i++ )
		{
			Vector3 vOffset = transform.GetChild( i ).position - vGround;
			vOffset.y = 0f;
			if ( vOffset.magnitude < fBestDistance )
			{
				fBestDistance = vOffset.magnitude;
				mDraggedPoint = transform.GetChild( i );
			}
		}
	}

	public void OnDragging()
	{
		Vector3 vGround;
		if ( mDraggedPoint != null && GroundPointUnderMouse( out vGround ) )
		{
			mDraggedPoint.position = vGround;
			Rebuild();
		}
	}

	public void OnDraggingFinished()
	{
		Rebuild();
		Character.MoveEngineeringStructures();
		Character.UpdatePopulationHappyness();
	}

	bool GroundPointUnderMouse( out Vector3 vGround )
	{
		RaycastHit hit;
		bool bHit = Physics.Raycast( Camera.main.ScreenPointToRay( Input.mousePosition ), out hit, 1000f, 1 << LayerMask.NameToLayer( "Terrain" ) );
		vGround = hit.point;
		return bHit;
	}
	#endregion

	#region Building
	/// <summary>
	/// Samples the smoothed line, then places bridges, counts warnings, builds the track's body
	/// and sets the ride time.
	/// </summary>
	void Rebuild()
	{
		List<Vector3> lControlPoints = new List<Vector3>();
		foreach ( Transform point in transform )
			lControlPoints.Add( point.position );

		mlPoints.Clear();
		mlArcLengths.Clear();
		for ( int i = 0; i + 1 < lControlPoints.Count; i++ )
		{
			for ( int s = 0; s < SAMPLES_PER_SEGMENT; s++ )
				mlPoints.Add( Gravity.GlueToGround( CatmullRom( lControlPoints, i, (float)s / SAMPLES_PER_SEGMENT ) ) );
		}
		mlPoints.Add( Gravity.GlueToGround( lControlPoints[lControlPoints.Count - 1] ) );
		for ( int i = 0; i < mlPoints.Count; i++ )
			mlArcLengths.Add( i == 0 ? 0f : mlArcLengths[i - 1] + ( mlPoints[i] - mlPoints[i - 1] ).magnitude );

		miWarnings = 0;
		for ( int i = 1; i + 1 < lControlPoints.Count; i++ )
		{
			Vector3 vIn = lControlPoints[i] - lControlPoints[i - 1];
			Vector3 vOut = lControlPoints[i + 1] - lControlPoints[i];
			vIn.y = 0f;
			vOut.y = 0f;
			if ( Mathf.Acos( Vector3.Dot( vIn.normalized, vOut.normalized ) ) * Mathf.Rad2Deg > MAX_TURN_ANGLE )
				miWarnings++;
		}

		List<BridgeInfo> lCrossings = new List<BridgeInfo>();
		miNumberOfRiverBridges = FindCrossings( maRivers, lCrossings );
		miNumberOfRoadBridges = FindCrossings( maRoads, lCrossings );
		while ( mlBridges.Count < lCrossings.Count )
			mlBridges.Add( ( GameObject.Instantiate( mBridgePrefab.gameObject ) as GameObject ).GetComponent<Bridge>() );
		while ( mlBridges.Count > lCrossings.Count )
		{
			Destroy( mlBridges[mlBridges.Count - 1].gameObject );
			mlBridges.RemoveAt( mlBridges.Count - 1 );
		}
		for ( int i = 0; i < lCrossings.Count; i++ )
			mlBridges[i].UpdatePosition( lCrossings[i] );

		BuildTrackMesh();
		Evaluator.Instance.RideTime = TotalLength * mfMissionFactor_LengthScale / TRAIN_SPEED;
	}

	static Vector3 CatmullRom( List<Vector3> lPoints, int i, float t )
	{
		Vector3 p0 = lPoints[Mathf.Max( i - 1, 0 )];
		Vector3 p1 = lPoints[i];
		Vector3 p2 = lPoints[i + 1];
		Vector3 p3 = lPoints[Mathf.Min( i + 2, lPoints.Count - 1 )];
		return 0.5f * ( 2f * p1 + ( p2 - p0 ) * t + ( 2f * p0 - 5f * p1 + 4f * p2 - p3 ) * t * t + ( 3f * p1 - p0 - 3f * p2 + p3 ) * t * t * t );
	}

	/// <summary>
	/// Adds a bridge for each place where the line crosses one of the lines, seen from above, and
	/// returns how many there are.
	/// </summary>
	int FindCrossings( Transform[] aLines, List<BridgeInfo> lCrossings )
	{
		int iCount = 0;
		foreach ( Transform line in aLines )
		{
			for ( int j = 0; j + 1 < line.childCount; j++ )
			{
				Vector3 c = line.GetChild( j ).position;
				Vector3 d = line.GetChild( j + 1 ).position;
				for ( int i = 0; i + 1 < mlPoints.Count; i++ )
				{
					Vector3 a = mlPoints[i];
					Vector3 b = mlPoints[i + 1];
					float fDenominator = ( b.x - a.x ) * ( d.z - c.z ) - ( b.z - a.z ) * ( d.x - c.x );
					if ( Mathf.Abs( fDenominator ) < 1e-8f )
						continue;
					float t = ( ( c.x - a.x ) * ( d.z - c.z ) - ( c.z - a.z ) * ( d.x - c.x ) ) / fDenominator;
					float u = ( ( c.x - a.x ) * ( b.z - a.z ) - ( c.z - a.z ) * ( b.x - a.x ) ) / fDenominator;
					if ( t < 0f || t >= 1f || u < 0f || u > 1f )
						continue;
					float fArcLength = mlArcLengths[i] + t * ( b - a ).magnitude;
					BridgeInfo bridgeInfo = new BridgeInfo();
					bridgeInfo.mvPosition = Vector3.Lerp( a, b, t );
					bridgeInfo.mvForward = ( b - a ).normalized;
					bridgeInfo.mvUpwards = UpwardsNormal3D( fArcLength );
					lCrossings.Add( bridgeInfo );
					iCount++;
				}
			}
		}
		return iCount;
	}

	/// <summary>
	/// A strip along the line, slightly above the ground, so that raycasts find the track.
	/// </summary>
	void BuildTrackMesh()
	{
		List<Vertex> lVertices = new List<Vertex>();
		List<Triangle> lTriangles = new List<Triangle>();
		for ( int i = 0; i < mlPoints.Count; i++ )
		{
			Vector3 vSide = RightHandNormal3D( mlArcLengths[i] ) * TRACK_HALF_WIDTH;
			Vector3 vCenter = mlPoints[i] + Vector3.up * TRACK_HEIGHT;
			Vertex left = new Vertex( transform.InverseTransformPoint( vCenter - vSide ), lVertices.Count );
			left.SetUV( 0f, mlArcLengths[i] );
			lVertices.Add( left );
			Vertex right = new Vertex( transform.InverseTransformPoint( vCenter + vSide ), lVertices.Count );
			right.SetUV( 1f, mlArcLengths[i] );
			lVertices.Add( right );
			if ( i > 0 )
			{
				Vertex previousLeft = lVertices[left.miIndex - 2];
				Vertex previousRight = lVertices[left.miIndex - 1];
				lTriangles.Add( new Triangle( previousLeft, left, previousRight, lTriangles.Count ) );
				lTriangles.Add( new Triangle( previousRight, left, right, lTriangles.Count ) );
			}
		}

		Vector3[] avPositions = new Vector3[lVertices.Count];
		Vector2[] avUVs = new Vector2[lVertices.Count];
		Color[] aColors = new Color[lVertices.Count];
		foreach ( Vertex v in lVertices )
		{
			avPositions[v.miIndex] = v.mvPosition;
			avUVs[v.miIndex] = v.mvUV;
			aColors[v.miIndex] = v.mColor;
		}
		int[] aiTriangles = new int[lTriangles.Count * 3];
		foreach ( Triangle t in lTriangles )
		{
			aiTriangles[3 * t.miIndex] = t.mA.miIndex;
			aiTriangles[3 * t.miIndex + 1] = t.mB.miIndex;
			aiTriangles[3 * t.miIndex + 2] = t.mC.miIndex;
		}
		mMesh.vertices = avPositions;
		mMesh.uv = avUVs;
		mMesh.colors = aColors;
		mMesh.triangles = aiTriangles;
	}
	#endregion
}

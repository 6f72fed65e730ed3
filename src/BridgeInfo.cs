using UnityEngine;

/// <summary>
/// Where a bridge stands on the railroad, and which way it faces.
/// </summary>
public struct BridgeInfo
{
	public Vector3 mvPosition;
	public Vector3 mvForward;
	public Vector3 mvUpwards;
}

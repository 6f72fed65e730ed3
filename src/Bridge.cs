/*
 * Places a bridge piece at a BridgeInfo point, aims it along the forward vector with the given up,
 * and scales it by the railroad's structure factor.
 */
using UnityEngine;

public class Bridge : MonoBehaviour
{
  public BridgeInfo mBridgeInfo;

  public void UpdatePosition(BridgeInfo bridgeInfo)
  {
    // These debug lines stay visible for one second, showing the up and forward vectors.
    Debug.DrawLine( bridgeInfo.mvPosition, bridgeInfo.mvPosition + bridgeInfo.mvUpwards, Color.red, 1.0f );
    Debug.DrawLine( bridgeInfo.mvPosition, bridgeInfo.mvPosition + bridgeInfo.mvForward, Color.blue, 1.0f );

    transform.position = bridgeInfo.mvPosition;
    transform.LookAt( bridgeInfo.mvPosition + bridgeInfo.mvForward, bridgeInfo.mvUpwards ); // up/down
    transform.localScale = Vector3.one * Singleton<Railroad>.Instance.mfMissionFactor_StructuresScale;

    Debug.DrawLine( bridgeInfo.mvPosition + 0.01f * Vector3.forward, bridgeInfo.mvPosition + 0.01f * Vector3.forward + transform.up, Color.cyan, 1.0f );    
  }
}

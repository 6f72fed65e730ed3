/*
 * Places a structure at the point on the railway nearest a chosen landscape point, scales it by
 * the mission factor, and turns it to face sideways toward that point. ComputePosition can be
 * called again to re-place it against the current track.
 */
using UnityEngine;

public class EngineeringStructure : MonoBehaviour
{
    Vector3 mvLandscapePoint;
    public string mstrID;
    public float mfGlueToGroundPointDistance;

    public void Initialize(Vector3 vLandscapePoint)
    {
        mvLandscapePoint = vLandscapePoint;
        transform.localScale = Vector3.one * Singleton<Railroad>.Instance.mfMissionFactor_StructuresScale;
        ComputePosition();
    }

    public void ComputePosition()
    {
        float fOffset = Singleton<Railroad>.Instance.ArcLengthOfNearestPointTo(mvLandscapePoint);
        Vector3 vRailPoint = Singleton<Railroad>.Instance.CurvePoint(fOffset);
        Vector3 vTurnDirection = Singleton<Railroad>.Instance.RightHandNormal3D(fOffset);

        // The normal is flipped when needed so that it points toward the landscape point's side of
        // the track.
        if (Vector3.Dot(vTurnDirection, mvLandscapePoint - vRailPoint) < 0) vTurnDirection = -vTurnDirection;

        Vector3 vUpDirection = Singleton<Railroad>.Instance.UpwardsNormal3D(fOffset);

        // A nonzero distance tilts the facing to follow the terrain. For example, a distance of 10
        // with ground 2 units below the rail gives a slope of -0.2, which becomes the y of the
        // flattened unit direction.
        if (mfGlueToGroundPointDistance != 0)
        {
            vTurnDirection.y = 0;
            vTurnDirection.Normalize();
            Vector3 vGroundPoint = Gravity.GlueToGround(vRailPoint + vTurnDirection * mfGlueToGroundPointDistance);
            float fSlope = (vGroundPoint.y - vRailPoint.y) / mfGlueToGroundPointDistance;
            vTurnDirection.y = fSlope;
        }

        transform.position = vRailPoint;
        transform.LookAt(vRailPoint + vTurnDirection, vUpDirection);
    }
}

/*
 * Drops points onto the terrain by casting a ray downward from 500 units above the point over a
 * 1000-unit range, against the "Terrain" layer only.
 */
using UnityEngine;

public class Gravity
{
    static Vector3 mvLastNormal;

    public static void GlueToGround(GameObject theGameObject)
    {
        theGameObject.transform.position = GlueToGround(theGameObject.transform.position);
    }

    public static Vector3 GlueToGround(Vector3 vInput)
    {
        float maxDistance = 500.0f;
        Ray ray = new Ray(vInput + maxDistance * Vector3.up, -Vector3.up);
        RaycastHit hit = new RaycastHit();
        int layerMask = 1 << LayerMask.NameToLayer("Terrain");

        // On a miss the input is returned unchanged and LastNormal keeps the normal of the
        // previous hit.
        if (Physics.Raycast(ray, out hit, maxDistance * 2.0f, layerMask))
        {
            mvLastNormal = hit.normal;

            return hit.point;
        }
        else return vInput;
    }

    public static Vector3 LastNormal { get { return mvLastNormal; } }
}

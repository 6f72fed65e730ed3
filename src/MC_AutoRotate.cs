/*
 * Rotates the object each frame by rotation, in degrees per second.
 */
using UnityEngine;

public class MC_AutoRotate : MonoBehaviour {

    public Vector3 rotation;

    // Update is called once per frame
    void Update () {
        transform.Rotate( rotation * Time.deltaTime );
	}
}

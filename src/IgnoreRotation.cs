/*
 * Each frame, in LateUpdate after movement code, pins the world rotation to 180 degrees about Z.
 */
using UnityEngine;

public class IgnoreRotation : MonoBehaviour {

	Quaternion rotation;

	// Use this for initialization
	void Start () {
        rotation = Quaternion.Euler(0, 0, 180);
	}
	
	void LateUpdate () {
        transform.rotation = rotation;
    }
}

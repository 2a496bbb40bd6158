using UnityEngine;
using EZCameraShake;

/// <summary>
/// This is just a sample script that can be attached to a 
/// gameobject that shakes the camera when close to another
/// object.
/// </summary>
public class ShakeByDistance : MonoBehaviour {

  /// <summary>
  /// The object with the camera on it
  /// </summary>
  public GameObject Player;

  /// <summary>
  /// Kept for the component's lifetime so Update can rescale it every frame.
  /// </summary>
  CameraShakeInstance _shakeInstance;

  /// <summary>
  /// How close to the other object we need to be before we shake
  /// </summary>
  public float Distance = 10f;

  // Use this for initialization
  void Start() {
    // Start the shake with all values but fade in will be 0 so 
    // we start off with no shake.
    _shakeInstance = CameraShaker.Instance.StartShake(2, 14, 0);
  }

  // Update is called once per frame
  void Update() {
    float distance = Vector3.Distance(Player.transform.position, transform.position);
    // Magnitude is 1 at zero distance and 0 at Distance or beyond. With Distance 10 and a gap of
    // 4, it is 0.6.
    _shakeInstance.ScaleMagnitude = 1 - Mathf.Clamp01(distance / Distance);
  }


}

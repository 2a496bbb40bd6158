using UnityEngine;
using EZCameraShake;

public class ShakeOnTrigger : MonoBehaviour {

  CameraShakeInstance _shakeInstance;

  // Use this for initialization
  void Start() {
    //Start the base shake
    _shakeInstance = CameraShaker.Instance.StartShake(2, 15, 2);

    // Immediately start fading out. The base values are set to
    // when the player is not in the trigger
    _shakeInstance.StartFadeOut(0);

    // Kept when inactive, so the trigger can fade it in again
    _shakeInstance.DeleteOnInactive = false;
  }

  void OnTriggerEnter(Collider c) {
    // Only colliders tagged "Player" react. The fade in takes 1s.
    if (c.CompareTag("Player")) {
      // If the player enters the trigger then we fade in to a more intense shake
      _shakeInstance.StartFadeIn(1f);
    }
  }

  /// <summary>
  /// The fade out is slower, 3s against the 1s fade in.
  /// </summary>
  void OnTriggerExit(Collider c) {
    if (c.CompareTag("Player")) {
      // When we exit we want to go back to the less intense shake
      _shakeInstance.StartFadeOut(3f);
    }
  }


}

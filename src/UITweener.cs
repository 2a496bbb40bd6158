/*
 * Plays configurable iTween animations on its own GameObject: the settings array runs each time
 * the object is enabled, and Disable runs disableSettings, then after the given wait deactivates
 * the object and restores the transform captured in Awake. Apply starts every entry of an array
 * together, each with its own delay, and does nothing at all while any iTween is running on the
 * object. Editor context menu items trigger the disable tweens or the reset by hand.
 */
using System;
using UnityEngine;

public class UITweener : MonoBehaviour {

  public enum TweenType {
    ScaleFrom, MoveFrom, PunchScale, PingPong, ScaleTo, MoveTo
  }

  [Serializable]
  public struct TweenSettings {
    public TweenType type;
    public float delay;
    public Vector3 vec3;
    public float time;
    public iTween.EaseType easeType;
  }

  public struct DefaultValues {
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;

    public DefaultValues(Vector3 position, Quaternion rotation, Vector3 scale) {
      this.position = position;
      this.rotation = rotation;
      this.scale = scale;
    }
  }

  // settings play on enable, disableSettings on Disable.
  public TweenSettings[] settings = new TweenSettings[0];
  public TweenSettings[] disableSettings = new TweenSettings[0];
  private DefaultValues defaultValues;

  private void Awake() {
    // Captured in Awake, before the first OnEnable tween moves the object, so the reset returns it
    // to its placed pose.
    defaultValues = new DefaultValues(transform.position, transform.rotation, transform.localScale);
  }

  private void OnEnable() {
    Apply(settings);
  }

  /// <summary>
  /// If time is shorter than a disable tween's delay plus time, the object is deactivated and reset
  /// before that tween finishes.
  /// </summary>
  public void Disable(float time) {
    Apply(disableSettings);
    Singleton<Helper>.instance.InvokeAfterWait(time, () => {
      gameObject.SetActive(false);
      SetDefaultValues();
    });
  }

  [ContextMenu("Disable")]
  private void ContextMenuDisable() {
    Apply(disableSettings);
  }

  [ContextMenu("SetDefaults")]
  private void ContextMenuSetDefaults() {
    gameObject.SetActive(false);
    SetDefaultValues();
  }

  private void Apply(TweenSettings[] _settings) {
    // Any running tween blocks the whole array, so calling Disable while an enable tween still
    // runs starts no disable tweens.
    if (iTween.Count(gameObject) > 0) {
      return;
    }

    for (int i = 0; i < _settings.Length; i++) {
      TweenSettings setting = _settings[i];
      switch (_settings[i].type) {
      case TweenType.ScaleFrom:
        // ScaleFrom and ScaleTo treat vec3 as an absolute scale, while PunchScale uses its
        // components as punch amounts.
        iTween.ScaleFrom(gameObject,
          iTween.Hash("delay", setting.delay,
            "scale", setting.vec3,
            "time", setting.time,
            "easeType", setting.easeType));
        break;
      case TweenType.MoveFrom:
        iTween.MoveFrom(gameObject,
          iTween.Hash("delay", setting.delay,
            "position", transform.position + setting.vec3,
            "time", setting.time,
            "easeType", setting.easeType));
        break;
      case TweenType.PunchScale:
        iTween.PunchScale(gameObject,
          iTween.Hash("delay", setting.delay,
            "x", setting.vec3.x,
            "y", setting.vec3.y,
            "z", setting.vec3.z,
            "time", setting.time,
            "easeType", setting.easeType));
        break;
      case TweenType.PingPong:
        iTween.MoveFrom(gameObject,
          iTween.Hash("delay", setting.delay,
            "position", transform.position + setting.vec3,
            "time", setting.time,
            "easeType", setting.easeType,
            "looptype", iTween.LoopType.pingPong));
        break;
      case TweenType.ScaleTo:
        iTween.ScaleTo(gameObject,
          iTween.Hash("delay", setting.delay,
            "scale", setting.vec3,
            "time", setting.time,
            "easeType", setting.easeType));
        break;
      case TweenType.MoveTo:
        iTween.MoveTo(gameObject,
          iTween.Hash("delay", setting.delay,
            "position", transform.position + setting.vec3,
            "time", setting.time,
            "easeType", setting.easeType));
        break;
      }
    }
  }

  private void SetDefaultValues() {
    transform.position = defaultValues.position;
    transform.rotation = defaultValues.rotation;
    transform.localScale = defaultValues.scale;
  }

}

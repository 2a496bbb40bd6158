/*
 * Scene-wide helper reached through its singleton: it opens and closes a notification popup with
 * sounds, and each frame turns an Escape key press into the OnEscape event, which TrainerUI uses
 * to toggle pause.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Helper UI for global stuff
public class UIHelper : Singleton<UIHelper> {

  [SerializeField]
  private GameObject notify;

  [SerializeField]
  private GameObject loadingBar;

  private Text loadingBarText;

  public event Action OnEscape;

  public void Notify(string message) {
    AudioManager.instance.Play("Notification");
    notify.SetActive(true);
    notify.transform.GetComponentInChildren<Text>().text = message;
  }

  private void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      if (OnEscape != null) {
        OnEscape();
      }
    }
  }

  public void CloseNotify() {
    AudioManager.instance.Play("Back");
    notify.SetActive(false);
  }

}

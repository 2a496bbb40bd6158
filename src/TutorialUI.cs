/*
 * Tutorial scene's message and navigation UI: DisplayMessageCoroutine types text one character
 * every 0.005 s while a looping "Hit" sound at double pitch plays, stopping it before the trailing
 * wait. OnClickNextButton raises OnPlayerNext for the tutorial logic, and OnClickBack loads the
 * Home scene.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;

public class TutorialUI : MonoBehaviour {

  [SerializeField]
  private Text message;

  [SerializeField]
  private GameObject actionButton;

  // Custom action for player
  public event Action OnPlayerNext;

  private readonly float characterDisplayInterval = 0.005f;

  public IEnumerator DisplayMessageCoroutine(string _text, float duration = 0.0f) {
    message.text = string.Empty;

    AudioSource sfx  = AudioManager.instance.GetSoundSource("Hit");
    sfx.loop = true;
    sfx.pitch = 2.0f;
    sfx.Play ();

    for (int i = 0; i < _text.Length; i++) {

      message.text += _text[i];
      yield return new WaitForSeconds(characterDisplayInterval);
    }
    sfx.Stop ();
    yield return new WaitForSeconds(duration);
  }

  public void OnClickNextButton() {
    AudioManager.instance.Play("Accept");
    if (OnPlayerNext != null) {
      OnPlayerNext();
    }
  }

  public void OnClickBack() {
    AudioManager.instance.Play("Back");
    SceneManager.LoadScene("Home");

  }

  public void SetActionButtonState(bool isActive) {
    actionButton.SetActive(isActive);
  }

}

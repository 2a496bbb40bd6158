/*
 * Exercise menu screen: shows the current difficulty and blocks vertical scrolling until Helper's
 * delayed call with a wait of 1 turns it back on. While enabled, escape returns to the Home scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ExerciseUI : MonoBehaviour
{
    [SerializeField] private Text mode;
    [SerializeField] private ScrollRect scrollRect;

    private void Start()
    {
        mode.text = GameManager.instance.playerProfile.difficulty.ToString();
        scrollRect.vertical = false;
        Helper.instance.InvokeAfterWait(1, () => scrollRect.vertical = true);
    }

    private void OnEnable()
    {
        UIHelper.instance.OnEscape += Back;
    }

    private void OnDisable()
    {
        UIHelper.instance.OnEscape -= Back;
    }

    public void Back()
    {
        AudioManager.instance.Play("Back");
        SceneManager.LoadScene("Home");
    }
}

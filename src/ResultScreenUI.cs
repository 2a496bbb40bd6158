/*
 * Fills the end-of-match panel with names, scores, a victory or defeat line and a status text, and
 * sends a rematch request through player one's ship.
 */
using UnityEngine;
using UnityEngine.UI;
public class ResultScreenUI : MonoBehaviour {

    [SerializeField]
    private Text oneScore, oneName, twoScore, twoName, statusText;

    [SerializeField]
    private GameObject rematchButton;
    [SerializeField]
    private Text resultText;
    

    MatchManager matchManager;

    // Use this for initialization
    void Start() {
        matchManager = GameManager.instance.gameInstances.matchManager;       
    }

    public void SetName(string p1,string p2)
    {
        oneName.text = p1;
        twoName.text = p2;
    }

    public void SetScore(int p1, int p2)
    {
        oneScore.text = p1.ToString();
        twoScore.text = p2.ToString();

        // Only a strictly higher first score counts as victory; a 3-3 tie shows defeat.
        resultText.text = p1 > p2 ? "victory" : "defeat";
    }

    public void SetStatus(string text)
    {
        statusText.text = text;
    }

    public void Rematch()
    {
        AudioManager.instance.Play("Click");
        // The button is hidden right after sending and comes back only through
        // EnableRematchButton, while the status tells the player a reply is pending.
        GameManager.instance.gameInstances.playerOneShip.networkPlayer.SendRematchRequest();
        SetStatus("waiting for opponent");
        rematchButton.SetActive(false);
    }

    public void EnableRematchButton()
    {
        rematchButton.SetActive(true);
    }

    public void DisableRematchButton()
    {
        rematchButton.SetActive(false);
    }
}

/*
 * Drives the in-match overlay: the score and name labels, a news line that scrolls without
 * stopping, the round banner, the high-latency warning, the result screen and a queue of power-up
 * notices. Start connects the item spawner's pickup event to a queue. It also starts a coroutine
 * that takes entries off that queue one at a time, so pickups that arrive together are shown one
 * after another instead of overwriting each other. Update only scrolls the news text. The other
 * public methods are called from outside to push match state into the widgets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameUI : MonoBehaviour
{

    [Header("Scoreboard")]
    public Text oneScore;
    public Text twoScore;
    public Text p1Name;
    public Text p2Name;


    [Header("News Panel")]
    public Text newsText;
    string newsContent = "Support the game for more content! " +
                    "Send us your feedback about the game, " +
                    "Looking forward to hearing from you";

    /// <summary>
    /// Scroll speed of the news text in anchored units per second; MoveNewsText scales it by
    /// Time.deltaTime so the speed does not depend on frame rate.
    /// </summary>
    float moveSpeed = 60;
    float leeway = 100;


    bool quitToggle;

    [SerializeField]
    private GameObject roundStartScreen;
    Text roundStartScreenText;

    [SerializeField]
    private ItemSpawner itemSpawner;

    public ResultScreenUI resultScreenUI;

    [SerializeField]
    private UITweener powerupInfo;

    private Image powerupInfoIcon;
    private Text powerupInfoText;

    private Queue<SpriteRenderer> powerupInfoQueue;



    public GameObject highLatencyWarning;

    public Image playerOneHealth;
    public Image playerTwoHealth;

    void Start()
    {
        newsText.text = newsContent;
        roundStartScreenText = roundStartScreen.GetComponentInChildren<Text>();

        itemSpawner.OnPowerupPickedUp += ShowPowerupActivated;

        // init powerup info
        powerupInfoIcon = powerupInfo.transform.Find("Icon").GetComponent<Image>();
        powerupInfoText = powerupInfo.GetComponentInChildren<Text>();
        powerupInfoQueue = new Queue<SpriteRenderer>();
        StartCoroutine(PowerupInfoDisplayCoroutine());

        // The banner is active when the scene starts; later showings go through
        // DisplayRoundStartScreen, which also resets its scale.
        roundStartScreen.SetActive(true);
    }

    void Update()
    {
        MoveNewsText();
    }

    void ShowPowerupActivated(SpriteRenderer sr)
    {
        powerupInfoQueue.Enqueue(sr);
    }

    IEnumerator PowerupInfoDisplayCoroutine()
    {
        while (true)
        {
            // The queue is checked every 0.25 s; an empty queue just waits for the next check.
            if (powerupInfoQueue.Count > 0)
            {
                SpriteRenderer sr = powerupInfoQueue.Dequeue();

                // The notice copies the picked-up renderer's object name, its tint (applied to
                // both text and icon) and its sprite.
                powerupInfoText.text = sr.name;
                powerupInfoText.color = sr.color;
                powerupInfoIcon.color = sr.color;
                powerupInfoIcon.sprite = sr.sprite;
                powerupInfo.gameObject.SetActive(true);


                // Each notice stays up for 2 s. It is then handed to powerupInfo.Disable with 1 s,
                // and the loop waits that 1 s before the next entry, so each notice takes about 3
                // s.
                yield return new WaitForSeconds(2f);
                powerupInfo.Disable(1f);
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(0.25f);
        }
    }

    private void MoveNewsText()
    {
        newsText.rectTransform.anchoredPosition += Vector2.down * moveSpeed * Time.deltaTime;

        // Wrap: once the text has moved below minus its own width, it jumps to the mirrored
        // positive height. Example: with a width of 500, a y of -500.4 is reset to +500.4 and
        // scrolling down starts again.
        if (newsText.rectTransform.anchoredPosition.y < -newsText.rectTransform.rect.width)
        {
            newsText.rectTransform.anchoredPosition = -(newsText.rectTransform.anchoredPosition.y * Vector3.up);
        }

    }
    



    


    public void DisplayRoundStartScreen(int round)
    {
        // Round 3 is labelled as the final round; any other number is shown as it is, e.g. 2 gives
        // "round 2".
        if (round == 3)
        {
            roundStartScreenText.text = "final round";
        }
        else
        {
            roundStartScreenText.text = "round " + round;
        }


        // Scale is restored first because the previous call's ScaleTo leaves the banner at zero
        // scale.
        roundStartScreen.transform.localScale = Vector3.one;
        roundStartScreen.SetActive(true);

        // vingle screen
        iTween.PunchScale(roundStartScreen, iTween.Hash("x", 0.7f, "y", 0.7f, "time", 0.8f));
        // After a 2 s delay the banner shrinks to zero over 0.3 s, which hides it while the object
        // stays active.
        iTween.ScaleTo(roundStartScreen,
            iTween.Hash("scale",
            Vector3.zero,
             "time",
              0.3f,
               "easetype",
                iTween.EaseType.linear,
                 "delay", 2f));
    }



    public void SetHighLatencyWarning(bool isActive)
    {
        highLatencyWarning.SetActive(isActive);
    }



    #region Score Board

    public void UpdateScoreBoard(int p1,int p2)
    {
        oneScore.text = p1.ToString();
        twoScore.text = p2.ToString();
    }

    

    #endregion


    #region Result Screen

    public void ShowResultScreen(int p1Score, int p2Score)
    {
        // Names come from the match settings, not the scoreboard labels. The rematch button is
        // shown again because Rematch hides it. SetScore chooses the victory or defeat text.
        resultScreenUI.SetName(GameManager.instance.matchSettings.playerOneName, GameManager.instance.matchSettings.playerTwoName);
        resultScreenUI.EnableRematchButton();
        resultScreenUI.gameObject.SetActive(true);
        resultScreenUI.SetStatus("connected");
        resultScreenUI.SetScore(p1Score, p2Score);
    }

    public void HideResultScreen()
    {
        resultScreenUI.gameObject.SetActive(false);
    }
    #endregion

    public void SetName(string p1,string p2)
    {
        p1Name.text = p1;
        p2Name.text = p2;
    }

    public void Back()
    {
        AudioManager.instance.Play("Back");

        // Leaving the match is handed to the lobby manager's Quit.
        GameManager.instance.gameInstances.networkLobbyManagerAdvanced.Quit();
    }

  
}

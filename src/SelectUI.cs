/*
 * Ship picker for one or two players. Each panel shows the ship at its own index in GameManager's
 * shipFleet list, and the left and right buttons step that index with wrap-around. With isLocal
 * set, both panels respond and next stores both picks before loading the game scene. Otherwise
 * only the first panel responds, and next stores player one's ship and loads the LAN setup scene.
 * Start forces landscape orientation and draws the first ship.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SelectUI : MonoBehaviour
{

    public bool isLocal;
    public GameObject one, two;
    int oneCurrentIndex = 0, twoCurrentIndex = 0;



    // Use this for initialization
    void Start()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        updateStats(one.transform, oneCurrentIndex, true);
        if (isLocal)
        {
            updateStats(two.transform, twoCurrentIndex, false);
        }
    }



    /// <summary>
    /// The panel must have children with these exact names and paths, such as Speed Stat/Value. The
    /// ship's type, special attack, info, three sprites and speed, attack and health values are
    /// copied into them.
    /// </summary>
    void updateStats(Transform playerUI, int index, bool isOne)
    {
        playerUI.Find("Name").GetComponent<Text>().text = GameManager.instance.shipFleet.list[index].type;
        playerUI.Find("Special Ability").GetComponent<Text>().text = GameManager.instance.shipFleet.list[index].specialAttack;
        playerUI.Find("Info").GetComponent<Text>().text = GameManager.instance.shipFleet.list[index].info;

        playerUI.Find("ShipGraphicX").GetComponent<Image>().sprite = GameManager.instance.shipFleet.list[index].spriteX;
        playerUI.Find("ShipGraphicY").GetComponent<Image>().sprite = GameManager.instance.shipFleet.list[index].spriteY;
        playerUI.Find("ShipGraphicZ").GetComponent<Image>().sprite = GameManager.instance.shipFleet.list[index].spriteZ;

        playerUI.Find("Speed Stat/Value").GetComponent<Text>().text = GameManager.instance.shipFleet.list[index].speed.ToString();
        playerUI.Find("Attack Stat/Value").GetComponent<Text>().text = GameManager.instance.shipFleet.list[index].attack.ToString();
        playerUI.Find("Health Stat/Value").GetComponent<Text>().text = GameManager.instance.shipFleet.list[index].health.ToString();
    }

    public void oneRightButtonClick()
    {
        AudioManager.instance.Play("Click");

        // Wraps forward: with 4 ships, index 3 becomes 0.
        oneCurrentIndex++;
        if (oneCurrentIndex >= GameManager.instance.shipFleet.list.Count)
        {
            oneCurrentIndex = 0;
        }
        updateStats(one.transform, oneCurrentIndex, true);
    }
    public void oneLeftButtonClick()
    {
        AudioManager.instance.Play("Click");

        // Wraps backward: index 0 becomes Count - 1, e.g. 3 with 4 ships.
        oneCurrentIndex--;
        if (oneCurrentIndex < 0)
        {
            oneCurrentIndex = GameManager.instance.shipFleet.list.Count - 1;
        }
        updateStats(one.transform, oneCurrentIndex, true);
    }

    public void twoRightButtonClick()
    {
        // Player two's buttons do nothing outside local play.
        if (!isLocal) return;
        AudioManager.instance.Play("Click");

        twoCurrentIndex++;
        if (twoCurrentIndex >= GameManager.instance.shipFleet.list.Count)
        {
            twoCurrentIndex = 0;
        }
        updateStats(two.transform, twoCurrentIndex, false);
    }
    public void twoLeftButtonClick()
    {
        if (!isLocal) return;
        AudioManager.instance.Play("Click");

        twoCurrentIndex--;
        if (twoCurrentIndex < 0)
        {
            twoCurrentIndex = GameManager.instance.shipFleet.list.Count - 1;
        }
        updateStats(two.transform, twoCurrentIndex, false);
    }

    public void next()
    {
        if (isLocal)
        {
            LocalSetup();
        }
        else
        {
            LanSetup();
        }
    }

    void LocalSetup()
    {
        AudioManager.instance.Play("Click");

        GameManager.instance.matchSettings.playerOne = GameManager.instance.shipFleet.list[oneCurrentIndex];
        GameManager.instance.matchSettings.playerTwo = GameManager.instance.shipFleet.list[twoCurrentIndex];
        SceneManager.LoadScene("game");
    }

    void LanSetup()
    {
        AudioManager.instance.Play("Click");

        // For LAN only player one's ship is written to the match settings.
        GameManager.instance.matchSettings.playerOne = GameManager.instance.shipFleet.list[oneCurrentIndex];
        SceneManager.LoadScene("LANSetup");
    }

    public void back()
    {
        AudioManager.instance.Play("Click");
        // Loads the scene at build index 0.
        SceneManager.LoadScene(0);
    }
}

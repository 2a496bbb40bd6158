/*
 * Browses the ships in GameManager's shipFleet list and saves the chosen one as the player's
 * selected ship. Browsing starts at the saved index, and left and right step through the list with
 * wrap-around and a short shake. UpdateStats redraws the name and sprites and shows the selected
 * marker only on the ship already saved. SelectShip writes the index to the profile and
 * PlayerPrefs, while Back and escape return to scene 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ShipSelectUI : MonoBehaviour
{

    private int currentShipIndex;

    [SerializeField]
    private Transform shipStats;

    [SerializeField]
    private GameObject isSelected;

    // Use this for initialization
    void Start()
    {
        currentShipIndex = GameManager.instance.playerProfile.selectedShipIndex;
        UpdateStats();
    }

    private void OnEnable()
    {
        Singleton<UIHelper>.instance.OnEscape += Back;
    }

    private void OnDisable()
    {
        Singleton<UIHelper>.instance.OnEscape -= Back;
    }

    void UpdateStats()
    {
        shipStats.Find("Name").GetComponent<Text>().text = GameManager.instance.shipFleet.list[currentShipIndex].type;
        shipStats.Find("ShipGraphicX").GetComponent<Image>().sprite = GameManager.instance.shipFleet.list[currentShipIndex].spriteX;
        shipStats.Find("ShipGraphicY").GetComponent<Image>().sprite = GameManager.instance.shipFleet.list[currentShipIndex].spriteY;
        shipStats.Find("ShipGraphicZ").GetComponent<Image>().sprite = GameManager.instance.shipFleet.list[currentShipIndex].spriteZ;

        // The marker compares against the saved index, so browsing away hides it and browsing back
        // shows it again.
        isSelected.SetActive(GameManager.instance.playerProfile.selectedShipIndex == currentShipIndex ? true : false);

    }

    public void LeftButton()
    {
        AudioManager.instance.Play("Click");

        iTween.ShakePosition(shipStats.gameObject, Vector3.right * 25f, 0.2f);

        currentShipIndex--;
        if (currentShipIndex < 0)
        {
            // Wrap: stepping left from 0 lands on the last ship.
            currentShipIndex = GameManager.instance.shipFleet.list.Count - 1;
        }
        UpdateStats();
    }

    public void RightButton()
    {
        AudioManager.instance.Play("Click");

        iTween.ShakePosition(shipStats.gameObject, Vector3.right * 25f, 0.2f);

        currentShipIndex++;
        if (currentShipIndex >= GameManager.instance.shipFleet.list.Count)
        {
            // Wrap: stepping right from the last ship returns to 0.
            currentShipIndex = 0;
        }
        UpdateStats();
    }

    public void SelectShip()
    {
        AudioManager.instance.Play("ShipSelect");
        GameManager.instance.playerProfile.selectedShipIndex = currentShipIndex;
        // Stored under SelectedShipIndex so the choice is kept between sessions. The marker is
        // shown at once because the viewed ship is now the saved one.
        PlayerPrefs.SetInt("SelectedShipIndex", GameManager.instance.playerProfile.selectedShipIndex);

        isSelected.SetActive(true);
    }

    public void Back()
    {
        AudioManager.instance.Play("Back");
        SceneManager.LoadScene(0);
    }
}

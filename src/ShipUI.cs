/*
 * Shows a ship's health and ammo bars and mirrors health into the in-match health panel. Start
 * finds the bar images, subscribes to the parent SpaceShip's ammo and health events and draws both
 * bars full. Init, called later, links the panel for the local or remote player and pushes full
 * health to it. Low health makes Update start a blinking coroutine that runs until health
 * recovers, and every update records the time used by the optional hide-on-inactivity check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;

public class ShipUI : MonoBehaviour {


    GameObject container;
    Image remainingHealth;
    Image remainingAmmo;
    SpaceShip ship;

    float timeAtLastUpdate;
    float switchOffThreshold = 3f;   // in seconds, pop up health bar for 3s if there is a hit or ammo is used

    bool disableOnInactivity;

    [SerializeField]
    bool hide;


    bool isAmmoLow;
    bool isHealthLow;

    bool isHealthBlinking;
    Image gameUIHealthPanel;


    // Use this for initialization
    void Start () {

        container = transform.Find("Bar").gameObject;

        remainingAmmo = transform.Find("Bar/Remaining Ammo").GetComponent<Image>();
        remainingHealth = transform.Find("Bar/Remaining Health").GetComponent<Image>();

        ship = GetComponentInParent<SpaceShip>();
        
        ship.OnAmmoUsed += UpdateAmmo;
        ship.OnHealthChange += UpdateHealth;

        UpdateHealth(1f);
        UpdateAmmo(1f);


        // Classic mode has no ammo display, so both the ammo label and its bar are hidden.
        if(GameManager.instance.matchSettings.mode == MatchSettings.Mode.Classic)
        {
            transform.Find("Bar/Ammo").gameObject.SetActive(false);
            remainingAmmo.gameObject.SetActive(false);
        }

        if (hide)
        {
            Hide();
        }
    }

    public void Init()
    {
        // set game ui panel
        gameUIHealthPanel = ship.networkPlayer.isLocalPlayer ?
            GameManager.instance.gameInstances.matchManager.gameUI.playerOneHealth : GameManager.instance.gameInstances.matchManager.gameUI.playerTwoHealth;
        // Redrawn so the newly linked panel starts full; before Init runs, gameUIHealthPanel is
        // null and only the bar is updated.
        UpdateHealth(1f);
    }

    // Update is called once per frame
    void Update () {

        // When this flag is set, the bar stays visible for switchOffThreshold seconds after the
        // last health or ammo update and then hides.
        if (disableOnInactivity)
        {
            if (Time.time - timeAtLastUpdate > switchOffThreshold)
            {


                container.SetActive(false);
            }
            else
            {
                container.SetActive(true);

            }
        }


        // The flag keeps a second blink coroutine from starting while one is already running.
        if (isHealthLow && isHealthBlinking == false)
        {
            StartCoroutine(BlinkHealth());
        }
    }

    IEnumerator BlinkHealth()
    {
        isHealthBlinking = true;
        while (isHealthLow)
        {
            Color target = remainingHealth.color;

            // Alpha follows cos(0.5 + 12.5 t), giving one cycle roughly every 0.5 s.
            target.a = Mathf.Cos(0.5f + 0.5f * Time.time * 25f);

            remainingHealth.color = target;
            yield return null;
        }
        // Once health is no longer low, the flag is cleared and full opacity is restored.
        isHealthBlinking = false;
        {
            Color target = remainingHealth.color;
            target.a = 1;
            remainingHealth.color = target;
        }
    }

    public void UpdateHealth(float pc)
    {
        // Health below 30% counts as low and makes Update start the blink.
        isHealthLow = pc < 0.3f;
        // The colour blends from red at 0 to green at 1; at 0.5 it is (0.5, 0.5, 0).
        remainingHealth.color = Color.Lerp(Color.red, Color.green, pc);

        timeAtLastUpdate = Time.time;

        remainingHealth.fillAmount = pc;

        if(gameUIHealthPanel != null)
        {
            gameUIHealthPanel.fillAmount = pc;
        }
    }

    public void UpdateAmmo(float pc)
    {
        isAmmoLow = pc < 0.25f;
        timeAtLastUpdate = Time.time;

        remainingAmmo.fillAmount = pc;
    }

    public void Hide()
    {
        container.SetActive(false);
    }
}

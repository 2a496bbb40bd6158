/*
 * Lets the player edit the display name stored in the player profile and in PlayerPrefs under
 * DisplayName. Start gives a first-time player a random guest name, and OnEnable reloads the field
 * from the profile. Confirm saves only non-empty text before closing, while escape closes without
 * saving.
 */
using UnityEngine;
using UnityEngine.UI;
public class NameSelectUI : MonoBehaviour {

    [SerializeField]
    InputField inputField;

    void Start()
    {


        if (GameManager.instance.playerProfile.displayName == string.Empty)
        {
            // assign a random display name
            string displayName = "guest" + Random.Range(0, 999);
            // Random.Range with ints excludes 999, so names run from guest0 to guest998, e.g.
            // guest42.
            inputField.text = displayName;

            GameManager.instance.playerProfile.displayName = displayName;
            PlayerPrefs.SetString("DisplayName", displayName);
        }
        else
        {
            inputField.text = GameManager.instance.playerProfile.displayName;
        }
    }

    private void OnEnable()
    {
        inputField.text = GameManager.instance.playerProfile.displayName;

        Singleton<UIHelper>.instance.OnEscape += Close;
    }

    private void OnDisable()
    {
        Singleton<UIHelper>.instance.OnEscape -= Close;
    }

    public void Confirm()
    {
        // display name cannot be empty
        if (inputField.text == string.Empty)
        {
            // Empty input is rejected with an error sound and a sideways shake, and the panel
            // stays open.
            AudioManager.instance.Play("Error");
            iTween.ShakePosition(inputField.gameObject, Vector3.right * 50f, 0.8f);
            return;
        }


        AudioManager.instance.Play("Accept");

        GameManager.instance.playerProfile.displayName = inputField.text;

        PlayerPrefs.SetString("DisplayName", inputField.text);

        // Close also plays the Back sound, so confirming plays Accept followed by Back.
        Close();
    }

    public void Close()
    {
        AudioManager.instance.Play("Back");
        gameObject.SetActive(false);
    }

    
}

/*
 * Handles the main menu buttons: each one plays a click sound, then opens a panel or loads a scene
 * by name. The sound and music toggles are images whose enabled state is the inverse of the
 * setting, so the image shows when the setting is off. Each toggle writes the new setting both to
 * the player profile and to PlayerPrefs. LAN play requires a network address and a non-empty
 * display name.
 */
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Analytics;
public class HomeUI : MonoBehaviour
{

    public Image SFXToggle, MusicToggle;
    public GameObject options;
    public GameObject EDITOR_TestGround;

    public DifficultySelectUI difficultySelectUI;

    [SerializeField]
    NameSelectUI nameSelectUI;

    void Start()
    {
        options.SetActive(false);
        
        // Toggle images mark the off state, so they start enabled only when the saved setting is
        // off.
        SFXToggle.enabled  = !GameManager.instance.playerProfile.isSFXEnabled;
        MusicToggle.enabled = !GameManager.instance.playerProfile.isMusicEnabled;

        AudioManager.instance.SetMusicClip(0);
    }

    public void LAN()
    {
        AudioManager.instance.Play("Click");
        
        // An address of all zeros is taken to mean there is no local network connection, and the
        // scene is not loaded.
        if (Network.player.ipAddress == "0.0.0.0")
        {
            // not connected to wifi
            Singleton<UIHelper>.instance.Notify("you must be connected to wifi");
            return;
        }

        // Without a display name the name selection panel opens instead, and the player has to
        // press LAN again afterwards.
        if(GameManager.instance.playerProfile.displayName == string.Empty)
        {
            nameSelectUI.gameObject.SetActive(true);
            return;
        }

        SceneManager.LoadScene("LANSetupAdvanced");
    }
    
    public void TestingGround()
    {
        SceneManager.LoadScene("TestGround");
        AudioManager.instance.Play("Click");
    }

    public void ToggleOptions()
    {
        AudioManager.instance.Play("Click");
        options.SetActive(!options.activeInHierarchy);
    }

    public void ToggleMusic()
    {
        AudioManager.instance.Play("Click");
        MusicToggle.enabled = !MusicToggle.enabled;
        AudioManager.instance.SetMusicActive(!MusicToggle.enabled);

        GameManager.instance.playerProfile.isMusicEnabled = !MusicToggle.enabled;

        // The saved value is 1 when music is on. A visible toggle image means off, so that case
        // stores 0.
        PlayerPrefs.SetInt("IsMusicEnabled", MusicToggle.enabled == true ? 0 : 1);
    }

    public void NameSelect()
    {
        AudioManager.instance.Play("Click");
        nameSelectUI.gameObject.SetActive(true);
    }

    public void ToggleSFX()
    {
        AudioManager.instance.Play("Click");
        SFXToggle.enabled = !SFXToggle.enabled;
        AudioManager.instance.SetSoundEffectsActive(!SFXToggle.enabled);

        GameManager.instance.playerProfile.isSFXEnabled = !SFXToggle.enabled;
        PlayerPrefs.SetInt("IsSFXEnabled", SFXToggle.enabled == true ? 0 : 1);
    }

    public void OnClickDifficultySelect()
    {
        AudioManager.instance.Play("Click");
        options.SetActive(false);
        difficultySelectUI.Activate();
    }

    public void RandomizeColor()
    {
        // Random.Range with ints excludes the upper bound, so any index of GameColors can be
        // picked.
        GameManager.instance.color = Colors.GameColors[Random.Range(0, Colors.GameColors.Length)];

        AudioManager.instance.Play("Click");
    }

    public void ShipSelect()
    {
        AudioManager.instance.Play("Click");
        SceneManager.LoadScene("ShipSelect");
    }

    public void ExerciseSelect()
    {
        AudioManager.instance.Play("Click");
        SceneManager.LoadScene("ExerciseSelect");
    }
}

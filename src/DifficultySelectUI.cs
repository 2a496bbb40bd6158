/*
 * Lets the player choose Normal or Hardcore difficulty and stores the choice both on the shared
 * PlayerProfile and in PlayerPrefs under Difficulty. After each change the two selection markers
 * and the difficulty icon are refreshed. While the component is enabled, the escape event closes
 * the panel with a back sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultySelectUI : MonoBehaviour
{
    [SerializeField] private UITweener mainPanel;
    [SerializeField] private Image normalSelected;
    [SerializeField] private Image hardcoreSelected;
    [SerializeField] private Image difficultyIcon;
    [SerializeField] private Sprite hardcoreIcon;
    [SerializeField] private Sprite normalIcon;
    private PlayerProfile playerProfile;

    /// <summary>
    /// OnEnable runs before Start, so playerProfile is already set when Start reads it.
    /// </summary>
    private void OnEnable()
    {
        playerProfile = GameManager.instance.playerProfile;
        UpdateSelectionButtons();
        UIHelper.instance.OnEscape += Deactivate;
    }

    private void OnDisable()
    {      
        UIHelper.instance.OnEscape -= Deactivate;
    }

    private void Start()
    {
        // A profile with no difficulty yet is set to Normal and saved, so one marker is shown from
        // the start.
        if (playerProfile.difficulty == PlayerProfile.Difficulty.None)
        {
            playerProfile.difficulty = PlayerProfile.Difficulty.Normal;
            PlayerPrefs.SetInt("Difficulty", (int)PlayerProfile.Difficulty.Normal);
            UpdateSelectionButtons();
        }
        // Any difficulty other than Normal shows the hardcore icon.
        difficultyIcon.sprite = GameManager.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal ? normalIcon : hardcoreIcon;
    }

    public void Activate()
    {
        mainPanel.gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        AudioManager.instance.Play("Back");
        mainPanel.gameObject.SetActive(false);
    }

    public void OnClickNormal()
    {
        PlayerPrefs.SetInt("Difficulty", (int)PlayerProfile.Difficulty.Normal);
        AudioManager.instance.Play("Accept");
        playerProfile.difficulty = PlayerProfile.Difficulty.Normal;
        UpdateSelectionButtons();
        difficultyIcon.sprite = GameManager.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal ? normalIcon : hardcoreIcon;
    }

    public void OnClickHardcore()
    {
        PlayerPrefs.SetInt("Difficulty", (int)PlayerProfile.Difficulty.Hardcore);
        playerProfile.difficulty = PlayerProfile.Difficulty.Hardcore;
        AudioManager.instance.Play("Accept");
        UpdateSelectionButtons();
        difficultyIcon.sprite = GameManager.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal ? normalIcon : hardcoreIcon;
    }

    /// <summary>
    /// Each marker is shown only for its own difficulty, so with None neither appears.
    /// </summary>
    private void UpdateSelectionButtons()
    {
        normalSelected.gameObject.SetActive(playerProfile.difficulty == PlayerProfile.Difficulty.Normal);
        hardcoreSelected.gameObject.SetActive(playerProfile.difficulty == PlayerProfile.Difficulty.Hardcore);
    }
}

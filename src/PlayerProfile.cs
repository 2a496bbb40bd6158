/*
 * Player progress and settings asset that loads its fields from PlayerPrefs and writes progress
 * back as exercises are cleared. Load must run before ClearedExercise, since it sizes the badge
 * array that ClearedExercise indexes by the GameManager's current exercise index, and both read
 * the exercise count from the GameManager singleton. Outside the editor, a device reporting an SDK
 * level below 23 gets bloom, color grading and grain turned off in the shared post-processing
 * profile.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.Analytics;

[System.Serializable]
[CreateAssetMenu(menuName = ("_Custom/PlayerProfile"))]
public class PlayerProfile : ScriptableObject
{
    public bool[] hardcoreBadges;
    public int maxUnlockedExercise;
    public int selectedShipIndex;
    public bool isSFXEnabled;
    public bool isMusicEnabled;
    public string displayName;
    public Difficulty difficulty;

    public PostProcessingProfile postProcessingProfile;

    public enum Difficulty
    {
        None,
        Normal,
        Hardcore
    }
    public void Load()
    {
        // The editor check short-circuits first, so the Android Java call in GetSDKInt is only
        // made on a device.
        if (!Application.isEditor && GetSDKInt() < 23)
        {
            postProcessingProfile.bloom.enabled = false;
            postProcessingProfile.colorGrading.enabled = false;
            postProcessingProfile.grain.enabled = false;
            Singleton<UIHelper>.instance.Notify("Some features are unsupported in your os at the moment. Upgrade to a newer version.");

        }
        // Missing integer keys read as 0, so a fresh profile starts at exercise 0, ship 0 and
        // difficulty None.
        maxUnlockedExercise = PlayerPrefs.GetInt("MaxUnlockedExerciseNormal");
        selectedShipIndex = PlayerPrefs.GetInt("SelectedShipIndex");

        difficulty = (Difficulty)PlayerPrefs.GetInt("Difficulty");

        displayName = PlayerPrefs.GetString("DisplayName");

        // Only the SFX key is checked, so a first run seeds both audio flags on and later stored
        // values are kept.
        if (!PlayerPrefs.HasKey("IsSFXEnabled"))
        {
            PlayerPrefs.SetInt("IsSFXEnabled", 1);
            PlayerPrefs.SetInt("IsMusicEnabled", 1);
        }

        isSFXEnabled = (PlayerPrefs.GetInt("IsSFXEnabled") == 1 ? true : false);
        isMusicEnabled = (PlayerPrefs.GetInt("IsMusicEnabled") == 1 ? true : false);

        // The badge array is sized from the exercise count when first created; a stored array from
        // a version with fewer exercises grows to the count, keeping its badges.
        if (PlayerPrefs.HasKey("HardcoreBadges"))
        {
            hardcoreBadges = PlayerPrefsX.GetBoolArray("HardcoreBadges");
            System.Array.Resize(ref hardcoreBadges, Mathf.Max(hardcoreBadges.Length, Singleton<GameManager>.instance.exercises.GetCount()));
        }
        else
        {
            hardcoreBadges = new bool[(Singleton<GameManager>.instance.exercises.GetCount())];
            PlayerPrefsX.SetBoolArray("HardcoreBadges", hardcoreBadges);
        }
    }

    public void ClearedExercise()
    {
        // Unlocking advances only when the cleared exercise is the highest unlocked one, so
        // replaying an earlier exercise changes nothing; analytics receives the 1-based level
        // number.
        if (Singleton<GameManager>.instance.currentExerciseIndex == maxUnlockedExercise)
        {
            Debug.Log("Level Complete event sent");
            AnalyticsEvent.LevelComplete(maxUnlockedExercise + 1);
            maxUnlockedExercise++;
            PlayerPrefs.SetInt("MaxUnlockedExerciseNormal", maxUnlockedExercise);
        }

        if (Singleton<GameManager>.instance.playerProfile.difficulty == Difficulty.Hardcore && !hardcoreBadges[Singleton<GameManager>.instance.currentExerciseIndex])
        {
            hardcoreBadges[Singleton<GameManager>.instance.currentExerciseIndex] = true;
            PlayerPrefsX.SetBoolArray("HardcoreBadges", hardcoreBadges);
        }

    }

    [ContextMenu("UnlockGame")]
    void UnlockGame()
    {
        maxUnlockedExercise = Singleton<GameManager>.instance.exercises.GetCount();
        PlayerPrefs.SetInt("MaxUnlockedExerciseNormal", maxUnlockedExercise);
    }

    [ContextMenu("ResetGame")]
    void ResetGame()
    {
        // Deletes every stored key but leaves this asset's in-memory fields as they are until the
        // next Load.
        PlayerPrefs.DeleteAll();
        Debug.Log("Game Reset!");
    }

    static int GetSDKInt()
    {
        using (AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return version.GetStatic<int>("SDK_INT");
        }
    }
}

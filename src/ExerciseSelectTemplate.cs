/*
 * One exercise button in the menu. Init compares its global index with the profile's highest
 * unlocked exercise and draws it as locked, passed or current. A click on an unlocked entry
 * records the exercise and loads the Exercise scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ExerciseSelectTemplate : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] Color disabledColor;
    [SerializeField] Text number;
    [SerializeField] Image outline;
    [SerializeField] GameObject hardcoreBadge;

    private int index, maxIndex;

    public void Init(int _index, int displayNumber)
    {
        index = _index;
        number.text = displayNumber.ToString();
        // The object name holds index plus one, and OnPointerClick parses it back, so renaming the
        // object changes which exercise opens.
        name = (index + 1).ToString();

        maxIndex = GameManager.instance.playerProfile.maxUnlockedExercise;

        // Locked entries turn off SetGlobalColor so that the fixed disabled color stays.
        if (index > maxIndex)
        {
            number.GetComponent<SetGlobalColor>().enabled = false;
            outline.GetComponent<SetGlobalColor>().enabled = false;
            number.color = disabledColor;
            outline.color = disabledColor;
        }
        else if(index < maxIndex)
        {
            number.GetComponent<SetGlobalColor>().enabled = true;
            outline.GetComponent<SetGlobalColor>().enabled = true;

            // Below the maximum the exercise counts as passed, and its hardcore badge shows when
            // the profile's flag at this index is set.
            if(GameManager.instance.playerProfile.hardcoreBadges[index])
            {
                hardcoreBadge.SetActive(true);
            }
        }
        else
        {
            number.GetComponent<SetGlobalColor>().enabled = true;
            outline.GetComponent<SetGlobalColor>().enabled = true;

            GameObject go = transform.Find("Image").gameObject;
            iTween.PunchScale(go, iTween.Hash("x", 0.7f, "y", 0.7f, "time", 0.8f, "looptype", iTween.LoopType.loop));
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(index > maxIndex)
        {          
            AudioManager.instance.Play("Error");     
            return;
        }

        GameManager.instance.currentExerciseIndex = int.Parse(gameObject.name) - 1;
        AudioManager.instance.Play("ScreenIntro");
        SceneManager.LoadScene("Exercise");
    }
}

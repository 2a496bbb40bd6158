/*
 * Builds the exercise menu at startup: one category panel per category in GameManager, each filled
 * under its GridLayout child with one entry per exercise.
 */
using UnityEngine;

public class AutoAddExercises : MonoBehaviour
{
    [SerializeField] private GameObject categoryTemplatePrefab;
    [SerializeField] private GameObject exerciseSelectTemplatePrefab;
    [SerializeField] private ExerciseUI exerciseUI;

    void Start()
    {
        // This counter runs across all categories, so each entry gets a global index. With
        // categories of 3 and 2 exercises, the fourth entry gets index 3 but displays 1.
        int exerciseIndex = 0;

        for (int i = 0; i < GameManager.instance.exercises.categories.Length; i++)
        {
            GameObject go = Instantiate(categoryTemplatePrefab, transform);

            Transform category = go.transform;
            Transform exercises = category.transform.Find("GridLayout");

            category.Find("Name").GetComponent<UnityEngine.UI.Text>().text = GameManager.instance.exercises.categories[i].name;

            for (int j = 0; j < GameManager.instance.exercises.categories[i].exercies.Length; j++)
            {
                GameObject exerciseEntry = Instantiate(exerciseSelectTemplatePrefab, exercises);
                exerciseEntry.GetComponent<ExerciseSelectTemplate>().Init(exerciseIndex, j + 1);

                exerciseIndex++;
            }
        }
    }
}

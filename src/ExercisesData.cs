/*
 * Asset listing exercises grouped into named categories, addressed by one flat index that runs
 * through every category in order. Each lookup walks the categories and their exercises in the
 * same nested order, counting until the counter meets the index. So GetExercise, GetCategory,
 * GetCategoryIndex and GetNumber agree for the same index, and GetCount gives the number of valid
 * indexes.
 */
using UnityEngine;

    [CreateAssetMenu(menuName = ("_Custom/Exercises"))]
public class ExercisesData : ScriptableObject
{
    public Category[] categories;

    public enum ExerciseType
    {
        None,
        Movement,
    }
    /// <summary>
    /// With categories of 3 and 2 exercises, indexes 0 to 2 fall in the first category and 3 and 4
    /// in the second. Index 4 therefore returns the second exercise of the second category, while
    /// any index below 0 or at or past the total returns null.
    /// </summary>
    public Exercise GetExercise(int index)
    {
        int tempIndex = 0;
        for (int i = 0; i < categories.Length; i++)
        {
            for (int e = 0; e < categories[i].exercies.Length; e++)
            {
                if (tempIndex == index)
                {
                    return categories[i].exercies[e];
                }
                tempIndex++;
            }
        }
        return null;

    }
    public string GetCategory(int index)
    {
        int tempIndex = 0;
        for (int i = 0; i < categories.Length; i++)
        {
            for (int e = 0; e < categories[i].exercies.Length; e++)
            {
                if (tempIndex == index)
                {
                    return categories[i].name;
                }
                tempIndex++;
            }
        }
        return null;
    }

    public int GetCategoryIndex(int index)
    {
        int tempIndex = 0;
        for (int i = 0; i < categories.Length; i++)
        {
            for (int e = 0; e < categories[i].exercies.Length; e++)
            {
                if (tempIndex == index)
                {
                    return i;
                }
                tempIndex++;
            }
        }
        // Returns -1, like GetNumber, when the index lies outside 0 to GetCount() - 1.
        return -1;
    }

    public int GetNumber(int index)
    {
        int tempIndex = 0;
        for (int i = 0; i < categories.Length; i++)
        {
            for (int e = 0; e < categories[i].exercies.Length; e++)
            {
                if (tempIndex == index)
                {
                    return e;
                }
                tempIndex++;
            }
        }
        return -1;
    }


    public int GetCount()
    {
        int tempIndex = 0;
        for (int i = 0; i < categories.Length; i++)
        {
            for (int e = 0; e < categories[i].exercies.Length; e++)
            {
                tempIndex++;

            }
        }
        return tempIndex;

    }


    [System.Serializable]
    public class Category
    {
        public string name;
        public Exercise[] exercies;
    }
    [System.Serializable]
    public class Exercise
    {
        public GameObject prefab;
        public Tutorial.Type tutorialType;
        public ExerciseType type;
    }
}

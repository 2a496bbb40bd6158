/*
 * Generic MonoBehaviour base that keeps one persistent instance of T across scene loads. The first
 * Awake finds an instance and keeps it, and any later Awake destroys its own game object.
 */
using UnityEngine;
public class Singleton<T> : MonoBehaviour where T :MonoBehaviour
{
    protected static T _instance;

    public static T instance { get { return _instance; } }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<T>();
            if (_instance == null)
            {
                Debug.LogError("An instance of " + typeof(T) + " is needed in the scene, but there is none.");
            }
            else
            {
                DontDestroyOnLoad(_instance.gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}

/*
 * When the scene is not networked, turns on each listed object at Start so objects that are
 * normally turned on by networking still appear offline.
 */
using UnityEngine;

public class Configuration : MonoBehaviour
{
    [SerializeField] GameObject[] forceActivateNetworkObjects;
    [SerializeField] bool isNetworked;

    void Start()
    {
        if (!isNetworked)
        {
            foreach (GameObject go in forceActivateNetworkObjects)
            {
                go.SetActive(true);
            }
        }
    }
}

/*
 * Asset pairing an arena type string with its prefab and preview sprite.
 */
using UnityEngine;

[CreateAssetMenu(menuName =("_Custom/Arena"))]
public class Arena :ScriptableObject{

    public string type;
    public GameObject prefab;
    public Sprite previewSprite;
} 

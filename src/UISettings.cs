/*
 * Asset holding one shared color and font for UI use.
 */
using UnityEngine;

[CreateAssetMenu(menuName =("_Custom/UISettings"))]
public class UISettings :ScriptableObject{

    public Color color;
    public Font font;
} 

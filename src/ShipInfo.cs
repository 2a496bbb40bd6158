/*
 * Asset describing one ship: its type, integer attack, health and speed stats, special attack and
 * info text, and sprites.
 */
using UnityEngine;

[CreateAssetMenu(menuName =("_Custom/ShipInfo"))]
public class ShipInfo :ScriptableObject{

    public string type;
    public int attack;
    public int health;
    public int speed;
    public string specialAttack;
    public string info;
    public Sprite specialAbilityIcon;

    public Sprite spriteX;
    public Sprite spriteY;
    public Sprite spriteZ;
} 

/*
 * Asset recording one match's setup: both players' names and ShipInfo picks, a Hardcore or Classic
 * mode, a BestOfFive or TimeAttack type, and the Arena.
 */
using UnityEngine;

[CreateAssetMenu(menuName = ("_Custom/MatchSettings"))]
public class MatchSettings : ScriptableObject
{
    public string playerOneName;
    public string playerTwoName;

    public ShipInfo playerOne;
    public ShipInfo playerTwo;

    public Mode mode;
    public Type type;

    public Arena arena;

    public enum Mode
    {
        Hardcore,
        Classic
    }

    public enum Type
    {
        BestOfFive,
        TimeAttack
    }
}

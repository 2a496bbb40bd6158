/*
 * Asset that holds a list of ShipInfo assets in one place.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName =("_Custom/ShipFleet"))]
public class ShipFleet :ScriptableObject{

    public List<ShipInfo> list;
} 

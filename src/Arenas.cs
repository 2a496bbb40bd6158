/*
 * Asset that holds a list of Arena assets in one place.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName =("_Custom/Arenas"))]
public class Arenas :ScriptableObject{

    public List<Arena> list;
} 

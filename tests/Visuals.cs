using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Builders for visual parts as their prefabs hold them: a ship's bars.</summary>
public static class Visuals
{
    /// <summary>The ship's bars: ShipUI/Bar/{Ammo, Remaining Ammo, Remaining Health}.</summary>
    public static ShipUI Bars(Transform ship, bool hide = false)
    {
        Transform bar = Boot.Obj("Bar", Boot.Obj("ShipUI", ship, true, typeof(RectTransform)).transform, true, typeof(RectTransform)).transform;
        foreach (string name in new[] { "Ammo", "Remaining Ammo", "Remaining Health" }) Boot.UIElement<Image>(name, bar);
        return bar.parent.gameObject.AddComponent<ShipUI>().Set("hide", hide);
    }
}

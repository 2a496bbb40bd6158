/*
 * Builds the selection screens' scenes in code for the tests. Each builder creates a canvas, adds
 * the screen's script, and wires in the child objects and prefabs that script reads, through Set.
 * ShipPanel creates named Text and Image children from slash-separated paths. Shown reads those
 * children back as one space-separated string for asserts. The builders are handed to Boot.Game as
 * scene setup actions.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Boot;

/// <summary>The selection screens' scenes and prefabs, with the objects and child names their scripts look up.</summary>
public static class Screens
{
    public static readonly string[] ShipView = { "Name", "ShipGraphicX", "ShipGraphicY", "ShipGraphicZ" };
    /// <summary>
    /// ShipStats adds the ability, info and stat fields to ShipView. Each stat value sits one level
    /// down, for example Speed Stat/Value.
    /// </summary>
    public static readonly string[] ShipStats = ShipView.Concat(new[] { "Special Ability", "Info", "Speed Stat/Value", "Attack Stat/Value", "Health Stat/Value" }).ToArray();

    /// <summary>
    /// Each builder makes its own root canvas with a RectTransform.
    /// </summary>
    static Transform Canvas() => Obj("Canvas", null, true, typeof(RectTransform)).transform;

    /// <summary>A panel with a Text or Image (the graphics) at each path; "A/B" makes A holding B.</summary>
    public static Transform ShipPanel(string name, Transform parent, string[] paths)
    {
        Transform panel = Obj(name, parent, true, typeof(RectTransform)).transform;
        foreach (string path in paths)
        {
            Transform at = panel;
            string[] parts = path.Split('/');
            // Intermediate parts are reused if they already exist and created otherwise. So Speed
            // Stat, Attack Stat and Health Stat are each made once, each with a Value under it.
            for (int i = 0; i < parts.Length - 1; i++) at = at.Find(parts[i]) ?? Obj(parts[i], at, true, typeof(RectTransform)).transform;
            // Only leaf names starting with ShipGraphic get an Image. Every other leaf gets a
            // Text.
            if (parts[^1].StartsWith("ShipGraphic")) UIElement<Image>(parts[^1], at); else UIElement<Text>(parts[^1], at);
        }
        return panel;
    }

    /// <summary>What a panel shows at the paths: texts and sprite names, space-separated.</summary>
    public static string Shown(Transform panel, string[] paths) => string.Join(" ", paths.Select(p =>
        panel.Find(p).GetComponent<Text>() is Text t ? t.text : panel.Find(p).GetComponent<Image>().sprite?.name));

    public static void ShipSelect()
    {
        Transform canvas = Canvas();
        // The stats panel covers only the ShipView fields. IsSelected is the marker the screen
        // toggles for the chosen ship.
        canvas.gameObject.AddComponent<ShipSelectUI>().Set("shipStats", ShipPanel("ShipStats", canvas, ShipView))
            .Set("isSelected", Obj("IsSelected", canvas, true, typeof(RectTransform)));
    }

    /// <summary>The two-player select screen; isLocal is the scene's setting.</summary>
    public static Action Select(bool isLocal) => () =>
    {
        // The returned action builds both player panels with the full stat list when the scene
        // loads. isLocal is fixed when Select is called.
        Transform canvas = Canvas();
        SelectUI ui = canvas.gameObject.AddComponent<SelectUI>();
        ui.isLocal = isLocal;
        ui.one = ShipPanel("PlayerOne", canvas, ShipStats).gameObject;
        ui.two = ShipPanel("PlayerTwo", canvas, ShipStats).gameObject;
    };

    public static void ExerciseSelect()
    {
        // Category prefab: a Name text plus a GridLayout that receives the exercise buttons.
        GameObject category = Host.Prefab(() =>
        {
            GameObject go = Obj("Category", null, true, typeof(RectTransform));
            UIElement<Text>("Name", go.transform);
            Obj("GridLayout", go.transform, true, typeof(RectTransform));
            return go;
        });
        // Exercise prefab: the number sits inside the image, and both number and outline carry
        // SetGlobalColor. Locked buttons use grey, and the hardcore badge starts hidden.
        GameObject exercise = Host.Prefab(() =>
        {
            GameObject go = Obj("ExerciseSelectTemplate", null, true, typeof(RectTransform));
            Image image = UIElement<Image>("Image", go.transform);
            Text number = UIElement<Text>("Number", image.transform);
            Image outline = UIElement<Image>("Outline", go.transform);
            number.gameObject.AddComponent<SetGlobalColor>();
            outline.gameObject.AddComponent<SetGlobalColor>();
            go.AddComponent<ExerciseSelectTemplate>().Set("disabledColor", Color.grey).Set("number", number).Set("outline", outline)
                .Set("hardcoreBadge", Obj("HardcoreBadge", go.transform, false, typeof(RectTransform)));
            return go;
        });
        Transform canvas = Canvas();
        ScrollRect scroll = UIElement<ScrollRect>("ScrollView", canvas);
        GameObject content = Obj("Content", scroll.transform, true, typeof(RectTransform));
        // The scroll view's content is the object AutoAddExercises fills with categories.
        scroll.content = (RectTransform)content.transform;
        ExerciseUI ui = canvas.gameObject.AddComponent<ExerciseUI>().Set("mode", UIElement<Text>("Mode", canvas)).Set("scrollRect", scroll);
        content.AddComponent<AutoAddExercises>().Set("categoryTemplatePrefab", category).Set("exerciseSelectTemplatePrefab", exercise).Set("exerciseUI", ui);
    }
}

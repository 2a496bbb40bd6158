/*
 * Covers the ship, two-player and exercise selection screens, each booted with only the scenes it
 * needs and built by the Screens builders. Assertions read panels back through Screens.Shown, so a
 * whole ship view compares as one string, such as Tank TankX TankY TankZ. These asserts fix the
 * fleet order as Striker, Tank, Scout at indices 0 to 2. Saved progress is written to PlayerPrefs
 * before Boot.Game so the screens load it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Screens;

public class SelectionTests : GameTest
{
    /// <summary>
    /// Two frames let the loaded scene start before it is queried.
    /// </summary>
    static void Open(string scene) { SceneManager.LoadScene(scene); Host.Frames(2); }

    [Fact]
    public void ShipSelectOpensOnTheSavedShipShakesWhileBrowsingAndSavesTheChoice()
    {
        // Index 1 is the Tank, so the screen opens on it with the selected marker showing.
        PlayerPrefs.SetInt("SelectedShipIndex", 1);
        Boot.Game(("ShipSelect", ShipSelect));
        Find<HomeUI>().ShipSelect();
        Host.Frames(2);
        ShipSelectUI ui = Find<ShipSelectUI>();
        Transform stats = (Transform)ui.Get("shipStats");
        GameObject marker = (GameObject)ui.Get("isSelected");
        Assert.Equal("ShipSelect", Scene);
        Assert.Equal("Tank TankX TankY TankZ", Shown(stats, ShipView));
        Assert.True(marker.activeSelf);

        Vector3 rest = stats.position;
        float most = 0;
        // Moving right plays Click and shakes the panel sideways by 1 to 25 units over five
        // frames. By 0.3 s the panel is back at rest with no tween left.
        ui.RightButton();
        Assert.True(Playing("Click"));
        for (int i = 0; i < 5; i++) { Host.Frames(1); most = Mathf.Max(most, Mathf.Abs(stats.position.x - rest.x)); Assert.Equal(rest.y, stats.position.y); }
        Assert.InRange(most, 1f, 25f);
        Host.Seconds(0.3f);
        Assert.Equal(rest, stats.position);
        Assert.Equal(0, iTween.Count(stats.gameObject));
        Assert.Equal("Scout ScoutX ScoutY ScoutZ", Shown(stats, ShipView));
        // Scout is shown but not yet chosen, so the marker hides.
        Assert.False(marker.activeSelf);

        // SelectShip saves index 2 and shows the marker. After that, the marker follows whether
        // the browsed ship is the saved one.
        ui.SelectShip();
        Assert.True(marker.activeSelf && Playing("ShipSelect"));
        Assert.Equal(2, PlayerPrefs.GetInt("SelectedShipIndex"));
        ui.LeftButton();
        Assert.False(marker.activeSelf);
        ui.RightButton();
        Assert.True(marker.activeSelf);

        // Escape goes Home. Reopening shows the saved Scout, and Back also returns Home.
        Host.PressKey(KeyCode.Escape);
        Host.Frames(2);
        Assert.Equal("Home", Scene);
        Find<HomeUI>().ShipSelect();
        Host.Frames(2);
        Assert.StartsWith("Scout", Shown((Transform)Find<ShipSelectUI>().Get("shipStats"), ShipView));
        Find<ShipSelectUI>().Back();
        Host.Frames(1);
        Assert.Equal("Home", Scene);
        NoErrors();
    }

    [Fact]
    public void BrowsingWrapsAtBothEndsOfTheFleet()
    {
        Boot.Game(("ShipSelect", ShipSelect), ("Select", Select(true)));
        Find<HomeUI>().ShipSelect();
        Host.Frames(2);
        ShipSelectUI ship = Find<ShipSelectUI>();
        Transform stats = (Transform)ship.Get("shipStats");
        // Left from index 0 wraps to the last ship, Scout, and right wraps back to Striker. Both
        // Select panels wrap the same way.
        ship.LeftButton();
        Assert.StartsWith("Scout", Shown(stats, ShipView));
        ship.RightButton();
        Assert.StartsWith("Striker", Shown(stats, ShipView));

        Open("Select");
        SelectUI ui = Find<SelectUI>();
        ui.oneLeftButtonClick();
        ui.twoLeftButtonClick();
        Assert.StartsWith("Scout", Shown(ui.one.transform, ShipView));
        Assert.StartsWith("Scout", Shown(ui.two.transform, ShipView));
        ui.oneRightButtonClick();
        ui.twoRightButtonClick();
        Assert.StartsWith("Striker", Shown(ui.one.transform, ShipView));
        Assert.StartsWith("Striker", Shown(ui.two.transform, ShipView));
        NoErrors();
    }

    [Fact]
    public void LocalSelectShowsBothShipsAndStartsTheGameWithThem()
    {
        Boot.Game(("Select", Select(true)), ("game", () => { }));
        Open("Select");
        SelectUI ui = Find<SelectUI>();
        // Full stat order: name, the three graphics, ability, info, then the speed, attack and
        // health values.
        string striker = "Striker StrikerX StrikerY StrikerZ charged shot balanced fighter 3 3 2";
        Assert.Equal(striker, Shown(ui.one.transform, ShipStats));
        Assert.Equal(striker, Shown(ui.two.transform, ShipStats));

        ui.twoRightButtonClick();
        Assert.Equal("Tank TankX TankY TankZ armour slow and tough 1 2 4", Shown(ui.two.transform, ShipStats));
        Assert.Equal(striker, Shown(ui.one.transform, ShipStats));
        // Two lefts from Striker go to Scout and then Tank. One right then brings player one to
        // Scout.
        ui.oneLeftButtonClick();
        ui.oneLeftButtonClick();
        Assert.StartsWith("Tank", Shown(ui.one.transform, ShipView));
        ui.oneRightButtonClick();
        Assert.Equal("Scout ScoutX ScoutY ScoutZ boost fast and fragile 5 1 1", Shown(ui.one.transform, ShipStats));

        // next loads the game scene with player one on fleet entry 2 and player two on entry 1.
        ui.next();
        Host.Frames(1);
        Assert.Equal("game", Scene);
        Assert.Same(Boot.Fleet.list[2], Boot.Match.playerOne);
        Assert.Same(Boot.Fleet.list[1], Boot.Match.playerTwo);

        Open("Select");
        // back returns Home from the select screen.
        Find<SelectUI>().back();
        Host.Frames(1);
        Assert.Equal("Home", Scene);
        NoErrors();
    }

    [Fact]
    public void OutsideLocalPlayPlayerTwoCannotBrowseAndOnlyPlayerOnesShipGoesToLANSetup()
    {
        Boot.Game(("Select", Select(false)), ("LANSetup", () => { }));
        Open("Select");
        SelectUI ui = Find<SelectUI>();
        // Outside local play, player two's buttons play nothing and the panel stays blank.
        ui.twoRightButtonClick();
        ui.twoLeftButtonClick();
        Assert.False(Playing("Click"));
        // Trim is needed because Shown joins the two empty texts with a space, giving a single
        // space.
        Assert.Equal("", Shown(ui.two.transform, new[] { "Name", "Attack Stat/Value" }).Trim());
        Assert.StartsWith("Striker", Shown(ui.one.transform, ShipView));

        ui.oneRightButtonClick();
        // Only player one's Tank goes into the match settings, and player two stays unset, before
        // LAN setup loads.
        ui.next();
        Host.Frames(1);
        Assert.Equal("LANSetup", Scene);
        Assert.Same(Boot.Fleet.list[1], Boot.Match.playerOne);
        Assert.Null(Boot.Match.playerTwo);
        NoErrors();
    }

    /// <summary>Each exercise button, category by category, in the order the screen lays them out.</summary>
    static ExerciseSelectTemplate[] Buttons() => Find<AutoAddExercises>().transform.Cast<Transform>()
        .SelectMany(c => c.Find("GridLayout").Cast<Transform>()).Select(t => t.GetComponent<ExerciseSelectTemplate>()).ToArray();

    /// <summary>
    /// Sends a synthetic click carrying the current EventSystem, as a pointer press would.
    /// </summary>
    static void Click(ExerciseSelectTemplate button) => button.OnPointerClick(new PointerEventData(EventSystem.current));

    /// <summary>
    /// Sets MaxUnlockedExerciseNormal to 3, difficulty to Hardcore, and a badge earned on the
    /// second exercise. Three frames let the list fill.
    /// </summary>
    static void SavedProgress()
    {
        PlayerPrefs.SetInt("MaxUnlockedExerciseNormal", 3);
        PlayerPrefs.SetInt("Difficulty", (int)PlayerProfile.Difficulty.Hardcore);
        PlayerPrefsX.SetBoolArray("HardcoreBadges", new[] { false, true, false, false, false });
        Boot.Game(("ExerciseSelect", ExerciseSelect), ("Exercise", () => { }));
        Find<HomeUI>().ExerciseSelect();
        Host.Frames(3);
    }

    [Fact]
    public void ExerciseSelectListsTheCategoriesAndOpensAnUnlockedExercise()
    {
        SavedProgress();
        Transform content = Find<AutoAddExercises>().transform;
        Assert.Equal(new[] { "movement", "weapons" }, content.Cast<Transform>().Select(c => c.Find("Name").GetComponent<Text>().text));
        ExerciseSelectTemplate[] buttons = Buttons();
        // Numbers restart in each category, 1–2 and then 1–3, while object names count across all
        // five buttons.
        Assert.Equal(new[] { "1", "2", "1", "2", "3" }, buttons.Select(b => ((Text)b.Get("number")).text));
        Assert.Equal(new[] { "1", "2", "3", "4", "5" }, buttons.Select(b => b.name));
        Assert.Equal(new[] { false, true, false, false, false }, buttons.Select(b => ((GameObject)b.Get("hardcoreBadge")).activeSelf));
        // With MaxUnlockedExerciseNormal at 3, buttons 0–3 are unlocked. Button 4 is locked, so
        // its SetGlobalColor is off and its number and outline turn grey.
        Text greyed = (Text)buttons[4].Get("number");
        Assert.False(greyed.GetComponent<SetGlobalColor>().enabled);
        Assert.Equal(Color.grey, greyed.color);
        Assert.Equal(Color.grey, ((Image)buttons[4].Get("outline")).color);
        Assert.All(buttons.Take(4), b => Assert.Equal(GameManager.instance.color, ((Text)b.Get("number")).color));

        ExerciseUI ui = Find<ExerciseUI>();
        ScrollRect scroll = (ScrollRect)ui.Get("scrollRect");
        // The mode label reads Hardcore, and scrolling starts disabled.
        Assert.Equal("Hardcore", ((Text)ui.Get("mode")).text);
        Assert.False(scroll.vertical);

        // Button 3's image pulses. In each of two rounds its uniform scale peaks between 1.3 and
        // 1.7 within 24 frames. Afterwards one tween remains, the other buttons stay at scale one,
        // and scrolling is enabled.
        Transform pulse = buttons[3].transform.Find("Image");
        for (int round = 0; round < 2; round++)
        {
            float most = 1;
            for (int i = 0; i < 24; i++) { Host.Frames(1); most = Mathf.Max(most, pulse.localScale.x); Assert.Equal(pulse.localScale.x, pulse.localScale.y); }
            Assert.InRange(most, 1.3f, 1.7f);
            Host.Seconds(1);
        }
        Assert.Equal(1, iTween.Count(pulse.gameObject));
        Assert.All(buttons.Where(b => b != buttons[3]), b => Assert.Equal(Vector3.one, b.transform.Find("Image").localScale));
        Assert.True(scroll.vertical);

        Host.PressKey(KeyCode.Escape);
        Host.Frames(2);
        Assert.Equal("Home", Scene);
        Find<HomeUI>().ExerciseSelect();
        Host.Frames(2);
        // Clicking the unlocked third button sets currentExerciseIndex to 2 and plays ScreenIntro.
        // The Exercise scene loads on the next frame.
        Click(Buttons()[2]);
        Assert.Equal(2, GameManager.instance.currentExerciseIndex);
        Assert.True(Playing("ScreenIntro"));
        Host.Frames(1);
        Assert.Equal("Exercise", Scene);
        NoErrors();
    }

    [Fact]
    public void ALockedExerciseOnlyPlaysError()
    {
        SavedProgress();
        // Clicking the locked button plays only Error: no intro, no scene change, and the index
        // stays at 0.
        Click(Buttons()[4]);
        Host.Frames(2);
        Assert.True(Playing("Error"));
        Assert.False(Playing("ScreenIntro"));
        Assert.Equal("ExerciseSelect", Scene);
        Assert.Equal(0, GameManager.instance.currentExerciseIndex);

        // Back returns Home from exercise select.
        Find<ExerciseUI>().Back();
        Host.Frames(1);
        Assert.Equal("Home", Scene);
        NoErrors();
    }
}

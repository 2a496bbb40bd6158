using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Boot;

/// <summary>The Exercise scene (TrainerUI with the objects it references and the child names it looks up,
/// the player's ship, PlayerController, Trainer), the Tutorial scene, and exercise prefabs for the game's list.</summary>
public static class Training
{
    /// <summary>Where an exercise prefab's ShipSpawnPoint sits; its targets and items are placed from it.</summary>
    public static readonly Vector2 Spawn = new Vector2(0, -40);

    static GameObject Panel(string name, Transform parent, bool active = true) => Obj(name, parent, active, typeof(RectTransform));

    /// <summary>The player's controller and ship (a momentum gun until something equips another).</summary>
    static SpaceShip Player()
    {
        Obj("PlayerController").AddComponent<PlayerController>().Set("isSinglePlayer", true);
        return Ships.Spawn(Ships.Ship(Ships.MomentumGun()), Vector3.zero);
    }

    /// <summary>The Exercise scene; more adds to it (drone spawner, environment, walls, camera), given the Trainer.</summary>
    public static Action ExerciseScene(Action<Trainer> more = null) => () =>
    {
        Transform canvas = Panel("Canvas", null).transform;
        Image timer = UIElement<Image>("Timer", canvas);
        UIElement<Text>("Count", timer.transform);
        GameObject popup = Panel("TutorialPopup", canvas), countDown = Panel("StartExerciseCountDown", canvas, false);
        UIElement<Text>("Title*", popup.transform);
        UIElement<Text>("Time", countDown.transform);
        GameObject dots = Panel("ExerciseProgress", canvas), intro = Panel("IntroScreen", canvas, false), bar = Panel("ProgressBar", canvas, false);
        for (int i = 0; i < 5; i++) UIElement<Image>("Dot", dots.transform);
        // Made before the Trainer: its Start (the popup's title, the hidden buttons) runs before the first exercise loads.
        TrainerUI ui = canvas.gameObject.AddComponent<TrainerUI>().Set("message", UIElement<Text>("Message", canvas)).Set("joystick", Panel("Joystick", canvas))
            .Set("boost", Panel("Boost", canvas)).Set("timer", timer.gameObject).Set("attack", Panel("Attack", canvas)).Set("startExerciseBtn", Panel("StartExercise", canvas))
            .Set("nextBtn", Panel("Next", canvas, false)).Set("pauseMenu", Panel("PauseMenu", canvas, false)).Set("startExerciseCountDown", countDown)
            .Set("exerciseProgress", dots).Set("nextExercisePanel", Panel("NextExercisePanel", canvas, false)).Set("progressBarFill", UIElement<Image>("Fill", bar.transform))
            .Set("introScreen", intro).Set("introScreenNumber", UIElement<Text>("Number", intro.transform)).Set("introScreenCategory", UIElement<Text>("Category", intro.transform))
            .Set("trainingEndScreen", Panel("TrainingEndScreen", canvas, false)).Set("tutorialPopup", popup);
        Trainer trainer = Obj("Trainer").AddComponent<Trainer>().Set("playerShip", Player()).Set("trainerUI", ui);
        more?.Invoke(trainer);
    };

    public static void TutorialScene()
    {
        Transform canvas = Panel("Canvas", null).transform;
        TutorialUI ui = canvas.gameObject.AddComponent<TutorialUI>().Set("message", UIElement<Text>("Message", canvas)).Set("actionButton", Panel("Attack", canvas));
        Obj("Tutorial").AddComponent<Tutorial>().Set("tutorialUI", ui).Set("playerShip", Player()).Set("assaultWeaponPrefab", Ships.LaserGun())
            .Set("gravityWeaponPrefab", Ships.GravityWeapon()).Set("plasmaMineLauncherPrefab", Ships.PlasmaMineLauncher());
    }

    static GameObject Prefab(string name, Vector2[] at, Action<GameObject> part) => Host.Prefab(() =>
    {
        GameObject go = Obj(name);
        Obj("ShipSpawnPoint", go.transform).transform.localPosition = Spawn;
        foreach (Vector2 p in at)
        {
            GameObject child = Obj(name + "Part", go.transform, true, typeof(SpriteRenderer));
            child.transform.localPosition = Spawn + p;
            part(child);
        }
        return go;
    });

    /// <summary>An AimExercise with a spinning target (radius 8) at each offset from the spawn point; no time limit.</summary>
    public static GameObject Aim(GameObject weapon, float pointsNormal, float pointsHardcore, params Vector2[] targets)
    {
        GameObject go = Prefab("AimExercise", targets, t =>
        {
            t.AddComponent<MyTween>();
            t.AddComponent<CircleCollider2D>().radius = 8;
            t.AddComponent<AimExerciseTarget>();
        });
        go.AddComponent<AimExercise>().Set("weaponPrefab", weapon).Set("pointsRequiredNormal", pointsNormal).Set("pointsRequiredHardcore", pointsHardcore);
        return go;
    }

    /// <summary>A PickupExercise with a blinking trigger item (radius 5) at each offset from the spawn point.</summary>
    public static GameObject Pickup(int secondsNormal, int secondsHardcore, params Vector2[] items)
    {
        GameObject go = Prefab("PickupExercise", items, item =>
        {
            CircleCollider2D c = item.AddComponent<CircleCollider2D>();
            c.radius = 5; c.isTrigger = true;
            item.AddComponent<Blink>().Set("blinkSpeed", 10f).Set("minAlpha", 0.2f).Set("maxAlpha", 1f).enabled = false;
            item.AddComponent<TutorialPickupItem>().Set("activeColor", Color.white).Set("inActiveColor", Color.grey);
        });
        go.AddComponent<PickupExercise>().Set("description", "fly through every checkpoint").Set("timeLimitNormal", secondsNormal).Set("timeLimitHardcore", secondsHardcore);
        return go;
    }

    /// <summary>Puts an exercise in the game's list at its flat index, in place of the placeholder.</summary>
    public static void Put(int index, GameObject prefab, Tutorial.Type tutorial = Tutorial.Type.None, ExercisesData.ExerciseType type = ExercisesData.ExerciseType.None)
    {
        ExercisesData.Exercise e = GameManager.instance.exercises.GetExercise(index);
        e.prefab = prefab; e.tutorialType = tutorial; e.type = type;
    }

    /// <summary>Opens an exercise the way the game does: the current index set, then "Exercise" loads; the
    /// frames until the exercise is made and started (it is set up 0.1 s later).</summary>
    public static void Play(int index)
    {
        GameManager.instance.currentExerciseIndex = index;
        SceneManager.LoadScene("Exercise");
        Host.Frames(3);
    }

    /// <summary>The stick held so the ship turns toward a point (stick up faces world +x).</summary>
    public static void Toward(SpaceShip ship, Vector3 at)
    {
        Vector3 d = (at - ship.transform.position).normalized;
        Ships.Stick(-d.y, d.x);
    }
}

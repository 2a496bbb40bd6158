using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Msg = UnityEngine.Networking.NetworkSystem.StringMessage;

/// <summary>
/// The LAN duel as the game holds it: the play scene (NetworkGame, MatchManager with its countdown,
/// ItemSpawner with its spawn points and the six Powerups, GameUI with its panels, PlayerController),
/// the game player prefab (the ship with NetworkPlayer, NetworkTransform and its ShipUI bars, 20
/// health: two laser hits), and the way there from the lobby with the other phone ("Bob", a Tank).
/// </summary>
public static class Duel
{
    /// <summary>The power-ups in the order of Powerup's types.</summary>
    public static readonly string[] Kinds = { "FireRate", "Damage", "Armour", "Invulnerability", "Invisibility", "Speed" };
    public static readonly Vector3[] Points = { new Vector3(-100, 0), new Vector3(0, 0) };

    public static GameObject Player()
    {
        GameObject prefab = Ships.Ship(Ships.LaserGun(), ship =>
        {
            ship.AddComponent<NetworkIdentity>(); ship.AddComponent<NetworkTransform>(); ship.AddComponent<NetworkPlayer>();
            Visuals.Bars(ship.transform);
        });
        prefab.GetComponent<SpaceShip>().Set("maxHealth", 20f);
        return prefab;
    }

    /// <summary>The play scene; power-ups come every 2 to 3 s to the spawn points (default Points) and last 6 s.</summary>
    public static void Scene(Vector3[] points = null)
    {
        NetworkGame game = Boot.Obj("NetworkGame").AddComponent<NetworkGame>();
        Boot.Obj("PlayerController").AddComponent<PlayerController>();
        GameObject vfx = Ships.Effect("PowerupVFX", true);
        vfx.AddComponent<NetworkIdentity>(); vfx.AddComponent<AttachToClosestTarget>();
        Transform holder = Boot.Obj("Powerups").transform;
        Type type = typeof(Powerup).GetNestedType("Type", BindingFlags.NonPublic);
        Powerup[] powerups = Kinds.Select((kind, i) =>
        {
            GameObject p = Boot.Obj(kind, holder, true, typeof(NetworkIdentity));
            CircleCollider2D trigger = p.AddComponent<CircleCollider2D>();
            trigger.radius = 8; trigger.isTrigger = true;
            SpriteRenderer sr = Boot.Obj("GFX", p.transform).AddComponent<SpriteRenderer>();
            sr.sprite = Boot.Blank(kind + "Icon"); sr.color = Color.HSVToRGB(i / 6f, 1, 1);
            return p.AddComponent<Powerup>().Set("vfx", vfx).Set("duration", 6f).Set("type", Enum.ToObject(type, i));
        }).ToArray();
        ItemSpawner spawner = Boot.Obj("ItemSpawner", null, true, typeof(NetworkIdentity)).AddComponent<ItemSpawner>()
            .Set("spawnPoints", (points ?? Points).Select(at => { Transform t = Boot.Obj("SpawnPoint").transform; t.position = at; return t; }).ToArray())
            .Set("powerups", powerups).Set("spawnVFX", Ships.Effect("SpawnVFX", true)).Set("minMaxDuration", new Vector2(2, 3));

        Transform canvas = Boot.Obj("Canvas", null, true, typeof(RectTransform)).transform;
        Text AddText(string name, GameObject parent) => Boot.UIElement<Text>(name, parent.transform);
        GameObject Panel(string name, bool active = false) => Boot.Obj(name, canvas, active, typeof(RectTransform));
        // GameUI's Start finds the texts of the round screen and the power-up notice: both start active.
        GameObject round = Panel("RoundStartScreen", true), results = Panel("ResultScreen"), info = Panel("PowerupInfo", true), countDown = Panel("CountDown");
        AddText("Text", round); AddText("Number", countDown);
        Boot.UIElement<Image>("Icon", info.transform); AddText("Text", info);
        UITweener notice = info.AddComponent<UITweener>();
        notice.disableSettings = new[] { new UITweener.TweenSettings { type = UITweener.TweenType.ScaleTo, time = 1 } };
        ResultScreenUI resultUI = results.AddComponent<ResultScreenUI>().Set("rematchButton", Panel("Rematch", true));
        foreach (string f in new[] { "oneScore", "oneName", "twoScore", "twoName", "statusText", "resultText" }) resultUI.Set(f, AddText(f, results));
        GameUI ui = canvas.gameObject.AddComponent<GameUI>().Set("roundStartScreen", round).Set("itemSpawner", spawner).Set("powerupInfo", notice);
        ui.oneScore = AddText("OneScore", canvas.gameObject); ui.twoScore = AddText("TwoScore", canvas.gameObject);
        ui.p1Name = AddText("P1Name", canvas.gameObject); ui.p2Name = AddText("P2Name", canvas.gameObject); ui.newsText = AddText("News", canvas.gameObject);
        ui.resultScreenUI = resultUI; ui.highLatencyWarning = Panel("HighLatency");
        ui.playerOneHealth = Boot.UIElement<Image>("P1Health", canvas); ui.playerTwoHealth = Boot.UIElement<Image>("P2Health", canvas);

        MatchManager match = Boot.Obj("MatchManager", null, true, typeof(NetworkIdentity)).AddComponent<MatchManager>().Set("itemSpawner", spawner).Set("networkGame", game);
        match.countDown = countDown; match.gameUI = ui;
    }

    /// <summary>Goes to the LAN screen as "Ace" (a Striker) with this play scene; this phone hosts
    /// (challenges, Bob joins) or joins Bob's challenge; both ready and the play scene loads.</summary>
    public static void Start(bool host = true, Action scene = null)
    {
        Lan.Start("Ace", scene ?? (() => Scene()), Player);
        if (host)
        {
            Lan.UI.OnClickChallangeBtn();
            OtherPhone.Join();
            OtherPhone.Send(48, new Msg("Tank:Bob"));
        }
        else
        {
            OtherPhone.Host();
            OtherPhone.Broadcast("spacearenaBob");
            Host.Frames(1);
            Lan.Click(Lan.Rows[0]);
            Host.Frames(1);
            OtherPhone.Send(49, new Msg("Tank:Bob"));
        }
        OtherPhone.Ready();
        Host.Until(() => Match != null, 3);
        Host.Frames(1);
    }

    /// <summary>Once the controls are free, this phone's ship shoots the opponent's until it blows up.</summary>
    public static void Shoot()
    {
        Host.Until(() => Free);
        for (int i = 0; i < 9 && Them.isActive; i++) { Ships.Tap(); Host.Seconds(1); }
    }

    public static MatchManager Match => GameManager.instance.gameInstances.matchManager;
    public static GameUI UI => Match.gameUI;
    public static SpaceShip Me => GameManager.instance.gameInstances.playerOneShip;
    public static SpaceShip Them => GameManager.instance.gameInstances.playerTwoShip;
    public static bool Free => GameManager.instance.gameInstances.playerController.isActive;
    /// <summary>A text of the result screen (oneScore, oneName, twoScore, twoName, statusText, resultText).</summary>
    public static string Result(string field) => ((Text)UI.resultScreenUI.Get(field)).text;
    public static GameObject RematchButton => (GameObject)UI.resultScreenUI.Get("rematchButton");
    public static string RoundText => ((GameObject)UI.Get("roundStartScreen")).GetComponentInChildren<Text>().text;
    public static bool Results => UI.resultScreenUI.gameObject.activeSelf;
    public static Powerup[] Powerups => UnityEngine.Object.FindObjectsOfType<Powerup>();
}

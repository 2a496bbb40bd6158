/*
 * Plays two-phone duels on one test host: Duel.Start brings up a match with this phone hosting or
 * joined, and OtherPhone stands for the other phone, whose commands, RPCs, synced fields, leaving
 * and round-trip time the tests set directly. Me and Them are the two ships, and the static
 * helpers read the match through Duel's UI, round text and result screen. The tests follow a match
 * through its count-in, damage, scoring, results and rematches, disconnects and latency warnings,
 * then the power-ups, whose effects On maps to ship modifiers, and last the single-player test
 * ground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static ShipTests;
using static Duel;

public class DuelTests : GameTest
{
    static Powerup[] Ready => Powerups.Where(p => p.isReadyToUse).ToArray();
    static Powerup Kind(string name) => Powerups.Single(p => p.name == name);
    static GameObject Gfx(SpaceShip ship) => ship.transform.Find("GFX").gameObject;
    static string Score => UI.oneScore.text + "-" + UI.twoScore.text;
    /// <summary>
    /// Per power-up name, the ship state its effect sets: fire rate doubled, attack times 4, damage
    /// taken halved by Armour or zeroed by Invulnerability, invisibility, speed doubled.
    /// </summary>
    static readonly Dictionary<string, Func<SpaceShip, bool>> On = new Dictionary<string, Func<SpaceShip, bool>> {
        ["FireRate"] = s => s.fireRateModifier == 2, ["Damage"] = s => s.attackModifier == 4, ["Armour"] = s => s.damageModifier == 0.5f,
        ["Invulnerability"] = s => s.damageModifier == 0, ["Invisibility"] = s => s.isInvisible, ["Speed"] = s => s.speedModifier == 2 };
    /// <summary>
    /// No effect on; damageModifier 1 also rules out any other change to damage taken.
    /// </summary>
    static bool Plain(SpaceShip s) => !On.Values.Any(on => on(s)) && s.damageModifier == 1;

    [Fact]
    public void BothShipsRegisterAndRoundOneStartsOneAndAHalfSecondsLater()
    {
        Duel.Start();
        // This phone hosts: its player is local and the server, and the other phone's player is
        // not local here.
        Assert.True(Me.networkPlayer.isLocalPlayer && Me.networkPlayer.isServer && !Them.networkPlayer.isLocalPlayer);
        Assert.Same(OtherPhone.Player, Them.gameObject);
        Assert.False(AudioManager.instance.musicSource.isPlaying);
        Assert.Equal("", Lan.Manager.lobbyScene);
        Host.Seconds(1.4f);
        // At 1.4 s nothing plays; by 1.6 s the hum and screen intro have started and round 1
        // shows.
        Assert.False(Playing("Hum") || Playing("ScreenIntro"));
        Host.Seconds(0.2f);
        Assert.True(Playing("Hum") && Playing("ScreenIntro"));
        Assert.Equal("round 1", RoundText);

        // The news line runs down 60 a second and comes back from the top past its width (100).
        RectTransform news = UI.newsText.rectTransform;
        Assert.StartsWith("Support the game", UI.newsText.text);
        Assert.InRange(news.anchoredPosition.y, -100, -90);
        Host.Seconds(0.2f);
        // 0.2 s at 60 a second is 12 down, which carries it past -100 and round to just under 100.
        Assert.InRange(news.anchoredPosition.y, 90, 100);
        NoErrors();
    }

    [Fact]
    public void AThirdShipQuitsToHome()
    {
        // A third ship at (0, 300) besides the two players.
        Duel.Start(scene: () => { Duel.Scene(); Ships.Spawn(Ships.Ship(Ships.LaserGun()), new Vector3(0, 300)); });
        Host.Seconds(1.6f);
        // The extra ship brings the KillSwitch error, a return Home and the connection shut down.
        Assert.Contains("Error: KillSwitch", Host.Logs);
        Assert.Equal("Home", Scene);
        Assert.False(NetworkServer.active || OtherPhone.Connected);
        NoErrors();
    }

    [Fact]
    public void RoundsCountDownAndTheFirstToTwoWins()
    {
        Duel.Start();
        Host.Until(() => RoundText == "round 1");
        GameObject screen = (GameObject)UI.Get("roundStartScreen"), count = Match.countDown;
        // The round start screen runs two iTweens.
        Assert.Equal(2, iTween.Count(screen));
        Assert.Equal(("Ace", "Bob"), (UI.p1Name.text, UI.p2Name.text));
        // The host's ship starts at (-160, 0) facing right, the other at (180, 0) facing left.
        Assert.True(Me.transform.position == new Vector3(-160, 0) && Near(Vector2.right, Me.transform.up) && Me.isActive);
        Assert.True(Them.transform.position == new Vector3(180, 0) && Near(Vector2.left, Them.transform.up) && Them.isActive);
        var beats = new List<string>();
        // Samples the count-in at 2.7 s and then every 0.4 s, taking the countdown's text or, once
        // it is hidden, Free.
        for (int i = 0; i < 4; i++) { Host.Seconds(i == 0 ? 2.7f : 0.4f); beats.Add(count.activeSelf ? count.GetComponentInChildren<Text>().text : Free + ""); }
        Assert.Equal(new[] { "3", "2", "1", "True" }, beats);
        Assert.Equal(Vector3.zero, screen.transform.localScale);

        // Damage writes the synced health; both health panels follow their ship.
        Color colour = GameManager.instance.color;
        // One tap takes the other ship from 20 to 10 health, a half bar.
        Ships.Tap();
        Host.Seconds(1);
        Assert.Equal(10, Them.networkPlayer.health);
        Assert.Equal(0.5f, UI.playerTwoHealth.fillAmount);
        Shoot();
        // The round's end stops play, turns the colour green for this phone's win and slows time.
        Assert.True(!Free && GameManager.instance.color == Color.green && Time.timeScale < 1);
        Assert.Equal("1-0", Score);
        Host.Until(() => RoundText == "round 2");
        // Round 2 restores normal time and the previous colour.
        Assert.True(Time.timeScale == 1 && GameManager.instance.color == colour);

        // The opponent's attack input comes as its Command.
        Host.Until(() => Free);
        Assert.True(OtherPhone.Command("CmdSetAttackInput", SpaceShip.AttackInput.Down));
        // The opponent's fire lowers this ship's health; the corner bar and the ship's own bar
        // both show half at 10.
        Host.Until(() => Me.networkPlayer.health < 20);
        Assert.True(UI.playerOneHealth.fillAmount == 0.5f && Me.GetComponentInChildren<ShipUI>().transform.Find("Bar/Remaining Health").GetComponent<Image>().fillAmount == 0.5f);
        Host.Until(() => !Me.isActive);
        OtherPhone.Command("CmdSetAttackInput", SpaceShip.AttackInput.None);
        // Losing the round turns the colour red and evens the score.
        Assert.True(GameManager.instance.color == Color.red && Score == "1-1");
        Host.Until(() => RoundText == "final round");
        Shoot();
        Host.Until(() => Results);
        // Result reads each named field of the result screen.
        Assert.Equal(new[] { "Ace", "Bob", "2", "1", "victory", "connected" }, new[] { "oneName", "twoName", "oneScore", "twoScore", "resultText", "statusText" }.Select(Result));
        Assert.True(RematchButton.activeSelf && Playing("ExerciseCleared"));
        NoErrors();
    }

    [Fact]
    public void ARematchStartsOnceBothSidesAsk()
    {
        Duel.Start();
        Shoot(); Shoot();
        Host.Until(() => Results);
        NetworkGame game = GameManager.instance.gameInstances.networkGame;
        UI.resultScreenUI.Rematch();
        UI.resultScreenUI.Rematch();   // a second request from this side changes nothing
        // The host is marked ready, the button hides and the click plays, while the results stay
        // up.
        Assert.True(Results && !RematchButton.activeSelf && game.hostReadyForRematch && Playing("Click"));
        Assert.Equal("waiting for opponent", Result("statusText"));

        OtherPhone.Command("CmdRematchRequest");
        // The other phone's request starts the new match at once: results closed, both ready flags
        // cleared, no Accept sound.
        Assert.False(Results || game.hostReadyForRematch || game.remoteClientReadyForRematch || Playing("Accept"));
        Assert.True(RematchButton.activeSelf && Score == "0-0");
        Host.Frames(1);
        Assert.Equal("round 1", RoundText);
        NoErrors();
    }

    [Fact]
    public void TheOpponentLeavingStopsTheRematchOrQuitsTheMatch()
    {
        Duel.Start();
        Shoot(); Shoot();
        Host.Until(() => Results);
        OtherPhone.Leave();
        // Leaving after the results plays the error sound, hides the rematch button and marks the
        // status disconnected.
        Assert.True(Playing("Error") && !RematchButton.activeSelf);
        Assert.Equal("disconnected", Result("statusText"));
        Host.Frames(1);
        // The next frame is in Lan.Play and the other ship is gone.
        Assert.True(Scene == Lan.Play && Them == null);
        UI.Back();
        Host.Frames(1);
        // Back from there returns Home with its sound and stops the server.
        Assert.True(Scene == "Home" && Playing("Back") && !NetworkServer.active);

        // Mid-round, hosting or joined (leaving as the client's latency check wakes): the notice and Home.
        foreach (bool host in new[] { true, false })
        {
            Duel.Start(host);
            Host.Until(() => Free);
            Host.Frames(18);
            OtherPhone.Leave();
            // A leave mid-round shows the connection-lost notice and goes Home a frame later,
            // hosting or joined.
            Assert.Equal("connection lost", ((GameObject)UIHelper.instance.Get("notify")).GetComponentInChildren<Text>().text);
            Host.Frames(1);
            Assert.Equal("Home", Scene);
        }
        NoErrors();
    }

    [Fact]
    public void HighLatencyWarnsOnBothPhonesForAboutFourSeconds()
    {
        Duel.Start();
        // The other phone's warning command shows the warning here: still on at 3.5 s, off by 4.2
        // s.
        OtherPhone.Command("CmdSetHighLatencyWarning", true);
        Host.Seconds(3.5f);
        Assert.True(UI.highLatencyWarning.activeSelf);
        Host.Seconds(0.7f);
        Assert.False(UI.highLatencyWarning.activeSelf);

        // A client measures: one slow reading is a spike; two, 2 s apart, show the warning.
        Duel.Start(host: false);
        // A joined phone measures the round trip itself; 150 counts as slow, 60 as normal.
        OtherPhone.Rtt = 150;
        Host.Seconds(1.5f);
        OtherPhone.Rtt = 60;
        Host.Seconds(3);
        // 1.5 s slow then 3 s normal is one slow reading: no warning.
        Assert.False(UI.highLatencyWarning.activeSelf);
        OtherPhone.Rtt = 150;
        // Staying slow gives a second reading and the warning within 3 s.
        Assert.True(Host.Until(() => UI.highLatencyWarning.activeSelf, 3));
        OtherPhone.Rtt = 60;
        Host.Seconds(2.5f);
        // Once shown, the warning lasts over 2.5 s after the return to 60 and is gone 1 s later.
        Assert.True(UI.highLatencyWarning.activeSelf);
        Host.Seconds(1);
        Assert.False(UI.highLatencyWarning.activeSelf);
        NoErrors();
    }

    [Fact]
    public void OnAJoiningPhoneTheHostDrivesRoundsHealthKnockbackAndRematch()
    {
        Duel.Start(host: false);
        NetworkPlayer mine = Me.networkPlayer;
        // Joined: neither player object is the server here.
        Assert.True(mine.isLocalPlayer && !mine.isServer && !Them.networkPlayer.isServer);
        Assert.Same(OtherPhone.Player, Them.gameObject);
        Host.Seconds(1.6f);
        Assert.True(Playing("Hum"));
        // The round starts only when the host's RPC arrives.
        OtherPhone.Rpc(Match, "RpcStartRound");
        Host.Frames(1);
        // The joined phone's own ship takes the right-hand place, (180, 0), facing left.
        Assert.True(RoundText == "round 1" && Me.transform.position == new Vector3(180, 0) && Near(Vector2.left, Me.transform.up));
        Host.Until(() => Free);

        OtherPhone.Sync(mine, "health", 10f);
        // The host writes this ship's health; the bar follows at half for 10.
        Assert.True(mine.health == 10 && UI.playerOneHealth.fillAmount == 0.5f);
        // Its attack input goes as a Command; its shots only show here, the host deals the damage.
        Ships.Press();
        // The press shows here as a held input and one laser.
        Assert.True(Me.attackInput == SpaceShip.AttackInput.Hold && FindAll<Laser>().Length == 1);
        Ships.Release();
        Host.Seconds(1);
        // The opponent keeps its 20 health, since this phone deals no damage.
        Assert.Equal(20, Them.networkPlayer.health);
        OtherPhone.Rpc(mine, "RpcApplyKnockback", 64000f, Vector3.up);
        Host.Frames(1);
        // The host's knockback, 64000 upward, gives an upward velocity above 100 and stops the
        // ship's own movement.
        Assert.True(Me.GetVelocity().y > 100 && Me.stopMovement);

        // Its scores mirror the host's: the host's ship one blown up is this phone's point.
        OtherPhone.Rpc(Match, "RpcEndRound", true);
        Assert.True(Score == "1-0" && GameManager.instance.color == Color.green);
        Host.Seconds(3.2f);
        OtherPhone.Rpc(Match, "RpcGameOver");
        // Game over from the host opens the results as a victory.
        Assert.True(Results && Result("resultText") == "victory");
        OtherPhone.Rpc(Them.networkPlayer, "RpcRematchRequest");
        OtherPhone.Rpc(Them.networkPlayer, "RpcRematchRequest");
        // Two opponent requests leave the results up with the Accept sound and the request shown.
        Assert.True(Results && Playing("Accept") && Result("statusText") == "opponent wants a rematch");
        UI.resultScreenUI.Rematch();
        // Accepting here starts the new match at once.
        Assert.True(!Results && Score == "0-0");
        NoErrors();
    }

    [Fact]
    public void PowerupsComeInTurnToFreeSpawnPointsAndLastTheirTime()
    {
        Duel.Start();
        // The ships appear on the power-ups waiting off the field: none is ready, none is taken.
        Host.Frames(2);
        // Two frames in, the ships sit on the waiting power-ups yet neither has an effect, as none
        // is ready.
        Assert.True(Plain(Me) && Plain(Them));
        Host.Until(() => RoundText == "round 1");
        float start = Time.time;
        // The first power-up is ready 2 to 3 s after round 1 shows, at a spawn point, with the
        // spawn effect in the same place.
        Assert.True(Host.Until(() => Ready.Length == 1, 3));
        Powerup first = Ready[0];
        Assert.InRange(Time.time - start, 2, 3);
        Assert.Contains(first.transform.position, Points);
        Assert.Equal(first.transform.position, GameObject.Find("SpawnVFX(Clone)").transform.position);
        Host.Until(() => Ready.Length == 2);
        Powerup second = Ready.Single(p => p != first);
        // The second is another kind at the other point.
        Assert.True(second.name != first.name && second.transform.position != first.transform.position);
        Host.Seconds(3.1f);   // every point taken: nothing comes
        Assert.True(Ready.Length == 2 && GameObject.Find("SpawnVFX(Clone)") == null);

        Ships.Stick(0, 1);   // straight through both points
        Host.Until(() => !first.isReadyToUse);
        float picked = Time.time;
        // Picking it up turns its effect on.
        Assert.True(On[first.name](Me));
        Host.Until(() => Ready.Length == 0, 2);
        Ships.Stick(0, 0);
        Host.Until(() => !On[first.name](Me));
        // The effect lasts 6 s, to a tenth of a second.
        Assert.Equal(6, Time.time - picked, 1);
        Host.Until(() => Ready.Length == 1);
        // The next one comes no sooner than 4 s after the pickup.
        Assert.True(Time.time - picked >= 4);
        NoErrors();
    }

    // The server puts the power-up down on the ship, as its spawner does at a spawn point.
    static void Take(string kind, SpaceShip ship)
    {
        Kind(kind).CallRpcActivate(ship.transform.position);
        // Two frames let the activation reach the ship before the checks.
        Host.Frames(2);
        Assert.True(On[kind](ship) && !Kind(kind).isReadyToUse);
    }

    [Fact]
    public void ATouchedPowerupGivesItsEffectUntilItEndsOrTheRoundDoes()
    {
        // No spawn points, so every power-up here is activated by the test.
        Duel.Start(scene: () => Duel.Scene(new Vector3[0]));
        Host.Until(() => Free);
        AudioSource sfx = AudioManager.instance.GetSoundSource("PowerupActivate");
        Text notice = ((UITweener)UI.Get("powerupInfo")).GetComponentInChildren<Text>();
        Take("Invisibility", Them);
        // The opponent's pickup hides its graphics, plays the activate sound at pitch 0.5 and
        // shows no notice here.
        Assert.True(!Gfx(Them).activeSelf && sfx.isPlaying && sfx.pitch == 0.5f && notice.text == "");
        foreach (string kind in new[] { "FireRate", "Damage", "Speed" }) Take(kind, Me);
        // This phone's own pickups play it at pitch 1.
        Assert.Equal(1, sfx.pitch);
        // One AttachToClosestTarget under the GFX per active effect: three on this ship, one,
        // counting inactive ones, on the other.
        Assert.Equal(3, Gfx(Me).GetComponentsInChildren<AttachToClosestTarget>().Length);
        Assert.Single(Gfx(Them).GetComponentsInChildren<AttachToClosestTarget>(true));
        // The notice shows the first kind taken, in its sprite's colour.
        Assert.True(notice.text == "FireRate" && notice.color == Kind("FireRate").sr.color);

        // One already on: the power-up stays on the field.
        Ships.Stick(0, 1);
        Host.Seconds(0.4f);
        Ships.Stick(0, 0);
        Kind("FireRate").CallRpcActivate(Me.transform.position);
        Host.Frames(2);
        // FireRate is already on, so this one stays ready on the field.
        Assert.True(Kind("FireRate").isReadyToUse);
        // The notices come one at a time: 2 s, then 1 s fading.
        Host.Seconds(1.7f);
        // Past 2 s the FireRate notice is fading, its panel scaled below 1.
        Assert.True(notice.transform.parent.localScale.x < 1 && notice.text == "FireRate");
        Host.Seconds(1.2f);
        Assert.Equal("Damage", notice.text);

        // A round's end takes every effect off; the next start clears the field.
        Ships.Tap();
        // With Damage on, the tap ended round 1.
        Host.Until(() => RoundText == "round 2");
        // Round 2 opens with no effect and no attachment left, and the FireRate that stayed on the
        // field cleared away.
        Assert.True(Plain(Me) && Plain(Them) && !Kind("FireRate").isReadyToUse);
        Assert.Empty(FindAll<AttachToClosestTarget>());
        Host.Until(() => Free);
        foreach (string kind in new[] { "Armour", "Invulnerability", "Invisibility" }) Take(kind, Me);
        // Armour again would only weaken the invulnerability: it stays on the field.
        Kind("Armour").CallRpcActivate(Me.transform.position);
        Host.Frames(2);
        Assert.True(Kind("Armour").isReadyToUse && On["Invulnerability"](Me));
        // Invisible to its own phone, the ship keeps its graphics and draws every sprite at alpha
        // 0.25.
        Assert.True(Gfx(Me).activeSelf && Me.spriteHolder.GetComponentsInChildren<SpriteRenderer>().All(r => r.color.a == 0.25f));
        // Every kind on the field, off the points, while points are free: the spawner waits.
        foreach (Powerup p in Powerups) p.CallRpcActivate(new Vector3(300, 300));
        // All six kinds placed at (300, 300), off the spawn points; after 8 s none was taken and
        // none added.
        Host.Seconds(8);
        Assert.Equal(6, Ready.Length);
        NoErrors();
    }

    [Fact]
    public void TheTestGroundFliesTheShipWithItsNetworkObjectsOn()
    {
        GameObject spawner = null, info = null;
        // Builds the TestGround scene: a ship, a single-player controller, two inactive objects,
        // and TestGround and Configuration each listing one of them to activate.
        Boot.Game(("TestGround", () =>
        {
            SpaceShip ship = Ships.Spawn(Ships.Ship(Ships.LaserGun()), Vector3.zero);
            Boot.Obj("PlayerController").AddComponent<PlayerController>().Set("isSinglePlayer", true);
            spawner = Boot.Obj("ItemSpawner", null, false);
            info = Boot.Obj("NetworkInfo", null, false);
            Boot.Obj("TestGround").AddComponent<TestGround>().Set("playerShip", ship).Set("forceActivate", true).Set("forceActivateNetworkObjects", new[] { spawner });
            Boot.Obj("Configuration").AddComponent<Configuration>().Set("forceActivateNetworkObjects", new[] { info });
        }));
        Find<HomeUI>().TestingGround();
        Host.Frames(2);
        var game = GameManager.instance.gameInstances;
        // Entering the test ground activates the ship, the controller and both listed objects.
        Assert.True(Scene == "TestGround" && game.playerOneShip.isActive && game.playerController.isActive && spawner.activeSelf && info.activeSelf);
        Assert.Same(Find<TestGround>(), game.testGround);
        Ships.Stick(0, 1);
        Host.Seconds(0.3f);
        // Stick up for 0.3 s carries the ship more than 5 to the right.
        Assert.True(game.playerOneShip.transform.position.x > 5);
        game.testGround.Back();
        Host.Frames(1);
        // Back from the test ground returns Home.
        Assert.Equal("Home", Scene);
        NoErrors();
    }
}

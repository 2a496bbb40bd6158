using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Training;
using static Ships;
using T = DroneSpawner.DroneType;

public class DroneTests : GameTest
{
    TrainerUI ui;
    SpaceShip ship;
    readonly List<(Transform t, Vector2 at, float time)> spawned = new List<(Transform, Vector2, float)>();
    float Fill => ((Image)ui.Get("progressBarFill")).fillAmount;
    bool Done => ((GameObject)ui.Get("nextBtn")).activeSelf;
    static Drone[] Live => FindAll<Drone>();

    /// <summary>The Exercise scene with the drones' side, this exercise opened and set up.</summary>
    void Open(System.Func<GameObject> exercise, int difficulty = 1)
    {
        PlayerPrefs.SetInt("Difficulty", difficulty);
        Boot.Game(("Exercise", ExerciseScene(Drones.Arena)));
        Host.Frames(1);
        Put(3, exercise());
        Play(3);
        ui = Find<TrainerUI>();
        ship = GameManager.instance.gameInstances.playerOneShip;
        GameManager.instance.gameInstances.trainer.droneSpawner.OnDroneSpawned += t => spawned.Add((t, t.position, Time.time));
        Host.Seconds(0.3f);
    }

    /// <summary>Start pressed and the count-in over.</summary>
    void Begin() { ui.StartExerciseButton(); Host.Seconds(1); }

    static float Hp(Component d) => (float)d.Get("currentHealth");
    static Color Light(Component d) => d.GetComponentInChildren<SpriteRenderer>().color;
    static Color Hue(float shift, float value = 0) => GameManager.instance.GetColor(shift, value);

    /// <summary>Once the drone is inside the arena, turns the ship to it (when off by 10 degrees) and fires
    /// (shots times at most) until it is gone.</summary>
    void Shoot(Component target, int shots = 8)
    {
        Assert.True(Host.Until(() => target.GetComponent<Collider2D>().enabled, 5));
        for (int i = 0; i < shots && target.gameObject.activeSelf; i++)
        {
            if (Vector2.Angle(ship.transform.up, target.transform.position - ship.transform.position) > 10)
            {
                Toward(ship, target.transform.position);
                Host.Frames(2);
                Stick(0, 0);
            }
            Tap();
            Host.Seconds(0.2f);
        }
        if (shots == 8) Assert.False(target.gameObject.activeSelf);
    }

    /// <summary>Flies up a moment for room, then turns the ship to the target.</summary>
    void Aim(Component target)
    {
        Toward(ship, ship.transform.position + Vector3.up);
        Host.Seconds(0.15f);
        Toward(ship, target.transform.position);
        Host.Frames(2);
        Stick(0, 0);
    }

    [Fact]
    public void TheDroneExerciseSpawnsEachEntryInTurnWaitsForTheKillsItNeedsAndCountsEveryKill()
    {
        Open(() => Drones.Exercise((0.5f, T.follow, false), (0.5f, T.lite, false), (0, T.follow, true)));
        Begin();
        Host.Seconds(1.1f);
        Assert.Equal(new[] { "FollowDrones", "LiteDrones" }, spawned.Select(s => s.t.parent.name));
        Assert.All(spawned, s => Assert.Contains(s.at, Drones.Points));
        Assert.NotEqual(spawned[0].at, spawned[1].at);
        Assert.Equal(0.5f, spawned[1].time - spawned[0].time, 1);

        // A restart clears the drones and the sequence.
        ui.TogglePause();
        ui.RestartExercise();
        Host.Seconds(2);
        Assert.True(Live.Length == 0 && spawned.Count == 2 && Fill == 0);

        spawned.Clear();
        Begin();
        Host.Seconds(1.1f);
        Assert.Equal(2, spawned.Count);
        Shoot(spawned[0].t);
        Assert.Equal(1 / 3f, Fill, 4);
        Host.Seconds(1);
        Assert.Equal(2, spawned.Count);   // the third waits for both
        Shoot(spawned[1].t);
        Assert.Equal(2 / 3f, Fill, 4);
        Host.Frames(2);
        Assert.Equal(3, spawned.Count);
        Assert.NotEqual(spawned[1].at, spawned[2].at);
        GameObject ball = Boot.Obj("Ball"), mine = Boot.Obj("Mine");
        ball.tag = "GravityPickup"; mine.tag = "PlasmaMine";
        Shoot(spawned[2].t);
        Assert.True(Host.Until(() => Done, 2));
        Assert.True(Fill == 1 && ball == null && mine == null);
        NoErrors();
    }

    [Fact]
    public void ADroneFliesInUnhittableThenFadesWithHitsDiesOnceIntoItsPoolAndARamIsNotCounted()
    {
        Open(() => Drones.Exercise((0, T.follow, false), (0.5f, T.follow, false)));
        Begin();
        Assert.True(Host.Until(() => spawned.Count == 2, 2));
        Drone d = spawned[0].t.GetComponent<Drone>(), rammer = spawned[1].t.GetComponent<Drone>();
        Assert.All(new[] { d, rammer }, x => Assert.True(x.MaxVelocity >= 40 && x.MaxVelocity <= 60 && Hp(x) >= 25 && Hp(x) <= 35 && Light(x) == Hue(0.02f)));
        Assert.True(d.MaxVelocity != rammer.MaxVelocity && Hp(d) != Hp(rammer) && d.defaultColorX == Hue(-0.03f));
        // Outside the walls: no collider, it passes through the wall.
        AudioSource entry = AudioManager.instance.GetSoundSource("DroneEntry");
        Vector2 from = spawned[0].at;
        Assert.True(!d.GetComponent<Collider2D>().enabled && !entry.isPlaying);
        Assert.True(Host.Until(() => d.GetComponent<Collider2D>().enabled, 3));
        Vector2 at = d.transform.position;
        Assert.True(entry.isPlaying && Mathf.Abs(at.x) < 200 && Mathf.Abs(at.y) < 200 && (at - from).magnitude < 70);

        int events = 0, counted = 0;
        d.OnDestroyed += id => events += id == d.gameObject.GetInstanceID() ? 1 : 100;
        GameManager.instance.gameInstances.trainer.droneSpawner.OnDroneDestroyed += () => counted++;
        float full = Hp(d);
        Shoot(d, 1);
        Assert.True(Host.Until(() => Hp(d) < full, 1));
        Assert.True(Playing("DroneHit") && Light(d) == Color.Lerp(Hue(0.03f, -0.75f), Hue(0.02f), Hp(d) / full));
        Shoot(d);
        GameObject boom = GameObject.Find("DroneExplosion(Clone)");
        var color = boom.GetComponent<ParticleSystem>().main.startColor;
        Assert.True(events == 1 && counted == 1 && Playing("DroneExplosion") && color.colorMin == d.defaultColorX && color.colorMax == d.defaultColorY);
        Assert.Equal("FollowDrones", d.transform.parent.name);
        d.TakeDamage(10);   // a late hit on the wreck
        Host.Seconds(2);
        Assert.True(events == 1 && counted == 1 && boom == null);

        Assert.True(Host.Until(() => !ship.isActive, 8));
        Assert.True(!rammer.gameObject.activeSelf && counted == 1 && GameObject.Find("DroneExplosion(Clone)") == null);
        NoErrors();
    }

    [Fact]
    public void LinkDronesKillOnlyWithAFullBeamWhichBreaksWithAPartnerAndPredatorsAndReapersChaseTheShip()
    {
        Open(() => Drones.Exercise(new[] { new Vector2(0, 260), new Vector2(0, -260) }, (0, T.link, false), (0, T.link, false), (0, T.follow, true), (0, T.lite, false)));
        LinkDrone low = null, high = null;
        LineRenderer Beam(LinkDrone l) => l.GetComponent<LineRenderer>();
        void Pair()
        {
            Begin();
            var links = spawned.Skip(spawned.Count - 2).Select(s => s.t.GetComponent<LinkDrone>()).OrderBy(l => l.transform.position.y).ToArray();
            (low, high) = (links[0], links[1]);
            Assert.True(Host.Until(() => Beam(low).enabled, 10));
            Assert.True(high.transform.position.y - low.transform.position.y < 250 && Beam(low).startColor == low.GetComponent<Drone>().defaultColorX);
        }
        Pair();
        // Growing over 0.8 s: the ship already lies on the drawn part and lives.
        Assert.True(Host.Until(() => Beam(low).GetPosition(1).y > ship.transform.position.y + 10, 0.7f));
        Assert.True(ship.isActive && Beam(low).GetPosition(1).y < high.transform.position.y - 10);
        Assert.True(Host.Until(() => !ship.isActive, 0.3f));
        Assert.Equal(high.transform.position, Beam(low).GetPosition(1));

        Host.Seconds(2.1f);
        Assert.True(!low.gameObject.activeSelf && !high.gameObject.activeSelf && !Beam(low).enabled);
        Pair();
        Tap();   // the ship faces the upper drone
        Assert.True(Host.Until(() => !high.gameObject.activeSelf, 0.5f));
        Host.Frames(1);
        Assert.True(!Beam(low).enabled && ship.isActive);

        // Both links gone: the predator and the reaper come.
        bool burst = false;
        GameManager.instance.gameInstances.trainer.droneSpawner.OnDroneSpawned += t => burst |= t.GetComponent<Drone>().Invulnerability;
        Shoot(low);
        Assert.True(Host.Until(() => spawned.Count == 6, 0.5f));
        Drone reaper = spawned[5].t.GetComponent<Drone>();
        Predator predator = spawned[4].t.GetComponent<Predator>();
        Assert.True(burst && reaper.GetComponent<Reaper>() != null);
        Host.Frames(2);
        Assert.False(reaper.Invulnerability);
        float seek = (float)predator.Get("seekForce"), far = Vector2.Distance(reaper.transform.position, ship.transform.position);
        Assert.True(seek >= 50 && seek <= 150 && seek != 100);
        Host.Seconds(1);
        Assert.True(Vector2.Distance(reaper.transform.position, ship.transform.position) < far - 30);
        Vector2 heading = predator.GetComponent<Rigidbody2D>().velocity, to = ship.transform.position - predator.transform.position;
        Assert.True(Vector2.Angle(heading, to) < 5 && heading.magnitude < predator.GetComponent<Drone>().MaxVelocity * 1.1f);
        NoErrors();
    }

    [Fact]
    public void AShooterClosesInBacksOffAndAfterThreeQuietSecondsFiresLasersInItsColourThatKillTheShip()
    {
        Open(() => Drones.Exercise((0, T.shooter, false)));
        Begin();
        Assert.True(Host.Until(() => spawned.Count == 1, 1));
        Drone d = spawned[0].t.GetComponent<Drone>();
        float start = Time.time, near = 1000;
        var shots = new List<(DroneLaser l, float time)>();
        void Watch() { foreach (var l in FindAll<DroneLaser>()) if (!shots.Any(s => s.l == l)) shots.Add((l, Time.time)); }
        Assert.True(Host.Until(() => { Watch(); near = Mathf.Min(near, Vector2.Distance(d.transform.position, ship.transform.position)); return !ship.isActive; }, 6));
        Assert.True(near < 175 && near > 140 && Vector2.Dot(d.GetComponent<Rigidbody2D>().velocity, d.transform.position - ship.transform.position) > 0);
        Assert.True(shots.Count >= 2 && shots[0].time - start > 2.95f && shots[0].time - start < 3.1f && shots[0].l == null);
        Assert.Equal(0.5f, shots[1].time - shots[0].time, 1);
        Assert.True(shots.Skip(1).All(s => s.l.GetComponent<SpriteRenderer>().color == d.defaultColorY) && Playing("DroneFire"));
        int fired = shots.Count;
        Host.Frames(60);
        Watch();
        Assert.Equal(fired, shots.Count);   // nothing in sight, no fire
        NoErrors();
    }

    [Fact]
    public void TheMegaDroneFliesInShakesTheCameraAlternatesBulletsAndRamsAndTakesOneHitAFrame()
    {
        Open(() => Drones.Exercise((0, T.megaDrone, false)));
        Transform cam = Find<EZCameraShake.CameraShaker>().transform;
        Begin();
        MegaDrone mega = Find<MegaDrone>();
        Random.InitState(1);   // a draw that opens with the bullets
        GameObject[] parts = (GameObject[])mega.Get("droneParts");
        Collider2D[] colliders = mega.GetComponentsInChildren<Collider2D>();
        GameObject gun = mega.GetComponentInChildren<MegaDroneWeapon>(true).gameObject;
        Assert.True(parts.Select((p, i) => Vector2.Distance(p.transform.position, Drones.Points[i])).Max() < 5 && cam.localPosition == Vector3.zero);
        Host.Seconds(1.9f);
        Assert.True(colliders.All(c => !c.enabled) && !Playing("MegaDroneEntry"));
        Assert.True(Host.Until(() => colliders[0].enabled, 1.2f));
        Assert.True(colliders.All(c => c.enabled) && parts.All(p => p.transform.position == mega.transform.position) && Playing("MegaDroneEntry"));
        // The camera shakes and settles; the bullets come after 1 s, for 6-8 s, then the rams.
        float active = Time.time, shake = 0;
        var shots = new List<(DroneLaser l, float time)>();
        Assert.True(Host.Until(() =>
        {
            foreach (var l in FindAll<DroneLaser>()) if (!shots.Any(s => s.l == l)) shots.Add((l, Time.time));
            shake = Mathf.Max(shake, cam.localPosition.magnitude);
            return !gun.activeSelf && Time.time > active + 2;
        }, 10));
        float bullets = Time.time - active - 1;
        var gaps = shots.Zip(shots.Skip(1), (a, b) => (float)System.Math.Round(b.time - a.time, 2)).Distinct();
        Assert.True(bullets > 6 && bullets < 8.1f && shake > 2 && cam.localPosition == Vector3.zero && shots.Count > 3 * bullets && gaps.Count() > 5 && shots.All(s => s.l == null || s.l.GetComponent<SpriteRenderer>().color == mega.defaultColor));
        Assert.True(Host.Until(() => !ship.isActive, 6));
        Assert.True(!mega.gameObject.activeSelf && Playing("MegaDroneExplosion") && GameObject.Find("MegaExplosion(Clone)") && Fill == 0);

        // Shot down: a charged shot hits it in several places but counts once.
        Host.Seconds(2.1f);
        Begin();
        Assert.True(Host.Until(() => mega.gameObject.activeSelf, 1) && Host.Until(() => colliders[0].enabled, 4));
        Aim(mega);
        Press();
        Host.Seconds(2.6f);
        Release();
        Host.Seconds(0.2f);
        Assert.Equal(20f, (float)mega.Get("currentHealth"), 3);
        Assert.Equal(Color.Lerp(Color.grey, mega.defaultColor, 0.4f), parts[0].GetComponent<SpriteRenderer>().color);
        Tap();
        Assert.True(Host.Until(() => Done, 2));
        Assert.True(Fill == 1 && !mega.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void TheSecondMegaDroneSwitchesLaserPairsThenPulsesItsPartsAndAFullLaserKillsTheShip()
    {
        Open(() => Drones.Exercise((0, T.megaDrone2, false)));
        Transform cam = Find<EZCameraShake.CameraShaker>().transform;
        Begin();
        MegaDrone2 mega = Find<MegaDrone2>();
        Random.InitState(1);   // a draw that opens with the pairs and turns back
        MegaDrone2Part[] parts = mega.GetComponentsInChildren<MegaDrone2Part>();
        LineRenderer[] beams = parts.Select(p => p.GetComponentInChildren<LineRenderer>()).ToArray();
        Collider2D[] colliders = mega.GetComponentsInChildren<Collider2D>();
        float max = (float)mega.Get("maxHealth");
        Assert.True(max >= 30 && max <= 50 && parts[0].GetComponent<SpriteRenderer>().color == Colors.Blue);
        Assert.True(parts.Select((p, i) => Vector2.Distance(p.transform.position, Drones.Points[i])).Max() < 5 && colliders.All(c => !c.enabled));
        Assert.True(Host.Until(() => colliders.All(c => c.enabled), 3.2f));
        Host.Seconds(0.2f);
        Assert.True(cam.localPosition.magnitude > 1);
        float turned = mega.transform.eulerAngles.z;
        Assert.True(Host.Until(() => beams[1].enabled, 1));
        // Parts 1 and 3 grow their lasers over 1 s, then 0 and 2 take over; meanwhile it turns back.
        Assert.True(beams[3].enabled && !beams[0].enabled && !beams[2].enabled && !(bool)parts[1].Get("isLaserActive"));
        Host.Seconds(1.1f);
        Assert.True((bool)parts[1].Get("isLaserActive") && Mathf.Round(Vector3.Distance(beams[1].GetPosition(0), beams[1].GetPosition(1))) == 350);
        Assert.True(Host.Until(() => beams[0].enabled && beams[2].enabled && !beams[1].enabled && !beams[3].enabled, 1));
        Assert.True(mega.transform.eulerAngles.z < turned);
        // Then every laser on with the parts pulsing between 40 and 50 out, until a full laser crosses the ship.
        float near = 100, far = 0;
        Assert.True(Host.Until(() =>
        {
            float d = parts[0].transform.localPosition.magnitude;
            if (beams.All(b => b.enabled)) { near = Mathf.Min(near, d); far = Mathf.Max(far, d); }
            return !ship.isActive;
        }, 8));
        Assert.True(near < 41 && far > 49 && far <= 50 && Fill == 0 && mega.gameObject.activeSelf);

        Host.Seconds(2.1f);
        Assert.False(mega.gameObject.activeSelf);
        // Charged while it flies in (its shot passes through), released when it can be hit; lights end red.
        Begin();
        Aim(mega);
        Press();
        Assert.True(Host.Until(() => colliders[0].enabled, 3));
        Release();
        for (int i = 0; i < 8 && !Done; i++) { Tap(); Host.Seconds(0.2f); }
        Assert.True(Done && Fill == 1 && !mega.gameObject.activeSelf && parts[0].GetComponent<SpriteRenderer>().color == Colors.Red);
        NoErrors();
    }

    [Fact]
    public void TheShootingExerciseActivatesItsWavesInTurnAtTheirPlacesAndClearsUpAfterTheLast()
    {
        Open(() => Drones.Shooting(new[] { (Drones.Follow(), new Vector2(0, 190)), (Drones.Circler(new Vector2(-100, 150), 8), new Vector2(-100, 150)) },
            new[] { (Drones.Circler(new Vector2(100, -100), 8), new Vector2(100, -100)) }));
        Drone[] drones = Find<ShootingExercise>().GetComponentsInChildren<Drone>(true);
        Assert.True(drones.All(d => !d.gameObject.activeSelf));
        Begin();
        Assert.True(drones[0].gameObject.activeSelf && drones[1].gameObject.activeSelf && !drones[2].gameObject.activeSelf);
        // A rammed ship: the wave comes back to its places.
        Assert.True(Host.Until(() => !ship.isActive, 10));
        Host.Seconds(2.1f);
        Begin();
        Assert.Equal(new Vector3(0, 190), drones[0].transform.position);
        Shoot(drones[0]);
        Shoot(drones[1]);
        Host.Frames(1);
        Drone x = drones[2];
        Assert.True(x.gameObject.activeSelf);
        var seen = new HashSet<Vector3>();
        for (int i = 0; i < 10; i++) { Host.Frames(3); seen.Add(x.transform.position); Assert.Equal(8, Vector2.Distance(x.transform.position, new Vector2(100, -100)), 3); }
        Assert.Equal(10, seen.Count);
        GameObject bullet = Boot.Obj("DroneLaser");
        bullet.tag = "DroneProjectile";
        Shoot(x);
        Assert.True(Host.Until(() => Done, 2));
        Assert.True(bullet == null);
        NoErrors();
    }
}

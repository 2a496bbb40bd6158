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
}

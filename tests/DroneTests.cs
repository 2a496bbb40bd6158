/*
 * Drives the drone training exercises through the test host. Open boots the Exercise scene on
 * Normal with one exercise in slot 3 and logs every drone the trainer's spawner reports, with
 * where, when and whether it was invulnerable. Begin presses start and waits out the count-in;
 * Turn, Aim and Shoot steer the player's ship and fire taps, and Watch logs each drone laser with
 * the time it was first seen. Mega brings a mega drone through its entry, so those tests start
 * from an assembled, hittable drone, and every test judges progress by the fill and the next
 * button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Training;
using static Ships;
using static Drones;
using T = DroneSpawner.DroneType;

public class DroneTests : GameTest
{
    TrainerUI ui;
    SpaceShip ship;
    Collider2D[] colliders;
    /// <summary>
    /// Appended from the spawner's OnDroneSpawned event; guarded keeps the drone's Invulnerability
    /// at the moment of spawning, since it can change afterwards.
    /// </summary>
    readonly List<(Drone d, Vector2 at, float time, bool guarded)> spawned = new();
    /// <summary>
    /// Filled only by Watch, so a laser fired and destroyed between two Watch calls is never
    /// listed.
    /// </summary>
    readonly List<(DroneLaser l, float time)> shots = new();
    /// <summary>
    /// The progress bar: the share of entries done, 1/3 after one kill of three entries.
    /// </summary>
    float Fill => ((Image)ui.Get("progressBarFill")).fillAmount;
    bool Done => ((GameObject)ui.Get("nextBtn")).activeSelf;
    static DroneSpawner Spawner => GameManager.instance.gameInstances.trainer.droneSpawner;
    static Vector3 Cam => Find<EZCameraShake.CameraShaker>().transform.localPosition;
    static bool On(Component c) => c.gameObject.activeSelf;
    /// <summary>
    /// Reads the drone's currentHealth member by name through the Get helper.
    /// </summary>
    static float Hp(Component d) => (float)d.Get("currentHealth");
    /// <summary>
    /// The first SpriteRenderer under the component, inactive ones included; its colour is the
    /// drone light the tests compare.
    /// </summary>
    static Color Light(Component d) => d.GetComponentInChildren<SpriteRenderer>(true).color;
    static Color Hue(float shift, float value = 0) => GameManager.instance.GetColor(shift, value);
    Vector3 At => ship.transform.position;
    static bool In(Component c) => c.GetComponent<Collider2D>().enabled;
    /// <summary>
    /// Adds each DroneLaser not yet listed with the current time, so calling it every frame dates
    /// each shot to the frame it was first seen.
    /// </summary>
    void Watch() { foreach (var l in FindAll<DroneLaser>()) if (!shots.Any(s => s.l == l)) shots.Add((l, Time.time)); }

    /// <summary>The Exercise scene with this exercise opened and set up (Normal).</summary>
    void Open(System.Func<GameObject> exercise)
    {
        // Stored before the boot so the game starts on Normal.
        PlayerPrefs.SetInt("Difficulty", (int)PlayerProfile.Difficulty.Normal);
        Boot.Game(("Exercise", ExerciseScene(Drones.Arena)));
        Host.Frames(1);
        Put(3, exercise());
        Play(3);
        ui = Find<TrainerUI>();
        ship = GameManager.instance.gameInstances.playerOneShip;
        // Subscribed once per Open; the list survives restarts until a test clears it.
        Spawner.OnDroneSpawned += t => spawned.Add((t.GetComponent<Drone>(), t.position, Time.time, t.GetComponent<Drone>().Invulnerability));
        Host.Seconds(0.3f);
    }

    /// <summary>Start pressed, the count-in over (drones of wait 0 spawn just before).</summary>
    void Begin() { ui.StartExerciseButton(); Host.Seconds(1); }

    /// <summary>
    /// Holds the stick toward the point for two frames, then centres it so the ship stops turning.
    /// </summary>
    void Turn(Vector3 to) { Toward(ship, to); Host.Frames(2); Stick(0, 0); }

    /// <summary>Flies up a moment for room, then turns to the target (turning thrusts the ship).</summary>
    void Aim(Component target) { Toward(ship, At + Vector3.up); Host.Seconds(0.15f); Turn(target.transform.position); }

    /// <summary>Once the drone is inside the arena, turns to it when 10 degrees off and fires until it is gone.</summary>
    void Shoot(Component d, int taps = 8)
    {
        // Fails the test if the collider is still off after 5 s, that is, the drone never crossed
        // into the arena.
        Assert.True(Host.Until(() => In(d), 5));
        // Stops early once the drone is deactivated, so taps is only an upper bound.
        for (int i = 0; i < taps && On(d); i++)
        {
            // Re-aims only beyond 10 degrees, so a moving drone is followed without a turn before
            // every tap.
            if (Vector2.Angle(ship.transform.up, d.transform.position - At) > 10) Turn(d.transform.position);
            Tap();
            Host.Seconds(0.2f);
        }
    }

    /// <summary>A mega drone's exercise (first attack drawn from seed 1): the parts fly in from the points, untouchable
    /// for 3 s; returned assembled, the camera shaking.</summary>
    M Mega<M>(params (float, T, bool)[] entries) where M : Component
    {
        Open(() => Exercise(Points, entries));
        Begin();
        M mega = Find<M>();
        // Seeded after Begin, so the drone's next random draw, its first attack, is the same on
        // every run.
        Random.InitState(1);
        colliders = mega.GetComponentsInChildren<Collider2D>();
        var parts = mega.GetComponentsInChildren<SpriteRenderer>();
        // Just after the count-in, the i-th part is still within 5 of Points[i] and the camera is
        // at rest.
        Assert.True(parts.Select((p, i) => Vector2.Distance(p.transform.position, Points[i])).Max() < 5 && Cam == Vector3.zero);
        Host.Seconds(1.9f);
        // At 1 + 1.9 s after start no collider is on, and all come on within the next 1.2 s: about
        // 3 s untouchable.
        Assert.True(colliders.All(c => !c.enabled) && Host.Until(() => colliders.All(c => c.enabled), 1.2f));
        Host.Seconds(0.2f);
        // 0.2 s later the shake has moved the camera more than 1 and every part is within 41 of
        // the drone's centre.
        Assert.True(Cam.magnitude > 1 && parts.All(p => Vector2.Distance(p.transform.position, mega.transform.position) < 41));
        return mega;
    }

    [Fact]
    public void SpawnerTakesEntriesInTurnWaitsForKillsAndCountsThem()
    {
        // The last entry has no wait but also waits for both earlier drones to be killed.
        Open(() => Exercise(Points, (0.5f, T.follow, false), (0.5f, T.lite, false), (0, T.follow, true)));
        Begin();
        Host.Seconds(1.1f);
        // Each drone is parented under a holder named for its kind.
        Assert.Equal(new[] { "FollowDrones", "LiteDrones" }, spawned.Select(s => s.d.transform.parent.name));
        // Both came from Points, and not from the same point.
        Assert.True(spawned.All(s => Points.Contains(s.at)) && spawned[0].at != spawned[1].at);
        Assert.Equal(0.5f, spawned[1].time - spawned[0].time, 1);
        // The reaper is readied invulnerable (for its burst); the predator's seek force is drawn within 50%.
        float seek = (float)spawned[0].d.GetComponent<Predator>().Get("seekForce");
        Assert.True(spawned[1].guarded && !spawned[1].d.Invulnerability && !spawned[0].guarded && seek >= 50 && seek <= 150 && seek != 100);
        // Pause then restart removes the live drones and resets the fill; after 2 s nothing new
        // has spawned.
        ui.TogglePause();
        ui.RestartExercise();
        Host.Seconds(2);
        Assert.True(FindAll<Drone>().Length == 0 && spawned.Count == 2 && Fill == 0);

        spawned.Clear();
        Begin();
        Host.Seconds(1.1f);
        Shoot(spawned[0].d);
        Assert.Equal(1 / 3f, Fill, 4);
        Host.Seconds(1);
        Assert.Equal(2, spawned.Count);   // the third waits for both
        Shoot(spawned[1].d);
        Host.Frames(2);
        // The second kill frees the third entry, which takes a point other than the second's.
        Assert.True(Fill > 0.66f && spawned.Count == 3 && spawned[1].at != spawned[2].at);
        // A pickup and a mine with the tags of exercise leftovers; the finished exercise must
        // destroy both.
        GameObject ball = Boot.Obj("Ball"), mine = Boot.Obj("Mine");
        ball.tag = "GravityPickup"; mine.tag = "PlasmaMine";
        Shoot(spawned[2].d);
        Assert.True(Host.Until(() => Done, 2) && Fill == 1 && ball == null && mine == null);
        NoErrors();
    }

    [Fact]
    public void DroneEntersFadesWithHitsDiesOnceAndARamIsNotCounted()
    {
        Open(() => Exercise(Points, (0, T.follow, false), (0.5f, T.follow, false)));
        Begin();
        Assert.True(Host.Until(() => spawned.Count == 2, 2));
        Drone d = spawned[0].d, rammer = spawned[1].d;
        // Each follow drone draws speed from 40..60 and health from 25..35 and lights in the 0.02
        // hue; the next check shows the two draws differ.
        Assert.All(new[] { d, rammer }, x => Assert.True(x.MaxVelocity >= 40 && x.MaxVelocity <= 60 && Hp(x) >= 25 && Hp(x) <= 35 && Light(x) == Hue(0.02f)));
        Assert.True(d.MaxVelocity != rammer.MaxVelocity && Hp(d) != Hp(rammer));
        // Outside the walls it has no collider and flies through the wall.
        Assert.True(!In(d) && !Playing("DroneEntry") && Host.Until(() => In(d), 3));
        Vector2 at = d.transform.position;
        // Once inside, it is within 200 of the origin on both axes and less than 70 from its spawn
        // point.
        Assert.True(Playing("DroneEntry") && Mathf.Abs(at.x) < 200 && Mathf.Abs(at.y) < 200 && (at - spawned[0].at).magnitude < 70);

        int events = 0, counted = 0;
        // Adds 1 for the drone's own instance id and 100 for any other, so a wrong id or a second
        // event pushes events past 1.
        d.OnDestroyed += id => events += id == d.gameObject.GetInstanceID() ? 1 : 100;
        Spawner.OnDroneDestroyed += () => counted++;
        float full = Hp(d);
        Shoot(d, 1);
        // One hit lowers health, plays DroneHit and sets the light between the damaged and full
        // hues by the health left; at half health the lerp factor is 0.5.
        Assert.True(Host.Until(() => Hp(d) < full, 1) && Playing("DroneHit") && Light(d) == Color.Lerp(Hue(0.03f, -0.75f), Hue(0.02f), Hp(d) / full));
        Shoot(d);
        GameObject boom = GameObject.Find("DroneExplosion(Clone)");
        var color = boom.GetComponent<ParticleSystem>().main.startColor;
        // The kill fires OnDestroyed and the spawner's count once, and the explosion's colours run
        // from defaultColorX to the full hue.
        Assert.True(events == 1 && counted == 1 && Playing("DroneExplosion") && color.colorMin == d.defaultColorX && color.colorMax == Hue(0.02f));
        d.TakeDamage(10);   // a late hit on the wreck
        Host.Seconds(2);
        // Within 2 s the explosion object is gone, while the drone stays deactivated under its
        // holder rather than destroyed.
        Assert.True(events == 1 && counted == 1 && boom == null && !On(d) && d.transform.parent.name == "FollowDrones");
        // The second drone rams the ship: it is deactivated with no explosion, and the count stays
        // at 1.
        Assert.True(Host.Until(() => !ship.isActive, 8) && !On(rammer) && counted == 1 && !GameObject.Find("DroneExplosion(Clone)"));
        NoErrors();
    }

    [Fact]
    public void LinkBeamKillsOnlyWhenGrownAndBreaksWithItsPartner()
    {
        Open(() => Exercise(new[] { Points[0], Points[2] }, (0, T.link, false), (0, T.link, false)));
        LinkDrone low = null, high = null;
        LineRenderer Beam(LinkDrone l) => l.GetComponent<LineRenderer>();
        void Pair()
        {
            Begin();
            (low, high) = (spawned[^2].d.GetComponent<LinkDrone>(), spawned[^1].d.GetComponent<LinkDrone>());
            // low is whichever drone is lower, whatever their spawn order.
            if (low.transform.position.y > 0) (low, high) = (high, low);
            // The beam comes on from low within 10 s, with the pair less than 250 apart
            // vertically.
            Assert.True(Host.Until(() => Beam(low).enabled, 10) && high.transform.position.y - low.transform.position.y < 250);
        }
        Pair();
        Assert.Equal(low.GetComponent<Drone>().defaultColorX, Beam(low).startColor);
        // Still growing (0.8 s): the ship lies on the drawn part and lives.
        Assert.True(Host.Until(() => Beam(low).GetPosition(1).y > At.y + 10, 0.7f));
        Assert.True(ship.isActive && Beam(low).GetPosition(1).y < high.transform.position.y - 10);
        // The ship dies only when the beam's end reaches the upper drone, within 0.3 s more.
        Assert.True(Host.Until(() => !ship.isActive, 0.3f) && Beam(low).GetPosition(1) == high.transform.position);
        Host.Seconds(2.1f);
        // 2.1 s after the ship's death both drones are off along with the beam.
        Assert.True(!On(low) && !On(high) && !Beam(low).enabled);
        Pair();
        Tap();   // at the upper one
        Assert.True(Host.Until(() => !On(high), 0.5f));
        Host.Frames(1);
        // With one partner gone, the other's beam is off the next frame and the ship lives.
        Assert.True(!Beam(low).enabled && ship.isActive);
        NoErrors();
    }

    [Fact]
    public void ShooterHoldsOffThenFiresLasersInItsColourThatKillTheShip()
    {
        Open(() => Exercise(new[] { Points[2] }, (0, T.shooter, false)));   // its one spawn point
        Begin();
        Drone d = spawned[0].d;
        float near = 1000;
        // Runs Watch and tracks the closest approach every frame until the lasers kill the ship,
        // for at most 6 s.
        Assert.True(Host.Until(() => { Watch(); near = Mathf.Min(near, Vector2.Distance(d.transform.position, At)); return !ship.isActive; }, 6));
        // It closed in to within 175 and was backing off.
        Assert.True(near < 140 && near > 130 && Vector2.Dot(d.GetComponent<Rigidbody2D>().velocity, d.transform.position - At) > 0);
        // A positive dot product above means the drone was moving away from the ship.
        float quiet = shots[0].time - spawned[0].time;
        // The first laser comes 2.95 to 3.1 s after spawning; shots[0].l is null because that
        // laser was already destroyed.
        Assert.True(quiet > 2.95f && quiet < 3.1f && shots.Count >= 2 && shots[0].l == null && Playing("DroneFire"));
        Assert.Equal(0.5f, shots[1].time - shots[0].time, 1);
        // The first shot is skipped since its object is gone; the rest carry defaultColorY.
        Assert.True(shots.Skip(1).All(s => s.l.GetComponent<SpriteRenderer>().color == d.defaultColorY));
        int fired = shots.Count;
        Host.Frames(60);
        Watch();
        Assert.Equal(fired, shots.Count);   // no ship in sight, no fire
        NoErrors();
    }

    [Fact]
    public void MegaDroneShootsAndRamsInTurnAndTakesOneHitAFrame()
    {
        MegaDrone mega = Mega<MegaDrone>((0, T.megaDrone, false));
        var gun = mega.GetComponentInChildren<MegaDroneWeapon>(true);
        Assert.True(Playing("MegaDroneEntry"));
        // Bullets 1 s after it is in, for 6-8 s, then the rams; the camera settles.
        float active = Time.time - 0.2f;
        Assert.True(Host.Until(() => { Watch(); return !On(gun) && Time.time > active + 2; }, 10));
        float bullets = Time.time - active - 1;
        // Distinct gaps between shots, rounded to hundredths; more than 5 shows the firing
        // interval varies.
        int gaps = shots.Zip(shots.Skip(1), (a, b) => Mathf.Round((b.time - a.time) * 100)).Distinct().Count();
        // bullets is the firing spell, 6 to 8.1 s, with over three shots a second and the camera
        // settled.
        Assert.True(bullets > 6 && bullets < 8.1f && Cam == Vector3.zero && shots.Count > 3 * bullets && gaps > 5);
        Assert.True(shots.All(s => s.l == null || s.l.GetComponent<SpriteRenderer>().color == mega.defaultColor));
        // The rams kill the ship within 6 s; the drone goes with its explosion and no kill counts.
        Assert.True(Host.Until(() => !ship.isActive, 6) && !On(mega) && Playing("MegaDroneExplosion") && GameObject.Find("MegaExplosion(Clone)") && Fill == 0);

        // A charged shot, released as a part turns to face the ship, hits it in five places but counts once (its tap went
        // the other way); a tap on that part finishes it.
        Host.Seconds(2.1f);
        Begin();
        Assert.True(Host.Until(() => On(mega) && colliders[0].enabled, 4));
        Aim(mega);
        // 2 * At minus the drone's position mirrors the drone through the ship, so the press
        // starts facing directly away.
        Turn(2 * At - mega.transform.position);
        Press();
        Turn(mega.transform.position);
        Host.Seconds(2.6f);
        Vector3 Ahead(Collider2D c) => c.transform.TransformPoint(c.offset) - At;
        // Waits for a part other than collider 0 to lie within 2 of the ship's forward line and
        // nearer than collider 0.
        Assert.True(Host.Until(() => colliders.Skip(1).Any(c => Vector3.Cross(Ahead(c), ship.transform.up).magnitude < 2 && Ahead(c).magnitude < Ahead(colliders[0]).magnitude), 7));
        Release();
        Host.Seconds(0.2f);
        // The released shot leaves exactly 20 health, to three decimals.
        Assert.Equal(20f, Hp(mega), 3);
        // The hit part's light is 40% of the way from grey to the drone's colour.
        Assert.Equal(Color.Lerp(Color.grey, mega.defaultColor, 0.4f), Light(colliders[1]));
        Tap();
        Assert.True(Host.Until(() => Done, 2) && Fill == 1 && !On(mega));
        NoErrors();
    }

    [Fact]
    public void MegaDrone2SwitchesLaserPairsThenPulsesAndAGrownLaserKillsTheShip()
    {
        MegaDrone2 mega = Mega<MegaDrone2>((0, T.megaDrone2, false), (0, T.follow, true));
        MegaDrone2Part[] parts = mega.GetComponentsInChildren<MegaDrone2Part>();
        LineRenderer[] beams = parts.Select(p => p.GetComponentInChildren<LineRenderer>()).ToArray();
        float max = (float)mega.Get("maxHealth"), turned = mega.transform.eulerAngles.z;
        bool Grown(int i) => (bool)parts[i].Get("isLaserActive");
        // maxHealth is drawn from 30..50; the lights start blue, and beam 1 comes on within 1 s.
        Assert.True(max >= 30 && max <= 50 && Light(parts[0]) == Colors.Blue && Host.Until(() => beams[1].enabled, 1));
        // Parts 1 and 3 grow their lasers over 1 s, then 0 and 2 take over; meanwhile it turns back.
        Assert.True(beams[3].enabled && !beams[0].enabled && !beams[2].enabled && !Grown(1));
        Host.Seconds(1.1f);
        // Grown, beam 1 runs 350 from start to end.
        Assert.True(Grown(1) && Mathf.Round(Vector3.Distance(beams[1].GetPosition(0), beams[1].GetPosition(1))) == 350);
        Assert.True(Host.Until(() => beams[0].enabled && beams[2].enabled && !beams[1].enabled && !beams[3].enabled, 1) && mega.transform.eulerAngles.z < turned);
        // Then all on, the parts pulsing 40 to 50 out along their own axes, until a grown laser crosses the ship.
        float near = 100, far = 0, off = 0;
        // Samples part 0 only while all four beams are on: its distance from the centre and the
        // angle between its offset and its own up axis.
        Assert.True(Host.Until(() =>
        {
            Transform p = parts[0].transform;
            float d = p.localPosition.magnitude;
            if (beams.All(b => b.enabled)) { near = Mathf.Min(near, d); far = Mathf.Max(far, d); off = Mathf.Max(off, Vector2.Angle(p.localPosition, p.localRotation * Vector3.up)); }
            return !ship.isActive;
        }, 8));
        // The pulse took part 0 below 41 and above 49 but never past 50, always along its own
        // axis; the ship died with nothing counted.
        Assert.True(near < 41 && far > 49 && far <= 50 && off < 1 && Fill == 0 && On(mega));
        Host.Seconds(2.1f);
        Assert.False(On(mega));

        // Charged while it flies in, released once it can be hit: it goes, its lights red.
        Begin();
        Aim(mega);
        Press();
        Assert.True(Host.Until(() => colliders[0].enabled, 3));
        Release();
        // Up to eight taps 0.2 s apart, ending once the drone is gone.
        for (int i = 0; i < 8 && On(mega); i++) { Tap(); Host.Seconds(0.2f); }
        // It counts for the entry waiting on it too.
        Assert.True(Fill == 0.5f && !On(mega) && Light(parts[0]) == Colors.Red && spawned.Count == 1);
        NoErrors();
    }

    [Fact]
    public void ShootingExerciseRunsItsWavesInTurnAtTheirPlacesAndClearsUp()
    {
        Vector2 a = new Vector2(-100, 150), b = new Vector2(100, -100);
        // First wave: a follow drone at (0, 190) and a circler around a; second wave: a circler
        // around b, each orbiting at radius 8.
        Open(() => Shooting(new[] { (Follow(), new Vector2(0, 190)), (Circler(a, 8), a) }, new[] { (Circler(b, 8), b) }));
        Drone[] drones = Find<ShootingExercise>().GetComponentsInChildren<Drone>(true);
        // Every drone exists up front and stays inactive until its wave starts.
        Assert.True(drones.All(d => !On(d)));
        Begin();
        Assert.True(On(drones[0]) && On(drones[1]) && !On(drones[2]));
        // The ship rammed: the wave comes back at its places.
        Assert.True(Host.Until(() => !ship.isActive, 10));
        Host.Seconds(2.1f);
        Begin();
        // After the ram and restart the first drone is back at its place.
        Assert.Equal(new Vector3(0, 190), drones[0].transform.position);
        Shoot(drones[0]);
        Shoot(drones[1]);
        Host.Frames(1);
        var seen = new HashSet<Vector3>();
        // Over ten 3-frame steps the circler stays 8 from b and is somewhere new every time.
        for (int i = 0; i < 10; i++) { Host.Frames(3); seen.Add(drones[2].transform.position); Assert.Equal(8, Vector2.Distance(drones[2].transform.position, b), 3); }
        GameObject bullet = Boot.Obj("DroneLaser");
        // A stray drone projectile that the finished exercise must remove.
        bullet.tag = "DroneProjectile";
        Shoot(drones[2]);
        Assert.True(seen.Count == 10 && Host.Until(() => Done, 2) && bullet == null);
        NoErrors();
    }
}

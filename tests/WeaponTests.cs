/*
 * Drives each ship weapon through scripted input in a booted game and checks its shots, charging,
 * effects, sounds, damage and knock-back. Each test boots the game, flies a player ship carrying
 * one weapon and places targets, crates or drones. It then alternates the input helpers (Press,
 * Release, Tap, Stick) with simulated time from Host and asserts on the resulting scene. The ship
 * field is set by each test and read by On and Plays, so those helpers work only after Fly has
 * run; every test ends with NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using EZObjectPools;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using static ShipTests;
using static Ships;

public class WeaponTests : GameTest
{
    SpaceShip ship;
    /// <summary>
    /// Looks up the spawned child by the name Unity gives an instantiated prefab, with "(Clone)"
    /// appended; if no such child exists Find yields null and this throws instead of returning
    /// false.
    /// </summary>
    bool On(string vfx) => ship.weaponVFXSpawnPoint.Find(vfx + "(Clone)").gameObject.activeSelf;
    /// <summary>
    /// Like On, but reports whether the child's particle system is playing rather than whether the
    /// object is active.
    /// </summary>
    bool Plays(string vfx) => ship.weaponVFXSpawnPoint.Find(vfx + "(Clone)").GetComponent<ParticleSystem>().isPlaying;
    /// <summary>
    /// The event appends each new health value, so the list holds only changes after this call, in
    /// order; an empty list means the ship took no damage.
    /// </summary>
    static List<float> Health(SpaceShip ship) { var list = new List<float>(); ship.OnHealthChange += list.Add; return list; }
    static SpaceShip Target(Vector3 at, float angle = 0) => Spawn(Ship(MomentumGun()), at, angle);
    static Rigidbody2D Crate(float x, float y)
    {
        // The crate gets a dynamic Rigidbody2D and a circle collider so weapon hits can push it;
        // tests read its velocity to see the knock-back.
        GameObject crate = Boot.Obj("Crate", null, true, typeof(Rigidbody2D), typeof(CircleCollider2D));
        crate.transform.position = new Vector3(x, y);
        return crate.GetComponent<Rigidbody2D>();
    }

    [Fact]
    public void TheLaserGunFiresOnATapAndABlastAfterAFullCharge()
    {
        Boot.Game();
        GameManager.instance.playerProfile.difficulty = PlayerProfile.Difficulty.Normal;
        ship = Fly(LaserGun());
        SpaceShip target = Target(new Vector3(0, 80));
        Rigidbody2D crate = Crate(15, 60);
        List<float> own = Health(ship), hit = Health(target);

        Press();
        // Assert.Single both requires exactly one Laser in the scene and returns it.
        Laser laser = Assert.Single(FindAll<Laser>());
        Assert.True(laser.GetComponent<Rigidbody2D>().velocity.y > 300 && Playing("LaserGunFire") && iTween.Count(ship.spriteHolder) == 1
            && ship.GetComponentInChildren<MuzzleFlash>().GetComponent<SpriteRenderer>().enabled);
        Release();
        // Until returns false if the laser is still alive after 1 s of simulated time.
        Assert.True(Host.Until(() => laser == null, 1));
        Assert.Equal(new[] { 40f / 60 }, hit);   // 10, doubled on Normal
        Assert.Equal(GameManager.instance.color, GameObject.Find("Impact(Clone)").GetComponent<ParticleSystem>().main.startColor.color);

        // Pressed again within the cool-down: no shot, but holding charges.
        CrossPlatformInputManager.SetButtonDown("AttackP1");
        // The charge is checked at three points: at 0.6 s the Charging effect is on but its sound
        // is silent, by 0.9 s the sound plays, and by 2.6 s the Charged effect shows.
        Host.Seconds(0.6f);
        Assert.True(FindAll<Laser>().Length == 0 && On("Charging") && !Playing("LaserGunCharge"));
        Host.Seconds(0.3f);
        Assert.True(Playing("LaserGunCharge") && !On("Charged"));
        Host.Seconds(1.7f);
        Assert.True(On("Charged"));
        Release();
        // Releasing a full charge pushes the firing ship backwards, below -150 on y, and clears
        // the charge effect and sound.
        Assert.True(ship.GetVelocity().y < -150 && On("ChargeShot") && Playing("LaserGunChargedFire") && !Playing("LaserGunCharge") && !On("Charged"));
        Host.Seconds(0.15f);
        Assert.Equal(new[] { 40f / 60, 10f / 60 }, hit);   // 20 x 1.5, the firing ship spared
        // The firing ship's list staying empty shows neither shot damaged it.
        Assert.Empty(own);
        Assert.True(target.GetVelocity().y > 150 && crate.velocity.y > 10 && GameObject.Find("ChargedHit(Clone)"));
        NoErrors();
    }

    [Fact]
    public void TheElectronGunFiresPooledProjectilesWhileHeld()
    {
        Boot.Game();
        ship = Fly(ElectronGun());
        List<float> hit = Health(Target(new Vector3(0, 60), 180));
        // The pool's list is read once; pool[0] is then taken to be the first projectile fired.
        List<GameObject> pool = Find<EZObjectPool>().ObjectList;

        Press();
        Assert.True(Plays("ElectronFlash") && Playing("ElectronGunFire"));
        Host.Seconds(0.45f);
        // The first has hit: hidden and still, its hit effect playing.
        Assert.False(pool[0].GetComponent<SpriteRenderer>().enabled || pool[0].GetComponent<Collider2D>().enabled);
        Assert.True(pool[0].GetComponentInChildren<ParticleSystem>().isPlaying && pool[0].GetComponent<Rigidbody2D>().velocity == Vector2.zero);
        Release();
        Assert.False(Plays("ElectronFlash") || Playing("ElectronGunFire"));
        // Counting active pooled objects right after release gives the number of shots fired while
        // held.
        int fired = pool.Count(p => p.activeSelf);
        Host.Seconds(1.5f);
        Assert.True(pool.Count == 15 && fired >= 5 && hit.Count == fired);
        // Each hit costs 2 of 60, so five hits leave (60 - 10) / 60; compared to 4 decimal places.
        Assert.Equal((60 - 2f * fired) / 60, hit.Last(), 4);
        // After 1.5 s every projectile has been returned to the pool as inactive.
        Assert.All(pool, p => Assert.False(p.activeSelf));
        NoErrors();
    }

    [Fact]
    public void TheGravityGunThrowsItsBallThroughADroneAndPullsItBack()
    {
        Boot.Game();
        Walls(300);
        ship = Fly(GravityWeapon());
        GravityPickup ball = Find<GravityPickup>();
        // Before firing, the ball is parented to the weapon and sits at the muzzle.
        Assert.True(ball.transform.parent == ship.GetComponentInChildren<GravityWeapon>().transform && On("Carry") && Near(ship.laserSpawnPoint.position, ball.transform.position));

        Tap();
        Assert.True(ball.transform.parent == null && ball.rb.velocity.y > 300 && Playing("GravityGunFire") && Plays("Shoot") && On("Ready") && !On("Carry"));
        Host.Seconds(1.5f);
        Assert.True(ball.transform.position.y > 290 && ball.rb.velocity.magnitude < 1);   // against the far wall

        // 280 away: pulled back over 0.89 s.
        Tap();
        // The ball is kinematic while pulled, so collisions don't deflect it.
        Assert.True(Playing("GravityGunPickup") && ball.rb.isKinematic && !On("Ready"));
        // 0.7 s and 0.9 s bracket the 0.89 s pull: not yet carried, then carried.
        Host.Seconds(0.7f);
        Assert.False(On("Carry"));
        Host.Seconds(0.2f);
        Assert.True(On("Carry") && Near(ship.laserSpawnPoint.position, ball.transform.position));

        int killed = 0;
        Drone drone = Drone(new Vector3(8, 150));
        GameManager.instance.gameInstances.trainer.droneSpawner.OnDroneDestroyed += () => killed++;
        Host.Frames(2);
        float before = 0;
        Tap();
        // While the drone is active the lambda keeps storing the ball's speed, so once it is hit,
        // before holds the last speed measured before the impact.
        Assert.True(Host.Until(() => { if (drone.gameObject.activeSelf) before = ball.rb.velocity.magnitude; return !drone.gameObject.activeSelf; }, 1));
        // The ball passes through the drone and loses more than 50 of speed; killed counts the
        // spawner's destroyed event once.
        Assert.True(ball.rb.velocity.magnitude < before - 50 && killed == 1 && GameObject.Find("DroneExplosion(Clone)"));

        // Deactivating the ship also deactivates its ball within a frame.
        ship.Deactivate();
        Host.Frames(1);
        Assert.False(ball.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void ThePlasmaMineSticksToAWallAndItsBlastSparesOnlyShips()
    {
        Boot.Game();
        Walls(200);
        ship = Fly(PlasmaMineLauncher());
        PlasmaMine mine = Find<PlasmaMine>();
        List<float> own = Health(ship), other = Health(Target(new Vector3(30, 150)));
        Drone drone = Drone(new Vector3(-25, 170));
        Host.Frames(2);

        Tap();
        Tap();   // not stuck yet: nothing
        Assert.True(mine.transform.parent == null && mine.rb.velocity.y > 250 && !Playing("PlasmaMineDetonation"));
        // The mine becomes kinematic when it sticks; up to 1 s is allowed for the flight.
        Assert.True(Host.Until(() => mine.rb.isKinematic, 1));
        // Stuck on the wall at y 200 facing back down, with the projectile look swapped for the
        // deployed one.
        Assert.True(Near(new Vector2(0, 200), mine.transform.position) && Near(Vector2.down, mine.transform.up) && mine.rb.velocity == Vector2.zero
            && mine.deployed.activeSelf && !mine.projectile.activeSelf && Playing("PlasmaMineStick"));

        Tap();
        Assert.True(Playing("PlasmaMineDetonation") && mine.transform.Find("Explosion").GetComponent<ParticleSystem>().isPlaying && drone.gameObject.activeSelf);
        Host.Seconds(0.25f);
        // The drone is gone 0.25 s after detonation while neither ship's health changed.
        Assert.True(!drone.gameObject.activeSelf && own.Count + other.Count == 0);
        Host.Seconds(0.2f);
        // About 0.45 s after detonation the mine is back at the muzzle in projectile form.
        Assert.True(mine.transform.parent == ship.laserSpawnPoint && mine.rb.isKinematic && mine.projectile.activeSelf && !mine.deployed.activeSelf);

        // With the muzzle inside a wall the mine stays.
        ship.SetPositionAndRotation(new Vector3(0, 189), Quaternion.identity);
        Tap();
        // The tap leaves the mine parented and kinematic.
        Assert.True(mine.transform.parent == ship.laserSpawnPoint && mine.rb.isKinematic);
        NoErrors();
    }

    [Fact]
    public void TheMomentumGunBlastsTheFiveNearestOnceFlightHasChargedIt()
    {
        Boot.Game();
        ship = Fly(MomentumGun());
        // A crate and six aim targets in a row ahead.
        Rigidbody2D crate = Crate(0, 30);
        var hits = new int[6];
        AimExerciseTarget[] targets = Host.Build(() => Enumerable.Range(0, 6).Select(i =>
        {
            GameObject go = Boot.Obj("AimTarget", null, true, typeof(SpriteRenderer), typeof(MyTween), typeof(CircleCollider2D));
            // Targets sit at y 45, 60, 75, 90, 105 and 120, each with radius 5.
            go.transform.position = new Vector3(0, 45 + 15 * i);
            go.GetComponent<CircleCollider2D>().radius = 5;
            AimExerciseTarget t = go.AddComponent<AimExerciseTarget>();
            t.OnHit += () => hits[i]++;
            return t;
        }).ToArray());
        // Each target has SetFocus called before the first blast, and again before the second one.
        foreach (AimExerciseTarget t in targets) t.SetFocus();

        Tap();   // no momentum yet
        // stopMovement still false confirms no blast went off.
        Assert.False(hits.Sum() > 0 || Plays("MomentumBlast") || ship.stopMovement);

        // Flying away (stick right: world -y) builds momentum, in the same time on a slower phone.
        Application.targetFrameRate = 20;
        Stick(1, 0);
        Host.Seconds(0.45f);
        Assert.True(Plays("MomentumCharging") && !Plays("MomentumCharged"));
        Host.Seconds(1);
        Assert.True(Plays("MomentumCharged"));
        Application.targetFrameRate = 30;
        // Turned back to the row (stick left), still gliding.
        Stick(-1, 0);
        Host.Frames(2);
        Stick(0, 0);
        Tap();
        // With the crate at y 30 as the nearest body, the five nearest are the crate and the
        // targets at 45, 60, 75 and 90, so only the first four targets count a hit.
        Assert.Equal(new[] { 1, 1, 1, 1, 0, 0 }, hits);
        Assert.True(crate.velocity.y > 10 && Plays("MomentumBlast") && ship.stopMovement && ship.GetVelocity().y < -150 && !Plays("MomentumCharged"));

        // Charged again flying diagonally away, the blast meets nothing (its own ship is behind it): the row is not hit again, the ship recoils.
        foreach (AimExerciseTarget t in targets) t.SetFocus();
        Stick(1, -1);
        Host.Seconds(1.3f);
        Assert.True(Plays("MomentumCharged"));
        Tap();
        // The hit total stays at 4, and the ship's velocity points against its facing by more than
        // 150.
        Assert.True(ship.stopMovement && !Plays("MomentumCharged") && hits.Sum() == 4 && Vector2.Dot(ship.GetVelocity(), ship.transform.up) < -150);
        NoErrors();
    }
}

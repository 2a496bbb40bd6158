using System;
using System.Reflection;
using UnityEngine;
using CnControls;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>The ship and the five weapons as their prefabs hold them (child names, components, fields,
/// tags, layers the scripts use), walls, a drone, the Trainer's flight set-up and the thumbs.
/// A ship is a circle of radius 10, its muzzle (LaserSpawnPoint) 16 ahead.</summary>
public static class Ships
{
    public static GameObject Child(GameObject parent, string name, float y = 0, params Type[] components)
    {
        GameObject go = Boot.Obj(name, parent.transform, true, components);
        go.transform.localPosition = new Vector3(0, y);
        return go;
    }

    /// <summary>A particle effect that SetParticleSystemColor recolours.</summary>
    public static GameObject Effect(string name, bool play = false) => Host.Prefab(() => AddEffect(new GameObject(name), play));

    public static GameObject AddEffect(GameObject go, bool play)
    {
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        ps.playOnAwake = play;
        Type t = typeof(SetParticleSystemColor).GetNestedType("SystemConfiguration", BindingFlags.NonPublic);
        object config = Activator.CreateInstance(t);
        t.GetField("ps").SetValue(config, ps);
        t.GetField("setMainStartColor").SetValue(config, true);
        t.GetField("setTrailColor").SetValue(config, true);
        Array configs = Array.CreateInstance(t, 1);
        configs.SetValue(config, 0);
        go.AddComponent<SetParticleSystemColor>().Set("configurations", configs);
        return go;
    }

    public static T Body<T>(GameObject go, float mass, float drag = 0) where T : Collider2D
    {
        Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
        rb.mass = mass; rb.drag = drag;
        return go.AddComponent<T>();
    }

    public static GameObject Prefab<T>(string name, Action<GameObject> parts, params (string field, object value)[] fields) where T : Component => Host.Prefab(() =>
    {
        var go = new GameObject(name);
        parts?.Invoke(go);
        T c = go.AddComponent<T>();
        foreach (var f in fields) c.Set(f.field, f.value);
        return go;
    });

    /// <summary>The SpaceShip prefab; more adds what a mode needs (e.g. the LAN player's parts).</summary>
    public static GameObject Ship(GameObject weaponPrefab, Action<GameObject> more = null)
    {
        GameObject damage = Effect("Damage", true), explosion = Effect("Explosion", true);
        return Prefab<SpaceShip>("SpaceShip", ship =>
        {
            ship.tag = "Ship";
            Child(ship, "LaserSpawnPoint", 16);
            GameObject gfx = Child(ship, "GFX"), sprite = Child(gfx, "Sprite", 0, typeof(SpriteRenderer));
            Child(sprite, "Y", 0, typeof(SpriteRenderer));
            Child(sprite, "Z", 0, typeof(SpriteRenderer));
            Child(gfx, "Flame", 0, typeof(ParticleSystem));
            Child(gfx, "WeaponVFXSpawnPoint", 12);
            Body<CircleCollider2D>(ship, 1, 1).radius = 10;
            more?.Invoke(ship);
        }, ("maxVelocity", 200f), ("weaponPrefab", weaponPrefab), ("Acceleration", 500f), ("BoostStrength", 1500f),
            ("DamageParticleEffectPrefab", damage), ("ExplosionParticleEffectPrefab", explosion));
    }

    public static GameObject LaserGun()
    {
        GameObject flash = Prefab<MuzzleFlash>("MuzzleFlash", go => go.AddComponent<SpriteRenderer>(), ("time", 0.05f), ("sprites", new[] { Boot.Blank("Flash") }));
        GameObject laser = Prefab<Laser>("Laser", go => { go.tag = "Laser"; go.AddComponent<SpriteRenderer>(); Body<BoxCollider2D>(go, 0.1f).size = new Vector2(1, 6); Child(go, "Trail", 0, typeof(TrailRenderer)); },
            ("destroyVFXPrefab", Effect("Impact", true)));
        return Prefab<LaserGun>("LaserGun", null, ("muzzleFlashPrefab", flash), ("chargingVFXPrefab", Effect("Charging")), ("chargedVFXPrefab", Effect("Charged")),
            ("chargeShotVFXPrefab", Effect("ChargeShot")), ("chargedHitVFXPrefab", Effect("ChargedHit", true)), ("laserPrefab", laser), ("laserImpulse", 40f),
            ("baseAttackDamage", 10f), ("chargeAttackDamage", 20f), ("chargeShotDamageRadius", 20f));
    }

    public static GameObject ElectronGun()
    {
        GameObject shot = Prefab<Projectile>("ElectronProjectile", go => { go.AddComponent<SpriteRenderer>(); Body<BoxCollider2D>(go, 0.1f).size = new Vector2(1, 2); AddEffect(Child(go, "Hit"), false); });
        shot.GetComponent<Projectile>().Set("hitVFX", shot.transform.Find("Hit").GetComponent<ParticleSystem>());
        return Prefab<ElectronGun>("ElectronGun", null, ("muzzleFlashVFXPrefab", Effect("ElectronFlash")), ("projectilePrefab", shot),
            ("fireRate", 10f), ("impactDamage", 2f), ("impulse", 30f));
    }

    public static GameObject GravityWeapon()
    {
        GameObject ball = Prefab<GravityPickup>("GravityBall", go =>
        {
            go.tag = "GravityPickup"; go.layer = LayerMask.NameToLayer("GravityPickup");
            go.AddComponent<SpriteRenderer>(); go.AddComponent<TrailRenderer>();
            Body<CircleCollider2D>(go, 1, 1).radius = 4;
        }, ("velocityThreshold", 100f), ("collisionFeedbackForce", 50f));
        return Prefab<GravityWeapon>("GravityWeapon", null, ("readyToPickUpVFXPrefab", Effect("Ready")), ("carryVFXPrefab", Effect("Carry")), ("shootVFXPrefab", Effect("Shoot")),
            ("gravityPickupPrefab", ball), ("pickupRadius", 10f), ("impulse", 400f), ("gravityPickupLayerMask", (LayerMask)LayerMask.GetMask("GravityPickup")));
    }

    public static GameObject PlasmaMineLauncher()
    {
        GameObject mine = Prefab<PlasmaMine>("PlasmaMine", go => Body<CircleCollider2D>(go, 1).radius = 3, ("obstacleLayer", (LayerMask)LayerMask.GetMask("Obstacle")));
        mine.GetComponent<PlasmaMine>().Set("deployed", Child(mine, "Deployed", 0, typeof(SpriteRenderer))).Set("projectile", Child(mine, "Projectile", 0, typeof(SpriteRenderer)))
            .Set("explosion", AddEffect(Child(mine, "Explosion"), false).GetComponent<ParticleSystem>());
        return Prefab<PlasmaMineLauncher>("PlasmaMineLauncher", null, ("launchForce", 300f), ("plasmaMinePrefab", mine), ("explosionDamageRadius", 40f));
    }

    public static GameObject MomentumGun() => Prefab<MomentumGun>("MomentumGun", null, ("maxMomentum", 50f), ("chargeMultiplier", 3f), ("chargeShotDamageRadius", 5f),
        ("chargingVFXPrefab", Effect("MomentumCharging")), ("chargedVFXPrefab", Effect("MomentumCharged")), ("projectileVFXPrefab", Effect("MomentumBlast")));

    /// <summary>A ship placed in the scene, facing angle degrees (0 is world up).</summary>
    public static SpaceShip Spawn(GameObject shipPrefab, Vector3 at, float angle = 0)
        => UnityEngine.Object.Instantiate(shipPrefab, at, Quaternion.Euler(0, 0, angle)).GetComponent<SpaceShip>();

    /// <summary>The player's ship at the origin facing up, with the PlayerController, both made active as the Trainer does.</summary>
    public static SpaceShip Fly(GameObject weaponPrefab)
    {
        SpaceShip ship = Spawn(Ship(weaponPrefab), Vector3.zero);
        GameManager.instance.gameInstances.playerOneShip = ship;
        Host.Build(() => Boot.Obj("PlayerController").AddComponent<PlayerController>().Set("isSinglePlayer", true)).ActivateController();
        ship.Activate();
        Host.Frames(1);
        return ship;
    }

    /// <summary>The stick held at (x, y), (0, 0) released.</summary>
    public static void Stick(float x, float y) { CnInputManager.SetAxis("Horizontal", x); CnInputManager.SetAxis("Vertical", y); }

    /// <summary>The attack button pressed (or released) and the frames until the ship has acted on it.</summary>
    public static void Press() { CrossPlatformInputManager.SetButtonDown("AttackP1"); Host.Frames(3); }
    public static void Release() { CrossPlatformInputManager.SetButtonUp("AttackP1"); Host.Frames(3); }
    public static void Tap() { Press(); Release(); }

    /// <summary>The arena's four walls (boxes on the Obstacle layer), their inner faces half away from the centre;
    /// thick 0 makes them edges.</summary>
    public static void Walls(float half, float thick = 20)
    {
        foreach (Vector2 d in new[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right })
        {
            GameObject wall = Boot.Obj("Wall");
            wall.layer = LayerMask.NameToLayer("Obstacle");
            wall.transform.position = d * (half + thick / 2);
            wall.AddComponent<BoxCollider2D>().size = d.x == 0 ? new Vector2(2 * half + 2 * thick, thick) : new Vector2(thick, 2 * half + 2 * thick);
        }
    }

    /// <summary>A drone as its spawner hands it out (placed, then Init); the trainer's spawner, kept
    /// inactive, counts its death.</summary>
    public static Drone Drone(Vector3 at)
    {
        var game = GameManager.instance.gameInstances;
        if (game.trainer == null)
        {
            game.trainer = Boot.Obj("Trainer", null, false).AddComponent<Trainer>();
            game.trainer.droneSpawner = Boot.Obj("DroneSpawner", null, false).AddComponent<DroneSpawner>();
        }
        Drone drone = UnityEngine.Object.Instantiate(DronePrefab(null, new Vector2(50, 50), new Vector2(10, 10)), at, Quaternion.identity).GetComponent<Drone>();
        drone.Init();
        return drone;
    }

    /// <summary>A drone prefab: Drone with "GFX" and two health lights under "GFX/HealthIndicators", a circle of
    /// radius 5 with a body, speed and health ranges (min, max); kind adds its movement script and weapon.</summary>
    public static GameObject DronePrefab(Action<GameObject> kind, Vector2 speed, Vector2 health) => Prefab<Drone>("Drone", go =>
    {
        GameObject lights = Child(Child(go, "GFX"), "HealthIndicators");
        Child(lights, "A", 0, typeof(SpriteRenderer));
        Child(lights, "B", 0, typeof(SpriteRenderer));
        Body<CircleCollider2D>(go, 1).radius = 5;
        kind?.Invoke(go);
    }, ("minMaxVelocity", speed), ("minMaxHealth", health), ("destructionVFX", Effect("DroneExplosion", true)));
}

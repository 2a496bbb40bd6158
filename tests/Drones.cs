using System;
using System.Linq;
using UnityEngine;
using EZCameraShake;
using static Boot;
using static Ships;

/// <summary>The drones' side of the Exercise scene (spawner with its six prefabs, environment, edge walls round
/// a 200 half-width arena, camera with its shaker), the drone and shooting exercises. Drones spawn at Points,
/// outside the walls, facing in; the ship starts at (0, 60) facing up, on the Player layer the beams look for.</summary>
public static class Drones
{
    public static readonly Vector2[] Points = { new Vector2(0, 260), new Vector2(260, 0), new Vector2(0, -260), new Vector2(-260, 0) };
    static LayerMask Player => LayerMask.GetMask("Player");
    static Quaternion Z(float angle) => Quaternion.Euler(0, 0, angle);
    static GameObject Layered(GameObject go) { go.layer = LayerMask.NameToLayer("Drone"); return go; }
    static Vector2 Range(float min, float max) => new Vector2(min, max);

    /// <summary>A drone's laser, on the Drone layer (a drone's sight ray passes it).</summary>
    public static GameObject Laser() => Prefab<DroneLaser>("DroneLaser", go =>
    {
        Body<BoxCollider2D>(Layered(go), 1).size = new Vector2(1, 4);
        go.AddComponent<SpriteRenderer>().tag = "DroneProjectile";
    });

    public static GameObject Follow() => DronePrefab(go => go.AddComponent<Predator>().Set("seekForce", 100f), Range(40, 60), Range(25, 35));
    public static GameObject Shooter() => DronePrefab(go => go.AddComponent<Hunter>().Set("seekForce", 100f).gameObject
        .AddComponent<DroneWeapon>().Set("laserPrefab", Laser()).Set("laserImpulse", 120f).Set("fireRate", 2f), Range(60, 60), Range(10, 10));
    public static GameObject Link() => DronePrefab(go => go.AddComponent<LineRenderer>().gameObject.AddComponent<LinkDrone>().Set("lookForConnectionsWait", 0.5f)
        .Set("seekForce", 100f).Set("maxConnectionRange", 250f).Set("playerLayer", Player), Range(20, 20), Range(10, 10));
    public static GameObject Lite() => DronePrefab(go => go.AddComponent<SteeringBehaviour>().Set("maxForce", 4f).Set("maxVelocity", 60f).Set("drag", 1f)
        .gameObject.AddComponent<Reaper>(), Range(60, 60), Range(10, 10));
    public static GameObject Circler(Vector2 centre, float radius) => DronePrefab(go => go.AddComponent<DroneX>().Set("center", centre).Set("radius", radius), Range(0, 0), Range(10, 10));

    /// <summary>A mega drone (tagged Drone, turning 15 degrees a second): a circle of radius 20 on a kinematic body and
    /// four "Part" children, each a health light with a circle of radius 8; part adds each part's pieces.</summary>
    static GameObject Mega<T>(Action<GameObject, int> part, params (string field, object value)[] fields) where T : Component => Host.Prefab(() =>
    {
        GameObject go = Layered(Obj(typeof(T).Name));
        go.tag = "Drone";
        Body<CircleCollider2D>(go, 1).radius = 20;
        go.GetComponent<Rigidbody2D>().isKinematic = true;
        var lights = Enumerable.Range(0, 4).Select(i =>
        {
            GameObject p = Layered(Obj("Part", go.transform, true, typeof(SpriteRenderer)));
            p.AddComponent<CircleCollider2D>().radius = 8;
            part(p, i);
            return p.GetComponent<SpriteRenderer>();
        }).ToArray();
        T c = go.AddComponent<T>().Set("destructionVFXPrefab", Effect("MegaExplosion", true)).Set("turnSpeed", 15f).Set("healthIndicators", lights);
        foreach (var f in fields) c.Set(f.field, f.value);
        return go;
    });

    /// <summary>Parts at its centre (their circles 35 out), weapons firing outward from 50 up and down; health 50.</summary>
    public static GameObject MegaDrone()
    {
        GameObject laser = Laser(), mega = Mega<MegaDrone>((p, i) => p.GetComponent<CircleCollider2D>().offset = Z(90 * i) * Vector2.up * 35, ("maxHealth", 50f));
        foreach (float a in new[] { 0f, 180f })
            Obj("Weapon", mega.transform).AddComponent<MegaDroneWeapon>().Set("laserPrefab", laser).Set("impulse", 300f).Set("fireRate", 2f)
                .transform.SetPositionAndRotation(Z(a) * Vector2.up * 50, Z(a));
        mega.GetComponent<MegaDrone>().Set("droneParts", mega.GetComponentsInChildren<SpriteRenderer>().Select(s => s.gameObject).ToArray());
        return mega;
    }

    /// <summary>Parts 40 out on their own sides, each with a "Laser" line child; pulsing out to 50; health 30-50 (hardcore 60-80).</summary>
    public static GameObject MegaDrone2()
    {
        GameObject mega = Mega<MegaDrone2>((p, i) =>
        {
            p.transform.SetPositionAndRotation(Z(90 * i) * Vector2.up * 40, Z(90 * i));
            Obj("Laser", p.transform, true, typeof(LineRenderer));
            p.AddComponent<MegaDrone2Part>().Set("playerLayer", Player);
        }, ("maxDistance", 50f), ("minMaxHealthNormal", Range(30, 50)), ("minMaxHealthHardcore", Range(60, 80)));
        mega.GetComponent<MegaDrone2>().Set("droneParts", mega.GetComponentsInChildren<MegaDrone2Part>());
        return mega;
    }

    /// <summary>ExerciseScene's more.</summary>
    public static void Arena(Trainer trainer)
    {
        Walls(200, 0);
        trainer.droneSpawner = Obj("DroneSpawner").AddComponent<DroneSpawner>().Set("followDronePrefab", Follow()).Set("shooterDronePrefab", Shooter())
            .Set("linkDronePrefab", Link()).Set("megaDronePrefab", MegaDrone()).Set("megaDrone2Prefab", MegaDrone2()).Set("liteDronePrefab", Lite());
        trainer.droneEnvironment = Obj("DroneEnvironment").AddComponent<DroneEnvironment>();
        Obj("Main Camera", null, true, typeof(Camera)).AddComponent<CameraShaker>();
        ((SpaceShip)trainer.Get("playerShip")).gameObject.layer = LayerMask.NameToLayer("Player");
    }

    static GameObject Exercise<T>(Action<GameObject, T> more) where T : Component => Host.Prefab(() =>
    {
        GameObject go = Obj(typeof(T).Name);
        Obj("ShipSpawnPoint", go.transform).transform.localPosition = new Vector2(0, 60);
        more(go, go.AddComponent<T>().Set("weaponPrefab", LaserGun()).Set("description", "destroy every drone"));
        return go;
    });

    /// <summary>A DroneExercise with these entries; its spawn-point prefab holds a slot per point, the point its first child.</summary>
    public static GameObject Exercise(Vector2[] at, params (float wait, DroneSpawner.DroneType type, bool afterAll)[] entries)
    {
        GameObject points = Host.Prefab(() =>
        {
            GameObject go = Obj("DroneSpawnPoints");
            foreach (Vector2 p in at)
                Obj("Point", Obj("Slot", go.transform).transform).transform.SetPositionAndRotation(p, Z(Mathf.Atan2(p.x, -p.y) * Mathf.Rad2Deg));
            return go;
        });
        return Exercise<DroneExercise>((go, e) => e.Set("shipSpawnPoint", go.transform.GetChild(0)).Set("droneSpawnPointsPrefab", points)
            .Set("spawnSettings", entries.Select(x => new DroneExercise.SpawnSettings { wait = x.wait, type = x.type, spawnAfterAllPreviousDronesDestroyed = x.afterAll }).ToArray()));
    }

    /// <summary>A ShootingExercise with a DroneWave child per wave holding these drones at their places.</summary>
    public static GameObject Shooting(params (GameObject drone, Vector2 at)[][] waves) => Exercise<ShootingExercise>((go, e) =>
    {
        foreach (var wave in waves)
        {
            Transform w = Obj("Wave", go.transform, true, typeof(DroneWave)).transform;
            foreach (var d in wave) UnityEngine.Object.Instantiate(d.drone, d.at, Quaternion.identity, w);
        }
    });
}

using System;
using System.Linq;
using UnityEngine;
using EZCameraShake;
using static Boot;
using static Ships;

/// <summary>The drones' side of the Exercise scene (spawner with its six prefabs, environment, edge walls round
/// a 200 half-width arena, camera with its shaker) and the drone and shooting exercise prefabs. Drones spawn
/// outside the walls at Points (facing in); the ship starts at ShipAt on the Player layer, facing up.</summary>
public static class Drones
{
    public static readonly Vector2 ShipAt = new Vector2(0, 60);
    public static readonly Vector2[] Points = { new Vector2(0, 260), new Vector2(260, 0), new Vector2(0, -260), new Vector2(-260, 0) };

    static GameObject Layered(GameObject go) { go.layer = LayerMask.NameToLayer("Drone"); return go; }

    /// <summary>A drone's laser (on the Drone layer, so a drone's sight ray passes it).</summary>
    public static GameObject Laser() => Prefab<DroneLaser>("DroneLaser", go =>
    {
        Layered(go).tag = "DroneProjectile";
        go.AddComponent<SpriteRenderer>();
        Body<BoxCollider2D>(go, 1).size = new Vector2(1, 4);
    });

    public static GameObject Follow() => DronePrefab(go => go.AddComponent<Predator>().Set("seekForce", 100f), new Vector2(40, 60), new Vector2(25, 35));

    public static GameObject Shooter() => DronePrefab(go =>
    {
        go.AddComponent<Hunter>().Set("seekForce", 100f);
        go.AddComponent<DroneWeapon>().Set("laserPrefab", Laser()).Set("laserImpulse", 120f).Set("fireRate", 2f);
    }, new Vector2(60, 60), new Vector2(10, 10));

    public static GameObject Link() => DronePrefab(go =>
    {
        go.AddComponent<LineRenderer>();
        go.AddComponent<LinkDrone>().Set("lookForConnectionsWait", 0.5f).Set("seekForce", 100f).Set("maxConnectionRange", 250f)
            .Set("playerLayer", (LayerMask)LayerMask.GetMask("Player"));
    }, new Vector2(20, 20), new Vector2(10, 10));

    public static GameObject Lite() => DronePrefab(go =>
    {
        go.AddComponent<SteeringBehaviour>().Set("maxForce", 4f).Set("maxVelocity", 60f).Set("drag", 1f);
        go.AddComponent<Reaper>();
    }, new Vector2(60, 60), new Vector2(10, 10));

    /// <summary>A drone that circles centre at radius.</summary>
    public static GameObject Circler(Vector2 centre, float radius) => DronePrefab(go =>
        go.AddComponent<DroneX>().Set("center", centre).Set("radius", radius), new Vector2(0, 0), new Vector2(10, 10));

    /// <summary>A mega drone: root circle (radius 20, kinematic body) and four parts, each a health light with a
    /// circle (radius 8) on its own side; part adds each part's own pieces.</summary>
    static GameObject Mega<T>(string name, Action<GameObject, int> part, params (string, object)[] fields) where T : Component => Host.Prefab(() =>
    {
        GameObject go = Layered(Obj(name));
        go.tag = "Drone";
        Body<CircleCollider2D>(go, 1).radius = 20;
        go.GetComponent<Rigidbody2D>().isKinematic = true;
        GameObject[] parts = Enumerable.Range(0, 4).Select(i =>
        {
            GameObject p = Layered(Obj("Part", go.transform, true, typeof(SpriteRenderer)));
            p.AddComponent<CircleCollider2D>().radius = 8;
            part(p, i);
            return p;
        }).ToArray();
        T c = go.AddComponent<T>().Set("destructionVFXPrefab", Effect("MegaExplosion", true)).Set("turnSpeed", 15f)
            .Set("healthIndicators", parts.Select(p => p.GetComponent<SpriteRenderer>()).ToArray());
        foreach (var f in fields) c.Set(f.Item1, f.Item2);
        return go;
    });

    /// <summary>Parts at its centre (their circles 35 out), two weapons firing outward from 50 up and down; health 50.</summary>
    public static GameObject MegaDrone()
    {
        GameObject laser = Laser();
        GameObject mega = Mega<MegaDrone>("MegaDrone", (p, i) => p.GetComponent<CircleCollider2D>().offset = Quaternion.Euler(0, 0, 90 * i) * Vector2.up * 35, ("maxHealth", 50f));
        foreach (float angle in new[] { 0f, 180f })
        {
            GameObject weapon = Obj("Weapon", mega.transform);
            weapon.transform.SetPositionAndRotation(Quaternion.Euler(0, 0, angle) * Vector2.up * 50, Quaternion.Euler(0, 0, angle));
            weapon.AddComponent<MegaDroneWeapon>().Set("laserPrefab", laser).Set("impulse", 300f).Set("fireRate", 2f);
        }
        mega.GetComponent<MegaDrone>().Set("droneParts", mega.GetComponentsInChildren<SpriteRenderer>().Select(s => s.gameObject).ToArray());
        return mega;
    }

    /// <summary>Parts 40 out on their own sides, each with a "Laser" line; pulsing out to 50; health 30-50 (hardcore 60-80).</summary>
    public static GameObject MegaDrone2()
    {
        GameObject mega = Mega<MegaDrone2>("MegaDrone2", (p, i) =>
        {
            p.transform.SetPositionAndRotation(Quaternion.Euler(0, 0, 90 * i) * Vector2.up * 40, Quaternion.Euler(0, 0, 90 * i));
            Obj("Laser", p.transform, true, typeof(LineRenderer));
            p.AddComponent<MegaDrone2Part>().Set("playerLayer", (LayerMask)LayerMask.GetMask("Player"));
        }, ("maxDistance", 50f), ("minMaxHealthNormal", new Vector2(30, 50)), ("minMaxHealthHardcore", new Vector2(60, 80)));
        mega.GetComponent<MegaDrone2>().Set("droneParts", mega.GetComponentsInChildren<MegaDrone2Part>());
        return mega;
    }

    /// <summary>ExerciseScene's more: the drones' side of the Exercise scene.</summary>
    public static void Arena(Trainer trainer)
    {
        Walls(200, 0);
        trainer.droneSpawner = Obj("DroneSpawner").AddComponent<DroneSpawner>().Set("followDronePrefab", Follow()).Set("shooterDronePrefab", Shooter())
            .Set("linkDronePrefab", Link()).Set("megaDronePrefab", MegaDrone()).Set("megaDrone2Prefab", MegaDrone2()).Set("liteDronePrefab", Lite());
        trainer.droneEnvironment = Obj("DroneEnvironment").AddComponent<DroneEnvironment>();
        Obj("Main Camera", null, true, typeof(Camera)).AddComponent<CameraShaker>();
        ((SpaceShip)trainer.Get("playerShip")).gameObject.layer = LayerMask.NameToLayer("Player");
    }

    static GameObject Exercise<T>(string name, Action<GameObject, T> more) where T : Component => Host.Prefab(() =>
    {
        GameObject go = Obj(name);
        Obj("ShipSpawnPoint", go.transform).transform.localPosition = ShipAt;
        more(go, go.AddComponent<T>().Set("weaponPrefab", LaserGun()).Set("description", "destroy every drone"));
        return go;
    });

    public static GameObject Exercise(params (float wait, DroneSpawner.DroneType type, bool afterAll)[] entries) => Exercise(Points, entries);

    /// <summary>A DroneExercise with these entries; its spawn-point prefab holds a slot at the origin per point
    /// (each facing the centre), the point its first child.</summary>
    public static GameObject Exercise(Vector2[] at, params (float wait, DroneSpawner.DroneType type, bool afterAll)[] entries)
    {
        GameObject points = Host.Prefab(() =>
        {
            GameObject go = Obj("DroneSpawnPoints");
            foreach (Vector2 p in at)
                Obj("Point", Obj("Slot", go.transform).transform).transform.SetPositionAndRotation(p, Quaternion.Euler(0, 0, Mathf.Atan2(p.x, -p.y) * Mathf.Rad2Deg));
            return go;
        });
        return Exercise<DroneExercise>("DroneExercise", (go, e) => e.Set("shipSpawnPoint", go.transform.GetChild(0)).Set("droneSpawnPointsPrefab", points)
            .Set("spawnSettings", entries.Select(x => new DroneExercise.SpawnSettings { wait = x.wait, type = x.type, spawnAfterAllPreviousDronesDestroyed = x.afterAll }).ToArray()));
    }

    /// <summary>A ShootingExercise (time limit 60) with a DroneWave child per wave holding these drone prefabs at their places.</summary>
    public static GameObject Shooting(params (GameObject drone, Vector2 at)[][] waves) => Exercise<ShootingExercise>("ShootingExercise", (go, e) =>
    {
        e.Set("timeLimit", 60);
        foreach (var wave in waves)
        {
            Transform w = Obj("Wave", go.transform, true, typeof(DroneWave)).transform;
            foreach (var d in wave) UnityEngine.Object.Instantiate(d.drone, d.at, Quaternion.identity, w);
        }
    });
}

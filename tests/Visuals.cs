using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Builders for visual parts as their prefabs hold them: particle colours, a player ship and its bars.</summary>
public static class Visuals
{
    /// <summary>A particle system whose SetParticleSystemColor recolours its start and trail colours.</summary>
    public static SetParticleSystemColor Particles(string name, Transform parent = null)
    {
        GameObject go = Boot.Obj(name, parent, true, typeof(ParticleSystem));
        Type t = typeof(SetParticleSystemColor).GetNestedType("SystemConfiguration", System.Reflection.BindingFlags.NonPublic);
        object config = Activator.CreateInstance(t);
        t.GetField("ps").SetValue(config, go.GetComponent<ParticleSystem>());
        t.GetField("setMainStartColor").SetValue(config, true);
        t.GetField("setTrailColor").SetValue(config, true);
        Array configs = Array.CreateInstance(t, 1);
        configs.SetValue(config, 0);
        return go.AddComponent<SetParticleSystemColor>().Set("configurations", configs);
    }

    /// <summary>The laser gun prefab with its muzzle flash and charge effect prefabs.</summary>
    public static GameObject LaserGun()
    {
        GameObject flash = Host.Prefab(() => Boot.Obj("MuzzleFlash", null, true, typeof(SpriteRenderer), typeof(MuzzleFlash)));
        GameObject vfx = Host.Prefab(() => Particles("ChargeVFX").gameObject);
        return Host.Prefab(() => Boot.Obj("LaserGun").AddComponent<LaserGun>().Set("muzzleFlashPrefab", flash)
            .Set("chargingVFXPrefab", vfx).Set("chargedVFXPrefab", vfx).Set("chargeShotVFXPrefab", vfx).gameObject);
    }

    /// <summary>A player ship with the children SpaceShip looks up; wrap in Host.Build or Host.Prefab.</summary>
    public static SpaceShip Ship(GameObject weaponPrefab, Transform parent = null)
    {
        GameObject ship = Boot.Obj("Ship", parent, true, typeof(Rigidbody2D), typeof(CircleCollider2D));
        Boot.Obj("LaserSpawnPoint", ship.transform);
        Transform gfx = Boot.Obj("GFX", ship.transform).transform;
        Transform sprite = Boot.Obj("Sprite", gfx, true, typeof(SpriteRenderer)).transform;
        Boot.Obj("Y", sprite, true, typeof(SpriteRenderer));
        Boot.Obj("Z", sprite, true, typeof(SpriteRenderer));
        Boot.Obj("Flame", gfx, true, typeof(ParticleSystem));
        Boot.Obj("WeaponVFXSpawnPoint", gfx);
        return ship.AddComponent<SpaceShip>().Set("weaponPrefab", weaponPrefab);
    }

    /// <summary>The ship's bars: ShipUI/Bar/{Ammo, Remaining Ammo, Remaining Health}.</summary>
    public static ShipUI Bars(Transform ship, bool hide = false)
    {
        Transform bar = Boot.Obj("Bar", Boot.Obj("ShipUI", ship, true, typeof(RectTransform)).transform, true, typeof(RectTransform)).transform;
        foreach (string name in new[] { "Ammo", "Remaining Ammo", "Remaining Health" }) Boot.UIElement<Image>(name, bar);
        return bar.parent.gameObject.AddComponent<ShipUI>().Set("hide", hide);
    }
}

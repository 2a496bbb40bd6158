using UnityEngine;
using EZObjectPools;

public class ElectronGun : MonoBehaviour, IWeapon
{
    [SerializeField]
    GameObject muzzleFlashVFXPrefab;
    ParticleSystem muzzleFlashVFX;

    [SerializeField]
    GameObject projectilePrefab;
    EZObjectPool projectilePool;

    [SerializeField]
    float fireRate;
    float nextFireIn;

    SpaceShip ship;

    [SerializeField]
    float impactDamage;

    [SerializeField]
    float impulse;

    AudioSource fireSFX;
    Color defaultColorX;
    Color defaultColorY;

    /// <summary>
    /// Down and Up start and stop the effects, while Hold fires at the limited rate.
    /// </summary>
    public void HandleAttackInput(SpaceShip.AttackInput input)
    {
        // Plays the Electron Gun sound and calls the muzzle flash
        if (input == SpaceShip.AttackInput.Down)
        {
            muzzleFlashVFX.Play();
            fireSFX.Play();
        }

        // Stops the Electron Gun sound and the muzzle flash
        else if (input == SpaceShip.AttackInput.Up)
        {
            muzzleFlashVFX.Stop();
            fireSFX.Stop();
        }

        // Fires the Electron bullets while the 'Fire' button is held down
        else if (input == SpaceShip.AttackInput.Hold && Time.time > nextFireIn)
        {
            Fire();
            // fireRate is shots per second; with 10 the gap is 0.1 s. With 0 the gap is infinite
            // and Hold never fires again.
            nextFireIn = Time.time + 1f / fireRate;

        }
    }

    public void Setup()
    {
        // fireSFX is only assigned in Start, so it is null if Setup runs first.
        if (fireSFX != null)
        {
            fireSFX.Stop();
        }
    }

    void Fire()
    {
        // If no pooled projectile is free, this shot is dropped.
        if (projectilePool.TryGetNextObject(ship.laserSpawnPoint.position, ship.laserSpawnPoint.rotation, out GameObject go))
        {
            //Handle Electron Gun's Color
            go.GetComponent<Projectile>().Fire(impactDamage, impulse);
            go.GetComponent<SpriteRenderer>().color = defaultColorX;

            go.GetComponentInChildren<SetParticleSystemColor>().SetColor(defaultColorX, defaultColorY);
        }
    }

    void Start()
    {
        defaultColorX = Singleton<GameManager>.instance.GetColor(-0.03f);
        defaultColorY = Singleton<GameManager>.instance.GetColor(0.04f);

        fireSFX = AudioManager.instance.GetSoundSource("ElectronGunFire");

        ship = GetComponentInParent<SpaceShip>();

        // Projectiles are reused from a pool of 15, so fire rate times projectile lifetime must
        // stay within that.
        projectilePool = EZObjectPool.CreateObjectPool(projectilePrefab, "ElectronProjectiles", 15, false, true, false);

        // Parenting under the spawn point keeps the muzzle flash on the ship.
        muzzleFlashVFX = Instantiate(muzzleFlashVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<ParticleSystem>();
        muzzleFlashVFX.GetComponent<SetParticleSystemColor>().SetColor(defaultColorX, defaultColorY);

        //Increase the damage when local player is playing a single player game and the difficulty is Normal
        if (ship.IsSinglePlayer && Singleton<GameManager>.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal)
            impactDamage *= 1.8f;
    }
}

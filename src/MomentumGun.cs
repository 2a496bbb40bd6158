/*
 * Builds a charge from the parent ship's speed and spends a full charge on one wide shot. Update
 * calls GainMomentum each frame, which adds to momentumGained, caps it at maxMomentum and switches
 * the charging and charged particle effects on and off. HandleAttackInput fires only on a press
 * while the charge is full: it sweeps a circle forward from the ship's laser spawn point, damages
 * and pushes what it hits, kicks the ship backward and empties the charge. Start must run first,
 * since it finds the ship and creates the effects that both other paths use.
 */
using System;
using UnityEngine;

public class MomentumGun : MonoBehaviour, IWeapon
{
    private const float momentumThreshold = 1f;

    [SerializeField]
    private float maxMomentum;

    [SerializeField]
    [Range(2, 6)]
    private float chargeMultiplier;

    [Tooltip("Force to apply on target if it has a rigidbody")]
    [SerializeField]
    private float maxTargetKnockbackForce = 24000f;

    [SerializeField]
    private float maxShipKnockbackForce = 16000f;

    [SerializeField]
    private float chargeShotDamageRadius;

    [SerializeField]
    private GameObject chargingVFXPrefab;

    [SerializeField]
    private GameObject chargedVFXPrefab;

    [SerializeField]
    private GameObject projectileVFXPrefab;

    private float baseAttackDamage;

    private float momentumGained;

    private RaycastHit2D[] chargeShotHits;

    private SpaceShip ship;

    private ParticleSystem chargingVFX;

    private ParticleSystem chargedVFX;

    private ParticleSystem projectileVFX;

    public void HandleAttackInput(SpaceShip.AttackInput input)
    {
        // A press with less than a full charge does nothing and keeps the charge, and holds and
        // releases are ignored even when the charge is full.
        if (momentumGained >= maxMomentum && input == SpaceShip.AttackInput.Down)
        {
            // The hit buffer has five slots, so at most five colliders are damaged per shot,
            // however many lie in the sweep's path.
            int hitCount = Physics2D.CircleCastNonAlloc(ship.laserSpawnPoint.position, chargeShotDamageRadius, ship.laserSpawnPoint.up, chargeShotHits, float.MaxValue);

            // Only this cast's hits are walked: slots past the count keep an earlier cast's hits.
            for (int i = 0; i < hitCount; i++)
            {
                if (chargeShotHits[i].collider != null)
                {
                    IDamageable damageable = chargeShotHits[i].collider.GetComponent<IDamageable>();

                    if (damageable != null)
                    {
                        // With a base damage of 10 and a multiplier of 3, each target hit takes
                        // 30.
                        damageable.TakeDamage(baseAttackDamage * chargeMultiplier);
                    }

                    Rigidbody2D rb = chargeShotHits[i].collider.GetComponent<Rigidbody2D>();

                    if (rb != null)
                    {
                        rb.AddForce(transform.up * maxTargetKnockbackForce);
                    }
                }
            }

            // The recoil pushes the ship opposite to the way it faces.
            ship.ApplyKnockback(maxShipKnockbackForce, -ship.transform.up);

            projectileVFX.Play();

            momentumGained = 0f;
        }
    }

    public void SetBaseAttackDamage(int damage)
    {
        baseAttackDamage = damage;
    }

    public void Setup()
    {
        momentumGained = 0f;
    }

    private void GainMomentum()
    {
        // Speed at or below 1 wipes all stored charge, so the ship has to keep moving to build it.
        // At speed 10 it gains 3 a second, 0.1 a frame at the game's 30 frames a second.
        if (ship.GetVelocity().magnitude > momentumThreshold)
        {
            momentumGained += ship.GetVelocity().magnitude * 0.3f * Time.deltaTime;

            momentumGained = Mathf.Clamp(momentumGained, 0f, maxMomentum);
        }
        else
        {
            momentumGained = 0f;
        }

        //vfx
        if (momentumGained > 0.1f * maxMomentum)
        {
            if (!chargingVFX.isPlaying)
            {
                chargingVFX.Play();
            }
        }
        else if (chargingVFX.isPlaying)
        {
            chargingVFX.Stop();
        }

        if (momentumGained >= maxMomentum)
        {
            if (!chargedVFX.isPlaying)
            {
                chargedVFX.Play();
            }
        }
        else if (chargedVFX.isPlaying)
        {
            chargedVFX.Stop();
        }
    }

    private void Start()
    {
        ship = GetComponentInParent<SpaceShip>();

        chargeShotHits = new RaycastHit2D[5];

        // The charging and charged particles are found in the prefabs' children, but the
        // projectile particles must sit on the prefab's root object.
        chargingVFX = Instantiate(chargingVFXPrefab, ship.weaponVFXSpawnPoint).GetComponentInChildren<ParticleSystem>();

        chargedVFX = Instantiate(chargedVFXPrefab, ship.weaponVFXSpawnPoint).GetComponentInChildren<ParticleSystem>();

        projectileVFX = Instantiate(projectileVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<ParticleSystem>();

        // Aligning the gun with the spawn point makes the transform.up used for target knockback
        // match the firing direction.
        transform.SetPositionAndRotation(ship.laserSpawnPoint.position, ship.laserSpawnPoint.rotation);
    }

    private void Update()
    {
        GainMomentum();
    }
}

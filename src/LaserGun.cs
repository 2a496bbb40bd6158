using System;
using UnityEngine;

/// <summary>
/// The Player's weapon, the Laser Gun.
/// </summary>
public class LaserGun : MonoBehaviour, IWeapon
{
    /// <summary>
    /// The time that the Player holds down the fire input.
    /// </summary>
    [SerializeField]
    private float chargeTime = 2.5f;

    /// <summary>
    /// The speed in which the laser travels after leaving the Player's Ship.
    /// </summary>
    [SerializeField]
    private float laserImpulse = 2000f;

    /// <summary>
    /// How many basic shots can be fired per second.
    /// </summary>
    [SerializeField]
    private float fireRate = 1f;

    /// <summary>
    /// Only applies to single player
    /// </summary>
    private float fireReadyTime;
    /// <summary>
    /// How long the Player has held down attack button for.
    /// </summary>
    private float timeElapsedButtonHeld;

    /// <summary>
    /// VFX prefab for muzzle flash.
    /// </summary>
    [SerializeField]
    private GameObject muzzleFlashPrefab;

    /// <summary>
    /// VFX prefab for charging VFX.
    /// </summary>
    [SerializeField]
    private GameObject chargingVFXPrefab;

    /// <summary>
    /// VFX prefab for charged VFX.
    /// </summary>
    [SerializeField]
    private GameObject chargedVFXPrefab;

    /// <summary>
    /// VFX Prefab for Charge Shot.
    /// </summary>
    [SerializeField]
    private GameObject chargeShotVFXPrefab;

    /// <summary>
    /// Instantiated with muzzleFlashPrefab. Used to play VFX when shooting.
    /// </summary>
    private MuzzleFlash muzzleFlash;

    /// <summary>
    /// Instantiated with chargingVFXPrefab. Used to play VFX when charging.
    /// </summary>
    private SetParticleSystemColor chargingVFX;

    /// <summary>
    /// Instantiated with chargedVFXPrefab. Used to play VFX when charged.
    /// </summary>
    private SetParticleSystemColor chargedVFX;

    /// <summary>
    /// Instantiated with chargeShotVFXPrefab. Used to play VFX when charge shot is used.
    /// </summary>

    private SetParticleSystemColor chargedShotVFX;

    /// <summary>
    /// How much damage a shot from the laser gun shouldd inflict.
    /// </summary>
    [SerializeField]
    private float baseAttackDamage;
    
    /// <summary>
    /// How much damage a Charge shot should inflict. Only applies to single player
    /// </summary>
    [SerializeField]
    [Tooltip("Only applies to single player")]
    private float chargeAttackDamage;

    /// <summary>
    /// Prefab of the Laser that shoots out.
    /// </summary>
    [SerializeField]
    private GameObject laserPrefab;

    /// <summary>
    /// How powerful the Player's recoil is after firing.
    /// </summary>
    [SerializeField]
    private float shipRecoilForce = 16000f;

    /// <summary>
    /// The radius of the Charge shot effect.
    /// </summary>
    [SerializeField]
    private float chargeShotDamageRadius;

    /// <summary>
    /// Array in which to store the hits of a Charge shot.
    /// </summary>
    private RaycastHit2D[] chargeShotHits;

    /// <summary>
    /// SpaceShip this gun is part of.
    /// </summary>
    private SpaceShip ship;

    /// <summary>
    /// Networked version of Player class
    /// </summary>
    private NetworkPlayer networkPlayer;

    /// <summary>
    /// References to the audio sources that play when firing and charging the weapon.
    /// </summary>
    private AudioSource laserFireSFX, chargeSFX;
    /// <summary>
    /// Player one and player two sources are separate so both ships can sound at once with distinct
    /// audio.
    /// </summary>
    private AudioSource laserFireSFXp1, laserFireSFXp2;
    private AudioSource chargeSFXp2, chargeSFXp1;


    /// <summary>
    /// VFX Prefab for charged hit.
    /// </summary>
    [SerializeField]
    private GameObject chargedHitVFXPrefab;

    /// <summary>
    /// X Default Color for Player. Used for Charging VFX.
    /// </summary>
    private Color defaultColorX;
    /// <summary>
    /// Y Default Color for Player. Used for Charged and normal shot.
    /// </summary>
    private Color defaultColorY;

    /// <summary>
    /// Requires AudioManager.instance and GameManager.instance to exist before this gun wakes.
    /// </summary>
    private void Awake()
    {
        laserFireSFXp1 = AudioManager.instance.GetSoundSource("LaserGunFire");
        chargeSFXp1 = AudioManager.instance.GetSoundSource("LaserGunCharge");

        laserFireSFXp2 = AudioManager.instance.GetSoundSource("LaserGunFireP2");
        chargeSFXp2 = AudioManager.instance.GetSoundSource("LaserGunChargeP2");

        // A charge shot registers at most 10 colliders; any beyond that in the cast are ignored.
        chargeShotHits = new RaycastHit2D[10];
        
        // Retrieve references
        ship = GetComponentInParent<SpaceShip>();
        // Null in single player; every later networkPlayer check relies on that.
        networkPlayer = GetComponentInParent<NetworkPlayer>();

        // Instantiate vfx in Awake to save Instantiate calls in realtime
        muzzleFlash = Instantiate(muzzleFlashPrefab, ship.weaponVFXSpawnPoint).GetComponent<MuzzleFlash>();
        // Places the flash half a unit ahead of the spawn point along its up axis.
        muzzleFlash.transform.localPosition = Vector3.up * 0.5f;
        chargingVFX = Instantiate(chargingVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<SetParticleSystemColor>();
        chargedVFX = Instantiate(chargedVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<SetParticleSystemColor>();
        chargedShotVFX = Instantiate(chargeShotVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<SetParticleSystemColor>();

        // Disable the vfx if there's any default enabled
        chargedShotVFX.gameObject.SetActive(false);
        chargingVFX.gameObject.SetActive(false);
        chargedVFX.gameObject.SetActive(false);

        // Set colors
        defaultColorX = GameManager.instance.GetColor(-0.05f);
        // The two offsets give slightly different shades of the same player colour for charging
        // and charged effects.
        defaultColorY = GameManager.instance.GetColor(-0.025f);


        // Runs once in Awake, so the damage doubling and 1.5x charge boost apply only once per
        // instance.
        if(ship.IsSinglePlayer && GameManager.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal)
        {
            baseAttackDamage *= 2f;
            chargeAttackDamage *= 1.5f;
        }
    }

    /// <summary>
    /// Can be called repeatedly to reset effect and audio state between rounds.
    /// </summary>
    public void Setup()
    {
        if (ship.IsSinglePlayer)
        {
            chargeSFX = chargeSFXp1;
            laserFireSFX = laserFireSFXp1;
        } else
        {
            // In multiplayer the charge damage is derived every time, e.g. base 10 gives 30,
            // ignoring the serialized value.
            chargeAttackDamage = baseAttackDamage * 3f;
            // The local ship always uses the player one sounds, so each client hears its own gun
            // the same way.
            if (ship.networkPlayer.isLocalPlayer)
            {
                chargeSFX = chargeSFXp1;
                laserFireSFX = laserFireSFXp1;
            }
            else
            {
                chargeSFX = chargeSFXp2;
                laserFireSFX = laserFireSFXp2;
            }
        }

        // Disable the vfx if there's any default enabled
        chargedShotVFX.gameObject.SetActive(false);
        chargingVFX.gameObject.SetActive(false);
        chargedVFX.gameObject.SetActive(false);

        // Stops a charge sound left playing from an earlier charge.
        if (chargeSFX != null)
        {
            chargeSFX.Stop();
        }

    }

    /// <summary>
    /// Stops the looping charge audio so it does not keep playing after the ship is gone.
    /// </summary>
    private void OnDisable()
    {
        // In case Player destroyed while charging weapon
        if (chargeSFX != null)
        {
            chargeSFX.Stop();
        }

    }

    /// <summary>
    /// Executed every frame to determine what attack to do.
    /// </summary>
    /// <param name="attackInput">When can the Player attack?</param>
    public void HandleAttackInput(SpaceShip.AttackInput attackInput)
    {
        // The tap shot fires on press even when the player goes on to charge, so a charge shot
        // always follows a basic one.
        if (attackInput == SpaceShip.AttackInput.Down)
        {
            // On first frame input is activated, fire basic shot
            if (Time.time > fireReadyTime)
            {
                // Resets charge progress only when a shot actually fires; a press during cooldown
                // keeps the earlier timer.
                timeElapsedButtonHeld = 0f;
                Attack(false);

                // Disable Charge VFX
                chargingVFX.gameObject.SetActive(false);
                chargedVFX.gameObject.SetActive(false);

                // Cooldown is 1 / (fireRate * modifier); e.g. fireRate 1 with modifier 2 gives 0.5
                // s.
                fireReadyTime = Time.time + 1f / (fireRate * ship.fireRateModifier);
            }
        }
        else if (attackInput == SpaceShip.AttackInput.Hold)
        {
            // Accumulates per frame while held; it is reset on release or the next firing press.
            timeElapsedButtonHeld += Time.deltaTime;

            // Charging
            if (!chargingVFX.gameObject.activeSelf)
            {
                chargingVFX.SetColor(defaultColorY);

                if (networkPlayer != null)
                {
                    // Any attack modifier other than 1 counts as the power-up, with tolerance for
                    // float error.
                    bool isAttackMultiplied = !Mathf.Approximately(ship.attackModifier, 1f);

                    if (isAttackMultiplied)
                    {
                        chargingVFX.SetColor(Colors.Purple);
                    }
                    else
                    {
                        chargingVFX.SetColor(networkPlayer.isLocalPlayer ? Colors.Green : Colors.Red);

                    }
                }

                // The activeSelf check above means colour is chosen once per charge, not every
                // frame.
                chargingVFX.gameObject.SetActive(true);
            }

            // Charge audio starts at 30% of charge time, e.g. 0.75 s with the default 2.5 s.
            if (timeElapsedButtonHeld > chargeTime * 0.3f && !chargeSFX.isPlaying)
            {
                chargeSFX.Play();
            }

            // Charged
            if (timeElapsedButtonHeld >= chargeTime && !chargedVFX.gameObject.activeSelf)
            {
                // Single player keeps the player's own shade; networked play uses owner and
                // power-up colours.
                Color defaultOverriddenColor = defaultColorX;
                if(networkPlayer != null)
                {
                    bool isAttackMultiplied = !Mathf.Approximately(ship.attackModifier, 1f);

                    if (isAttackMultiplied)
                    {
                        defaultOverriddenColor = Colors.Purple;
                    } else
                    {
                        defaultOverriddenColor = networkPlayer.isLocalPlayer ? Colors.Green : Colors.Red;

                    }
                }
                chargedVFX.SetColor(defaultOverriddenColor);

                chargedVFX.gameObject.SetActive(true);
            }
        }
        else if (attackInput == SpaceShip.AttackInput.Up)
        {
            // Disable Charge VFX
            chargingVFX.gameObject.SetActive(false);
            chargedVFX.gameObject.SetActive(false);

            // Fire charge shot
            if (timeElapsedButtonHeld >= chargeTime)
            {
                // Releasing before chargeTime fires nothing extra; only the earlier tap shot has
                // gone out.
                Attack(true);
            }

            chargeSFX.Stop();
            // Resetting here stops a later release from firing a second charge shot.
            timeElapsedButtonHeld = 0f;
        }
    }

    /// <summary>
    /// Shoot a basic or charged Laser.
    /// </summary>
    /// <param name="isChargedShot">Is this a charged shot?</param>
    private void Attack(bool isChargedShot)
    {
        // The power-up multiplies after the choice, e.g. base 10 becomes 40 and a charge of 30
        // becomes 120.
        float impactDamage = isChargedShot ? chargeAttackDamage : baseAttackDamage;

        bool isAttackMultiplied = !Mathf.Approximately(ship.attackModifier, 1f);
        if (isAttackMultiplied)
        {
            impactDamage *= 4f;
        }

        if (!isChargedShot)
        {
            // Query if player has the muzzle flash upgrade
            if (muzzleFlash.gameObject.activeInHierarchy)
            {
                // The flash only plays when its object is active in the hierarchy.
                muzzleFlash.Flash(networkPlayer, isAttackMultiplied, ship.isInvisible);
            }

            FireRecoil(1f);

            // Create a laser bullet
            GameObject laser = Instantiate(laserPrefab, ship.laserSpawnPoint.position, ship.laserSpawnPoint.rotation);

            // Ignore Collisions with own player
            Physics2D.IgnoreCollision(laser.GetComponent<Collider2D>(), ship.GetComponent<Collider2D>(), true);

            // Multipy the impulse of the shot if the speed modifier is active for extra flavor
            float impulse = ship.speedModifier > 1f ? laserImpulse * 1.65f : laserImpulse;

            // Fire basic shot
            if (!laserFireSFX.isPlaying)
            {
                laserFireSFX.Play();
            }

            // Fire recolours the sprite afterwards, so this shade shows only until Fire runs.
            laser.GetComponent<SpriteRenderer>().color = defaultColorX;
            laser.GetComponent<Laser>().Fire(impactDamage, impulse, ship.networkPlayer, isAttackMultiplied, ship.isInvisible);
        }
        else
        {
            // The 0.1 s delay lets the blast effect start before hits resolve; the lambda captures
            // impactDamage from now.
            Singleton<Helper>.instance.InvokeAfterWait(0.1f, () =>
            {
                // Unlimited cast distance along the aim direction, so anything in the swept circle
                // ahead can be hit.
                int hitCount = Physics2D.CircleCastNonAlloc(ship.laserSpawnPoint.position, chargeShotDamageRadius, ship.laserSpawnPoint.up, chargeShotHits, float.MaxValue);
                // Only this cast's hits are walked: slots past the count keep an earlier cast's hits.
                for (int i = 0; i < hitCount; i++)
                {
                    if (chargeShotHits[i].collider != null)
                    {
                        // One impact effect is spawned at the first hit's point, not one per
                        // target.
                        if (i == 0)
                        {
                            // Instantiate destroy VFX on Laser collision
                            GameObject destroyVFX = Instantiate(chargedHitVFXPrefab, chargeShotHits[i].point, Quaternion.identity);
                            destroyVFX.GetComponent<SetParticleSystemColor>().SetColor(GetColor());
                            Destroy(destroyVFX, 1f);
                        }
                        // Deal damage
                        IDamageable otherDamageable = chargeShotHits[i].collider.GetComponent<IDamageable>();
                        // Falls back to the parent so hits on child colliders still reach the
                        // damage handler.
                        if (otherDamageable == null)
                        {
                            otherDamageable = chargeShotHits[i].collider.GetComponentInParent<IDamageable>();
                        }

                        // Server is the only entity allowed to deal damage
                        if (networkPlayer == null || networkPlayer.isServer)
                        {
                            // The cast can hit the firing ship, so excluding the ship's own
                            // IDamageable stops self-damage.
                            if (otherDamageable != null && otherDamageable != (IDamageable)ship)
                            {
                                otherDamageable.TakeDamage(impactDamage);
                            }
                        }

                        // Apply other forces to the Rigidbody2Ds we hit
                        Rigidbody2D otherRigidbody2D = chargeShotHits[i].collider.GetComponent<Rigidbody2D>();
                        if (otherRigidbody2D != null)
                        {
                            if (otherRigidbody2D.CompareTag("Ship"))
                            {
                                SpaceShip otherSpaceShip = chargeShotHits[i].collider.GetComponent<SpaceShip>();

                                // Knockback is applied directly on ships this client controls and
                                // routed through the network player for remote ones.
                                if (otherSpaceShip.IsSinglePlayer || otherSpaceShip.networkPlayer.isLocalPlayer)
                                {
                                    otherSpaceShip.ApplyKnockback(shipRecoilForce * 4f, transform.up);
                                }
                                else
                                {
                                    otherSpaceShip.networkPlayer.ApplyKnockback(shipRecoilForce * 4f, transform.up);
                                }
                            }
                            else if (!otherRigidbody2D.CompareTag("DroneProjectile"))
                            {
                                otherRigidbody2D.AddForce(transform.up * laserImpulse * 4f, ForceMode2D.Impulse);

                            }
                        }


                    }
                }
            });

            // Recoil follows the same routing rule as the knockback given to hit ships.
            if (!ship.IsSinglePlayer && !ship.networkPlayer.isLocalPlayer)
            {
                ship.networkPlayer.ApplyKnockback(shipRecoilForce, -ship.transform.up);
            } else
            {
                ship.ApplyKnockback(shipRecoilForce, -ship.transform.up);
            }

            // The scale shake is twice the basic shot's and is skipped if a tween is already
            // running on the sprite.
            FireRecoil(2f);

            // Fire a charge shot
            chargedShotVFX.SetColor(defaultColorY);

            if (networkPlayer != null)
            {
                if (ship.isInvisible)
                {
                    // An invisible remote shooter's blast keeps the default shade, set just above.
                    if (networkPlayer.isLocalPlayer)
                    {
                        Color colorTransparent = isAttackMultiplied ? Colors.Purple : Colors.Green;
                        colorTransparent.a = 0.25f;
                        chargedShotVFX.SetColor(colorTransparent);
                    }
                }
                else
                {
                    if (isAttackMultiplied)
                    {
                        chargedShotVFX.SetColor(Colors.Purple);
                    }
                    else
                    {
                        chargedShotVFX.SetColor(networkPlayer.isLocalPlayer ? Colors.Green : Colors.Red);
                    }
                }
            }

            chargedShotVFX.gameObject.SetActive(true);

            AudioManager.instance.Play("LaserGunChargedFire");
        }

        // Runs after both shot types, so a tap also hides any charge blast effect 0.7 s later.
        Singleton<Helper>.instance.InvokeAfterWait(0.7f, () =>
        {
            chargedShotVFX.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Determines the appropriate color for the Charge shot.
    /// </summary>
    /// <returns></returns>
    private Color GetColor()
    {
        bool isAttackMultiplied = !Mathf.Approximately(ship.attackModifier, 1f);

        Color color = GameManager.instance.color;
        if (networkPlayer != null)
        {
            // Matches Laser.Fire's colour rules so the blast's impact effect matches the shooter's
            // laser colour.
            if (ship.isInvisible)
            {
                if (networkPlayer.isLocalPlayer)
                {
                    color = isAttackMultiplied ? Colors.Purple : Colors.Green;
                    color.a = 0.25f;
                }
            }
            else
            {
                if (isAttackMultiplied)
                {
                    color = Colors.Purple;
                }
                else
                {
                    color = networkPlayer.isLocalPlayer ? Colors.Green : Colors.Red;
                }
            }
        }

        return color;
    }

    /// <summary>
    /// Animate the weapon firing.
    /// </summary>
    /// <param name="strength">Strength of recoil.</param>
    private void FireRecoil(float strength)
    {
        // Skipping while a tween runs stops overlapping shakes from growing the sprite's scale.
        if (iTween.Count(ship.spriteHolder.gameObject) == 0)
        {
            iTween.ShakeScale(ship.spriteHolder.gameObject, strength * Vector2.one, 0.1f);
        }
    }
}

/*
 * A 2D ship that moves by Rigidbody2D forces and keeps its health locally, or on a NetworkPlayer
 * component when one is attached. Awake caches child objects and, in single player, calls Init,
 * which picks the ship data, engine sound, colors, full health and weapon. Each frame, Update
 * passes the attack input to the equipped weapon, caps the speed, and drives the flame and engine
 * volume. TakeDamage and Damage lower the health. At zero the ship shuts down, explodes and runs a
 * slow-motion coroutine that raises events before and after it.
 */
using System.Collections;
using UnityEngine;
using CnControls;
using UnityStandardAssets.CrossPlatformInput;

public class SpaceShip : MonoBehaviour, IDamageable, ISteeringTarget
{
    /// <summary>
    /// Source of the three sprites and the object name set in ApplyShipInfo.
    /// </summary>
    private ShipInfo shipInfo;

    [SerializeField] float maxHealth = 60f;
    [SerializeField] private float maxVelocity;

    public float Acceleration, BoostStrength;
    [HideInInspector] public float fireRateModifier = 1;
    /// <summary>
    /// Scales incoming damage in TakeDamage, and any value other than 1 also blocks knockback.
    /// </summary>
    [HideInInspector] public float damageModifier = 1;
    [HideInInspector] public float attackModifier = 1;
    /// <summary>
    /// Scales boost force, and any value above 1 raises the velocity cap by a quarter.
    /// </summary>
    [HideInInspector] public float speedModifier = 1;

    public GameObject DamageParticleEffectPrefab;
    public GameObject ExplosionParticleEffectPrefab;

    private ParticleSystem flameVFX;

    /// <summary>
    /// When set, Move, Boost and ApplyKnockback do nothing.
    /// </summary>
    public bool lockPosition;

    /// <summary>
    /// SetAttackInput turns a change from Hold to None into Up, so the weapon sees the release.
    /// </summary>
    public enum AttackInput { None, Down, Up, Hold };

    private GameObject gfx;           
    [HideInInspector] public GameObject spriteHolder;


    /// <summary>
    /// Explosion colors for single player, taken in Awake from GameManager.GetColor with small
    /// offsets.
    /// </summary>
    private Color defaultColorX;
    private Color defaultColorY;


    [HideInInspector] public bool isInvisible;

    /// <summary>
    /// Order comes from GetComponentsInChildren, and ApplyShipInfo needs at least three entries for
    /// spriteX, spriteY and spriteZ.
    /// </summary>
    private SpriteRenderer[] spriteRenderers;

    private Rigidbody2D rb;
    private CircleCollider2D cc;

    [HideInInspector] public NetworkPlayer networkPlayer;

    /// <summary>
    /// True when Awake found no NetworkPlayer component on this object.
    /// </summary>
    public bool IsSinglePlayer => networkPlayer == null;

    private float health;

    [HideInInspector] public AttackInput attackInput;
    [HideInInspector] public bool playerId;

    /// <summary>
    /// Blocks Move, Boost and LookAt, and is set for a short time after knockback and while
    /// deactivated.
    /// </summary>
    [HideInInspector] public bool stopMovement;

    /// <summary>
    /// Set at the end of Init, and Update skips the weapon and speed cap in networked play until
    /// then.
    /// </summary>
    private bool isNetworkReady;

    private IWeapon iEquippedWeapon;
    private GameObject equippedWeapon;
    [SerializeField] private GameObject weaponPrefab;

    [HideInInspector] public Transform laserSpawnPoint;
    [HideInInspector] public Transform weaponVFXSpawnPoint;

    [HideInInspector] public bool isActive;

    private AudioSource hitSFX;
    private AudioSource engineSFX;

    /// <summary>
    /// Volume read before the engine sound is muted, then used as the fade ceiling and restored in
    /// OnDisable.
    /// </summary>
    private float engineStartVolume;

    /// <summary>
    /// Position from the previous frame, used in Update to spot jumps.
    /// </summary>
    private Vector3 lastPosition;

    public event System.Action<float> OnHealthChange;
    public event System.Action<float> OnAmmoUsed;
    public event System.Action OnDestroyedPostSlowMotion;
    public event System.Action OnDestroyedPreSlowMotion;

    public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
    {
        transform.position = pos;
        transform.rotation = rot;
    }

    public void ApplyKnockback(float knockbackStrength, Vector3 dir)
    {
        // With a damage modifier in effect or the position locked, the ship takes no knockback.
        if (!Mathf.Approximately(damageModifier, 1) || lockPosition) return;

        // Clearing velocity first makes the push replace the current motion instead of adding to
        // it.
        rb.velocity = Vector2.zero;
        rb.AddForce(dir * knockbackStrength);
        stopMovement = true;
        // Steering and thrust stay off for 0.35 of Helper's wait so the push is not cancelled at
        // once.
        Helper.instance.InvokeAfterWait(0.35f, () => stopMovement = false);
    }


    public void Init()
    {       
        // Single player uses the profile's selected ship, and networked play uses match settings:
        // playerOne for the local ship, playerTwo for the remote one.
        if (IsSinglePlayer)
        {
            shipInfo = GameManager.instance.shipFleet.list[GameManager.instance.playerProfile.selectedShipIndex];
        }
        else
        {
            shipInfo = networkPlayer.isLocalPlayer ? GameManager.instance.matchSettings.playerOne : GameManager.instance.matchSettings.playerTwo;
        }



        // The sound source is fetched and started only on the first Init, so a later Init does not
        // restart it.
        if (engineSFX == null)
        {
            if (IsSinglePlayer) engineSFX = AudioManager.instance.GetSoundSource("EngineP1");
            else engineSFX = networkPlayer.isLocalPlayer ? AudioManager.instance.GetSoundSource("EngineP1") : AudioManager.instance.GetSoundSource("EngineP2");

            // The engine starts silent and Update fades it in once the ship moves fast.
            engineStartVolume = engineSFX.volume;
            engineSFX.volume = 0;
            engineSFX.Play();
        }

        ApplyShipInfo();

        if (IsSinglePlayer)
        {
            playerId = true;
            // The true flag skips sprite 0, so the first sprite keeps its own color.
            SetColor(GameManager.instance.GetColor(-0.02f), true);
        }
        else
        {
            playerId = networkPlayer.isLocalPlayer;
            // The local ship is green and the remote one red, matching the explosion colors in
            // Damage.
            SetColor(playerId ? Colors.Green : Colors.Red, true);
        }

        rb.Sleep();

        Health = maxHealth;
        // This only changes the input when the ship is already active.
        SetAttackInput(AttackInput.None);
        isNetworkReady = true;

        // Passing null puts a new instance of the current weaponPrefab in place of any weapon
        // already equipped.
        EquipWeapon(null);

        // Full health, as the fraction Damage sends.
        if (OnHealthChange != null) OnHealthChange(1f);
    }


    public void Boost()
    {
        // Force is along the ship's up direction, scaled by speedModifier.
        if (stopMovement || lockPosition) return;
        rb.AddForce(transform.up * BoostStrength * speedModifier);        
    }

    private void SetColor(Color c, bool excludeX = false)
    {
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            // Index 0 is the spriteX renderer from ApplyShipInfo.
            if (excludeX && i == 0) continue;
            spriteRenderers[i].color = c;
        }
    }

    private void SetAlpha(float a)
    {
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            Color c = spriteRenderers[i].color;
            c.a = a;
            spriteRenderers[i].color = c;
        }
    }

    /// <summary>
    /// Turns the body to face dir. For dir (0, 1) the angle is 90 degrees and the rotation set is
    /// -90.
    /// </summary>
    public void LookAt(Vector2 dir)
    {
        if (stopMovement) return;

        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        // A dir of zero length is ignored so releasing the stick does not snap the ship to 0.
        if (Mathf.Approximately(dir.sqrMagnitude, 0)) return;

        // Zeroing spin keeps leftover angular velocity from turning the ship away from the new
        // heading.
        rb.angularVelocity = 0;

        rb.MoveRotation(-angle);
    }

    public void Move()
    {
        if (stopMovement || lockPosition) return;

        // Force is applied in local space, so Acceleration on the y axis pushes the ship forward.
        rb.AddRelativeForce(new Vector2(0, Acceleration));
    }

    public void SetShipType(ShipInfo info)
    {
        shipInfo = info;
        ApplyShipInfo();
    }

    public void SetVisibility(bool _isVisible)
    {
        // Visibility only matters in networked play.
        if (IsSinglePlayer) return;

        isInvisible = !_isVisible;

        // The remote ship is hidden completely, while the local one is faded to a quarter alpha so
        // its owner still sees it.
        if (!networkPlayer.isLocalPlayer) gfx.SetActive(_isVisible);
        else
        {
            float a = _isVisible ? 1f : 0.25f;
            SetAlpha(a);
        }

        flameVFX.enableEmission = _isVisible;
    }

    public void SetAttackInput(AttackInput newAttackInput)
    {
        // Input is ignored while inactive or when it does not change.
        if (!isActive || attackInput == newAttackInput) return;

        if (attackInput == AttackInput.Hold && newAttackInput == AttackInput.None) newAttackInput = AttackInput.Up;

        attackInput = newAttackInput;
        
        // Networked ships pass each change on to their NetworkPlayer.
        if(!IsSinglePlayer) networkPlayer.SetAttackInput(newAttackInput);
    }

    /// <summary>
    /// Stops the flame, clears the body and drops any attack input without going through
    /// SetAttackInput's checks.
    /// </summary>
    public void ResetShip()
    {
        if(flameVFX != null) flameVFX.enableEmission = false;
        rb.Clear();
        attackInput = AttackInput.None;
    }

    public void Activate()
    {
        gfx.SetActive(true);
        cc.enabled = true;
        isActive = true;
        // Relies on a weapon being equipped, which Init does through EquipWeapon.
        iEquippedWeapon.Setup();
        stopMovement = false;
    }

    public void Deactivate()
    {
        gfx.SetActive(false);
        cc.enabled = false;
        isActive = false;
        rb.velocity = Vector3.zero;
        stopMovement = true;

        if (flameVFX != null) flameVFX.enableEmission = false;
        // The weapon gets the same Setup call as on activation.
        if (iEquippedWeapon != null) iEquippedWeapon.Setup();
    }

    /// <summary>
    /// Reads go to networkPlayer.health and writes to networkPlayer.Networkhealth when networked,
    /// otherwise to the local field.
    /// </summary>
    private float Health
    {
        get
        {
            if (networkPlayer == null) return health;
            else return networkPlayer.health;           
        }

        set
        {
            if (networkPlayer == null)
            { health = value;            
            }
            else networkPlayer.Networkhealth = value;           
        }
    }

    /// <summary>
    /// Takes the new absolute health, not an amount. With maxHealth 60, a new health of 45 reports
    /// 0.75.
    /// </summary>
    public void Damage(float newHealth)
    {
        Health = newHealth;

        if (OnHealthChange != null) OnHealthChange(newHealth / maxHealth);

        if(!hitSFX.isPlaying) hitSFX.Play();

        // At zero or below the ship shuts down, the explosion object is removed after 3 seconds,
        // and the slow-motion sequence starts.
        if (newHealth <= 0)
        {
            Deactivate();

            GameObject _explosion = Instantiate(ExplosionParticleEffectPrefab, transform.position, transform.rotation);
            if (networkPlayer != null) _explosion.GetComponent<SetParticleSystemColor>().SetColor(networkPlayer.isLocalPlayer ? Colors.Green : Colors.Red);
            else _explosion.GetComponent<SetParticleSystemColor>().SetColor(defaultColorX, defaultColorY);

            AudioManager.instance.Play("Explosion");
            Destroy(_explosion, 3f);

            StartCoroutine(DeathSlowMotionCoroutine());
        }
    }

    /// <summary>
    /// Damage 20 with damageModifier 0.5 removes 10, taking health from 60 to 50.
    /// </summary>
    public void TakeDamage(float damage)
    {    
        float damageTaken = damage * damageModifier;

        // A product near zero is dropped before Damage, so a modifier of 0 gives no health change
        // and no hit sound.
        if (Mathf.Approximately(damageTaken, 0)) return;

        Damage(Health - damageTaken);      
    }

    private IEnumerator DeathSlowMotionCoroutine()
    {
        if (OnDestroyedPreSlowMotion != null) OnDestroyedPreSlowMotion();

        // In networked play every Rigidbody2D except lasers and drone projectiles is pushed away
        // from the wreck. The ship's own body has a zero direction and gets no push.
        if (!IsSinglePlayer)
        {
            Rigidbody2D[] objs = FindObjectsOfType<Rigidbody2D>();

            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i].CompareTag("DroneProjectile") || objs[i].CompareTag("Laser")) continue;
                Vector2 dir = (objs[i].transform.position - transform.position).normalized;
                objs[i].AddForce(dir * 2000, ForceMode2D.Impulse);
            }
        }

        float duration = 2f;
        float timeElapsed = 0;       

        while (timeElapsed < duration)
        {
            // Time scale climbs from 0.2 to 1 over 2 unscaled seconds. At 1 second it is 0.6, so
            // fixedDeltaTime is 0.012.
            Time.timeScale = Mathf.Lerp(0.2f, 1f, timeElapsed / duration);
            // Scaling the physics step with timeScale keeps physics stepping smoothly in game time
            // during slow motion.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            // Unscaled time keeps the slow motion 2 real seconds long whatever the scale.
            timeElapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        // Both values are reset exactly after the loop, since the last lerp step may stop below 1.
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;

        if (OnDestroyedPostSlowMotion != null) OnDestroyedPostSlowMotion();
    }

    /// <summary>
    /// These getters expose the body's state for ISteeringTarget users.
    /// </summary>
    public Vector2 GetVelocity()
    {
        return rb.velocity;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public float GetMass()
    {
        return rb.mass;
    }

    public float GetMaxVelocity()
    {
        return maxVelocity;
    }

    #region WeaponLogic  
    public void EquipWeapon(GameObject newWeaponPrefab)
    {
        // Equipping the prefab already in use changes nothing.
        if (newWeaponPrefab == weaponPrefab) return;

        if (equippedWeapon != null)
        {
            Destroy(equippedWeapon);

            // Weapon effects parented under the spawn point are removed with the old weapon.
            // Destroy is deferred, so indexing children while looping stays valid.
            for(int i = 0; i < weaponVFXSpawnPoint.childCount; i++)
            {
                Destroy(weaponVFXSpawnPoint.GetChild(i).gameObject);
            }
        }

        if (newWeaponPrefab != null) weaponPrefab = newWeaponPrefab;

        // The weapon is parented to the ship and must carry an IWeapon component.
        equippedWeapon = Instantiate(weaponPrefab, transform); 
        iEquippedWeapon = equippedWeapon.GetComponent<IWeapon>();
        iEquippedWeapon.Setup();      
    }
    #endregion

    private void Awake()
    {
        lastPosition = transform.position;
        // The hierarchy must contain LaserSpawnPoint, GFX, GFX/WeaponVFXSpawnPoint, GFX/Sprite and
        // GFX/Flame.
        laserSpawnPoint = transform.Find("LaserSpawnPoint");
        weaponVFXSpawnPoint = transform.Find("GFX/WeaponVFXSpawnPoint");
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        cc = GetComponent<CircleCollider2D>();
        gfx = transform.Find("GFX").gameObject;
        spriteHolder = transform.Find("GFX/Sprite").gameObject;
        flameVFX = gfx.transform.Find("Flame").gameObject.GetComponent<ParticleSystem>();
        if (flameVFX == null) Debug.LogError("Could not find flame VFX");
        networkPlayer = GetComponent<NetworkPlayer>();
        // Networked ships wait for an outside call to Init, while single player initializes here.
        if (IsSinglePlayer) Init();
        defaultColorX = GameManager.instance.GetColor(-0.01f);
        defaultColorY = GameManager.instance.GetColor(0.03f);
    }

    /// <summary>
    /// hitSFX is first fetched here, after Awake's Init, and Damage plays it.
    /// </summary>
    private void Start()
    {
        hitSFX = AudioManager.instance.GetSoundSource("ShipHit");
    }

    private void Update()
    {
        // A networked ship skips this block until Init has run.
        if (isNetworkReady || IsSinglePlayer)
        {
            if (isActive) iEquippedWeapon.HandleAttackInput(attackInput);
            else iEquippedWeapon.HandleAttackInput(AttackInput.None);

            // With maxVelocity 200 and a speedModifier above 1, the cap is 250.
            float _maxVelocity = speedModifier > 1 ? maxVelocity * 1.25f : maxVelocity;

            rb.velocity = Vector2.ClampMagnitude(rb.velocity, _maxVelocity);
        }

        if (flameVFX != null)
        {
            // A move of more than 20 units in one frame counts as a jump, and it stops the flame
            // so no trail is drawn across it.
            if ((lastPosition - transform.position).magnitude > 20)
            {
                flameVFX.enableEmission = false;
            }
            else if (!flameVFX.enableEmission)
            {
                // Once stopped, the flame returns only when the ship moves more than 2 units in a
                // frame, and old particles are cleared first.
                if ((lastPosition - transform.position).magnitude > 2f)
                {
                    flameVFX.Clear();
                    flameVFX.enableEmission = true;
                }
            }

            lastPosition = transform.position;
        }

        if (engineSFX != null)
        {
            // Above speed 150 the engine fades in by one volume unit per second and fades out
            // below it, always kept between 0 and engineStartVolume.
            if (rb.velocity.magnitude > 150f)
            {
                engineSFX.volume = Mathf.Clamp(engineSFX.volume + Time.deltaTime, 0, engineStartVolume);
            }
            else
            {
                engineSFX.volume = Mathf.Clamp(engineSFX.volume - Time.deltaTime, 0, engineStartVolume);
            }
        }
    }

    /// <summary>
    /// Copies the current ship data onto the three sprites and renames the object after the ship
    /// type.
    /// </summary>
    private void ApplyShipInfo()
    {
        spriteRenderers[0].sprite = shipInfo.spriteX;
        spriteRenderers[1].sprite = shipInfo.spriteY;
        spriteRenderers[2].sprite = shipInfo.spriteZ;
        gameObject.name = shipInfo.type;
    }

    /// <summary>
    /// Stops the engine sound and restores its starting volume.
    /// </summary>
    private void OnDisable()
    {
        if (engineSFX != null)
        {
            engineSFX.Stop();
            engineSFX.volume = engineStartVolume;
        }
    }
}

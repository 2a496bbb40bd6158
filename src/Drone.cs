/*
 * Runs one pooled enemy drone: Init rolls its speed, health and colours, TakeDamage lowers health
 * and recolours the health indicator sprites, and Die reports the kill and hides the object for
 * reuse. After each enable the collider stays off until Update's four raycasts all hit something.
 * Movement scripts read MaxVelocity, and weapon and link scripts read the public colours.
 */
using System;
using UnityEngine;

public class Drone : MonoBehaviour, IDamageable
{
    [Header("Difficulty Parameters")]
    [SerializeField] private Vector2 minMaxVelocity;
    /// <summary>
    /// x is the low bound and y the high bound for the random rolls in Init.
    /// </summary>
    [SerializeField] private Vector2 minMaxHealth;

    [SerializeField] private GameObject destructionVFX;


    private float maxHealth;
    private float maxVelocity;
    private float currentHealth;
    private CircleCollider2D circleCollider;

    private DroneWeapon[] weapons;

    private GameObject gfx;
    private SpriteRenderer[] healthIndicators;

    public event Action<int> OnDestroyed;

    public event Action OnActivate;
    private bool isInvulnerable = false;

    private DroneSpawner droneSpawner;
    private bool hasEnteredArena = false;
    private RaycastHit2D[] raycastResults;
    private AudioSource hitSFX;
    private AudioSource explosionSFX;
    private AudioSource entrySFX;

    [HideInInspector] public Color defaultColorX;
    [HideInInspector] public Color defaultColorY;
    private Color defaultColorZ;

    private const float spawnWait = 1.5f;


    private void Awake()
    {
        gfx = transform.Find("GFX").gameObject;
        healthIndicators = gfx.transform.Find("HealthIndicators").GetComponentsInChildren<SpriteRenderer>();

        // The "Drone" layer and tag let DroneWeapon's raycast skip drones and let
        // DroneSpawner.Clear find them.
        gameObject.layer = LayerMask.NameToLayer("Drone");
        gameObject.tag = "Drone";

        circleCollider = GetComponent<CircleCollider2D>();

        weapons = GetComponentsInChildren<DroneWeapon>();

        raycastResults = new RaycastHit2D[1];
    }


    private void Start()
    {
        hitSFX = AudioManager.instance.GetSoundSource("DroneHit");
        explosionSFX = AudioManager.instance.GetSoundSource("DroneExplosion");
        entrySFX = AudioManager.instance.GetSoundSource("DroneEntry");
        droneSpawner = GameManager.instance.gameInstances.trainer.droneSpawner;
    }

    /// <summary>
    /// With minMaxHealth (2, 6) and a roll of 0.5, maxHealth is 4. Health is refilled first, so
    /// TakeDamage(0) passes its dead-drone check. That call only paints the indicators at full
    /// health and plays no hit sound.
    /// </summary>
    public void Init()
    {
        maxVelocity = Mathf.Lerp(minMaxVelocity.x, minMaxVelocity.y, UnityEngine.Random.value);
        maxHealth = Mathf.Lerp(minMaxHealth.x, minMaxHealth.y, UnityEngine.Random.value);
        currentHealth = maxHealth;

        defaultColorX = GameManager.instance.GetColor(-0.03f);
        defaultColorY = GameManager.instance.GetColor(0.02f);
        defaultColorZ = GameManager.instance.GetColor(0.03f, -0.75f);

        TakeDamage(0);

        if (OnActivate != null)
            OnActivate();
    }

    /// <summary>
    /// The drone is hidden here without Die, so no OnDestroyed event, kill count or explosion
    /// follows.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    { 
        if(collision.collider.CompareTag("Ship"))
        {
            collision.collider.GetComponent<IDamageable>().TakeDamage(float.MaxValue);

            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        hasEnteredArena = false;
        circleCollider.enabled = false;
    }

    private void Update()
    {
        if(!hasEnteredArena)
        {
            // The collider that OnEnable switched off is enabled only once the casts up, right,
            // down and left each report a hit.
            if(    circleCollider.Raycast(Vector2.up,    raycastResults, float.MaxValue) > 0
                && circleCollider.Raycast(Vector2.right, raycastResults, float.MaxValue) > 0
                && circleCollider.Raycast(Vector2.down,  raycastResults, float.MaxValue) > 0
                && circleCollider.Raycast(Vector2.left,  raycastResults, float.MaxValue) > 0)
            {
                hasEnteredArena = true;

                entrySFX.Play();

                circleCollider.enabled = true;
            }
        }
    }

    [ObsoleteAttribute("This is not used any more")]
    public bool IsDisabled()
    {
        return false;
    }

    public bool Invulnerability
    {
        get { return isInvulnerable; }
        set { isInvulnerable = value; }
    }

    public void TakeDamage(float damage)
    {
        // Health at or below zero means Die already ran, so later hits can't run it again.
        if (isInvulnerable || currentHealth <= 0)
            return;

        currentHealth -= damage;

        if(damage > 0f && !hitSFX.isPlaying)
        {
            hitSFX.pitch = UnityEngine.Random.Range(0.6f, 1f);
            hitSFX.Play();
        }

        for (int i = 0; i < healthIndicators.Length; i++)
            healthIndicators[i].color = Color.Lerp(defaultColorZ, defaultColorY, currentHealth / maxHealth);

        if (currentHealth <= 0)
            Die();
    }

    public float MaxVelocity
    {
        get { return maxVelocity; }
    }

    private void Die()
    {
        if (OnDestroyed != null)
            OnDestroyed(gameObject.GetInstanceID());

        droneSpawner.DroneDestroyed();

        if (!explosionSFX.isPlaying)
            explosionSFX.Play();

        // The effect is tinted with the drone's colours and removed after 2 seconds; the drone
        // itself is only deactivated, so its pool can reuse it.
        GameObject vfx = Instantiate(destructionVFX, this.transform.position, Quaternion.identity);
        vfx.GetComponent<SetParticleSystemColor>().SetColor(defaultColorX, defaultColorY);
        Destroy(vfx, 2f);

        gameObject.SetActive(false);
    }
}

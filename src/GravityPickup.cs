/*
 * Turns a moving ball into a hazard for drones. Init caches the rigidbody, renderer, colours and
 * damage radius, and must run before the first Update. Each frame after that, while the ball is
 * active and moving faster than velocityThreshold, it finds colliders within that radius, kills
 * any damageable one tagged "Drone", and pushes itself backwards.
 */
using UnityEngine;

public class GravityPickup : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Will Apply Damage only if velocity is greater than this value")]
    float velocityThreshold;

    [Tooltip("Slows down when applies damage")]
    [SerializeField]
    float collisionFeedbackForce;

    float damageRadius;

    [HideInInspector]
    public Rigidbody2D rb;
    /// <summary>
    /// Fixed buffer of four, so each frame at most four overlapping colliders are considered and
    /// any others are ignored.
    /// </summary>
    Collider2D[] results;
    LayerMask droneLayer;

    SpriteRenderer sr;

    Vector3 startScale;
    Vector3 startPosition;

    [HideInInspector]
    public bool isActive;

    public void Init()
    {
        startScale = transform.lossyScale;
        // Local scale times collider radius, e.g. a scale of 2 and a radius of 0.5 give a damage
        // radius of 1.
        damageRadius = transform.localScale.x * GetComponent<CircleCollider2D>().radius;
        rb = GetComponent<Rigidbody2D>();
        sr = GetComponent<SpriteRenderer>();
        results = new Collider2D[4];
        startPosition = transform.position;
        sr.color = Singleton<GameManager>.instance.GetColor(0.03f);
        GetComponent<TrailRenderer>().startColor = Singleton<GameManager>.instance.GetColor(0.02f);
    }

    void Update()
    {
        if (rb.velocity.magnitude > velocityThreshold && isActive)
        {
            int size = Physics2D.OverlapCircleNonAlloc(transform.position, damageRadius, results);

            for (int i = 0; i < size; i++)
            {
                IDamageable damageable = results[i].GetComponent<IDamageable>();
                if (damageable != null)
                {
                    if (results[i].CompareTag("Drone"))
                    {
                        // Passing float.MaxValue kills the drone whatever health it has left.
                        damageable.TakeDamage(float.MaxValue);

                        //Slows down the gravity ball when it deals damage
                        rb.AddForce(-rb.velocity.normalized * collisionFeedbackForce, ForceMode2D.Impulse);
                    }
                }
            }

        }
    }

    public void Disintegrate()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs on each activation, so a pickup switched off by Disintegrate is active again when
    /// re-enabled.
    /// </summary>
    void OnEnable()
    {
        isActive = true;
    }

}

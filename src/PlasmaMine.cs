/*
 * Holds one mine that flies as a projectile, sticks where it first touches something, and can then
 * be set off once. A collision arms it and swaps its flying visual for its deployed one. Detonate
 * disarms it and plays the explosion, and Launch only tests whether the space around the mine is
 * clear of obstacles.
 */
using UnityEngine;

public class PlasmaMine : MonoBehaviour
{
    public GameObject deployed;

    public GameObject projectile;

    [SerializeField]
    private ParticleSystem explosion;

    private bool readyForDetonation;

    [HideInInspector]
    public Rigidbody2D rb;

    private ContactPoint2D[] contactPoints;

    private Collider2D[] overlapCircleResults;

    private CircleCollider2D cc;

    [SerializeField]
    private LayerMask obstacleLayer;
 
    private AudioSource mineStickSFX;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();

        contactPoints = new ContactPoint2D[1];

        overlapCircleResults = new Collider2D[2];

        cc = GetComponent<CircleCollider2D>();

        deployed.SetActive(false);

        projectile.SetActive(true);

        mineStickSFX = AudioManager.instance.GetSoundSource("PlasmaMineStick");
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Only the first contact is read: the mine is placed at that point and turned along the
        // surface normal, with its physics stopped so that it stays put.
        if (collision.GetContacts(contactPoints) > 0)
        {
            mineStickSFX.Play();

            rb.angularVelocity = 0f;

            rb.velocity = Vector2.zero;

            rb.isKinematic = true;

            projectile.SetActive(false);

            deployed.SetActive(true);

            transform.rotation = MyMath.LookAt(contactPoints[0].normal);

            transform.position = contactPoints[0].point;

            readyForDetonation = true;
        }
    }

    public bool Detonate()
    {
        if (!readyForDetonation)
        {
            return false;
        }

        readyForDetonation = false;

        explosion.Play();

        return true;
    }

    public bool Launch()
    {
        // The radius is scaled by the x scale. Any overlapping obstacle blocks the launch, and two
        // slots are enough because only a count of zero matters.
        if (Physics2D.OverlapCircleNonAlloc(transform.position, cc.radius * transform.localScale.x, overlapCircleResults, obstacleLayer) == 0)
        {
            return true;
        }

        return false;
    }
}

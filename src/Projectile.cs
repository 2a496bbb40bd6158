/*
 * Carries damage on a physics body. Fire arms and launches it; on its first collision it damages
 * and pushes what it hit, plays a hit effect and disables itself half a second later. Awake must
 * run before Fire.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private float impactDamage;

    [SerializeField]
    private ParticleSystem hitVFX;

    private BoxCollider2D bc;
    private SpriteRenderer sr;
    private Rigidbody2D rb;

    private void Awake()
    {
        bc = GetComponent<BoxCollider2D>();

        sr = GetComponent<SpriteRenderer>();

        rb = GetComponent<Rigidbody2D>();
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        IDamageable damageable;

        damageable = other.gameObject.GetComponent<IDamageable>();

        if (damageable != null)
        {
            damageable.TakeDamage(impactDamage);
        }

        Rigidbody2D otherRb = other.gameObject.GetComponent<Rigidbody2D>();

        if (otherRb != null)
        {
            // The other body is pushed backward along its own facing, not along the shot's path.
            otherRb.AddForce(-otherRb.transform.up * 100, ForceMode2D.Impulse);
        }

        // The hit effect is moved to the impact point before the projectile is hidden and stopped.
        hitVFX.transform.position = transform.position;

        bc.enabled = false;

        sr.enabled = false;

        rb.isKinematic = true;

        rb.velocity = Vector2.zero;

        rb.angularVelocity = 0f;

        hitVFX.Play();

        Singleton<Helper>.instance.InvokeAfterWait(.5f,
            delegate
            {
                gameObject.SetActive(false);
            }
        );
    }

    public void Fire(float _impactDamage, float impulse)
    {
        bc.enabled = true;

        sr.enabled = true;

        rb.isKinematic = false;

        impactDamage = _impactDamage;

        // The impulse is along the projectile's local up axis.
        rb.AddRelativeForce(new Vector3(0f, impulse), ForceMode2D.Impulse);
    }
}

using UnityEngine;

/// <summary>
/// Bullet shellId for inside the Laser Gun, determines collision logic.
/// </summary>
public class Laser : MonoBehaviour
{
    /// <summary>
    /// Amount of damage the Laser will inflict on the other player when it collides.
    /// </summary>
    private float impactDamage;

    /// <summary>
    /// Null in single player; then every hit deals damage locally, since the server check below
    /// treats a missing player as authoritative.
    /// </summary>
    private NetworkPlayer networkPlayer;

    /// <summary>
    /// Prefab of the Laser vfx on destroyment.
    /// </summary>
    [SerializeField]
    private GameObject destroyVFXPrefab;
    
    /// <summary>
    /// Color for our Laser vfx.
    /// </summary>
    private Color color;

    /// <summary>
    /// Collision logic for the Laser. Player must not be able to shoot themselves.
    /// </summary>
    /// <param name="other">Reference to other object it collided with.</param>
    private void OnCollisionEnter2D(Collision2D other)
    {
        // Server is the only entity allowed to deal damage
        if (networkPlayer == null || networkPlayer.isServer)
        {
            // Deal damage
            IDamageable otherDamageable = other.gameObject.GetComponent<IDamageable>();
            if (otherDamageable != null)
            {
                // Damage is applied once per laser because the laser destroys itself on its first
                // collision.
                otherDamageable.TakeDamage(impactDamage);
            }
        }

        // Destroy Laser
        Destroy(gameObject);

        // Instantiate destroy VFX on Laser collision
        GameObject destroyVFX = Instantiate(destroyVFXPrefab, transform.position + transform.up * 15f, Quaternion.identity);
        // Uses the colour worked out in Fire, so an invisible laser also leaves clear or faded
        // impact particles.
        destroyVFX.GetComponent<SetParticleSystemColor>().SetColor(color);
        // Lifetime of one second assumes the particle effect finishes within that time.
        Destroy(destroyVFX, 1f);
    }

    /// <summary>
    /// Setup and fire our Laser.
    /// </summary>
    /// <param name="_impactDamage">Amount of damage the Laser should deal to players it hits.</param>
    /// <param name="impulse">Float determining how fast the laser should push out on spawning.</param>
    /// <param name="_networkPlayer">Reference to NetworkPlayer who fired the laser. Useful for determining who caused damage and how much.</param>
    /// <param name="isQuad">Is this the modified Quad attack version of the Laser Gun?</param>
    public void Fire(float _impactDamage, float impulse, NetworkPlayer _networkPlayer, bool isQuad, bool isInvisible)
    {
        // Must be set before the colour logic below, which reads isLocalPlayer from it.
        networkPlayer = _networkPlayer;
        impactDamage = _impactDamage;

        // Add Rigidbody force to begin Laser movement
        Rigidbody2D rigidbody2D = GetComponent<Rigidbody2D>();
        // Impulse is relative to the laser's own up axis, so the spawn rotation sets the travel
        // direction.
        rigidbody2D.AddRelativeForce(new Vector3(0f, impulse), ForceMode2D.Impulse);

        // Set the lasers color to player color
        color = GameManager.instance.color;
        // With no network player the colour stays GameManager.instance.color and no owner or
        // power-up tint is applied.
        if (networkPlayer != null)
        {

            if (isInvisible)
            {
                // The shooter still sees their own invisible shot at 25% alpha; opponents see
                // nothing.
                if (networkPlayer.isLocalPlayer)
                {
                    Color colorTransparent = isQuad ? Colors.Purple : Colors.Green;
                    colorTransparent.a = 0.25f;
                    color = colorTransparent;
                }
                else
                {
                    color = Color.clear;
                    // The trail is hidden too, otherwise it would reveal the invisible shooter's
                    // position.
                    GetComponentInChildren<TrailRenderer>().enabled = false ;
                }
            } else
            {
                // The Quad tint wins over the owner colour, so both players see purple.
                if (isQuad)
                {
                    color = Colors.Purple;
                }
                else
                {
                    color = networkPlayer.isLocalPlayer ? Colors.Green : Colors.Red;

                }
            }
        }
        // Overrides the colour LaserGun set on the sprite before calling Fire.
        GetComponent<SpriteRenderer>().color = color;
    }
}

/*
 * Fires lasers from a child transform of a drone along its up axis, at most once every 1/fireRate
 * seconds. A shot goes out only when a raycast that skips the Drone layer first meets the ship.
 * Each enable starts a 3 second delay before any shot.
 */
using UnityEngine;

public class DroneWeapon : MonoBehaviour
{
    LayerMask droneLayer;
    [SerializeField] private float fireRate = 1f;
    [SerializeField] private GameObject laserPrefab;
    [SerializeField] private float laserImpulse = 8000f;
    private float activationTime;
    private float nextFireIn = 0f;

    private AudioSource fireSFX;
    private Collider2D droneCollider;
    private Drone drone;

    private void Start()
    {
        droneLayer = LayerMask.NameToLayer("Drone");

        float range = laserImpulse * 0.3f;

        fireSFX = AudioManager.instance.GetSoundSource("DroneFire");

        // The spread is 30% each way: the default 8000 becomes a value between 5600 and 10400.
        laserImpulse = UnityEngine.Random.Range(laserImpulse - range, laserImpulse + range);

        droneCollider = GetComponentInParent<Collider2D>();

        drone = GetComponentInParent<Drone>();
    }

    private void OnEnable()
    {
        activationTime = Time.time + 3;
    }

    private void Update()
    {
        if (Time.time < activationTime)
            return;

        if (Time.time > nextFireIn)
        {
            // The interval is set before Fire checks for the ship, so a failed check still costs a
            // full cooldown; fireRate 2 gives 0.5 s.
            nextFireIn = Time.time + 1 / fireRate;
            Fire();
        }
    }

    private void Fire()
    {
        // droneLayer holds a layer index, so shifting and inverting it gives a mask of every other
        // layer.
        RaycastHit2D hitInfo = Physics2D.Raycast(transform.position, transform.up, float.MaxValue, ~(1 << droneLayer));

        if (hitInfo && hitInfo.collider.CompareTag("Ship"))
        {
            if(!fireSFX.isPlaying)
                fireSFX.Play();

            GameObject laser = Instantiate(laserPrefab, transform.position, transform.rotation);
            laser.GetComponent<DroneLaser>().Fire(laserImpulse);

            if (drone != null)
                laser.GetComponent<SpriteRenderer>().color = drone.defaultColorY;

            Physics2D.IgnoreCollision(laser.GetComponent<Collider2D>(), droneCollider);
        }
    }
}

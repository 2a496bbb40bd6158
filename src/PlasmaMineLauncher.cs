/*
 * Fires a single reusable mine and sets it off on the next press. Setup creates the mine once and
 * docks it at the ship's laser spawn point. A press in ReadyToLaunch throws the mine free, and a
 * press in ReadyToTrigger detonates it if it has stuck. The detonation coroutine then deals
 * damage, docks the mine again and returns to ReadyToLaunch. Setup must run before Update or any
 * input, since both use the mine.
 */
using System.Collections;
using UnityEngine;

public class PlasmaMineLauncher : MonoBehaviour, IWeapon
{
    [SerializeField]
    private float launchForce;

    [SerializeField]
    private GameObject plasmaMinePrefab;

    [SerializeField]
    private float explosionDamageRadius;

    private PlasmaMine plasmaMine;

    private SpaceShip ship;

    private State state;

    private RaycastHit2D[] explosionHits;

    private AudioSource mineDetonationSFX;

    private enum State
    {
        ReadyToLaunch,
        ReadyToTrigger
    }

    private void Awake()
    {
        ship = GetComponentInParent<SpaceShip>();

        explosionHits = new RaycastHit2D[8];

        mineDetonationSFX = AudioManager.instance.GetSoundSource("PlasmaMineDetonation");
    }

    private void Update()
    {
        // While the ship is inactive, the docked mine is hidden, but a mine already in flight or
        // stuck stays visible until Setup runs again.
        if (!ship.isActive && state == State.ReadyToLaunch)
        {
            plasmaMine.gameObject.SetActive(false);
        }
    }

    public void HandleAttackInput(SpaceShip.AttackInput input)
    {
        switch (state)
        {
            case State.ReadyToLaunch:
                if (input == SpaceShip.AttackInput.Down)
                {
                    // A blocked launch leaves the mine docked and the state unchanged, so the next
                    // press tries again.
                    bool ok = plasmaMine.Launch();

                    if (ok)
                    {
                        plasmaMine.transform.parent = null;

                        plasmaMine.rb.isKinematic = false;

                        plasmaMine.rb.AddForce(launchForce * transform.up, ForceMode2D.Impulse);

                        state = State.ReadyToTrigger;
                    }
                }
                break;
            case State.ReadyToTrigger:
                if (input == SpaceShip.AttackInput.Down)
                {
                    // Detonate fails while the mine is still flying, and again after one success
                    // until the mine is docked, so extra presses during the explosion do nothing.
                    bool ok = plasmaMine.Detonate();

                    if (ok)
                    {
                        mineDetonationSFX.Play();

                        StartCoroutine(PlasmaMineDetonationCoroutine());
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// After a 0.2 second delay, the blast casts every frame for about 0.15 seconds, then waits
    /// another 0.15 seconds before docking the mine.
    /// </summary>
    private IEnumerator PlasmaMineDetonationCoroutine()
    {
        yield return new WaitForSeconds(.2f);

        float duration = .15f;

        float timeElapsed = 0f;

        while (timeElapsed < duration)
        {
            // If the mine has been destroyed in the meantime, the coroutine stops here and the
            // state stays ReadyToTrigger.
            if (plasmaMine == null)
            {
                yield break;
            }

            int hitCount = Physics2D.CircleCastNonAlloc(plasmaMine.transform.position, explosionDamageRadius, plasmaMine.transform.up, explosionHits, float.MaxValue);

            for (int i = 0; i < hitCount; i++)
            {
                if (explosionHits[i].collider != null)
                {
                    IDamageable damageable = explosionHits[i].collider.GetComponent<IDamageable>();

                    // Targets on the same object as this launcher and anything tagged Ship are
                    // spared. The rest take float.MaxValue damage on every frame of the window,
                    // with the eight-slot buffer capping the hits per frame.
                    if (damageable != null &&
                        damageable != GetComponent<IDamageable>() &&
                        !explosionHits[i].collider.CompareTag("Ship"))
                    {
                        damageable.TakeDamage(float.MaxValue);
                    }
                }
            }

            timeElapsed += Time.deltaTime;

            yield return null;
        }

        yield return new WaitForSeconds(.15f);

        if (plasmaMine == null)
        {
            yield break;
        }

        plasmaMine.transform.position = ship.laserSpawnPoint.position;

        plasmaMine.transform.parent = ship.laserSpawnPoint;

        plasmaMine.rb.isKinematic = true;

        plasmaMine.deployed.SetActive(false);

        plasmaMine.projectile.SetActive(true);

        state = State.ReadyToLaunch;
    }

    public void SetBaseAttackDamage(int damage) {}

    public void Setup()
    {
        if (plasmaMine == null)
        {
            plasmaMine = Instantiate(plasmaMinePrefab).GetComponent<PlasmaMine>();
        }

        plasmaMine.gameObject.SetActive(true);

        plasmaMine.transform.position = ship.laserSpawnPoint.position;

        plasmaMine.transform.parent = ship.laserSpawnPoint;

        plasmaMine.rb.isKinematic = true;

        state = State.ReadyToLaunch;

        plasmaMine.deployed.SetActive(false);

        plasmaMine.projectile.SetActive(true);
    }
}

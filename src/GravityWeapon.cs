/*
 * Lets a ship grab one physics pickup, pull it to the muzzle, carry it and fling it forward. The
 * state moves from empty to inFlight to carrying and back to empty. Each HandleAttackInput call
 * does three things: while empty it circle-casts for a pickup, on Down it starts the pull
 * coroutine or fires the carried pickup, and it switches the ready and carry effects on or off.
 * Setup puts the pickup straight into the carrying state and creates it on first use. Update
 * disintegrates the pickup once the ship is inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GravityWeapon : MonoBehaviour, IWeapon
{
    /// <summary>
    /// While inFlight, HandleAttackInput neither picks up nor fires until the coroutine sets
    /// carrying.
    /// </summary>
    private enum State
    {
        empty,
        inFlight,
        carrying
    }

    [SerializeField]
    private GameObject readyToPickUpVFXPrefab;
    [SerializeField]
    private GameObject carryVFXPrefab;
    [SerializeField]
    private GameObject shootVFXPrefab;
    [SerializeField]
    private GameObject gravityPickupPrefab;
    private ParticleSystem readyToPickUpVFX;
    private ParticleSystem carryVFX;
    private ParticleSystem shootVFX;

    [SerializeField]
    private float pickupRadius;
    [SerializeField]
    private float impulse;
    [SerializeField]
    private LayerMask gravityPickupLayerMask;
    /// <summary>
    /// One-slot buffer, so only the first cast result is examined.
    /// </summary>
    private RaycastHit2D[] hits;

    private State state;
    private SpaceShip ship;
    private GravityPickup pickupObject;

    private AudioSource pickupSFX;
    private AudioSource fireSFX;

    private Color defaultColorX;
    private Color defaultColorY;

    void Awake()
    {
        defaultColorX = GameManager.instance.GetColor(-0.04f);
        defaultColorY = GameManager.instance.GetColor(0.04f);

        pickupSFX = AudioManager.instance.GetSoundSource("GravityGunPickup");
        fireSFX = AudioManager.instance.GetSoundSource("GravityGunFire");

        ship = GetComponentInParent<SpaceShip>();

        // Aligns the weapon with the laser spawn point, so the cast and the launch both follow its
        // up axis.
        transform.SetPositionAndRotation(ship.laserSpawnPoint.position, ship.laserSpawnPoint.rotation);

        // Effects are parented to the ship's VFX spawn point and are only toggled afterwards.
        readyToPickUpVFX = Instantiate(readyToPickUpVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<ParticleSystem>();
        carryVFX = Instantiate(carryVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<ParticleSystem>();
        shootVFX = Instantiate(shootVFXPrefab, ship.weaponVFXSpawnPoint).GetComponent<ParticleSystem>();

        readyToPickUpVFX.GetComponent<SetParticleSystemColor>().SetColor(defaultColorX, defaultColorY);
        carryVFX.GetComponent<SetParticleSystemColor>().SetColor(defaultColorX, defaultColorY);
        shootVFX.GetComponent<SetParticleSystemColor>().SetColor(defaultColorX, defaultColorY);

        hits = new RaycastHit2D[1];
    }

    public void HandleAttackInput(SpaceShip.AttackInput input)
    {
        bool detected = false;

        if(state == State.empty)
        {
            Debug.DrawLine(ship.transform.position, ship.transform.position + transform.up * pickupRadius, Color.yellow);
            // The cast reaches unlimited distance along up, so any pickup in that radius-wide path
            // counts; the tag check filters other colliders on the layer.
            if(Physics2D.CircleCastNonAlloc(transform.position, pickupRadius, transform.up, hits, Mathf.Infinity, gravityPickupLayerMask) > 0 && hits[0].collider.CompareTag("GravityPickup"))
            {
                if(input == SpaceShip.AttackInput.Down)
                {
                    pickupObject = hits[0].collider.transform.GetComponent<GravityPickup>();
                    state = State.inFlight;
                    StartCoroutine(MovePickupObjectToTarget());
                }
                // This is set even without Down, so the ready effect shows while merely aiming at
                // a pickup.
                detected = true;
            }
        }

        // A Down that just started a pickup has moved the state to inFlight, so the same press
        // cannot also fire.
        if(input == SpaceShip.AttackInput.Down && state == State.carrying)
        {
            fireSFX.Play();
            shootVFX.Play();
            // Unparenting and making the body dynamic hands the pickup back to physics before the
            // impulse.
            pickupObject.transform.parent = null;
            pickupObject.rb.isKinematic = false;
            pickupObject.rb.AddForce(transform.up * impulse, ForceMode2D.Impulse);
            state = State.empty;
        }

        // After a pickup begins, the state is no longer empty, so the ready effect hides.
        if(detected && state == State.empty)
        {
            if(!readyToPickUpVFX.gameObject.activeSelf)
            {
                readyToPickUpVFX.gameObject.SetActive(true);
            }
        }
        else
        {
            if(readyToPickUpVFX.gameObject.activeSelf)
            {
                readyToPickUpVFX.gameObject.SetActive(false);
            }
        }

        if(state == State.carrying)
        {
            if(!carryVFX.gameObject.activeSelf)
            {
                carryVFX.gameObject.SetActive(true);
            }
        }
        else
        {
            if(carryVFX.gameObject.activeSelf)
            {
                carryVFX.gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator MovePickupObjectToTarget()
    {
        pickupSFX.Play();
        // Scales the pull time: local distance 0 gives 0.5 s, 250 gives 0.85 s, and 500 or more
        // gives 1.2 s, since Mathf.Lerp clamps.
        float distance = 500f;
        float time = 0f;

        pickupObject.rb.velocity = Vector2.zero;
        pickupObject.rb.isKinematic = true;
        // Parenting first makes localPosition relative to the weapon, and the pickup follows the
        // ship during the pull.
        pickupObject.transform.parent = transform;
        float duration = Mathf.Lerp(0.5f, 1.2f, pickupObject.transform.localPosition.magnitude / distance);
        while(time < duration)
        {
            // Lerping from the current position with a growing fraction makes the motion close
            // faster each frame.
            pickupObject.transform.localPosition = Vector3.Lerp(pickupObject.transform.localPosition, Vector3.zero, time / duration);
            time += Time.deltaTime;
            yield return null;
        }

        state = State.carrying;
    }

    public void SetBaseAttackDamage(int damage)
    {
        
    }

    public void Setup()
    {
        // Stops a running pull so it cannot later overwrite the state set here.
        StopAllCoroutines();
        if (pickupObject == null)
        {
            pickupObject = Instantiate(gravityPickupPrefab).GetComponent<GravityPickup>();
            pickupObject.Init();
        }
        pickupObject.gameObject.SetActive(true);
        pickupObject.rb.velocity = Vector2.zero;
        pickupObject.rb.isKinematic = true;
        pickupObject.transform.parent = transform;
        pickupObject.transform.localPosition = Vector3.zero;
        state = State.carrying;
    }

    void Update()
    {
        if (!ship.isActive)
        {
            if (pickupObject.isActive) pickupObject.Disintegrate();
        }
    }
}

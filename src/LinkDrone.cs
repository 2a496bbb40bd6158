/*
 * Chases the player ship. While unpaired, it checks every lookForConnectionsWait seconds for
 * another active link drone within maxConnectionRange and links to it. A link draws a line that
 * grows to the partner over 0.8 seconds. After that, Update casts a ray along the line each frame
 * and deals maximum damage to the first thing it hits on playerLayer. The link ends when the
 * partner goes inactive, when this drone's Drone raises OnDestroyed, or when this object is
 * disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class LinkDrone : MonoBehaviour
{
    private Drone drone;
    private SpaceShip target;
    private Rigidbody2D rb;

    [SerializeField] private float lookForConnectionsWait;
    [SerializeField] private float seekForce;
    [SerializeField] private float maxConnectionRange;
    private DroneEnvironment environment;
    private LineRenderer line;
    private Transform pairedDrone;
    [SerializeField] private LayerMask playerLayer;
    private RaycastHit2D[] hits;

    private bool applyDamage;

    private void Awake()
    {
        line = GetComponent<LineRenderer>();
        rb = GetComponent<Rigidbody2D>();
        drone = GetComponent<Drone>();

        hits = new RaycastHit2D[1];

        // Awake runs once per object, so reusing the object from the pool adds no duplicate
        // handler.
        drone.OnDestroyed += BreakPair;
    }

    private void Start ()
    {
        environment = GameManager.instance.gameInstances.trainer.droneEnvironment;
        target = GameManager.instance.gameInstances.playerOneShip;
        
        // The colours are read only in this single Start, so colours rolled by later Init calls
        // never reach the line.
        line.startColor = drone.defaultColorX;
        line.endColor = drone.defaultColorY;
    }

    private void OnDisable()
    {
        pairedDrone = null;
        line.enabled = false;
        applyDamage = false;

        // Stopping coroutines ends both the search loop and any link still growing; OnEnable
        // restarts only the search.
        StopAllCoroutines();
    }

    private void OnEnable()
    {
        StartCoroutine(LookForConnectionsCoroutine());
    }

    private void FixedUpdate()
    {
        if (target == null || !target.isActive)
            return;

        Vector2 force = (target.GetPosition() - transform.position).normalized;

        rb.AddForce(force * seekForce);

        // move
        rb.velocity = Vector2.ClampMagnitude(rb.velocity, drone.MaxVelocity);

        // turn to face move direction
        rb.MoveRotation(MyMath.LookAt(rb.velocity.normalized).eulerAngles.z);
    }

    private void Update()
    {
        if (line.enabled)
        {
            if (applyDamage)
            {
                line.SetPosition(0, transform.position);
                line.SetPosition(1, pairedDrone.position);

                Vector3 dir = pairedDrone.position - transform.position;

                int playerDetected = Physics2D.RaycastNonAlloc(transform.position, dir.normalized, hits, dir.magnitude, playerLayer);

                if (playerDetected > 0)
                    hits[0].collider.GetComponent<IDamageable>().TakeDamage(float.MaxValue);
            }

            // Pairing is one-sided, so this drone notices a partner's death by its deactivation
            // rather than by an event.
            if (!pairedDrone.gameObject.activeSelf)
            {
                pairedDrone = null;
                line.enabled = false;
                applyDamage = false;
            }
        }
    }

    public void Pair(LinkDrone _pairedDrone)
    {
        pairedDrone = _pairedDrone.transform;
        line.enabled = true;

        StartCoroutine(EstablishLinkCoroutine());
    }

    private void BreakPair(int id)
    {
        line.enabled = false;
        pairedDrone = null;
        applyDamage = false;
    }

    private IEnumerator EstablishLinkCoroutine()
    {
        float wait = 0.8f;
        float timer = 0f;

        while (timer < wait)
        {
            // If the pair breaks part-way, the coroutine ends without turning damage on.
            if (pairedDrone == null)
                yield break;

            line.SetPosition(0, transform.position);
            // The line end moves from this drone to the partner as timer/wait goes from 0 to 1; at
            // 0.4 s it sits halfway.
            line.SetPosition(1, Vector3.Lerp(transform.position, pairedDrone.position, timer / wait));

            timer += Time.deltaTime;

            yield return null;
        }

        applyDamage = true;
    }

    private IEnumerator LookForConnectionsCoroutine()
    {
        while(true)
        {
            yield return new WaitForSeconds(lookForConnectionsWait);

            if (pairedDrone == null)
            {
                for (int i = 0; i < environment.linkDrones.Count; ++i)
                {
                    // Every drone that qualifies in one pass calls Pair, so pairedDrone ends as
                    // the last match and one link coroutine starts per match.
                    if (environment.linkDrones[i].gameObject.activeSelf && environment.linkDrones[i] != this
                        && Vector3.Distance(environment.linkDrones[i].transform.position, transform.position) < maxConnectionRange)
                    {
                        Pair(environment.linkDrones[i]);
                    }
                }
            }
        }
    }
}

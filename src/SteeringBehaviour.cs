/*
 * Steers a drone agent. Each behaviour method adds a force, mostly clamped to maxForce, into a
 * shared steering sum, and Apply adds that sum to the velocity and moves the transform. The sum is
 * meant to be zeroed with PreUpdate, built up by any of the behaviour calls, then applied with
 * Apply, each frame. The target is player one's ship, read in Start, and prediction, the speed
 * cap, proximity checks and the play-mode gizmo all depend on it.
 */
using UnityEngine;

public class SteeringBehaviour : MonoBehaviour
{
    [SerializeField] private float lookaheadRadius, criticalRadius, slowDownRadius;
    [SerializeField] private float drag;
    [SerializeField] private float wanderRadius, wanderDistance, wanderJitter;

    
    /// <summary>
    /// The direction and the speed of the agent
    /// </summary>
    private Vector2 velocity;
    private Vector2 steering;
    private Vector2 desiredVelocity;
    private Collider2D[] overlapCircleResults;
    private RaycastHit2D[] circleCastResults;
    [SerializeField] private LayerMask obstacleLayer;
    [HideInInspector] public ISteeringTarget target;
    public float maxForce;
    public float maxVelocity = 100;

    private bool gizmoIsColliding;
    private Vector2 wanderTarget;

    private float colliderRadius;

    private void Start() {
        // Fixed buffers for the non-allocating overlap query, so at most four colliders are
        // reported per call.
        overlapCircleResults = new Collider2D[4];
        circleCastResults = new RaycastHit2D[2];
        target = Singleton<GameManager>.instance.gameInstances.playerOneShip.GetComponent<ISteeringTarget>();


        // Only the x scale is used, so the radius assumes the collider is scaled evenly.
        colliderRadius = GetComponent<CircleCollider2D>().radius * transform.localScale.x;
    }

    private void OnDisable() {
        steering = Vector2.zero;
        velocity = Vector2.zero;
    }

    
    public void PreUpdate() {
        steering = Vector2.zero;
    }

    public Vector2 GetHeading() {
        return velocity.normalized;
    }

    public void Seek(Vector3 targetPos) {
        // The desired velocity is full speed toward the point, and the steer is the change needed
        // from the current velocity. With maxVelocity 100, zero velocity, the point to the right
        // and maxForce 10, this adds (10, 0).
        desiredVelocity = (targetPos - transform.position).normalized * maxVelocity;
        Vector2 steer = desiredVelocity - velocity;

        steering += Vector2.ClampMagnitude(steer, maxForce);
    }

    public void Flee(Vector3 targetPos) {
        desiredVelocity = ((Vector2)(transform.position - targetPos).normalized * maxVelocity);
        Vector2 steer = desiredVelocity - velocity;
        steering += Vector2.ClampMagnitude(steer, maxForce);
    }

    public void Arrival(Vector3 targetPos) {
        Vector2 targetOffset = targetPos - transform.position;
        float distance = targetOffset.magnitude;

        if (distance > slowDownRadius) {
            desiredVelocity = targetOffset.normalized * maxVelocity;
        }
        else {
            // Inside the slow-down circle the desired speed scales with distance. A radius of 50
            // and a distance of 25 with maxVelocity 100 give speed 50, which falls to zero at the
            // point.
            desiredVelocity = targetOffset.normalized * maxVelocity * (distance / slowDownRadius);
        }
        
        Vector2 steer = desiredVelocity - velocity;

        steering += Vector2.ClampMagnitude(steer, maxForce);
    }

    public void Avoid() {
        int colliding = Physics2D.OverlapCircleNonAlloc(transform.position, lookaheadRadius, overlapCircleResults, obstacleLayer);
        if (colliding > 0) {
            gizmoIsColliding = true;

            // Any obstacle within the lookahead radius turns the agent toward the world origin,
            // wherever the obstacle is. The current velocity is not subtracted, so the push is the
            // desired velocity clamped to maxForce.
            Vector3 dir = (-transform.position).normalized;

            desiredVelocity = dir.normalized * maxVelocity;
            steering += Vector2.ClampMagnitude(desiredVelocity, maxForce);
        }
        else {
            gizmoIsColliding = false;
        }
    }

    public void Pursue() {
        // Predicts where the target will be after the time this agent needs at full speed to cover
        // the gap. A 200-unit gap at maxVelocity 100 is 2 seconds, so a target moving at (10, 0)
        // is aimed 20 units ahead.
        float targetTimeToImpact = Vector3.Distance(target.GetPosition(), transform.position) / maxVelocity;
        Vector3 futurePos = target.GetPosition() + (Vector3)(target.GetVelocity()) * targetTimeToImpact;

        Seek(futurePos);
    }

    public void Evade() {
        float targetTimeToImpact = Vector3.Distance(target.GetPosition(), transform.position) / maxVelocity;
        Vector3 futurePos = target.GetPosition() + (Vector3)(target.GetVelocity()) * targetTimeToImpact;

        Flee(futurePos);
    }

    public void Apply() {
        Debug.DrawRay(transform.position, steering.normalized * 100, Color.white);

        // The speed is capped by the target's maximum velocity rather than this agent's
        // maxVelocity. Drag then takes a fixed amount off the speed, so 50 with drag 2 becomes 48,
        // and a zero velocity stays zero.
        velocity = Vector2.ClampMagnitude(steering + velocity, target.GetMaxVelocity());
        velocity = velocity - (velocity.normalized * drag);
        Debug.DrawRay(transform.position, velocity, Color.magenta);

        transform.position += (Vector3)velocity * Time.deltaTime;
    }

    public bool InCriticalProximity() {
        return Vector3.Distance(transform.position, target.GetPosition()) < criticalRadius;
    }

    public void Containment() {
        float rayLength = 100f;
        float angle = 30f;
        Ray2D forwardRay = new Ray2D(transform.position, transform.up);
        Ray2D ray = new Ray2D(transform.position, Quaternion.Euler(Vector3.forward * angle) * transform.up);
        Ray2D ray2 = new Ray2D(transform.position, Quaternion.Euler(Vector3.forward * -angle) * transform.up);

        Debug.DrawRay(forwardRay.origin, forwardRay.direction * rayLength, Color.yellow);
        Debug.DrawRay(ray.origin, ray.direction * rayLength * 0.25f, Color.yellow);
        Debug.DrawRay(ray2.origin, ray2.direction * rayLength * 0.25f, Color.yellow);

        RaycastHit2D forwardHit = Physics2D.Raycast(forwardRay.origin, forwardRay.direction, rayLength, obstacleLayer);
        RaycastHit2D rayHit = Physics2D.Raycast(ray.origin, ray.direction * 0.25f, rayLength, obstacleLayer);
        RaycastHit2D rayHit2 = Physics2D.Raycast(ray2.origin, ray2.direction * 0.25f, rayLength, obstacleLayer);



        RaycastHit2D hit = new RaycastHit2D();
        // Keeps only the nearest of the three hits; misses have a null collider and are skipped.
        float distance = float.MaxValue;
        foreach (var item in new RaycastHit2D[] { forwardHit, rayHit, rayHit2 }) {
            if (item.collider != null) {
                if (item.distance < distance) {
                    hit = item;
                    distance = item.distance;
                }
            }
        }

        if (hit.collider != null) {
            print("Hit");
            desiredVelocity = hit.normal * maxVelocity;
            // The push fades with distance: maxForce 10 and a hit 25 units along the 100-unit ray
            // give Lerp(80, 0, 0.25) = 60, applied along the direction from the current velocity
            // to the surface normal's desired velocity.
            float multiplier = Mathf.Lerp(maxForce * 8, 0, hit.distance / rayLength);
            steering += (desiredVelocity - velocity).normalized * multiplier;
        }
    }

    public void Clear() {
        steering = Vector2.zero;
        velocity = Vector2.zero;
        desiredVelocity = Vector2.zero;
    }


    /// <summary>
    /// The query has no layer mask, so it can return this agent's own collider, which is skipped.
    /// The first other Drone-tagged result pushes this agent away from it, and the push shrinks as
    /// the number of overlaps rises.
    /// </summary>
    public void Seperation() {
        int colliding = Physics2D.OverlapCircleNonAlloc(transform.position, colliderRadius, overlapCircleResults);
        for (int i = 0; i < colliding; i++) {
            if (overlapCircleResults[i].transform != transform && overlapCircleResults[i].CompareTag("Drone")) {
                desiredVelocity = (Vector2)(transform.position - overlapCircleResults[i].transform.position).normalized;
                // The count includes this agent's own collider, so one other drone gives 2
                // overlaps, and with maxVelocity 100 the desired speed is 25.
                desiredVelocity *= (maxVelocity / colliding) * 0.5f;
                steering += Vector2.ClampMagnitude(desiredVelocity - velocity, maxForce);
                break;
            }
        }
    }

    private void OnDrawGizmosSelected() {
        // target is assigned only in Start, so the slow-down circle around it is drawn only in
        // play mode.
        if (Application.isPlaying) {
            Gizmos.color = Color.grey;
            Gizmos.DrawWireSphere(target.GetPosition(), slowDownRadius);
        }

        Gizmos.color = gizmoIsColliding ? Color.red : Color.green;
        Gizmos.DrawWireSphere(transform.position, lookaheadRadius);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, criticalRadius);
    }
}

/*
 * Steers a drone in FixedUpdate by force relative to the player ship and caps its speed at the
 * drone's MaxVelocity. Its rotation comes from the vector toward the ship.
 */
using UnityEngine;

public class Hunter : MonoBehaviour
{
    [SerializeField] private float seekForce;
    private Drone drone;
    private SpaceShip target;
    private Rigidbody2D rb;

    private void Start()
    {
        drone = GetComponent<Drone>();
        target = GameManager.instance.gameInstances.playerOneShip;
        rb = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        if (target == null || !target.isActive )
            return;
       
        Vector2 force = target.GetPosition() - transform.position;

        // Within 175 units the drone is pushed away instead: at distance 0 the push is twice
        // seekForce, and at 175 it is 25/200 times 2, or 0.25 times seekForce.
        if(force.magnitude < 175)
        {
            float modifier = ((200 - force.magnitude) / 200) * seekForce * 2;
            rb.AddForce(-force.normalized * modifier);
        }
        else
        {
            rb.AddForce(force.normalized * seekForce);
        }

        // move
        rb.velocity = Vector2.ClampMagnitude(rb.velocity, drone.MaxVelocity);

        // turn to face move direction
        rb.MoveRotation(MyMath.LookAt(force).eulerAngles.z);
    }
}

/*
 * Each physics step pushes this body toward player one's ship with a randomized force, caps its
 * speed at the drone's maximum and turns it along its velocity.
 */
using UnityEngine;

public class Predator : MonoBehaviour {
	
	private Drone drone;
	private SpaceShip target;
	private Rigidbody2D rb;
	
	[SerializeField]
	private float seekForce;
	
	void Start () {
		float range = seekForce * 0.5f;
		// Randomizes the force within ±50% of its set value; for example, 10 yields 5 to 15.
		seekForce = Mathf.Lerp(seekForce + range, seekForce - range, Random.value);
		rb = GetComponent<Rigidbody2D>();
		drone = GetComponent<Drone>();
		target = GameManager.instance.gameInstances.playerOneShip;
	}
	
	void FixedUpdate () {
		// Without an active target, no force is added.
		if (target == null || !target.isActive)
			return;
		
		var direction = (Vector2)(target.GetPosition() - transform.position).normalized;
		rb.AddForce(direction * seekForce);
		rb.velocity = Vector2.ClampMagnitude(rb.velocity, drone.MaxVelocity);
		rb.MoveRotation(MyMath.LookAt(rb.velocity.normalized).eulerAngles.z);
	}
}

/*
 * Moves a drone around a circle of the given radius about center. Its position is set directly
 * from Time.time, so one lap takes about 6.28 seconds. It also spins the drone by turnSpeed
 * degrees a second about z. It stops while the player ship is missing or inactive.
 */
using UnityEngine;

public class DroneX : MonoBehaviour
{
    private Drone drone;
    private SpaceShip target;
    [SerializeField] private float outTurnSpeed;
    [SerializeField] [Range(0.5f, 10f)] private float turnSpeed = 10f;
    [SerializeField] private Vector2 center;
    [SerializeField] private float radius; 

    // Use this for initialization
    void Start ()
    {
        drone = GetComponent<Drone>();
        target = GameManager.instance.gameInstances.playerOneShip;	
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (target == null || drone.IsDisabled() || !target.isActive)
            return;

        float x = Mathf.Cos(Time.time) * radius;
        float y = Mathf.Sin(Time.time) * radius;

        Vector2 pos = new Vector2(x, y) + center;
        transform.position = pos;

        transform.Rotate(Time.deltaTime * turnSpeed * Vector3.forward);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(center, radius);
    }

}

using UnityEngine;

public class MyTween : MonoBehaviour
{
    public float speed;

    public Vector2 minMaxSpeed;
    // Start is called before the first frame update
    void Start()
    {
        // A zero vector keeps the inspector speed. Otherwise a random speed in degrees per second
        // is picked for rotation about Z.
        if(minMaxSpeed != Vector2.zero)
            speed = Random.Range(minMaxSpeed.x, minMaxSpeed.y);
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.forward * speed * Time.deltaTime);
    }
}

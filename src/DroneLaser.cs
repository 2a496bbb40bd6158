/*
 * Drives a laser shot: Fire moves it 15 units along its own up axis and pushes it with an impulse.
 * It destroys itself on its first collision or once no camera renders it.
 */
using UnityEngine;

public class DroneLaser : MonoBehaviour
{
	public void Fire(float impulse)
    {
        transform.Translate(Vector3.up * 15f);
        GetComponent<Rigidbody2D>().AddRelativeForce(new Vector3(0, impulse), ForceMode2D.Impulse);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if(other.gameObject.CompareTag("Ship"))
        {
            other.gameObject.GetComponent<IDamageable>().TakeDamage(float.MaxValue);
        }

        Destroy(gameObject);
    }

    private void OnBecameInvisible()
    {
        Destroy(gameObject);
    }
}

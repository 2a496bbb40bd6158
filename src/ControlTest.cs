/*
 * Test steering for a Rigidbody2D: each physics step the vertical axis turns the object, and a
 * forward force pushes along its up direction, stronger while AttackP1 is held. OnGUI prints the
 * last axis value.
 */
using UnityEngine;
using CnControls;
using UnityStandardAssets.CrossPlatformInput;

public class ControlTest : MonoBehaviour
{
    [SerializeField] float maxRotSpeed;
    [SerializeField] float rotSpeed;
    [SerializeField] float idleSpeed;
    [SerializeField] float boostSpeed;

    Rigidbody2D rb;

    float axis;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        axis = CnInputManager.GetAxis("Vertical");

        transform.Rotate(Vector3.forward * Mathf.Clamp(rotSpeed * axis, -maxRotSpeed, maxRotSpeed));

        float speed = idleSpeed;

        if(CrossPlatformInputManager.GetButton("AttackP1"))
        {
            speed = boostSpeed;
        }

        rb.AddForce(transform.up * speed);
    }

    private void OnGUI()
    {
        GUIStyle style = new GUIStyle();
        style.fontSize = 30;
        GUILayout.Label("Axis : " + axis, style);
    }
}

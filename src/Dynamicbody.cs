/*
 * Moves its object either around a circle, recomputed from the clock every frame, or back and
 * forth between two points through an iTween ping-pong loop set up once in Start. It also draws
 * the chosen path in the editor.
 */
using UnityEngine;

public class Dynamicbody : MonoBehaviour {
    [SerializeField] private Motion motion = Motion.Circular;

    [Header("Circular")]
    [SerializeField] private float turnSpeed;
    [SerializeField] private Vector2 center;
    [SerializeField] private float radius;

    [Header("PingPing")]
    [SerializeField] private Vector2 start;
    [SerializeField] private Vector2 end;
    [SerializeField] private float time;
    float pingPongSwitchTime;
    bool pingPongToggle;

    enum Motion { Circular, PingPong, LocalPingPong }

    void Start() {
        if (motion == Motion.PingPong) {
            transform.position = start;
            iTween.Init(gameObject);
            iTween.MoveTo(gameObject, iTween.Hash("position", (Vector3)end, "time", time, "easetype", iTween.EaseType.linear, "looptype", iTween.LoopType.pingPong));
        }
    }

    void Update() {
        if (motion == Motion.Circular) {
            // turnSpeed is in radians per second. With radius 10, the centre at the origin and
            // turnSpeed 1, the body is at (10, 0) at time 0 and near (0, 10) at 1.57 seconds.
            float x = Mathf.Cos(Time.time * turnSpeed) * radius;
            float y = Mathf.Sin(Time.time * turnSpeed) * radius;
            Vector2 pos = new Vector2(x, y) + center;
            transform.position = pos;
        }

    }

    private void OnDrawGizmosSelected() {
        if (motion == Motion.Circular) {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(center, radius);
        }

        if (motion == Motion.PingPong) {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(start, Vector3.one * 15);
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(end, Vector3.one * 15);
        }
    }
}

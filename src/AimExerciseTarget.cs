/*
 * Aim-drill target that reacts to damage only while in focus, which it shows with the game colour
 * and an enabled tween.
 */
using System;
using UnityEngine;

public class AimExerciseTarget : MonoBehaviour, IDamageable {
    SpriteRenderer sr;
    bool inFocus;

    MyTween tweener;

    private void Awake() {
        sr = GetComponent<SpriteRenderer>();
        tweener = GetComponent<MyTween>();
        tweener.minMaxSpeed = Vector2.zero;
        tweener.speed = 200;
        tweener.enabled = false;
    }

    public event Action OnHit;

    public void SetFocus() {
        inFocus = true;
        sr.color = Singleton<GameManager>.instance.color;
        tweener.enabled = true;
    }

    public void RemoveFocus() {
        inFocus = false;
        sr.color = Color.grey;
        tweener.enabled = false;
    }

    public void TakeDamage(float damage) {
        if (inFocus) {
            // The hit is raised before RemoveFocus, and the handler focuses a different target, so
            // this unfocus does not undo the new focus. Each shake call then adds a sine offset of
            // up to one unit to x.
            OnHit?.Invoke();
            RemoveFocus();
            Singleton<Helper>.instance.InvokeFor(1, ShakeHorizontally);
        }
    }

    private void ShakeHorizontally() {
        transform.position += (Vector3.right * Mathf.Sin(Time.time * 30));
    }
}

/*
 * Tutorial pickup that stays inert until SetInActiveColor arms it; a ship touching it then
 * notifies the parent PickupExercise once, unless the exercise is over, and it takes the
 * GameManager color and stops blinking.
 */
using UnityEngine;

public class TutorialPickupItem : MonoBehaviour
{
    PickupExercise pickupExercise;
    SpriteRenderer sr;
    [SerializeField] Color activeColor;
    [SerializeField] Color inActiveColor;

    bool isActive = false;

    Blink blink;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        pickupExercise = GetComponentInParent<PickupExercise>();

        blink = GetComponent<Blink>();
    }

    /// <summary>
    /// Despite its name, this arms the item and starts blinking.
    /// </summary>
    public void SetInActiveColor()
    {
        sr.color = inActiveColor;
        isActive = true;
        blink.enabled = true;
    }

    public void Hide()
    {
        sr.color = Color.clear;
        isActive = false;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Ship") && !pickupExercise.IsOver() && isActive)
        {
            pickupExercise.PickUpItem();
            sr.color = GameManager.instance.color;
            GetComponent<Blink>().enabled = false;
            isActive = false;
        }
    }
}

/*
 * Shows one randomly chosen sprite for a set time on each call to Flash, tinted by who fired.
 * Start caches the renderer and hides it, and Flash depends on Start having run.
 */
using System.Collections;
using UnityEngine;

public class MuzzleFlash : MonoBehaviour
{
    [SerializeField]
    private float time;

    [SerializeField]
    private Sprite[] sprites;

    private SpriteRenderer sr;

    private void Start()
    {
        sr = GetComponent<SpriteRenderer>();

        sr.enabled = false;
    }

    private void OnEnable()
    {
        // OnEnable runs before Start on the first enabling, so the renderer may not be cached yet;
        // on later enablings this hides a flash that was cut short.
        if (sr != null)
        {
            sr.enabled = false;
        }
    }

    public void Flash(NetworkPlayer networkPlayer, bool isQuad, bool isInvisible)
    {
        sr.color = Singleton<GameManager>.instance.GetColor(-0.06f);

        // Without a player, the game manager's color stays. Invisible shots get a quarter-opacity
        // purple or green, and the rest get purple for quad, green for the local player or red
        // otherwise.
        if (networkPlayer != null)
        {
            if (isInvisible)
            {
                Color color = isQuad ? Colors.Purple : Colors.Green;

                color.a = 0.25f;

                sr.color = color;
            }
            else if (isQuad)
            {
                sr.color = Colors.Purple;
            }
            else
            {
                sr.color = networkPlayer.isLocalPlayer ? Colors.Green : Colors.Red;
            }
        }

        // A new flash stops the earlier one, so it cannot hide the sprite before this flash has
        // run its full time.
        StopAllCoroutines();
        StartCoroutine(FlashCoroutine());
    }

    private IEnumerator FlashCoroutine()
    {
        sr.enabled = true;

        sr.sprite = sprites[UnityEngine.Random.Range(0, sprites.Length)];

        yield return new WaitForSeconds(time);

        sr.enabled = false;
    }
}

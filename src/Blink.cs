/*
 * Pulses the alpha of an Image, or of a SpriteRenderer if there is no Image, while the component
 * is enabled. Awake chooses the target and records its alpha. Enabling starts the per-frame
 * coroutine, and disabling stops it and restores that alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// This Script makes an image or sprite blink
/// </summary>
public class Blink : MonoBehaviour
{
   [SerializeField] private float blinkSpeed;
   [Range(0,1f)][SerializeField] private float minAlpha;
   [Range(0,1f)][SerializeField] private float maxAlpha;
   private float originalAlpha;
   private Image image;
   private SpriteRenderer sr;

   private void Awake()
   {
      image = GetComponent<Image>();
      sr = GetComponent<SpriteRenderer>();
      if (image != null)
      {
         originalAlpha = image.color.a;
      }
      else if (sr != null)
      {
         originalAlpha = sr.color.a;
      }
      else
      {
         // With neither target, the coroutine still runs each frame but changes nothing.
         Debug.LogError("Blink Does not have a valid target");
      }
   }

   private void OnEnable()
   {
      StartCoroutine(BlinkCoroutine());
   }

   private void OnDisable()
   {
      StopAllCoroutines();
      if (image != null)
      {
         image.color = new Color(image.color.r, image.color.g, image.color.b, originalAlpha);
      }
      else if (sr != null)
      {
         sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, originalAlpha);
      }
   }

   private IEnumerator BlinkCoroutine()
   {
      while (true)
      {
         // The cosine is scaled by the original alpha and then clamped. With blinkSpeed 2 the
         // argument grows by 1 per second, giving a period of about 6.28 s. Negative values sit at
         // minAlpha.
         float alpha = Mathf.Cos(.5f + .5f * Time.time * blinkSpeed);
         alpha *= originalAlpha;
         alpha = Mathf.Clamp(alpha, minAlpha, maxAlpha);
         if (image != null)
         {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
         }
         else if (sr != null)
         {
            sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, alpha);
         }
         yield return null;
      }
   }
}

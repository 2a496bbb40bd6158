using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// This script fades in and out a target color
/// </summary>
public class Fader : MonoBehaviour
{
   private Color startColor;
   private Behaviour target;
   /// <summary>
   /// Awake
   /// </summary>
   void Awake()
   {
      // GetColor also assigns target. Without an Image, this component disables itself.
      startColor = GetColor();
   }
   /// <summary>
   /// FadeIn the target color
   /// </summary>
   /// <param name="duration">Duration of the fadeIn</param>
   public void FadeIn(float duration)
   {
      //Enable every Component except the current and target component
      var components = GetComponents<Behaviour>();
      foreach (var component in components)
      {
         // The target Image is left out so it stays visible while its colour fades. Every other
         // Behaviour on the object is toggled.
         if (component != this && component != target)
            component.enabled = true;
      }
      // Stops any earlier fade so two coroutines do not fight over the colour.
      StopAllCoroutines();
      if (Mathf.Approximately(duration, 0))
      {
         SetColor(startColor);
         return;
      }
      StartCoroutine(FadeInCoroutine(duration));
   }
   /// <summary>
   /// FadeOut the target color
   /// </summary>
   /// <param name="duration">Duration of the fadeOut</param>
   public void FadeOut(float duration)
   {
      //Disable every Component except the current and target component
      var components = GetComponents<Behaviour>();
      foreach (var component in components)
      {
         if (component != this  && component != target)
            component.enabled = false;
      }
      StopAllCoroutines();
      if (Mathf.Approximately(duration, 0))
      {
         // Color.clear is transparent black, so a fade-out also moves RGB toward black.
         SetColor(Color.clear);
         return;
      }
      StartCoroutine(FadeOutCoroutine(duration));
   }

   private Color GetColor()
   {
      //Get color from an image
      var image = GetComponent<Image>();
      if (image != null)
      {
         target = image;
         return image.color;
      }
      Debug.LogWarning("Fader Could not find property Color");
      enabled = false;
      return Color.magenta;
   }

   private void SetColor(Color color)
   {
      //Set color of an image
      var image = GetComponent<Image>();
      if (image != null)
      {
         image.color = color;
         return;
      }
      Debug.LogWarning("Fader Could not find property Color");
      enabled = false;
   }

   private IEnumerator FadeOutCoroutine(float duration)
   {
      float timeElapsed = 0;
      while (timeElapsed < duration)
      {
         SetColor(Color.Lerp(startColor, Color.clear, timeElapsed/duration));
         timeElapsed += Time.deltaTime;
         yield return null;
      }
      SetColor(Color.clear);
   }
   
   private IEnumerator FadeInCoroutine(float duration)
   {
      float timeElapsed = 0;
      while (timeElapsed < duration)
      {
         SetColor(Color.Lerp(Color.clear, startColor, timeElapsed/duration));
         timeElapsed += Time.deltaTime;
         yield return null;
      }
      SetColor(startColor);
   }
}

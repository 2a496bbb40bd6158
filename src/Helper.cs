/*
 * Runs callbacks from coroutines hosted by this singleton: after a delay, once a condition holds,
 * or every frame for a duration followed by an optional exit callback. Each public method only
 * starts its coroutine and returns at once.
 */
using System;
using System.Collections;
using UnityEngine;
/// <summary>
/// This class contains various helper function
/// </summary>
public class Helper : Singleton<Helper>
{
   /// <summary>
   /// Invokes a callback function after a specific wait time
   /// </summary> 
   public void InvokeAfterWait(float wait,Action callback)
   {
      StartCoroutine(InvokeAfterWaitCoroutine(wait,callback));
   }

   public void InvokeAfterCondition(Func<bool> condition,Action callback)
   {
      StartCoroutine(InvokeAfterConditionCoroutine(condition,callback));
   }

   public void InvokeFor(float duration, Action tick, Action exit = null)
   {
      StartCoroutine(InvokeForCoroutine(duration, tick,exit));
   }

   IEnumerator InvokeAfterWaitCoroutine(float wait,Action callback)
   {
      yield return new WaitForSeconds(wait);
      callback();
   }

   IEnumerator InvokeAfterConditionCoroutine(Func<bool> condition,Action callback)
   {
      // WaitUntil checks the condition once per frame.
      yield return new WaitUntil(condition);
      callback();
   }

   IEnumerator InvokeForCoroutine(float duration, Action tick, Action exit = null)
   {
      float timeElapsed = 0;
      // If duration is 0 or less, tick never runs but exit still does. At 30 fps a duration of 0.1
      // s gives about three ticks.
      while (timeElapsed < duration)
      {
         tick();
         timeElapsed += Time.deltaTime;
         yield return null;
      }
      exit?.Invoke();
   }
}

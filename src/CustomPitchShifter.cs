using System;
using UnityEngine;
/// <summary>
/// This class generates a sine tone in real time and fades it in when this class is activated
/// </summary>
public class CustomPitchShifter : MonoBehaviour
{
   public double frequency = 440; //this is the frequency in Hertz
   public double gain = 0.05; //this is the overall amplitude
   double increment;
   double phase;
   /// <summary>
   /// The tone assumes this output rate. At 44100 Hz a 440 Hz setting would sound at about 404 Hz.
   /// </summary>
   double sampling_frequency = 48000;//this is the samplig frequency
   private double _gain = 0; //this is a variable to control the fade in and out
   System.Random rand;
   /// <summary>
   /// OnEnable
   /// </summary>
   void OnEnable()
   {
      _gain = 0;
      rand = new System.Random();
   }
   /// <summary>
   /// Update
   /// </summary>
   void Update()
   {
      float gainLerpSpeed = 1;
      _gain += Time.deltaTime * gainLerpSpeed;
      // The fade rises by 1 per second and is capped at gain. With gain 0.05, the fade-in takes
      // 0.05 s.
      _gain = Mathf.Clamp((float)_gain, 0, (float)gain);
   }
   /// <summary>
   /// Custom Audio shift
   /// </summary>
   void OnAudioFilterRead(float[] data, int channels)
   {
      //make shure sound effects are active
      if (!GameManager.instance.playerProfile.isSFXEnabled)
         return;
      // update increment in case frequency has changed
      increment = frequency * 2 * Mathf.PI / sampling_frequency;
      // The loop steps one frame at a time. Only channels 0 and 1 are written, so any further
      // channels keep their input.
      for (var i = 0; i < data.Length; i = i + channels)
      {
         phase = phase + increment;
         // this is where we copy audio data to make them “available” to Unity
         data[i] = (float)(_gain * Mathf.Sin((float)phase));
         // if we have stereo, we copy the mono data to each channel
         if (channels == 2)
            data[i + 1] = data[i];
         // Wrapping keeps the phase small, so the float sine stays precise over long playback.
         if (phase > (2 * Mathf.PI))
            phase -= 2 * Mathf.PI;
      }
   }
}

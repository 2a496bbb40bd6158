using System;
using UnityEngine;
/// <summary>
/// This is used to represent each sound in the AudioManager
/// </summary>
[Serializable]
public class Sound 
{
   /// <summary>
   /// Sound's name
   /// </summary>
   public string name;
   /// <summary>
   /// Sound's audioClip
   /// </summary>
   public AudioClip clip;
   /// <summary>
   /// Sound's volume
   /// </summary>
   [Range(0, 1)]
   public float volume;
   /// <summary>
   /// Sound's pitch
   /// </summary>
   [Range(.1f, 3     )]
   public float pitch;
   /// <summary>
   /// Sound's loop
   /// </summary>
   public bool loop;

   /// <summary>
   /// Whether this song is music
   /// </summary>
   public bool isMusic;
   /// <summary>
   /// Whether this sound is a sound effect
   /// </summary>
   public bool isSFX;

   /// <summary>
   /// Sound's Audio source
   /// </summary>
   [HideInInspector]
   public AudioSource source;
}

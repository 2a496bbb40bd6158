/*
 * Keeps a single audio object alive across scenes: the first instance claims the static slot and
 * survives scene loads, and later copies destroy themselves. Awake gives each configured Sound its
 * own AudioSource on this object, copying its clip, volume, pitch and loop, so Play and the
 * lookups by name can reach it later. Start applies the player's saved music and effect toggles,
 * which mute the flagged sources. SetMusicClip switches the separate music source between clips.
 */
using System;
using UnityEngine;
/// <summary>
/// This Class manages the Audio
/// </summary>
public class AudioManager : MonoBehaviour
{
   /// <summary>
   /// The static instance
   /// </summary>
   public static AudioManager instance;
   /// <summary>
   /// All the sounds
   /// </summary>
   public Sound[] sounds;
   public AudioSource musicSource;
   string[] songs = new string[] {"Music1","Music2","Music3"};
   [SerializeField] AudioClip[] clips;
   /// <summary>
   /// Captured in Awake from the music source's inspector values and restored on every clip change,
   /// because the pitch tween in SetMusicClip moves pitch away from them.
   /// </summary>
   private float musicStartPitch;
   private float musicStartVolume;
   // No clip is selected until the first SetMusicClip, so index 0 starts the music too.
   private int currentMusicClipIndex = -1;
   /// <summary>
   /// Awake
   /// </summary>
   void Awake()
   {

      if (instance == null)
      {
         instance = this;
      }
      else
      {
         // The early return stops a duplicate from adding sources or taking over the static
         // instance.
         DestroyImmediate(gameObject);
         return;
      }
      DontDestroyOnLoad(gameObject);
      foreach (Sound s in sounds)
      {
         s.source = gameObject.AddComponent<AudioSource>();
         s.source.clip = s.clip;
         s.source.volume = s.volume;
         s.source.pitch = s.pitch;
         s.source.loop = s.loop;
      }
      musicStartPitch = musicSource.pitch;
      musicStartVolume = musicSource.volume;
   }
   /// <summary>
   /// Start
   /// </summary>
   void Start()
   {
      //play songs on random order so each game is different
      for (int i = 0; i < songs.Length; i++)
      {
         string temp = songs[i];
         // Fisher-Yates step: the int Range excludes its upper bound, so slot i takes one of the
         // songs not yet placed, e.g. i = 0 picks from indices 0 to 2.
         int randomIndex = UnityEngine.Random.Range(i, songs.Length);
         songs[i] = songs[randomIndex];
         songs[randomIndex] = temp;
      }
      // Reads the profile that GameManager loads in its OnEnable, so GameManager must exist before
      // this Start runs.
      if (!GameManager.instance.playerProfile.isSFXEnabled)
      {
         SetSoundEffectsActive(false);
      }
      if (!GameManager.instance.playerProfile.isMusicEnabled)
      {
         SetMusicActive(false);
      }
      AudioListener.volume = 2f;
   }
   /// <summary>
   /// Play an sound by name
   /// </summary>
   public void Play(string name)
   {
      // Array.Find returns the first match, so with duplicate names the earliest entry wins; an
      // unknown name yields null.
      Sound s = Array.Find(sounds, sound => sound.name == name);
      if (s == null)
      {
         Debug.LogWarning("Sound : " + name + " not found.");
         return;
      }
      s.source.Play();
   }
   /// <summary>
   /// Get Audio source by name
   /// </summary>
   public AudioSource GetSoundSource(string name)
   {
      Sound s = Array.Find(sounds, sound => sound.name == name);
      if (s == null)
      {
         Debug.LogWarning("Sound : " + name + " not found.");
         return null;
      }
      return s.source;
   }
   public Sound GetSound(string name)
   {
      Sound s = Array.Find(sounds, sound => sound.name == name);
      if (s == null)
      {
         Debug.LogWarning("Sound : " + name + " not found.");
         return null;
      }
      return s;
   }
   public void SetMusicActive(bool isActive)
   {
      for (int i = 0; i < sounds.Length; i++)
      {
         if (sounds[i].isMusic)
         {
            // Turning music back on restores each Sound's configured volume, not whatever the
            // source had before.
            sounds[i].source.volume = isActive? sounds[i].volume : 0f;
         }
      }
      musicSource.enabled = isActive;
   }

   public void SetSoundEffectsActive(bool isActive)
   {
      for (int i = 0; i < sounds.Length; i++)
      {
         if (sounds[i].isSFX)
         {
            sounds[i].source.volume = isActive ? sounds[i].volume : 0f;
         }
      }
   }

   public void SetMusicClip(int index)
   {
      //if index is < 0 stop the music
      if (index < 0)
      {
         musicSource.Stop();
         currentMusicClipIndex = index;
         return;
      }
      // Calling again with the current index does nothing, so the playing track is not restarted;
      // the initial -1 lets any index of 0 or more start playback.
      if (currentMusicClipIndex != index)
      {
         musicSource.clip = clips[index];
         musicSource.Play();
         musicSource.pitch = musicStartPitch;
         musicSource.volume = musicStartVolume;
         // Ramps pitch up from 0 to the start pitch set just above over 2 seconds.
         iTween.AudioFrom(gameObject, iTween.Hash("audiosource", musicSource, "pitch", 0 , "time", 2f));
         currentMusicClipIndex = index;
      }
   }


}

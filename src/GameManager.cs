using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// This is one of the most important scripts in the game, it holds the shared game data and instances
/// </summary>
public class GameManager : Singleton<GameManager>
{
   /// <summary>
   /// The current game color
   /// </summary>
   public Color color;
   /// <summary>
   /// The ship fleet
   /// </summary>
   public ShipFleet shipFleet;
   /// <summary>
   /// The match settings
   /// </summary>
   public MatchSettings matchSettings;
   /// <summary>
   /// The arenas
   /// </summary>
   public Arenas arenas;
   /// <summary>
   /// The exercises
   /// </summary>
   public ExercisesData exercises;
   /// <summary>
   /// The game instances
   /// </summary>
   public GameInstances gameInstances;
   /// <summary>
   /// The player profile
   /// </summary>
   public PlayerProfile playerProfile;
   /// <summary>
   /// The current exercise loaded
   /// </summary>
   [HideInInspector] public int currentExerciseIndex;
   /// <summary>
   /// Wether the player saw the tutorial
   /// </summary>
   [HideInInspector] public bool ignoreTutorial = false;
   public UISettings uiSettings;
   /// <summary>
   ///OnEnable 
   /// </summary>
   void OnEnable()
   {
      // The int Range excludes its maximum, so any palette entry can be picked.
      color = Colors.GameColors[Random.Range(0, Colors.GameColors.Length)];
      gameInstances = new GameInstances();
      // The profile is loaded here so that AudioManager.Start and CustomPitchShifter can read the
      // music and SFX flags.
      playerProfile.Load();
      Application.targetFrameRate = 30;
   }
   /// <summary>
   /// OnLevelWasLoaded
   /// </summary>
   private void OnLevelWasLoaded(int level)
   {
      // Needs AudioManager.instance to exist. A missing "SceneChange" sound only logs a warning.
      AudioManager.instance.Play("SceneChange");
   }
   /// <summary>
   /// Shifts the hue of the game color
   /// </summary>
   public Color GetColor(float hueShift)
   {
      float H, S, V;
      Color.RGBToHSV(color, out H, out S, out V);
      // Hue is in 0..1, so a shift of 0.5 is half the colour wheel. The sum is passed on without
      // wrapping.
      H += hueShift;
      return Color.HSVToRGB(H, S, V);
   }

   public Color GetColor(float hueShift, float valueShift)
   {
      float H, S, V;
      Color.RGBToHSV(color, out H, out S, out V);
      H += hueShift;
      // Value is added without clamping.
      V += valueShift;
      return Color.HSVToRGB(H, S, V);
   }

   /// <summary>
   /// A new GameInstances is created in every OnEnable, so all stored references are cleared
   /// whenever the manager is re-enabled.
   /// </summary>
   public class GameInstances
   {
      /// <summary>
      /// Player 1 in ship form
      /// </summary>
      public SpaceShip playerOneShip;
      /// <summary>
      /// Player 2 in ship form
      /// </summary>
      public SpaceShip playerTwoShip;
      /// <summary>
      /// The arena that is being played in
      /// </summary>
      public GameObject arena;
      /// <summary>
      /// The match manager
      /// </summary>
      public MatchManager matchManager;
      /// <summary>
      /// The current Network Game, this is only used when playing local/online game
      /// </summary>
      public NetworkGame networkGame;
      /// <summary>
      /// The only player controller, this is only used when playing 1v1
      /// </summary>
      public PlayerController playerController;

      public NetworkLobbyManagerAdvanced networkLobbyManagerAdvanced;

      public LANSetupAdvanced lanSetupAdvanced;

      public Trainer trainer;

      public TestGround testGround;
   }
}

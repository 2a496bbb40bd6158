using UnityEngine;
/// <summary>
/// Various colors for the game
/// </summary>
public static class Colors
{
   /// <summary>
   /// Color Red
   /// </summary>
   public static Color32 Red = new Color32(255, 0, 79, 255);
   /// <summary>
   /// Color Green
   /// </summary>
   public static Color32 Green = new Color32(0, 255, 171, 255);
   /// <summary>
   /// Color Blue
   /// </summary>
   public static Color32 Blue = new Color32(0, 234, 255, 255);
   /// <summary>
   /// Color Purple
   /// </summary>
   public static Color32 Purple = new Color32(135, 0, 255, 255);
   /// <summary>
   /// Color Black
   /// </summary>
   public static Color32 Black = new Color32(19, 29, 39, 255);
   /// <summary>
   /// GameColors
   /// </summary>
   public static Color32[] GameColors = new []{new Color32(255,0,54,255),new Color32(255,132,0,255),new Color32(249,255,0,255),new Color32(0,255,255,255), new Color32(0,139,255,255)};
}

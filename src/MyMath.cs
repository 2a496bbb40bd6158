using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// This class contains various static math helper functions
/// </summary>
public static class MyMath
{

   /// <summary>
   /// Get the angle between 2 points
   /// </summary>
   public static float AngleBetweenTwoPoints(Vector3 a, Vector3 b)
   {
      // Gives the angle of the vector from b to a, in degrees from -180 to 180.
      return Mathf.Atan2(a.y - b.y, a.x - b.x)*Mathf.Rad2Deg;
   }

   /// <summary>
   /// Shuffles an array
   /// </summary>
   public static void Shuffle<T>(T[] array)
   {
      int n = array.Length;
      while (n > 1)
      {
         // Range(0, n) is taken before the decrement, so k lies between 0 and the new n inclusive.
         // This is a Fisher–Yates shuffle.
         int k = Random.Range(0,n--);
         T temp = array[n];
         array[n] = array[k];
         array[k] = temp;
      }
   }

   public static Quaternion LookAt(Vector2 dir)
   {
      float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
      // Subtracting 90 makes local +Y face dir. For example, dir (1,0) gives a Z rotation of -90°.
      return Quaternion.Euler(new Vector3(0, 0, angle - 90));
   }
}

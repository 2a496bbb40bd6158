using UnityEngine;
/// <summary>
/// Extension Funtions
/// </summary>
public static class Extensions
{
   /// <summary>
   /// Resets the local transform
   /// </summary>
   public static void ResetLocal(this Transform transform)
   {
      transform.localScale = Vector3.one;
      transform.localRotation = Quaternion.identity;
      transform.localPosition = Vector3.zero;
   }

   /// <summary>
   /// Clear velocity and angular velocity of a rigidbody
   /// </summary>
   public static void Clear(this Rigidbody2D rb)
   {
      rb.velocity = Vector2.zero;
      rb.angularVelocity = 0f;
   }

   public static void SetGlobalScale(this Transform transform, Vector3 globalScale)
   {
      // localScale is reset first so that lossyScale reflects only the parents. For a parent scale
      // of 2 and a target of 1, the local scale becomes 0.5. A zero parent scale divides by zero.
      transform.localScale = Vector3.one;
      transform.localScale = new Vector3(globalScale.x / transform.lossyScale.x, globalScale.y / transform.lossyScale.y, globalScale.z / transform.lossyScale.z);
   }
}

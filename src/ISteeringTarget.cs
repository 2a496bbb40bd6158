using UnityEngine;

public interface ISteeringTarget
{
    Vector3 GetPosition();
    Vector2 GetVelocity();
    float GetMaxVelocity();
}

using System;
using UnityEngine;

public interface IExercise
{
    event Action<float> OnProgressChange;

    void SetupExercise(SpaceShip ship);
    void StartExercise();
    void EndExercise();
    string GetDescription();
    bool IsComplete();
    int GetTimeLimit();
    Transform GetSpawnTransform();
    bool ShowProgress();
    GameObject GetWeaponPrefab();
}

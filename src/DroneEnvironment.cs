/*
 * At Start, builds one list of the LinkDrone components of every object in the spawner's link
 * drone pool; LinkDrone searches that list for a partner.
 */
using System.Collections.Generic;
using UnityEngine;

public class DroneEnvironment : MonoBehaviour
{
    private DroneSpawner droneSpawner;
    [HideInInspector] public List<LinkDrone> linkDrones;

	void Start ()
    {
        droneSpawner = GameManager.instance.gameInstances.trainer.droneSpawner;

        linkDrones = new List<LinkDrone>();

        for (int i = 0; i < droneSpawner.linkDronePool.ObjectList.Count; ++i)
        {
            linkDrones.Add(droneSpawner.linkDronePool.ObjectList[i].GetComponent<LinkDrone>());
        }
    }
}

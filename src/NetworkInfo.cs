/*
 * Declares a networked behaviour type that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkInfo : NetworkBehaviour {
}

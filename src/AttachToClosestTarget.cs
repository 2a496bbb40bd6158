/*
 * Client RPC that parents this object to the GFX child of player one's ship when the flag is true,
 * otherwise player two's, snapping it to that child's origin.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AttachToClosestTarget : NetworkBehaviour
{
    [ClientRpc]
    public void RpcAttach(bool _isLocalPlayer)
    {
        //flip because not call to server so isLocalPlayer is not actual.
        if (!isServer)
        {
            _isLocalPlayer = !_isLocalPlayer;
        }

        // Saved because SetParent keeps world scale by default, which would otherwise alter the
        // local scale.
        Vector3 scale2Keep = transform.localScale;
        transform.SetParent(_isLocalPlayer ? GameManager.instance.gameInstances.playerOneShip.transform.Find("GFX") : GameManager.instance.gameInstances.playerTwoShip.transform.Find("GFX"));
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = scale2Keep;
    }

}

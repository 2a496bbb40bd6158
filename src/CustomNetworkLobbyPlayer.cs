/*
 * Lobby player that bypasses the default lobby screen: when it gains authority it hides the
 * built-in lobby GUI and immediately reports itself ready to begin. Serialization passes straight
 * through to the base class.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.SceneManagement;

public class CustomNetworkLobbyPlayer : NetworkLobbyPlayer
{
    public ShipInfo shipInfo;

    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
        ShowLobbyGUI = false;

        // Only the owning client sends the ready message.
        if (hasAuthority)
        {
            SendReadyToBeginMessage();
        }
    }

    void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        return base.OnSerialize(writer, forceAll);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}

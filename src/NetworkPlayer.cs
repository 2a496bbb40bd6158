/*
 * Per-player network component for a two-player UNET match. Update waits until a match manager
 * exists, then runs Init, which registers the ship as player one or two, caches the managers,
 * listens for the other client disconnecting and starts the latency loop. Attack input and
 * knockback are relayed through it: a remote client sends a Command to the server, and the server
 * broadcasts a ClientRpc. For a rematch, each side sets its own ready flag and tells the peer, and
 * once both flags are set on a side, that side resets the match. The health SyncVar hook forwards
 * synced health to SpaceShip.Damage on clients.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(NetworkTransform))]
public class NetworkPlayer : NetworkBehaviour
{
    /// <summary>
    /// Nullable, so on the first Update isLocalPlayer never equals null and Init runs. After that
    /// it runs again only when isLocalPlayer changes.
    /// </summary>
    bool? localState;

    [HideInInspector]
    [SyncVar(hook = "HealthChangeHook")]
    public float health;

    // Stands in for the UNET weaver's setter: the hook runs only on the host, as in UNET (on a
    // client it would recurse through SpaceShip.Damage), then the value is set.
    public float Networkhealth
    {
        get { return health; }
        set
        {
            if (isServer) HealthChangeHook(value);
            health = value;
        }
    }

    GameUI gameUI;
    MatchManager matchManager;
    NetworkGame networkGame;
    SpaceShip spaceShip;
    NetworkLobbyManagerAdvanced networkManager;
    float rtt;

    void Update()
    {
        // Init reads gameUI from the match manager, so it waits for one. localState is only set
        // after Init, so frames without a match manager retry.
        if (isLocalPlayer != localState && Singleton<GameManager>.instance.gameInstances.matchManager != null)
        {
            Init();
            localState = isLocalPlayer;
        }
    }

    void Init()
    {
        // On each device its own ship is playerOneShip and the opponent's is playerTwoShip.
        if (isLocalPlayer)
            Singleton<GameManager>.instance.gameInstances.playerOneShip = GetComponent<SpaceShip>();
        else
            Singleton<GameManager>.instance.gameInstances.playerTwoShip = GetComponent<SpaceShip>();

        AudioManager.instance.SetMusicClip(-1);

        networkManager = Singleton<GameManager>.instance.gameInstances.networkLobbyManagerAdvanced;
        networkManager.lobbyScene = string.Empty; // Sets to blank, so subsequent scene loads do not consider that we want to return to the Lobby Scene
        matchManager = Singleton<GameManager>.instance.gameInstances.matchManager;
        gameUI = matchManager.gameUI;
        networkGame = Singleton<GameManager>.instance.gameInstances.networkGame;
        spaceShip = GetComponent<SpaceShip>();
        // The result screen decides whether a lost opponent still allows staying on the results or
        // forces a quit. Only this phone's own player listens, so a disconnect is handled once;
        // removed first, as Init runs again when isLocalPlayer changes, and again in OnDestroy.
        networkManager.OnOtherClientDisconnected -= HandleClientDisconnection;
        if (isLocalPlayer) networkManager.OnOtherClientDisconnected += HandleClientDisconnection;
        StartCoroutine(RTTCheckCoroutine());
        GetComponentInChildren<ShipUI>().Init();
    }

    void OnDestroy()
    {
        // networkManager is only set in Init, so an object destroyed before Init has nothing to
        // unsubscribe.
        if (networkManager != null) networkManager.OnOtherClientDisconnected -= HandleClientDisconnection;
    }

    void HandleClientDisconnection()
    {
        // On the results screen the player may stay there with rematch disabled; at any other time
        // the match is left.
        if (gameUI.resultScreenUI.isActiveAndEnabled)
        {
            AudioManager.instance.Play("Error");
            gameUI.resultScreenUI.SetStatus("disconnected");
            gameUI.resultScreenUI.DisableRematchButton();
        }
        else
        {
            Singleton<UIHelper>.instance.Notify("connection lost");
            networkManager.Quit();
        }
    }

    void HealthChangeHook(float newHealth)
    {
        // The hook can fire before Init has cached the ship, and is ignored then.
        if (spaceShip == null) return;

        // On the server this does nothing, so a call from the Networkhealth setter has no effect.
        // Clients pass the synced value to the ship.
        if (!isServer)
            spaceShip.Damage(newHealth);
    }

    #region RPC

    [ClientRpc]
    public void RpcSetPositionAndRotation(Vector3 pos, Quaternion rot)
    {
        spaceShip.SetPositionAndRotation(pos, rot);
    }

    [ClientRpc]
    void RpcChangeLayer()
    {
        gameObject.layer = LayerMask.NameToLayer("PlayerTwo");
    }

    #endregion

    #region Attack

    [ClientRpc(channel = 2)]
    void RpcSetAttackInput(SpaceShip.AttackInput newAttackInput)
    {
        spaceShip.attackInput = newAttackInput;
    }

    [Command(channel = 2)]
    void CmdSetAttackInput(SpaceShip.AttackInput newAttackInput)
    {
        spaceShip.attackInput = newAttackInput;
    }

    /// <summary>
    /// Only the owning object sends input. The host broadcasts with an RPC, which also reaches its
    /// own client, while a remote client sends a Command to update the server's copy.
    /// </summary>
    public void SetAttackInput(SpaceShip.AttackInput newAttackInput)
    {
        if (!isLocalPlayer) return;

        if (isServer)
            RpcSetAttackInput(newAttackInput);
        else
            CmdSetAttackInput(newAttackInput);

    }

    public void NetworkServerSpawn(GameObject go) {
        NetworkServer.Spawn(go);
    }

    #endregion

    #region Knockback

    [ClientRpc(channel = 2)]
    void RpcApplyKnockback(float strength, Vector3 dir)
    {
        // The RPC also reaches the host's client, and this return leaves the host's copy
        // unchanged.
        if (isServer) return;

        spaceShip.ApplyKnockback(strength, dir);
    }

    [Command(channel = 2)]
    void CmdApplyKnockback(float strength, Vector3 dir)
    {
        spaceShip.ApplyKnockback(strength, dir);
    }

    public void ApplyKnockback(float strength, Vector3 dir)
    {
        // A remote client only sends knockback for its own player object; its copy of the opponent
        // sends nothing.
        if (isServer)
            RpcApplyKnockback(strength, dir);
        else if (isLocalPlayer)
            CmdApplyKnockback(strength, dir);
    }

    #endregion

    #region Rematch

    /// <summary>
    /// If the host asks first, its RPC sets hostReady on the client, which shows "opponent wants a
    /// rematch". When the client later asks, it sets remoteReady, finds both set and resets, and
    /// its Command sets remoteReady on the host, which resets too.
    /// </summary>
    public void SendRematchRequest()
    {
        if (isServer)
        {
            networkGame.hostReadyForRematch = true;
            RpcRematchRequest();
            CheckIfPlayersAreReady();
        }
        else
        {
            networkGame.remoteClientReadyForRematch = true;
            CmdRematchRequest();
            CheckIfPlayersAreReady();
        }
    }

    [ClientRpc]
    void RpcRematchRequest()
    {
        // The host already set its flag in SendRematchRequest.
        if (isServer) return;

        networkGame.hostReadyForRematch = true;
        if (!CheckIfPlayersAreReady())
        {
            AudioManager.instance.Play("Accept");
            gameUI.resultScreenUI.SetStatus("opponent wants a rematch");
        }
    }

    [Command]
    void CmdRematchRequest()
    {
        networkGame.remoteClientReadyForRematch = true;
        if (!CheckIfPlayersAreReady())
        {
            AudioManager.instance.Play("Accept");
            gameUI.resultScreenUI.SetStatus("opponent wants a rematch");
        }

    }

    bool CheckIfPlayersAreReady()
    {
        if (networkGame == null) print("Network game is null");
        if (matchManager == null) print("Match Manager is null");
        if (gameUI == null) print("gameUI is null");

        // Both flags are cleared after the reset, so the next rematch again needs both players to
        // ask. Returning true stops callers from showing the opponent status.
        if (networkGame.hostReadyForRematch && networkGame.remoteClientReadyForRematch)
        {
            gameUI.resultScreenUI.EnableRematchButton();
            matchManager.ResetMatch();
            networkGame.hostReadyForRematch = false;
            networkGame.remoteClientReadyForRematch = false;
            return true;
        }
        return false;
    }


    #endregion

    #region Latency

    // Commands run only on server
    [Command]
    void CmdSetHighLatencyWarning(bool isActive)
    {
        // Lets the host's UI show the warning that a client measured.
        gameUI.SetHighLatencyWarning(isActive);
    }

    /// <summary>
    /// Loops once per second. Only clients measure RTT, and a value above the threshold is checked
    /// again after 2 seconds before the warning is shown. While the warning is visible, each pass
    /// adds one second, so it is hidden on the fourth pass, when elapsed reaches 4 and exceeds 3.5.
    /// </summary>
    IEnumerator RTTCheckCoroutine()
    {
        float warningThreshold = 100;
        float messageActiveTimeElapsed = 0f;
        float maxMessageDuration = 3.5f;
        float wait = 1f;

        while (true)
        {
            if (!isServer)
            {
                rtt = networkManager.client.GetRTT();

                if (rtt > warningThreshold)
                {
                    if (!gameUI.highLatencyWarning.activeSelf)
                    {
                        yield return new WaitForSeconds(2);
                        rtt = networkManager.client.GetRTT();
                        if (rtt > warningThreshold)
                        {
                            gameUI.SetHighLatencyWarning(true);
                            // Only the local player object can send Commands, so only it forwards
                            // the warning to the host.
                            if (isLocalPlayer)
                                CmdSetHighLatencyWarning(true);
                        }

                    }
                }
            }

            // Starts timer to make warning message disappear after an interval
            if (gameUI.highLatencyWarning.activeSelf)
            {
                messageActiveTimeElapsed += wait;
                if (messageActiveTimeElapsed > maxMessageDuration)
                {
                    gameUI.SetHighLatencyWarning(false);
                    messageActiveTimeElapsed = 0f;
                }
            }

            yield return new WaitForSeconds(wait);
        }
    }

    void OnGUI()
    {
        // Editor-only label showing the last measured RTT on clients.
        if (!isServer && Application.isEditor)
        {
            GUIStyle myStyle = new GUIStyle();
            myStyle.fontSize = 45;
            GUILayout.Label("RTT " + rtt, myStyle);
        }
    }

    #endregion
}

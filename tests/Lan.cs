using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The LAN scenes as the game holds them: LANSetupAdvanced (the pairing object with its listener,
/// broadcaster and lobby manager prefabs; the UI with its panels, challenge button and the
/// ActivePlayerTemplate row prefab) and the play scene, plus what a player sees and clicks there.
/// </summary>
public static class Lan
{
    public const string Setup = "LANSetupAdvanced", Play = "LANMatch";

    /// <summary>Boots with this display name and goes from Home to LANSetupAdvanced as the LAN button does.
    /// play builds the play scene (default: one scene NetworkBehaviour); gamePlayer the game player prefab.</summary>
    public static void Start(string displayName = "Ace", Action play = null, Func<GameObject> gamePlayer = null)
    {
        PlayerPrefs.SetString("DisplayName", displayName);
        Boot.Game((Setup, () => MakeSetup(gamePlayer)), (Play, play ?? (() => Boot.Obj("NetworkInfo", null, true, typeof(NetworkIdentity), typeof(NetworkInfo)))));
        UnityEngine.Object.FindObjectOfType<HomeUI>().LAN();
        Host.Frames(2);
    }

    public static void MakeSetup(Func<GameObject> gamePlayer = null)
    {
        Boot.Obj("LANSetupAdvanced").AddComponent<LANSetupAdvanced>()
            .Set("listenerPrefab", Host.Prefab(() => Boot.Obj("NetworkDiscoveryListener", null, true, typeof(NetworkDiscoveryListener))))
            .Set("broadcastPrefab", Host.Prefab(() => Boot.Obj("NetworkDiscoveryBroadcast", null, true, typeof(NetworkDiscoveryBroadcast))))
            .Set("managerPrefab", Host.Prefab(() => LobbyManager(gamePlayer)));

        Transform canvas = Boot.Obj("Canvas", null, true, typeof(RectTransform)).transform;
        GameObject Panel(string name, bool active) => Boot.Obj(name, canvas, active, typeof(RectTransform));
        GameObject preMatch = Panel("PreMatchScreen", true);
        preMatch.transform.localScale = Vector3.zero;
        GameObject button = Panel("ChallangeButton", true);
        Boot.UIElement<Text>("Text", button.transform).text = "challange";
        canvas.gameObject.AddComponent<LANSetupAdvancedUI>().Set("preMatchScreen", preMatch).Set("challangeButton", button)
            .Set("activePlayerTemplate", Host.Prefab(Row)).Set("activePlayerContent", Panel("ActivePlayers", true))
            .Set("noPlayersNearby", Panel("NoPlayersNearby", true)).Set("hostContainer", Panel("Host", false))
            .Set("joinContainer", Panel("Join", true)).Set("matchMakingContainer", Panel("MatchMaking", false))
            .Set("helpContainer", Panel("Help", false));
    }

    /// <summary>The lobby manager prefab: a duel of two, its lobby player tagged LobbyPlayer.</summary>
    public static GameObject LobbyManager(Func<GameObject> gamePlayer = null)
    {
        var manager = Boot.Obj("NetworkLobbyManager").AddComponent<NetworkLobbyManagerAdvanced>();
        manager.lobbyScene = Setup; manager.playScene = Play;
        manager.minPlayers = manager.maxPlayers = 2;
        manager.lobbyPlayerPrefab = Host.Prefab(() =>
        {
            GameObject p = Boot.Obj("LobbyPlayer", null, true, typeof(NetworkIdentity), typeof(CustomNetworkLobbyPlayer));
            p.tag = "LobbyPlayer";
            return p;
        }).GetComponent<CustomNetworkLobbyPlayer>();
        manager.gamePlayerPrefab = Host.Prefab(gamePlayer ?? (() => Boot.Obj("GamePlayer", null, true, typeof(NetworkIdentity), typeof(NetworkPlayer))));
        return manager.gameObject;
    }

    static GameObject Row()
    {
        GameObject row = Boot.Obj("ActivePlayerTemplate", null, true, typeof(RectTransform));
        row.AddComponent<ActivePlayerTemplate>().Set("displayName", Boot.UIElement<Text>("DisplayName", row.transform))
            .Set("challangeButton", Boot.UIElement<Text>("Challange", row.transform));
        return row;
    }

    public static LANSetupAdvancedUI UI => UnityEngine.Object.FindObjectOfType<LANSetupAdvancedUI>();
    public static NetworkLobbyManagerAdvanced Manager => GameManager.instance.gameInstances.networkLobbyManagerAdvanced;
    /// <summary>A serialized part of the UI (a panel, the pre-match screen).</summary>
    public static GameObject Part(string field) => (GameObject)UI.Get(field);
    public static string ButtonText => Part("challangeButton").GetComponentInChildren<Text>().text;
    public static ActivePlayerTemplate[] Rows => UnityEngine.Object.FindObjectsOfType<ActivePlayerTemplate>();
    public static string Name(ActivePlayerTemplate row) => ((Text)row.Get("displayName")).text;
    public static void Click(ActivePlayerTemplate row) => row.OnPointerClick(new PointerEventData(EventSystem.current));
}

/*
 * Exercises the LAN lobby under xUnit: discovery rows, hosting a challenge, joining one, swapping
 * ship selections and loading the match. Lan starts the LAN screen and exposes its parts and rows.
 * OtherPhone acts as the second device: it broadcasts, hosts, joins and exchanges StringMessages.
 * Selections travel as ship:name strings, with message type 48 going from the joiner to the host
 * and type 49 from the host to the joiner. Host.Seconds and Host.Frames advance time so timeouts,
 * tweens and scene loads can be checked at set points.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using Msg = UnityEngine.Networking.NetworkSystem.StringMessage;

public class LobbyTests : GameTest
{
    /// <summary>
    /// True when the named part of the LAN screen is active.
    /// </summary>
    static bool Shown(string part) => Lan.Part(part).activeSelf;
    static GameObject PreMatch => Lan.Part("preMatchScreen");
    static MatchSettings Match => GameManager.instance.matchSettings;

    [Fact]
    public void NearbyPhonesAreListedWhileTheyBroadcast()
    {
        Host.WifiAddress = "192.168.0.1";   // a part of the other phone's 192.168.0.17
        Lan.Start();
        // Starting LAN leaves exactly one listener running as a client, one broadcaster that is
        // not running, and one lobby manager.
        Assert.True(Assert.Single(FindAll<NetworkDiscoveryListener>()).isClient);
        Assert.False(Assert.Single(FindAll<NetworkDiscoveryBroadcast>()).running);
        Assert.Single(FindAll<NetworkLobbyManagerAdvanced>());
        Assert.True(Shown("noPlayersNearby"));

        // A broadcast without the game's prefix is ignored. The prefixed broadcasts over four
        // seconds give exactly one row, named by the text after the prefix.
        OtherPhone.Broadcast("otherappBob");
        for (int i = 0; i < 4; i++) { OtherPhone.Broadcast("spacearenaBob"); Host.Seconds(1); }
        ActivePlayerTemplate row = Assert.Single(Lan.Rows);
        Assert.Equal("Bob", Lan.Name(row));
        Assert.False(Shown("noPlayersNearby"));

        // The row is re-set with the other phone's address. With nothing hosted there, clicking it
        // plays no Accept and starts no networking.
        row.Set(Lan.Name(row), OtherPhone.Address, true);
        Lan.Click(row);
        Assert.False(Playing("Accept") || Lan.Manager.isNetworkActive);

        // Four seconds with no broadcast are enough for the row to drop and the empty-state part
        // to return.
        Host.Seconds(4);
        Assert.Empty(Lan.Rows);
        Assert.True(Shown("noPlayersNearby"));
        NoErrors();
    }

    [Fact]
    public void ChallengeHostsAndBroadcastsUntilCancelled()
    {
        Lan.Start();
        // Clicking challenge hosts a server and broadcasts the prefix followed by the local
        // display name.
        Lan.UI.OnClickChallangeBtn();
        NetworkDiscoveryBroadcast broadcast = Find<NetworkDiscoveryBroadcast>();
        Assert.True(Playing("Accept") && NetworkServer.active && Lan.Manager.isNetworkActive && broadcast.isServer);
        Assert.Equal("spacearenaAce", broadcast.broadcastData);
        Assert.True(Shown("hostContainer") && !Shown("joinContainer"));
        Assert.Equal("cancel", Lan.ButtonText);
        CustomNetworkLobbyPlayer me = Assert.Single(FindAll<CustomNetworkLobbyPlayer>());
        // The local lobby player is ready at once and shows no lobby GUI.
        Assert.True(me.isLocalPlayer && me.isServer && me.readyToBegin && !me.ShowLobbyGUI);
        Host.Seconds(2);
        // The phone's own broadcast never shows up as a row.
        Assert.Empty(Lan.Rows);

        // A second click cancels the challenge. The server, the network and both discovery sides
        // stop, and the containers and button text swap back. The lobby player is gone one frame
        // later.
        Lan.UI.OnClickChallangeBtn();
        Assert.True(Playing("Back"));
        Assert.False(NetworkServer.active || Lan.Manager.isNetworkActive || broadcast.running || NetworkTransport.IsBroadcastDiscoveryRunning());
        Assert.True(Shown("joinContainer") && !Shown("hostContainer"));
        Assert.Equal("challange", Lan.ButtonText);
        Host.Frames(1);
        Assert.Empty(FindAll<CustomNetworkLobbyPlayer>());
        NoErrors();
    }

    [Fact]
    public void AcceptJoinsTheChallengerAndSwapsSelections()
    {
        Lan.Start();
        OtherPhone.Host();
        OtherPhone.Broadcast("spacearenaBob");
        Host.Frames(1);
        // Clicking a row plays Accept and ScreenIntro and starts exactly one iTween on the
        // pre-match screen.
        Lan.Click(Lan.Rows[0]);
        Assert.True(Playing("Accept") && Playing("ScreenIntro"));
        Assert.Single(PreMatch.GetComponents<iTween>());
        Host.Frames(1);
        // After one frame the client is connected and has sent its own selection as a type-48
        // message.
        Assert.True(OtherPhone.Connected && Lan.Manager.client.isConnected);
        Assert.Equal("Striker:Ace", Assert.Single(OtherPhone.Received<Msg>(48)).value);
        CustomNetworkLobbyPlayer me = FindAll<CustomNetworkLobbyPlayer>().Single(p => p.isLocalPlayer);
        Assert.True(me.readyToBegin && !me.ShowLobbyGUI && !me.isServer);
        Assert.False(OtherPhone.Player.GetComponent<CustomNetworkLobbyPlayer>().hasAuthority);

        // A ship name not in the fleet leaves playerTwo unset. playerOne already holds the local
        // ship, fleet entry 0.
        OtherPhone.Send(49, new Msg("Cruiser:Bob"));
        Assert.Same(Boot.Fleet.list[0], Match.playerOne);
        Assert.Null(Match.playerTwo);
        // A known ship name fills playerTwo. The local name becomes player one and the remote name
        // player two.
        OtherPhone.Send(49, new Msg("Tank:Bob"));
        Assert.Same(Boot.Fleet.list[1], Match.playerTwo);
        Assert.Equal(("Ace", "Bob"), (Match.playerOneName, Match.playerTwoName));
        Host.Seconds(1);
        // The pre-match tween reaches full scale within a second.
        Assert.Equal(Vector3.one, PreMatch.transform.localScale);

        // When the host leaves, the pre-match screen shrinks to zero within half a second and the
        // lobby shuts down.
        OtherPhone.Leave();
        Host.Seconds(0.5f);
        Assert.Equal(Vector3.zero, PreMatch.transform.localScale);
        Assert.False(Lan.Manager.isNetworkActive);
        Assert.Empty(FindAll<CustomNetworkLobbyPlayer>());
        NoErrors();
    }

    [Fact]
    public void AcceptingWhileASessionRunsStopsIt()
    {
        Lan.Start();
        OtherPhone.Broadcast("spacearenaBob");
        // Accepting a row while hosting a challenge plays Error and stops the session instead of
        // joining.
        Lan.UI.OnClickChallangeBtn();
        Host.Frames(1);
        Lan.Click(Lan.Rows[0]);
        Assert.True(Playing("Error"));
        Assert.False(Lan.Manager.isNetworkActive || NetworkServer.active);
        Assert.Equal(Vector3.zero, PreMatch.transform.localScale);

        // Broadcasting is still running afterwards. Challange stops it at once, and one frame
        // later the phone hosts and broadcasts as a server again.
        NetworkDiscoveryBroadcast broadcast = Find<NetworkDiscoveryBroadcast>();
        Assert.True(broadcast.running);
        Find<LANSetupAdvanced>().Challange();
        Assert.False(broadcast.running || NetworkTransport.IsBroadcastDiscoveryRunning());
        Host.Frames(1);
        Assert.True(broadcast.isServer && NetworkServer.active);
        NoErrors();
    }

    [Fact]
    public void WhenBothAreReadyTheMatchLoadsWithAPlayerPerPhone()
    {
        Lan.Start();
        Lan.UI.OnClickChallangeBtn();
        // The host sends its selection on type 49 only after about a second: nothing has arrived
        // by 0.9 s, and one message has by 1.1 s.
        Assert.True(OtherPhone.Join());
        Host.Seconds(0.9f);
        Assert.Empty(OtherPhone.Received<Msg>(49));
        Host.Seconds(0.2f);
        Assert.Equal("Striker:Ace", Assert.Single(OtherPhone.Received<Msg>(49)).value);
        // The joiner's type-48 selection fills playerTwo, with the host's ship as player one.
        OtherPhone.Send(48, new Msg("Tank:Bob"));
        Assert.Same(Boot.Fleet.list[0], Match.playerOne);
        Assert.Same(Boot.Fleet.list[1], Match.playerTwo);
        Assert.Equal(("Ace", "Bob"), (Match.playerOneName, Match.playerTwoName));

        CustomNetworkLobbyPlayer other = OtherPhone.Player.GetComponent<CustomNetworkLobbyPlayer>();
        Assert.False(other.isLocalPlayer || other.readyToBegin);
        // Once the remote player is ready, the pre-match intro starts. The setup scene is reached
        // by 1.9 s and the play scene by 2.1 s.
        OtherPhone.Ready();
        Assert.True(Playing("ScreenIntro"));
        Assert.NotEqual(Vector3.zero, PreMatch.transform.localScale);
        Host.Seconds(1.9f);
        Assert.Equal(Lan.Setup, Scene);
        Host.Seconds(0.2f);
        Assert.Equal(Lan.Play, Scene);
        // The play scene holds one NetworkPlayer per phone. The local one is the server, and the
        // other belongs to the joining phone.
        NetworkPlayer[] players = FindAll<NetworkPlayer>();
        Assert.Equal(2, players.Length);
        Assert.True(players.Single(p => p.isLocalPlayer).isServer);
        Assert.Same(OtherPhone.Player, players.Single(p => !p.isLocalPlayer).gameObject);
        Assert.True(Find<NetworkInfo>().isServer && Find<NetworkInfo>().isClient);
        NoErrors();
    }

    [Fact]
    public void PanelsOpenAndBackOrLostWifiQuitsToHome()
    {
        Lan.Start();
        LANSetupAdvancedUI ui = Lan.UI;
        // Help opens with Click and closes with Back.
        ui.OnClickHelpButton(true);
        Assert.True(Shown("helpContainer") && Playing("Click"));
        ui.OnClickHelpButton(false);
        Assert.True(!Shown("helpContainer") && Playing("Back"));
        ui.OnClickClassic(true);
        ui.OnClickChallangeBtn();
        // Backing out of classic matchmaking stops the server and resets the challenge button.
        ui.OnClickBackWhenOnMatchamakingChallange();
        Assert.False(Shown("matchMakingContainer") || NetworkServer.active);
        Assert.Equal("challange", Lan.ButtonText);

        ui.OnClickChallangeBtn();
        OtherPhone.Join();
        NetworkDiscoveryListener listener = Find<NetworkDiscoveryListener>();
        // Escape while a challenge has a joiner stops discovery and the server, drops the joiner
        // and returns Home. The lobby manager is gone within 0.3 s.
        Host.PressKey(KeyCode.Escape);
        Host.Frames(1);
        Assert.False(listener.running || NetworkTransport.IsBroadcastDiscoveryRunning() || NetworkServer.active || OtherPhone.Connected);
        Assert.Equal("Home", Scene);
        Host.Seconds(0.3f);
        Assert.Empty(FindAll<NetworkLobbyManagerAdvanced>());

        Find<HomeUI>().LAN();
        Host.Frames(2);
        // Losing Wi-Fi while on the LAN screen returns to Home with the wifi notice.
        Host.WifiAddress = "0.0.0.0";
        Host.Frames(1);
        Assert.Equal("Home", Scene);
        Assert.Equal("you must be connected to wifi", ((GameObject)UIHelper.instance.Get("notify")).GetComponentInChildren<Text>().text);
        NoErrors();
    }
}

/*
 * Lobby manager for two-player LAN matches; GameManager holds one registered instance. Each side
 * sends its ship type and display name as a "type:name" string message on custom message types.
 * The client sends its selection on connect, and the host replies one second after a remote
 * connection. Both sides then fill matchSettings with the local player as player one and the
 * sender as player two. Events report the other player leaving and a match about to start; the
 * play scene loads two seconds after all players are ready.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class NetworkLobbyManagerAdvanced : NetworkLobbyManager {
	public event Action OnOtherClientDisconnected;
	public event Action OnMatchAboutToStart;
	
	/// <summary>
	/// 48 carries client-to-host selections and 49 host-to-client; both are read by
	/// OnStringMessageReceived.
	/// </summary>
	const short clientGamePlayerSelectionMsgType = 48;
	const short serverGamePlayerSelectionMsgType = 49;

	void OnEnable(){
		// The first registered manager stays; any later copy destroys itself.
		if(Singleton<GameManager>.instance.gameInstances.networkLobbyManagerAdvanced != null){
			Destroy(this.gameObject);
		}else{
			Singleton<GameManager>.instance.gameInstances.networkLobbyManagerAdvanced = this;
		}
	}
	

	public override void OnStartHost()
	{
		base.OnStartHost();
		NetworkServer.RegisterHandler(clientGamePlayerSelectionMsgType, OnStringMessageReceived);
	}

	public override void OnStopHost()
	{
		base.OnStopHost();
		// StartAsHost sets the lobby scene again before each host start.
		base.lobbyScene = string.Empty;
	}	

	public override void OnLobbyServerPlayersReady()
	{
		if(OnMatchAboutToStart != null){
			OnMatchAboutToStart();
		}
		// Listeners are notified first; the scene change comes two seconds later.
		Singleton<Helper>.instance.InvokeAfterWait(2f, () => {
			ServerChangeScene(base.playScene);
		});
	}

	public override void OnServerConnect(NetworkConnection conn)
	{
		base.OnServerConnect(conn);
		// Connection 0 is the host's own local client; only the remote player (sent to on its own
		// connection) gets the host's selection.
		if(conn.connectionId != 0) {
			Singleton<Helper>.instance.InvokeAfterWait(1f, () => {
				string shipType = Singleton<GameManager>.instance.shipFleet.list[Singleton<GameManager>.instance.playerProfile.selectedShipIndex].type;
				string dName = Singleton<GameManager>.instance.playerProfile.displayName;
				var msg = new NetworkSystem.StringMessage(shipType+":"+dName);
				NetworkServer.SendToClient(conn.connectionId, serverGamePlayerSelectionMsgType, msg);
			});
		}
	}

	public override void OnLobbyClientConnect(NetworkConnection conn)
	{
		base.OnLobbyClientConnect(conn);
		// The same nonzero connection check as OnServerConnect. Only then does the client register
		// for the host's reply and send its own selection.
		if(conn.connectionId != 0) {
			client.RegisterHandler(serverGamePlayerSelectionMsgType, OnStringMessageReceived);
			string shipType = Singleton<GameManager>.instance.shipFleet.list[Singleton<GameManager>.instance.playerProfile.selectedShipIndex].type;
			string dName = Singleton<GameManager>.instance.playerProfile.displayName;
			var msg = new NetworkSystem.StringMessage(shipType+":"+dName);
			conn.Send(clientGamePlayerSelectionMsgType, msg);
		}
	}

	public override void OnClientDisconnect(NetworkConnection conn)
	{
		base.OnClientDisconnect(conn);
		// On the client side, any disconnect from the server counts as the other player leaving.
		if(OnOtherClientDisconnected != null){
			OnOtherClientDisconnected();
		}
	}

	public override void OnServerDisconnect(NetworkConnection conn)
	{
		base.OnServerDisconnect(conn);
		// Only a remote player's connection (not the host's own, id 0) counts as the other player
		// leaving.
		if(conn.connectionId != 0){
			if(OnOtherClientDisconnected != null){
				OnOtherClientDisconnected();
			}
		}
	}


	public void StartAsHost(){
		// Makes the setup scene the lobby scene before the host starts.
		base.lobbyScene = "LANSetupAdvanced";
		StartHost();
	}

	public void StartAsClient(string address){
		networkAddress = address;
		StartClient();
	}

	public void Quit(){
		// Shuts down networking, removes objects tagged LobbyPlayer and loads Home. This manager
		// is destroyed a quarter second later.
		NetworkManager.Shutdown();
		GameObject[] lobbyPlayers = GameObject.FindGameObjectsWithTag("LobbyPlayer");
		for (int i = 0; i < lobbyPlayers.Length; i ++) {
			Destroy(lobbyPlayers[i]);
		}
		SceneManager.LoadScene("Home");
		Singleton<Helper>.instance.InvokeAfterWait(0.25f, () => {
			Destroy(this.gameObject);
		});
	}
	
	void OnStringMessageReceived(NetworkMessage netMsg)
	{
		var info = netMsg.ReadMessage<NetworkSystem.StringMessage>();
		// "Fighter:Pilot" gives ship type "Fighter" and name "Pilot"; only the text before the
		// second colon becomes the name.
		string shiptype = info.value.Split(new char[]{':'})[0];
		string dName = info.value.Split(new char[]{':'})[1];

         Singleton<GameManager>.instance.matchSettings.playerOne = Singleton<GameManager>.instance.shipFleet.list[Singleton<GameManager>.instance.playerProfile.selectedShipIndex];
         // List.Find returns null when no ship in the fleet has the received type.
         Singleton<GameManager>.instance.matchSettings.playerTwo = Singleton<GameManager>.instance.shipFleet.list.Find(o => o.type == shiptype);
         Singleton<GameManager>.instance.matchSettings.playerOneName = Singleton<GameManager>.instance.playerProfile.displayName;
         Singleton<GameManager>.instance.matchSettings.playerTwoName = dName;
    }
}

/*
 * Runs LAN match setup on the LANSetupAdvanced scene. When that scene loads it creates a discovery
 * listener and broadcaster as its children, but only if no LANSetupAdvanced is registered in
 * GameManager yet; it also creates a lobby manager if it has none and finds the setup UI.
 * Challange starts hosting and then broadcasts this player's name. Accept joins a chosen address
 * as a client. Each frame it drops back to the home flow when the device reports no local IP
 * address.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
public class LANSetupAdvanced : MonoBehaviour {
	#region Serialize Fields
	[SerializeField] GameObject listenerPrefab;
	[SerializeField] GameObject broadcastPrefab;
	[SerializeField] GameObject managerPrefab;
	#endregion

	#region Private Fields
	NetworkDiscoveryListener listener;
	NetworkDiscoveryBroadcast broadcast;
	NetworkLobbyManagerAdvanced manager;
	#endregion
	
	#region Public Fields
	[HideInInspector] public LANSetupAdvancedUI ui;
	#endregion

	#region Private Fields
	bool paired;
	#endregion

	#region Private - Void - OnEnable
	/// <summary>
	/// Paired with the unsubscribe in OnDisable, so a disabled or destroyed object stops receiving
	/// scene-load callbacks.
	/// </summary>
	void OnEnable(){
		SceneManager.sceneLoaded += OnSceneLoaded;
		
	}
	#endregion

	#region Private - Void - OnSceneLoaded
	void OnSceneLoaded (Scene scene, LoadSceneMode mode) {


		if(scene.name == "LANSetupAdvanced"){
			
		
			// The first instance to see the scene creates discovery and registers itself; any
			// later instance leaves its listener and broadcast fields unset.
			if(Singleton<GameManager>.instance.gameInstances.lanSetupAdvanced == null){
				listener = Instantiate(listenerPrefab, transform).GetComponent<NetworkDiscoveryListener>();
				broadcast = Instantiate(broadcastPrefab, transform).GetComponent<NetworkDiscoveryBroadcast>();

				Singleton<GameManager>.instance.gameInstances.lanSetupAdvanced = this;
			}
			
				
			if(manager == null){
				// The new manager registers itself in GameManager from its own OnEnable, or
				// destroys itself if one is already registered.
				manager = Instantiate(managerPrefab).GetComponent<NetworkLobbyManagerAdvanced>();
			} 
			if(ui == null){
				ui = FindObjectOfType<LANSetupAdvancedUI>();
			}
		}
	}
	#endregion

	#region Private - Void - OnDisable
	void OnDisable(){
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}
	#endregion

	#region Private - Void - Start
	void Start () {
		// Takes whichever lobby manager won registration in NetworkLobbyManagerAdvanced.OnEnable.
		manager = Singleton<GameManager>.instance.gameInstances.networkLobbyManagerAdvanced;
	}
	#endregion
	
	#region Public - Void - Host
	public void Challange(){

		print("Host");
		// An already active session blocks a new host; both host and client are stopped so the
		// next press can start cleanly.
		if(manager.isNetworkActive){
			Debug.Log("Network is Active. Can not start as host");
			manager.StopHost();
			manager.StopClient();
			return;
		}
		// Hosting starts before the challenge is broadcast.
		manager.StartAsHost();
		broadcast.BroadcastChallangeRequest();

	}
	#endregion

	#region Public - Void - Remote
	public void Accept(string otherAddress){

		print("Remote Client");
		AudioManager.instance.Play("Accept");
		if(manager.isNetworkActive){
			AudioManager.instance.Play("Error");
			Debug.Log("Network is Active. Can not accept");
			manager.StopHost();
			manager.StopClient();
			return;
		}
	 	// The pre-match screen is shown before the client connection to the challenger's address
	 	// begins.
	 	ui.DisplayPreMatchScreen();
		manager.StartAsClient(otherAddress);
	}
	#endregion

	#region Public - Void - CancelChallange
	public void CancelChallange(){
		manager.StopHost();
		broadcast.StopBroadcast();
	}
	#endregion

	#region Public - Void - ShutDown
	/// <summary>
	/// Clearing the registration lets the next scene load create a new listener and broadcaster.
	/// </summary>
	public void ShutDown(){
		if(broadcast.running){
			broadcast.StopBroadcast();
		}
		if(listener.running){
			listener.StopBroadcast();
		}
		Destroy(this.gameObject);
		Singleton<GameManager>.instance.gameInstances.lanSetupAdvanced = null;

	}
	#endregion
	

	void Update () {
		if(Network.player.ipAddress == "0.0.0.0"){
			manager.Quit();
			Singleton<UIHelper>.instance.Notify("you must be connected to wifi");
			gameObject.SetActive(false);
		}
		
	}
}

public class NetworkDiscoveryBroadcast : NetworkDiscovery{
	public const string applicationIdentifier = "spacearena";


	public void StartBroadcasting(){

		if(running){
			StopBroadcast();
			// When a broadcast is still running, it is stopped and the restart waits until
			// NetworkTransport reports discovery stopped.
			Singleton<Helper>.instance.InvokeAfterCondition(() => {return !NetworkTransport.IsBroadcastDiscoveryRunning();}, () => {
				Initialize();
				StartAsServer();
			});
		}else{
        	Initialize();
			StartAsServer();
		}

	}

	public void BroadcastChallangeRequest(){
		// The identifier and name are joined with no separator, for example "spacearena" plus
		// "Pilot" gives "spacearenaPilot". The listener strips the identifier's length to get back
		// "Pilot".
		broadcastData = applicationIdentifier + Singleton<GameManager>.instance.playerProfile.displayName;
		StartBroadcasting();
	}
}

/*
 * Listens for LAN discovery broadcasts and keeps a list of peers heard recently, each with a
 * deadline. Start looks up the registered LANSetupAdvanced, starts listening as a discovery client
 * and launches a loop that prunes expired peers. Each matching broadcast either refreshes a known
 * address's deadline or adds a new entry. The setup UI's player list is redrawn only when an entry
 * is added or removed.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

public class NetworkDiscoveryListener : NetworkDiscovery{
	public class ClientInfo{
		public string name;
		public string address;
		/// <summary>
		/// An absolute Time.time deadline, not a duration.
		/// </summary>
		public float timeout;

		public ClientInfo(string _name, string _address){
			name = _name;
			address = _address;
			// Created at Time.time 10 with a 2-second interval, an entry expires at 12.
			timeout = Time.time + timeoutInterval;
		}
	}
	#region Private Field
	private string  applicationIdentifier;
	private string  pairingIdentifier;
	private string  searchingIdentifier;
	#endregion
	#region Const Fields
	const float timeoutInterval = 2f; 
	#endregion
	#region Public Fields
	/// <summary>
	/// CheckTimeout replaces this list with a new one rather than editing it in place.
	/// </summary>
	[HideInInspector] public List<ClientInfo> activeClients;
	#endregion
	#region Private Fields
	LANSetupAdvanced lanSetup;
	#endregion
	#region Private - Void - Awake
	void Awake () {
		applicationIdentifier = "spacearena";
		activeClients = new List<ClientInfo>();
	}
	#endregion
	#region Private - Void - Start
	void Start () {
		lanSetup = Singleton<GameManager>.instance.gameInstances.lanSetupAdvanced;
		StartListening();
		StartCoroutine(CheckTimeoutCoroutine());
	}
	#endregion
	#region Private - Void - StartListening
	void StartListening(){
		
		if(running){
			StopBroadcast();
			Singleton<Helper>.instance.InvokeAfterCondition(() => {return !NetworkTransport.IsBroadcastDiscoveryRunning();}, () => {
				Initialize();
				StartAsClient();
			});
		}else{
        	Initialize();
			StartAsClient();
		}
	}
	#endregion
	#region Public -Void - OnReceivedBroadcast
    public override void OnReceivedBroadcast(string fromAddress, string data)
    {
		// Ignores this device's own broadcast; the sender address can carry a prefix ("::ffff:"), so
		// the part after the last ':' is compared.
		if(fromAddress.Substring(fromAddress.LastIndexOf(':') + 1) == Network.player.ipAddress){
			return;
		}
		
		if(data.Contains(applicationIdentifier)){
				// Takes everything after the identifier's length as the name, so "spacearenaPilot"
				// gives "Pilot".
				string displayName = data.Substring(applicationIdentifier.Length);
				UpdateActiveClient(displayName, fromAddress); 
		}
    }
	#endregion
	#region Private -Void - UpdateActiveClient
	void UpdateActiveClient(string displayName, string fromAddress, bool _challangedReceived = false){
		
		bool addressExists = false;
		bool addedToList = false;
		for (int i = 0; i < activeClients.Count; i ++) {
			// Peers are keyed by address, so the name from the first broadcast is kept and later
			// ones only push the deadline forward.
			if(activeClients[i].address == fromAddress){
				addressExists = true;
				activeClients[i].timeout = Time.time + timeoutInterval;
				break;
			}
		}

		if(!addressExists){
			activeClients.Add(new ClientInfo(displayName, fromAddress));
			addedToList = true;
		}

		// A deadline refresh alone does not redraw the UI.
		if(addedToList){
			lanSetup.ui.UpdateActivePlayerList(activeClients);
		}
	}
	#endregion
	#region Private -Void - CheckTimeout
	void CheckTimeout(){
		int curCount = activeClients.Count;
		// Keeps only entries whose deadline is still ahead; a change in count means something
		// expired.
		activeClients = activeClients.Where(x => x.timeout > Time.time).ToList();

		if(curCount != activeClients.Count){
			lanSetup.ui.UpdateActivePlayerList(activeClients);
		}
	}
	#endregion
	#region Private - IEnumerator - CheckTimeoutCoroutine
	IEnumerator CheckTimeoutCoroutine(){
		while(true){
			CheckTimeout();
			// A peer is dropped between roughly 2 and 4 seconds after its last broadcast,
			// depending on where the check falls.
			yield return new WaitForSeconds(timeoutInterval);
		}
	}
	#endregion
}

/*
 * Registers itself with the GameManager on Awake, then each frame checks for both player ships
 * and, once both exist, fires OnNetworkMatchInitialized a single time 1.5 seconds later through
 * Helper's delayed invoke.
 */
using UnityEngine;

public class NetworkGame : MonoBehaviour {

  public event System.Action OnNetworkMatchInitialized;  
  [HideInInspector] public bool isNetworkMatchInitialized;
  [HideInInspector] public bool hostReadyForRematch;
  [HideInInspector] public bool remoteClientReadyForRematch;

  private NetworkLobbyManagerAdvanced networkManager;

  void Awake() {
    Singleton<GameManager>.instance.gameInstances.networkGame = this;

  }

  void Update() {
    if (Singleton<GameManager>.instance.gameInstances.playerOneShip != null 
      && Singleton<GameManager>.instance.gameInstances.playerTwoShip != null
      && !isNetworkMatchInitialized) {
        Singleton<Helper>.instance.InvokeAfterWait(1.5f, () => {      
      // The null check skips the call when nothing has subscribed.
      if (OnNetworkMatchInitialized != null) {
       OnNetworkMatchInitialized();
     }
   });       
    
    // Set right away rather than inside the delayed callback, so frames during the wait don't
    // schedule the event again.
    isNetworkMatchInitialized = true;
  }

}
}

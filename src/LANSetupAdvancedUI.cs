/*
 * Runs the LAN lobby screen on top of the shared lobby objects that Start fetches from
 * GameManager. Start subscribes to the lobby manager's events: a match about to start pops the
 * pre-match panel in, and a disconnecting opponent shrinks it away. OnDisable removes those
 * handlers. The challenge button switches between hosting and joining through lanSetup. The
 * nearby-player list is rebuilt from scratch on every UpdateActivePlayerList call, and escape is
 * routed to Back while the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LANSetupAdvancedUI : MonoBehaviour {

    [SerializeField]
    private GameObject preMatchScreen;

    

    [SerializeField]
    private GameObject activePlayerTemplate;
    [SerializeField]
    private GameObject activePlayerContent;

    private GameObject[] activePlayersList;
    LANSetupAdvanced lanSetup;
    NetworkLobbyManagerAdvanced manager;



    [SerializeField]
    private GameObject challangeButton;
    Text challangeBtnText;
    /// <summary>
    /// False while joining and true while a challenge is hosted; OnClickChallangeBtn flips it after
    /// updating the containers and the label.
    /// </summary>
    bool challangeBtnToggle;

    [SerializeField]
    private GameObject noPlayersNearby;


    [SerializeField]
    private GameObject hostContainer;
    [SerializeField]
    private GameObject joinContainer;
    [SerializeField]
    private GameObject matchMakingContainer;
    [SerializeField]
    private GameObject helpContainer;

    // Use this for initialization
    void Start()
    {
        lanSetup = GameManager.instance.gameInstances.lanSetupAdvanced;
        manager = GameManager.instance.gameInstances.networkLobbyManagerAdvanced;

        challangeBtnText = challangeButton.GetComponentInChildren<Text>();

        manager.OnOtherClientDisconnected += HidePreMatchScreen;
        manager.OnMatchAboutToStart += DisplayPreMatchScreen;   
    }

    public void DisplayPreMatchScreen()
    {
        AudioManager.instance.Play("ScreenIntro");

        // A non-zero scale means the panel is already up, so the punch animation is not restarted;
        // the intro sound still plays.
        if (preMatchScreen.transform.localScale != Vector3.zero)
        {
            return;
        }
        // The hidden zero scale is replaced by one so that the punch animation runs around normal
        // size.
        preMatchScreen.transform.localScale = Vector3.one;
        // vingle screen
        iTween.PunchScale(preMatchScreen, iTween.Hash("x", 0.7f, "y", 0.7f, "time", 0.8f));
    }
    
    public void HidePreMatchScreen()
    {
        // Shrinking to zero hides the panel and also re-arms DisplayPreMatchScreen, which only
        // acts at zero scale.
        iTween.ScaleTo(preMatchScreen,
            iTween.Hash("scale",
            Vector3.zero,
             "time",
              0.3f,
               "easetype",
                iTween.EaseType.linear));
    }

    /// <summary>
    /// manager is null if Start never ran, so neither manager handler was attached; the escape
    /// handler is removed in any case.
    /// </summary>
    void OnDisable()
    {
        Singleton<UIHelper>.instance.OnEscape -= Back;

        if (manager == null) return;

        manager.OnOtherClientDisconnected -= HidePreMatchScreen;
        manager.OnMatchAboutToStart -= DisplayPreMatchScreen;
    }

    private void OnEnable()
    {
        Singleton<UIHelper>.instance.OnEscape += Back;
    }

    public void OnClickChallangeBtn()
    {
        // Challenging shows the host container and turns the button into cancel; cancelling brings
        // back the join container and the challenge label.
        if (challangeBtnToggle == false)
        {
            Challange();
            AudioManager.instance.Play("Accept");


            

            hostContainer.SetActive(true);
            joinContainer.SetActive(false);

            challangeBtnText.text = "cancel";
        }
        else
        {
            CancelChallange();
            AudioManager.instance.Play("Back");

            

            hostContainer.SetActive(false);
            joinContainer.SetActive(true);

            challangeBtnText.text = "challange";
        }
        challangeBtnToggle = !challangeBtnToggle;
    }

    void Challange()
    {
        lanSetup.Challange();

        
    }

    void CancelChallange()
    {
        lanSetup.CancelChallange();

    }    
    
    public void UpdateActivePlayerList(List<NetworkDiscoveryListener.ClientInfo> activeClients)
    {


        if (activeClients.Count == 0)
        {
            noPlayersNearby.SetActive(true);
        }
        else
        {
            noPlayersNearby.SetActive(false);
        }


        // Rows from the previous call are destroyed before new ones are made, so repeated calls do
        // not pile up rows.
        if (activePlayersList != null)
        {
            for(int i = 0; i < activePlayersList.Length; i++)
            {
                Destroy(activePlayersList[i]);
            }
        }

        // For an empty list the method stops after clearing, leaving only the no-players notice
        // visible.
        if (activeClients.Count == 0) return;

        activePlayersList = new GameObject[activeClients.Count];

        for(int i = 0; i < activeClients.Count; i++)
        {
            activePlayersList[i] = Instantiate(activePlayerTemplate,activePlayerContent.transform);
            // Each row is filled with its client's name and address, in the order the list gives.
            activePlayersList[i].GetComponent<ActivePlayerTemplate>().Set(activeClients[i].name, activeClients[i].address, false);
        }
    }

    public void Back()
    {
        AudioManager.instance.Play("Back");
        // Back shuts down lanSetup before the lobby manager quits.
        lanSetup.ShutDown();
        manager.Quit();
    }


    public void OnClickBackWhenOnMatchamakingChallange()
    {
        AudioManager.instance.Play("Back");

        // An active challenge is cancelled through the button handler, so the toggle flag, the
        // containers and the label stay consistent.
        if (challangeBtnToggle == true)
        {
            OnClickChallangeBtn();
        }

        matchMakingContainer.SetActive(false);
    }

    public void OnClickHelpButton(bool state)
    {
        if (state == true)
        {
            AudioManager.instance.Play("Click");
        }
        else
        {
            AudioManager.instance.Play("Back");
        }
        helpContainer.SetActive(state);
    }

    public void OnClickClassic(bool state)
    {
        if(state == true)
        {
            AudioManager.instance.Play("Click");
        }
        else
        {
            AudioManager.instance.Play("Back");
        }
        matchMakingContainer.SetActive(state);
    }


}

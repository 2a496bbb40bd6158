/*
 * Runs a networked best-of-three match between two ships. When the network game reports it is
 * ready, Init takes the ships and the local controller from the shared GameManager, and the server
 * listens for each ship's destruction and tells all peers to start a round. A round start resets
 * the ships, runs a countdown and then turns on the local controller. When a ship is destroyed,
 * the server tells all peers the round has ended. Each peer scores the round from its own side and
 * flashes the screen, and the server then starts another round or ends the game.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MatchManager : NetworkBehaviour
{
    #region Fields

    public GameObject countDown;
    [SerializeField] private ItemSpawner itemSpawner;
    [SerializeField] private NetworkGame networkGame;

    private SpaceShip playerOne;
    private SpaceShip playerTwo;

    /// <summary>
    /// Scores are kept from this peer's view: p1Score counts the rounds won by the local ship.
    /// </summary>
    private int p1Score;
    private int p2Score;

    private PlayerController playerOneController;

    public GameUI gameUI;

    public bool isLocal;

    private AudioSource backgroundSFX;

    #endregion

    #region Events

    public event System.Action OnGameOver;

    public event System.Action OnRoundEnd;

    #endregion

    #region Initalization

    private void Awake()
    {
        Singleton<GameManager>.instance.gameInstances.matchManager = this;

        // Init needs the network match to exist, so the ship and controller fields stay null until
        // this event fires.
        networkGame.OnNetworkMatchInitialized += Init;
    }

    private void OnDestroy()
    {
        if (backgroundSFX != null)
        {
            backgroundSFX.Stop();
        }

    }

    private void InitSpawnLocation()
    {
        if (isServer)
        {
            // The server places its own ship and sends the remote ship its spot through an RPC; a
            // client places only its own ship.
            playerOne.SetPositionAndRotation(Vector3.left * 160f, Quaternion.Euler(Vector3.forward * -90f));
            playerTwo.networkPlayer.RpcSetPositionAndRotation(Vector3.right * 180f, Quaternion.Euler(Vector3.forward * 90f));
        }
        else
        {
            playerOne.SetPositionAndRotation(Vector3.right * 180f, Quaternion.Euler(Vector3.forward * 90f));
        }
    }

    private void Init()
    {
        // Finding more than two objects tagged Ship makes this peer quit the lobby.
        if (GameObject.FindGameObjectsWithTag("Ship").Length > 2)
        {
            Debug.LogError("KillSwitch");

            Singleton<GameManager>.instance.gameInstances.networkLobbyManagerAdvanced.Quit();
        }

        playerOneController = Singleton<GameManager>.instance.gameInstances.playerController;

        playerOneController.Init();

        playerOne = Singleton<GameManager>.instance.gameInstances.playerOneShip;
        playerTwo = Singleton<GameManager>.instance.gameInstances.playerTwoShip;

        // Only the server listens for ship destruction, so a single peer decides each round's
        // loser.
        if (isServer)
        {
            playerOne.OnDestroyedPreSlowMotion += OneDestroyed;
            playerTwo.OnDestroyedPreSlowMotion += TwoDestroyed;

            RpcStartRound();
        }

        // The null check keeps the hum from starting a second time if Init runs again.
        if (backgroundSFX == null)
        {
            backgroundSFX = AudioManager.instance.GetSoundSource("Hum");
            
            backgroundSFX.Play();
        }
    }

    #endregion

    #region Round Management & Scores

    [ClientRpc]
    private void RpcStartRound()
    {
        StartCoroutine(RoundStart());
    }

    [ClientRpc]
    private void RpcEndRound(bool hasOneDied)
    {
        // hasOneDied refers to the server's playerOne, which is playerTwo on a client. For
        // example, if the server's ship dies, the server's p2Score and the client's p1Score both
        // go from 0 to 1.
        if (isServer)
        {
            if (hasOneDied)
            {
                p2Score++;
            }
            else
            {
                p1Score++;
            }
            
        }
        else
        {
            if (hasOneDied)
            {
                p1Score++;
            }
            else
            {
                p2Score++;
            }
        }
        
        StartCoroutine(RoundEnd(hasOneDied));
    }

    private void OneDestroyed()
    {
        if (isServer)
        {
            RpcEndRound(true);
        }
        
    }

    private void TwoDestroyed()
    {
        if (isServer)
        {
            RpcEndRound(false);
        }
    }

    private IEnumerator RoundStart()
    {
        // Keeps the round from starting until Init has set the controller, in case the start RPC
        // arrives first.
        yield return new WaitUntil(() => playerOneController != null);

        itemSpawner.ClearPowerups();
        AudioManager.instance.Play("ScreenIntro");

        // The round number is the total points plus one, so a score of 1-0 shows round 2.
        gameUI.DisplayRoundStartScreen(p1Score + p2Score + 1);
        gameUI.SetName(Singleton<GameManager>.instance.matchSettings.playerOneName, Singleton<GameManager>.instance.matchSettings.playerTwoName);

        ResetSpaceShips();
        countDown.SetActive(true);

        yield return new WaitForSeconds(2.5f);
        Text numberText = countDown.GetComponentInChildren<Text>();

        // The countdown shows 3, 2 and 1, 0.4 s each, so controls turn on about 3.7 s after the
        // start screen appears.
        for (int i = 3; i > 0; i--)
        {
            numberText.text = i.ToString();

            AudioManager.instance.Play("Kick");
            yield return new WaitForSeconds(0.4f);
        }

        AudioManager.instance.Play("ExerciseStart");
        countDown.SetActive(false);

        SetControllersIsActive(true);
    }

    private IEnumerator RoundEnd(bool hasOneDied)
    {
        SetControllersIsActive(false);

        Color originalColor = Singleton<GameManager>.instance.color;
        // The comparison is true when this peer's own ship died, which gives red; otherwise the
        // colour is green.
        Color winnerColor = hasOneDied == isServer ? Color.red : Color.green;

        bool toggle = false;

        gameUI.UpdateScoreBoard(p1Score, p2Score);

        // Seven 0.3 s steps alternate the colours, starting with the winner colour. The winner
        // colour is then held for 1 s before the original colour comes back.
        for (int i = 0; i < 7; i++)
        {
            Singleton<GameManager>.instance.color = toggle ? originalColor : winnerColor;
            toggle = !toggle;

            yield return new WaitForSeconds(0.3f);
        }

        Singleton<GameManager>.instance.color = winnerColor;
        yield return new WaitForSeconds(1f);
        Singleton<GameManager>.instance.color = originalColor;

        if (OnRoundEnd != null)
        {
            OnRoundEnd();
        }

        Time.timeScale = 1f;

        BestOfThree();
    }

    private void BestOfThree()
    {
        if (isServer)
        {
            // The first to two points wins, so a match has at most three rounds.
            if (p1Score == 2 || p2Score == 2)
            {
                RpcGameOver();
            }
            else
            {
                RpcStartRound();
            }
        }   
    }

    [ClientRpc]
    private void RpcGameOver()
    {
        if (OnGameOver != null)
        {
            OnGameOver();
        }

        gameUI.ShowResultScreen(p1Score, p2Score);
        AudioManager.instance.Play("ExerciseCleared");
    }

    /// <summary>
    /// Clears the scores and restarts the rounds on this peer only; no RPC is sent.
    /// </summary>
    public void ResetMatch()
    {
        gameUI.HideResultScreen();

        p1Score = 0;
        p2Score = 0;

        gameUI.UpdateScoreBoard(p1Score, p2Score);

        StartCoroutine(RoundStart());
    }

    private void ResetSpaceShips()
    {
        playerOne.Init();
        playerTwo.Init();

        playerOne.Activate();
        playerTwo.Activate();
        playerOneController.ResetController();

        InitSpawnLocation();
    }

    private void SetControllersIsActive(bool isActive)
    {
        if (!isActive)
        {
            playerOneController.ResetController();
        }

        playerOneController.isActive = isActive;
    }

    #endregion
}

/*
 * Sets up a single-player test scene: registers its ship as player one and itself with the game
 * manager, activates the ship, then enables player control and, if forceActivate is set, turns on
 * the listed network objects; Back returns to the Home scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestGround : MonoBehaviour
{
    [SerializeField] GameObject[] forceActivateNetworkObjects;
    [SerializeField] SpaceShip playerShip;
    [SerializeField] bool forceActivate;
    [SerializeField] DroneWave wave;
    public DroneSpawner droneSpawner;
    public DroneEnvironment droneEnvironment;


    void Awake()
    {
        // Done in Awake, which runs before any Start, so other components' Start methods can find
        // playerOneShip.
        Singleton<GameManager>.instance.gameInstances.playerOneShip = playerShip;
        Singleton<GameManager>.instance.gameInstances.testGround = this;
        playerShip.Activate();
    }

    void Start()
    {
        Singleton<GameManager>.instance.gameInstances.playerController.isActive = true;
        if (forceActivate)
        {
            foreach(GameObject go in forceActivateNetworkObjects)
            {
                go.SetActive(true);
            }
        }
    }

    public void Back()
    {
        SceneManager.LoadScene("Home");
    }
}

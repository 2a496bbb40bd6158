/*
 * Turns touch and button input into commands for player one's ship. Update reads the stick to turn
 * the ship, records when the player last touched a control, and maps the attack button to Down,
 * Up, Hold or None; FixedUpdate then moves and boosts the ship from those records. Init fetches
 * the ship and is run from Start in single player, otherwise from elsewhere. Update does nothing
 * until ActivateController is called.
 */
using CnControls;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class PlayerController : MonoBehaviour
{
    private SpaceShip playerSpaceShip;

    [HideInInspector]
    public bool isActive = false;

    private float TimeAtLastTouch;

    private bool boostButtonHeld;

    [SerializeField]
    private bool isSinglePlayer = false;

    private void Awake()
    {
        Singleton<GameManager>.instance.gameInstances.playerController = this;
    }

    private void Start()
    {
        if (isSinglePlayer)
        {
            Init();
        }
    }

    public void Init()
    {
        playerSpaceShip = Singleton<GameManager>.instance.gameInstances.playerOneShip;

        if(playerSpaceShip == null)
        {
            Debug.Log("PlayerSpaceShip not found");
        }

        ResetController();
    }

    private void Update()
    {
        if (playerSpaceShip == null || !isActive) return;
        float yAxis = CnInputManager.GetAxis("Vertical");
        // The horizontal axis is negated, so after normalizing, a stick at (0.3, 0.4) gives (-0.6,
        // 0.8), and a centred stick stays at zero.
        float xAxis = -CnInputManager.GetAxis("Horizontal");
        Vector2 input = new Vector2(xAxis, yAxis);
        input.Normalize();

        if (!Mathf.Approximately(Time.timeScale, 0)) playerSpaceShip.LookAt(input);
        if (!Mathf.Approximately(xAxis, 0) || !Mathf.Approximately(yAxis, 0) || CrossPlatformInputManager.GetButton("BoostP1")) TimeAtLastTouch = Time.time;

        // A press frame reports Down and a release frame reports Up before Hold is checked.
        if (CrossPlatformInputManager.GetButtonDown("AttackP1"))
        {
            playerSpaceShip.SetAttackInput(SpaceShip.AttackInput.Down);
        }
        else if (CrossPlatformInputManager.GetButtonUp("AttackP1"))
        {
            playerSpaceShip.SetAttackInput(SpaceShip.AttackInput.Up);
        }
        else if (CrossPlatformInputManager.GetButton("AttackP1"))
        {
            playerSpaceShip.SetAttackInput(SpaceShip.AttackInput.Hold);
        }
        else
        {
            playerSpaceShip.SetAttackInput(SpaceShip.AttackInput.None);
        }

        boostButtonHeld = CrossPlatformInputManager.GetButton("BoostP1");
    }

    private void FixedUpdate()
    {
        float timeDelay = .1f;

        // Movement continues for 0.1 seconds after the last input, which spans the physics steps
        // between input frames.
        if (Time.time - TimeAtLastTouch < timeDelay)
        {
            playerSpaceShip.Move();
        }
        if (boostButtonHeld)
        {
            playerSpaceShip.Boost();
        }
    }

    private void OnDisable()
    {
    }

    public void ResetController()
    {
        boostButtonHeld = false;

        if (playerSpaceShip != null)
        {
            playerSpaceShip.SetAttackInput(SpaceShip.AttackInput.None);
        }

        // Setting the last touch 1000 seconds back stops FixedUpdate moving the ship until new
        // input arrives, because Update stays idle while the controller is inactive.
        TimeAtLastTouch = Time.time - 1000;
    }

    public void DeactivateController()
    {
        isActive = false;

        playerSpaceShip.ResetShip();

        ResetController();
    }

    public void ActivateController()
    {
        isActive = true;
    }

}

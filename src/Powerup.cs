/*
 * A networked pickup: only the server detects a ship entering its trigger, then ClientRpc calls
 * apply a timed stat modifier or visibility change to that ship on every client and later reset
 * it. Activate places it at a spawn point and shows its graphics. A pickup hides it, starts a
 * coroutine that removes the effect after duration, and four seconds later raises
 * OnSpawnPointFreed with that point. isReadyToUse gates pickups and is cleared when either ship is
 * destroyed. Round end stops pending removals and broadcasts an immediate reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(CircleCollider2D))]
public class Powerup : NetworkBehaviour
{
    /// <summary>
    /// Each value selects one branch in both RpcApplyEffect and RpcRemoveEffect, so a new value
    /// needs a case in both or it reaches the error log.
    /// </summary>
    enum Type { FireRate2x, Damage4x, Armour2x, Invulnerability, Invisiblity, Speed2x };
    /// <summary>
    /// Ship that took this pickup, set on the server in OnTriggerEnter2D and on each client in
    /// RpcApplyEffect; RpcRemoveEffect resets this ship and does nothing while it is null.
    /// </summary>
    SpaceShip target;

    /// <summary>
    /// Player one and player two ships as seen on this machine, taken in Init or lazily in
    /// RpcApplyEffect.
    /// </summary>
    SpaceShip localShip;
    SpaceShip remoteShip;

    [Tooltip("This will be applied to the target")]
    [SerializeField] GameObject vfx;
    [SerializeField] float duration;
    /// <summary>
    /// When set, the pickup starts visible and usable without waiting for Activate.
    /// </summary>
    [SerializeField] bool isSinglePlayer;

    public event Action<Vector3> OnSpawnPointFreed;
    public event Action<int> EventOnPowerupPickedUp;
    GameObject gfx;
    GameObject attachedVFX;
    public bool isReadyToUse;

    AudioSource powerupActivationSFX;

    [HideInInspector] public SpriteRenderer sr;

    [SerializeField] Type type;
    /// <summary>
    /// Sibling index under the parent, used as this pickup's id in EventOnPowerupPickedUp.
    /// </summary>
    int index;
    /// <summary>
    /// Last position given to Activate; reported through OnSpawnPointFreed.
    /// </summary>
    Vector3 spawnPoint;

    private void Start()
    {
        // Init runs once the network match is initialized, because the ship references it reads
        // are only filled then.
        Singleton<GameManager>.instance.gameInstances.networkGame.OnNetworkMatchInitialized += Init;
        powerupActivationSFX = AudioManager.instance.GetSoundSource("PowerupActivate");
        index = transform.GetSiblingIndex();
        sr = GetComponentInChildren<SpriteRenderer>();
        gameObject.tag = "Powerup";
        // Needs a child named "GFX"; if Find returns null, reading gameObject throws.
        gfx = transform.Find("GFX").gameObject;
        gfx.name = name;
        if (isSinglePlayer)
        {
            isReadyToUse = true;
            gfx.SetActive(true);
        }
        else
        {
            isReadyToUse = false;
            gfx.SetActive(false);
        }
        // The round-end hook is only added when a match manager exists.
        if (Singleton<GameManager>.instance.gameInstances.matchManager != null)
        {
            Singleton<GameManager>.instance.gameInstances.matchManager.OnRoundEnd += RpcForceRemove;
        }
    }

    void Init()
    {
        localShip = Singleton<GameManager>.instance.gameInstances.playerOneShip;
        remoteShip = Singleton<GameManager>.instance.gameInstances.playerTwoShip;

        // Destruction of either ship makes this pickup unusable until Activate sets isReadyToUse
        // again.
        localShip.OnDestroyedPreSlowMotion += () => { isReadyToUse = false; };
        remoteShip.OnDestroyedPreSlowMotion += () => { isReadyToUse = false; };
    }

    [ClientRpc]
    public void RpcActivate(Vector3 pos)
    {
        Activate(pos);
    }

    // Stands in for the UNET weaver's generated caller; the RPC body runs in-process.
    public void CallRpcActivate(Vector3 pos)
    {
        RpcActivate(pos);
    }

    /// <summary>
    /// Moves the pickup to pos, makes it usable and shows its graphics; RpcActivate runs this on
    /// every client.
    /// </summary>
    public void Activate(Vector3 pos)
    {
        spawnPoint = pos;
        transform.position = spawnPoint;
        isReadyToUse = true;
        gfx.SetActive(true);
    }

    [ClientRpc]
    void RpcDeactivate()
    {
        isReadyToUse = false;
        gfx.SetActive(false);
    }

    /// <summary>
    /// Hides the pickup without applying any effect and frees its spawn point at once, unlike a
    /// pickup, which frees it after four seconds.
    /// </summary>
    public void Clear()
    {
        isReadyToUse = false;
        gfx.SetActive(false);
        if (OnSpawnPointFreed != null)
        {
            OnSpawnPointFreed(spawnPoint);
        }
    }

    [ClientRpc]
    public void RpcForceRemove()
    {
        ForceRemove();
    }

    void ForceRemove()
    {
        // Cancels a pending RemoveEffectCoroutine so its timed removal cannot fire later; only the
        // server then broadcasts the reset.
        StopAllCoroutines();
        if (isServer)
        {
            RpcRemoveEffect();
        }
    }

    /// <summary>
    /// Apply effects to the ship on all clients
    /// </summary>
    /// <param name="isLocalShip">Was the effect hit on a local ship on server</param>
    [ClientRpc]
    void RpcApplyEffect(bool isLocalShip)
    {
        // Fetches the ships here if Init has not run yet on this machine.
        if (localShip == null || remoteShip == null)
        {
            localShip = Singleton<GameManager>.instance.gameInstances.playerOneShip;
            remoteShip = Singleton<GameManager>.instance.gameInstances.playerTwoShip;
        }

        // isLocalShip is from the server's view, so a non-server client swaps it: when the server
        // reports true for its own player-one ship, a client reads false and targets its
        // remoteShip.
        if (!isServer)
        {
            isLocalShip = !isLocalShip;
        }

        if (isLocalShip)
        {
            target = localShip;
        }
        else
        {
            target = remoteShip;
        }

        // Full pitch for the local player's own ship, half pitch when the opponent picks it up.
        if (target.networkPlayer.isLocalPlayer)
        {
            powerupActivationSFX.pitch = 1;
            powerupActivationSFX.Play();
        }
        else
        {
            powerupActivationSFX.pitch = 0.5f;
            powerupActivationSFX.Play();
        }
        switch (type)
        {
            case Type.FireRate2x:
                // All modifiers are multipliers with 1 as neutral: armour halves damageModifier
                // and invulnerability zeroes it; RpcRemoveEffect sets each back to 1.
                target.fireRateModifier = 2f;
                break;
            case Type.Damage4x:
                target.attackModifier = 4f;
                break;
            case Type.Armour2x:
                target.damageModifier = 0.5f;
                break;
            case Type.Invulnerability:
                target.damageModifier = 0;
                break;
            case Type.Invisiblity:
                target.SetVisibility(false);
                break;
            case Type.Speed2x:
                target.speedModifier = 2f;
                break;
            default:
                Debug.LogError("Apply Effect implementation is empty");
                break;
        }

    }

    [ClientRpc]
    void RpcRemoveEffect()
    {
        if (target == null)
        {
            return;
        }
        // attachedVFX is only assigned in OnTriggerEnter2D, which runs only on the server, so only
        // the server destroys it.
        if (isServer)
        {
            Destroy(attachedVFX);
        }
        switch (type)
        {
            case Type.FireRate2x:
                target.fireRateModifier = 1f;
                break;
            case Type.Damage4x:
                target.attackModifier = 1f;
                break;
            case Type.Armour2x:
                target.damageModifier = 1f;
                break;
            case Type.Invulnerability:
                target.damageModifier = 1f;
                break;
            case Type.Invisiblity:
                target.SetVisibility(true);
                break;
            case Type.Speed2x:
                target.speedModifier = 1f;
                break;
            default:
                Debug.LogError("Remove Effect implementation is empty");
                break;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Pickups are decided only on the server, and only while the pickup is usable.
        if (!isReadyToUse)
        {
            return;
        }
        if (!isServer)
        {
            return;
        }
        if (collision.CompareTag("Ship"))
        {
            target = collision.GetComponent<SpaceShip>();
            if (target != null)
            {
                // A duplicate effect is ignored and the pickup stays usable for another ship.
                if(IsAlreadyEquipped())
                {
                    return;
                }
                // The server raises the event itself for its local player's ship; otherwise it
                // sends an RPC that only non-server clients act on.
                if (target.networkPlayer.isLocalPlayer)
                {
                    if (EventOnPowerupPickedUp != null)
                    {
                        EventOnPowerupPickedUp(index);
                    }
                }
                else
                {
                    RpcInvokePowerupPickedUpEvent(index);
                }
                if (vfx != null)
                {
                    // The VFX is parented under the ship's "GFX" child, spawned to clients, and
                    // RpcAttach tells them which ship to follow.
                    attachedVFX = Instantiate(vfx, target.transform.Find("GFX"));
                    NetworkServer.Spawn(attachedVFX);
                    attachedVFX.GetComponent<AttachToClosestTarget>().RpcAttach(target.networkPlayer.isLocalPlayer);
                }
                RpcApplyEffect(target.networkPlayer.isLocalPlayer);
                // Marked unusable before hiding so no second trigger can apply the effect again
                // during this frame.
                isReadyToUse = false;
                RpcDeactivate();
                StartCoroutine(RemoveEffectCoroutine());
                // The four-second delay does not depend on duration: with duration 10, the spawn
                // point is freed at 4 s while the effect lasts until 10 s.
                Singleton<Helper>.instance.InvokeAfterWait(4f, () => { if (OnSpawnPointFreed != null) OnSpawnPointFreed(spawnPoint); });
            }
            else
            {
                Debug.LogError("Could not find valid target");
            }
        }
    }

    [ClientRpc]
    void RpcInvokePowerupPickedUpEvent(int _index)
    {
        // The server skips this because it has already decided who raises the event in
        // OnTriggerEnter2D.
        if (isServer)
        {
            return;
        }
        if (EventOnPowerupPickedUp != null)
        {
            EventOnPowerupPickedUp(_index);
        }
    }

    bool IsAlreadyEquipped()
    {
        // Compares the current modifier with the neutral 1: fireRateModifier 2 with a FireRate2x
        // pickup returns true.
        if(target.fireRateModifier > 1 && type == Type.FireRate2x)
        {
            return true;
        }
        if (target.attackModifier > 1 && type == Type.Damage4x)
        {
            return true;
        }
        // Armour would only weaken armour or invulnerability already on; invulnerability may
        // replace armour.
        if (target.damageModifier < 1 && type == Type.Armour2x)
        {
            return true;
        }
        if (target.damageModifier == 0 && type == Type.Invulnerability)
        {
            return true;
        }
        if (target.speedModifier > 1 && type == Type.Speed2x)
        {
            return true;
        }
        if (target.isInvisible && type == Type.Invisiblity)
        {
            return true;
        }
        return false;
    }

    IEnumerator RemoveEffectCoroutine()
    {
        // Waits duration seconds; ForceRemove can cancel this wait through StopAllCoroutines.
        yield return new WaitForSeconds(duration);
        if (isServer)
        {
            RpcRemoveEffect();
        }
    }
}

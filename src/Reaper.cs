/*
 * Gives a Drone a reaper behaviour. Every activation grants a timed burst of invulnerability and
 * extra steering force. Each frame the drone faces its steering target and steers towards it,
 * using Pursue during the burst and Seek otherwise.
 */
using System.Collections;
using UnityEngine;

public class Reaper : MonoBehaviour
{
	private Drone drone;

	private SteeringBehaviour motor;

	private SpaceShip target;

	private float reaperExtraForce;

	private float reaperInvulnerableDuration;

	public Reaper()
	{
	}

	private void Awake()
	{
		this.drone = base.GetComponent<Drone>();
		this.motor = base.GetComponent<SteeringBehaviour>();
		this.target = Singleton<GameManager>.instance.gameInstances.playerOneShip;
		this.drone.OnActivate += delegate
		{
			base.StartCoroutine(this.ReaperBehaviourChangeCoroutine());
		};
	}

	private void Update()
	{
		// Does nothing while the player ship is missing or inactive, or while the drone is
		// disabled.
		if (this.target == null || this.drone.IsDisabled() || !this.target.isActive)
		{
			return;
		}
		this.motor.PreUpdate();
		// Faces and steers towards motor.target; this.target only decides whether the update runs.
		Vector2 forward = (Vector2)(this.motor.target.GetPosition() - base.transform.position).normalized;
		base.transform.rotation = MyMath.LookAt(forward);
		if (this.drone.Invulnerability)
		{
			this.motor.Pursue();
		}
		else
		{
			this.motor.Seek(this.motor.target.GetPosition());
		}
		this.motor.Apply();
	}

	private IEnumerator ReaperBehaviourChangeCoroutine()
	{
		this.drone.Invulnerability = true;
		// Extra force is added on every activation and taken off again when the burst ends.
		this.motor.maxForce += this.reaperExtraForce;
		yield return new WaitForSeconds(this.reaperInvulnerableDuration);
		this.motor.maxForce -= this.reaperExtraForce;
		this.drone.Invulnerability = false;
		yield break;
	}
}

/*
 * Runs a second boss drone built from MegaDrone2Part pieces that spins, easing its turn speed
 * towards a target speed, and alternates between two laser attacks until destroyed. Spawn rolls
 * maxHealth from the range for the current difficulty and flies the parts in. Three seconds later
 * OnCompleteTween enables the colliders and, after a further second, picks Lasers or
 * RotatingLasers. LasersCoroutine and RotatingLaserCoroutine each end by calling SetState for the
 * other attack, so the two run in turn.
 */
using System;
using System.Collections;
using UnityEngine;

public class MegaDrone2 : MonoBehaviour, IDamageable
{
	private enum State
	{
		Inactive,
		Active,
		RotatingLasers,
		Missiles,
		Lasers
	}

	[SerializeField]
	private MegaDrone2Part[] droneParts;

	[SerializeField]
	private float turnSpeed;

	/// <summary>
	/// Outer radius the parts swing out to in RotatingLaserCoroutine; period is the rate of that
	/// sine swing.
	/// </summary>
	[SerializeField]
	private float maxDistance = 150f;

	[SerializeField]
	private float period = 2f;

	/// <summary>
	/// x and y bound the maxHealth a spawn can roll on Normal difficulty; the hardcore pair does
	/// the same for any other difficulty.
	/// </summary>
	[SerializeField]
	private Vector2 minMaxHealthNormal;

	[SerializeField]
	private Vector2 minMaxHealthHardcore;

	private float maxHealth;

	private float currentHealth;

	private Collider2D[] colliders;

	[SerializeField]
	private SpriteRenderer[] healthIndicators;

	[SerializeField]
	private GameObject destructionVFXPrefab;

	private DroneSpawner droneSpawner;

	/// <summary>
	/// Target for turnSpeed. Update eases towards it, and SetState sets it to the negated current
	/// speed to reverse the spin.
	/// </summary>
	private float newTurnSpeed;

	private MegaDrone2.State state;

	private Vector3 spawnPosition;

	public MegaDrone2()
	{
		this.spawnPosition = new Vector3(0f, -20f, 0f);
	}

	private void Awake()
	{
		this.colliders = base.GetComponentsInChildren<Collider2D>();
	}

	private void Start()
	{
		this.droneSpawner = Singleton<GameManager>.instance.gameInstances.trainer.droneSpawner;
	}

	private void OnEnable()
	{
		this.newTurnSpeed = this.turnSpeed;
	}

	private void Update()
	{
		// Closes about a sixth of the remaining gap per frame at 60 fps, since t is deltaTime
		// times 10.
		if (!Mathf.Approximately(this.newTurnSpeed, this.turnSpeed))
		{
			this.turnSpeed = Mathf.Lerp(this.turnSpeed, this.newTurnSpeed, Time.deltaTime * 10f);
		}
		base.transform.Rotate(Vector3.forward * this.turnSpeed * Time.deltaTime);
	}

	/// <summary>
	/// Indicators run from Colors.Red at zero health to Colors.Blue at full. Damage arriving after
	/// health reaches zero is ignored.
	/// </summary>
	public void TakeDamage(float damage)
	{
		if (this.currentHealth <= 0f)
		{
			return;
		}
		this.currentHealth -= damage;
		for (int i = 0; i < this.healthIndicators.Length; i++)
		{
			this.healthIndicators[i].color = Color.Lerp(Colors.Red, Colors.Blue, this.currentHealth / this.maxHealth);
		}
		if (this.currentHealth <= 0f)
		{
			this.Die();
		}
	}

	public void Spawn(Transform[] spawnPoints)
	{
		base.transform.position = this.spawnPosition;
		base.transform.rotation = Quaternion.identity;
		this.SetState(MegaDrone2.State.Inactive);
		if (Singleton<GameManager>.instance.playerProfile.difficulty == PlayerProfile.Difficulty.Normal)
		{
			// Example: a range of (200, 300) with Random.value 0.25 gives maxHealth 225.
			this.maxHealth = Mathf.Lerp(this.minMaxHealthNormal.x, this.minMaxHealthNormal.y, UnityEngine.Random.value);
		}
		else
		{
			this.maxHealth = Mathf.Lerp(this.minMaxHealthHardcore.x, this.minMaxHealthHardcore.y, UnityEngine.Random.value);
		}
		this.currentHealth = this.maxHealth;
		// Paints the indicators for full health without changing it.
		this.TakeDamage(0f);
		for (int i = 0; i < this.colliders.Length; i++)
		{
			this.colliders[i].enabled = false;
		}
		for (int j = 0; j < this.droneParts.Length; j++)
		{
			// Parts tween in from spawnPoints[j] over 3 s, so spawnPoints needs at least as many
			// entries as droneParts.
			iTween.MoveFrom(this.droneParts[j].gameObject, iTween.Hash(new object[]
			{
				"position",
				spawnPoints[j].position,
				"time",
				3f,
				"easetype",
				iTween.EaseType.easeInQuad
			}));
			iTween.RotateFrom(this.droneParts[j].gameObject, iTween.Hash(new object[]
			{
				"rotation",
				spawnPoints[j].rotation.eulerAngles,
				"time",
				3f,
				"easetype",
				iTween.EaseType.easeInQuad
			}));
		}
		// The delay matches the 3 s assembly tweens.
		Singleton<Helper>.instance.InvokeAfterWait(3f, delegate
		{
			this.OnCompleteTween();
		});
	}

	private void OnCompleteTween()
	{
		// Returns without acting if Awake never gathered the collider array.
		if (this.colliders == null)
		{
			return;
		}
		EZCameraShake.CameraShaker.Instance.ShakeOnce(80f, 6f, 0.2f, 2f);
		this.SetState(MegaDrone2.State.Active);
		for (int i = 0; i < this.colliders.Length; i++)
		{
			this.colliders[i].enabled = true;
		}
		Singleton<Helper>.instance.InvokeAfterWait(1f, delegate
		{
			// Skips the first attack if the drone became Inactive during the wait.
			if (this.state != MegaDrone2.State.Inactive)
			{
				if (UnityEngine.Random.value > 0.5f)
				{
					this.SetState(MegaDrone2.State.Lasers);
				}
				else
				{
					this.SetState(MegaDrone2.State.RotatingLasers);
				}
			}
		});
	}

	private void Die()
	{
		this.droneSpawner.DroneDestroyed();
		UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate<GameObject>(this.destructionVFXPrefab, base.transform.position, Quaternion.identity), 3f);
		base.gameObject.SetActive(false);
		// Stores Inactive, so the pending first-attack choice is skipped.
		this.SetState(MegaDrone2.State.Inactive);
	}

	private void SetState(MegaDrone2.State newState)
	{
		// Both laser states reverse the spin about half the time. RotatingLasers also switches
		// every part to its laser.
		if (newState == MegaDrone2.State.RotatingLasers)
		{
			if (UnityEngine.Random.value > 0.5f)
			{
				this.newTurnSpeed = -this.turnSpeed;
			}
			for (int i = 0; i < this.droneParts.Length; i++)
			{
				this.droneParts[i].SetState(MegaDrone2Part.State.lasers);
			}
			base.StartCoroutine(this.RotatingLaserCoroutine());
		}
		if (newState == MegaDrone2.State.Lasers)
		{
			if (UnityEngine.Random.value > 0.5f)
			{
				this.newTurnSpeed = -this.turnSpeed;
			}
			base.StartCoroutine(this.LasersCoroutine());
		}
		this.state = newState;
	}

	private IEnumerator LasersCoroutine()
	{
		// Makes two or three alternations of 2 s each, with parts 0 and 2 opposite to 1 and 3, so
		// droneParts needs at least four entries. The first pass fires 1 and 3.
		int count = UnityEngine.Random.Range(2, 4);
		float switchTime = 2f;
		bool laserToggle = false;
		for (int i = 0; i < count; i++)
		{
			if (laserToggle)
			{
				this.droneParts[0].SetLaserActive(true);
				this.droneParts[1].SetLaserActive(false);
				this.droneParts[2].SetLaserActive(true);
				this.droneParts[3].SetLaserActive(false);
			}
			else
			{
				this.droneParts[0].SetLaserActive(false);
				this.droneParts[1].SetLaserActive(true);
				this.droneParts[2].SetLaserActive(false);
				this.droneParts[3].SetLaserActive(true);
			}
			laserToggle = !laserToggle;
			yield return new WaitForSeconds(switchTime);
		}
		this.SetState(MegaDrone2.State.RotatingLasers);
		yield break;
	}

	private IEnumerator RotatingLaserCoroutine()
	{
		float repeatDuration = (float)UnityEngine.Random.Range(4, 6);
		float repeatTimeElapsed = 0f;
		float amount = 0f;
		float startTime = Time.time;
		// Keeps running past repeatDuration (4 or 5 s) until the sine is below 0.02, so the parts
		// end near the 40-unit inner radius before Lasers starts.
		while (repeatTimeElapsed <= repeatDuration || amount >= 0.02f)
		{
			// amount goes 0 to 1 to 0 every π/period seconds; with period 2, each out-and-back
			// takes about 1.57 s.
			amount = Mathf.Abs(Mathf.Sin(this.period * (Time.time - startTime)));
			for (int i = 0; i < this.droneParts.Length; i++)
			{
				// Each part sits along its own local up axis, 40 units out at amount 0 and
				// maxDistance at amount 1.
				Vector3 position = this.droneParts[i].transform.localRotation * Vector3.up;
				position *= Mathf.Lerp(40f, this.maxDistance, amount);
				this.droneParts[i].transform.localPosition = position;
			}
			repeatTimeElapsed += Time.deltaTime;
			yield return null;
		}
		this.SetState(MegaDrone2.State.Lasers);
		yield break;
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.collider.CompareTag("Ship"))
		{
			iTween.Stop(base.gameObject);
			collision.collider.GetComponent<IDamageable>().TakeDamage(float.MaxValue);
			base.gameObject.SetActive(false);
			this.SetState(MegaDrone2.State.Inactive);
		}
	}
}

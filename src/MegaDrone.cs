/*
 * Runs a boss drone that assembles from its parts, spins, and alternates between a timed bullet
 * spell and a series of rams at the player ship until its health runs out. Spawn resets position,
 * health and indicators, flies the parts in from the given spawn points, and starts
 * EntryCoroutine. EntryCoroutine enables the colliders after three seconds and then picks the
 * first attack. SetState is the only place the state changes: entering RotatingBullets turns on
 * the child weapons and starts a 6–8 s timer that Update counts down into Ram, and RamCoroutine
 * hands back to RotatingBullets when it ends. Disabling the object, on death or on hitting a ship,
 * stops all tweens and coroutines.
 */
using System;
using System.Collections;
using UnityEngine;

public class MegaDrone : MonoBehaviour, IDamageable
{
	/// <summary>
	/// Inactive holds the drone still, and every other state spins it in Update. RotatingBullets
	/// and Ram start their attacks in SetState, while Active only waits for the first choice.
	/// </summary>
	private enum State
	{
		Inactive,
		Active,
		RotatingBullets,
		Ram
	}

	[SerializeField]
	private GameObject destructionVFXPrefab;

	[SerializeField]
	private float maxHealth;

	[SerializeField]
	private float turnSpeed;

	private float currentHealth;

	[SerializeField]
	private GameObject[] droneParts;

	private MegaDrone.State state;

	private MegaDroneWeapon[] weapons;

	[SerializeField]
	private SpriteRenderer[] healthIndicators;

	private DroneSpawner droneSpawner;

	private SpaceShip player;

	private float timeElapsedRotatingBullets;

	private float rotatingBulletsDuration;

	private Collider2D[] colliders;

	private AudioSource hitSFX;

	/// <summary>
	/// Limits TakeDamage to one accepted hit per frame; it is set after each hit and cleared in
	/// LateUpdate.
	/// </summary>
	private bool damageTakenThisFrame;

	[HideInInspector]
	public Color defaultColor;

	private Vector3 spawnPosition;

	public MegaDrone()
	{
		this.spawnPosition = new Vector3(0f, -20f, 0f);
	}

	/// <summary>
	/// Ignores calls once health has reached zero or a hit was already taken this frame, so one
	/// shot touching several colliders counts once. The hit sound plays only for positive damage,
	/// at a random pitch between 0.6 and 1, and is not restarted while it is still playing.
	/// </summary>
	public void TakeDamage(float damage)
	{
		if (this.currentHealth <= 0f || this.damageTakenThisFrame)
		{
			return;
		}
		if (damage > 0f && !this.hitSFX.isPlaying)
		{
			this.hitSFX.pitch = UnityEngine.Random.Range(0.6f, 1f);
			this.hitSFX.Play();
		}
		this.currentHealth -= damage;
		for (int i = 0; i < this.healthIndicators.Length; i++)
		{
			// Fades every indicator from defaultColor towards grey by the remaining health
			// fraction. With maxHealth 100 and 25 left, the colour is a quarter of the way from
			// grey to defaultColor. A negative fraction is clamped by Color.Lerp to plain grey.
			this.healthIndicators[i].color = Color.Lerp(Color.grey, this.defaultColor, this.currentHealth / this.maxHealth);
		}
		if (this.currentHealth <= 0f)
		{
			this.Die();
		}
		this.damageTakenThisFrame = true;
	}

	private void LateUpdate()
	{
		this.damageTakenThisFrame = false;
	}

	public void Spawn(Transform[] spawnPoints)
	{
		// The colour is picked before the indicators are painted below, and weapon shots also read
		// it.
		this.defaultColor = Singleton<GameManager>.instance.GetColor(0.06f);
		base.transform.position = this.spawnPosition;
		base.transform.rotation = Quaternion.identity;
		this.SetState(MegaDrone.State.Inactive);
		this.currentHealth = this.maxHealth;
		// Paints the health indicators at full colour. The flag is cleared first, as LateUpdate does
		// not run while the drone is inactive, and this must happen while health is above zero.
		this.damageTakenThisFrame = false;
		this.TakeDamage(0f);
		// Weapons and colliders stay off during the three-second assembly, so the drone can
		// neither shoot nor be hit until EntryCoroutine turns the colliders on.
		for (int i = 0; i < this.weapons.Length; i++)
		{
			this.weapons[i].gameObject.SetActive(false);
		}
		for (int j = 0; j < this.colliders.Length; j++)
		{
			this.colliders[j].enabled = false;
		}
		for (int k = 0; k < this.droneParts.Length; k++)
		{
			this.droneParts[k].transform.ResetLocal();
			// Each part is reset to its local pose, then tweened from spawnPoints[k] back to that
			// pose over 3 s. spawnPoints needs at least as many entries as droneParts.
			iTween.MoveFrom(this.droneParts[k], iTween.Hash(new object[]
			{
				"position",
				spawnPoints[k].position,
				"time",
				3f,
				"easetype",
				iTween.EaseType.easeInQuad
			}));
			iTween.RotateFrom(this.droneParts[k], iTween.Hash(new object[]
			{
				"rotation",
				spawnPoints[k].rotation.eulerAngles,
				"time",
				3f,
				"easetype",
				iTween.EaseType.easeInQuad
			}));
		}
		base.StartCoroutine(this.EntryCoroutine());
	}

	private IEnumerator EntryCoroutine()
	{
		// Waits out the 3 s assembly tweens started in Spawn.
		yield return new WaitForSeconds(3f);
		AudioManager.instance.Play("MegaDroneEntry");
		EZCameraShake.CameraShaker.Instance.ShakeOnce(80f, 6f, 0.2f, 2f);
		this.SetState(MegaDrone.State.Active);
		for (int i = 0; i < this.colliders.Length; i++)
		{
			this.colliders[i].enabled = true;
		}
		yield return new WaitForSeconds(1f);
		// Picks an attack only if the state is still Active after the extra second; the choice is
		// roughly even between the bullet spell and ramming.
		if (this.state == MegaDrone.State.Active)
		{
			if (UnityEngine.Random.value > 0.5f)
			{
				this.SetState(MegaDrone.State.RotatingBullets);
			}
			else
			{
				this.SetState(MegaDrone.State.Ram);
			}
		}
		yield break;
	}

	/// <summary>
	/// Runs on death and on a ship collision alike, so any tween or ram in progress is stopped
	/// here.
	/// </summary>
	private void OnDisable()
	{
		this.SetState(MegaDrone.State.Inactive);
		iTween.Stop(base.gameObject, true);
		base.StopAllCoroutines();
	}

	/// <summary>
	/// Reports the kill to the spawner before deactivating. The explosion effect is tinted with
	/// defaultColor and removed after 3 s.
	/// </summary>
	private void Die()
	{
		this.droneSpawner.DroneDestroyed();
		AudioManager.instance.Play("MegaDroneExplosion");
		GameObject destructionVFX = UnityEngine.Object.Instantiate<GameObject>(this.destructionVFXPrefab, base.transform.position, Quaternion.identity);
		destructionVFX.GetComponent<SetParticleSystemColor>().SetColor(this.defaultColor);
		UnityEngine.Object.Destroy(destructionVFX, 3f);
		base.gameObject.SetActive(false);
	}

	/// <summary>
	/// Side effects run before the new state is stored. Entering RotatingBullets resets its timer
	/// and enables every weapon; entering Ram disables them and starts RamCoroutine.
	/// </summary>
	private void SetState(MegaDrone.State newState)
	{
		if (newState == MegaDrone.State.RotatingBullets)
		{
			this.timeElapsedRotatingBullets = 0f;
			this.rotatingBulletsDuration = UnityEngine.Random.Range(6f, 8f);
			for (int i = 0; i < this.weapons.Length; i++)
			{
				this.weapons[i].gameObject.SetActive(true);
			}
		}
		if (newState == MegaDrone.State.Ram)
		{
			for (int j = 0; j < this.weapons.Length; j++)
			{
				this.weapons[j].gameObject.SetActive(false);
			}
			base.StartCoroutine(this.RamCoroutine());
		}
		this.state = newState;
	}

	private void Awake()
	{
		// Child weapons and colliders are gathered once here, and later steps toggle these arrays.
		this.weapons = base.GetComponentsInChildren<MegaDroneWeapon>();
		this.colliders = base.GetComponentsInChildren<Collider2D>();
	}

	private void Start()
	{
		this.droneSpawner = Singleton<GameManager>.instance.gameInstances.trainer.droneSpawner;
		this.player = Singleton<GameManager>.instance.gameInstances.playerOneShip;
		this.hitSFX = AudioManager.instance.GetSoundSource("DroneHit");
	}

	private void Update()
	{
		if (this.state != MegaDrone.State.Inactive)
		{
			// Spins at turnSpeed degrees per second about the view axis.
			base.transform.Rotate(Vector3.forward * Time.deltaTime * this.turnSpeed);
		}
		if (this.state == MegaDrone.State.RotatingBullets)
		{
			this.timeElapsedRotatingBullets += Time.deltaTime;
			// Once the random 6–8 s spell time has passed, switches to Ram, which turns the
			// weapons off.
			if (this.timeElapsedRotatingBullets > this.rotatingBulletsDuration)
			{
				this.timeElapsedRotatingBullets = 0f;
				this.SetState(MegaDrone.State.Ram);
			}
		}
	}

	private IEnumerator RamCoroutine()
	{
		yield return new WaitForSeconds(1f);
		// The integer Range excludes its upper bound, so the drone rams two or three times.
		int repeatCount = UnityEngine.Random.Range(2, 4);
		float moveTime = 1.25f;
		float waitTime = 0.5f;
		float shakeAmount = 20f;
		float shakeTime = 0.75f;
		int ramStageRepeat = 0;
		while (ramStageRepeat < repeatCount)
		{
			// Each round shakes in place, dashes at the player, holds, returns to spawnPosition
			// and then pauses 1–1.5 s. One round takes 0.75 + 1.75 + 2.25 to 2.75, about 4.75 to
			// 5.25 s.
			iTween.ShakePosition(base.gameObject, shakeAmount * UnityEngine.Random.insideUnitCircle, shakeTime);
			yield return new WaitForSeconds(shakeTime);
			// The player's position is read once when the tween starts, so the drone dashes to
			// where the ship was.
			iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
			{
				"position",
				this.player.GetPosition(),
				"time",
				moveTime
			}));
			yield return new WaitForSeconds(moveTime + waitTime);
			iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
			{
				"position",
				this.spawnPosition,
				"time",
				moveTime
			}));
			yield return new WaitForSeconds(moveTime + UnityEngine.Random.Range(1f, 1.5f));
			ramStageRepeat++;
		}
		// Hands back to the bullet spell, which keeps the RotatingBullets–Ram cycle going until
		// the drone is disabled.
		this.SetState(MegaDrone.State.RotatingBullets);
		yield break;
	}

	/// <summary>
	/// Any collider tagged Ship takes float.MaxValue damage, and the drone explodes as in Die but
	/// without reporting to droneSpawner.
	/// </summary>
	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.collider.CompareTag("Ship"))
		{
			iTween.Stop(base.gameObject);
			collision.collider.GetComponent<IDamageable>().TakeDamage(float.MaxValue);
			GameObject destructionVFX = UnityEngine.Object.Instantiate<GameObject>(this.destructionVFXPrefab, base.transform.position, Quaternion.identity);
			destructionVFX.GetComponent<SetParticleSystemColor>().SetColor(this.defaultColor);
			UnityEngine.Object.Destroy(destructionVFX, 3f);
			AudioManager.instance.Play("MegaDroneExplosion");
			base.gameObject.SetActive(false);
			this.SetState(MegaDrone.State.Inactive);
		}
	}
}

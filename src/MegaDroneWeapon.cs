/*
 * Fires laser prefabs at a jittered rate while its GameObject is active, tinting each shot with
 * the parent MegaDrone's defaultColor.
 */
using System;
using UnityEngine;

public class MegaDroneWeapon : MonoBehaviour
{
	[SerializeField]
	private GameObject laserPrefab;

	[SerializeField]
	private float impulse;

	[SerializeField]
	private float fireRate;

	private float nextFireIn;

	private AudioSource fireSFX;

	private MegaDrone drone;

	public MegaDroneWeapon()
	{
	}

	private void Start()
	{
		this.fireSFX = AudioManager.instance.GetSoundSource("DroneFire");
		this.drone = base.GetComponentInParent<MegaDrone>();
	}

	private void Update()
	{
		if (Time.time > this.nextFireIn)
		{
			// The next shot comes in 1/fireRate ± 0.5 s; with fireRate 2, that is between 0 and 1
			// s.
			this.nextFireIn = Time.time + 1f / this.fireRate + UnityEngine.Random.Range(-0.5f, 0.5f);
			if (!this.fireSFX.isPlaying)
			{
				this.fireSFX.Play();
			}
			this.Fire();
		}
	}

	private void Fire()
	{
		GameObject laser = UnityEngine.Object.Instantiate<GameObject>(this.laserPrefab, base.transform.position, base.transform.rotation);
		laser.GetComponent<DroneLaser>().Fire(this.impulse);
		// Keeps the prefab's own colour when no MegaDrone parent was found.
		if (this.drone != null)
		{
			laser.GetComponent<SpriteRenderer>().color = this.drone.defaultColor;
		}
	}
}

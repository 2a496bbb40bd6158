/*
 * Drives one piece of MegaDrone2 and its laser beam. SetLaserActive(true) grows the LineRenderer
 * from 0 to laserDistance over one second and only then arms the beam. While it is armed, Update
 * raycasts along the beam each frame and deals float.MaxValue damage to the first player-layer
 * hit. While the renderer is on, Update points it straight out from the parent's centre.
 */
using System.Collections;
using UnityEngine;

public class MegaDrone2Part : MonoBehaviour
{
	public enum State
	{
		lasers
	}

	[SerializeField]
	private float thrust;

	private LineRenderer lr;

	[SerializeField]
	private LayerMask playerLayer;

	private RaycastHit2D[] hits;

	private SpaceShip player;

	private bool isLaserActive;

	private float laserDistance = 350f;

	private MegaDrone2Part.State state;

	public MegaDrone2Part()
	{
	}

	private void Awake()
	{
		this.lr = base.GetComponentInChildren<LineRenderer>();
		// This one-slot buffer lets RaycastNonAlloc keep only the nearest hit without allocating
		// each frame.
		this.hits = new RaycastHit2D[1];
	}

	private void OnEnable()
	{
		// The beam starts off each time the part is enabled.
		this.SetLaserActive(false);
	}

	private void Start()
	{
		this.player = Singleton<GameManager>.instance.gameInstances.playerOneShip;
	}

	public void SetLaserActive(bool isActive)
	{
		if (isActive)
		{
			base.StartCoroutine(this.LaserActivateCoroutine());
		}
		else
		{
			this.lr.enabled = false;
			this.isLaserActive = false;
		}
	}

	private void Update()
	{
		if (this.lr.enabled)
		{
			// Aims the beam outward along the line from the parent's centre through this part.
			Vector3 forward = (base.transform.position - base.transform.parent.position).normalized;
			this.lr.transform.rotation = MyMath.LookAt((Vector2)forward);
		}
		if (this.isLaserActive)
		{
			// Any player-layer hit along the beam's length is fatal.
			if (Physics2D.RaycastNonAlloc(base.transform.position, this.lr.transform.up, this.hits, this.laserDistance, this.playerLayer.value) > 0)
			{
				this.hits[0].collider.GetComponent<IDamageable>().TakeDamage(float.MaxValue);
			}
			this.lr.SetPosition(0, this.lr.transform.position);
			this.lr.SetPosition(1, this.lr.transform.position + this.lr.transform.up * this.laserDistance);
		}
	}

	public void SetState(MegaDrone2Part.State newState)
	{
		if (newState == MegaDrone2Part.State.lasers)
		{
			this.SetLaserActive(true);
		}
		this.state = newState;
	}

	private IEnumerator LaserActivateCoroutine()
	{
		this.lr.enabled = true;
		float duration = 1f;
		float timeElapsed = 0f;
		while (timeElapsed < duration)
		{
			this.lr.SetPosition(0, this.lr.transform.position);
			// The beam grows linearly; at 0.5 s it reaches 175 of its 350 units.
			float distance = Mathf.Lerp(0f, this.laserDistance, timeElapsed / duration);
			this.lr.SetPosition(1, this.lr.transform.position + this.lr.transform.up * distance);
			timeElapsed += Time.deltaTime;
			yield return null;
		}
		this.isLaserActive = true;
		yield break;
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Added to the party leader by SetPlayers. While the game is free it walks the leader with the
/// direction keys, talks to the nearest NPC on confirm, switches the party and opens the pause
/// menu.
/// </summary>
public class PlayerControl : MonoBehaviour
{
	public EntityControl entity;
	// NPCs in talking range; confirm interacts with the first.
	public List<NPCControl> npc = new List<NPCControl>();
	public Vector3 lastpos;
	public Coroutine jumproutine;
	public float actioncooldown;
	public float switchcooldown;
	public float pausecooldown;
	public bool submarine;

	void Awake()
	{
		entity = GetComponent<EntityControl>();
		MainManager.player = this;
	}

	void Start()
	{
		lastpos = transform.position;
	}

	void OnDestroy()
	{
		if (MainManager.player == this)
		{
			MainManager.player = null;
		}
	}

	void Update()
	{
		if (actioncooldown > 0f)
		{
			actioncooldown -= MainManager.TieFramerate(1f);
		}
		if (switchcooldown > 0f)
		{
			switchcooldown -= MainManager.TieFramerate(1f);
		}
		if (pausecooldown > 0f)
		{
			pausecooldown -= MainManager.TieFramerate(1f);
		}
		npc.RemoveAll(n => n == null || !n.gameObject.activeInHierarchy);
		if (entity == null || entity.forcemove || jumproutine != null || !CanAct())
		{
			return;
		}
		Walk();
		if (entity.onground)
		{
			lastpos = transform.position;
		}
		if (MainManager.GetKey(4, false) && actioncooldown <= 0f && npc.Count > 0)
		{
			actioncooldown = 20f;
			npc[0].Interact();
		}
		else if (MainManager.GetKey(6, false) && switchcooldown <= 0f && MainManager.instance.playerdata.Length > 1)
		{
			switchcooldown = 15f;
			MainManager.SwitchParty(false);
			MainManager.RefreshEntities(false, false, true);
		}
		else if (MainManager.GetKey(8, false) && pausecooldown <= 0f && MainManager.pausemenu == null)
		{
			pausecooldown = 10f;
			StopWalk();
			MainManager.pausemenu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
		}
	}

	/// <summary>
	/// The leader takes input only when the game is free: no event, battle, pause menu, message
	/// or pause.
	/// </summary>
	public bool CanAct()
	{
		return MainManager.FreePlayer() && !MainManager.instance.message && !MainManager.instance.minipause && !MainManager.instance.pause;
	}

	/// <summary>
	/// Up/down walk along the camera's forward axis, left/right along its right axis.
	/// </summary>
	void Walk()
	{
		Vector3 dir = Vector3.zero;
		Transform cam = MainManager.instance.globalcamdir;
		Vector3 forward = cam != null ? new Vector3(cam.forward.x, 0f, cam.forward.z).normalized : Vector3.forward;
		Vector3 right = cam != null ? new Vector3(cam.right.x, 0f, cam.right.z).normalized : Vector3.right;
		if (MainManager.GetKey(0, true)) dir += forward;
		if (MainManager.GetKey(1, true)) dir -= forward;
		if (MainManager.GetKey(2, true)) dir -= right;
		if (MainManager.GetKey(3, true)) dir += right;
		if (dir.sqrMagnitude > 0.01f)
		{
			dir.Normalize();
			transform.position += dir * entity.speed * Time.deltaTime;
			if (!entity.overrideflip && Mathf.Abs(dir.x) > 0.01f)
			{
				entity.flip = dir.x > 0f;
			}
			entity.backsprite = dir.z > 0.01f;
			if (!entity.overrideanim && entity.onground)
			{
				entity.animstate = 1;
			}
		}
		else
		{
			StopWalk();
		}
	}

	void StopWalk()
	{
		if (!entity.overrideanim && entity.animstate == 1)
		{
			entity.animstate = entity.basestate;
		}
	}

	/// <summary>
	/// Drops whatever the leader is doing: walking stops and the action is put on cooldown.
	/// </summary>
	public void CancelAction()
	{
		StopWalk();
		entity.StopMoving();
		entity.digging = false;
		actioncooldown = Mathf.Max(actioncooldown, 10f);
	}

	/// <summary>
	/// Jumps the leader on an arc of the given height onto target; jumproutine is cleared on
	/// landing.
	/// </summary>
	public IEnumerator JumpTo(Vector3 target, float height)
	{
		Vector3 start = transform.position;
		bool kin = entity.rigid.isKinematic;
		entity.rigid.isKinematic = true;
		entity.onground = false;
		float frames = Mathf.Max(20f, height * 4f);
		float a = 0;
		while (a < frames)
		{
			float t = a / frames;
			transform.position = Vector3.Lerp(start, target, t) + Vector3.up * (Mathf.Sin(t * Mathf.PI) * height * 0.25f);
			a += MainManager.TieFramerate(1f);
			yield return null;
		}
		transform.position = target;
		entity.rigid.isKinematic = kin;
		entity.rigid.velocity = Vector3.zero;
		entity.onground = true;
		if (!entity.overrideanim)
		{
			entity.animstate = entity.basestate;
		}
		lastpos = target;
		jumproutine = null;
	}
}

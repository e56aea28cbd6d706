using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The map-side brain of an entity: what happens when the player talks to it or touches it
/// (dialogue, shop, event, door, enemy encounter), its flags and its small behaviours.
/// </summary>
public class NPCControl : MonoBehaviour
{
	public enum DeathType
	{
		None,
		SpinSmoke,
		SpinNoSmoke,
		SpinKO,
		Shrink,
		ShrinkNoSmoke,
		Sink,
		KO,
		DropSprites,
		ExplodeAnim,
		PlayerDeath
	}

	public enum Interaction
	{
		None,
		Talk,
		Event,
		Shop,
		CaravanBadge
	}

	public enum NPCType
	{
		None,
		NPC,
		Enemy,
		Object
	}

	public enum ObjectTypes
	{
		None,
		Item,
		Dropplet,
		Geizer,
		PushRock
	}

	public enum ActionBehaviors
	{
		None,
		FacePlayer
	}

	public enum AnimStates
	{
		Hurt = 11,
		Victory = 15,
		Shocked = 16,
		OnBack = 17,
		Hm = 18
	}

	public EntityControl entity;
	public NPCType entitytype = NPCType.NPC;
	public Interaction interacttype = Interaction.Talk;
	public ObjectTypes objecttype;
	public NPCControl shopkeeper;
	// Per interaction: x is the dialogue line (map.dialogues, negative = common dialogue).
	public Vector3[] dialogues = new Vector3[0];
	public Vector3[] vectordata = new Vector3[0];
	public int[] data = new int[0];
	// Enemy ids fought when an Enemy NPC touches the player.
	public int[] battleids = new int[0];
	public int battlestage = -1;
	public ActionBehaviors[] behaviors = new ActionBehaviors[2];
	public float[] actionfrequency = new float[2] { 60f, 60f };
	public Transform[] internaltransform;
	public Transform disguiseobj;
	public Collider pusher;
	public Collider scol;
	public BoxCollider boxcol;
	public int mapid = -1;
	public int activationflag = -1;
	public int regionalflag = -1;
	public int insideid = -1;
	public int bounces;
	public float dizzytime;
	public float disguisecooldown;
	public float touchcooldown;
	public float timer;
	public float interactradius = 1.5f;
	public bool hit, attacking, tossed, freezeconstraints, interactedwithhit;

	Transform descwindow;
	float[] actiontimer = new float[2];

	void Awake()
	{
		if (entity == null)
		{
			entity = GetComponent<EntityControl>();
			if (entity == null)
			{
				entity = gameObject.AddComponent<EntityControl>();
			}
		}
		entity.npcdata = this;
	}

	void Start()
	{
		// An enemy already met (activation flag set) does not come back.
		if (activationflag > -1 && MainManager.instance.flags[activationflag] && entitytype == NPCType.Enemy)
		{
			gameObject.SetActive(false);
		}
		if (freezeconstraints && entity.rigid != null)
		{
			entity.rigid.constraints = RigidbodyConstraints.FreezeAll;
		}
	}

	void Update()
	{
		if (touchcooldown > 0f)
		{
			touchcooldown -= MainManager.TieFramerate(1f);
		}
		if (dizzytime > 0f)
		{
			dizzytime -= MainManager.TieFramerate(1f);
		}
		if (tossed && timer > 0f)
		{
			timer -= MainManager.TieFramerate(1f);
		}
		PlayerControl p = MainManager.player;
		if (p == null || p.entity == null || MainManager.instance.inbattle)
		{
			return;
		}
		float dist = MainManager.GetDistance(transform.position, p.transform.position, true);
		if (entitytype != NPCType.Enemy && interacttype != Interaction.None)
		{
			// Players in range list this NPC; the first entry is the one confirm talks to.
			if (dist < interactradius)
			{
				if (!p.npc.Contains(this))
				{
					p.npc.Add(this);
				}
			}
			else if (p.npc.Contains(this))
			{
				p.npc.Remove(this);
			}
		}
		else if (entitytype == NPCType.Enemy && dist < 0.8f && touchcooldown <= 0f && !attacking && p.entity.icooldown <= 0f && p.CanAct())
		{
			StartEncounter(0);
		}
		for (int i = 0; i < behaviors.Length && i < actionfrequency.Length; i++)
		{
			if (behaviors[i] == ActionBehaviors.None)
			{
				continue;
			}
			actiontimer[i] += MainManager.TieFramerate(1f);
			if (actiontimer[i] >= actionfrequency[i])
			{
				actiontimer[i] = 0f;
				DoBehavior(behaviors[i]);
			}
		}
	}

	void DoBehavior(ActionBehaviors behavior)
	{
		switch (behavior)
		{
			case ActionBehaviors.FacePlayer:
				if (!entity.forcemove && !MainManager.instance.inevent)
				{
					entity.FaceTowards(MainManager.player.transform.position);
				}
				break;
		}
	}

	/// <summary>
	/// Starts the battle against battleids with this NPC as the caller. The activation and
	/// regional flags are set; fleeing clears them again.
	/// </summary>
	void StartEncounter(int adv)
	{
		attacking = true;
		entity.lastpos = transform.position;
		entity.StopMoving();
		ActivateRegion();
		MainManager.instance.StartCoroutine(BattleControl.StartBattle(battleids, battlestage, adv, null, this, true));
	}

	/// <summary>
	/// What the player's confirm does on this NPC. A script calls it with a source name ("save"
	/// for a save point), which changes nothing: the NPC does what confirm does.
	/// </summary>
	public void Interact(string source = null)
	{
		interactedwithhit = hit;
		entity.StopForceMove();
		switch (interacttype)
		{
			case Interaction.Talk:
				if (dialogues.Length > 0)
				{
					MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.GetDialogueText((int)dialogues[0].x), true, Vector3.zero, transform, this));
				}
				break;
			case Interaction.Shop:
			case Interaction.CaravanBadge:
				NPCControl keeper = shopkeeper != null ? shopkeeper : this;
				if (keeper.dialogues.Length > 0)
				{
					MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.GetDialogueText((int)keeper.dialogues[0].x), true, Vector3.zero, keeper.transform, this));
				}
				break;
			case Interaction.Event:
				if (data.Length > 0)
				{
					MainManager.events.StartEvent(data[0], this);
				}
				break;
		}
	}

	/// <summary>
	/// A badge-selling shopkeeper switches its shop to badges.
	/// </summary>
	public void SetBadgeShop(bool state)
	{
		interacttype = state ? Interaction.CaravanBadge : Interaction.Shop;
	}

	/// <summary>
	/// Opens the small description box of an item (type 0) or badge (type 2) above the textbox.
	/// </summary>
	public void CreateDescWindow(int type, int id)
	{
		DestroyDescWindow();
		string desc = type == 2 ? MainManager.badgedata[id, 1] : MainManager.itemdata[0, id, 1];
		descwindow = MainManager.Create9Box(new Vector3(0f, -2.5f, 10f), new Vector2(12f, 2f), 0, 5, Color.white, true);
		MainManager.instance.StartCoroutine(MainManager.SetText(desc, new Vector3(-5.5f, 0.5f, -0.1f), descwindow));
	}

	public void DestroyDescWindow()
	{
		if (descwindow != null)
		{
			DialogueAnim d = descwindow.GetComponent<DialogueAnim>();
			if (d != null)
			{
				d.shrink = true;
			}
			Destroy(descwindow.gameObject, 0.25f);
			descwindow = null;
		}
	}

	/// <summary>
	/// Halts the NPC where it is.
	/// </summary>
	public void STOP()
	{
		attacking = false;
		entity.StopMoving();
		if (entity.rigid != null && !entity.rigid.isKinematic)
		{
			entity.rigid.velocity = Vector3.zero;
		}
		if (!entity.overrideanim)
		{
			entity.animstate = entity.basestate;
		}
	}

	/// <summary>
	/// Ends any running behaviour (used when a battle starts).
	/// </summary>
	public void StopForceBehavior()
	{
		StopAllCoroutines();
		for (int i = 0; i < actiontimer.Length; i++)
		{
			actiontimer[i] = 0f;
		}
		STOP();
	}

	public void ActivateRegion()
	{
		if (regionalflag > -1)
		{
			MainManager.instance.regionalflags[regionalflag] = true;
		}
		if (activationflag > -1)
		{
			MainManager.instance.flags[activationflag] = true;
		}
	}

	public void BreakRock()
	{
		hit = true;
		MainManager.CrackRock(transform, true);
	}
}

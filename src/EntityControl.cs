using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The walking body used for every party member, enemy and NPC. It holds the sprite, the physics
/// body and the movement state that events and battles drive: MoveTowards/ForceMove for scripted
/// walks, following for party chains, Jump, emoticons and the death effects.
/// </summary>
public class EntityControl : MonoBehaviour
{
	/// <summary>
	/// Named animation state numbers used by events (assigned straight to animstate, so these are
	/// int constants, not an enum).
	/// </summary>
	public static class AnimState
	{
		public const int Idle = 0;
		public const int Jump = 3;
		public const int Hurt = 11;
		public const int Spin = 14;
		public const int Point = 20;
		public const int CaughtInWeb = 21;
		public const int Run = 22;
		public const int RunStart = 23;
		public const int GripStick = 24;
		public const int Slash = 25;
		public const int Hatch = 26;
		public const int YinPunch = 27;
	}

	public enum Anim
	{
		Idle,
		Walk,
		Fall,
		Jump,
		Crouch,
		Fainted,
		FallBack,
		IdleFrozen,
		Special,
		Special2,
		SpecialMove2
	}

	public enum AnimStates
	{
		NPCSmile = 100,
		NPCFrown,
		NPCLose
	}

	public enum WalkType
	{
		Normal
	}

	// Sprite, body and parts
	public SpriteRenderer sprite;
	public SpriteRenderer shadow;
	public SpriteRenderer emoticon;
	public Animator anim;
	public Rigidbody rigid;
	public CapsuleCollider ccol;
	public AudioSource sound;
	public Transform rotater;
	public Transform model;
	public Transform firepart;
	public Transform hpbar;
	public TextMesh hpbarfont;
	public Transform icecube;
	public Transform originalmap;
	public GameObject[] extras;
	public NPCControl npcdata;

	// Look
	public int animstate;
	public int animid = -1;
	public int originalid = -1;
	public int oldstate = -1;
	public int oldid = -1;
	public int basestate;
	public int itemstate;
	public int emoticonid;
	public int battleid;
	public int dialoguebleepid;
	public float bleeppitch = 1f;
	public float animspeed = 1f;
	public float emoticoncooldown;
	public Vector3 emoticonoffset = new Vector3(0f, 1.8f, -0.1f);
	public Vector3 startscale = Vector3.one;
	public Vector3 modelscale = Vector3.one;
	public Vector3 freezesize = Vector3.one;
	public Vector3 freezeoffset;
	public Color spritebasecolor = Color.white;
	public bool flip, backsprite;
	public bool overrideanim, overrideflip, overrridejump, overridefly, overrideheight, overrideanimspeed, overrideonlyflip, overridemovesmoke;
	public bool flyinganim, oldfly;
	public bool hologram, cotunknown, refreshedcotu, iskill, dead, item, shrink, trail, shieldenabled;
	public bool changedstate, disabletimer, fixedentity, notalk, talking;
	public Coroutine specialanim;

	// Movement
	public float speed = 5f;
	public float height;
	public float initialheight;
	public float minheight;
	public float bobrange, bobspeed, startbf, startbs;
	public float jumpheight = 10f;
	public float followoffset;
	public float digtime;
	public float icooldown;
	public bool forcemove, forcejump, onground, hitwall, ignorey;
	public bool alwaysactive, activeonpause, battle, mainparty, tempfollower, digging;
	public bool inice, shakeice, forcefire;
	public Vector3 forcetarget, lastpos, latepos;
	public Vector3? startpos;
	public Vector3 spin;
	public EntityControl following;
	public Transform followedby;
	public Coroutine forcemoving, deathcoroutine, droproutine;

	// Death and rewards
	public NPCControl.DeathType destroytype = NPCControl.DeathType.SpinSmoke;
	public int spitexp, spitmoney;

	float forcespeed = 1f;
	int forcewalkstate = 1, forcestopstate = 0;
	Vector3? forcelook;
	float bob;
	bool hasstarted;
	Transform detector;
	List<SpriteRenderer> conditionbubbles = new List<SpriteRenderer>();

	/// <summary>
	/// Builds a new entity object with its sprite, shadow, emoticon, body and collider.
	/// </summary>
	public static EntityControl CreateNewEntity(string name, int id = -1, Vector3 position = default, EntityControl follow = null)
	{
		GameObject obj = new GameObject(name);
		obj.transform.position = position;
		EntityControl e = obj.AddComponent<EntityControl>();
		e.BuildParts();
		e.animid = id;
		e.originalid = id;
		e.following = follow;
		e.startpos = position;
		e.lastpos = position;
		e.ApplyData();
		return e;
	}

	/// <summary>
	/// Spawns a loose item (type and id index itemsprites) as an object NPC thrown with velocity.
	/// timer is the extra spawn value kept in data[2].
	/// </summary>
	public static NPCControl CreateItem(Vector3 position, int type, int id, Vector3 velocity, int timer)
	{
		EntityControl e = CreateNewEntity("Item " + type + "," + id, -1, position);
		NPCControl npc = e.gameObject.AddComponent<NPCControl>();
		npc.entity = e;
		e.npcdata = npc;
		e.item = true;
		npc.entitytype = NPCControl.NPCType.Object;
		npc.objecttype = NPCControl.ObjectTypes.Item;
		npc.data = new int[] { type, id, timer };
		e.animstate = id;
		e.itemstate = id;
		e.basestate = id;
		if (MainManager.map != null)
		{
			e.transform.parent = MainManager.map.transform;
		}
		e.UpdateItem();
		if (e.rigid != null)
		{
			e.rigid.isKinematic = false;
			e.rigid.useGravity = true;
			e.rigid.velocity = velocity;
		}
		e.onground = velocity.sqrMagnitude < 0.01f;
		return npc;
	}

	void Awake()
	{
		BuildParts();
	}

	/// <summary>
	/// Creates the missing parts: a rotater holding the sprite (with its Animator), the shadow and
	/// emoticon sprites, the rigidbody, capsule collider and sound source.
	/// </summary>
	void BuildParts()
	{
		if (rotater == null)
		{
			rotater = new GameObject("Rotater").transform;
			rotater.parent = transform;
			rotater.localPosition = Vector3.zero;
		}
		if (sprite == null)
		{
			sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
			sprite.transform.parent = rotater;
			sprite.transform.localPosition = Vector3.zero;
			anim = sprite.gameObject.AddComponent<Animator>();
		}
		if (shadow == null)
		{
			shadow = new GameObject("Shadow").AddComponent<SpriteRenderer>();
			shadow.transform.parent = transform;
			shadow.transform.localPosition = new Vector3(0f, 0.025f, 0f);
			shadow.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
			shadow.sprite = MainManager.shadowsprite;
			shadow.color = new Color(1f, 1f, 1f, 0.4f);
		}
		if (emoticon == null)
		{
			emoticon = new GameObject("Emoticon").AddComponent<SpriteRenderer>();
			emoticon.transform.parent = transform;
			emoticon.transform.localPosition = emoticonoffset;
			emoticon.gameObject.AddComponent<Animator>();
			emoticon.enabled = false;
		}
		if (rigid == null)
		{
			rigid = GetComponent<Rigidbody>();
			if (rigid == null)
			{
				rigid = gameObject.AddComponent<Rigidbody>();
			}
			rigid.constraints = RigidbodyConstraints.FreezeRotation;
		}
		if (ccol == null)
		{
			ccol = GetComponent<CapsuleCollider>();
			if (ccol == null)
			{
				ccol = gameObject.AddComponent<CapsuleCollider>();
				ccol.radius = 0.3f;
				ccol.height = 1.5f;
				ccol.center = new Vector3(0f, 0.75f, 0f);
			}
		}
		if (sound == null)
		{
			sound = gameObject.AddComponent<AudioSource>();
		}
		if (detector == null)
		{
			// The wall feeler: a small trigger ahead of the feet (above the floor) whose RayDetector
			// sets hitwall while it touches level geometry. Layer 2 keeps it out of raycasts.
			detector = new GameObject("RayDetector").transform;
			detector.parent = transform;
			detector.localPosition = new Vector3(0f, 0.5f, 0.5f);
			detector.gameObject.layer = 2;
			SphereCollider s = detector.gameObject.AddComponent<SphereCollider>();
			s.radius = 0.2f;
			s.isTrigger = true;
			detector.gameObject.AddComponent<RayDetector>();
		}
	}

	void Start()
	{
		if (startpos == null)
		{
			startpos = transform.position;
		}
		if (npcdata == null)
		{
			npcdata = GetComponent<NPCControl>();
		}
		lastpos = transform.position;
		hasstarted = true;
	}

	/// <summary>
	/// Reads the look of animid from Entity_Data (endata is indexed by animid + 1): scale, bleep,
	/// base state, walk type, bobbing and shadow size.
	/// </summary>
	void ApplyData()
	{
		oldid = animid;
		if (animid < 0 || MainManager.endata == null || animid + 1 >= MainManager.endata.Length)
		{
			return;
		}
		originalid = animid;
		Entity_Data d = MainManager.endata[animid + 1];
		startscale = d.startscale;
		sprite.transform.localScale = d.startscale;
		modelscale = d.modelscale;
		bleeppitch = d.bleeppitch;
		dialoguebleepid = d.bleepid;
		basestate = d.basestate;
		minheight = d.minheight;
		startbs = d.startbobspd;
		startbf = d.startbobfreq;
		if (!battle)
		{
			bobspeed = d.startbobspd;
			bobrange = d.startbobfreq;
			if (!overrideheight && d.startheight > 0f)
			{
				height = d.startheight;
			}
		}
		if (shadow != null)
		{
			shadow.transform.localScale = Vector3.one * d.shadowsize;
			shadow.enabled = !d.noshadow || d.forceshadow;
		}
		if (!hasstarted)
		{
			freezesize = d.freezesize;
			freezeoffset = d.freezeoffset;
		}
	}

	void Update()
	{
		if (animid != oldid)
		{
			ApplyData();
		}
		if (forcemove)
		{
			ForceMoveStep();
		}
		else if (following != null && MainManager.instance != null && !MainManager.instance.overridefollower && following.gameObject.activeInHierarchy)
		{
			FollowStep();
		}
		if (spin.sqrMagnitude > 0f)
		{
			rotater.Rotate(spin * MainManager.TieFramerate(1f));
		}
		UpdateHeight();
		UpdateEmoticon();
		UpdateDig();
		if (icooldown > 0f)
		{
			icooldown -= MainManager.TieFramerate(1f);
		}
		if (!overrideflip || overrideonlyflip)
		{
			sprite.flipX = flip;
		}
		SetAnim();
	}

	void FixedUpdate()
	{
		if (rigid == null || rigid.isKinematic || !rigid.useGravity)
		{
			return;
		}
		// Ground check: layers 8 and 10 are floors. Landing clears the fall speed.
		RaycastHit hit;
		if (rigid.velocity.y <= 0.01f && Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out hit, 0.55f + Mathf.Max(0f, -rigid.velocity.y * Time.deltaTime), 256 + 1024))
		{
			transform.position = new Vector3(transform.position.x, hit.point.y, transform.position.z);
			rigid.velocity = new Vector3(rigid.velocity.x, 0f, rigid.velocity.z);
			onground = true;
		}
		else if (rigid.velocity.y > 0.01f || rigid.velocity.y < -0.5f)
		{
			onground = false;
		}
	}

	void LateUpdate()
	{
		latepos = transform.position;
	}

	/// <summary>
	/// The position seen from the main camera: x along its right, z along its forward.
	/// </summary>
	public Vector3 campos
	{
		get
		{
			Transform cam = MainManager.MainCamera.transform;
			Vector3 d = transform.position - cam.position;
			return new Vector3(Vector3.Dot(d, cam.right), d.y, Vector3.Dot(d, cam.forward));
		}
	}

	/// <summary>
	/// One step of a forced walk. The wall feeler is turned to face the way of the walk; with
	/// forcejump a body under gravity hops when hitwall says something blocks the way.
	/// </summary>
	void ForceMoveStep()
	{
		Vector3 target = forcetarget;
		// A body under gravity walks on the floor: its height is left to gravity and jumps.
		bool falls = rigid != null && !rigid.isKinematic && rigid.useGravity;
		if (ignorey || falls)
		{
			target.y = transform.position.y;
		}
		Vector3 flat = new Vector3(target.x - transform.position.x, 0f, target.z - transform.position.z);
		if (flat.sqrMagnitude > 0.0001f)
		{
			detector.rotation = Quaternion.LookRotation(flat, Vector3.up);
			detector.position = transform.position + Vector3.up * 0.5f + flat.normalized * 0.5f;
		}
		if (forcejump && hitwall && falls && onground)
		{
			Jump();
		}
		float step = speed * forcespeed * Time.deltaTime;
		Vector3 pos = transform.position;
		if (!overrideflip && Mathf.Abs(target.x - pos.x) > 0.05f)
		{
			flip = target.x > pos.x;
		}
		if ((target - pos).magnitude <= step)
		{
			transform.position = target;
			EndForceMove();
		}
		else
		{
			transform.position = pos + (target - pos).normalized * step;
			if (!overrideanim)
			{
				animstate = forcewalkstate;
			}
		}
	}

	void EndForceMove()
	{
		forcemove = false;
		forcejump = false;
		ignorey = false;
		if (rigid != null && !rigid.isKinematic)
		{
			rigid.velocity = new Vector3(0f, rigid.velocity.y, 0f);
		}
		if (!overrideanim)
		{
			animstate = forcestopstate;
		}
		if (forcelook != null)
		{
			FaceTowards(forcelook.Value);
			forcelook = null;
		}
	}

	/// <summary>
	/// A follower walks behind the entity it follows and stops within 1 unit plus followoffset.
	/// </summary>
	void FollowStep()
	{
		Vector3 target = following.transform.position;
		Vector3 pos = transform.position;
		Vector3 flat = new Vector3(target.x - pos.x, 0f, target.z - pos.z);
		float keep = 1f + followoffset;
		if (flat.magnitude > keep)
		{
			float step = Mathf.Min(speed * 1.1f * Time.deltaTime, flat.magnitude - keep);
			transform.position = pos + flat.normalized * step;
			if (!overrideflip && Mathf.Abs(flat.x) > 0.05f)
			{
				flip = flat.x > 0f;
			}
			if (!overrideanim)
			{
				animstate = 1;
			}
		}
		else if (!overrideanim && animstate == 1)
		{
			animstate = basestate;
		}
		if (!following.onground && following.rigid != null && following.rigid.velocity.y > 1f && onground && !overrridejump)
		{
			Jump();
		}
	}

	void UpdateHeight()
	{
		if (sprite == null)
		{
			return;
		}
		float h = height;
		if (height > 0.1f && bobspeed > 0f)
		{
			bob += MainManager.TieFramerate(bobspeed) * 0.05f;
			h += Mathf.Sin(bob) * bobrange;
		}
		rotater.localPosition = new Vector3(0f, Mathf.Max(h, minheight), 0f);
		flyinganim = height > 0.1f;
	}

	void UpdateEmoticon()
	{
		if (emoticon == null)
		{
			return;
		}
		if (emoticoncooldown > 0f)
		{
			if (!emoticon.enabled || emoticon.name != "Emoticon" + emoticonid)
			{
				emoticon.enabled = true;
				emoticon.name = "Emoticon" + emoticonid;
				Animator ea = emoticon.GetComponent<Animator>();
				if (ea != null)
				{
					ea.Play(((MainManager.Emoticons)emoticonid).ToString());
				}
			}
			emoticon.transform.localPosition = emoticonoffset;
			emoticoncooldown -= MainManager.TieFramerate(1f);
		}
		else if (emoticon.enabled)
		{
			emoticon.enabled = false;
			emoticoncooldown = 0f;
		}
	}

	/// <summary>
	/// Digging counts digtime up to 30 frames (the dig-in, hidden once under) and back down to 0
	/// when it stops (the dig-out); battles wait on it.
	/// </summary>
	void UpdateDig()
	{
		if (digging ? digtime >= 30f : digtime <= 0f)
		{
			return;
		}
		digtime = Mathf.Clamp(digtime + MainManager.TieFramerate(digging ? 1f : -1f), 0f, 30f);
		sprite.enabled = digtime < 30f;
		if (shadow != null)
		{
			shadow.enabled = digtime < 30f;
		}
	}

	/// <summary>
	/// Walks to target at speed * multiplier. animation is the walking state, stopanimation the
	/// state set on arrival; with ignorey the current height is kept; lookat is faced on arrival.
	/// A target the entity already stands on ends the move at once.
	/// </summary>
	public void MoveTowards(Vector3 target, float multiplier = 1f, int animation = 1, int stopanimation = 0, bool ignorey = false, Vector3? lookat = null)
	{
		forcetarget = target;
		forcespeed = multiplier;
		forcewalkstate = animation;
		forcestopstate = stopanimation;
		forcelook = lookat;
		if (ignorey)
		{
			this.ignorey = true;
		}
		forcemove = true;
		Vector3 t = this.ignorey ? new Vector3(target.x, transform.position.y, target.z) : target;
		if ((t - transform.position).magnitude < 0.01f)
		{
			transform.position = t;
			EndForceMove();
		}
	}

	public void MoveTowards(float x)
	{
		MoveTowards(new Vector3(x, transform.position.y, transform.position.z));
	}

	public void MoveTowards(float x, float z)
	{
		MoveTowards(new Vector3(x, transform.position.y, z));
	}

	public void MoveTowards(float x, float y, float z)
	{
		MoveTowards(new Vector3(x, y, z));
	}

	public void StopForceMove()
	{
		if (forcemove)
		{
			forcemove = false;
			forcejump = false;
			ignorey = false;
			forcelook = null;
			if (!overrideanim)
			{
				animstate = basestate;
			}
		}
	}

	/// <summary>
	/// Stops any walk and clears the horizontal velocity.
	/// </summary>
	public void StopMoving()
	{
		StopForceMove();
		if (rigid != null && !rigid.isKinematic)
		{
			rigid.velocity = new Vector3(0f, rigid.velocity.y, 0f);
		}
		if (!overrideanim && animstate == 1)
		{
			animstate = basestate;
		}
	}

	/// <summary>
	/// Moves in a straight line to target over frametime frames regardless of speed. With check
	/// the entity faces the way it moves.
	/// </summary>
	public void ForceMove(Vector3 target, float frametime, bool check = false)
	{
		ForceMove(target, frametime, check, -1, -1);
	}

	public void ForceMove(Vector3 target, float frametime, int walkstate, int stopstate)
	{
		ForceMove(target, frametime, true, walkstate, stopstate);
	}

	/// <summary>
	/// walkstate/stopstate -1 leave animstate as it is.
	/// </summary>
	void ForceMove(Vector3 target, float frametime, bool check, int walkstate, int stopstate)
	{
		if (forcemoving != null)
		{
			StopCoroutine(forcemoving);
		}
		forcemoving = StartCoroutine(ForceMoving(target, frametime, check, walkstate, stopstate));
	}

	IEnumerator ForceMoving(Vector3 target, float frametime, bool check, int walkstate, int stopstate)
	{
		if (check)
		{
			FaceTowards(target);
		}
		if (walkstate > -1)
		{
			animstate = walkstate;
		}
		yield return MainManager.MoveTowards(transform, target, frametime);
		transform.position = target;
		if (stopstate > -1)
		{
			animstate = stopstate;
		}
		forcemoving = null;
	}

	public void SetPosition(Vector3 position)
	{
		transform.position = position;
		lastpos = position;
		forcetarget = position;
		if (rigid != null && !rigid.isKinematic)
		{
			rigid.velocity = Vector3.zero;
		}
	}

	public void DelayedPosition(Vector3 position)
	{
		StartCoroutine(DelayedPos(position));
	}

	IEnumerator DelayedPos(Vector3 position)
	{
		yield return null;
		SetPosition(position);
	}

	public void FaceTowards(Vector3 target)
	{
		if (Mathf.Abs(target.x - transform.position.x) > 0.05f)
		{
			flip = target.x > transform.position.x;
		}
	}

	public void DetectDirection(Vector3 target)
	{
		FaceTowards(target);
		backsprite = target.z > transform.position.z + 0.1f;
	}

	public void FlipSimple()
	{
		flip = !flip;
	}

	public void FlipAngle(bool state)
	{
		rotater.localEulerAngles = new Vector3(0f, state ? 180f : 0f, 0f);
	}

	public void Jump()
	{
		Jump(jumpheight);
	}

	/// <summary>
	/// A hop: with a free body the upward speed is set and physics brings it down; a locked body
	/// jumps on an arc that lands where it started. onground is true after landing.
	/// </summary>
	public void Jump(float force)
	{
		onground = false;
		if (!overrideanim)
		{
			animstate = 3;
		}
		if (rigid != null && !rigid.isKinematic && rigid.useGravity)
		{
			rigid.velocity = new Vector3(rigid.velocity.x, force, rigid.velocity.z);
		}
		else
		{
			StartCoroutine(JumpArc(force));
		}
	}

	IEnumerator JumpArc(float force)
	{
		float y = transform.position.y;
		float v = force;
		do
		{
			v -= 30f * Time.deltaTime;
			transform.position += Vector3.up * v * Time.deltaTime;
			yield return null;
		} while (transform.position.y > y);
		transform.position = new Vector3(transform.position.x, y, transform.position.z);
		onground = true;
		if (!overrideanim && animstate == 3)
		{
			animstate = basestate;
		}
	}

	/// <summary>
	/// true makes the body kinematic without gravity; false gives it back to physics.
	/// </summary>
	public void LockRigid(bool state = true)
	{
		if (rigid == null)
		{
			return;
		}
		rigid.isKinematic = state;
		rigid.useGravity = !state;
		if (!state)
		{
			rigid.velocity = Vector3.zero;
		}
	}

	public void Unfix()
	{
		fixedentity = false;
		if (rigid != null)
		{
			rigid.isKinematic = false;
			rigid.useGravity = true;
			rigid.constraints = RigidbodyConstraints.FreezeRotation;
		}
	}

	public IEnumerator LateVelocity(Vector3 velocity)
	{
		yield return new WaitForFixedUpdate();
		if (rigid != null)
		{
			rigid.isKinematic = false;
			rigid.velocity = velocity;
		}
		onground = false;
	}

	public void Emoticon(MainManager.Emoticons id, int time = 60)
	{
		Emoticon((int)id, time);
	}

	/// <summary>
	/// Shows emoticon id above the entity for time frames.
	/// </summary>
	public void Emoticon(int id, int time)
	{
		emoticonid = id;
		emoticoncooldown = time;
		if (emoticon != null)
		{
			emoticon.enabled = false;
		}
	}

	public IEnumerator ShakeSprite()
	{
		return ShakeSprite(new Vector3(0.1f, 0f), 30f);
	}

	public IEnumerator ShakeSprite(float intensity, float frametime)
	{
		return ShakeSprite(new Vector3(intensity, intensity), frametime);
	}

	/// <summary>
	/// Jitters the sprite by up to intensity for frametime frames, then puts it back.
	/// </summary>
	public IEnumerator ShakeSprite(Vector3 intensity, float frametime)
	{
		Vector3 s = sprite.transform.localPosition;
		float a = 0;
		while (a < frametime)
		{
			sprite.transform.localPosition = s + new Vector3(Random.Range(-intensity.x, intensity.x), Random.Range(-intensity.y, intensity.y), Random.Range(-intensity.z, intensity.z));
			a += MainManager.TieFramerate(1f);
			yield return null;
		}
		sprite.transform.localPosition = s;
	}

	/// <summary>
	/// Spins at spinammount and slows to a stop over frametime frames, facing forward at the end.
	/// </summary>
	public IEnumerator SlowSpinStop(Vector3 spinammount, float frametime)
	{
		float a = 0;
		while (a < frametime)
		{
			spin = Vector3.Lerp(spinammount, Vector3.zero, a / frametime);
			a += MainManager.TieFramerate(1f);
			yield return null;
		}
		spin = Vector3.zero;
		rotater.localEulerAngles = Vector3.zero;
	}

	public IEnumerator GradualHeight(float frametime)
	{
		float start = height;
		float a = 0;
		while (a < frametime)
		{
			height = Mathf.Lerp(start, initialheight, a / frametime);
			a += MainManager.TieFramerate(1f);
			yield return null;
		}
		height = initialheight;
	}

	public IEnumerator FadeSprite(float frametime)
	{
		Color c = sprite.color;
		return MainManager.GradualColor(sprite, new Color(c.r, c.g, c.b, 0f), frametime, true);
	}

	/// <summary>
	/// Falls from above onto the floor (an enemy dropping in), landing at height 0.
	/// </summary>
	public IEnumerator Drop()
	{
		Vector3 target = new Vector3(transform.position.x, 0f, transform.position.z);
		Vector3 start = target + Vector3.up * 10f;
		transform.position = start;
		yield return MainManager.MoveTowards(transform, target, 30f);
		transform.position = target;
		onground = true;
		if (MainManager.endata != null && animid + 1 >= 0 && animid + 1 < MainManager.endata.Length && MainManager.endata[animid + 1].shakeondrop)
		{
			MainManager.ShakeScreen(0.1f, 0.2f, false);
		}
		droproutine = null;
	}

	public IEnumerator SpecialAnimation(string name)
	{
		overrideanim = true;
		if (anim != null)
		{
			anim.Play(name);
		}
		yield return new WaitForSeconds(1f);
		overrideanim = false;
		oldstate = -1;
		specialanim = null;
	}

	/// <summary>
	/// Vanishes (shrinks away) and reappears at target.
	/// </summary>
	public IEnumerator ZaspWarp(bool smoke, Vector3 target)
	{
		Vector3 s = sprite.transform.localScale;
		if (smoke)
		{
			MainManager.DeathSmoke(transform.position);
		}
		float a = 0;
		while (a < 10f)
		{
			sprite.transform.localScale = Vector3.Lerp(s, new Vector3(0f, s.y * 2f, s.z), a / 10f);
			a += MainManager.TieFramerate(1f);
			yield return null;
		}
		transform.position = target;
		if (smoke)
		{
			MainManager.DeathSmoke(transform.position);
		}
		a = 0;
		while (a < 10f)
		{
			sprite.transform.localScale = Vector3.Lerp(new Vector3(0f, s.y * 2f, s.z), s, a / 10f);
			a += MainManager.TieFramerate(1f);
			yield return null;
		}
		sprite.transform.localScale = s;
		specialanim = null;
	}

	public void StartDeath()
	{
		if (deathcoroutine == null)
		{
			deathcoroutine = StartCoroutine(Death());
		}
	}

	/// <summary>
	/// Plays the death of destroytype and removes the entity (the party only falls over). With hurt
	/// the hurt pose is shown first. Its spit money is handed out where it dies.
	/// </summary>
	public IEnumerator Death(bool hurt = false)
	{
		iskill = true;
		dead = true;
		overrideanim = true;
		if (hurt)
		{
			animstate = 11;
			yield return new WaitForSeconds(0.5f);
		}
		float a = 0;
		Vector3 s = sprite.transform.localScale;
		switch (destroytype)
		{
			case NPCControl.DeathType.None:
				break;
			case NPCControl.DeathType.PlayerDeath:
			case NPCControl.DeathType.KO:
				animstate = (int)Anim.Fainted;
				break;
			case NPCControl.DeathType.Shrink:
			case NPCControl.DeathType.ShrinkNoSmoke:
				while (a < 30f)
				{
					sprite.transform.localScale = Vector3.Lerp(s, Vector3.zero, a / 30f);
					a += MainManager.TieFramerate(1f);
					yield return null;
				}
				break;
			case NPCControl.DeathType.Sink:
				Vector3 p = sprite.transform.localPosition;
				while (a < 45f)
				{
					sprite.transform.localPosition = p + Vector3.down * (a / 45f) * 2f;
					a += MainManager.TieFramerate(1f);
					yield return null;
				}
				break;
			case NPCControl.DeathType.DropSprites:
			case NPCControl.DeathType.ExplodeAnim:
				yield return StartCoroutine(ShakeSprite(0.1f, 30f));
				break;
			default:
				spin = new Vector3(0f, 30f, 0f);
				while (a < 40f)
				{
					a += MainManager.TieFramerate(1f);
					yield return null;
				}
				spin = Vector3.zero;
				break;
		}
		if (destroytype == NPCControl.DeathType.SpinSmoke || destroytype == NPCControl.DeathType.Shrink || destroytype == NPCControl.DeathType.ExplodeAnim || destroytype == NPCControl.DeathType.KO)
		{
			MainManager.DeathSmoke(transform.position + Vector3.up * 0.5f);
		}
		if (destroytype != NPCControl.DeathType.PlayerDeath && destroytype != NPCControl.DeathType.None)
		{
			if (spitmoney > 0)
			{
				MainManager.instance.money += spitmoney;
				spitmoney = 0;
			}
			if (npcdata != null)
			{
				npcdata.gameObject.SetActive(false);
			}
			else
			{
				Destroy(gameObject);
			}
		}
		deathcoroutine = null;
	}

	public void Revive()
	{
		iskill = false;
		dead = false;
		overrideanim = false;
		deathcoroutine = null;
		sprite.transform.localScale = startscale;
		sprite.transform.localPosition = Vector3.zero;
		sprite.color = spritebasecolor;
		spin = Vector3.zero;
		rotater.localEulerAngles = Vector3.zero;
		animstate = basestate;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Encases the entity in an ice cube sized and placed by freezesize/freezeoffset.
	/// </summary>
	public void Freeze()
	{
		if (icecube == null)
		{
			icecube = new GameObject("IceCube").transform;
			icecube.parent = transform;
		}
		icecube.localPosition = freezeoffset;
		icecube.localScale = freezesize;
		icecube.gameObject.SetActive(true);
		overrideanim = true;
		if (anim != null)
		{
			anim.speed = 0f;
		}
	}

	public void BreakIce()
	{
		if (icecube != null)
		{
			Destroy(icecube.gameObject);
			icecube = null;
			overrideanim = false;
			if (anim != null)
			{
				anim.speed = 1f;
			}
			oldstate = -1;
		}
		shakeice = false;
	}

	public void InstantDig()
	{
		digging = true;
		digtime = 30f;
		sprite.enabled = false;
		if (shadow != null)
		{
			shadow.enabled = false;
		}
	}

	public void PlaySound(string name, float volume = 1f, float pitch = 1f)
	{
		sound.clip = Resources.Load<AudioClip>("Audio/Sounds/" + name);
		sound.volume = volume * MainManager.soundvolume;
		sound.pitch = pitch;
		sound.loop = false;
		sound.Play();
	}

	/// <summary>
	/// Applies animstate to the animator when it or animid changed (or the animation is forced).
	/// </summary>
	public void SetAnim()
	{
		if (overrideanim && oldstate != -1)
		{
			return;
		}
		if (animstate != oldstate)
		{
			oldstate = animstate;
			changedstate = true;
			PlayState();
		}
		else
		{
			changedstate = false;
		}
	}

	public void SetAnimForce()
	{
		oldstate = animstate;
		PlayState();
	}

	public void ForceAnimator()
	{
		if (anim != null)
		{
			anim.enabled = true;
			anim.speed = 1f;
		}
		SetAnimForce();
	}

	public void UpdateAnimSpecific()
	{
		ApplyData();
		SetAnimForce();
	}

	public void CheckSpecialID()
	{
		ApplyData();
		oldstate = -1;
		SetAnim();
	}

	void PlayState()
	{
		if (anim != null)
		{
			anim.speed = overrideanimspeed ? animspeed : 1f;
			anim.Play(((MainManager.AnimationStates)animstate).ToString());
		}
	}

	/// <summary>
	/// Items show their sprite from itemsprites by their type and id (npcdata.data[0..1]): type 0 is
	/// money (coin sprites, as the money drops use ids 6 and 7), 2 a badge, the others items and
	/// crystal berries (item sprites).
	/// </summary>
	public void UpdateItem()
	{
		if (npcdata != null && npcdata.data != null && npcdata.data.Length > 1 && MainManager.itemsprites != null)
		{
			int type = npcdata.data[0];
			MainManager.ItemType row = type == 0 ? MainManager.ItemType.Coin : type == 2 ? MainManager.ItemType.Badge : MainManager.ItemType.Item;
			sprite.sprite = MainManager.itemsprites[(int)row, npcdata.data[1]];
		}
	}

	public void SetOverrides(bool anim, bool move, bool jump, bool fly, bool rflip, bool vflip)
	{
		overrideanim = anim;
		if (move)
		{
			StopForceMove();
		}
		overrridejump = jump;
		overridefly = fly;
		overrideflip = rflip;
		overrideonlyflip = vflip;
	}

	/// <summary>
	/// Makes the entity ignore (or stop ignoring) the collisions of the other party members.
	/// </summary>
	public void DetectIgnoreSphere(bool state)
	{
		if (MainManager.instance.playerdata == null)
		{
			return;
		}
		for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			EntityControl e = MainManager.instance.playerdata[i].entity;
			if (e != null && e != this && e.ccol != null && ccol != null)
			{
				Physics.IgnoreCollision(ccol, e.ccol, state);
			}
		}
	}

	/// <summary>
	/// Turns on entities near the player and off the far ones unless they are always active.
	/// </summary>
	public void CheckNear()
	{
		if (alwaysactive || MainManager.player == null || mainparty || tempfollower)
		{
			return;
		}
		bool near = MainManager.GetSqrDistance(transform.position, MainManager.player.transform.position, true) < 900f;
		sprite.enabled = near;
		if (rigid != null && !near)
		{
			rigid.velocity = Vector3.zero;
		}
	}

	public void CreateFeet()
	{
		Transform feet = new GameObject("Feet").transform;
		feet.parent = sprite.transform;
		feet.localPosition = Vector3.zero;
	}

	/// <summary>
	/// The enemy HP bar: a holder with a frame child, holding the fill (child 1) and the number.
	/// </summary>
	public void CreateHPBar()
	{
		hpbar = new GameObject("HPBar").transform;
		hpbar.parent = transform;
		hpbar.localPosition = new Vector3(0f, -0.5f, -0.1f);
		Transform frame = new GameObject("Frame").transform;
		frame.parent = hpbar;
		frame.localPosition = Vector3.zero;
		Transform back = new GameObject("Back").AddComponent<SpriteRenderer>().transform;
		back.parent = frame;
		back.localPosition = Vector3.zero;
		Transform fill = new GameObject("Fill").AddComponent<SpriteRenderer>().transform;
		fill.parent = frame;
		fill.localPosition = Vector3.zero;
		hpbarfont = new GameObject("HPText").AddComponent<TextMesh>();
		hpbarfont.transform.parent = hpbar;
		hpbarfont.transform.localPosition = Vector3.zero;
		hpbarfont.text = string.Empty;
		hpbar.gameObject.SetActive(false);
	}

	public void RefreshCondition()
	{
		oldstate = -1;
		if (icecube == null && anim != null)
		{
			anim.speed = 1f;
		}
	}

	/// <summary>
	/// Unknown Cave of Trials enemies are drawn as holograms.
	/// </summary>
	public void RefreshCOT()
	{
		refreshedcotu = true;
		if (cotunknown)
		{
			hologram = true;
			sprite.color = new Color(spritebasecolor.r, spritebasecolor.g, spritebasecolor.b, 0.5f);
		}
	}

	public void ForceCOT()
	{
		cotunknown = true;
		RefreshCOT();
	}

	/// <summary>
	/// One small bubble per battle condition of data above the entity.
	/// </summary>
	public void UpdateConditionBubbles(bool player, MainManager.BattleData data)
	{
		for (int i = 0; i < conditionbubbles.Count; i++)
		{
			if (conditionbubbles[i] != null)
			{
				Destroy(conditionbubbles[i].gameObject);
			}
		}
		conditionbubbles.Clear();
		if (data.condition == null)
		{
			return;
		}
		int[][] c = data.condition.ToArray();
		for (int i = 0; i < c.Length; i++)
		{
			SpriteRenderer b = new GameObject("Condition" + c[i][0]).AddComponent<SpriteRenderer>();
			b.transform.parent = transform;
			b.transform.localPosition = emoticonoffset + new Vector3((player ? -0.5f : 0.5f) + i * 0.4f, 0f);
			b.transform.localScale = Vector3.one * 0.5f;
			conditionbubbles.Add(b);
		}
	}
}

/*
 * Battle coroutines and helpers. Projectile flies an object at a party member along a straight
 * line or an arc, deals damage, then runs options read from a comma-separated string. SummonEnemy
 * adds an enemy and plays its entrance for the given SummonType; when it ends it clears
 * checkingdead, which SummonArtifact polls to know the entrance is done. The target pickers return
 * playerdata indices and store them in playertargetID and playertargetentity. SetItem sends a menu
 * choice to the strategy, skill or item path. TryFlee runs an action command and then either
 * returns to the overworld or drops coins and ends the turn.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public partial class BattleControl:MonoBehaviour
{
	// Commands
	private IEnumerator Projectile(int damage, AttackProperty? property, MainManager.BattleData attacker, int playertarget, Transform obj, float speed, float height, string extraargs, string destroyparticle, string audioonhit, string audiomoving, Vector3 spin, bool nosound)
	{
		// An index out of range, or a member with no battle entity, destroys the projectile at
		// once and ends the coroutine with no damage.
		if (playertarget < 0 || playertarget >= MainManager.instance.playerdata.Length || MainManager.instance.playerdata[playertarget].battleentity == null)
		{
			Destroy(obj.gameObject);
			yield break;
		}
		//object settings
		//x - anim@(anim name) - change to custom animation
		//keepcolor - don't change to entity world colors
		//wait@(seconds) - wait for x amount of seconds
		//SepPart@(childid)@(lifetime) - Separate a child from the object with (lifetime) seconds of lifetime
		//resetcam - restores camera to normal battle state
		//animhit@(animname - animation on hit
		//destoffscr@(time in seconds)@(arm strength) - destroys projectile offscreen. given time it spends doing the motion and how much upward is added of force (rising beizer)
		//atkdown@(customstatpercentage)@(failpercent)@(customfailstatpercentage) - customizable attack down
		bool nocolorchange = false;
		// args stays null when extraargs is null, so the options pass after impact is skipped as
		// well.
		string[] args = null;
		if (extraargs != null)
		{
			args = extraargs.Split(',');
			for (int i = 0; i < args.Length; i++)
			{
				string[] settings = args[i].Split('@');
				switch (settings[0])
				{
					default:
						break;
					case "wait":
						// Waits run in option order, before the start position is read.
						yield return new WaitForSeconds((float)Convert.ToDouble(settings[1]));
						break;
					case "anim":
						obj.GetComponent<Animator>().Play(settings[1]);
						break;
					case "keepcolor":
						nocolorchange = true;
						break;
				}
			}
		}
		// spos is read after any waits, so the flight starts wherever the object is by then. tpos
		// is read only once, so if the target moves during the flight the projectile still goes to
		// the old point, raised 1 on y and moved -0.2 on z.
		Vector3 spos = obj.transform.position;
		Vector3 tpos = MainManager.instance.playerdata[playertarget].battleentity.transform.position + new Vector3(0, 1, -0.2f); 
		float time = 0;
		// Sprites take MainManager.spritemat unless keepcolor was given or the object is tagged
		// NoMapColor.
		if (!nocolorchange)
		{
			SpriteRenderer[] srs = obj.GetComponentsInChildren<SpriteRenderer>();
			if(!obj.CompareTag("NoMapColor"))
            {
				foreach (var item in srs)
				{
					item.material = MainManager.spritemat;
				}
			}
        }
		// A leading '@' in audiomoving makes the clip play once instead of looping. The '@' is
		// removed before the clip is loaded from Audio/Sounds/. The source is added to the
		// projectile, so it is destroyed with it.
		if(audiomoving != null && audiomoving.Length > 0)
        {
			AudioSource source = obj.gameObject.AddComponent<AudioSource>();
			source.loop = audiomoving[0] != '@';
			source.clip = Resources.Load<AudioClip>("Audio/Sounds/" + audiomoving.Replace("@",string.Empty));
			source.volume = MainManager.soundvolume;
			source.Play();
        }
		// A speed below 1 is a step in normalized time each frame unit: at 0.05 the flight takes
		// about 20 frame units. A speed of 1 or more is the duration itself, and progress is
		// time/speed. The last position set is the last sample below the end, so the object can
		// stop just short of tpos.
		if (speed < 1)
		{
			while (time < 1)
			{
				// A height of 0 gives a straight lerp; any other value is passed to BeizierCurve3
				// as the arc height.
				if (height == 0) //linear
				{
					obj.position = Vector3.Lerp(spos,tpos,time);
				}
				else //beizier
				{
					obj.position = MainManager.BeizierCurve3(spos, tpos, height, time);
				}
				// Spin is scaled by TieFramerate(1), so it turns at the same rate as time
				// advances.
				obj.eulerAngles = obj.eulerAngles + (spin * MainManager.TieFramerate(1));
				time += MainManager.TieFramerate(speed);
				yield return null;
			}
		}
		else
		{
			// Here speed is a length in frame units: at speed 30 the object covers the path in 30
			// frame units, with time/speed going from 0 toward 1.
			do
			{
				if (height == 0)//linear
				{
					obj.position = Vector3.Lerp(spos, tpos, time / speed);
				}
				else//beizier
				{
					obj.position = MainManager.BeizierCurve3(spos, tpos, height, time / speed);
				}
				obj.eulerAngles = obj.eulerAngles + (spin * MainManager.TieFramerate(1));
				time += MainManager.TieFramerate(1);
				yield return null;
			}
			while (time < speed);
        }
        // Damage is dealt only if the target still has hp when the projectile arrives. The member
        // is passed by ref, so DoDamage changes the array element in place. nosound adds the
        // NoSound override, and the current commandsuccess is passed on.
        if (MainManager.instance.playerdata[playertarget].hp > 0)
        {
			DoDamage(attacker, ref MainManager.instance.playerdata[playertarget], damage, property, nosound ? new DamageOverride[] { DamageOverride.NoSound } : null, commandsuccess);
		}
		// The same options are read a second time, now after the damage.
		if (args != null)
		{
			//settings + other projectile settings
			//SepPart@(childid)(lifetime) - Separate a child from the object with (lifetime) seconds of lifetime
			//resetcam - restores camera to normal battle state
			//animhit@(animname - animation on hit
			//destoffscr@(time in seconds)@(arm strength) - destroys projectile offscreen. given time it spends doing the motion and how much upward is added of force (rising beizer)
			//atkdown@(customstatpercentage)@(failpercent)@(customfailstatpercentage) - customizable attack down
			for (int i = 0; i < args.Length; i++)
			{
				string[] settings = args[i].Split('@');
				switch (settings[0])
				{
					default:
						break;
					case "SepPart":
						// SepPart detaches the child at the given index, moves it to (0,999) and
						// destroys it after the given number of seconds, so it lives on after obj
						// is destroyed below.
						Transform part = obj.transform.GetChild(Convert.ToInt32(settings[1]));
						part.parent = null;
						part.transform.position = new Vector3(0,999);
						Destroy(part.gameObject, (float)Convert.ToDouble(settings[2]));
						break;
					case "resetcam":
						SetDefaultCamera();
						break;
					case "animhit":
						// animhit plays on the same Animator. Its clip only has time to show while
						// later options, such as destoffscr, keep the object alive.
						obj.GetComponent<Animator>().Play(settings[1]);
						break;
					case "destoffscr":
						{
							// destoffscr plays the hit sound and particle at the impact point,
							// then sets both to null so the final block does not play them again
							// offscreen.
							Vector3 basepos = obj.transform.position;
							time = 0f;
							float speed2 = (float)Convert.ToDouble(settings[1]);
							float armstrength = (float)Convert.ToDouble(settings[2]);
                            if (audioonhit != null)
                            {
								MainManager.PlaySound(audioonhit);
							}
							if(destroyparticle != null)
                            {
								MainManager.PlayParticle(destroyparticle, obj.transform.position);
							}
							audioonhit = null;
							destroyparticle = null;
							// end stuff
							do
							{
								// The object arcs from the impact point to (-15,0), with
								// armstrength as the curve height. The loop runs one frame unit
								// past speed2, so its last samples reach progress 1 or more.
								obj.transform.position = MainManager.BeizierCurve3(basepos, new Vector3(-15, 0), armstrength, time / speed2);
								time += MainManager.TieFramerate(1);
								yield return null;
							}
							while (time < speed2 + (1));
						}
						break;
					case "atkdown":
						{
							// A target with Shield gets no attack-down at all.
							if (MainManager.HasCondition(MainManager.BattleCondition.Shield, MainManager.instance.playerdata[playertarget]) == -1)
							{
								// The third field selects the mode. "1": the debuff is applied
								// only when commandsuccess is false, with the value from
								// settings[1]. "2": it is always applied, with settings[1] on
								// failure and settings[3] on success. Any other value: it is
								// always applied with settings[1].
								bool skipdebuff = commandsuccess;
								int range = Convert.ToInt32(settings[1]);
								if(settings[2] == "2")
                                {
									skipdebuff = false;
									if (!commandsuccess)
									{
										range = Convert.ToInt32(settings[1]);
									}
									else
									{
										range = Convert.ToInt32(settings[3]);
									}
								}
								if (settings[2] != "1")
								{
									skipdebuff = false;
								}
								if (!skipdebuff)
								{
									StatusEffect(MainManager.instance.playerdata[playertarget], MainManager.BattleCondition.AttackDown, range, true);
								}
							}
						}
						break;
				}
			}
		}
		// These are the hit effects at the final position. They are skipped when destoffscr has
		// already played and cleared them.
		if (destroyparticle != null)
		{
			MainManager.PlayParticle(destroyparticle, obj.transform.position);
		}
		if (audioonhit != null)
		{
			MainManager.PlaySound(audioonhit);
		}
		Destroy(obj.gameObject);
		yield return null;
	}
	/// <summary>
	/// The first switch in SummonEnemy sets the start position and the second plays the entrance.
	/// FromGround2 has no case in either switch, so the enemy appears at the target position with
	/// no animation.
	/// </summary>
	private enum SummonType
    {
		FromGround,
		FromGroundInstant,
		FromGroundKeepScale,
		Offscreen,
		OffscreenNoAnim,
		Raise,
		Tablet,
		FromGround2
	}
	/// <summary>
	/// This starts the full routine, with cantmove false, as its own coroutine and returns after
	/// one frame. A caller that yields on it does not wait for the entrance to finish.
	/// </summary>
	private IEnumerator SummonEnemy(SummonType type, int enemyid, Vector3 position)
	{
		StartCoroutine(SummonEnemy(type, enemyid, position, false));
		yield return null;
	}
	private IEnumerator SummonEnemy(SummonType type, int enemyid, Vector3 position, bool cantmove)
	{
		// pp is where the enemy is spawned; the entrance then brings it to position.
		Vector3 pp = position; //pre-position, used for animation
		switch (type)
		{
			case SummonType.FromGround:
			case SummonType.FromGroundKeepScale:
				// FromGround and FromGroundKeepScale shake the screen, wait half a second, then
				// shake the HUD before the enemy appears.
				MainManager.ShakeScreen(0.5f);
				yield return EventControl.halfsec;
				MainManager.ShakeScreen(Vector3.one * 0.2f, hudshakeintensity);
				break;
			case SummonType.Offscreen:
			case SummonType.OffscreenNoAnim:
				// Offscreen types start at x 20 and keep the target z; Raise starts 20 units below
				// the target.
				pp = new Vector3(20, 0, position.z);
				break;
			case SummonType.Raise:
				pp = new Vector3(position.x, position.y - 20, position.z);
				break;
			case SummonType.Tablet:
				// The tablet is spawned away from the field and moved to position after its spawn
				// effect.
				pp = new Vector3(50, 50); //not actual position
				break;
		}
		EntityControl entity = AddNewEnemy(enemyid, pp).GetComponent<EntityControl>(); //summon
		switch (type)
		{
			case SummonType.Tablet:
				// The effects play at the target raised by the entity's height.
				MainManager.PlayParticle("TabletSpawn", position + new Vector3(0, entity.height), 0.5f);
				yield return EventControl.halfsec;
				MainManager.PlaySound("Woosh6");
				MainManager.DeathSmoke(position + new Vector3(0, entity.height));
				MainManager.ShakeScreen(hudshakeintensity, 0.5f, true);
				entity.transform.position = position;
				StartCoroutine(entity.SlowSpinStop(new Vector3(0, 30), 60));
				yield return EventControl.sec;
				break;
			case SummonType.FromGround:
			case SummonType.FromGroundInstant:
			case SummonType.FromGroundKeepScale:
				// Ground entrances start the sprite at zero scale. KeepScale grows it to the
				// startscale in endata[originalid + 1]; the other two grow it to a uniform 1.15.
				MainManager.DeathSmoke(entity.transform.position);
				entity.startscale = Vector3.zero;
				entity.sprite.transform.localScale = entity.startscale;
				Vector3 target = type == SummonType.FromGroundKeepScale ? MainManager.endata[entity.originalid + 1].startscale : Vector3.one * 1.15f;
				yield return null;
				// Only the sprite is scaled. After one frame a model, if there is one, is set back
				// to modelscale.
				if (entity.model != null)
				{
					entity.model.transform.localScale = entity.modelscale;
				}
				{
					float time = 0;
					// For enemy id 104 the animation state is left as it is while it grows.
					if (enemyid != 104)
					{
						entity.animstate = (int)EntityControl.Anim.IdleFrozen;
					}
					entity.spin = new Vector3(0, 20);
					// The scale is lerped over 30 frame units while the entity spins at (0,20).
					do
					{
						entity.startscale = Vector3.Lerp(Vector3.zero, target, time / 30);
						entity.sprite.transform.localScale = entity.startscale;
						time += MainManager.TieFramerate(1);
						yield return null;
					}
					while (time < 30);
				}
				// The scale is set exactly to target after the loop, then the spin stops and the
				// enemy goes back to Idle after half a second.
				entity.startscale = target;
				entity.spin = Vector3.zero;
				yield return EventControl.halfsec;
				entity.animstate = (int)EntityControl.Anim.Idle;
				break;

			case SummonType.Offscreen:
			case SummonType.OffscreenNoAnim:
			case SummonType.Raise:
				yield return null;
				// Gravity is off during the glide so the rigidbody does not pull the enemy down.
				// It is turned back on, and the position set exactly, after the glide.
				entity.rigid.useGravity = false;
				if (type == SummonType.Offscreen)
				{
					// Offscreen walks in with MoveTowards at speed 2 and waits until forcemove
					// clears.
					entity.MoveTowards(position, 2);
					while (entity.forcemove)
					{
						yield return null;
					}
				}
				else if (type == SummonType.OffscreenNoAnim || type == SummonType.Raise)
				{
					// OffscreenNoAnim and Raise lerp from pp over 100 frame units. The loop runs
					// to 101, so the final sample reaches the end.
					float time = 0;
					float speed = 100;
					do
					{
						entity.transform.position = Vector3.Lerp(pp, position, time / speed);
						time += MainManager.TieFramerate(1);
						yield return null;
					}
					while (time < speed + (1));
				}
				entity.rigid.useGravity = true;
				entity.transform.position = position;
				break;
		}
		// end
		if (cantmove)
		{
			// cantmove is set on the enemydata slot at lastaddedid.
			enemydata[lastaddedid].cantmove = 1;
		}
		// checkingdead is cleared only when summonnewenemy is not set. summonnewenemy is reset to
		// false in either case.
		if (!summonnewenemy)
		{
			checkingdead = null;
		}
		summonnewenemy = false;
	}
	/// <summary>
	/// Returns true if any enemy's entity has a droproutine running. Every enemydata entry must
	/// have a battleentity.
	/// </summary>
	private bool EnemyDropping() //checks if an enemy is dropping item, therefor pausing battle
    {
		for (int i = 0; i < enemydata.Length; i++)
        {
			if (enemydata[i].battleentity.droproutine != null)
            {
				return true;
            }
        }
		return false;
    }
	private void CanInput()
	{
		CanInput(defaultpresstime);
	}
	/// <summary>
	/// Returns the menu to the base action at the previously stored option. It sets turncooldown to
	/// 5 and recounts the options.
	/// </summary>
	public void CancelList()
	{
		option = lastoption;
		currentaction = Pick.BaseAction;
		SetMaxOptions();
		turncooldown = 5;
		UpdateText();
	}
	/// <summary>
	/// forceattack is returned unless that member has been eaten.
	/// </summary>
	private int GetRandomAvaliablePlayer() //gets avaliable player to attack - null will not get dead players
	{
		if(forceattack != -1 && MainManager.instance.playerdata[forceattack].eatenby == null)
        {
			return forceattack;
        }
		int pid = 0;
		bool selectframe = false;
		bool reselect;
		do
		{
			do
			{
				// Random.Range(-2, Length) gives -2 to Length-1, and the clamp maps -2 and -1 onto
				// 0. With 3 members, 3 of 5 draws give partypointer[0]. The result is a
				// partypointer value used as a playerdata index. The draw repeats until the member
				// has nonzero hp and is not eaten.
				pid = partypointer[Mathf.Clamp(UnityEngine.Random.Range(-2, MainManager.instance.playerdata.Length), 0, MainManager.instance.playerdata.Length)];
			}
			while (MainManager.instance.playerdata[pid].hp == 0 || MainManager.instance.playerdata[pid].eatenby != null);
			reselect = false;
			// Only on the first pick, a member wearing the Frame badge causes one redraw; the
			// second pick is kept whatever it is.
			if (!selectframe)
			{
				selectframe = true;
				if (MainManager.BadgeIsEquipped((int)BadgeList.Badges.Frame, Mathf.Clamp(pid, 0, MainManager.instance.playerdata.Length - 1)))
				{
					reselect = true;
				}
			}
		}
		while (reselect);
		return pid;
	}
	/// <summary>
	/// With nullable set, Length random draws are tried and the first member with hp above 0 is
	/// returned. If every draw misses, -1 comes back even when someone is alive. forceattack is
	/// returned here without the eaten check.
	/// </summary>
	private int GetRandomAvaliablePlayer(bool nullable) //gets avaliable player to attack - be nullable to hit with null it will not get dead players, but return -1
	{
		if (nullable)
		{
			if(forceattack == -1)
            {
				for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
				{
					int rand = UnityEngine.Random.Range(0, MainManager.instance.playerdata.Length);
					if (MainManager.instance.playerdata[rand].hp > 0)
					{
						return rand;
					}
				}
				return -1;
			}
            else
            {
				return forceattack;
			}
		}
		else
		{
			return GetRandomAvaliablePlayer();
		}
	}
	/// <summary>
	/// The non-nullable picker never returns below 0, so both fields are always set here.
	/// </summary>
	private void GetSingleTarget() //gets single target for turn
	{
		playertargetID = GetRandomAvaliablePlayer();
		if (playertargetID >= 0)
		{
			playertargetentity = MainManager.instance.playerdata[playertargetID].battleentity;
		}
	}
	private void GetSingleTarget(int id) //gets single target for turn
	{
		playertargetID = id;
		playertargetentity = MainManager.instance.playerdata[id].battleentity;
	}
	private void GetSingleTarget(bool ignoreposition) //gets single target for turn
	{
		// Picks uniformly among members with hp above 0, ignoring forceattack, eatenby,
		// partypointer and the Frame badge.
		if (ignoreposition)
		{
			playertargetID = -1;
			do
			{
				playertargetID = UnityEngine.Random.Range(0, MainManager.instance.playerdata.Length);
			}
			while (MainManager.instance.playerdata[playertargetID].hp <= 0);
			if (playertargetID >= 0)
			{
				playertargetentity = MainManager.instance.playerdata[playertargetID].battleentity;
			}
		}
		else
		{
			GetSingleTarget();
		}
	}
	/// <summary>
	/// Collects the enemies without notattle, in enemydata order.
	/// </summary>
	private MainManager.BattleData[] GetTattleable()
    {
		List<MainManager.BattleData> tattlebles = new List<MainManager.BattleData>();
		for(int i=0; i < enemydata.Length;i++)
        {
			if (!enemydata[i].notattle)
			{
				tattlebles.Add(enemydata[i]);
			}
		}
		return tattlebles.ToArray();
    }
	/// <summary>
	/// Over 20 frame units, height is lerped from minheight to initialheight when flying, or the
	/// reverse otherwise. It starts from the end value, not from the current height. Nothing
	/// happens if the position is already the same, but checkingdead is cleared in every case.
	/// </summary>
	private IEnumerator ChangePosition(int entityid, BattlePosition position)
	{
		if (enemydata[entityid].position != position)
		{
			float time = 0f;
			while (time < 20)
			{
				if (position == BattlePosition.Flying)
				{
					enemydata[entityid].battleentity.height = Mathf.Lerp(enemydata[entityid].battleentity.minheight, enemydata[entityid].battleentity.initialheight, time / 20);
				}
				else
				{
					enemydata[entityid].battleentity.height = Mathf.Lerp(enemydata[entityid].battleentity.initialheight, enemydata[entityid].battleentity.minheight, time / 20);
				}
				time += MainManager.TieFramerate(1);
				yield return null;
			}
			if (position == BattlePosition.Flying)
			{
				enemydata[entityid].battleentity.bobrange = enemydata[entityid].battleentity.startbf;
				enemydata[entityid].battleentity.bobspeed = enemydata[entityid].battleentity.startbs;
				enemydata[entityid].battleentity.height = enemydata[entityid].battleentity.initialheight;
			}
			else
			{
				// Leaving Underground turns off digging, waits until digtime reaches 0, then waits
				// a quarter second before bob and height are set.
				if (enemydata[entityid].position == BattlePosition.Underground)
				{
					enemydata[entityid].battleentity.digging = false;
					while (enemydata[entityid].battleentity.digtime > 0)
					{
						yield return null;
					}
					yield return EventControl.quartersec;
				}
				enemydata[entityid].battleentity.bobrange = 0;
				enemydata[entityid].battleentity.bobspeed = 0;
				enemydata[entityid].battleentity.height = enemydata[entityid].battleentity.minheight;
			}
			enemydata[entityid].position = position;
		}
		checkingdead = null;
	}
	//player only commands	
	public void SetItem(int id)
	{
		// Every path resets option to 0 and sets turncooldown to 5. listtype 9 is the strategy
		// list, a negative listtype is the skill list, and anything else is the item list.
		turncooldown = 5;
		//check if its a strategy
		selecteditem = id;
		option = 0;
		if (MainManager.listtype == 9) //strategies
		{
			switch (id)
			{
				default:
					break;
				case (int)MainManager.Strategies.DoNothing:
					DoNothing();
					break;
				case (int)MainManager.Strategies.Switch:
					MainManager.PlaySound("Switch");
					StartCoroutine(SwitchParty());
					break;
				case (int)MainManager.Strategies.Tattle:
					MainManager.listredirect = -1;
					avaliabletargets = GetTattleable();
					// With no target to tattle, the buzzer plays and the strategy list is reloaded
					// now and again after hudshakeintensity seconds through Invoke.
					if(avaliabletargets.Length == 0)
                    {
						MainManager.PlayBuzzer();
						ReloadStrategy();
						Invoke("ReloadStrategy", hudshakeintensity);
                    }
                    else
                    {
						CreateHelpBox(0);
						itemarea = AttackArea.SingleEnemy;
						maxoptions = avaliabletargets.Length;
						currentaction = Pick.SelectEnemy;
					}
					break;
				case (int)MainManager.Strategies.Flee:
					if (canflee)
					{
						StartCoroutine(TryFlee());
					}
					else
					{
						// When fleeing is not allowed, the menu is cancelled and a message box is
						// shown. WaitForMessage runs while the message is up.
						CancelList();
						MainManager.listredirect = -1;
						StartCoroutine(MainManager.SetText("|boxstyle,4||spd,0|" + MainManager.menutext[73], 0, MainManager.messagebreak, true));
						StartCoroutine(WaitForMessage());
						UpdateText();
					}
					break;
			}
		}
		else if (MainManager.listtype < 0) //Skills
		{
			option = 0;
			// maxoptions comes from the current avaliabletargets. Skill columns 9, 3 and 11 give
			// the help id, the AttackArea name and the exclude-self flag.
			maxoptions = avaliabletargets.Length; //reset options
			tempskill = id;
			currentchoice = Actions.Skill;
			helpboxid = GetHelpID(Convert.ToInt32(MainManager.skilldata[id, 9]));
			itemarea = (AttackArea)Enum.Parse(typeof(AttackArea), MainManager.skilldata[id, 3]);
			excludeself = Convert.ToBoolean(MainManager.skilldata[id, 11]);
			// A User-area skill runs at once on the current turn's entity, with no target
			// selection.
			if (itemarea == AttackArea.User)
			{
				StartCoroutine(DoAction(MainManager.instance.playerdata[currentturn].battleentity, id));
			}
			else
			{
				GotoSelect(true);
			}
		}
		else //Items
		{
			//cancel if target is not avaliable
			MainManager.ItemUse itemuse = MainManager.GetItemUse(id);
			bool cantuse = false;
			// Column 6 of the item table is parsed as the item's AttackArea. An enemy-target item
			// cannot be used when GetAvaliableTargets finds no enemies.
			AttackArea aa = (AttackArea)Enum.Parse(typeof(AttackArea), MainManager.itemdata[0, id, 6]);
			switch (aa)
			{
				case AttackArea.AllEnemies:
				case AttackArea.SingleEnemy:
					GetAvaliableTargets(false,false);
					if(avaliabletargets.Length == 0)
                    {
						cantuse = true;
					}
					break;
			}
			// Any OutOfBattle use type makes the item unusable in battle, and the menu goes back
			// to the main select.
			for(int i=0;i< itemuse.usetype.Length; i++)
            {
				if(itemuse.usetype[i] == (byte)MainManager.ItemUseType.OutOfBattle) //notbattle
                {
					cantuse = true;
                }
            }
            if (cantuse)
            {
				ReturnToMainSelect();
			}
            else
            {
				currentchoice = Actions.Item;
				itemarea = aa;
				helpboxid = -1;
				GotoSelect(false);
			}
		}
		UpdateText();
	}
	private IEnumerator SummonArtifact(int calledby, int type, bool hardmode)
	{
		EntityControl entity = enemydata[calledby].battleentity;
		// With type -1, GetChance picks among ids 102, 101 and 103 until it gets one not already
		// on the field.
		enemydata[calledby].data[3] = 3; //in the end it has a special move
		if (type == -1) //easy mode
		{
			do
			{
				type = GetChance(new int[] { 102, 101, 103 });
			}
			while (EnemyInField(type) != -1);
		}
		entity.animstate = (int)EntityControl.Anim.SpecialMove2;
		MainManager.PlaySound("EverLastingKingSummonArtifact");
		yield return EventControl.sec;
		yield return EventControl.halfsec;
		entity.animstate = (int)EntityControl.Anim.Special;
		Vector3 pp = Vector3.zero;
		// Each artifact has a fixed spawn point; any other type keeps Vector3.zero.
		switch ((MainManager.Enemies)type)
		{
			case MainManager.Enemies.KeyL:
				pp = new Vector3(1.5f, 0, 0.5f);
				break;
			case MainManager.Enemies.KeyR:
				pp = new Vector3(5f, 0, -0.85f);
				break;
			case MainManager.Enemies.Tablet:
				pp = new Vector3(2f, 0, -0.25f);
				break;
		}
		// checkingdead holds the summon coroutine, and the loop waits for SummonEnemy to set it to
		// null.
		checkingdead = StartCoroutine(SummonEnemy((type == (int)MainManager.Enemies.Tablet) ? SummonType.Tablet : SummonType.FromGroundInstant, type, pp));
		while (checkingdead != null)
		{
			yield return null;
		}
		entity.animstate = (int)EntityControl.Anim.Special2;
		yield return EventControl.halfsec;
		yield return EventControl.quartersec;
		// The summoned artifact is marked diebyitself. In hard mode the EverLastingKing's cantmove
		// is lowered by 1.
		enemydata[EnemyInField(type)].diebyitself = true;
		if (hardmode)
		{
			enemydata[EnemyInField((int)MainManager.Enemies.EverLastingKing)].cantmove--;
		}
		enemybounce[0] = null;
	}
	private void DoNothing()
	{
		// Badge effects apply only if this member has not already done nothing. didnothing is set
		// afterwards either way, so a second Do Nothing just ends the turn.
		if (!MainManager.instance.playerdata[currentturn].didnothing)
		{
			int tp = MainManager.BadgeHowManyEquipped((int)BadgeList.Badges.Lonely, MainManager.instance.playerdata[currentturn].trueid);
			int heal = MainManager.BadgeHowManyEquipped((int)BadgeList.Badges.LonelyHP, MainManager.instance.playerdata[currentturn].trueid);
			bool played = false;
			bool shield = MainManager.BadgeIsEquipped((int)BadgeList.Badges.LonelyDef, MainManager.instance.playerdata[currentturn].trueid);
			// Each Lonely badge adds 1 TP, clamped to maxtp. Each LonelyHP badge heals 2 hp, so 2
			// badges heal 4.
			if (tp > 0) //tp up
			{
				MainManager.instance.tp = Mathf.Clamp(MainManager.instance.tp + tp, 0, MainManager.instance.maxtp);
				MainManager.PlaySound("Heal2");
				MainManager.PlayParticle("MagicUp", MainManager.instance.playerdata[currentturn].battleentity.transform.position + new Vector3(0, 0.5f));
				played = true;
			}
			if (heal > 0) //hp Up
			{
				MainManager.instance.playerdata[currentturn].hp = Mathf.Clamp(MainManager.instance.playerdata[currentturn].hp + (heal * 2), 0, MainManager.instance.playerdata[currentturn].maxhp);
				// Only the first effect that triggers plays its sound; the later ones play only
				// their particle or animation.
				if (!played)
				{
					MainManager.PlaySound("Heal");
				}
				MainManager.PlayParticle("Heal", MainManager.instance.playerdata[currentturn].battleentity.transform.position + new Vector3(0, 0.5f));
				played = true;
			}
			if (shield)
			{
				if (!played)
				{
					MainManager.PlaySound("StatUp");
				}
				StartCoroutine(StatEffect(MainManager.instance.playerdata[currentturn].battleentity, 1)); //defense buff
				// DefenseUp is set, with the LonelyDef badge count, only if the member does not
				// already have it.
				if (MainManager.HasCondition(MainManager.BattleCondition.DefenseUp, MainManager.instance.playerdata[currentturn]) == -1) //guard up!
				{
					MainManager.SetCondition(MainManager.BattleCondition.DefenseUp, MainManager.instance.playerdata[currentturn], MainManager.BadgeHowManyEquipped((int)BadgeList.Badges.LonelyDef, MainManager.instance.playerdata[currentturn].trueid));
				}
			}
		}
		MainManager.instance.playerdata[currentturn].didnothing = true;
		EndPlayerTurn();
		CancelList();
	}
	/// <summary>
	/// Shows the strategy list again and clears the help box.
	/// </summary>
	private void ReloadStrategy() //Do this to refresh your options
    {
		currentaction = Pick.StrategyList;
		helpboxid = -1;
		MainManager.SetUpList(9, true, false); //strategies					
		MainManager.ShowItemList(9, MainManager.defaultlistpos, true, false);
		UpdateText();
	}
	/// <summary>
	/// Returns the index of the first living member whose hp equals the highest hp, so a tie goes
	/// to the lowest index. Returns -1 when nobody is alive.
	/// </summary>
	private int GetPlayerWithMostHP()
    {
		List<int> smallabb = new List<int>();
		for(int i =0; i < MainManager.instance.playerdata.Length; i++)
        {
            if (MainManager.instance.playerdata[i].hp > 0)
            {
				smallabb.Add(MainManager.instance.playerdata[i].hp);
			}
		}
		if (smallabb != null && smallabb.Count > 0)
		{
			int[] hp = smallabb.OrderByDescending(a => a).ToArray(); //from highest to lowest
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if (hp[0] == MainManager.instance.playerdata[i].hp)
				{
					return i;
				}
			}
		}
		return -1;
    }
	private IEnumerator TryFlee()
	{
		action = true;
		// The constant 250 is passed to DoCommand with SequentialKeys. The key count is 3 with
		// SprintEye and 6 without.
		const int chance = 250;
		commandsuccess = false;
		MainManager.instance.showmoney = 99999999;
		MainManager.instance.camtargetpos = new Vector3(-4.5f, 0, 2.5f);
		MainManager.instance.camspeed = 0.075f;
		// Ten coin rigidbodies are made once, parked at (0,999) and kinematic. They are reused for
		// every coin that drops.
		Rigidbody[] money = new Rigidbody[10];
		for (int i = 0; i < money.Length; i++)
		{
			money[i] = new GameObject().AddComponent<Rigidbody>();
			money[i].gameObject.AddComponent<SpriteRenderer>().sprite = MainManager.itemsprites[(int)MainManager.ItemType.Coin, 6];
			money[i].transform.position = new Vector3(0, 999);
			money[i].isKinematic = true;
		}
		MainManager.PlaySound("FlipNoise");
		for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			if (!IsStopped(MainManager.instance.playerdata[i], true))
			{
				MainManager.instance.playerdata[i].battleentity.anim.speed = 2;
				MainManager.instance.playerdata[i].battleentity.overrridejump = true;
				MainManager.instance.playerdata[i].battleentity.Jump();
				MainManager.instance.playerdata[i].battleentity.flip = false;
				MainManager.instance.playerdata[i].battleentity.overrideanim = true;
				MainManager.instance.playerdata[i].battleentity.animstate = (int)EntityControl.Anim.Crouch;
			}
		}
		yield return new WaitForSeconds(0.4f);
		StartCoroutine(DoCommand(chance, ActionCommands.SequentialKeys, new float[] { MainManager.BadgeIsEquipped((int)BadgeList.Badges.SprintEye) ? 3 : 6 }));
		// end
		float time = 0;
		int moneyindex = 0;
		bool secure = MainManager.BadgeIsEquipped((int)BadgeList.Badges.CoinPocket);
		while (doingaction)
		{
			// While the command runs, and unless CoinPocket is equipped or flags[162] is set, one
			// coin drops from a random member each time time reaches Clamp(30 - estimatedexp, 3,
			// neededexp) frame units. With estimatedexp 10 and neededexp of 20 or more, that is
			// every 20. Each drop costs 1 money and moves to the next pooled coin in turn.
			if (!secure && !MainManager.instance.flags[162] && time >= Mathf.Clamp(30 - estimatedexp, 3, MainManager.instance.neededexp) && MainManager.instance.money > 0)
			{
				money[moneyindex].transform.position = MainManager.instance.playerdata[UnityEngine.Random.Range(0, MainManager.instance.playerdata.Length)].battleentity.transform.position;
				money[moneyindex].isKinematic = false;
				money[moneyindex].velocity = MainManager.RandomItemBounce(4, defaultshaketime);
				moneyindex++;
				if (moneyindex >= money.Length)
				{
					moneyindex = 0;
				}
				MainManager.instance.money--;
				time = 0;
			}
			else
			{
				time += MainManager.TieFramerate(1);
			}
			yield return null;
		}
		// On success, living members hop and then slide to x -20 without gravity. te keeps the
		// last member moved, and only its forcemove is waited on. Then the Fled counter goes up by
		// 1 and the return to the overworld starts.
		if (commandsuccess)
		{
			MainManager.battleresult = false;
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if (!IsStopped(MainManager.instance.playerdata[i]))
				{
					MainManager.instance.playerdata[i].battleentity.Jump();
				}
			}
			yield return new WaitForSeconds(0.45f);
			int te = 0;
			MainManager.PlaySound("Flee");
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if (!IsStopped(MainManager.instance.playerdata[i], true))
				{
					MainManager.instance.playerdata[i].battleentity.transform.position = new Vector3(MainManager.instance.playerdata[i].battleentity.transform.position.x,0,MainManager.instance.playerdata[i].battleentity.transform.position.z);
					MainManager.instance.playerdata[i].battleentity.rigid.useGravity = false;
					MainManager.instance.playerdata[i].battleentity.MoveTowards(new Vector3(-20, 0, 0), 5);
					te = i;
				}
			}
			while (MainManager.instance.playerdata[te].battleentity.forcemove)
			{
				yield return null;
			}
			MainManager.instance.flagvar[(int)MainManager.FlagVarIndex.Fled]++;
			StartCoroutine(ReturnToOverworld(true));
		}
		else
		{
			// On failure, members fall back. Only te, the last member that was changed, is waited
			// on to land.
			MainManager.PlaySound("Fail");
			int te = 0;
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if (!IsStopped(MainManager.instance.playerdata[i]))
				{
					MainManager.instance.playerdata[i].battleentity.anim.speed = 1;
					MainManager.instance.playerdata[i].battleentity.overrideanimspeed = false;
					MainManager.instance.playerdata[i].battleentity.Jump();
					MainManager.instance.playerdata[i].battleentity.animstate = (int)EntityControl.Anim.FallBack;
					te = i;
				}
			}
			yield return EventControl.tenthsec;
			while (!MainManager.instance.playerdata[te].battleentity.onground)
			{
				yield return null;
			}
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if (!IsStopped(MainManager.instance.playerdata[i], true))
				{
					MainManager.DeathSmoke(MainManager.instance.playerdata[i].battleentity.transform.position);
					MainManager.instance.playerdata[i].battleentity.animstate = (int)EntityControl.Anim.Fainted;
					MainManager.instance.playerdata[i].entity.PlaySound("Drop");
				}
			}
			// Unless flags[162] is set, up to all ten pooled coins drop, one per frame, each
			// costing 1 money while money lasts.
			if (!MainManager.instance.flags[162])
			{
				for (int i = 0; i < money.Length; i++)
				{
					if (MainManager.instance.money > 0)
					{
						money[i].transform.position = MainManager.instance.playerdata[UnityEngine.Random.Range(0, MainManager.instance.playerdata.Length)].battleentity.transform.position;
						money[i].isKinematic = false;
						money[i].velocity = MainManager.RandomItemBounce(4, defaultshaketime);
						MainManager.instance.money--;
						yield return null;
					}
				}
			}
			yield return new WaitForSeconds(0.85f);
			SetDefaultCamera();
			for (int i = 0; i < MainManager.instance.playerdata.Length; i++)
			{
				if (!IsStopped(MainManager.instance.playerdata[i], true))
				{
					MainManager.instance.playerdata[i].battleentity.overrridejump = false;
					MainManager.instance.playerdata[i].battleentity.overrideanim = false;
					MainManager.instance.playerdata[i].battleentity.flip = true;
					// Members other than the current one that could still act get cantmove set to
					// 1. The turn then ends.
					if (MainManager.instance.playerdata[i].cantmove < 1 && i != currentturn)
					{
						MainManager.instance.playerdata[i].cantmove = 1;
					}
				}
			}
			yield return null;
			UpdateAnim();
			MainManager.instance.showmoney = -1;
			yield return EventControl.halfsec;
			EndPlayerTurn();
			action = false;
		}
		// The pooled coins are destroyed at the end of both paths; on success this happens right
		// after ReturnToOverworld has started.
		for (int i = 0; i < money.Length; i++)
		{
			Destroy(money[i].gameObject);
		}
	}
	//other stuff
	private Transform TempCrosshair(MainManager.BattleData target, bool groundpos)
	{
		// The marker sits 1 unit above the target's position when groundpos is set, or at
		// CenterPos otherwise. It is parented to battlemap and spins about z at 7.5. The caller
		// gets its transform and must destroy it.
		SpriteRenderer ss = MainManager.NewSpriteObject(groundpos ? (target.battleentity.transform.position + Vector3.up) : CenterPos(target, true), battlemap.transform, MainManager.guisprites[93]);
		ss.material = MainManager.spritedefaultunity;
		ss.gameObject.AddComponent<SpinAround>().itself = new Vector3(0, 0, 7.5f);
		ss.gameObject.layer = 15;
		return ss.transform;
	}
}

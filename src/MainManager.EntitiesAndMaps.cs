/*
 * Static helpers that reset and reposition scene entities, rebuild the player party and the loaded
 * map, run timed visual and audio effects as coroutines, and prepare dialogue text for display.
 * LoadMap tears down the current map, its temporary followers and every "MapObj"-tagged object,
 * instantiates the map prefab for the id, and calls SetPlayers only when player is null, which
 * chains party members into a follow line. The text helpers expand pipe-delimited commands and
 * then wrap lines by summing measured glyph widths against a width budget. Almost everything reads
 * or writes the static instance, so instance, and map for reloads, must already be set.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class MainManager : MonoBehaviour {

	/// <summary>
	/// Party entities take their animid from playerdata. Unless onlyplayer is set, every
	/// EntityControl in the scene also has its cached previous id, state and emoticon cooldown
	/// cleared. With refreshmap, NPC disguises are removed and physics is turned back on for some
	/// object types.
	/// </summary>
	public static void RefreshEntities(bool forceanim = false, bool refreshmap = false, bool onlyplayer = false) {
		for (int i = 0; i < instance.playerdata.Length; i++) {
			if (instance.playerdata[i].entity != null) {
				instance.playerdata[i].entity.hitwall = false;
				instance.playerdata[i].entity.animid = instance.playerdata[i].animid;
				if (forceanim) {
					ForceAnim(instance.playerdata[i].entity);
				}
			}
		}
		if (!onlyplayer) {
			EntityControl[] es = FindObjectsOfType<EntityControl>();
			for (int i = 0; i < es.Length; i++)
			{
				es[i].oldid = -1;
				es[i].oldstate = -1;
				es[i].emoticoncooldown = 0f;
				es[i].hitwall = false;
				// For raised entities, oldfly is set to the opposite of flyinganim, so the stored
				// value never matches the current one.
				if (es[i].height > 0.1f)
				{
					es[i].oldfly = !es[i].flyinganim;
				}
				// In effect, UpdateItem runs for every item entity whatever inevent is, and
				// non-item entities pass through.
				if (!es[i].item && !instance.inevent) { }
				else if (es[i].item)
				{
					es[i].UpdateItem();
				}
				if (forceanim)
				{
					ForceAnim(es[i]);
				}
				if (refreshmap && es[i].npcdata != null)
				{
					es[i].npcdata.disguisecooldown = -1;
					if (es[i].npcdata.disguiseobj != null)
					{
						es[i].npcdata.disguiseobj.gameObject.SetActive(false);
						es[i].sprite.enabled = true;
					}
					if (es[i].npcdata.entitytype == NPCControl.NPCType.Object) {
						// && binds tighter than ||, so this reads as (Dropplet and (data[2] == 0
						// or not hit)) or PushRock.
						if (es[i].npcdata.objecttype == NPCControl.ObjectTypes.Dropplet && (es[i].npcdata.data[2] == 0 || !es[i].npcdata.hit) || es[i].npcdata.objecttype == NPCControl.ObjectTypes.PushRock) {
							if (es[i].rigid != null) {
								es[i].rigid.useGravity = true;
								es[i].rigid.isKinematic = false;
								if (es[i].npcdata.objecttype == NPCControl.ObjectTypes.Dropplet) {
									es[i].onground = false;
									es[i].rigid.velocity = Vector3.zero;
									// A droplet is put back under the map only if it started
									// there.
									if (es[i].originalmap == map.transform) {
										es[i].transform.parent = map.transform;
									}
								}
								continue;
							}
						}
						else if (es[i].npcdata.objecttype == NPCControl.ObjectTypes.Geizer && es[i].npcdata.hit && es[i].npcdata.internaltransform != null && es[i].npcdata.internaltransform.Length > 0) {
							// A Geizer that has already been hit restarts the particle system
							// under its fourth internal transform.
							es[i].npcdata.internaltransform[3].GetComponentInChildren<ParticleSystem>().Play();
						}
					}
				}
			}
			// Removes the stored trail points from every TrailRenderer in the scene.
			if (refreshmap && map != null) {
				TrailRenderer[] ts = FindObjectsOfType<TrailRenderer>();
				for (int i = 0; i < ts.Length; i++) {
					ts[i].Clear();
				}
			}
		}
	}

	/// <summary>
	/// Works as a pair: call it with true to record each entity's position, then with false to move
	/// them back. On restore, entities whose animid is -1 get a frozen, gravity-free rigidbody.
	/// </summary>
	public static void SetEntityLastPos(bool setit) {
		EntityControl[] es = FindObjectsOfType<EntityControl>();
		for (int i = 0; i < es.Length; i++) {
			if (setit) {
				es[i].lastpos = es[i].transform.position;
			} else {
				es[i].transform.position = es[i].lastpos;
				if (es[i].animid == -1) {
					es[i].rigid.useGravity = false;
					es[i].rigid.isKinematic = true;
				}
			}
		}
	}

	/// <summary>
	/// Avoids the square root, so thresholds must be squared as well: a 3-unit radius compares
	/// against 9.
	/// </summary>
	public static float GetSqrDistance(Vector3 a, Vector3 b) {
		return (a - b).sqrMagnitude * 1;
	}

	/// <summary>
	/// With ignorey, both points are flattened to y = 0. For (0,5,0) and (3,0,4) the result is 25
	/// instead of 50.
	/// </summary>
	public static float GetSqrDistance(Vector3 a, Vector3 b, bool ignorey) {
		if (!ignorey) {
			return GetSqrDistance(a,b);
		}
		return GetSqrDistance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
	}
	
	public static float GetDistance(Vector3 a, Vector3 b) {
		return (a - b).magnitude * 1;
	}

	public static float GetDistance(Vector2 a, Vector2 b) {
		return (a - b).magnitude * 1;
	}

	public static float GetDistance(Vector3 a, Vector3 b, bool ignoreY) {
		if (!ignoreY) {
			return GetDistance(a,b);
		}
		return GetDistance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
	}

	/// <summary>
	/// Returns the absolute difference: a = 2, b = 5 swaps to 5 and 2 and returns 3.
	/// </summary>
	public static float GetDistance (float a, float b) {
		if (b > a) {
			float t = a;
			a = b;
			b = t;
		}
		return Mathf.Abs(a-b);
	}

	public static float LoopValue(float value, float min, float max) {
		return LoopValue(value, min, max, false);
	}

	/// <summary>
	/// Wraps by adding max until value reaches min, then takes the modulo when it is above max.
	/// With min 0 and max 360, -30 becomes 330 and 400 becomes 40. A value exactly equal to max
	/// stays as it is. floor rounds toward negative infinity.
	/// </summary>
	public static float LoopValue(float value, float min, float max, bool floor) {
		while (value < min) {
			value += max;
		}
		if (value > max) {
			value %= max;
		}
		if (floor) {
			value = Mathf.FloorToInt(value);
		}
		return value;
	}

	/// <summary>
	/// These overloads default the rotation to (-90, 0, 0) and the lifetime to 5 seconds.
	/// </summary>
	public static GameObject PlayParticle(string name, string sound, Vector3 position) {
		return PlayParticle(name, sound, position, new Vector3(-90, 0), 5);
	}

	public static GameObject PlayParticle(string name, Vector3 position, float time) {
		return PlayParticle(name, null, position, new Vector3(-90, 0), time);
	}

	public static GameObject PlayParticle(string name, Vector3 position) {
		return PlayParticle(name, null, position, new Vector3(-90, 0), 5);
	}

	public static GameObject PlayParticle(string name, string sound, Vector3 position, Vector3 angle, float alivetime) {
		return PlayParticle(name, sound, position, angle, alivetime, defaultpartqueue);
	}

	/// <summary>
	/// Loads the prefab by name from the Particles resource folder and plays the sound first, if
	/// one is given. Reading Renderer.material gives this object its own material copy, so the
	/// render queue change affects only this instance. With alivetime at zero or below, the object
	/// is never destroyed here.
	/// </summary>
	public static GameObject PlayParticle(string name, string sound, Vector3 position, Vector3 angle, float alivetime, int rendersort) {
		if (sound != null) {
			PlaySound(sound);
		}
		GameObject s = Instantiate(Resources.Load("Prefabs/Particles/"+name), position, Quaternion.Euler(angle)) as GameObject;
		Renderer r = s.GetComponent<Renderer>();
		if (r != null) {
			r.material.renderQueue = rendersort;
		}
		if (alivetime > 0)
			Destroy(s, alivetime);
		return s;
	}



    public static Color RainbowColor(int variant)
    {
        return RainbowColor(variant, defaultcolorspeed, 0, 1, 1);
    }

    public static Color RainbowColor(int variant, float colorspeed)
    {
        return RainbowColor(variant, colorspeed, 0, 1, 1);
    }

    /// <summary>
    /// Each channel is a sine of time plus variant, with the channels phase-shifted by 20 and 60.
    /// Doubling the sine saturates it: with the default 0 to 1 clamp, any sine above 0.5 gives full
    /// intensity and negative values give zero.
    /// </summary>
    public static Color RainbowColor(int variant,float colorspeed, float min, float limit, float alpha)
    {
        return new Color(Mathf.Clamp(Mathf.Sin((Time.time + variant + 20) * colorspeed) * 2, min, limit), Mathf.Clamp(Mathf.Sin((Time.time + variant) * colorspeed) * 2, min, limit), Mathf.Clamp(Mathf.Sin((Time.time + variant + 60) * colorspeed) * 2, min, limit), alpha);
    }

    /// <summary>
    /// Euclidean length of the RGB channels with alpha ignored. White gives about 1.732.
    /// </summary>
    public static float ColorMagnitude(Color color)
    {
        return new Vector3(color.r, color.g, color.b).magnitude;
    }

    /// <summary>
    /// Lerps the volume from its starting value toward target, advancing timer by framestep each
    /// frame. With percent, volume is a fraction of the current level, so 0.8 with 0.01 targets
    /// 0.008. The loop runs until frametime + 1, and Mathf.Lerp clamps t, so the last steps hold at
    /// target.
    /// </summary>
    private static IEnumerator LowerVolume(int musicid, float volume, float frametime, bool percent)
    {
        float vol = MainManager.music[musicid].volume;
        float target;
        if (percent)
            target = vol * volume;
        else target = volume;
        float timer = 0;
        do
        {
            MainManager.music[musicid].volume = Mathf.Lerp(vol, target, timer / frametime);
            timer += framestep;
            yield return null;
        } while (timer < frametime + 1);
    }

    /// <summary>
    /// Reads the LevelData rows as comma-separated fields and applies every row whose first field
    /// equals partylevel. Field 1 picks the kind: 0 shows a player and skill entry, 1 gives a stat
    /// bonus, 2 raises TP or BP, and 3 raises maxitems. Each applied row waits half a second and
    /// may show a box that must close before the next row. Afterwards ApplyStatBonus runs and
    /// flagvar[2] becomes 1, which others can poll.
    /// </summary>
    public static IEnumerator LevelUpMessage() { 
    	string[] ld = Resources.Load<TextAsset>("Data/LevelData").ToString().Split('\n');
		// This flag is shared across the matching rows, and only type 0 and type 1 rows change it.
		bool canmessage = true;
		for (int i = 0; i < ld.Length; i++) {
			string[] t = ld[i].Split(',');
			if (Convert.ToInt32(t[0]) == instance.partylevel) {
				yield return new WaitForSeconds(0.5f);
				int type = Convert.ToInt32(t[1]);
				// For example, a type 2 row shows menutext[143].
				int messageindex = 141 + type;
				if (type == 0) {
					int playerid = Convert.ToInt32(t[2]);
					if (HasPlayer(playerid)) {
						instance.flagstring[0] = menutext[playerid + 46];
						instance.flagstring[1] = skilldata[Convert.ToInt32(t[3]),0];
					} else {
						canmessage = false;
					}
				} else if (type == 1) {
					int playerid = Convert.ToInt32(t[2]);
					instance.flagstring[0] = menutext[playerid + 46];
					// The amount text comes straight from field 4, so a row with 2 reads "2 "
					// followed by the stat name.
					instance.flagstring[1] = t[4] + " ";
					switch (Convert.ToInt32(t[3])) {
					case 0:
						instance.flagstring[1] += menutext[16];
						// The bonus is applied even if HasPlayer fails; canmessage only suppresses
						// the message.
						AddStatBonus(StatBonus.Attack, Convert.ToInt32(t[4]), Convert.ToInt32(t[2]));
						break;
					case 1:
						instance.flagstring[1] += menutext[17];
						AddStatBonus(StatBonus.Defense, Convert.ToInt32(t[4]), Convert.ToInt32(t[2]));
						break;
					case 2:
						instance.flagstring[1] += menutext[14];
						AddStatBonus(StatBonus.HP, Convert.ToInt32(t[4]), Convert.ToInt32(t[2]));
						break;
					}
					canmessage = HasPlayer(playerid);
				} else if (type == 2) {
					int a = Convert.ToInt32(t[3]);
					if (Convert.ToInt32(t[2]) == 0) {
						instance.flagstring[0] = a + " " + menutext[15];
						instance.tp += a;
						instance.maxtp += a;
						// An amount of 3 adds one bonus entry of 3, while any other amount adds
						// that many entries of 1; 2 adds two entries.
						if (a == 3) {
							AddStatBonus(StatBonus.TP, a, -1);
						} else {
							for (int c = 0; c < a; c++) {
								AddStatBonus(StatBonus.TP, 1, -1);
							}
						}
						
					} else {
						instance.flagstring[0] = a + " " + menutext[19];
						instance.bp += a;
						instance.maxbp += a;
						AddStatBonus(StatBonus.MP, a, -1);
					}
				} else if (type == 3) {
					// Field 2 is both displayed and added to the capacity, and flagstring[1] then
					// holds the new total.
					instance.flagstring[0] = t[2];
					instance.maxitems += Convert.ToInt32(t[2]);
					instance.flagstring[1] = instance.maxitems.ToString();
				}
				if (canmessage) {
					instance.StartCoroutine(SetText("|boxstyle,4||spd,0||halfline||center|" + menutext[messageindex], true, Vector3.zero, null, null));
					// Holds the coroutine until the dialogue box closes, then waits one more
					// frame.
					while (instance.message) {
						yield return null;
					}
					yield return null;
				}
			}
		}
		ApplyStatBonus();
		yield return null;
		instance.flagvar[2] = 1;
    }

	/// <summary>
	/// When positions are given, the current party objects are destroyed before they are rebuilt,
	/// and each new entity is moved to newentitypos[i]. The array needs at least one entry per
	/// playerdata slot. With null, SetPlayers runs without destroying anything first.
	/// </summary>
	public static void SetPlayers(Vector3[] newentitypos) {
		if (newentitypos != null) {
			for (int i = 0; i < instance.playerdata.Length; i++) {
				if (instance.playerdata[i].entity != null) {
					Destroy(instance.playerdata[i].entity.gameObject);
				}
			}
		}
		SetPlayers();
		if (newentitypos != null) {
			for (int i = 0; i < instance.playerdata.Length; i++) {
				if (instance.playerdata[i].entity != null) {
					instance.playerdata[i].entity.transform.position = newentitypos[i];
				}
			}
		}
	}

	/// <summary>
	/// Creates one entity per playerdata slot and resets its condition list. The first entity gets
	/// PlayerControl, the camera target and the "Player" tag. Each later entity follows the one
	/// before it, taking a z offset of i * 0.1, layer 9 and the "PFollower" tag, and becomes that
	/// entity's followedby. With three members, 1 follows 0 at 0.1 and 2 follows 1 at 0.2.
	/// </summary>
	public static void SetPlayers() {
		EntityControl first = null;
		for (int i = 0; i < instance.playerdata.Length; i++) {
			instance.playerdata[i].entity = EntityControl.CreateNewEntity("Player " + i);
			instance.playerdata[i].entity.animid = instance.playerdata[i].animid;
			instance.playerdata[i].entity.alwaysactive = true;
			instance.playerdata[i].condition = new List<int[]>();
			if (first == null) {
				instance.playerdata[i].entity.gameObject.AddComponent<PlayerControl>();
				first = instance.playerdata[i].entity;
				instance.camtarget = instance.playerdata[i].entity.transform;
				instance.playerdata[i].entity.tag = "Player";
			} else if (first != null) {
				EntityControl e = first;
				instance.playerdata[i].entity.following = e;
				instance.playerdata[i].entity.followoffset = i * 0.1f;
				instance.playerdata[i].entity.gameObject.layer = 9;
				instance.playerdata[i].entity.transform.position = new Vector3(instance.playerdata[i].entity.transform.position.x, instance.playerdata[i].entity.transform.position.y, instance.playerdata[i].entity.transform.position.z + instance.playerdata[i].entity.followoffset);
				instance.playerdata[i].entity.tag = "PFollower";
				instance.playerdata[i].entity.mainparty = true;
				// Moving first along makes the party a chain rather than everyone following the
				// leader.
				first = instance.playerdata[i].entity;
				instance.playerdata[i-1].entity.followedby = instance.playerdata[i].entity.transform;
			}
		}
	}

	/// <summary>
	/// The result keeps playerdata order and can contain null entries.
	/// </summary>
	public static EntityControl[] GetPartyEntities() {
		List<EntityControl> e = new List<EntityControl>();
		for (int i = 0; i < instance.playerdata.Length; i++) {
			e.Add(instance.playerdata[i].entity);
		}
		return e.ToArray();
	}

	/// <summary>
	/// With idorder, the array is built from GetEntity(-4), (-5) and (-6) with nulls dropped, so it
	/// may hold fewer than three entries.
	/// </summary>
	public static EntityControl[] GetPartyEntities(bool idorder) {
		if (!idorder) {
			return GetPartyEntities();
		} else {
			List<EntityControl> e = new List<EntityControl>();
			EntityControl[] es = new EntityControl[] { GetEntity(-4), GetEntity(-5), GetEntity(-6) };
			for (int i = 0; i < es.Length; i++) {
				if (es[i] != null) {
					e.Add(es[i]);
				}
			}
			return e.ToArray();
		}
	}

	/// <summary>
	/// Shows a chapter title card. A background fades in, music 0 sinks to 1% of its level over 100
	/// steps, and the jingle "ch" + (chapterid + 2) plays. The title uses number chapterid + 2 and
	/// subtitle menutext[176 + chapterid]; chapterid 0 gives "ch2", number 2 and menutext[176]. The
	/// text's fwait of 95% of the clip length keeps the message open. After that the volume and
	/// background are restored and chaptername is cleared.
	/// </summary>
	public static IEnumerator ChapterName(int chapterid) {
		SpriteRenderer dm = null;
		SpriteRenderer back = NewUIObject("back", GUICamera.transform, new Vector3(0, 0.5f, 10), Vector3.one * 1.2f, Resources.LoadAll<Sprite>("Sprites/GUI/textbox")[12], -1).GetComponent<SpriteRenderer>();
		back.color = Color.clear;
		// Captured before lowering so the original level can be restored later.
		float vol = MainManager.music[0].volume;
		instance.StartCoroutine(LowerVolume(0,0.01f,100,true));
		// Ids below 5 get a white transition and white background; id 5 skips the transitions and
		// fades the background to black.
		if (chapterid < 5) {
			PlayTransition(0,-5,0.01f,new Color(1,1,1,0.5f));
			yield return null;
			dm = GetTransitionSprite();
			while (dm.color.a < 0.35f) {
				yield return null;
			}
		}
		AudioSource music = PlaySound("ch" + (chapterid+2));
		music.volume = musicvolume;
		Coroutine color = instance.StartCoroutine(GradualColor(back, chapterid == 5 ? Color.black : Color.white, 200, true));
		string chaptername = MainManager.menutext[173] + " " + (chapterid + 2);
		instance.StartCoroutine(SetText("|setbreak,9999,true||boxstyle,-1||size,1.3||spd,0||font,2||rainbow|"+chaptername+"|rainbow||line||halfline||font,0||size,1||dropshadow,0.075,-0.075|" + (chapterid < 5 ? "|color,4|" : "|color,0|") + "|fadeletter|              " + MainManager.menutext[176 + chapterid] + "|fwait," + (music.clip.length * 0.95f) + "|", true, new Vector3(-5, -2.75f, 10), null, null));
		yield return null;
		instance.blinker.transform.localPosition = new Vector3(0, -6, 0.5f);
		while (instance.message) {
            yield return null;
		}
		// The fade-in coroutine is stopped so it does not keep writing the color while the
		// fade-out runs.
		instance.StopCoroutine(color);
		instance.StartCoroutine(LowerVolume(0,vol,30,false));
		instance.StartCoroutine(GradualColor(back, Color.clear, 15, true));
		Destroy(back.gameObject, 1);
		if (chapterid < 5) {
			PlayTransition(1, 0, 0.025f, Color.black);
			yield return null;
			dm = GetTransitionSprite();
			while (dm.color.a > 0.05f) {
				yield return null;
			}
		}
		MainManager.chaptername = null;
	}

	/// <summary>
	/// Converts a per-frame amount at 60 fps to this frame's share: at 30 fps a value of 1 becomes
	/// about 2.
	/// </summary>
	public static float TieFramerate(float value = 1) {
		return value * Time.smoothDeltaTime * 60;
	}

	/// <summary>
	/// Each frame the offset is applied to the captured start position, so the offsets never add
	/// up. The position is left offset at the end unless returntostart is set.
	/// </summary>
	public static IEnumerator ShakeObject(Transform obj, Vector3 shake, float frametime, bool returntostart = false) {
		Vector3 r = obj.position;
		float timer = 0;
		do {
			obj.position = r + RandomVector(shake);
			timer += TieFramerate(1);
			yield return null;
		} while (timer < frametime + 1);
		if (returntostart) {
			obj.position = r;
		}
	}

	/// <summary>
	/// Destroying the party and clearing player makes LoadMap(id) rebuild the party through
	/// SetPlayers.
	/// </summary>
	public static void LoadMap(int id, bool recreateplayers) {
		if (recreateplayers) {
			for (int i = 0; i < instance.playerdata.Length; i++) {
				if (instance.playerdata[i].entity != null) {
					Destroy(instance.playerdata[i].entity.gameObject);
				}
			}
			player = null;
		}
		LoadMap(id);
	}

	/// <summary>
	/// Reloads the current map, relying on LoadMap(int) having named the map object after its id.
	/// </summary>
	public static void LoadMap() {
		LoadMap(Convert.ToInt32(map.name));
	}

	public static void LoadMap(int id) {
		instance.changecamspeed = false;
		instance.camanglespeed = 0.1f;
		instance.camanglechange = false;
		instance.flags[400] = false;
		if (map != null) {
			// Party entities are unparented first because destroying the map would also destroy
			// its children.
			for (int i = 0; i < instance.playerdata.Length; i++) {
				if (instance.playerdata[i].entity != null) {
					instance.playerdata[i].entity.transform.parent = null;
					if (i == instance.playerdata.Length - 1) {
						instance.playerdata[i].entity.followedby = null;
					}
				}
			}
			EntityControl[] es = map.tempfollowers.ToArray();
			if (es != null && es.Length > 0) {
				for (int i = 0; i < es.Length; i++) {
					if (es[i] != null) {
						Destroy(es[i].gameObject);
					}
				}
			}
			Destroy(map.gameObject);
			// Full collection and asset unloading are skipped while an event runs.
			if (!instance.inevent) {
				System.GC.Collect();
				Resources.UnloadUnusedAssets();
			}
			GameObject[] otherobjs = GameObject.FindGameObjectsWithTag("MapObj");
			for (int i = 0; i < otherobjs.Length; i++) {
				Destroy(otherobjs[i].gameObject);
			}
		}
		// Casting to Maps makes the string the enum member name, or the number itself if no member
		// has that value.
		GameObject m = Instantiate(Resources.Load("Prefabs/Maps/" + (Maps) id)) as GameObject;
		map = m.GetComponent<MapControl>();
		// The name holds the id so the parameterless LoadMap can reload this map.
		m.name = id.ToString();
		if (player == null) {
			SetPlayers();
		}
		for (int i = 0; i < instance.extrafollowers.Count; i++) {
			AddFollower(null, instance.extrafollowers[i]);
		}
		instance.ForceLoadSprites();
		// Stops and unloops the player's entity sound, so no sound carries over into the new map.
		if (player != null) {
			player.entity.sound.loop = false;
			player.entity.sound.Stop();
		}
	}

	/// <summary>
	/// Removes samiramusics entries whose first element is one of five listed tracks. Walking
	/// backward keeps the remaining indices valid as RemoveAt shifts later elements down.
	/// </summary>
	public static void FixSamira() {
		if (instance.samiramusics != null && instance.samiramusics.Count > 0) {
			int[][] i = instance.samiramusics.ToArray();
			for (int j = i.Length - 1; j >= 0; j--) {
				switch (((Musics)i[j][0])) {
				case Musics.Wind:
				case Musics.Water:
				case Musics.Title:
				case Musics.MachineHum:
				case Musics.Breathing:
					instance.samiramusics.RemoveAt(j);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Builds a tiled sprite box on layer 5 under GUICamera, set to the given size, color and sort
	/// order. With grow it starts at zero scale and gets DialogueAnim; otherwise it starts at full
	/// scale. The local position is set after parenting, so it is relative to the camera.
	/// </summary>
	public static Transform Create9Box(Vector3 position, Vector2 size, int type, int sortorder, Color color, bool grow) {
		Transform ui = new GameObject("9Box").transform;
		SpriteRenderer s = ui.gameObject.AddComponent<SpriteRenderer>();
		s.sprite = Resources.Load<Sprite>("Sprites/GUI/9Box/box" + type);
		s.gameObject.layer = 5;
		s.color = color;
		s.sortingOrder = sortorder;
		s.size = size;
		s.drawMode = SpriteDrawMode.Tiled;
		s.tileMode = SpriteTileMode.Adaptive;
		if (grow) {
			ui.transform.localScale = Vector3.zero;
			ui.gameObject.AddComponent<DialogueAnim>();
		} else {
			ui.transform.localScale = Vector3.one;
		}
		ui.transform.parent = GUICamera.transform;
		ui.transform.localEulerAngles = Vector3.zero;
		ui.transform.localPosition = position;
		return ui;
	}

	/// <summary>
	/// Waits on the supplied WaitForSeconds before setting the angle, so one instance can be shared
	/// by many calls.
	/// </summary>
	public static IEnumerator LateAngle(Transform obj, Vector3 angle, bool local, WaitForSeconds time) {
		yield return time;
		if (local) {
			obj.localEulerAngles = angle;
		} else {
			obj.eulerAngles = angle;
		}
	}

	/// <summary>
	/// Returns true when every indexed entry equals state; an empty values array gives true. For
	/// {t,f,t} with indices {0,2} and state true, the result is true.
	/// </summary>
	public static bool CheckAllBool(bool[] array, int[] values, bool state) {
		for (int i = 0; i < values.Length; i++) {
			if (array[values[i]] != state) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Uses the rendered width, twice the extents, minus 2 and scaled by size. A null letter falls
	/// back to spacing * size.
	/// </summary>
	private static float GetLetterOffset(TextMesh letter, float size) {
		if (letter == null) {
			return spacing * size;
		}
		return (letter.GetComponent<MeshRenderer>().bounds.extents.x * 2f + -2f) * size;
	}

	/// <summary>
	/// Negative ids map to -id - 1, so -1 gives 0 and -3 gives 2. Only a direct 2 is remapped to 1.
	/// </summary>
	public static int FontID(int id) {
		if (id < 0) {
			return Mathf.Abs(id + 1);
		}
		if (id == 2) {
			return 1;
		}
		return id;
	}

	public static void WaterSplash(Vector3 pos, Vector3 size) {
		GameObject ws = Instantiate(Resources.Load("Prefabs/Objects/WaterSplash"), pos, Quaternion.identity) as GameObject;
		ws.transform.localScale = size;
		Destroy(ws, 0.75f);
	}

	/// <summary>
	/// Spaces and glyphs missing from the font return spacing * size. The glyph must be requested
	/// into the font texture before GetCharacterInfo can report it. Advance 20 with fontSize 40 and
	/// size 1 gives (15 - 2) * 0.025 = 0.325.
	/// </summary>
	public static float GetLetterOffset(char letter, int fontid, float size) {
		if (letter == ' ') {
			return spacing * size;
		}
		fontid = FontID(fontid);
		CharacterInfo info = new CharacterInfo();
		fonts[fontid].RequestCharactersInTexture(letter+string.Empty);
		if (fonts[fontid].GetCharacterInfo(letter, out info)) {
			return (((info.advance * 0.75f) + -2f) * (size/fonts[fontid].fontSize));
		}
		return spacing * size;
	}

	/// <summary>
	/// Needs at least three entries, parsed with the current culture.
	/// </summary>
	public static Vector3 VectorFromString(string[] inputs) {
		return new Vector3(Convert.ToSingle(inputs[0]), Convert.ToSingle(inputs[1]), Convert.ToSingle(inputs[2]));
	}

	/// <summary>
	/// Drags a trail prefab through amt points from a to b so the trail draws the bolt. amt is at
	/// least 2. Interior points are jittered by variant while the endpoints stay exact. Each
	/// segment is given frametime / amt of the time budget.
	/// </summary>
	public static IEnumerator LightingBolt(Vector3 a, Vector3 b, int segments, float variant, Color color, float frametime, float lineduration) {
		GameObject lb = Instantiate(Resources.Load("Prefabs/Particles/LightingBolt"), a, Quaternion.identity) as GameObject;
		TrailRenderer rend = lb.GetComponent<TrailRenderer>();
		rend.material.color = color;
		Gradient grad = new Gradient();
		grad.colorKeys = new GradientColorKey[] { new GradientColorKey(color, 0), new GradientColorKey(color, 1)};
		rend.colorGradient = grad;
		rend.time = lineduration;
		int amt = Mathf.Clamp(segments, 2, segments);
		for (int i = 0; i < amt; i++) {
			Vector3 ptp = lb.transform.position;
			// With amt 5, the points sit at t = 0, 0.25, 0.5, 0.75 and 1.
			Vector3 pp = Vector3.Lerp(a, b, (float) i / (amt - 1));
			if (i > 0 && i < amt - 1) {
				pp += RandomVector(variant);
			}
			float time = frametime / (amt); float timer = 0;
			do {
				lb.transform.position = Vector3.Lerp(ptp, pp, time); timer += TieFramerate(1); yield return null;
			} while (timer < time + 1);
		}
		Destroy(lb, 1);
		yield return null;
	}

	/// <summary>
	/// Any command containing "line" must name a Commands member, or Enum.Parse throws. Shopline
	/// counts as a break only inside a list or when the first nearby NPC is a shop. Unpauseline
	/// counts only when no pause menu exists.
	/// </summary>
	private static bool ContainsLine(string command) {
		if (command.Contains("line")) {
			switch ((Commands)Enum.Parse(typeof(Commands), command, true)) {
				case Commands.Shopline:
					return (instance.inlist || (player != null && player.npc != null && player.npc.Count > 0 && player.npc.ToArray()[0].interacttype == NPCControl.Interaction.Shop));
				case Commands.Unpauseline:
					return (pausemenu == null);
				default:
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Expands |sstring,n| into flagstring[n] and |menu,n| into menutext[n]. A third menu field of
	/// 1 gives "B-Bee", 2 gives "BEE" and 3 gives "B-BEE" for "Bee"; any other value adds nothing.
	/// All other commands are copied unchanged.
	/// </summary>
	private static string ReplaceFunctions(string text) {
		string newtext = string.Empty;
		if (text != null) {
			for (int i = 0; i < text.Length; i++) {
				if (text[i] == '|') {
					string info = "|";
					for (int j = i + 1; j < text.Length; j++) {
						if (text[j] == '|') {
							break;
						}
						info += text[j];
					}
					if (info.Contains("sstring")) {
						newtext += instance.flagstring[Convert.ToInt32(info.Replace("|sstring,",string.Empty))];
					} else if (info.Contains("|menu")) {
						string[] newinfo = info.Replace("|",string.Empty).Split(new char[]{','});
						if (newinfo.Length == 2) {
							newtext += menutext[Convert.ToInt32(newinfo[1])];
						} else {
							newinfo[1] = menutext[Convert.ToInt32(newinfo[1])];
							switch (newinfo[2]) {
								case "1":
									newtext += newinfo[1][0] + "-" + newinfo[1];
									break;
								case "2":
									newtext += newinfo[1].ToUpper();
									break;
								case "3":
									newtext += newinfo[1][0] + "-" + newinfo[1].ToUpper();
									break;
							}
						}
					} else {
						newtext += info + "|";
					}
					// info includes the opening bar, so this lands on the closing bar and the
					// loop's i++ steps past it.
					i += info.Length;
				} else {
					newtext += text[i];
				}
			}
		}
		return newtext;
	}

	/// <summary>
	/// Returns the text unchanged when languageid is 3. Otherwise commands are expanded, existing
	/// newline characters are dropped, and words are measured and wrapped. In singlebreak mode the
	/// breaks become |line| commands.
	/// </summary>
	private static string OrganizeLines(string text, float maxoffset, float size, int fontid) {
		if (languageid == 3) {
			return text;
		}
		string newtext = string.Empty;
		string word = string.Empty;
		bool halfline = false;
		float x = 0;
		float wordsize = 0;
		text = ReplaceFunctions(text);
		for (int i = 0; i < text.Length; i++) {
			if (text[i] != '\n') {
				if (text[i] == '|') {
					string function = string.Empty;
					for (int j = i + 1; j < text.Length; j++) {
						if (text[j] == '|') {
							break;
						}
						function += text[j];
					}
					word = word + "|" + function + "|";
					bool ignorei = false;
					// These commands end the current word and start a fresh line: the word breaks
					// first if it overflows, then x resets.
					if (function.Contains("next") || function.Contains("blank") || ContainsLine(function)) {
						if (x + wordsize > maxoffset) {
							newtext += "\n";
							x = 0;
						}
						newtext += word;
						x = 0;
						word = string.Empty;
						wordsize = 0;
					} else if (function.Contains("button")) {
						// A button icon takes one lineheight, or two for multi-character key names
						// other than arrows. The pending word's measured width is discarded.
						x += lineheight;
						string temp = InputIOManager.InputIO.KeyboardString(Convert.ToInt32(function.Replace("button,", string.Empty)));
						if (temp.Length > 1 && !temp.Contains("Arrow")) {
							x += lineheight;
						}
						wordsize = 0;
					} else if (function.Contains("size")) {
						size = Convert.ToSingle(function.Split(new char[]{','})[1]);
					} else if (function.Contains("singlebreak")) {
						halfline = true;
						maxoffset = Convert.ToSingle(function.Split(new char[]{','})[1]);
					}
					if (!ignorei) {
						// Lands on the closing bar, and the loop increment moves past it.
						i += function.Length + 1;
					}
				} else if (text[i] != ' ') {
					word += text[i];
					// Letter widths are truncated to steps of 1/25 before being summed. For
					// example, an offset of 0.5 gives FloorToInt(12.5) = 12, and 12 / 25 = 0.48.
					wordsize += Mathf.FloorToInt(GetLetterOffset(text[i], fontid, size) * 25) / 25f * (halfline ? 0.975f : 1f);
				} else {
					// A space closes the word, and a word that would pass maxoffset starts a new
					// line.
					x += spacing * size;
					if (x + wordsize > maxoffset) {
						if (halfline) {
							newtext += "|line|";
						} else {
							newtext += "\n";
						}
						// After a break, x restarts at the word's width for non-Asian languages
						// other than 0, and in English only on englishbreakfix maps while a
						// message is showing. Otherwise it restarts at 0.
						x = ((languageid > 0 && !AsianLang()) || (languageid == 0 && map != null && map.englishbreakfix && instance.message)) ? wordsize : 0;
					} else {
						x += wordsize;
					}
					newtext += word + " ";
					word = string.Empty;
					wordsize = 0;
				}
			}
		}
		// The last word has no trailing space, so it gets the same overflow check here.
		if (wordsize + x > maxoffset) {
			newtext += "\n";
		}
		newtext += word;
		if (halfline) {
			// In halfline mode every break becomes |line|, and doubled commands are collapsed into
			// one.
			newtext = newtext.Replace("\n","|line|").Replace("|line||line|","|line|");
		}
		return newtext;
	}
}

/*
 * Static helpers on the game's central manager that act on shared state: the singleton `instance`,
 * the current `map`, the `player` and the party array `instance.playerdata`. Followers form a
 * chain of `followedby` links. GetLastFollowing finds the tail of that chain, AddFollower hangs a
 * new entity off it and records it in `map.tempfollowers`, and the TeleportFollowers overloads
 * snap party members back beside the player or the entity they follow. Visual effects run as
 * coroutines started on `instance`, such as glow-sphere waves and gradual scaling that advance by
 * TieFramerate each frame. The rest resets dialogue, flag and entity state after scripted events
 * and builds sprite objects.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class MainManager : MonoBehaviour {
	#region Math
	/// <summary>
	/// Gives 1 when the GetDistance result is 0 and falls linearly to 0; for example, a distance of
	/// 2 with multiplier .25 gives 0.5, and any distance of 4 or more clamps to 0.
	/// </summary>
	public static float GetDistance01(float start, float end, float multiplier) {
		return Mathf.Clamp01(1 - GetDistance(start, end) * multiplier);
	}
	/// <summary>
	/// Gives the fraction of the way from start to end; with start 0, end 10 and current 4, tt is
	/// 10, tn is 6 and the result is 0.4. The denominator is clamped to at least 0.001, so equal
	/// start and end do not divide by zero.
	/// </summary>
	public static float GetPercentage(float start, float end, float currentvalue) {
		float tt = end - start, tn = end - currentvalue;
		return 1 - (tn / Mathf.Clamp(tt, 0.001f, Mathf.Infinity));
	}
	#endregion

    #region Object Management

    /// <summary>
    /// Fires five flat, uncoloured spheres that grow over 20 frame units each, a quarter second
    /// apart.
    /// </summary>
    public static void ScreamWaves(Vector3 pos) {
		instance.StartCoroutine (Waves (pos, 5, 20, EventControl.quartersec, false, false, null));
	}
	/// <summary>
	/// Spawns `ammount` glow spheres at pos one after another. Each grows from zero to max, or
	/// shrinks from max to zero when invert is set, and GradualScale destroys it at the end.
	/// </summary>
	public static IEnumerator Waves(Vector3 pos, int ammount, float frametime, WaitForSeconds delay, bool invert, bool tridimentional, Color? color) {
		Transform s;
		GameObject sphere = Resources.Load<GameObject>("Prefabs/Objects/SphereGlowEffect");
		// The z axis stays at 1 unless tridimentional is set, so the default wave is a flat disc.
		Vector3 max = new Vector3 (50, 50, tridimentional ? 50 : 1);
		for (int i = 0; i < ammount; i++) {
			s = Instantiate (sphere, pos, Quaternion.identity).transform;
            s.localScale = invert ? max : Vector3.zero;
            if (color != null) {
                // Reading `material` gives this sphere its own material instance, so the tint does
                // not spread to other spheres.
                s.GetComponent<Renderer>().material.color = color.Value;
            }
            instance.StartCoroutine(GradualScale(s, invert ? Vector3.zero : max, frametime, true));
			// With a null delay, every sphere is spawned in the same frame.
			if (delay != null) {
				yield return delay;
			}
		}
	}
	/// <summary>
	/// `s` counts frame units and the lerp factor is s/frametime. Looping until s passes
	/// frametime+1 means the last step uses a factor of at least 1, which Vector3.Lerp clamps, so
	/// the object lands exactly on target before any destroy.
	/// </summary>
	public static IEnumerator GradualScale(Transform obj, Vector3 target, float frametime, bool destroy) {
		float s = 0;
        Vector3 ss = obj.localScale;
		do {
			obj.localScale = Vector3.Lerp (ss, target, s / frametime);
			s += TieFramerate (1);
			yield return null;
		} while (s < frametime + 1);
		if (destroy) {
			Destroy (obj.gameObject);
		}
	}
	/// <summary>
	/// Starts the full SetText overload as its own coroutine and yields only one frame, so a caller
	/// that yields on this does not wait for the text to finish. This version passes no break value
	/// and no skipping, at a given position.
	/// </summary>
	public static IEnumerator SetText(string text, Vector3 position, Transform parent) {
		instance.StartCoroutine (SetText (text, 0, null, false, false, position, Vector3.zero, Vector2.one, parent, null));
		yield return null;
	}
	/// <summary>
	/// Same fire-and-forget wrapper, but skippable, using `messagebreak` and tied to the calling
	/// NPC.
	/// </summary>
	public static IEnumerator SetText(string text, Transform parent, NPCControl caller) {
		instance.StartCoroutine (SetText (text, 0, messagebreak, true, false, Vector3.zero, Vector3.zero, Vector2.one, parent, caller));
		yield return null;
	}
	public static IEnumerator SetText(string text, bool canskip = true, Vector3 position = default, Transform parent = null, NPCControl caller = null) {
		// Unskippable text gets a null break value in place of `messagebreak`.
		float? ll = messagebreak;
        if (!canskip) {
			ll = null;
		}
		instance.StartCoroutine (SetText (text, 0, ll, canskip, false, position, Vector3.zero, Vector2.one, parent, caller));
		yield return null;
	}
	/// <summary>
	/// Runs the inn sequence without changing the camera limits.
	/// </summary>
	public static IEnumerator InnSleep(NPCControl caller, Vector3? position, bool changemusic, bool nofadeout) {
		instance.StartCoroutine (InnSleep (caller, position, changemusic, nofadeout, null, null));
        yield return null;
	}
	/// <summary>
	/// Hides money and plays the "Inn" sound on channel 5. It fades to black, optionally moves the
	/// player and party, waits for the jingle to end, fades back in, heals and restores the earlier
	/// music track.
	/// </summary>
	public static IEnumerator InnSleep(NPCControl caller, Vector3? position, bool changemusic, bool nofadeout, Vector3? camn, Vector3? camp) {
        instance.showmoney = -1;
        // The current track name is stored before FadeMusic, so ChangeMusic can bring it back when
        // changemusic is set.
        string tm = music [0].clip != null ? music [0].clip.name : null;
		PlaySound("Inn", 5);
        FadeMusic(.1f);
        if (caller != null) {
            caller.entity.talking = false;
        }
        PlayTransition(4, 9999, .01f, Color.black);
        yield return new WaitForSeconds(.1f);
        // Waits for the black transition to clear `transition` before moving anything.
        while (transition != null) {
            yield return null;
        }
        if (position != null) {
            // camspeed is forced to 1 during the teleport and restored afterwards.
            float ts = instance.camspeed;
            instance.camspeed = 1;
            Vector3 pos = position.Value;
            player.transform.position = pos;
			if (camn != null) {
				map.camlimitneg = camn.Value;
			}
			if (camp != null) {
				map.camlimitpos = camp.Value;
			}
			// One more short wait comes before TeleportFollowers(true), which moves both the party
			// and the temporary followers to the player's new spot.
			yield return new WaitForSeconds(.1f);
            TeleportFollowers(true);
            instance.camspeed = ts;
        }
        // Channel 5 holds the "Inn" sound started above, so the screen stays dark until it
        // finishes.
        while (sounds [5].isPlaying) {
            yield return null;
        }
        if (!nofadeout) {
            PlayTransition(1, 0, .15f, Color.clear);
            yield return new WaitForSeconds(.5f);
        }
        Heal();
        instance.hudcooldown = 150;
        if (changemusic) {
			ChangeMusic (tm);
		}
        // Clearing `player.npc` drops any interaction targets gathered before the sleep;
        // AddFollower does the same.
        player.npc = new List<NPCControl>();
        if (caller != null) {
            caller.entity.emoticoncooldown = 0;
        }
		chaptername = null;
    }
	#endregion

	#region Dialogue & Audio Management
	/// <summary>
	/// Negative ids index the shared `commondialogue` from 1, so -1 maps to entry 0 and -3 to entry
	/// 2. Ids of 0 and up read the map's own dialogues.
	/// </summary>
	public static string GetDialogueText(int id) {
		if (id < 0) {
			return (commondialogue[Mathf.Abs(id)-1]);
		} else if (id > map.dialogues.Length - 1) {
			if (map.useglobalcommand) {
				map.currentline = -1;
			}
			return(null);
		} else {
			if (map.useglobalcommand) {
				map.currentline = id;
			}
			return (map.dialogues [id]);
		}
	}
	#endregion

    #region Messages
    /// <summary>
    /// Wraps to a new line once x reaches max, resetting x to 0 and moving y down by one line
    /// height scaled by size.y.
    /// </summary>
    private static void BreakLine(ref float x, ref float y, float max, Vector2 size) {
		if (x >= max) {
			x = 0;
			y -= lineheight * size.y;
		}
	}
	#endregion

	#region Spawning
	/// <summary>
	/// Returns the entity that a new follower should attach to, checked in order: the player if
	/// nobody follows them, then the last party member if nobody follows it, else the last
	/// temporary follower.
	/// </summary>
	private static EntityControl GetLastFollowing() {
		EntityControl e = null;
		if (player.entity.followedby == null) { //Checks if there's a follower at all (or is the last one)
			e = player.entity;
		} else if (instance.playerdata [instance.playerdata.Length - 1].entity.followedby == null) {//Checks for predetermined followers
			e = instance.playerdata [instance.playerdata.Length - 1].entity;
		} else { //If not found, it will search for extra followers
			// This branch needs `map.tempfollowers` to be non-empty.
			e = map.tempfollowers.ToArray () [map.tempfollowers.ToArray ().Length - 1];
		}
		return (e);
	}
	#endregion

	#region Carrying
	/// <summary>
	/// Calls StopForceMove on every active EntityControl in the scene.
	/// </summary>
	public static void StopEntitiesMove () {
		EntityControl[] ec = FindObjectsOfType<EntityControl> ();
		for (int i = 0; i < ec.Length; i++) {
			ec [i].StopForceMove ();
		}
	}
	#endregion

	#region Progress
	/// <summary>
	/// Returns true when every element equals state; an empty array also gives true.
	/// </summary>
	public static bool CheckAllBool(bool[] array, bool state) {
		for (int i = 0; i < array.Length; i++) {
			if (array [i] != state) {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region Followers
    /// <summary>
    /// With a caller, takes its animid and position, records the id in `extrafollowers` and
    /// destroys the caller. Without one, spawns just ahead of the player along the camera's forward
    /// direction; with 3 party entries, that is 0.15 units ahead.
    /// </summary>
    public static EntityControl AddFollower(EntityControl caller, int id = -1) {
        Vector3 targetpos = player.transform.position + instance.globalcamdir.forward.normalized * (instance.playerdata.Length * 0.05f);
        if (caller != null) {
            id = caller.animid;
            targetpos = caller.transform.position;
			instance.extrafollowers.Add (id);
			Destroy (caller.gameObject);
		}
		// A null caller with the default id of -1 creates nothing and returns null.
		if (id > -1) {
			// The tail must be read before the new follower joins `tempfollowers`, or
			// GetLastFollowing would return the newcomer.
			EntityControl lf = GetLastFollowing ();
			EntityControl tempfollower = EntityControl.CreateNewEntity ("Follower " + id, id, targetpos, lf);
			tempfollower.transform.parent = map.transform;
			tempfollower.tempfollower = true;
			tempfollower.tag = "PFollower";
			tempfollower.gameObject.layer = 9;
			player.npc = new List<NPCControl>();
			map.tempfollowers.Add (tempfollower);
			// Returns the previous tail, now linked to the new follower, rather than the new
			// follower itself.
			lf.followedby = tempfollower.transform;
			return (lf);
		}
		return null;
	}
	/// <summary>
	/// Returns the first temporary follower whose animid matches, or null.
	/// </summary>
	public static EntityControl GetExtraFollower(int id) {
		EntityControl target = null;
		EntityControl[] interacttarget = map.tempfollowers.ToArray ();
		for (int i = 0; i < interacttarget.Length; i++) {
			if (interacttarget [i].animid == id) {
				return (interacttarget [i]);
			}
		}
		return target;
	}
    public static void TeleportFollowers() {
        TeleportFollowers(false);
    }
    /// <summary>
    /// Party entries from index 1 upward are placed 0.025 units ahead of the player, with velocity
    /// zeroed so they do not keep sliding.
    /// </summary>
    public static void TeleportFollowers(bool all) {
        const float Distance = 1;
        for (int i = 1; i < instance.playerdata.Length; i++) {
            if (instance.playerdata[i].entity != null) {
                instance.playerdata[i].entity.transform.position = player.transform.position + instance.globalcamdir.forward.normalized * (Distance * 0.025f);
                instance.playerdata[i].entity.rigid.velocity = Vector3.zero;
            }
        }
        // With all set, temporary followers are also placed exactly on the player.
        if (all) {
            EntityControl[] temp = map.tempfollowers.ToArray();
            for (int i = 0; i < temp.Length; i++) {
                if (temp != null) {
                    temp[i].transform.position = player.transform.position;
                }
            }
        }
        // Chompy gets a delayed move to a point `spacing` ahead of the player.
        if (map.chompy != null) {
            map.chompy.DelayedPosition(player.transform.position + instance.globalcamdir.forward.normalized * spacing);
        }
    }
    #endregion

    #region FX Spawn
    public static GameObject Create6Wheel(Sprite[] sprites, Vector3 spritescale, bool gui) {
		 return Create6Wheel (new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white }, sprites, spritescale, gui);
	}
	public static GameObject Create6Wheel(Sprite[] sprites, Vector3 spritescale) {
		return Create6Wheel (new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white }, sprites, spritescale, false);
	}
	/// <summary>
	/// Builds a wheel from a half-width backing sprite, a reference circle and six segments rotated
	/// 60 degrees apart (0 to 300). Each segment is tinted by colors[i] and carries sprites[i], so
	/// both arrays need at least six entries.
	/// </summary>
	public static GameObject Create6Wheel(Color[] colors, Sprite[] sprites, Vector3 spritescale, bool gui) {
		GameObject wheel = new GameObject ("Wheel"), circle, spin, item;
		SpriteRenderer renderer;
		renderer = NewSpriteObject (new Vector3 (0, 0, -.3f), wheel.transform, guisprites[11]);
		renderer.transform.localScale = new Vector3 (.5f, 1, 1);
		// Layer 5 is Unity's built-in UI layer; it overrides the layer 14 that NewSpriteObject
		// sets.
		if (gui) {
			renderer.gameObject.layer = 5;
		}
		circle = NewSpriteObject (Vector3.zero, wheel.transform, guisprites[121]).gameObject; //circle, reference
		if (gui) {
			circle.layer = 5;
		}
		for (int i = 0; i < 6; i++) {
			spin = NewSpriteObject (new Vector3 (0, 0, -.1f), wheel.transform, guisprites[122]).gameObject;
			spin.GetComponent<Renderer> ().material.color = colors [i];
			if (gui) {
				spin.layer = 5;
			}
			item = NewSpriteObject (new Vector3 (-.05f, 0.8f, -.1f), spin.transform, sprites[i]).gameObject;
			item.transform.localScale = spritescale;
			// The rotation goes on the segment parent, so the item offset at (-.05, .8) swings
			// around the wheel's centre.
			item.transform.parent.localEulerAngles = new Vector3 (0, 0, 60 * i);
            item.transform.parent.localScale = new Vector3(.9f, .9f, 1);
            if (gui) {
				item.layer = 5;
			}
		}
		// For GUI use, the wheel is reparented under GUICamera and its local transform is reset.
		if (gui) {
			SetParenting (wheel.transform, GUICamera.transform);
		}

		return (wheel);
	}
	/// <summary>
	/// Resets local position, scale and rotation so t sits exactly at the parent's origin.
	/// </summary>
	public static void SetParenting(Transform t, Transform parent) {
		t.parent = parent;
		t.transform.localPosition = Vector3.zero;
		t.transform.localScale = Vector3.one;
		t.transform.localEulerAngles = Vector3.zero;
	}
    #endregion

    #region Followers Offset
    /// <summary>
    /// Uses an offset of 1 with the caller's position.
    /// </summary>
    public static void TeleportFollowers(float distance, TPDir dir, Transform caller) {
		TeleportFollowers (distance, 1, dir, caller.position);
	}
	public static void TeleportFollowers(float distance, TPDir dir, Vector3 caller) {
		TeleportFollowers (distance, 1, dir, caller);
	}
	/// <summary>
	/// Moves only the party members whose distance to the entity they follow exceeds `distance`.
	/// Each lands at that leader's position plus a direction times offset, with velocity cleared.
	/// </summary>
	public static void TeleportFollowers(float distance, float offset, TPDir dir, Vector3 caller) {
		for (int i = 1; i < instance.playerdata.Length; i++) {
			if (instance.playerdata [i].entity != null && instance.playerdata [i].entity.following != null && GetDistance (instance.playerdata [i].entity.transform.position, instance.playerdata [i].entity.following.transform.position, false) > distance) {
				Vector3 targetpos = Vector3.zero;
				if (dir == TPDir.Right) {
					targetpos = instance.globalcamdir.right.normalized;
				} else if (dir == TPDir.Left) {
					targetpos = -instance.globalcamdir.right.normalized;
				} else if (dir == TPDir.Up) {
					targetpos = instance.globalcamdir.forward.normalized;
				} else if (dir == TPDir.Down) {
					targetpos = -instance.globalcamdir.forward.normalized;
				} else if (dir == TPDir.Away) {
					// Away points from the caller through the leader, plus a small nudge along the
					// camera's forward direction.
					targetpos = (-(caller - instance.playerdata [i].entity.following.transform.position).normalized) + MainCamera.transform.forward.normalized * .1f;
				} else if (dir == TPDir.Center) {
                    // Center spreads members out by index; for example, i = 2 gives 0.3 units
                    // forward before the offset is applied.
                    targetpos = instance.globalcamdir.forward.normalized * .1f * (i + 1);
                }
				instance.playerdata [i].entity.transform.position = instance.playerdata [i].entity.following.transform.position + targetpos * offset;
				instance.playerdata [i].entity.rigid.velocity = Vector3.zero;
			}
		}
	}
	#endregion

	#region Others
	/// <summary>
	/// Reloads the first scene in the build list.
	/// </summary>
	public static void Reset() {
		SceneManager.LoadScene (0);
	}
	/// <summary>
	/// Counts the set entries in `crystalbflags`.
	/// </summary>
	public static int CrystalBerryAmmount() {
		int a = 0;
		for (int i = 0; i < instance.crystalbflags.Length; i++) {
			if (instance.crystalbflags [i]) {
				a++;
			}
		}
		return a;
	}
	public static Sprite GetItemSprite(bool badge, int id) {
		// Row 0 of `itemsprites` holds items and row 1 holds badges, picked by converting the bool
		// to an int.
		return itemsprites [System.Convert.ToInt32 (badge), id];
	}
	public static SpriteRenderer NewSpriteObject(Vector3 position, Transform parent, Sprite sprite) {
		return NewSpriteObject ("tempsprite", position, Vector3.zero, parent, sprite, spritemat);
	}
	/// <summary>
	/// Every sprite starts on layer 14 with the given material; callers change the layer afterwards
	/// when needed.
	/// </summary>
	public static SpriteRenderer NewSpriteObject(string name, Vector3 position, Vector3 rotation, Transform parent, Sprite sprite, Material mat) {
		SpriteRenderer lgo = new GameObject (name).AddComponent<SpriteRenderer> ();
		lgo.transform.parent = parent;
		lgo.transform.localPosition = position;
		lgo.transform.localEulerAngles = rotation;
		lgo.sprite = sprite;
		lgo.gameObject.layer = 14;
		lgo.material = mat;
		return	lgo;
	}
	/// <summary>
	/// Lowers volume by TieFramerate(speed) each frame until it reaches 0 or playback ends, then
	/// stops the source.
	/// </summary>
	public static IEnumerator FadeSound(AudioSource sound, float speed) {
		while ((sound.volume > 0) && sound.isPlaying) {
			sound.volume -= TieFramerate (speed);
			yield return null;
		}
		sound.Stop ();
	}
	/// <summary>
	/// Reparents a under b after `time` seconds.
	/// </summary>
	public static IEnumerator LateParent(Transform a, Transform b, float time) {
		yield return new WaitForSeconds (time);
		a.parent = b;
	}
	#endregion

	#region Stuff
    private static void ResetDiag() {
        // Dialogue buffers start with a size command built from `fontdsize`.
        tempdiag = "|size," + fontdsize + "|";
    }
    /// <summary>
    /// The delayed path calls StopDig after 0.1 seconds, through DigStop.
    /// </summary>
    public static void StopDig(bool delayed) {
		if (delayed) {
			instance.StartCoroutine (DigStop ());
		} else {
			StopDig ();
		}
	}
	private static IEnumerator DigStop() {
		yield return new WaitForSeconds (.1f);
		StopDig ();
	}
	/// <summary>
	/// Uses a gap threshold of 1.25 with offset 1.
	/// </summary>
	public static void TeleportFollowers (TPDir direction, Vector3 from) {
		TeleportFollowers (1.25f, direction, from);
	}
	/// <summary>
	/// Restores party entities from index 1 up: unlocks physics, clears spin and scale, ends the
	/// animation override and re-enables `ccol`.
	/// </summary>
	public static void StopDig() {
		EntityControl[] temp = GetPartyEntities ();
		for (int i = 1; i < temp.Length; i++) {
			temp [i].LockRigid (false);
			temp [i].spin = Vector3.zero;
            temp[i].startscale = Vector3.one;
            temp [i].sprite.transform.localScale = Vector3.one;
			temp [i].overrideanim = false;
			temp [i].ccol.enabled = true;
		}
	}
	/// <summary>
	/// A soft reset rebuilds only `tempdiag` and keeps the line list and the current dialogue
	/// index.
	/// </summary>
	private static void ResetDiag(bool soft) {
        ResetDiag();
        if (!soft) {
            diagstring = new List<string>();
            currentdialogue = 0;
        }
	}
	/// <summary>
	/// "money" returns the money count. Text containing "var" or "v" is stripped and indexes
	/// `flagvar`, so "var3" reads flagvar[3] and "v12" reads flagvar[12]. Anything else is parsed
	/// as an int, and System.Convert throws on non-numeric text.
	/// </summary>
	public static int GetValueFromString(string input) {
		if (input == "money") {
			return (instance.money);
		} else if (input.Contains ("var") || input.Contains ("v")) {
			return (instance.flagvar [System.Convert.ToInt32 (input.Replace ("var", string.Empty).Replace ("v", string.Empty))]);
		} else {
			return (System.Convert.ToInt32 (input));
		}
	}
	/// <summary>
	/// Works like GradualScale with a zero target: the final pass reaches a factor of at least 1,
	/// so the scale ends at exactly zero.
	/// </summary>
	public static IEnumerator Shrink(Transform obj, float frametime, bool deleteonend) {
		Vector3 s = obj.transform.localScale;
		float ss = 0;
		do {
			obj.transform.localScale = Vector3.Lerp (s, Vector3.zero, ss/frametime);
			ss += TieFramerate (1);
			yield return null;
		} while (ss < frametime + 1);
		if (deleteonend) {
			Destroy (obj.gameObject);
		}
	}
    /// <summary>
    /// LookAt turns on all axes, so the original x and z angles are restored afterwards, leaving
    /// only the yaw turned toward pos.
    /// </summary>
    public static void FaceTowardsY(Transform t, Vector3 pos) {
        Vector3 ea = t.eulerAngles;
        t.LookAt(pos);
        t.eulerAngles = new Vector3(ea.x, t.eulerAngles.y, ea.z);
    }
    /// <summary>
    /// Appends value at the end by building a new array, which is why the array is passed by ref.
    /// </summary>
    public static void Insert(int value, ref int[] array) {
		List<int> t = new List<int> ();
		t.AddRange (array);
		t.Add (value);
		array = t.ToArray ();
	}
    #endregion

    #region Sub Messages
	private static int IntFromString(string input) {
		// "var" is tested before "v" because stripping only "v" from "var3" would leave "ar3",
		// which fails to parse.
		if (input.Contains ("var")) {
			return (instance.flagvar [System.Convert.ToInt32 (input.Replace ("var", string.Empty))]);
		} else if (input.Contains ("v")) {
			return (instance.flagvar [System.Convert.ToInt32 (input.Replace ("v", string.Empty))]);
		} else {
			return (System.Convert.ToInt32 (input));
		}
	}
	/// <summary>
	/// Runs flag bookkeeping after a message, then clears the map's current line and checks
	/// achievements.
	/// </summary>
	public static void EndOfMessage () {
        if (instance.flags[(int)Flags.ExpGetsBadges]) {
            for (int i = 0; i < 2; i++) {
                // Each of the two badge shops that has sold out marks the gold flag at
                // BadgeShopGold + i, which relies on the two flags sitting next to each other in
                // Flags.
                if (instance.badgeshops[i].Count == 0) {
                    instance.flags[(int)Flags.BadgeShopGold + i] = true;
                }
            }
        }
        if (instance.flags[(int)Flags.LWcomplete] && !instance.librarystuff [0, 41]) {
			instance.librarystuff [0, 41] = true;
		}
        if (instance.flags[(int)Flags.TowerofUltraCheck] && !instance.librarystuff[0, 42]) {
			instance.librarystuff [0, 42] = true;
		}
        // The levelcap quest is completed only once, skipped when board list 2 already contains
        // it.
        if (instance.flags[(int)Flags.PowerhouseComplete] && !instance.boardquests[2].Contains(levelcap)) {
            CompleteQuest(levelcap);
        }
        if (map != null) {
            map.currentline = -1;
        }
		instance.CheckAchievement ();
	}
	#endregion

	#region Misc
	/// <summary>
	/// Returns false as soon as an entity with npcdata has not been hit. Entities without npcdata
	/// are ignored, and an empty array returns true.
	/// </summary>
	public static bool AllActive(EntityControl[] e) {
		for (int i = 0; i < e.Length; i++) {
			if (e [i].npcdata != null && !e [i].npcdata.hit) {
				return (false);
			}
		}
		return true;
	}
	/// <summary>
	/// Sets the colour on both the TextMesh and its renderer material. A null parent keeps the
	/// current parent, but the local position, rotation and scale are still applied.
	/// </summary>
	public static void SetLetter(ref TextMesh letter, int fontid, string text, Transform parent, Vector3 pos, Color color, int sortorder, Vector3 size) {
		SetFont (letter, fontid);
		if (parent != null) {
			letter.transform.parent = parent;
		}
		letter.transform.localPosition = pos;
		letter.text = text;
		letter.anchor = TextAnchor.LowerLeft;
		letter.color = color;
		letter.transform.localEulerAngles = Vector3.zero;
		letter.transform.localScale = size;
		MeshRenderer temp = letter.GetComponent<MeshRenderer> ();
        temp.material.color = color;
		temp.sortingOrder = sortorder;
	}
    public static Vector3 GetMinibubblePos(Transform target, float y) {
        // The target's horizontal viewport position is shifted so the screen centre is 0, ranging
        // from -0.5 to 0.5.
        return GetMinibubblePos(MainCamera.WorldToViewportPoint(target.position).x - .5f, y);
    }
    public static Vector3 GetMinibubblePos(Transform target) {
        return GetMinibubblePos(MainCamera.WorldToViewportPoint(target.position).x - .5f, .85f);
    }
    public static Vector3 GetMinibubblePos(float x, float y) {
        // Scales x by 33 and clamps it to ±5; a target at viewport 0.6 gives 3.3, while 0.9 gives
        // 13.2, clamped to 5. The z of 10 is fixed.
        return new Vector3(Mathf.Clamp(x * 33, -5, 5), y, 10);
    }
    /// <summary>
    /// Map entities are null-checked, but every party entity and its animator must exist.
    /// </summary>
    public static void ResetEntitySpeed() {
		for (int i = 0; i < map.entities.Length; i++) {
			if (map.entities [i] != null && map.entities [i].anim != null) {
				map.entities [i].anim.speed = 1;
			}
		}
        for (int i = 0; i < instance.playerdata.Length; i++) {
            instance.playerdata[i].entity.anim.speed = 1;
        }
    }
	/// <summary>
	/// With all set, resets every active entity in the scene except those flagged `iskill`, those
	/// with a negative `originalid` and those without an animator.
	/// </summary>
	public static void ResetEntitySpeed(bool all) {
		if(!all) {
			ResetEntitySpeed();
		} else {
			EntityControl[] e = FindObjectsOfType<EntityControl>();
			for (int i = 0; i < e.Length; i++) {
                if (!e[i].iskill && e[i].originalid > -1 && e[i].anim != null) {
                    e[i].anim.speed = 1;
                }
            }
		}
	}
	/// <summary>
	/// Returns the first active EntityControl with a matching animid, or null; FindObjectsOfType
	/// gives no set order, so duplicates are ambiguous.
	/// </summary>
	public static EntityControl FindEntity(int id) {
		EntityControl[] temp = FindObjectsOfType<EntityControl> ();
		for (int i = 0; i < temp.Length; i++) {
			if (temp [i].animid == id) {
				return temp [i];
			}
		}
		return null;
	}
	public static void SortLights() {
		SortLights (null);
	}
	/// <summary>
	/// Counts how many configured input keys GetKey reports for the given hold mode.
	/// </summary>
	public static int MultipleKeys(bool hold) {
		int key = 0;
		for (int i = 0; i < InputIOManager.InputIO.keys.Length; i++) {
			if (GetKey (i, hold)) {
				key++;
			}
		}
		return key;
	}
    public static void RefreshHUDValues() {
        // Copies hp, tp and money into their `hpt`, `tpt` and `moneyt` counterparts.
        for (int i = 0; i < instance.playerdata.Length; i++) {
            instance.playerdata[i].hpt = instance.playerdata[i].hp;
        }
        instance.tpt = instance.tp;
        instance.moneyt = instance.money;
	}
	public static void SortLights(Transform t) {
		// A null transform searches the whole scene; otherwise only t and its children are
		// searched.
		MeshRenderer[] tsprs = t == null ? FindObjectsOfType<MeshRenderer> () : t.gameObject.GetComponentsInChildren<MeshRenderer> ();
		for (int i = 0; i < tsprs.Length; i++) {
			if (tsprs[i].material.shader == fakelight) {
                    // Renderers using the fake-light shader are ordered by camera depth: 2500 plus
                    // viewport z times `regionalammount`, or times 10 in battle. For example, a
                    // depth of 12.3 in battle gives 2623.
                    tsprs[i].material.renderQueue = 2500 + (int)(MainCamera.WorldToViewportPoint (tsprs [i].transform.position).z * (battle == null ? regionalammount : 10));
			}
		}
	}
    public static void FixEntities() {
        EntityControl[] entities = FindObjectsOfType<EntityControl>();
        for (int i = 0; i < entities.Length; i++) {
            // Only entities without npcdata, or NPCs of type None or Enemy that are not items, get
            // their overrides cleared, their physics restored, onground set to true, their
            // velocity zeroed and their animator speed reset to 1.
            if (entities[i].npcdata == null || ((entities[i].npcdata.entitytype == NPCControl.NPCType.None || entities[i].npcdata.entitytype == NPCControl.NPCType.Enemy) && !entities[i].item)) {
                entities[i].overrideflip = false;
                entities[i].overrideanim = false;
                entities[i].rigid.useGravity = true;
                entities[i].rigid.isKinematic = false;
                entities[i].onground = true;
                entities[i].rigid.velocity = Vector3.zero;
                if (entities[i].anim != null) {
                    entities[i].anim.speed = 1;
                }
            }
        }
    }
    #endregion
}

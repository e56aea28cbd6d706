using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Security.Cryptography;

public partial class MainManager : MonoBehaviour
{
	//Transfers the player to the target new map by ID, moveto is where the player walks before the fade, tppos is the position the party is placed at on the new map, othermovepos is where the party moves to afterwards, caller is used to affect camera offsets and jumping
	public static IEnumerator TransferMap(int targetmap, Vector3 moveto, Vector3 tppos, Vector3 othermovepos, NPCControl caller)
	{
		// Camera offset, camera angle and camera limits taken from the caller's vectordata 3 to 6;
		// applied after the new map loads only when the matching data flag is 1.
		Vector3[] tdata = null;
		int[] callerdata = null;
		float jump = 0;

		if (caller != null)
		{
			if (caller.data.Length > 1)
			{
				tdata = new Vector3[] { caller.vectordata[3], caller.vectordata[4], caller.vectordata[5], caller.vectordata[6] };
				callerdata = caller.data;
			}
			// The caller's emoticonoffset.x doubles as the jump height into the new map; a value
			// above 0.1 makes the party jump instead of walk.
			jump = caller.entity.emoticonoffset.x;
		}

		if (map != null && map.entities != null)
		{
			for (int i = 0; i < map.entities.Length; i++)
			{
				if (map.entities[i] != null)
				{
					// Ice is broken and NPC box colliders are disabled before the fade, so nothing
					// on the old map reacts to the party while it walks out.
					map.entities[i].BreakIce();//ice

					if (map.entities[i].npcdata != null && map.entities[i].npcdata.boxcol != null)
						map.entities[i].npcdata.boxcol.enabled = false;
				}
			}
		}

		instance.minipause = true;
		player.CancelAction();
		// The transfer waits for the pause menu to close, so the fade never starts underneath an
		// open menu.
		while (pausemenu != null)
			yield return null;//Wait for menu null

		PlayTransition(0, 0, 0.1f, Color.black);

		// When caller data[4] is 1 the walk-out is skipped and the party is frozen in place (no
		// gravity, kinematic) until it is placed on the new map.
		if (caller != null && caller.data.Length >= 5 && caller.data[4] == 1)
		{
			for (int i = 0; i < instance.playerdata.Length; i++)
			{
				instance.playerdata[i].entity.rigid.useGravity = false;
				instance.playerdata[i].entity.rigid.isKinematic = true;
			}
			yield return null;
		}
		else
		{
			player.entity.MoveTowards(moveto, 1, 1, 0, true);
			instance.camtargetpos = player.transform.position;
			instance.camtarget = null;
			while (player.entity.forcemove)
				yield return null;
		}
		SpriteRenderer renderer = instance.transitionobj[0].GetComponent<SpriteRenderer>();
		// The map only loads once the black transition is almost opaque; alpha is then forced to 1
		// so no frame of the swap shows through.
		while (renderer.color.a < 0.9f)
			yield return null;
		renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 1);
		yield return null;

		LoadMap(targetmap);
		instance.globalcooldown = 30;
		instance.inmusicrange = -1;
		yield return null;
		// The camera snaps to the lead party member because camspeed is forced to 1 for the frames
		// that follow; the old speed comes back before the fade in.
		MainCamera.transform.position = instance.playerdata[0].entity.transform.position + instance.camoffset;

		float tempsped = instance.camspeed;
		instance.camspeed = 1;

		yield return null;

		//move array components

		for (int i = 0; i < instance.playerdata.Length; i++)
		{
			if (instance.playerdata[i].entity != null)
			{
				// Members are staggered along the camera's forward axis by i / 10 units (member 2
				// sits 0.2 units back), so they don't spawn inside each other.
				instance.playerdata[i].entity.transform.position = tppos + (MainCamera.transform.forward * ((float)i / 10));

				instance.playerdata[i].entity.rigid.velocity = Vector3.zero;
				instance.playerdata[i].entity.rigid.useGravity = true;
				instance.playerdata[i].entity.rigid.isKinematic = false;
				// Physics is turned back on here, undoing the freeze from the data[4] branch, and
				// onground is cleared so landing is detected again.
				instance.playerdata[i].entity.onground = false;
			}
		}
		// Extra followers, spawned by LoadMap where the leader stood on the old map, line up behind.
		for (int i = 0; i < map.tempfollowers.Count; i++)
			map.tempfollowers[i].transform.position = tppos + (MainCamera.transform.forward * ((float)(instance.playerdata.Length + i) / 10));
		yield return null;

		//check entites
		for (int i = 0; i < map.entities.Length; i++)
		{
			if (map.entities[i] != null)
				map.entities[i].CheckNear();
		}
		yield return null;
		// The sprite preload runs while the screen is still black, so a sprite's first draw
		// happens before the fade reveals it.
		instance.ForceLoadSprites();

		yield return new WaitForSeconds(0.1f);

		for (int i = 0; i < instance.playerdata.Length; i++)
		{
			instance.playerdata[i].entity.FaceTowards(othermovepos);
		}
		instance.camtarget = player.transform;

		// callerdata is set only when the caller had more than one data entry; indices 1 to 3 are read
		// here, so such a caller's data needs at least four entries.
		if (callerdata != null && callerdata.Length > 1)
		{
			if (callerdata[1] == 1)
				instance.camoffset = tdata[0];
			if (callerdata[2] == 1)
				instance.camangleoffset = tdata[1];
			if (callerdata[3] == 1)
			{
				map.camlimitpos = tdata[2];
				map.camlimitneg = tdata[3];
			}
		}

		yield return new WaitForSeconds(spacing);//Wait spacing

		instance.camspeed = tempsped;
		yield return null;
		PlayTransition(1, 0, 0.1f, Color.black);
		yield return null;

		if (jump > 0.1f)
		{
			player.jumproutine = player.StartCoroutine(player.JumpTo(othermovepos, jump));
			// While the jump coroutine runs, every member is held in animation state 3 and kept
			// off the ground each frame.
			while (player.jumproutine != null)
			{
				for (int i = 0; i < instance.playerdata.Length; i++)
				{
					instance.playerdata[i].entity.animstate = 3;
					instance.playerdata[i].entity.onground = false;
				}
				yield return null;
			}
		}
		else
		{
			player.entity.MoveTowards(othermovepos, 1, 1, 0, true);
			while (player.entity.forcemove)
				yield return null;
		}
		player.entity.DetectIgnoreSphere(true);
		instance.minipause = false;
		// lastpos is reset so the position from the old map is not used on the new one.
		player.lastpos = player.transform.position; //Reset last position after changing maps
		yield return null;
		player.entity.hitwall = false;
		// Any NPC list from the old map is dropped, and pausecooldown blocks pausing right after
		// arrival.
		player.npc = new List<NPCControl>();
		player.pausecooldown = 7f;
	}

	/*
	 * MainManager.ForceLoadSprites() -> private static IEnumerator FLS()
	 * Forces the game to load textures that havnet been loaded.
	 * in a Coroutine, it will create SpriteRenderers from any non-null
	 * sprites on that map, wait, then destroy them XP. Occurs when the
	 * game transfers maps using MainManager.TransferMap(...)
	 */
	public void ForceLoadSprites()
	{
		instance.StartCoroutine(FLS());
	}
	/// <summary>
	/// One temporary renderer per entity sprite is placed at the player's position for a single
	/// frame, then destroyed. Entities without a sprite leave a null slot, which is skipped when
	/// destroying.
	/// </summary>
	private static IEnumerator FLS()
	{
		if (map.entities != null)
		{
			SpriteRenderer[] rens = new SpriteRenderer[map.entities.Length];
			for (int i = 0; i < rens.Length; i++)
			{
				if (map.entities[i] != null && map.entities[i].sprite != null && map.entities[i].sprite.sprite != null)
				{
					rens[i] = new GameObject().AddComponent<SpriteRenderer>();
					rens[i].transform.parent = map.transform;
					rens[i].transform.position = player.transform.position;
					rens[i].sprite = map.entities[i].sprite.sprite;
				}
			}
			yield return null;
			for (int i = 0; i < rens.Length; i++)
			{
				if (rens[i] != null)
				{
					Destroy(rens[i].gameObject);
				}
			}
		}
	}

	/*
	 * MainManager.GetTextEntry(..)	->	private static string GetText(bool menu, int id)
	 * Gets T value from dialogue file, or menu text.
	 */
	private static string GetText(bool menu, int id)
	{
		if (!menu)
			return GetDialogueText(id);
		return menutext[id];
	}

	public static int GetEnemyPortrait(int id)
	{
		// Column 43 of enemydata holds a portrait override; a value of -1 or lower falls back to
		// the enemy id itself.
		int portrait = Convert.ToInt32(enemydata[id, 43]);
		// While flag 664 is set, these three enemies use fixed portraits ahead of the column-43
		// value.
		if (instance.flags[664])
			switch ((Enemies)id)
			{
				case Enemies.CursedSkull:
					return 227;
				case Enemies.Krawler:
					return 226;
				case Enemies.Cape:
					return 225;
			}
		if (portrait > -1) return portrait;
		return id;
	}

	/*
	 * GetDirection4 -> GetDirection
	 * Returns the direction of one vector3 to another
	 * IGNORE Y: will get the direction
	 * so it only works with Y rotation! Useful for top-down 3D/2D games
	 */
	public static Vector3 GetDirection(Vector3 a, Vector3 b)
	{
		// The result points from b toward a. When a equals b, normalized gives the zero vector.
		return (a - b).normalized;
	}
	public static Vector3 GetDirection(Vector3 a, Vector3 b, bool ignoreY)
	{
		if (!ignoreY)
			return GetDirection(a, b);
		return GetDirection(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));
	}
	public static Vector3 GetDirection4(Vector3 a, Vector3 b, bool ignoreY)
	{
		if (ignoreY)
		{
			a = new Vector3(a.x, 0f, a.z);
			b = new Vector3(b.x, 0f, b.z);
		}
		// Y is always dropped here, whatever ignoreY says, so the result always lies in the XZ
		// plane.
		return GetDirection(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z));
	}

	/*
	 * MainManager.MoveTowards(..). ->
	 * public static IEnumerator MoveTowards(Transform obj, Vector3 target, float frametime, bool smooth, bool local)
	 * Slowly moves a game object towards a target location over a frame time.
	 * Position is calculated as localPosition instead of transform.position
	 * if local is set. The longer overloads can also wait before moving, shrink
	 * the object, destroy it after a time, play a sound and call back at the end.
	 */
	public static IEnumerator MoveTowards(Transform obj, Vector3 target, float frametime, bool smooth = false, bool local = false)
	{
		// Progress is t / frametime, with t advanced by TieFramerate(1.0f) each frame, so
		// frametime counts frame-rate-adjusted frames, not seconds. No final snap to target is
		// made, so the last position can stop short of it.
		float t = 0f;
		Vector3 start = (local) ? obj.localPosition : obj.position;
		do
		{
			if (local)
			{
				if (smooth)
					obj.localPosition = SmoothLerp(start, target, t/frametime);
				else
					obj.localPosition = Vector3.Lerp(start, target, t/frametime);
			}
			else
			{
				if (smooth)
					obj.position = SmoothLerp(start, target, t/frametime);
				else
					obj.position = Vector3.Lerp(start, target, t/frametime);
			}
			t += TieFramerate(1.0f);
			yield return null;
		} while (t < frametime);
	}
	public static IEnumerator MoveTowards(Transform obj, Vector3 start, Vector3 end, float frametime, bool smooth, System.Action<bool> caller)
	{
		// This wrapper starts the full overload on the manager instance and returns after one
		// frame; waiting on it does not wait for the movement to finish.
		instance.StartCoroutine(MoveTowards(obj, start, end, frametime, 0, 0, -1, smooth, caller, null));
		yield return null;
	}
	public static IEnumerator MoveTowards(Transform obj, Vector3 start, Vector3 end, float frametime, float startdelay, float shrink, float destroytime, bool smooth, System.Action<bool> caller)
	{
		instance.StartCoroutine(MoveTowards(obj, start, end, frametime, startdelay, shrink, destroytime, smooth, caller, null));
		yield return null;
	}

	public static IEnumerator MoveTowards(Transform obj, Vector3 start, Vector3 end, float frametime, float startdelay, float shrink, float destroytime, bool smooth, System.Action<bool> caller, string soundatend)
	{
		if (startdelay > 0)
			yield return new WaitForSeconds(startdelay);
		float t = 0f;
		do
		{
			if (smooth)
				obj.transform.position = SmoothLerp(start, end, t/frametime);
			else
				obj.transform.position = Vector3.Lerp(start, end, t/frametime);
			t += TieFramerate(1.0f);
			yield return null;
		} while (t < frametime + 1f);
		obj.transform.position = end;
		if (soundatend != null)
		{
			MainManager.PlaySound(soundatend);
		}
		yield return null;
		
		if (shrink > 0)
		{
			DialogueAnim an = obj.gameObject.AddComponent<DialogueAnim>();
			an.shrink = true;
			an.shrinkspeed = shrink;
		}
		// destroytime -1 keeps the object, 0 destroys it now, and any other value destroys it
		// after that many seconds.
		if (destroytime > -1)
		{
			if (destroytime == 0)
				Destroy(obj.gameObject);
			else
				Destroy(obj.gameObject, destroytime);
		}

		// The callback always receives false.
		if (caller != null)
			caller(false);
	}

	public static Vector3 GlobalScale(Vector3 desiredscale, Vector3 parentscale, bool flipZY)
	{
		if (flipZY)
			return new Vector3(desiredscale.x / parentscale.x, desiredscale.z / parentscale.z, desiredscale.y / parentscale.y);
		return new Vector3(desiredscale.x / parentscale.x, desiredscale.y / parentscale.y, desiredscale.z / parentscale.z);
	}

	/*
	 * MainManager.DialogueText(...) -> public static void DialogueText(string text, Transform tailtarget, NPCControl caller)
	 * Prepares a dialogue bubble to appear
	 * Starts the Coroutine SetText in MainManager (Generates Dialogue)
	 */
	public static void DialogueText(string text, Transform tailtarget = null, NPCControl caller = null)
	{
		instance.StartCoroutine(SetText(text, true, Vector3.zero, tailtarget, caller));
	}

	/*
	 * MainManager.OpenQuestBoard(..) ->
	 * public static IEnumerator OpenQuestBoard(EntityControl caretaker, NPCControl caller)
	 * >>>OPENING THE QUEST BOARD
	 * sets up the quest board with objects and text and initial page position,
	 * then calls MainManager.UpdateQuestBoard() to load the progress of each list
	 */
	public static IEnumerator OpenQuestBoard(EntityControl caretaker, NPCControl caller)
	{
		instance.discoveryhud = 0f;
		SaveCameraPosition(true);

		instance.flags[2] = true;
		instance.option = 0;
		instance.showmoney = 0;
		instance.hudcooldown = 0;
		instance.minipause = true;

		// Id 0 works as a placeholder for an empty list; it is dropped once the list holds real
		// quests.
		if (instance.boardquests[0].Count > 1)
			instance.boardquests[0].Remove(0);
		
		yield return null;

		if (caretaker != null)
			caretaker.FaceTowards(player.transform.position);
		if (caller != null)
		{
			for (int i = 0; i < instance.playerdata.Length; i++)
			{
				instance.playerdata[i].entity.FaceTowards(caller.transform.position);
			}
			instance.boardcaller = caller;

			// The camera speed and offsets are stored before the caller's values override them, so
			// they can be restored when the board closes.
			tempcamspeed = instance.camspeed;
			tempcamoffset = instance.camoffset;
			tempcamangleoffset = instance.camangleoffset;

			if (caller.vectordata[0].magnitude > 0.1f)
				instance.camoffset = caller.vectordata[0];
			if (caller.vectordata[1].magnitude > 0.1f)
				instance.camangleoffset = caller.vectordata[1];
			if (caller.vectordata[2].x > 0.01f)
				instance.camspeed = caller.vectordata[2].x;

			// vectordata[2].y is the delay before the board opens; the party faces the caller
			// again afterwards, in case anyone moved during the wait.
			yield return new WaitForSeconds(caller.vectordata[2].y);

			for (int i = 0; i < instance.playerdata.Length; i++)
			{
				instance.playerdata[i].entity.FaceTowards(caller.transform.position);
			}
		}
		if (caretaker != null)
			caretaker.FaceTowards(player.transform.position);


		instance.questboardobj = NewUIObject("QuestBoard", null, new Vector3(0f, 0f, 10)).transform;
		DialogueAnim l = NewUIObject("LeafSprite", instance.questboardobj, new Vector3(0, -1.75f), Vector2.one, Resources.Load<Sprite>("Sprites/GUI/bigleaf")).AddComponent<DialogueAnim>();
		l.transform.localScale = Vector3.zero;
		l.targetscale = Vector3.one * 2;

		l.GetComponent<SpriteRenderer>().color = new Color(0.9f, 0.7f, 0.1f);
		l.GetComponent<SpriteRenderer>().sortingOrder = -50;

		Create9Box(new Vector3(-3.75f, -0.3f, 10), new Vector2(8.0f, 7.5f), 4, -10, Color.yellow, true).transform.parent = instance.questboardobj;
		Create9Box(new Vector3(4.75f, -0.3f, 10), new Vector2(8.25f, 9), 4, -5, Color.white, true).transform.parent = instance.questboardobj;

		for (int i = 0; i < 2; i++)
		{
			NewUIObject("arrow" + i, instance.questboardobj, (i == 0) ? new Vector3(0.2f, 4.0f, 10f) : new Vector3(-7.7f, 4.0f, 10f), Vector3.one, guisprites[1], 20).transform.localEulerAngles = (i == 0) ? new Vector3(0, 0, 90) : new Vector3(0, 0, 270);
		}
		for (int i = 0; i < 2; i++)
		{
			int button = 0;
			string text = AsianLang() ? "|size,0.7,1|" : string.Empty;
			Vector3 pos = Vector3.zero;
			switch (i)
			{
				case 0:
					button = 4;
					text = "|sort,2|" + menutext[83];
					pos = new Vector3(-8f, -4.5f, 10f);
					break;
				case 1:
					button = 5;
					text = "|sort,2|" + menutext[43];
					pos = new Vector3(-2.8f, -4.5f, 10f);
					break;
				default:
					break;
			}
			ButtonSprite b = new GameObject("button " + i).AddComponent<ButtonSprite>().SetUp(button, -1, text, pos, Vector3.one * 0.5f, 10, null);
			b.transform.parent = instance.questboardobj;
		}

		float offset = -1.6f;
		for (int i = 0; i < 3; i++)
		{
			// Tabs are children of the second child of the board, the first 9-box. Each tab is
			// 1.55 units right of the last, starting at -1.6, and its sorting order drops by 2 so
			// the text placed at +1 stays between tabs.
			SpriteRenderer tab= NewUIObject("tab" + i, instance.questboardobj.GetChild(1), new Vector3(offset, 4.25f), new Vector3(0.75f, 0.75f, 1.0f), guisprites[4]).GetComponent<SpriteRenderer>();
			tab.color = instance.questcolors[i];
			tab.sortingOrder = -5 - (i * 2);
			offset += 1.55f;

			float posy = -0.5f;
			switch (languageid)
			{
				case 1:
					posy = -0.75f;
					break;
				case 3:
					posy = 0f;
					break;
				default:
					break;
			}
			instance.StartCoroutine(SetText(((AsianLang()) ? "|size,0.8,1.15|" : "|size,1.5|") + "|single||quarterline||center||sort," + (tab.sortingOrder + 1) + "|" + menutext[84 + i], new Vector3(posy, -0.25f), tab.transform));
		}
		SetUpList(14, true, false);
		listammount = 10;
		ShowItemList(14, new Vector2(-8.5f, 2.55f), true, false);

		UpdateQuestBoard();
	}
	/*
	 * MainManager.ChangeBoardQuest... ->
	 * public static void ChangeBoardQuest(int id, int type)
	 * Adds a quest to the given list of instance.boardquests if it isn't there yet.
	 * BoardString() returns the values of instance.boardquests[0]
	 * separated by commas
	 */
	public static void ChangeBoardQuest(int id)
	{
		ChangeBoardQuest(id, 0);
	}
	private static string BoardString()
	{
		string final = string.Empty;
		for (int i = 0; i < instance.boardquests[0].Count; i++)
			final += instance.boardquests[0].ToArray()[i] + ",";
		return final;
	}
	public static void ChangeBoardQuest(int id, int type)
	{
		if (!instance.boardquests[type].Contains(id))
		{
			// Adding a real id removes the 0 placeholder. Duplicate ids are ignored.
			instance.boardquests[type].Remove(0);
			instance.boardquests[type].Add(id);
			// A new open quest clears flag 2, which OpenQuestBoard sets.
			if (type == 0 && id > 0)
			{
				instance.flags[2] = false;
			}
		}
	}
	/*
	 * MainManager.CompleteQuest(..) ->
	 * public static void CompleteQuest(int id)
	 * Moves a quest from active to complete state within the system
	 */
	public static void CompleteQuest(int id)
	{
		instance.boardquests[1].Remove(id);
		instance.boardquests[2].Add(id);
		instance.boardquests[2].Remove(0);

		// An emptied active list gets the 0 placeholder back, so it never stays empty.
		if (instance.boardquests[1].ToArray().Length == 0)
			instance.boardquests[1].Add(0);

		instance.discoveryhud = 350;
		instance.flagvar[47]++;
		
		//Quests completed:
		for (int i = 0; i < 3; i++)
			instance.discoverymessage.GetChild(i + 1).gameObject.SetActive(i + 1 == 2);//enable only the second element
		instance.discoverymessage.GetComponentInChildren<Animator>().PlayInFixedTime("Quest");
	}
	/*
	 * MainManager.GetItemUsage(..) ->
	 * public static ItemUse GetItemUse(int id)
	 * Returns an ItemUse structure containing THE ARRAYS
	 * with both ItemUse Enums and their values
	 */
	public static ItemUse GetItemUse(int id)
	{
		return GetItemUse(id, 0);
	}
	public static ItemUse GetItemUse(int id, int itemtype)
	{
		ItemUse item = new ItemUse() ;

		// Column 5 holds entries in the form "Type,value;Type,value". A name that isn't an
		// ItemUsage, or an entry with no comma, throws.
		string[] itemuse = itemdata[itemtype, id, 5].Split(';');
		item.usetype = new ItemUsage[itemuse.Length];
		item.values = new int[itemuse.Length];

		for (int i = 0; i < itemuse.Length; i++)
		{
			string[] useparts = itemuse[i].Split(',');
			item.usetype[i] = (ItemUsage)Enum.Parse(typeof(ItemUsage), useparts[0]);
			item.values[i] = Convert.ToInt32(useparts[1]);
		}
		return item;
	}
	public static int? GetItemHeal(int id)
	{
		ItemUse heal = GetItemUse(id);
		for (int i = 0; i < heal.usetype.Length; i++)
		{
			// The first healing entry wins. Party-wide heals come back negative to tell them
			// apart, a full heal returns 999, and null means the item does not heal.
			if (heal.usetype[i] == ItemUsage.HPRecover || heal.usetype[i] == ItemUsage.Revive || heal.usetype[i] == ItemUsage.AutoRevive)
				return heal.values[i];
			else if (heal.usetype[i] == ItemUsage.HPRecoverAll || heal.usetype[i] == ItemUsage.ReviveAll)
				return -heal.values[i];
			else if (heal.usetype[i] == ItemUsage.HPRecoverFull)
				return 999;
		}
		return null;
	}
}

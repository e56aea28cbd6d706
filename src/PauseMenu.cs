using System;
using UnityEngine;
using InputIOManager;

/// <summary>
/// The pause menu, held in MainManager.pausemenu while it is open. windowid 0 is the main window,
/// a column of the other windows; 1 items (list types 0 and 1), 2 skills (-1 to -3), 3 journal
/// (library 10 to 13, quests 21, stat bonuses 23), 4 settings (17, with key binding 19 and
/// controller binding 30), 5 badges (3). Left and right flip between the lists of a window, or
/// change the highlighted setting. The lists are the ones ShowItemList draws; while instance.pause
/// is set the list input of MainManager.Update stands aside, so this menu moves and confirms them.
/// The settings window works on the copies below (the live values while the menu is open) and
/// writes them back, applies and saves them when it is left. Cancel goes back to the main window,
/// or closes the menu there; the pause key closes it from anywhere.
/// </summary>
public class PauseMenu : MonoBehaviour
{
	public int windowid = -1;
	// Opened from the start menu: only the settings, and leaving them closes the menu.
	public bool calledfrommain;
	public float mvolume, svolume, dvolume;
	public int vsyc, joystick, joystickid, resolutionid, fps;
	public bool fulls, lowtex, lowshadow, monoaudio, mash;

	static readonly int[] mainwindows = new int[] { 1, 2, 5, 3, 4 };
	static readonly string[] mainlabels = new string[] { "Items", "Skills", "Badges", "Journal", "Settings" };

	int option;
	// The list of the window on screen, an index into Lists().
	int section;
	// Item use: the picked pocket slot and the party member it goes to (-1 when not picking).
	int itemslot = -1;
	int target = -1;
	// Key or button binding: the row waiting for a press (-1 when none).
	int rebinding = -1;
	float cooldown = 10;
	bool closing;
	bool oldpause, oldminipause;
	Transform holder;

	void Awake()
	{
		oldpause = MainManager.instance.pause;
		oldminipause = MainManager.instance.minipause;
		MainManager.instance.pause = true;
		MainManager.instance.minipause = true;
		mvolume = MainManager.musicvolume;
		svolume = MainManager.soundvolume;
		dvolume = MainManager.bleepvolume;
		vsyc = MainManager.vsync;
		joystick = MainManager.usejoystick;
		joystickid = MainManager.forcejoystick;
		resolutionid = MainManager.resolutionindex;
		fps = MainManager.fps;
		fulls = MainManager.fullscreen;
		lowtex = MainManager.lowtexture;
		lowshadow = MainManager.lowshadows;
		monoaudio = MainManager.monoaudio;
		mash = MainManager.mashcommandalt;
	}

	void Start()
	{
		// A window picked before the first frame (|openpause|, the start menu) stays.
		if (windowid == -1)
		{
			ChangeWindow(0);
		}
	}

	void OnDestroy()
	{
		if (MainManager.pausemenu == this)
		{
			MainManager.pausemenu = null;
		}
	}

	/// <summary>
	/// Closes what is on screen and opens window id at its first list.
	/// </summary>
	public void ChangeWindow(int id)
	{
		if (windowid == 4 && id != 4)
		{
			SaveSettings();
		}
		CloseList();
		ClearText();
		itemslot = -1;
		target = -1;
		rebinding = -1;
		section = 0;
		// Back on the main window the window just left stays highlighted.
		option = Mathf.Max(0, Array.IndexOf(mainwindows, windowid));
		windowid = id;
		if (id == 0)
		{
			DrawLabels();
		}
		else
		{
			OpenList(Lists()[0]);
		}
	}

	int[] Lists()
	{
		switch (windowid)
		{
			case 1:
				return new int[] { 0, 1 };
			case 2:
				int[] skills = new int[Mathf.Min(3, MainManager.instance.playerdata.Length)];
				for (int i = 0; i < skills.Length; i++)
				{
					skills[i] = -1 - i;
				}
				return skills;
			case 3:
				return new int[] { 10, 11, 12, 13, 21, 23 };
			case 4:
				return new int[] { 17 };
			default:
				return new int[] { 3 };
		}
	}

	void Update()
	{
		if (cooldown > 0)
		{
			cooldown -= MainManager.TieFramerate(1);
			return;
		}
		if (closing || MainManager.instance.message)
		{
			return;
		}
		if (rebinding > -1)
		{
			Rebind();
		}
		else if (MainManager.GetKey(8))
		{
			Close();
		}
		else if (windowid == 0 || target > -1)
		{
			LabelInput();
		}
		else
		{
			ListInput();
		}
	}

	/// <summary>
	/// The main window and the party pick of an item use: a column of plain labels.
	/// </summary>
	void LabelInput()
	{
		int count = target > -1 ? MainManager.instance.playerdata.Length : mainwindows.Length;
		int current = target > -1 ? target : option;
		int next = current;
		if (MainManager.GetKey(0))
		{
			next = current == 0 ? count - 1 : current - 1;
		}
		else if (MainManager.GetKey(1))
		{
			next = current == count - 1 ? 0 : current + 1;
		}
		if (next != current)
		{
			MainManager.PlayScrollSound();
			if (target > -1)
			{
				target = next;
			}
			else
			{
				option = next;
			}
			DrawLabels();
		}
		else if (MainManager.GetKey(4))
		{
			if (target > -1)
			{
				UseItem();
			}
			else
			{
				MainManager.PlaySound("Confirm", 10);
				ChangeWindow(mainwindows[option]);
			}
		}
		else if (MainManager.GetKey(5))
		{
			MainManager.PlaySound("Cancel", 10);
			if (target > -1)
			{
				target = -1;
				itemslot = -1;
				ClearText();
			}
			else
			{
				Close();
			}
		}
	}

	void ListInput()
	{
		MainManager m = MainManager.instance;
		if (m.cursor != null)
		{
			m.cursor.transform.localPosition = Vector3.Lerp(m.cursor.transform.localPosition, new Vector3(2f, 0.75f - MainManager.listcursor * MainManager.lineheight, 10), MainManager.TieFramerate(0.2f));
		}
		int prev = m.option;
		if (MainManager.GetKey(0) || MainManager.KeyHold(Directions.Up))
		{
			m.UpdateList(true);
		}
		else if (MainManager.GetKey(1) || MainManager.KeyHold(Directions.Down))
		{
			m.UpdateList(false);
		}
		else if (MainManager.GetKey(2))
		{
			Side(-1);
			return;
		}
		else if (MainManager.GetKey(3))
		{
			Side(1);
			return;
		}
		else
		{
			MainManager.ResetKeyHold();
		}
		if (m.option != prev)
		{
			MainManager.ShowItemList(MainManager.listtype, MainManager.listpos, MainManager.listdesc, MainManager.listsell);
		}
		else if (MainManager.GetKey(4))
		{
			Confirm();
		}
		else if (MainManager.GetKey(5))
		{
			MainManager.PlaySound("Cancel", 10);
			if (MainManager.listtype == 19 || MainManager.listtype == 30)
			{
				OpenList(17);
			}
			else if (calledfrommain)
			{
				Close();
			}
			else
			{
				ChangeWindow(0);
			}
		}
	}

	/// <summary>
	/// Left and right: the previous or next list of the window, or a settings value.
	/// </summary>
	void Side(int dir)
	{
		if (MainManager.listtype == 17)
		{
			ChangeSetting(dir);
			return;
		}
		int[] lists = Lists();
		if (lists.Length > 1 && MainManager.listtype != 19 && MainManager.listtype != 30)
		{
			MainManager.PlaySound("PageFlip");
			section = (section + dir + lists.Length) % lists.Length;
			OpenList(lists[section]);
		}
	}

	void Confirm()
	{
		MainManager m = MainManager.instance;
		int type = MainManager.listtype;
		if (m.maxoptions == 0 || MainManager.listvar[m.option] < 0)
		{
			MainManager.PlayBuzzer();
			return;
		}
		switch (type)
		{
			case 0:
				MainManager.PlaySound("Confirm", 10);
				itemslot = m.option;
				target = 0;
				DrawLabels();
				break;
			case 3:
				EquipBadge(MainManager.listvar[m.option]);
				break;
			case 17:
				switch (MainManager.settingsindex[MainManager.listvar[m.option]])
				{
					case 35:
						MainManager.PlaySound("Confirm", 10);
						OpenList(19);
						break;
					case 231:
						MainManager.PlaySound("Confirm", 10);
						OpenList(30);
						break;
					case 36:
						MainManager.PlaySound("Confirm", 10);
						SaveSettings();
						m.StartCoroutine(MainManager.SetText("|exitgame|", Vector3.zero, transform));
						closing = true;
						break;
				}
				break;
			case 19:
			case 30:
				// Row 0 of the controller list is its heading.
				if (type == 30 && m.option == 0)
				{
					MainManager.PlayBuzzer();
				}
				else
				{
					MainManager.PlaySound("Confirm", 10);
					rebinding = m.option;
					cooldown = 5;
				}
				break;
			default:
				MainManager.PlayBuzzer();
				break;
		}
	}

	/// <summary>
	/// The next key (list 19) or controller button (list 30) pressed is bound to the waiting row.
	/// </summary>
	void Rebind()
	{
		if (MainManager.listtype == 19)
		{
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
			{
				if (k != KeyCode.None && k < KeyCode.Mouse0 && Input.GetKeyDown(k))
				{
					InputIO.keys[rebinding] = k;
					EndRebind();
					return;
				}
			}
		}
		else
		{
			for (int b = 0; b < 20; b++)
			{
				if (Input.GetKeyDown(KeyCode.JoystickButton0 + b))
				{
					MainManager.joybinds[rebinding - 1] = b;
					InputIO.GetJoyButtons();
					EndRebind();
					return;
				}
			}
		}
	}

	void EndRebind()
	{
		rebinding = -1;
		cooldown = 5;
		MainManager.PlaySound("Confirm", 10);
		Redraw();
	}

	/// <summary>
	/// Uses the picked item of the first pocket on the picked party member, as a battle item use
	/// does: a downed member takes only a revive, battle-only items and items with no use refuse.
	/// </summary>
	void UseItem()
	{
		MainManager m = MainManager.instance;
		int id = m.items[0][itemslot];
		MainManager.ItemUse use = MainManager.GetItemUse(id);
		bool usable = false;
		bool revive = false;
		for (int i = 0; i < use.usetype.Length; i++)
		{
			if (use.usetype[i] == MainManager.ItemUsage.Battle)
			{
				usable = false;
				break;
			}
			if (use.usetype[i] != MainManager.ItemUsage.None)
			{
				usable = true;
			}
			if (use.usetype[i] == MainManager.ItemUsage.Revive || use.usetype[i] == MainManager.ItemUsage.ReviveAll)
			{
				revive = true;
			}
		}
		if (!usable || (m.playerdata[target].hp <= 0 && !revive))
		{
			MainManager.PlayBuzzer();
			return;
		}
		MainManager.lastitemuser = target;
		m.items[0].RemoveAt(itemslot);
		for (int i = 0; i < use.usetype.Length; i++)
		{
			MainManager.DoItemEffect(use.usetype[i], use.values[i], target);
		}
		target = -1;
		itemslot = -1;
		ClearText();
		OpenList(0);
	}

	/// <summary>
	/// Equips an unequipped badge to the party when the BP left covers its cost, or takes an
	/// equipped one off and gives its BP back.
	/// </summary>
	void EquipBadge(int index)
	{
		MainManager m = MainManager.instance;
		int[] badge = m.badges[index];
		int cost = Mathf.Clamp(Convert.ToInt32(MainManager.badgedata[badge[0], 2]), 0, m.flags[613] ? 1 : 999);
		if (badge[1] == -2)
		{
			if (m.bp < cost)
			{
				MainManager.PlayBuzzer();
				return;
			}
			m.bp -= cost;
			badge[1] = -1;
		}
		else
		{
			m.bp += cost;
			badge[1] = -2;
		}
		MainManager.PlaySound("Confirm", 10);
		MainManager.ApplyBadges();
		Redraw();
	}

	/// <summary>
	/// Steps the highlighted setting by dir. The rows are the settingsindex texts: 33, 34 and 160
	/// the volumes, 28 resolution, 29 full screen, 32 downsample, 116 antialias, 30 and 31 low
	/// shadows and textures, 147 outlines, 140 wind, 156 particles, 80 frame rate, 157 controller
	/// mode, 183 vsync, 222 controller, 239 music after battle, 245 mash, 261 mono audio.
	/// </summary>
	void ChangeSetting(int dir)
	{
		int row = MainManager.settingsindex[MainManager.listvar[MainManager.instance.option]];
		switch (row)
		{
			case 33:
				mvolume = Volume(mvolume, dir);
				break;
			case 34:
				svolume = Volume(svolume, dir);
				break;
			case 160:
				dvolume = Volume(dvolume, dir);
				break;
			case 28:
				resolutionid = Wrap(resolutionid + dir, 0, MainManager.resolution.Length - 1);
				break;
			case 29:
				fulls = !fulls;
				break;
			case 32:
				MainManager.downsample = Wrap(MainManager.downsample + dir, 0, MainManager.downsamples.Length - 1);
				break;
			case 116:
				FXAA fxaa = MainManager.MainCamera.GetComponent<FXAA>();
				fxaa.enabled = !fxaa.enabled;
				break;
			case 30:
				lowshadow = !lowshadow;
				break;
			case 31:
				lowtex = !lowtex;
				break;
			case 147:
				MainManager.enableoutline = Wrap(MainManager.enableoutline + dir, 0, 2);
				break;
			case 140:
				MainManager.nowindeffect = !MainManager.nowindeffect;
				break;
			case 156:
				MainManager.particlelevel = Wrap(MainManager.particlelevel + dir, 0, 2);
				break;
			case 80:
				fps = Wrap(fps + dir, 0, 2);
				break;
			case 157:
				joystick = Wrap(joystick + dir, 0, 5);
				// Mode 4 names a layout from precjoystring, the others a connected controller.
				joystickid = joystick == 4 ? 0 : -1;
				break;
			case 183:
				vsyc = vsyc == 0 ? 1 : 0;
				break;
			case 222:
				if (joystick == 4)
				{
					joystickid = Wrap(joystickid + dir, 0, MainManager.precjoystring.Length - 1);
				}
				else
				{
					joystickid = Wrap(joystickid + dir, -1, MainManager.Controllers().Length - 1);
				}
				break;
			case 239:
				MainManager.keepmusicafterbattle = !MainManager.keepmusicafterbattle;
				break;
			case 245:
				mash = !mash;
				break;
			case 261:
				monoaudio = !monoaudio;
				break;
			default:
				return;
		}
		MainManager.PlayScrollSound();
		Redraw();
	}

	static float Volume(float volume, int dir)
	{
		return Mathf.Clamp01(Mathf.Round(volume * 10 + dir) / 10f);
	}

	static int Wrap(int value, int min, int max)
	{
		if (value > max)
		{
			return min;
		}
		if (value < min)
		{
			return max;
		}
		return value;
	}

	/// <summary>
	/// Writes the settings copies back, applies them and saves the settings file.
	/// </summary>
	void SaveSettings()
	{
		MainManager.musicvolume = mvolume;
		MainManager.soundvolume = svolume;
		MainManager.bleepvolume = dvolume;
		MainManager.vsync = vsyc;
		MainManager.usejoystick = joystick;
		MainManager.forcejoystick = joystickid;
		MainManager.resolutionindex = resolutionid;
		MainManager.fps = fps;
		MainManager.fullscreen = fulls;
		MainManager.lowtexture = lowtex;
		MainManager.lowshadows = lowshadow;
		MainManager.monoaudio = monoaudio;
		MainManager.mashcommandalt = mash;
		MainManager.ApplySettings();
		InputIO.SaveSettings();
	}

	void OpenList(int type)
	{
		CloseList();
		MainManager.SetUpList(type, type < 10, false);
		// The settings rows carry their values and arrows up to 9 right of each bar: that list
		// opens further left, so that they stay on screen.
		MainManager.ShowItemList(type, type == 17 ? new Vector2(-5, MainManager.defaultlistpos.y) : MainManager.defaultlistpos, MainManager.listdesc, MainManager.listsell);
	}

	/// <summary>
	/// Rebuilds the list on screen where it stands (rows can change with a setting).
	/// </summary>
	void Redraw()
	{
		MainManager.listY = -1;
		MainManager.ShowItemList(MainManager.listtype, MainManager.listpos, MainManager.listdesc, MainManager.listsell);
	}

	void CloseList()
	{
		if (MainManager.instance.itemlist != null)
		{
			MainManager.instance.DestroyList();
		}
		MainManager.instance.inlist = false;
	}

	/// <summary>
	/// The main window's labels, or the party to give the picked item to; "> " marks the
	/// highlighted line.
	/// </summary>
	void DrawLabels()
	{
		ClearText();
		holder = new GameObject("PauseText").transform;
		holder.parent = MainManager.GUICamera.transform;
		holder.localPosition = new Vector3(-6, 3, 10);
		MainManager m = MainManager.instance;
		int count = target > -1 ? m.playerdata.Length : mainlabels.Length;
		for (int i = 0; i < count; i++)
		{
			string label = target > -1 ? m.playerdata[i].entityname + " " + m.playerdata[i].hp + "/" + m.playerdata[i].maxhp : mainlabels[i];
			bool marked = i == (target > -1 ? target : option);
			m.StartCoroutine(MainManager.SetText("|single|" + (marked ? "> " : "  ") + label, new Vector3(0, -i * MainManager.lineheight), holder));
		}
	}

	void ClearText()
	{
		if (holder != null)
		{
			MainManager.DestroyText(holder);
			Destroy(holder.gameObject);
			holder = null;
		}
	}

	/// <summary>
	/// Back to the game: the pause state from before the menu comes back, and the menu's object
	/// goes at the end of the frame (OnDestroy then clears MainManager.pausemenu).
	/// </summary>
	void Close()
	{
		if (windowid == 4)
		{
			SaveSettings();
		}
		closing = true;
		CloseList();
		ClearText();
		MainManager.instance.pause = oldpause;
		MainManager.instance.minipause = oldminipause;
		Destroy(gameObject);
	}
}

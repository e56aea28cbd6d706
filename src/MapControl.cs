using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The root of a loaded map (Prefabs/Maps/&lt;Maps name&gt;): its entities, dialogue lines,
/// music, camera limits, interiors and battle look.
/// </summary>
public class MapControl : MonoBehaviour
{
	public enum BattleLeafType
	{
		Leaf,
		Bee
	}

	public MainManager.Maps mapid;
	public MainManager.Areas areaid;
	public EntityControl[] entities;
	public List<EntityControl> tempfollowers = new List<EntityControl>();
	public EntityControl chompy;
	// Dialogue lines of this map, read by index; loaded from Data/Dialogues<language>/<map name>
	// when the prefab holds none.
	public string[] dialogues;
	public AudioClip[] music = new AudioClip[0];
	public int musicid = -1;
	public bool nobattlemusic;
	public Vector3 camlimitpos = Vector3.one * 999f;
	public Vector3 camlimitneg = Vector3.one * -999f;
	public Vector3 camoffset = MainManager.defaultcamoffset;
	public Vector3 camangle = MainManager.defaultcamangle;
	public bool cantcompass;
	public BattleLeafType battleleaftype;
	public Color battleleafcolor = Color.white;
	public float expmulti = 1f;
	public float fogend = 100f;
	public bool useglobalcommand;
	public int currentline = -1;
	public bool englishbreakfix;
	public bool icemap;
	public Transform mainmesh;
	public GameObject[] insides = new GameObject[0];
	public bool[] mapflags = new bool[20];

	Vector3 startlimitpos, startlimitneg;
	bool setup;

	void Awake()
	{
		if (entities == null || entities.Length == 0)
		{
			entities = GetComponentsInChildren<EntityControl>();
		}
	}

	void Start()
	{
		SetUp();
	}

	/// <summary>
	/// Reads the map's own parts once: map id (from the object name LoadMap gives it), dialogue
	/// lines, entity list and default camera limits, then starts the map music.
	/// </summary>
	void SetUp()
	{
		if (setup)
		{
			return;
		}
		setup = true;
		int id;
		if (int.TryParse(name, out id))
		{
			mapid = (MainManager.Maps)id;
		}
		if (dialogues == null || dialogues.Length == 0)
		{
			TextAsset t = Resources.Load<TextAsset>("Data/Dialogues" + MainManager.languageid + "/" + mapid);
			dialogues = t != null ? t.ToString().Replace("\r\n", "\n").Split('\n') : new string[0];
		}
		if (mainmesh == null)
		{
			mainmesh = transform;
		}
		for (int i = 0; i < entities.Length; i++)
		{
			if (entities[i] != null && entities[i].npcdata != null)
			{
				entities[i].npcdata.mapid = i;
			}
		}
		startlimitpos = camlimitpos;
		startlimitneg = camlimitneg;
		MainManager.instance.areaid = (int)areaid;
		if (!MainManager.instance.inevent && !MainManager.instance.inbattle && music.Length > 0 && musicid > -1)
		{
			MainManager.ChangeMusic();
		}
	}

	/// <summary>
	/// Opens the camera limits; with save the current ones are kept to be restored later.
	/// </summary>
	public void RemoveLimit(bool save)
	{
		if (save)
		{
			MainManager.tempmaplp = camlimitpos;
			MainManager.tempmapln = camlimitneg;
		}
		camlimitpos = Vector3.one * 999f;
		camlimitneg = Vector3.one * -999f;
	}

	/// <summary>
	/// Puts back the limits kept by RemoveLimit(true) (saved) or the map's starting limits.
	/// </summary>
	public void RestoreLimit(bool saved)
	{
		if (saved)
		{
			camlimitpos = MainManager.tempmaplp;
			camlimitneg = MainManager.tempmapln;
		}
		else
		{
			camlimitpos = startlimitpos;
			camlimitneg = startlimitneg;
		}
	}

	/// <summary>
	/// Entering an interior through door uses the door's vectordata[0]/[1] as the camera limits
	/// (positive, negative); outside, the map's starting limits come back.
	/// </summary>
	public void SetTCLimits(NPCControl door)
	{
		if (MainManager.instance.insideid > -1 && door != null && door.vectordata.Length > 1)
		{
			camlimitpos = door.vectordata[0];
			camlimitneg = door.vectordata[1];
		}
		else
		{
			camlimitpos = startlimitpos;
			camlimitneg = startlimitneg;
		}
	}

	/// <summary>
	/// Entities that belong to an interior are shown only while the party is in it.
	/// </summary>
	public void RefreshInsides(bool inside, NPCControl door)
	{
		for (int i = 0; i < entities.Length; i++)
		{
			if (entities[i] != null && entities[i].npcdata != null && entities[i].npcdata.insideid > -1)
			{
				entities[i].gameObject.SetActive(inside && entities[i].npcdata.insideid == MainManager.instance.insideid);
			}
		}
	}

	/// <summary>
	/// Hides the outside renderers of the main mesh while an interior is open.
	/// </summary>
	public void HideRenders()
	{
		bool outside = MainManager.instance.insideid == -1;
		for (int i = 0; i < mainmesh.childCount; i++)
		{
			Transform c = mainmesh.GetChild(i);
			if (System.Array.IndexOf(insides, c.gameObject) > -1)
			{
				continue;
			}
			Renderer[] r = c.GetComponentsInChildren<Renderer>();
			for (int j = 0; j < r.Length; j++)
			{
				r[j].enabled = outside;
			}
		}
	}

	/// <summary>
	/// The children of the main mesh at the given indices.
	/// </summary>
	public Transform[] GetChilds(params int[] ids)
	{
		Transform[] t = new Transform[ids.Length];
		for (int i = 0; i < ids.Length; i++)
		{
			t[i] = mainmesh.GetChild(ids[i]);
		}
		return t;
	}

	public void StopMovingEntities()
	{
		for (int i = 0; i < entities.Length; i++)
		{
			if (entities[i] != null)
			{
				entities[i].StopMoving();
			}
		}
	}

	public void RefreshSoundVolume()
	{
		AudioSource[] s = GetComponentsInChildren<AudioSource>();
		for (int i = 0; i < s.Length; i++)
		{
			if (s[i].GetComponent<EntityControl>() == null)
			{
				s[i].volume = MainManager.soundvolume;
			}
		}
	}
}

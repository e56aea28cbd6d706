using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{
    /// <summary>
    /// Gives the party one thing through the giveitem text command, which opens its own message:
    /// type -1 money, 0 and 1 the two item lists, 2 a badge, 3 a crystal berry. after is the line
    /// shown once the item is taken (negative ids are common lines); without it the common
    /// no-reply line -11 is used, as PromptYesNo does.
    /// </summary>
    void GiveItem(int type, int id, int after = -11)
    {
        MainManager.instance.StartCoroutine(MainManager.SetText("|giveitem," + type + "," + id + "," + after + "|", true, Vector3.zero, null, call));
    }

    /// <summary>
    /// Returns the map's camera limits as { camlimitneg, camlimitpos } for ReturnMapLimits. With
    /// remove, the limits are also opened up for the scene.
    /// </summary>
    Vector3[] SaveMapLimits(bool remove = false)
    {
        Vector3[] limits = new Vector3[] { MainManager.map.camlimitneg, MainManager.map.camlimitpos };
        if (remove)
        {
            RemoveMapLimits();
        }
        return limits;
    }

    /// <summary>
    /// Puts back limits taken by SaveMapLimits.
    /// </summary>
    void ReturnMapLimits(Vector3[] limits)
    {
        MainManager.map.camlimitneg = limits[0];
        MainManager.map.camlimitpos = limits[1];
    }

    /// <summary>
    /// Opens the camera limits wide, the same way the minigame command does.
    /// </summary>
    void RemoveMapLimits()
    {
        MainManager.map.camlimitneg = Vector3.one * -999;
        MainManager.map.camlimitpos = Vector3.one * 999;
    }

    /// <summary>
    /// A random enemy id for the random trial mode, drawn from the enemies that the trial table
    /// (Data/Trials, one battle of comma-separated ids per line) holds.
    /// </summary>
    int GetRandomEnemy()
    {
        List<int> pool = new List<int>();
        string[] lines = Resources.Load<TextAsset>("Data/Trials").ToString().Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            string[] ids = lines[i].Split(',');
            for (int j = 0; j < ids.Length; j++)
            {
                if (ids[j].Trim() != string.Empty)
                {
                    pool.Add(Convert.ToInt32(ids[j]));
                }
            }
        }
        return pool[UnityEngine.Random.Range(0, pool.Count)];
    }
}

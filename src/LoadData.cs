using UnityEngine;

// What MainManager.Load reads from a save file: the whole file (loadpos) or, in lite mode, the
// summary shown on the file select (name, challenges, level, place and play time).
public struct LoadData
{
	public string filename;
	public bool[] challenges;
	public Vector3 loadpos;
	public int level, mapid, areaid, timeh, timem, times, progression;
}

using UnityEngine;

// Per-kind entity settings, one line of Data/EntityValues per AnimIDs value (MainManager.LoadEntityData
// fills the array elements in place, so this is a struct).
public struct Entity_Data
{
	public float shadowsize, bleeppitch, minheight, startheight, startbobspd, startbobfreq;
	public int bleepid, basestate, basewalk;
	public Vector3 startscale, modelscale, modeloffset, freezesize, freezeoffset, freezeflipoffset;
	public bool ismodel, shakeondrop, diganim, dontoverridejump, freezenofall, noshadow, hasiceanim;
	public bool noflyanim, forceshadow, Object;
	public string[] preloaddata;
	public EntityControl.WalkType walktype;
}

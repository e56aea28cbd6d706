/*
 * Three cutscene coroutines of the partial EventControl class, each ending with one idle frame and
 * then EndEvent. Event127 fades out, hides the party and current map, loads the BugariaFull prefab
 * framed by a RoundTransition sprite, and lets the player orbit the camera until key 5 is pressed.
 * It then restores the fog, field of view, map limits and visibility it saved, and updates journal
 * entry 26. Event128 stages an ambush by entities 9, 10 and 11, runs a battle, plays their
 * retreat, walks the party on and sets flag 334. Event129 animates three map mesh pieces falling
 * in sequence, removes entities 4 to 6, and sets flag 335.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class EventControl : MonoBehaviour
{
	IEnumerator Event127()
	{
		MainManager.player.entity.FaceTowards(call.transform.position);
		MainManager.PlayTransition(0, 999, 0.05f);
		yield return null;
		// The fog end distance is saved here because it is set to 100 below and put back after the
		// view closes.
		float fogend = RenderSettings.fogEndDistance;
		SpriteRenderer trans = MainManager.GetTransitionSprite();
		// The scene swap below must wait until the transition sprite is nearly opaque, so it
		// happens out of sight.
		while(trans.color.a < 0.95f){yield return null;}
		yield return halfsec;

		// The limits are saved before removal, and ReturnMapLimits restores them after the view;
		// without that the camera would stay unbounded.
		Vector3[] maplimit = SaveMapLimits();
		RemoveMapLimits();
		for(int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			MainManager.instance.playerdata[i].entity.gameObject.SetActive(false);
		}
		MainManager.map.gameObject.SetActive(false);

		// A second sprite is parented to the GUI camera, and its material's _Cutoff is ramped from
		// 0 to 0.35 on entry and back to 0 on exit.
		trans = (Instantiate(Resources.Load("Prefabs/Objects/RoundTransition"), MainManager.GUICamera.transform) as GameObject).GetComponent<SpriteRenderer>();
		trans.color = Color.black;
		trans.material.color = Color.black;
		trans.material.SetFloat("_Cutoff", 0);

		RenderSettings.fogEndDistance = 100;
		float fov = MainManager.MainCamera.fieldOfView;
		MainManager.MainCamera.fieldOfView = 30;
		GameObject map = Instantiate(Resources.Load("Prefabs/Objects/BugariaFull")) as GameObject;

		MainManager.SetCamera(null, new Vector3(-17, 25, 4), 1, new Vector3(0f, 0.2f, 0f), new Vector3(50, 90));
		yield return null;
		yield return halfsec;
		MainManager.PlayTransition(1, 0);
		// The loop runs while t < 41, and t grows by TieFramerate(1) each frame. On the last step
		// t/40 can exceed 1, but Mathf.Lerp clamps it, so the cutoff ends at exactly 0.35; at t =
		// 20 it is 0.175.
		for (float t = 0; t < 40 + 1; t += MainManager.TieFramerate(1))
		{
			trans.material.SetFloat("_Cutoff", Mathf.Lerp(0, 0.35f, t / 40));
			yield return null;
		}

		MainManager.instance.camspeed = 0.05f;

		// The button is set up with key id 5, the same key whose press ends the loop below.
		GameObject exitbutton = new GameObject().AddComponent<ButtonSprite>().SetUp(5, -1, "|color,4|" + MainManager.menutext[44], new Vector3(5.25f, -4.3f, 0.5f), Vector3.one * 0.5f, 1500, MainManager.GUICamera.transform).gameObject;
		while(!MainManager.GetKey(5))
		{
			float framestep = MainManager.TieFramerate(1f);
			bool pressing = false;
			// Each opposing pair uses else-if, so holding both applies only the first key. The
			// steps are scaled by framestep, so turning moves 2 per tied frame whatever the
			// framerate.
			if(MainManager.GetKey(0, true)){
				pressing = true;
				MainManager.instance.camangleoffset += new Vector3(-2, 0) * framestep;
			}else if(MainManager.GetKey(1, true)){
				pressing = true;
				MainManager.instance.camangleoffset += new Vector3(2, 0) * framestep;
			}
			if(MainManager.GetKey(2, true)){
				pressing = true;
				MainManager.instance.camangleoffset += new Vector3(0, -2) * framestep;
			}else if(MainManager.GetKey(3, true)){
				pressing = true;
				MainManager.instance.camangleoffset += new Vector3(0, 2) * framestep;
			}
			// The click only plays when sound channel 5 is idle, so a held key repeats it instead
			// of restarting it every frame.
			if(pressing && !MainManager.sounds[5].isPlaying){MainManager.PlaySound("Click3", 5, 1.1f);}
			// x is clamped to -10..50 and y to 30..155; from y = 154, pressing up adds 2 and the
			// result is held at 155.
			MainManager.instance.camangleoffset = new Vector3(Mathf.Clamp(MainManager.instance.camangleoffset.x, -10, 50), Mathf.Clamp(MainManager.instance.camangleoffset.y, 30, 155), MainManager.instance.camangleoffset.z);
			yield return null;
		}
		Destroy(exitbutton);
		for (float t = 0; t < 40 + 1; t += MainManager.TieFramerate(1))
		{
			trans.material.SetFloat("_Cutoff", Mathf.Lerp(0.35f, 0, t / 40));
			yield return null;
		}
			
		yield return halfsec;

		// The teardown runs after a fade to black has started and one frame has passed. It undoes
		// the setup: sprite and prefab removed, map and party shown, fog, FOV and limits restored.
		MainManager.PlayTransition(0, 0);
		yield return null;
		Destroy(trans.gameObject);
		Destroy(map);
		MainManager.map.gameObject.SetActive(true);
		for(int i = 0; i < MainManager.instance.playerdata.Length; i++)
		{
			MainManager.instance.playerdata[i].entity.gameObject.SetActive(true);
		}
		RenderSettings.fogEndDistance = fogend;
		MainManager.MainCamera.fieldOfView = fov;

		ReturnMapLimits(maplimit);
		MainManager.ResetCamera(true);
		yield return null;

		MainManager.PlayTransition(1, 0, 0.05f);
		yield return null;
		trans = MainManager.GetTransitionSprite();
		while(trans.color.a > 0.05f){yield return null;}

		// The journal update only runs when librarystuff[0, 26] is still false, so a repeat
		// viewing does not update it again.
		if (!MainManager.instance.librarystuff[0, 26]) {MainManager.UpdateJounal(MainManager.Library.Discovery, 26);}

		yield return null;
		EndEvent();
	}

	IEnumerator Event128()
	{
		MainManager.FadeMusic(0.05f);
		MainManager.SetCamera(null, new Vector3(1.25f, 6, 52), 0.1f);
		// e[0] (id 1000) walks with the party; e[1] to e[3] are locked and moved to layer 9, since
		// their positions are written directly during the entrance below.
		EntityControl[] p = MainManager.GetPartyEntities(true);
		EntityControl[] e = MainManager.GetEntities(new int[] { 1000, 9, 10, 11 });
		for (int i = 0; i < e.Length; i++)
		{
			e[i].alwaysactive = true;

			if (i > 0)
			{
				e[i].LockRigid(true);
				e[i].gameObject.layer = 9;
			}
		}

		p[0].MoveTowards(1, 6, 51.9f);
		p[1].MoveTowards(3.2f, 6, 50.7f);
		p[2].MoveTowards(-0.3f, 6, 50.4f);

		e[0].MoveTowards(-2.2f, 6, 50.6f);
		// Chompy is optional on this map, so every use below checks it for null.
		if(MainManager.map.chompy != null){MainManager.map.chompy.MoveTowards(2.1f, 6, 52);}
		
		// Waits until both the party and e[0] have finished their walks.
		while(!MainManager.PartyIsNotMoving() || e[0].forcemove){yield return null;}
		yield return halfsec;
		for (int i = 0; i < p.Length; i++)
		{
			p[i].flip = true;
			p[i].backsprite = false;
		}
		if(MainManager.map.chompy != null){MainManager.map.chompy.flip = true;}
		e[0].flip = true;
		e[0].emoticonoffset = new Vector3(0, 3, -0.1f);

		yield return halfsec;
		// The first two children of the map mesh are shaken together as the fence.
		Transform[] fence = new Transform[] { MainManager.map.mainmesh.GetChild(0), MainManager.map.mainmesh.GetChild(1) };
		for(int i = 0; i < p.Length; i++)
		{
			p[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
		}
		e[0].Emoticon(MainManager.Emoticons.Exclamation, 60);

		for (int i = 0; i < fence.Length; i++)
		{
			StartCoroutine(MainManager.ShakeObject(fence[i], new Vector3(0.1f, 0), 90, true));
		}
		MainManager.PlaySound("LeafGangAmbush");

		yield return new WaitForSeconds(1.5f);

		for (int i = 0; i < p.Length; i++)
		{
			p[i].animstate = 13;
		}
		e[0].animstate = 13;
		e[0].flip = false;
		MainManager.ChangeMusic("Tension");
		e[2].overrideflip = true;
		e[3].flip = true;
		// Thirty-one frame steps move the three entities in: e[1] and e[3] follow BeizierCurve3
		// arcs with heights 6.5 and 5, while e[2] moves in a straight line.
		for (float t = 0; t < 30 + 1; t += MainManager.TieFramerate(1))
		{
			e[1].transform.position = MainManager.BeizierCurve3(new Vector3(4.95f, 6, 55.3f), new Vector3(5.2f, 6, 52.25f), 6.5f, t / 30);
			e[2].transform.position = Vector3.Lerp(new Vector3(8.2f, 6, 54.66f), new Vector3(8, 6, 51.5f), t / 30);
			e[3].transform.position = MainManager.BeizierCurve3(new Vector3(-4.2f, 6, 53.6f), new Vector3(-4.3f, 6, 51), 5, t / 30);
			yield return null;
		}

		for (int i = 1; i < e.Length; i++)
		{
			e[i].animstate = 5;
		}

		yield return halfsec;
		// The dialogue runs on MainManager.instance; this loop waits until message clears before
		// the battle starts.
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1] + "|breakend|", true, Vector3.zero, e[1].transform));
		while(MainManager.instance.message){yield return null;}

		// A one-second wait comes before polling MainManager.battle, so the loop does not see null
		// before the battle exists.
		StartCoroutine(BattleControl.StartBattle(new int[] { 65, 66, 67 }, -1, -1, "Miniboss"));
		yield return sec;
		while(MainManager.battle != null){yield return null;}

		// After the battle, the locks and flip overrides set during the entrance are undone.
		MainManager.ResetEntitySpeed(true);
		for(int i = 0; i < p.Length; i++)
		{
			p[i].flip = true;
			p[i].animstate = 13;
		}
		for (int i = 1; i < e.Length; i++)
		{
			e[i].animstate = 11;
			e[i].LockRigid(false);
			e[i].overrideflip = false;
		}
		MainManager.SetCamera(null, new Vector3(1.25f, 6, 52), 1);

		yield return null;
		MainManager.FadeOut();
		yield return sec;

		MainManager.instance.StartCoroutine(MainManager.SetText("|shaky||boxstyle,1|" + MainManager.map.dialogues[2], true, Vector3.zero, e[1].transform));
		while(MainManager.instance.message){yield return null;}
		MainManager.PlaySound("Flee");
		e[1].MoveTowards(new Vector3(12.55f, 6, 54), 2);
		e[2].MoveTowards(new Vector3(12.55f, 6, 54), 2);
		e[3].MoveTowards(new Vector3(-9.88f, 6, 49.87f), 2);
		// Continues only once all four entities in e have stopped moving.
		while(!MainManager.EntitiesAreNotMoving(e)){yield return null;}

		yield return halfsec;
		MainManager.SetCamera(null, new Vector3(0.35f, 6, 53), 0.03f);
		for(int i = 0; i < p.Length; i++)
		{
			p[i].animstate = 0;
			p[i].flip = false;
		}
		if (MainManager.map.chompy != null) { MainManager.map.chompy.flip = false; }
		e[0].animstate = 0;
		e[0].flip = true;

		yield return halfsec;
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3], true, Vector3.zero, p[2].transform));
		while (MainManager.instance.message) { yield return null; }

		// The three ambushers are destroyed only after the closing dialogue, since e[1] anchors
		// the earlier lines.
		for (int i = 1; i < e.Length; i++)
		{
			Destroy(e[i].gameObject);
		}

		// The loop ends only when temproutine becomes null.
		temproutine = StartCoroutine(PartyMover(false));
		while(temproutine != null){yield return null;}
		MainManager.ResetCamera();

		MainManager.ChangeMusic();
		MainManager.instance.flags[334] = true;

		yield return null;
		EndEvent();
	}

	IEnumerator Event129()
	{
		MainManager.PlaySound("Rumble", -1, 1, 1, true);
		MainManager.PlaySound("BigHit");
		// The saved camera limits are restored just before EndEvent.
		Vector3[] camlimit = SaveMapLimits(true);
		if (call != null) { Destroy(call.gameObject); }
		// The pieces and the particle group are fixed child indices 2 to 5 of the map mesh.
		Transform[] pieces = new Transform[] { MainManager.map.mainmesh.GetChild(2), MainManager.map.mainmesh.GetChild(3), MainManager.map.mainmesh.GetChild(4) };
		EntityControl[] en = MainManager.GetEntities(new int[] {4, 5, 6});
		ParticleSystem[] part = MainManager.map.mainmesh.GetChild(5).GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < en.Length; i++)
		{
			en[i].LockRigid(true);
			en[i].animstate = 11;
		}

		float t = 0;
		float t2 = 60;
		// The piece's StaticModelAnim is turned off before the loop below writes its rotation
		// directly.
		pieces[0].GetComponent<StaticModelAnim>().enabled = false;
		MainManager.ShakeScreen(0.1f);
		StartCoroutine(MainManager.ShakeObject(pieces[0], new Vector3(0.1f, 0), 50, true));
		yield return sec;
		MainManager.SetCamera(null, new Vector3(52, 5.5f, 3), 1, MainManager.defaultcamoffset, new Vector3(10, 40));
		MainManager.StopSound("Rumble");
		MainManager.PlaySound("Rumble3");
		while (t < t2 + 1)
		{
			// The first half of the swing uses SmoothStep and the second Lerp; both give 27.5 at
			// t/t2 = 0.5, so the switch causes no jump.
			float an = t / t2 < 0.5f ? Mathf.SmoothStep(0, 55, t / t2) : Mathf.Lerp(0, 55, t / t2);
			pieces[0].localEulerAngles = new Vector3(0, an, 90);
			t += MainManager.TieFramerate(1);
			yield return null;
		}
		MainManager.PlaySound("Thud4");
		MainManager.ShakeScreen(0.15f);
		StartCoroutine(MainManager.ShakeObject(pieces[1], new Vector3(0.1f, 0), 50, true));

		t = 0;
		t2 = 30;
		Vector3 pos = pieces[0].localPosition;
		part[0].Play();
		part[1].Play();
		while (t < t2 + 1)
		{
			float framestep = MainManager.TieFramerate(1);
			// The piece arcs from its current spot toward (55.5, -13, -10), spinning 10 degrees
			// per frame step.
			pieces[0].localPosition = MainManager.BeizierCurve3(pos, new Vector3(55.5f, -13, -10), 2, t / t2);
			pieces[0].Rotate(0, 0, 10 * framestep);
			t += framestep;
			yield return null;
		}

		t = 0;
		t2 = 57;
		pos = pieces[1].localPosition;
		MainManager.SetCamera(null, new Vector3(47, 5.5f, -3.5f), 0.02f, MainManager.defaultcamoffset, new Vector3(10, 43));
		Vector3 target = new Vector3(58.22f, -6.53f, 3.9f);
		MainManager.PlaySound("Creak2");
		for(int i = 0; i < en.Length; i++)
		{
			en[i].flip = true;
			// Each entity is forced 25 units along x as the second piece tips over.
			en[i].ForceMove(en[i].transform.position + new Vector3(25, 0), 40f, 1, 1);
		}
		// In the second half, t gets an extra 0.5 step per frame, so that half plays 1.5 times as
		// fast. With t2 = 57 the first half takes about 29 frames and the rest about 19.
		while (t < t2 + 1)
		{
			if(t/t2 < 0.5f)
			{
				pieces[1].localPosition = MainManager.SmoothLerp(pos, target, t / t2);
				pieces[1].localEulerAngles = MainManager.SmoothLerp(new Vector3(0, 90, 0), new Vector3(3.533f, 90.68f, -93.208f), t / t2);
			}
			else
			{
				t += MainManager.TieFramerate(0.5f);
				pieces[1].localPosition = Vector3.Lerp(pos, target, t / t2);
				pieces[1].localEulerAngles = Vector3.Lerp(new Vector3(0, 90, 0), new Vector3(3.533f, 90.68f, -93.208f), t / t2);
			}

			t += MainManager.TieFramerate(1);
			yield return null;
		}
		MainManager.PlaySound("Thud5");
		part[1].Stop();
		part[2].Play();

		for (int i = 0; i < en.Length; i++) { Destroy(en[i].gameObject); }

		StartCoroutine(MainManager.ShakeObject(pieces[2], new Vector3(0.1f, 0), 50, true));
		MainManager.ShakeScreen(0.15f);
		yield return new WaitForSeconds(0.45f);

		t = 0;
		MainManager.SetCamera(null, new Vector3(45.7f, 5, -10.6f), 0.02f, MainManager.defaultcamoffset, new Vector3(10, 6));
		part[3].Play();
		MainManager.PlaySound("Creak3");
		// t2 is still 57 here, so this swing splits its halves the same way, with the extra step
		// added after the angle is set.
		while (t < t2 + 1)
		{
			if (t / t2 < 0.5f)
			{
				pieces[2].localEulerAngles = new Vector3(-180, Mathf.SmoothStep(-177.77f, -286.8f, t / t2), 180);
			}
			else
			{
				pieces[2].localEulerAngles = new Vector3(-180, Mathf.Lerp(-177.77f, -286.8f, t / t2), 180);
				t += MainManager.TieFramerate(0.5f);
			}

			t += MainManager.TieFramerate(1);
			yield return null;
		}
		MainManager.PlaySound("WaterSplash", -1, 0.6f);
		MainManager.PlaySound("WaterOut", -1, 0.5f);
		part[3].Stop();
		GameObject splash = Instantiate(Resources.Load("Prefabs/Objects/WaterSplash"), new Vector3(47.3f, -2, -5.85f), Quaternion.identity) as GameObject;
		splash.transform.localScale = Vector3.one * 4.5f;
		// The splash object is removed 0.75 seconds after it spawns.
		Destroy(splash, 0.75f);
		MainManager.ShakeScreen(0.2f);
		yield return new WaitForSeconds(1.55f);

		ReturnMapLimits(camlimit);
		MainManager.ResetCamera();
		MainManager.instance.flags[335] = true;

		yield return null;
		EndEvent();
	}
}

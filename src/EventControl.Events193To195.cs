using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using T = MainManager;

public partial class EventControl : MonoBehaviour
{
	IEnumerator Event193()
	{
		// The party is captured before any map load; these same entities are hidden before map 218
		// and shown again after map 229.
		EntityControl[] p = T.GetPartyEntities();
		if (T.CurrentMap() == MainManager.Maps.RubberPrisonOffice) {
			T.PlaySound("Thud");
			T.ShakeScreen(0.1f, 0.5f);
			yield return sec;
			T.FadeIn(0.05f);
			yield return sec;
			yield return halfsec;
			// The party is hidden during the bridge view and turned back on only after the second
			// map load.
			for (int i = 0; i < p.Length; i++) {
				p[i].gameObject.SetActive(false);
			}
			T.LoadMap(218);
			yield return halfsec;
			T.SetCameraInstant(new Vector3(7.3f, 36, 4.5f));
			if (T.map.chompy != null) {
				T.map.chompy.gameObject.SetActive(false);
			}
			SpinAround spin = T.map.mainmesh.GetChild(0).gameObject.AddComponent<SpinAround>();
			spin.itself = new Vector3(0, 20);
			T.PlaySound("SpinSwitch0", -1, 1.5f, 1, true);
			Transform[] bridge = T.map.mainmesh.GetChild(1).GetComponentsInChildren<Transform>();
			Transform[] gate = { T.map.mainmesh.GetChild(2).GetChild(0), T.map.mainmesh.GetChild(2).GetChild(1) };
			// ban keeps only the first two bridge rotations; pieces 1 and 2 both start from ban[1]
			// in the collapse loop below.
			Vector3[] ban = { bridge[0].localEulerAngles, bridge[1].localEulerAngles };
			yield return null;
			T.FadeOut();
			yield return sec;
			spin.enabled = false;
			T.StopSound("SpinSwitch0");
			T.PlaySound("Thud");
			T.ShakeScreen(0.1f, 0.5f);
			T.PlaySound("Rumble", -1, 1, 1, true);
			yield return halfsec;
			// Waits for the thud shake to end before starting the endless rumble shake, so the two
			// shakes never overlap.
			while (T.screenshake != Vector3.zero) {
				yield return null;
			}
			// A duration of -1 keeps the shake going until a later ShakeScreen call replaces it;
			// the gate burst below does that.
			T.ShakeScreen(0.05f, -1);
			T.SetCamera(new Vector3(0, 34.2f, 4.5f), new Vector3(20, 25), 0.05f);
			float f2 = 0;
			float f1 = 20;
			T.PlaySound("Creak2");
			// Pieces 3 and 4 are moved under the map root before pieces 1 and 2 are destroyed
			// later, so they and their particle systems live on after the bridge parts are gone.
			bridge[3].parent = T.map.transform;
			bridge[4].parent = T.map.transform;
			bridge[3].GetComponent<ParticleSystem>().Play();
			// tstart[0] is the tilt target for piece 0 and tstart[1] the target shared by pieces 1
			// and 2; the second loop starts piece 0 from tstart[0], so this array must outlive the
			// first loop.
			Vector3[] tstart = { new Vector3(0, -7), new Vector3(0, 60.5f, -180) };
			// The loop runs to f1+1 so the last frame reaches a ratio of at least 1 and the pieces
			// land on their targets.
			do
			{
				for (int i = 0; i < 3; i++) {
					// Index 0 maps to target 0 and indexes 1 and 2 both map to target 1.
					int j = i == 0 ? 0 : 1;
					bridge[i].localEulerAngles = T.LerpVectorAngle(ban[j], tstart[j], f2/f1);
				}
				f2 += T.framestep;
				yield return null;
			} while (f2 < f1+1);
			yield return halfsec;
			T.SetCamera(new Vector3(0, 24.2f, 4.5f), new Vector3(20, 25), 0.05f);
			yield return halfsec;
			Destroy(bridge[1].gameObject);
			Destroy(bridge[2].gameObject);
			// ban is reused with a new meaning: [0] end position, [1] end rotation, [2] current
			// position of piece 0.
			ban = new Vector3[] { new Vector3(4.6f, -10, 31.8f), new Vector3(0, -120), bridge[0].localPosition };
			f2 = 0;
			f1 = 250;
			T.PlaySound("RopeSnap");
			do
			{
				bridge[0].localPosition = Vector3.Lerp(ban[2], ban[0], f2/f1);
				bridge[0].localEulerAngles = T.LerpVectorAngle(tstart[0], ban[1], f2/f1);
				// The step grows with progress, so the fall speeds up. The first frame adds a
				// plain framestep because f2/3 would be zero and f2 would never move.
				f2 += T.framestep * (f2 == 0 ? 1 : f2 / 3);
				yield return null;
			} while (f2 < f1+5);
			T.StopSound("Rumble");
			T.PlaySound("Thud4", -1, 1, 0.85f);
			T.PlaySound("Explosion4", -1, 1, 0.85f);
			T.ShakeScreen(0.3f, 1, true);
			T.HitPart(Vector3.Lerp(gate[0].position, gate[1].position, 0.5f) + new Vector3(0, 2));
			bridge[4].GetComponent<ParticleSystem>().Play();
			//GATES OPEN
			for (int i = 0; i < gate.Length; i++) {
				SpinAround s = gate[i].gameObject.AddComponent<SpinAround>();
				s.itself = T.RandomVector(2.5f);
				StartCoroutine(T.ArcMovement(s.gameObject, s.transform.position + new Vector3(Random.Range(-10, -5), -5, Random.Range(-5, 5)), 7.5f, 30));
				// Each gate piece is destroyed after 0.525 seconds, so the arc is cut short and
				// never has to finish.
				Destroy(s.gameObject, 0.525f);
			}
			f2 = 0;
			f1 = 40;
			// ban now holds [0] end position, [1] end rotation, [2] start position and [3] start
			// rotation of piece 0 for its last drop after the gates burst.
			ban = new Vector3[] { new Vector3(4.6f, -26.7f, -1.3f), new Vector3(-66, -130, -52), bridge[0].localPosition, bridge[0].localEulerAngles };
			do
			{
				bridge[0].localPosition = Vector3.Lerp(ban[2], ban[0], f2/f1);
				bridge[0].localEulerAngles = T.LerpVectorAngle(ban[3], ban[1], f2/f1);
				f2 += T.framestep;
				yield return null;
			} while (f2 < f1+1);
			yield return sec;
			T.FadeIn();
			yield return sec;
			T.LoadMap(229);
			yield return null;
			T.ResetCamera(true);
			for (int i = 0; i < p.Length; i++) {
				p[i].gameObject.SetActive(true);
			}
			yield return null;
			T.FadeOut();
			yield return sec;
			// Flag 583 is set only after the fade out, once map 229 is showing.
			T.instance.flags[583] = true;
		}
		else //Battle 9
		{
			// The order of e matters: e[0] breaks the wall and takes the boomerang hit, e[1] drops
			// in and becomes the boss, and e[2] and up only react.
			EntityControl[] e = T.GetEntities(4, 5, 6, 7, 8);
			for (int i = 0; i < e.Length; i++) {
				e[i].alwaysactive = true;
				e[i].gameObject.layer = 9;
			}
			T.ChangeMusic(1);
			T.DialogueText(T.map.dialogues[1], p[1].transform);
			while (T.instance.message) { yield return null; }
			T.SetCamera(new Vector3(52, 0), new Vector3(10, 30), 0.035f);
			yield return sec;
			yield return sec;
			e[0].MoveTowards(53.85f, 0);
			while (e[0].forcemove) { yield return null; }
			e[0].animstate = 100;
			yield return halfsec;
			e[0].animstate = 101;
			T.ShakeScreen(0.2f, 0.5f, true);
			T.PlaySound("WaspKingDestroyDoor");
			Transform destroyedwall = T.map.mainmesh.GetChild(0);
			// Child 0 of the wall mesh is skipped; only children from index 1 fly off.
			for (int i = 1; i < destroyedwall.childCount; i++) {
				SpinAround s = destroyedwall.GetChild(i).gameObject.AddComponent<SpinAround>();
				s.itself = T.RandomVector(5f);
				StartCoroutine(T.ArcMovement(s.gameObject, s.transform.position + new Vector3(Random.Range(-10, -5), -5, Random.Range(-5, 5)), 7.5f, 30));
				Destroy(s.gameObject, 0.525f);
			}
			yield return sec;
			e[0].animstate = 103;
			yield return halfsec;
			T.DialogueText(T.map.dialogues[2], e[0].transform);
			while (T.instance.message) { yield return null; }
			Vector3[] pp = { new Vector3(40, 0), new Vector3(38.5f, 0), new Vector3(36.75f, 0), new Vector3(35.8f, 0, -0.4f) };
			SetPartyPos(pp, new bool[] { true, true, true, true }, new int[] { 13, 13, 13, 0 });
			GameObject ben = Instantiate(Resources.Load("Prefabs/Objects/BeerangBattle")) as GameObject;
			ben.AddComponent<SpinAround>().itself = new Vector3(0, 0, 30);
			float f2 = 0;
			float f1 = 30;
			T.PlaySound("Woosh", -1, 1, 1, true);
			do
			{
				ben.transform.position = Vector3.Lerp(p[0].transform.position + Vector3.up, e[0].transform.position + Vector3.up, f2/f1);
				f2 += T.framestep;
				yield return null;
			} while (f2 < f1+1);
			T.PlaySound("WoodHit");
			StartCoroutine(e[0].ShakeSprite());
			for (int i = 2; i < e.Length; i++) {
				e[i].FlipSimple();
				e[i].animstate = 11;
				e[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
			}
			f2 = 0;
			do
			{
				// Passing 1-f2/f1 runs the curve backwards, so the boomerang flies back from e[0]
				// to the first party member.
				ben.transform.position = MainManager.BeizierCurve3(p[0].transform.position + Vector3.up, e[0].transform.position + Vector3.up, 5, 1-f2/f1);
				f2 += T.framestep;
				yield return null;
			} while (f2 < f1+1);
			Destroy(ben);
			T.StopSound("Woosh");
			e[0].MoveTowards(47.5f);
			T.SetCamera(new Vector3(42, 0), 0.035f);
			while (e[0].forcemove) { yield return null; }
			T.DialogueText(T.map.dialogues[3], p[0].transform);
			while (T.instance.message) { yield return null; }
			// e[1] is marked airborne before its physics is released, so the onground wait below
			// holds until it really lands.
			e[1].onground = false;
			e[1].startscale = new Vector3(0.8f, 1.25f, 0.8f);
			yield return null;
			T.PlaySound("Fall2");
			e[1].LockRigid(false);
			e[1].Unfix();
			// X and Z are frozen so e[1] can only drop straight down.
			e[1].rigid.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
			while (!e[1].onground) { yield return null; }
			T.PlaySound("Thump5");
			T.PlayParticle("impactsmoke", e[1].transform.position);
			T.ShakeScreen(0.2f, 0.75f, true);
			T.SetCamera(new Vector3(42, 0), T.instance.camangleoffset, new Vector3(0, 3.5f, -10f), 0.035f);
			for (int i = 0; i < p.Length; i++) { //PARTY WINCE
				p[i].overrridejump = true;
				p[i].animstate = 11;
				p[i].spin = new Vector3(0, 20);
			}
			for (int i = 2; i < e.Length; i++) {
				e[i].animstate = 0;
			}
			f2 = 0;
			Vector3[] partypos = T.GetPartyPos();
			e[1].startscale = new Vector3(1.25f, 0.8f, 1.25f);
			// If there is no chompy this is only a placeholder; the loop moves chompy only when it
			// exists.
			Vector3 chompypos = T.map.chompy != null ? T.map.chompy.transform.position : Vector3.zero;
			Vector3 sss = e[1].startscale;
			do
			{
				for (int i = 0; i < p.Length; i++) {
					p[i].transform.position = MainManager.BeizierCurve3(partypos[i], partypos[i] + new Vector3(-3, 0), 5, f2/f1);
				}
				if (T.map.chompy != null) {
					T.map.chompy.transform.position = MainManager.BeizierCurve3(chompypos, chompypos + new Vector3(-3, 0), 5, f2/f1);
				}
				// Lerping startscale from the squash back to one gives the landing bounce.
				e[1].startscale = Vector3.Lerp(sss, Vector3.one, f2/f1);
				f2 += T.framestep;
				yield return null;
			} while (f2 < f1+1);
			for (int i = 0; i < p.Length; i++) {
				p[i].overrridejump = false;
				p[i].spin = Vector3.zero;
			}
			yield return halfsec;
			for (int i = 0; i < p.Length; i++) {
				p[i].animstate = 13;
			}
			yield return null;
			T.DialogueText(T.map.dialogues[4], p[1].transform);
			while (T.instance.message) { yield return null; }
			// With i starting at 1 and swapped to 0, every entity but e[1] walks off; e[1] stays
			// for the battle.
			for (int i = 1; i < e.Length; i++) {
				e[i == 1 ? 0 : i].MoveTowards(58);
			}
			while (!T.EntitiesAreNotMoving(e)) { yield return null; }
			for (int i = 1; i < e.Length; i++) {
				Destroy(e[i == 1 ? 0 : i].gameObject);
			}
			T.DialogueText(T.map.dialogues[5], p[2].transform);
			while (T.instance.message) { yield return null; }
			StartCoroutine(BattleControl.StartBattle(new int[] { 95 }, -1, -1, "Battle9", null));
			yield return halfsec;
			// The cutscene waits here until the battle object is gone.
			while (T.battle != null) { yield return null; }
			// e[1] swaps its model for animid 250; ForceAnimator and the empty frames let the new
			// animator take the state changes.
			e[1].animid = 250;
			Destroy(e[1].model.gameObject);
			e[1].ForceAnimator();
			yield return null;
			e[1].animstate = 0;
			yield return null;
			e[1].animstate = 13;
			e[1].SetAnim();
			for (int i = 0; i < p.Length; i++) {
				p[i].flip = true;
				p[i].animstate = 13;
			}
			T.SetCameraInstant(new Vector3(38.85f, 0));
			yield return null;
			T.FadeOut(); //FADE FROM BATTLE
			// The logbook entry is added only with badge 11 equipped or flag 614 set.
			if (T.BadgeIsEquipped(11) || T.instance.flags[614]) {
				T.UpdateJounal(MainManager.Library.Logbook, 21);
			}
			yield return sec;
			T.DialogueText(T.map.dialogues[6], e[1].transform);
			while (T.instance.message) { yield return null; }
			p[2].MoveTowards(e[1].transform.position + new Vector3(-1.5f, 0, -0.2f));
			while (p[2].forcemove) { yield return null; }
			p[2].animstate = 111;
			MainManager.PlayParticle("mothicenormal", "OverworldIce", e[1].transform.position + Vector3.up);
			e[1].Freeze();
			yield return halfsec;
			for (int i = 0; i < p.Length; i++) { //PARTY NEUTRAL
				p[i].animstate = 0;
			}
			yield return halfsec;
			T.DialogueText(T.map.dialogues[7], p[0].transform);
			while (T.instance.message) { yield return null; }
			T.FadeIn(0.05f);
			yield return sec;
			yield return sec;
			T.instance.flags[79] = true;
			T.LoadMap();
			yield return null;
			SetPartyPos(new Vector3[]{ new Vector3(37, 0), new Vector3(38.85f, 0), new Vector3(40.6f, 0), new Vector3(41.75f, 0, -0.5f) }, new bool[4], new int[4]);
			// The ids are in cutscene order, not numeric order. The positions below and the define
			// list depend on this exact order.
			e = T.GetEntities(10, 11, 13, 14, 16, 17, 18, 15, 19, 20, 21); //ENTITYIDS ARE REARRANGED FOR CUTSCENE!
			for (int i = 0; i < e.Length; i++) {
				e[i].gameObject.SetActive(true);
				e[i].flip = true;
				// e[0] keeps its npc data turned on; all the others have theirs turned off.
				if (i != 0) { e[i].npcdata.enabled = false; }
				e[i].LockRigid(true);
			}
			yield return null;
			// The entities are turned on a second time after one frame so they stay visible even
			// when off camera.
			for (int i = 0; i < e.Length; i++) { //EVEN IF THEY'RE OFF-CAMERA, FORCE THEM VISIBLE
				e[i].gameObject.SetActive(true);
			}
			T.GetTransitionSprite().sortingOrder = -10;
			T.SetCameraInstant(new Vector3(33.65f, 0, 0.75f));
			e[0].SetPosition(new Vector3(34.5f, 0));
			e[1].SetPosition(new Vector3(31.8f, 0, 0.85f));
			e[2].SetPosition(new Vector3(33.35f, 0, -1.4f));
			e[3].SetPosition(new Vector3(31.8f, 0, -1.8f));
			e[4].SetPosition(new Vector3(29.9f, 0, -1.8f));
			e[5].SetPosition(new Vector3(26.7f, 0, 0.2f));
			e[6].SetPosition(new Vector3(28.35f, 0, 0.55f));
			e[7].SetPosition(new Vector3(28.5f, 0, 1.55f));
			e[8].SetPosition(new Vector3(29.75f, 0, 1.2f));
			e[9].SetPosition(new Vector3(30.3f, 0, -0.65f));
			e[10].SetPosition(new Vector3(28.3f, 0, -0.8f));
			T.ChangeMusic(2);
			// Each define binds a name used by tail to an entity id; the ids here must match the
			// GetEntities list above.
			string define = "|define,10,elizant||define,11,vanessa||define,13,maki||define,14,kina||define,16,yin||define,17,zasp||define,18,mothiva||define,15,gen||define,19,eri||define,20,levi||define,21,celia|";
			T.DialogueText(define + "|tail,mothiva|" + T.map.dialogues[8], null);
			while(T.instance.message) { yield return null; }
			T.FadeOut(0.05f);
			yield return sec;
			yield return sec;
			T.DialogueText(define + "|tail,celia|" + T.map.dialogues[9], null);
			while (T.instance.message) { yield return null; }
			T.instance.flags[584] = true;
			T.instance.flags[567] = true;
			T.instance.flags[551] = true;
			T.instance.flags[545] = true;
			// Every copy of item 161 is removed from list 1, not just one.
			while (T.instance.items[1].Contains(161)) {
				T.instance.items[1].Remove(161);
			}
			T.FadeIn(0.05f);
			yield return sec;
			yield return sec;
			T.LoadMap();
			yield return halfsec;
			T.ResetCamera(true);
			T.FadeOut(0.05f);
			yield return sec;
			yield return sec;
			T.AddPrizeMedal(17);
		}
		yield return null;
		EndEvent();
	}

	IEnumerator Event194()
	{
		if (T.CurrentMap() == MainManager.Maps.GiantLairEntrance) {
			EntityControl p = T.GetEntity(3);
			float f2 = 0;
			float f1 = 30;
			Vector3 scale = p.startscale;
			// The entity starts at zero scale so it is hidden until it grows out of the smoke
			// below.
			p.startscale = Vector3.zero;
			T.DialogueText("|bleep,@3|" + T.map.dialogues[1], null, p.npcdata);
			while (T.instance.message) { yield return null; }
			T.SetCamera(new Vector3(37.4f, 0, 10));
			p.transform.position = new Vector3(39, 0, 8);
			T.DialogueText("|align,left,true,2||end|", null, p.npcdata);
			while (T.instance.message) { yield return null; }
			T.DeathSmoke(p.transform.position);
			T.PlaySound("Charge");
			p.spin = new Vector3(0, 30);
			do {
				p.startscale = Vector3.Lerp(Vector3.zero, scale, f2 / f1);
				p.sprite.transform.localScale = Vector3.Lerp(Vector3.zero, scale, f2 / f1);
				// TieFramerate keeps the grow time the same at any frame rate.
				f2 += MainManager.TieFramerate(1);
				yield return null;
			} while (f2 < f1);
			p.spin = Vector3.zero;
			yield return halfsec;
			// Flag 278 picks between dialogue 2 and dialogue 3.
			T.DialogueText(T.map.dialogues[T.instance.flags[278] ? 2 : 3], p.transform, p.npcdata);
			while (T.instance.message) { yield return null; }
			T.PlaySound("ChargeDown");
			p.spin = new Vector3(0, 20);
			f2 = 0;
			do {
				p.startscale = Vector3.Lerp(scale, Vector3.zero, f2 / f1);
				p.sprite.transform.localScale = Vector3.Lerp(scale, Vector3.zero, f2 / f1);
				f2 += MainManager.TieFramerate(1);
				yield return null;
			} while (f2 < f1);
			p.spin = Vector3.zero;
			T.DeathSmoke(p.transform.position);
			T.PlaySound("ChargeDown2");
			yield return halfsec;
			// The entity is moved 5 units above its start point, out of sight, and its saved scale
			// is put back.
			p.SetPosition(p.startpos.Value + new Vector3(0, 5));
			p.startscale = scale;
			T.ResetCamera();
			T.instance.flags[569] = true;
		}
		else if (!T.instance.flags[346])
		{
			EntityControl p = T.GetEntity(11);
			T.DialogueText(T.map.dialogues[13], p.transform, p.npcdata);
			while (T.instance.message) { yield return null; }
			T.SetCamera(new Vector3(51.55f, 0, 1.35f));
			p.MoveTowards(49);
			while (p.forcemove) { yield return null; }
			p.flip = true;
			yield return null;
			T.DialogueText("|align,right,true,1.75||tail,-5|" + T.map.dialogues[14], p.transform, p.npcdata);
			while (T.instance.message) { yield return null; }
			T.player.entity.animstate = 4;
			// The artifact sprite is index 5 of the sheet; it hangs over the player only until the
			// text box closes.
			SpriteRenderer art = T.NewSpriteObject(T.player.transform.position + new Vector3(0, 3, -0.1f), null, Resources.LoadAll<Sprite>("Sprites/Objects/artifacts")[5]);
			T.FadeMusic(0.035f);
			T.PlaySound("ItemGetS");
			yield return sec;
			yield return sec;
			T.DialogueText("|boxstyle,4||center||spd,0|" + T.map.dialogues[15], null, null);
			while (T.instance.message) { yield return null; }			
			Destroy(art.gameObject);
			yield return halfsec;
			T.player.entity.animstate = 0;
			yield return null;
			T.DialogueText("|tail,-6|" + T.map.dialogues[16], p.transform, p.npcdata);
			while (T.instance.message) { yield return null; }
			p.MoveTowards(p.startpos.Value);
			while (p.forcemove) { yield return null; }
			T.ResetCamera();
			T.ChangeMusic();
			T.instance.flags[346] = true;
		}
		else
		{
			T.instance.overridefollower = false;
			T.player.entity.MoveTowards(new Vector3(61, 0));
			T.FadeIn(0.05f, Color.white);
			T.FadeMusic(0.035f);
			yield return sec;
			yield return sec;
			T.GetTransitionSprite().sortingOrder = -10;
			// The map loads only after the chapter name coroutine clears T.chaptername.
			T.chaptername = StartCoroutine(T.ChapterName(5));
			while (T.chaptername != null) { yield return null; }
			T.LoadMap(232);
			yield return null;
			T.player.transform.position = new Vector3(-30.4f, 6.75f, 0.75f);
			T.TeleportFollowers();
			T.ResetCamera(true);
			yield return sec;
			T.FadeOut();
			T.instance.overridefollower = false;
			T.player.entity.MoveTowards(new Vector3(-24.75f, 7, 0.75f));
			while (T.player.entity.forcemove) { yield return null; }
			T.instance.flags[568] = true;
			//quest
			T.instance.boardquests[1].Remove(16);
			T.instance.boardquests[2].Insert(5, 16);
			T.instance.boardquests[1].Insert(0, 17);
		}
		yield return null;
		EndEvent();
	}

	IEnumerator Event195() //Call
	{
		// Waits for any open text first so the call dialogue does not cut in.
		while (T.instance.message) { yield return null; }
		if (!T.instance.flags[576]) {
			// The first call uses map flag 0 to play once; later calls take one of the other
			// branches.
			if (!T.map.mapflags[0]) {
				T.DialogueText(T.map.dialogues[1], call.transform, call);
				while (T.instance.message) { yield return null; }
				// The compass stays blocked until the quest starts in the third branch.
				T.map.cantcompass = true;
				T.map.mapflags[0] = true;
				T.GetEntity(2).SetPosition(new Vector3(8.13f, 0));
			}
			else if (call.mapid == 1) {
				T.DialogueText(T.map.dialogues[5], call.transform, call);
				while (T.instance.message) { yield return null; }
			}
			else {
				T.DialogueText("|face,party,caller|" + T.map.dialogues[2], T.GetEntity(1).transform, T.GetEntity(1).npcdata);
				while (T.instance.message) { yield return null; }
				//Start quest
				T.map.cantcompass = false;
				T.ChangeBoardQuest(54, 1);
				T.UpdateJounal();
				T.instance.flags[576] = true;
			}
		}
		else {
			T.SetCamera(new Vector3(0.45f, 0));
			EntityControl fol = T.GetEntity(1000);
			// The follower is taken off the extra followers list before it walks over, so it does
			// not keep trailing the party.
			T.instance.extrafollowers.Remove(fol.animid);
			fol.MoveTowards(call.transform.position + new Vector3(2, 0));
			fol.emoticonoffset = new Vector3(0, 3);
			yield return null;
			T.DialogueText("|hide||align,right,false,3.75||move,1000,-0.65,0,-1.75,1,1,0||movewait,-4||movewait,-5||movewait,-6||movewait,1000||hide||face,1000,caller||face,caller,-1||tail,-4|" + T.map.dialogues[6], call.transform, call);
			while (T.instance.message) { yield return null; }
			fol.Emoticon(MainManager.Emoticons.DotsLong, 100);
			call.entity.Emoticon(MainManager.Emoticons.DotsLong, 100);
			// Waits for the follower's emoticon to finish before the next line plays.
			while (fol.emoticoncooldown > 0) { yield return null; }
			T.DialogueText(T.map.dialogues[7], call.transform, call);
			while (T.instance.message) { yield return null; }
			yield return halfsec;
			call.entity.animstate = 100;
			yield return halfsec;
			yield return quartersec;
			call.entity.animstate = 0;
			yield return halfsec;
			// The giveitem tag follows a break, so the item is given as its own step after
			// dialogue 8.
			T.DialogueText(T.map.dialogues[8] + "|break||giveitem,1," + 52 + ",9|", call.transform, call);
			while (T.instance.message) { yield return null; }
			T.FadeIn(0.05f);
			yield return sec;
			yield return sec;
			T.LoadMap(36);
			yield return null;
			T.player.transform.position = new Vector3(-93.55f, -9, 1.75f);
			T.TeleportFollowers();
			T.ResetCamera(true);
			yield return null;
			T.FadeOut(0.05f);
			yield return sec;
			yield return halfsec;
			// The quest is completed only after the player is back on map 36 and the fade has
			// finished.
			T.CompleteQuest(54); //do quest now
			T.instance.flags[578] = true;
			T.ChangeMusic();
		}
		yield return null;
		EndEvent();
	}
}

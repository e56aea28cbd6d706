/*
 * Plays three scripted cutscenes as coroutines, each choosing a branch from the current map or
 * saved flags and ending with one idle frame and EndEvent. Each step either waits a fixed delay
 * (sec, halfsec, quartersec) or polls shared MainManager state until it clears: instance.message
 * for dialogue, forcemove for walking, battle for combat, screenshake, and chaptername. The order
 * matters, because a dialogue, move or battle is started first and the coroutine then loops until
 * that state resets. Hand-made animations count f2 up by a per-frame step toward a length f1 and
 * use f2/f1 as the interpolation factor. Progress is written to instance.flags, map flags, board
 * quest lists and items, which later runs read to pick a branch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class EventControl : MonoBehaviour
{
	/// <summary>
	/// On RubberPrisonOffice it plays a map-swap scene with a collapsing bridge and bursting gates,
	/// then moves to map 229. Anywhere else it plays the long scene below, which runs a battle and
	/// then the scenes that follow it.
	/// </summary>
	IEnumerator Event193()
	{
		// Fetched once, before any map load, and reused afterwards: the first branch hides these
		// same references before LoadMap(218) and re-enables them after LoadMap(229).
		EntityControl[] p = MainManager.GetPartyEntities();
		if (MainManager.CurrentMap() == MainManager.Maps.RubberPrisonOffice) {
			MainManager.PlaySound("Thud");
			MainManager.ShakeScreen(0.1f, 0.5f);
			yield return sec;
			MainManager.FadeIn(0.05f);
			yield return sec;
			yield return halfsec;
			// The party stays deactivated for the whole scene on map 218 and is switched back on
			// only after map 229 has loaded.
			for (int i = 0; i < p.Length; i++) {
				p[i].gameObject.SetActive(false);
			}
			MainManager.LoadMap(218);
			yield return halfsec;
			MainManager.SetCameraInstant(new Vector3(7.3f, 36, 4.5f));
			// The map may have no chompy, so each use of it in this method is guarded against
			// null.
			if (MainManager.map.chompy != null) {
				MainManager.map.chompy.gameObject.SetActive(false);
			}
			// The spin and the looping switch sound both run until the fade-out below has had a
			// second, and are then stopped together.
			SpinAround spin = MainManager.map.mainmesh.GetChild(0).gameObject.AddComponent<SpinAround>();
			spin.itself = new Vector3(0, 20);
			MainManager.PlaySound("SpinSwitch0", -1, 1.5f, 1, true);
			// GetComponentsInChildren also returns the root's own Transform, so bridge[0] is child
			// 1 itself and the rest follow in hierarchy order. Indexes up to 4 must exist for the
			// code below.
			Transform[] bridge = MainManager.map.mainmesh.GetChild(1).GetComponentsInChildren<Transform>();
			Transform[] gate = { MainManager.map.mainmesh.GetChild(2).GetChild(0), MainManager.map.mainmesh.GetChild(2).GetChild(1) };
			// bridgekeys keeps only the first two bridge rotations; pieces 1 and 2 both start from bridgekeys[1]
			// in the collapse loop below.
			Vector3[] bridgekeys = { bridge[0].localEulerAngles, bridge[1].localEulerAngles };
			yield return null;
			MainManager.FadeOut();
			yield return sec;
			spin.enabled = false;
			MainManager.StopSound("SpinSwitch0");
			MainManager.PlaySound("Thud");
			MainManager.ShakeScreen(0.1f, 0.5f);
			MainManager.PlaySound("Rumble", -1, 1, 1, true);
			yield return halfsec;
			// Polls screenshake so the 0.5-second thud shake ends before the weaker 0.05 shake
			// with duration -1 starts.
			while (MainManager.screenshake != Vector3.zero) {
				yield return null;
			}
			MainManager.ShakeScreen(0.05f, -1);
			MainManager.SetCamera(new Vector3(0, 34.2f, 4.5f), new Vector3(20, 25), 0.05f);
			float f2 = 0;
			float f1 = 20;
			MainManager.PlaySound("Creak2");
			// Pieces 3 and 4 are moved under the map root before pieces 1 and 2 are destroyed.
			// They are never moved here and only play their particle systems.
			bridge[3].parent = MainManager.map.transform;
			bridge[4].parent = MainManager.map.transform;
			bridge[3].GetComponent<ParticleSystem>().Play();
			// tstart[0] is the end rotation of piece 0 and tstart[1] is the shared end rotation of
			// pieces 1 and 2.
			Vector3[] tstart = { new Vector3(0, -7), new Vector3(0, 60.5f, -180) };
			do
			{
				for (int i = 0; i < 3; i++) {
					// j maps i = 0 to key 0, and i = 1 or 2 to key 1.
					int j = i == 0 ? 0 : 1;
					bridge[i].localEulerAngles = MainManager.LerpVectorAngle(bridgekeys[j], tstart[j], f2/f1);
				}
				// With framestep 1, frames draw f2 = 0..20 and the loop ends at 21, so the last
				// drawn frame uses f2/f1 = 1 exactly.
				f2 += MainManager.framestep;
				yield return null;
			} while (f2 < f1+1);
			yield return halfsec;
			MainManager.SetCamera(new Vector3(0, 24.2f, 4.5f), new Vector3(20, 25), 0.05f);
			yield return halfsec;
			Destroy(bridge[1].gameObject);
			Destroy(bridge[2].gameObject);
			// bridgekeys is reused with a new meaning: [0] end position, [1] end rotation, [2] current
			// position of piece 0.
			bridgekeys = new Vector3[] { new Vector3(4.6f, -10, 31.8f), new Vector3(0, -120), bridge[0].localPosition };
			f2 = 0;
			f1 = 250;
			MainManager.PlaySound("RopeSnap");
			do
			{
				// The start is the position read before the loop, while the end and rotation keys
				// are fixed. Vector3.Lerp clamps its factor to 0..1.
				bridge[0].localPosition = Vector3.Lerp(bridgekeys[2], bridgekeys[0], f2/f1);
				bridge[0].localEulerAngles = MainManager.LerpVectorAngle(tstart[0], bridgekeys[1], f2/f1);
				// The step grows with f2, so the fall speeds up. The f2 == 0 case is needed,
				// because f2/3 would otherwise stay 0 forever. With framestep 1, f2 runs 0, 1,
				// 1.33, 1.78 … 177, 236, then 315 ends the loop. That gives about 20 frames, and
				// the last one uses f2/f1 ≈ 0.95.
				f2 += MainManager.framestep * (f2 == 0 ? 1 : f2 / 3);
				yield return null;
			} while (f2 < f1+5);
			MainManager.StopSound("Rumble");
			MainManager.PlaySound("Thud4", -1, 1, 0.85f);
			MainManager.PlaySound("Explosion4", -1, 1, 0.85f);
			MainManager.ShakeScreen(0.3f, 1, true);
			// The hit effect sits at the midpoint of the two gates, 2 units up.
			MainManager.HitPart(Vector3.Lerp(gate[0].position, gate[1].position, 0.5f) + new Vector3(0, 2));
			bridge[4].GetComponent<ParticleSystem>().Play();
			//GATES OPEN
			for (int i = 0; i < gate.Length; i++) {
				SpinAround s = gate[i].gameObject.AddComponent<SpinAround>();
				s.itself = MainManager.RandomVector(2.5f);
				StartCoroutine(MainManager.ArcMovement(s.gameObject, s.transform.position + new Vector3(Random.Range(-10, -5), -5, Random.Range(-5, 5)), 7.5f, 30));
				Destroy(s.gameObject, 0.525f);
			}
			f2 = 0;
			f1 = 40;
			// bridgekeys now holds [0] end position, [1] end rotation, [2] start position and [3] start
			// rotation of piece 0 for its last drop after the gates burst.
			bridgekeys = new Vector3[] { new Vector3(4.6f, -26.7f, -1.3f), new Vector3(-66, -130, -52), bridge[0].localPosition, bridge[0].localEulerAngles };
			// Starts from piece 0's actual position and rotation, so the drop continues from
			// wherever the previous loop stopped.
			do
			{
				bridge[0].localPosition = Vector3.Lerp(bridgekeys[2], bridgekeys[0], f2/f1);
				bridge[0].localEulerAngles = MainManager.LerpVectorAngle(bridgekeys[3], bridgekeys[1], f2/f1);
				f2 += MainManager.framestep;
				yield return null;
			} while (f2 < f1+1);
			yield return sec;
			MainManager.FadeIn();
			yield return sec;
			MainManager.LoadMap(229);
			yield return null;
			// The camera is reset and the party re-enabled one frame after LoadMap(229), before
			// fading back in. Flag 583 is set only after that fade.
			MainManager.ResetCamera(true);
			for (int i = 0; i < p.Length; i++) {
				p[i].gameObject.SetActive(true);
			}
			yield return null;
			MainManager.FadeOut();
			yield return sec;
			MainManager.instance.flags[583] = true;
		}
		else //Battle 9
		{
			// Entities 4–8 become e[0]–e[4] and are set alwaysactive on layer 9 for the whole
			// scene.
			EntityControl[] e = MainManager.GetEntities(4, 5, 6, 7, 8);
			for (int i = 0; i < e.Length; i++) {
				e[i].alwaysactive = true;
				e[i].gameObject.layer = 9;
			}
			MainManager.ChangeMusic(1);
			MainManager.DialogueText(MainManager.map.dialogues[1], p[1].transform);
			while (MainManager.instance.message) { yield return null; }
			MainManager.SetCamera(new Vector3(52, 0), new Vector3(10, 30), 0.035f);
			yield return sec;
			yield return sec;
			// e[0] walks to x 53.85. Once forcemove clears, it switches to animstate 100, then
			// after half a second to 101 along with the shake and sound.
			e[0].MoveTowards(53.85f, 0);
			while (e[0].forcemove) { yield return null; }
			e[0].animstate = 100;
			yield return halfsec;
			e[0].animstate = 101;
			MainManager.ShakeScreen(0.2f, 0.5f, true);
			MainManager.PlaySound("WaspKingDestroyDoor");
			Transform destroyedwall = MainManager.map.mainmesh.GetChild(0);
			// Starts at child 1, so child 0 of the wall stays. Every other child gets the same
			// random spin, arc and 0.525 s destroy used for the gates.
			for (int i = 1; i < destroyedwall.childCount; i++) {
				SpinAround s = destroyedwall.GetChild(i).gameObject.AddComponent<SpinAround>();
				s.itself = MainManager.RandomVector(5f);
				StartCoroutine(MainManager.ArcMovement(s.gameObject, s.transform.position + new Vector3(Random.Range(-10, -5), -5, Random.Range(-5, 5)), 7.5f, 30));
				Destroy(s.gameObject, 0.525f);
			}
			yield return sec;
			e[0].animstate = 103;
			yield return halfsec;
			MainManager.DialogueText(MainManager.map.dialogues[2], e[0].transform);
			while (MainManager.instance.message) { yield return null; }
			Vector3[] pp = { new Vector3(40, 0), new Vector3(38.5f, 0), new Vector3(36.75f, 0), new Vector3(35.8f, 0, -0.4f) };
			SetPartyPos(pp, new bool[] { true, true, true, true }, new int[] { 13, 13, 13, 0 });
			// The thrown object is spawned from a Resources prefab and spins on z while the
			// looping Woosh sound plays.
			GameObject beerang = Instantiate(Resources.Load("Prefabs/Objects/BeerangBattle")) as GameObject;
			beerang.AddComponent<SpinAround>().itself = new Vector3(0, 0, 30);
			float f2 = 0;
			float f1 = 30;
			MainManager.PlaySound("Woosh", -1, 1, 1, true);
			do
			{
				// Both ends are read from the live entity positions each frame, so the throw
				// follows p[0] and e[0] if they move.
				beerang.transform.position = Vector3.Lerp(p[0].transform.position + Vector3.up, e[0].transform.position + Vector3.up, f2/f1);
				f2 += MainManager.framestep;
				yield return null;
			} while (f2 < f1+1);
			MainManager.PlaySound("WoodHit");
			StartCoroutine(e[0].ShakeSprite());
			// Only e[2] onward react. e[1] is kept for the fall below.
			for (int i = 2; i < e.Length; i++) {
				e[i].FlipSimple();
				e[i].animstate = 11;
				e[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
			}
			f2 = 0;
			do
			{
				// The curve is sampled with 1 - f2/f1, so the parameter runs from 1 down toward 0
				// on the way back.
				beerang.transform.position = MainManager.BeizierCurve3(p[0].transform.position + Vector3.up, e[0].transform.position + Vector3.up, 5, 1-f2/f1);
				f2 += MainManager.framestep;
				yield return null;
			} while (f2 < f1+1);
			Destroy(beerang);
			MainManager.StopSound("Woosh");
			e[0].MoveTowards(47.5f);
			MainManager.SetCamera(new Vector3(42, 0), 0.035f);
			while (e[0].forcemove) { yield return null; }
			MainManager.DialogueText(MainManager.map.dialogues[3], p[0].transform);
			while (MainManager.instance.message) { yield return null; }
			// e[1] is stretched and marked airborne, then after one frame its rigidbody is
			// released with X and Z frozen, so only vertical motion remains. The loop waits for
			// onground to flip back.
			e[1].onground = false;
			e[1].startscale = new Vector3(0.8f, 1.25f, 0.8f);
			yield return null;
			MainManager.PlaySound("Fall2");
			e[1].LockRigid(false);
			e[1].Unfix();
			e[1].rigid.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
			while (!e[1].onground) { yield return null; }
			MainManager.PlaySound("Thump5");
			MainManager.PlayParticle("impactsmoke", e[1].transform.position);
			MainManager.ShakeScreen(0.2f, 0.75f, true);
			MainManager.SetCamera(new Vector3(42, 0), MainManager.instance.camangleoffset, new Vector3(0, 3.5f, -10f), 0.035f);
			for (int i = 0; i < p.Length; i++) { //PARTY WINCE
				p[i].overrridejump = true;
				p[i].animstate = 11;
				p[i].spin = new Vector3(0, 20);
			}
			for (int i = 2; i < e.Length; i++) {
				e[i].animstate = 0;
			}
			f2 = 0;
			Vector3[] partypos = MainManager.GetPartyPos();
			// After landing, the scale is set to a squash and lerped back to Vector3.one over the
			// same 30-unit loop that hops the party 3 units left.
			e[1].startscale = new Vector3(1.25f, 0.8f, 1.25f);
			// Falls back to Vector3.zero when there is no chompy; the value is used only inside
			// the null check in the loop.
			Vector3 chompypos = MainManager.map.chompy != null ? MainManager.map.chompy.transform.position : Vector3.zero;
			Vector3 squashscale = e[1].startscale;
			do
			{
				for (int i = 0; i < p.Length; i++) {
					p[i].transform.position = MainManager.BeizierCurve3(partypos[i], partypos[i] + new Vector3(-3, 0), 5, f2/f1);
				}
				if (MainManager.map.chompy != null) {
					MainManager.map.chompy.transform.position = MainManager.BeizierCurve3(chompypos, chompypos + new Vector3(-3, 0), 5, f2/f1);
				}
				e[1].startscale = Vector3.Lerp(squashscale, Vector3.one, f2/f1);
				f2 += MainManager.framestep;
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
			MainManager.DialogueText(MainManager.map.dialogues[4], p[1].transform);
			while (MainManager.instance.message) { yield return null; }
			// i = 1 is remapped to 0, so e[0], e[2], e[3] and e[4] walk to x 58 and are destroyed,
			// while e[1] stays for after the battle.
			for (int i = 1; i < e.Length; i++) {
				e[i == 1 ? 0 : i].MoveTowards(58);
			}
			while (!MainManager.EntitiesAreNotMoving(e)) { yield return null; }
			for (int i = 1; i < e.Length; i++) {
				Destroy(e[i == 1 ? 0 : i].gameObject);
			}
			MainManager.DialogueText(MainManager.map.dialogues[5], p[2].transform);
			while (MainManager.instance.message) { yield return null; }
			// Starts the battle with enemy list {95}. After half a second it polls
			// MainManager.battle until it is null.
			StartCoroutine(BattleControl.StartBattle(new int[] { 95 }, -1, -1, "Battle9", null));
			yield return halfsec;
			while (MainManager.battle != null) { yield return null; }
			// e[1] gets animid 250: its old model is destroyed and the animator is forced.
			// animstate is then set to 0 and 13 on separate frames.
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
			MainManager.SetCameraInstant(new Vector3(38.85f, 0));
			yield return null;
			MainManager.FadeOut(); //FADE FROM BATTLE
			// The logbook entry is added only if badge 11 is equipped or flag 614 is set.
			if (MainManager.BadgeIsEquipped(11) || MainManager.instance.flags[614]) {
				MainManager.UpdateJounal(MainManager.Library.Logbook, 21);
			}
			yield return sec;
			MainManager.DialogueText(MainManager.map.dialogues[6], e[1].transform);
			while (MainManager.instance.message) { yield return null; }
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
			MainManager.DialogueText(MainManager.map.dialogues[7], p[0].transform);
			while (MainManager.instance.message) { yield return null; }
			MainManager.FadeIn(0.05f);
			yield return sec;
			yield return sec;
			// Flag 79 is set before the parameterless LoadMap call runs.
			MainManager.instance.flags[79] = true;
			MainManager.LoadMap();
			yield return null;
			SetPartyPos(new Vector3[]{ new Vector3(37, 0), new Vector3(38.85f, 0), new Vector3(40.6f, 0), new Vector3(41.75f, 0, -0.5f) }, new bool[4], new int[4]);
			e = MainManager.GetEntities(10, 11, 13, 14, 16, 17, 18, 15, 19, 20, 21); //ENTITYIDS ARE REARRANGED FOR CUTSCENE!
			for (int i = 0; i < e.Length; i++) {
				e[i].gameObject.SetActive(true);
				e[i].flip = true;
				// All 11 entities are shown, flipped and rigid-locked. Only e[0] keeps its npcdata
				// enabled.
				if (i != 0) { e[i].npcdata.enabled = false; }
				e[i].LockRigid(true);
			}
			yield return null;
			for (int i = 0; i < e.Length; i++) { //EVEN IF THEY'RE OFF-CAMERA, FORCE THEM VISIBLE
				e[i].gameObject.SetActive(true);
			}
			// Pushes the transition sprite to sorting order -10 before the fade-out.
			MainManager.GetTransitionSprite().sortingOrder = -10;
			MainManager.SetCameraInstant(new Vector3(33.65f, 0, 0.75f));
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
			MainManager.ChangeMusic(2);
			// The same define prefix is put in front of both group dialogues, so every id in them
			// resolves the same way. Only the tail target differs.
			string define = "|define,10,elizant||define,11,vanessa||define,13,maki||define,14,kina||define,16,yin||define,17,zasp||define,18,mothiva||define,15,gen||define,19,eri||define,20,levi||define,21,celia|";
			MainManager.DialogueText(define + "|tail,mothiva|" + MainManager.map.dialogues[8], null);
			while(MainManager.instance.message) { yield return null; }
			MainManager.FadeOut(0.05f);
			yield return sec;
			yield return sec;
			MainManager.DialogueText(define + "|tail,celia|" + MainManager.map.dialogues[9], null);
			while (MainManager.instance.message) { yield return null; }
			MainManager.instance.flags[584] = true;
			MainManager.instance.flags[567] = true;
			MainManager.instance.flags[551] = true;
			MainManager.instance.flags[545] = true;
			// List<T>.Remove drops only the first match, so the loop repeats until no copy of item
			// 161 remains in items[1].
			while (MainManager.instance.items[1].Contains(161)) {
				MainManager.instance.items[1].Remove(161);
			}
			MainManager.FadeIn(0.05f);
			yield return sec;
			yield return sec;
			MainManager.LoadMap();
			yield return halfsec;
			MainManager.ResetCamera(true);
			MainManager.FadeOut(0.05f);
			yield return sec;
			yield return sec;
			// The prize medal is given only after the final fade-out has finished.
			MainManager.AddPrizeMedal(17);
		}
		yield return null;
		EndEvent();
	}

	/// <summary>
	/// The branch comes from the map and flag 346: the lair entrance gets a grow-and-shrink scene,
	/// the first visit elsewhere gets the item scene, and later visits get the chapter transition.
	/// </summary>
	IEnumerator Event194()
	{
		if (MainManager.CurrentMap() == MainManager.Maps.GiantLairEntrance) {
			EntityControl p = MainManager.GetEntity(3);
			float f2 = 0;
			float f1 = 30;
			// The original scale is saved and startscale zeroed, so entity 3 is invisible until it
			// grows. It is restored after the shrink.
			Vector3 scale = p.startscale;
			p.startscale = Vector3.zero;
			MainManager.DialogueText("|bleep,@3|" + MainManager.map.dialogues[1], null, p.npcdata);
			while (MainManager.instance.message) { yield return null; }
			MainManager.SetCamera(new Vector3(37.4f, 0, 10));
			// Moved to (39, 0, 8) while still at zero scale, after the camera move.
			p.transform.position = new Vector3(39, 0, 8);
			MainManager.DialogueText("|align,left,true,2||end|", null, p.npcdata);
			while (MainManager.instance.message) { yield return null; }
			MainManager.DeathSmoke(p.transform.position);
			MainManager.PlaySound("Charge");
			p.spin = new Vector3(0, 30);
			do {
				// The loop exits when f2 reaches f1. With TieFramerate(1) returning 1, the last
				// drawn size is 29/30 of scale.
				p.startscale = Vector3.Lerp(Vector3.zero, scale, f2 / f1);
				p.sprite.transform.localScale = Vector3.Lerp(Vector3.zero, scale, f2 / f1);
				f2 += MainManager.TieFramerate(1);
				yield return null;
			} while (f2 < f1);
			p.spin = Vector3.zero;
			yield return halfsec;
			// Flag 278 picks dialogue 2 when set, otherwise 3.
			MainManager.DialogueText(MainManager.map.dialogues[MainManager.instance.flags[278] ? 2 : 3], p.transform, p.npcdata);
			while (MainManager.instance.message) { yield return null; }
			MainManager.PlaySound("ChargeDown");
			p.spin = new Vector3(0, 20);
			f2 = 0;
			do {
				p.startscale = Vector3.Lerp(scale, Vector3.zero, f2 / f1);
				p.sprite.transform.localScale = Vector3.Lerp(scale, Vector3.zero, f2 / f1);
				f2 += MainManager.TieFramerate(1);
				yield return null;
			} while (f2 < f1);
			p.spin = Vector3.zero;
			MainManager.DeathSmoke(p.transform.position);
			MainManager.PlaySound("ChargeDown2");
			yield return halfsec;
			// startpos is nullable, and .Value throws if it has no value. The entity ends 5 units
			// above its start.
			p.SetPosition(p.startpos.Value + new Vector3(0, 5));
			p.startscale = scale;
			MainManager.ResetCamera();
			MainManager.instance.flags[569] = true;
		}
		else if (!MainManager.instance.flags[346])
		{
			EntityControl p = MainManager.GetEntity(11);
			MainManager.DialogueText(MainManager.map.dialogues[13], p.transform, p.npcdata);
			while (MainManager.instance.message) { yield return null; }
			MainManager.SetCamera(new Vector3(51.55f, 0, 1.35f));
			p.MoveTowards(49);
			while (p.forcemove) { yield return null; }
			p.flip = true;
			yield return null;
			MainManager.DialogueText("|align,right,true,1.75||tail,-5|" + MainManager.map.dialogues[14], p.transform, p.npcdata);
			while (MainManager.instance.message) { yield return null; }
			MainManager.player.entity.animstate = 4;
			// Element 5 of the artifacts sheet is shown 3 units above the player while the player
			// holds animstate 4. It is destroyed after the boxed text closes.
			SpriteRenderer art = MainManager.NewSpriteObject(MainManager.player.transform.position + new Vector3(0, 3, -0.1f), null, Resources.LoadAll<Sprite>("Sprites/Objects/artifacts")[5]);
			MainManager.FadeMusic(0.035f);
			MainManager.PlaySound("ItemGetS");
			yield return sec;
			yield return sec;
			MainManager.DialogueText("|boxstyle,4||center||spd,0|" + MainManager.map.dialogues[15], null, null);
			while (MainManager.instance.message) { yield return null; }			
			Destroy(art.gameObject);
			yield return halfsec;
			MainManager.player.entity.animstate = 0;
			yield return null;
			MainManager.DialogueText("|tail,-6|" + MainManager.map.dialogues[16], p.transform, p.npcdata);
			while (MainManager.instance.message) { yield return null; }
			p.MoveTowards(p.startpos.Value);
			while (p.forcemove) { yield return null; }
			MainManager.ResetCamera();
			MainManager.ChangeMusic();
			// Setting flag 346 sends every later run outside the lair entrance to the transition
			// branch.
			MainManager.instance.flags[346] = true;
		}
		else
		{
			MainManager.instance.overridefollower = false;
			MainManager.player.entity.MoveTowards(new Vector3(61, 0));
			// The player walks toward x 61 while a white fade and a music fade run at the same
			// time.
			MainManager.FadeIn(0.05f, Color.white);
			MainManager.FadeMusic(0.035f);
			yield return sec;
			yield return sec;
			MainManager.GetTransitionSprite().sortingOrder = -10;
			// The map loads only after the chapter name coroutine clears MainManager.chaptername.
			MainManager.chaptername = StartCoroutine(MainManager.ChapterName(5));
			while (MainManager.chaptername != null) { yield return null; }
			MainManager.LoadMap(232);
			yield return null;
			// The player is placed and followers teleported one frame after LoadMap(232), before
			// the camera reset and fade-out.
			MainManager.player.transform.position = new Vector3(-30.4f, 6.75f, 0.75f);
			MainManager.TeleportFollowers();
			MainManager.ResetCamera(true);
			yield return sec;
			MainManager.FadeOut();
			MainManager.instance.overridefollower = false;
			MainManager.player.entity.MoveTowards(new Vector3(-24.75f, 7, 0.75f));
			while (MainManager.player.entity.forcemove) { yield return null; }
			MainManager.instance.flags[568] = true;
			//quest
			MainManager.instance.boardquests[1].Remove(16);
			MainManager.instance.boardquests[2].Insert(5, 16);
			MainManager.instance.boardquests[1].Insert(0, 17);
		}
		yield return null;
		EndEvent();
	}

	/// <summary>
	/// Before flag 576 is set, it picks one of three dialogues from map flag 0 and call.mapid, and
	/// the last one starts quest 54. After that it plays the hand-off scene, gives the item, moves
	/// to map 36 and completes quest 54.
	/// </summary>
	IEnumerator Event195() //Call
	{
		// Any running message must finish before this event starts its own dialogue.
		while (MainManager.instance.message) { yield return null; }
		if (!MainManager.instance.flags[576]) {
			if (!MainManager.map.mapflags[0]) {
				MainManager.DialogueText(MainManager.map.dialogues[1], call.transform, call);
				while (MainManager.instance.message) { yield return null; }
				// The first talk disables the compass and sets map flag 0, so later talks go to
				// the other cases. It also moves entity 2 to x 8.13.
				MainManager.map.cantcompass = true;
				MainManager.map.mapflags[0] = true;
				MainManager.GetEntity(2).SetPosition(new Vector3(8.13f, 0));
			}
			else if (call.mapid == 1) {
				MainManager.DialogueText(MainManager.map.dialogues[5], call.transform, call);
				while (MainManager.instance.message) { yield return null; }
			}
			else {
				MainManager.DialogueText("|face,party,caller|" + MainManager.map.dialogues[2], MainManager.GetEntity(1).transform, MainManager.GetEntity(1).npcdata);
				while (MainManager.instance.message) { yield return null; }
				//Start quest
				MainManager.map.cantcompass = false;
				// Re-enables the compass and puts quest 54 on board list 1. Flag 576 then switches
				// every later call to the hand-off branch.
				MainManager.ChangeBoardQuest(54, 1);
				MainManager.UpdateJounal();
				MainManager.instance.flags[576] = true;
			}
		}
		else {
			MainManager.SetCamera(new Vector3(0.45f, 0));
			EntityControl fol = MainManager.GetEntity(1000);
			// The follower with id 1000 is removed from extrafollowers by its animid, then walks
			// to 2 units right of call.
			MainManager.instance.extrafollowers.Remove(fol.animid);
			fol.MoveTowards(call.transform.position + new Vector3(2, 0));
			fol.emoticonoffset = new Vector3(0, 3);
			yield return null;
			MainManager.DialogueText("|hide||align,right,false,3.75||move,1000,-0.65,0,-1.75,1,1,0||movewait,-4||movewait,-5||movewait,-6||movewait,1000||hide||face,1000,caller||face,caller,-1||tail,-4|" + MainManager.map.dialogues[6], call.transform, call);
			while (MainManager.instance.message) { yield return null; }
			fol.Emoticon(MainManager.Emoticons.DotsLong, 100);
			call.entity.Emoticon(MainManager.Emoticons.DotsLong, 100);
			// Both emoticons start at 100, but only the follower's cooldown is polled.
			while (fol.emoticoncooldown > 0) { yield return null; }
			MainManager.DialogueText(MainManager.map.dialogues[7], call.transform, call);
			while (MainManager.instance.message) { yield return null; }
			yield return halfsec;
			call.entity.animstate = 100;
			yield return halfsec;
			yield return quartersec;
			call.entity.animstate = 0;
			yield return halfsec;
			// The concatenation produces "|giveitem,1,52,9|", which runs after the break in the
			// same dialogue.
			MainManager.DialogueText(MainManager.map.dialogues[8] + "|break||giveitem,1," + 52 + ",9|", call.transform, call);
			while (MainManager.instance.message) { yield return null; }
			MainManager.FadeIn(0.05f);
			yield return sec;
			yield return sec;
			MainManager.LoadMap(36);
			yield return null;
			MainManager.player.transform.position = new Vector3(-93.55f, -9, 1.75f);
			MainManager.TeleportFollowers();
			MainManager.ResetCamera(true);
			yield return null;
			MainManager.FadeOut(0.05f);
			yield return sec;
			yield return halfsec;
			// The quest is completed and flag 578 set only after map 36 has loaded and the
			// fade-out has had 1.5 seconds.
			MainManager.CompleteQuest(54); //do quest now
			MainManager.instance.flags[578] = true;
			MainManager.ChangeMusic();
		}
		yield return null;
		EndEvent();
	}
}

/*
 * Four event coroutines on EventControl, each a scripted sequence that moves entities, drives the
 * camera and fades, then yields until a condition clears. The conditions are the text box closing
 * (MainManager.instance.message), entities stopping, or a fixed delay. Event151 stages a slam and
 * a battle against enemy 76, then an aftermath. Event152 plays a scene with entities defined as
 * elizant, king and queen. Event153 swaps the player between submarine and on-foot form across
 * Metal Lake and several piers, and Event154 runs an item hand-off that completes quest 29.
 * Progress is recorded in MainManager.instance.flags, and Event151, Event152, Event154 and most
 * paths of Event153 end with EndEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class EventControl : MonoBehaviour{
	private IEnumerator Event151(){
		EntityControl[] p = MainManager.GetPartyEntities();
		EntityControl[] e = MainManager.GetEntities(3, 4, 5);
		// Only e's entities are forced always active and moved to layer 9; the party and entity
		// 1000 keep their current layer.
		for(int i = 0; i<e.Length;i++){
			e[i].alwaysactive = true;
			e[i].gameObject.layer = 9;
		}
		// Entity 1000 is fetched by id and kept as clone; it anchors the first and third dialogues
		// and gets its emoticon raised to 3 units up.
		EntityControl clone = MainManager.GetEntity(1000);
		clone.emoticonoffset = new Vector3(0, 3);
		clone.Emoticon(MainManager.Emoticons.Exclamation, 60);
		for(int i = 0; i<p.Length;i++){
			p[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
		}
		MainManager.ShakeScreen(0.1f, 1);
		MainManager.PlaySound("Roar2", -1, 0.8f, 1f);
		MainManager.FadeMusic(0.035f);

		yield return new WaitForSeconds(1.5f);
		// SetText runs on MainManager's instance, so this routine polls the message flag below;
		// without the loop the script would carry on while the text is still on screen.
		MainManager.instance.StartCoroutine(MainManager.SetText("|face,1000,-1||face,party,1000|"+ MainManager.map.dialogues[1], true, Vector3.zero, clone.transform));
		while(MainManager.instance.message){
			yield return null;
		}
		e[0].transform.position = new Vector3(-6.75f, 8, 6.3f);
		e[0].flip = true;
		MainManager.ChangeMusic(1);
		// a and m are assigned here but both are reset before the jump loop, which is the only
		// place they are read.
		float a = 0;
		float m = 60;
		MainManager.SetCamera(null, e[0].transform.position, 0.025f);
		yield return new WaitForSeconds(1.75f);
		e[0].animstate = 100;
		yield return new WaitForSeconds(0.2f);
		e[0].animstate = 101;
		MainManager.PlaySound("Roar2", -1, 0.9f, 1f);
		MainManager.ShakeScreen(0.1f, 0.75f);
		yield return new WaitForSeconds(1.65f);

		//Start slamming down
		p[0].transform.position = new Vector3(4.16f, 0, -1.75f);
		p[1].transform.position = new Vector3(6.15f, 0, -1.37f);
		p[2].transform.position = new Vector3(7.55f, 0, -2f);
		for(int i = 0; i < p.Length; i++){
			p[i].flip = false;
			p[i].animstate = 13;
		}
		clone.flip = false;
		clone.transform.position = new Vector3(9.22f, 0, -1.35f);
		if(MainManager.map.chompy!=null){
			MainManager.map.chompy.transform.position = new Vector3(8.6f, 0, -3);
			MainManager.map.chompy.flip = false;
		}
		a=0;
		m = 60;
		// pp holds e[0]'s position after the first roar, so the curve starts from where the entity
		// was placed.
		Vector3 pp = e[0].transform.position;
		MainManager.PlaySound("Jump");
		MainManager.SetCamera(null, new Vector3(3.35f, 0, -1), 0.035f);
		// The curve parameter is a/m. For example, at a = 30 and m = 60 e[0] is halfway along, and
		// the loop exits once a exceeds 61, so the last step evaluates slightly past t = 1.
		do{
			e[0].transform.position = MainManager.BeizierCurve3(pp, new Vector3(-1.25f, 0, -1.65f), 7, a/m);
			// The animation state is reasserted every frame of the jump, then switched to 100 and
			// 101 after landing.
			e[0].animstate = 2;
			a+= MainManager.TieFramerate(1);
			yield return null;
		}while(a<m+1);
		e[0].animstate = 100;
		yield return new WaitForSeconds(0.2f);
		e[0].animstate = 101;
		MainManager.PlaySound("Roar2", -1, 0.9f, 1f);
		MainManager.ShakeScreen(0.1f, 0.75f);
		//End Slam
		yield return sec;
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[2], true, Vector3.zero, p[2].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		//BattleDude START
		StartCoroutine(BattleControl.StartBattle(new int[1]{76}, -1, -1, "Miniboss"));
		// The one-second wait comes before the battle poll starts, giving the battle time to be in
		// progress when the null check first runs.
		yield return sec;
		//Wait, but after the battle, handle everything.
		while(MainManager.battle!=null){
			yield return null;
		}
		//Post Battle Positions
		MainManager.ResetEntitySpeed(true);
		MainManager.SetCamera(null, new Vector3(5, 0, -1), 1);
		for(int i = 0; i<p.Length;i++){
			p[i].flip = false;
			p[i].animstate = 13;
		}
		e[0].animstate = 18;
		// e[0] is shifted 1.5 units from wherever the slam left it, while e[1] and e[2] are placed
		// at x = 22 so they can walk in later.
		e[0].transform.position += new Vector3(1.5f, 0);
		e[1].transform.position = new Vector3(22, 0);
		e[2].transform.position = new Vector3(22, 0);
		yield return new WaitForSeconds(0.35f);
		// FadeOut reveals the scene with the positions above already applied.
		MainManager.FadeOut();
		yield return sec;
		//BattleDude END(ish)
		for(int i = 0; i<p.Length;i++){
			p[i].animstate = 0;
		}
		yield return halfsec;
		MainManager.instance.StartCoroutine(MainManager.SetText("|face,party,1000|"+ MainManager.map.dialogues[3], true, Vector3.zero, clone.transform));
		while(MainManager.instance.message){
			yield return null;
		}
		MainManager.SetCamera(null, new Vector3(8.5f, 0.5f, -1.95f), 0.025f);
		if(MainManager.map.chompy!=null){
			MainManager.map.chompy.flip = true;
		}
		// Starting at 1 skips e[0], which stays fixed; only e[1] and e[2] get physics and their
		// collider turned back on so MoveTowards can walk them.
		for(int i = 1; i< e.Length;i++){
			e[i].emoticonoffset = new Vector3(0, 3);
			e[i].LockRigid(false);
			e[i].ccol.enabled = true;
			e[i].fixedentity = false;
		}
		e[1].MoveTowards(12.5f, -1.3f);
		e[2].MoveTowards(14.3f, -2.2f);
		// e still includes the stationary e[0], so the wait ends when e[1] and e[2] reach their
		// targets.
		while(!MainManager.EntitiesAreNotMoving(e)){
			yield return null;
		}
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[4], true, Vector3.zero, e[1].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		for(int i = 1; i< e.Length;i++){
			e[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
		}
		// All exclamations were given the same 60 duration, so waiting on e[1]'s cooldown alone
		// waits for both.
		while(e[1].emoticoncooldown>0){
			yield return null;
		}
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[5], true, Vector3.zero, e[1].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		//Transition Back
		MainManager.FadeIn(0.025f);
		e[1].MoveTowards(e[0].transform.position, 0.5f);
		e[2].MoveTowards(e[0].transform.position, 0.5f);
		yield return new WaitForSeconds(2.75f);
		// Every entity in e is destroyed, including e[0]; nothing after this line reads e.
		for(int i = 0; i<e.Length; i++){
			Destroy(e[i].gameObject);
		}
		MainManager.SetCamera(null, new Vector3(7.5f, 0, -0.3f), 1);
		MainManager.FadeOut(0.025f);
		yield return new WaitForSeconds(1.75f);
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[6], true, Vector3.zero, p[2].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		// PartyMover is stored in temproutine, and the loop waits for temproutine to be cleared
		// back to null before finishing.
		temproutine = StartCoroutine(PartyMover(false));
		while(temproutine!=null){
			yield return null;
		}
		MainManager.ChangeMusic();
		MainManager.ResetCamera();
		// Closing rewards run after the party is moving again: prize medal 10, flag 385 set, a
		// full heal and a zeroed HUD cooldown.
		MainManager.AddPrizeMedal(10);
		MainManager.instance.flags[385] = true;
		MainManager.Heal(true, true);
		MainManager.instance.hudcooldown = 0;
		yield return null;
		EndEvent();
	}
	private IEnumerator Event152(){
		EntityControl[] p = MainManager.GetPartyEntities();
		// e[0], e[1] and e[2] are entities 1, 2 and 3; the define string below pairs those numbers
		// with the names elizant, king and queen, so text tags such as anim,queen and tail,elizant
		// can address them.
		EntityControl[] e = MainManager.GetEntities(1, 2, 3);
		for(int i = 0; i < e.Length;i++){
			e[i].alwaysactive = true;
		}
		MainManager.SetCamera(null, new Vector3(22.7f, 0, 1.8f), 0.035f);
		string define = "|define,1,elizant||define,2,king||define,3,queen|";
		MainManager.instance.StartCoroutine(MainManager.SetText("|align,left,true,2|"+MainManager.map.dialogues[1], true, Vector3.zero, e[0].transform, e[0].npcdata));
		while(MainManager.instance.message){
			yield return null;
		}
		EntityControl[] g = MainManager.GetEntities(5, 6);
		for(int i = 0; i<g.Length; i++){
			g[i].alwaysactive = true;
		}
		// Setting camtargetpos directly shifts the camera target without a new SetCamera call.
		MainManager.instance.camtargetpos = new Vector3(24, 0, 1.8f);
		e[0].flip = true;
		g[1].MoveTowards(27.8f, 1.6f);
		g[0].MoveTowards(28.75f, -0.5f);
		while(!MainManager.EntitiesAreNotMoving(g)){
			yield return null;
		}
		// g[0] and g[1] are entities 5 and 6; only 6 is defined here, as guard2, alongside
		// elizant.
		MainManager.instance.StartCoroutine(MainManager.SetText("|define,6,guard2||define,1,elizant|"+MainManager.map.dialogues[2], true, Vector3.zero, g[0].transform, g[0].npcdata));
		while(MainManager.instance.message){
					yield return null;
		}
		// Guards, party, e[0] and chompy all walk 2 units right together under the fade.
		for(int i = 0; i<g.Length;i++){
			g[i].MoveTowards(g[i].transform.position + new Vector3(2, 0), 0.3f);
		}
		for(int i = 0; i<p.Length;i++){
			p[i].MoveTowards(p[i].transform.position + new Vector3(2, 0), 0.3f);
		}
		e[0].MoveTowards(e[0].transform.position + new Vector3(2, 0), 0.3f);
		if(MainManager.map.chompy!=null){
			MainManager.map.chompy.MoveTowards(MainManager.map.chompy.transform.position + new Vector3(2, 0), 0.3f);
		}
		MainManager.FadeIn(0.035f);
		yield return null;
		// FadeIn only starts the fade, so the loop waits until the transition sprite's alpha
		// reaches 0.95 before the camera cut and e[1]'s teleport happen, keeping both hidden.
		SpriteRenderer dimmer = MainManager.GetTransitionSprite();
		while(dimmer.color.a<0.95f){
			yield return null;
		}
		yield return quartersec;
		MainManager.SetCamera(null, new Vector3(47.7f, 2.5f, -2), 1);
		e[1].transform.position = new Vector3(46, 2, 0.75f);
		// The jump override is set just before e[1]'s forced move to its stage position.
		e[1].overrridejump = true;
		e[1].MoveTowards(new Vector3(47.4f, 2f, -1.75f), 0.3f, 1);
		yield return quartersec;
		MainManager.FadeOut(0.05f);
		yield return new WaitForSeconds(0.75f);
		// The 0.75 s wait covers the fade-out; this loop then holds until e[1]'s forced move has
		// finished.
		while(e[1].forcemove){
			yield return null;
		}
		MainManager.instance.StartCoroutine(MainManager.SetText(define+MainManager.map.dialogues[3], true, Vector3.zero, e[1].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		MainManager.SetCamera(null, new Vector3(45, 2.75f, -3.4f), 0.035f);
		MainManager.FadeMusic(0.025f);
		e[1].flip = false;
		p[0].MoveTowards(36, 0.8f);
		p[1].MoveTowards(34.75f, 1);
		p[2].MoveTowards(33.45f, 0.8f);
		e[0].MoveTowards(38, 0);
		if(MainManager.map.chompy!=null){
			MainManager.map.chompy.MoveTowards(32.25f, 1.5f);
		}
		for(int i = 0; i < g.Length; i++){
			g[i].MoveTowards((Vector3)g[i].startpos);
		}
		// All three groups must be still before the queen's line plays, so the slowest walker sets
		// the pace.
		while(!MainManager.EntitiesAreNotMoving(g)||!MainManager.PartyIsNotMoving()||!MainManager.EntitiesAreNotMoving(e)){
			yield return null;
		}
		MainManager.instance.StartCoroutine(MainManager.SetText(define+"|anim,queen,Sad|"+MainManager.map.dialogues[4], true, Vector3.zero, e[2].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		MainManager.SetCamera(null, new Vector3(47, 1.25f, 2.2f), 0.15f);
		e[1].animstate = 5;
		e[1].Jump();
		MainManager.PlaySound("Jump");
		// The half-second wait lets e[1] leave the ground first; otherwise onground could still be
		// true and the landing wait would end immediately.
		yield return halfsec;
		while(!e[1].onground){
			yield return null;
		}
		// Text tags enlarge the box, shake the text and camera and play Wam for this one line.
		MainManager.instance.StartCoroutine(MainManager.SetText("|size,2||line||boxstyle,1||shaky||shakecamera,0.1,0.65,true||sound,Wam|"+MainManager.map.dialogues[5], true, Vector3.zero, e[1].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		e[1].transform.position = new Vector3(45.72f, 2, 0);
		MainManager.SetCamera(null, new Vector3(42, 2.8f, -2.95f), 1, MainManager.defaultcamoffset, new Vector3(10, 16.3f));
		yield return new WaitForSeconds(0.15f);
		// One SetText chains dialogues 6, 7 and 9, using break, hide, anim, minibubble and tail
		// tags to switch elizant's animation and show a king bubble between them.
		MainManager.instance.StartCoroutine(MainManager.SetText(define+"|boxstyle,1|"
			+MainManager.map.dialogues[6]+"|break||blank||hide||anim,elizant,100||fwait,1||minibubble,8,king||fwait,0.9||tail,elizant,Angry|"+MainManager.map.dialogues[7]
			+"|break||blank||hide||anim,elizant,104||fwait,0.9||tail,elizant,Idle|"+MainManager.map.dialogues[9], true, Vector3.zero, e[1].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		//Outro
		MainManager.SetCamera(null, new Vector3(35, 0, 2.45f), 0.025f);
		for(int i = 0; i<p.Length;i++){
			p[i].animstate = 0;
		}
		yield return new WaitForSeconds(1.25f);
		e[0].flip = false;
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[11], true, Vector3.zero, e[0].transform));
		while(MainManager.instance.message){
			yield return null;
		}
		// startpos.Value throws InvalidOperationException if e[1] has no start position.
		e[1].transform.position = e[1].startpos.Value;
		e[1].animstate = 8;
		temproutine = StartCoroutine(PartyMover(false));
		while(temproutine!=null){
			yield return null;
		}
		MainManager.ResetCamera();
		MainManager.ChangeMusic();
		MainManager.instance.flags[386] = true;
		yield return null;
		EndEvent();
	}
	private IEnumerator Event153(){//Metal Lake and Subs
		// Until flag 447 is set the event hands over to Event165, started by name, and exits
		// without calling EndEvent.
		if(!MainManager.instance.flags[447]){
			StartCoroutine("Event165");
			yield break;
		}
		if(MainManager.CurrentMap()==MainManager.Maps.MetalLake){
			// The calling object's mapid, 0 to 5, selects the destination and fills flagstring[0]
			// with its name for the prompt; any other value leaves flagstring[0] unchanged.
			int calledfrom = call.mapid;
			switch(calledfrom){
				case 0: MainManager.instance.flagstring[0] = MainManager.areanames[18]; break;
				case 1: MainManager.instance.flagstring[0] = MainManager.areanames[17]; break;
				case 2: MainManager.instance.flagstring[0] = MainManager.areanames[0]; break;
				// For destination 4 the name comes from menutext[196] until librarystuff[4,23] is
				// set, and from areanames[23] after.
				case 4: if(!MainManager.instance.librarystuff[4,23]){ MainManager.instance.flagstring[0] = MainManager.menutext[196];} else{MainManager.instance.flagstring[0] = MainManager.areanames[23];} break;
				case 3: MainManager.instance.flagstring[0] = MainManager.areanames[14];break;
				case 5: MainManager.instance.flagstring[0] = MainManager.menutext[195]; break;
			}
			// Until flag 448 is set only destinations 0 and 2 are open; destination 3 shows
			// dialogue 1 and the rest show dialogue 2, and then the event ends.
			if(calledfrom!= 0 && calledfrom!=2 && !MainManager.instance.flags[448]){ //Banned from places.
				MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[calledfrom==3?1:2], true, Vector3.zero, null));
				while(MainManager.instance.message){
					yield return null;
				}
				yield return null;
				EndEvent();
				yield break;
			}
			MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||center||spd,0|"+MainManager.menutext[194]+"|prompt,yesno,-11,-11|", true, Vector3.zero, null));
			while(MainManager.instance.message){
				yield return null;
			}
			// Option 0 is the first choice of the yes/no prompt; any other answer skips straight
			// to EndEvent at the bottom.
			if(MainManager.instance.option==0){
				MainManager.FadeMusic(0.025f);
				MainManager.FadeIn();
				yield return sec;
				//Submarine = Boat, so do the hedgeman stuff in reverse (So Gross)
				MainManager.player.submarine = false;
				Destroy(MainManager.player.entity.sprite.transform.GetChild(0).gameObject);
				MainManager.player.entity.sprite.enabled = true;
				MainManager.player.entity.overrideflip = false;
				MainManager.player.entity.overridemovesmoke = false;
				MainManager.player.entity.emoticon.transform.localScale = Vector3.one;
				MainManager.player.entity.emoticonoffset = new Vector3(0, 2);
				for(int i = 1; i < MainManager.instance.playerdata.Length;i++){
					MainManager.instance.playerdata[i].entity.gameObject.SetActive(true);
				}
				// startevent185 becomes true only for destination 3 while librarystuff[4,14] is
				// unset.
				bool startevent185 = false;
				switch(calledfrom){
					// The player position is set before LoadMap for each destination; destination
					// 2 also sets flag 448, which opens the other destinations in the check above.
					case 0: MainManager.player.transform.position = new Vector3(35.5f, -3, 7.2f); MainManager.LoadMap(177);break;
					case 1: MainManager.player.transform.position = new Vector3(-13.5f, -0.5f, -38.65f); MainManager.LoadMap(94);break;
					case 2: MainManager.player.transform.position = new Vector3(20.8f, 0, -5.25f); MainManager.instance.flags[448] = true; MainManager.LoadMap(54);break;
					case 3: MainManager.player.transform.position = new Vector3(0, 0, -2.85f); if(!MainManager.instance.librarystuff[4,14]){ startevent185 = true; } MainManager.LoadMap(218);break;
					case 4: MainManager.player.transform.position = new Vector3(5f, 0, -15.5f); MainManager.LoadMap(144);break;
					case 5: MainManager.player.transform.position = new Vector3(-24.45f, -.3f, -29.45f); MainManager.LoadMap(206);break;
				}
				yield return null;
				// Event185 and Event165 are started only after the music coroutine ends, and each
				// hands-off exits without EndEvent, so the started event continues from here.
				if(startevent185){
					while(MainManager.musiccoroutine!=null){
						yield return null;
					}
					StartCoroutine("Event185");
					yield break;
				}
				MainManager.ResetCamera(true);
				MainManager.TeleportFollowers(0.5f, 0.05f, MainManager.TPDir.Up, MainManager.player.transform.position);
				if(calledfrom==2 && !MainManager.instance.flags[350]){
					while(MainManager.musiccoroutine!=null){
						yield return null;
					}
					StartCoroutine("Event165");
					yield break;
				}
				yield return halfsec;
				yield return null;
				MainManager.FadeOut();
				yield return halfsec;
				//Sometimes the switch section can take it's time.
				while(MainManager.musiccoroutine!=null){
					yield return null;
				}
				MainManager.ChangeMusic();
				// lastpos is refreshed to the arrival point after the map load.
				MainManager.player.lastpos = MainManager.player.transform.position;
			}
		} else{ //Submarine<->MetalLake
            MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,4||center||spd,0|"+MainManager.menutext[193]+"|prompt,yesno,-11,-11|", true, Vector3.zero, null));
			while(MainManager.instance.message){
				yield return null;
			}
			if(MainManager.instance.option ==0){
				MainManager.FadeMusic(0.025f);
				// The current map is captured before LoadMap(183) replaces it; the switch below
				// uses it to choose the spawn point on the lake.
				MainManager.Maps originalmap = MainManager.CurrentMap();
				MainManager.FadeIn();
				yield return sec;
				MainManager.player.submarine = true;
				// Followers from index 1 are hidden because only the player appears, as the boat.
				for(int i = 1; i< MainManager.instance.playerdata.Length;i++){
					MainManager.instance.playerdata[i].entity.gameObject.SetActive(false);
				}
				MainManager.LoadMap(183);
				yield return null;
				MainManager.player.entity.overrideflip = true;
				MainManager.player.entity.flip = false;
				MainManager.player.entity.FlipAngle(true);
				MainManager.player.entity.emoticonoffset = Vector3.up;
				MainManager.player.entity.emoticon.transform.localScale = Vector3.one * 0.75f;
				MainManager.player.entity.overridemovesmoke = true;
				yield return null;

				// Maps outside these six leave the player wherever the map load put them.
				switch(originalmap){
					case MainManager.Maps.BugariaPier: 		MainManager.player.transform.position = new Vector3(-15.15f, -.35f, -1); break;
					case MainManager.Maps.MetalIsland1: 	MainManager.player.transform.position = new Vector3(3.75f, -.35f, -8.3f); break;
					case MainManager.Maps.FishingVillage: 	MainManager.player.transform.position = new Vector3(-11.15f, -.35f, 21.75f); break;
					case MainManager.Maps.TermitePier: 		MainManager.player.transform.position = new Vector3(-15.54f, -.35f, -15.87f); break;
					case MainManager.Maps.MysteryIsland:	MainManager.player.transform.position = new Vector3(17, -.35f, -17.25f); break;
					case MainManager.Maps.RubberPrisonPier:	MainManager.player.transform.position = new Vector3(14.75f, -.35f, 13.8f); break;
				}

				// The Submarine prefab is parented to the player's sprite at one-tenth scale; the
				// Metal Lake branch removes it again through GetChild(0) on that sprite.
				GameObject boat = Instantiate(Resources.Load("Prefabs/Objects/Submarine")) as GameObject;
				boat.transform.parent = MainManager.player.entity.sprite.transform;
				boat.transform.localPosition = Vector3.zero;
				boat.transform.localScale = Vector3.one * 0.1f;
				boat.transform.localEulerAngles = new Vector3(-90, 180);
				MainManager.player.entity.sprite.enabled = false;
				MainManager.player.entity.model = boat.transform;
				// The prefab must have at least two children, or GetChild throws here.
				MainManager.player.entity.extras = new GameObject[]{boat.transform.GetChild(0).gameObject, boat.transform.GetChild(1).gameObject}; //Flag and wave particle
				yield return null;
				// The camera follows the player using the loaded map's own offset and angle.
				MainManager.SetCamera(MainManager.player.transform, null, 1, MainManager.map.camoffset, MainManager.map.camangle);
				yield return halfsec;
				yield return null;
				MainManager.FadeOut();
				yield return sec;
				while(MainManager.musiccoroutine!=null){
					yield return null;
				}
				MainManager.ChangeMusic();
				MainManager.instance.camspeed = 0.1f;
			}
		}
		// Every branch of Event153 that reaches here, including a refused prompt or an
		// unrecognised map, ends the event.
		yield return null;
		EndEvent();
	}
	private IEnumerator Event154(){
		EntityControl[] p = MainManager.GetPartyEntities();
		// e[0] is entity 1 and e[1] is entity 5.
		EntityControl[] e = MainManager.GetEntities(new int[]{1,5});
		// Waits out any text already open when the event begins before fading.
		while(MainManager.instance.message){
			yield return null;
		}
		MainManager.FadeIn();
		yield return sec;
		e[0].flip = false;
		for(int i = 0; i <p.Length;i++){
			p[i].flip = true;
			p[i].backsprite = false;
		}
		p[0].transform.position = new Vector3(-1.95f, 0, 6.65f);
		p[1].transform.position = new Vector3(-3.25f, 0, 6.25f);
		p[2].transform.position = new Vector3(-4.5f, 0, 6.4f);
		e[1].transform.position = new Vector3(2, 0, 6.75f);
		// overrideflip is set after placing e[1], whose later walk goes back and forth between two
		// points.
		e[1].overrideflip = true;
		if(MainManager.map.chompy!=null){
			MainManager.map.chompy.transform.position = new Vector3(-6, 0, 7);
			MainManager.map.chompy.flip = true;
		}
		MainManager.SetCamera(null, new Vector3(0, 2.25f, 7), 1);
		MainManager.FadeOut();
		yield return sec;
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[22], true, Vector3.zero, p[1].transform, e[1].npcdata));
		while(MainManager.instance.message){
			yield return null;
		}
		e[1].MoveTowards(new Vector3(.8f, 0, 6.4f));
		while(e[1].forcemove){
			yield return null;
		}
		yield return new WaitForSeconds(0.2f);
		MainManager.PlaySound("ItemHold");
		// The sprite drawn from itemsprites[0, 32] is kept in item so it can be destroyed once the
		// screen has faded.
		SpriteRenderer item = MainManager.NewSpriteObject(new Vector3(0, 1.1f, 6.65f), null, MainManager.itemsprites[0, 32]);
		yield return halfsec;
		e[1].MoveTowards(new Vector3(2, 0, 6.75f));
		while(e[1].forcemove){
			yield return null;
		}
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[23], true, Vector3.zero, e[0].transform, e[1].npcdata));
		while(MainManager.instance.message){
			yield return null;
		}
		MainManager.FadeIn();
		yield return sec;
		//Phase 2, Choice Consequence.
		Destroy(item.gameObject);
		// Reusing item only changes the local reference; the transition sprite's sorting order is
		// lowered to -20 while dialogue 24 plays under the fade.
		item = MainManager.GetTransitionSprite();
		item.sortingOrder = -20;
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[24], true, Vector3.zero, e[0].transform, e[1].npcdata));
		while(MainManager.instance.message){
			yield return null;
		}
		MainManager.FadeOut();
		yield return sec;
		// The giveitem tag is appended after a break, so the item is granted within this dialogue.
		MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[25]+"|break||giveitem,2,"+62+",26|", true, Vector3.zero, p[1].transform, e[1].npcdata));
		while(MainManager.instance.message){
			yield return null;
		}
		MainManager.FadeIn();
		yield return sec;
		// e[1] is destroyed while the screen is dark, then the camera resets before fading back.
		Destroy(e[1].gameObject);
		MainManager.ResetCamera(true);
		MainManager.FadeOut();
		yield return sec;
		// Quest 29 is completed, flagvar[37] is set to 5 and flag 394 is set before the event
		// ends.
		MainManager.CompleteQuest(29);
		MainManager.instance.flagvar[37] = 5;
		MainManager.instance.flags[394] = true;
		yield return null;
		EndEvent();
	}
}

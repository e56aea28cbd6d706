/*
 * Stages scripted scenes as coroutines, each of which runs to a final EndEvent call. Event124
 * picks a boss-bounty script by map id. Each of its five branches moves the party, plays an intro,
 * starts a battle and polls MainManager.battle until it clears. It then animates the defeat,
 * grants an item and sets a flag, before a shared tail restores following, camera and music.
 * Event125 runs one of two NPC scenes depending on the map, and Event126 plays a battle against
 * the calling NPC stored in call. The events rely on the shared temproutine field, the preset wait
 * objects (sec, halfsec, quartersec, tenthsec) and MainManager's message flag to sequence their
 * steps.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public partial class EventControl : MonoBehaviour
{
	/// <summary>
	/// The switch picks a script by MainManager.map.mapid. A map with no matching case runs none of
	/// them and goes straight to the shared tail after the switch, which still waits on PartyMover
	/// and calls EndEvent.
	/// </summary>
	private IEnumerator Event124()
	{
		// Fetched once and reused by every branch; p[0] is treated as the leader that walks to
		// each reward, and the SeedlingHaven branch indexes up to p[2].
		EntityControl[] p = MainManager.GetPartyEntities(true);
		switch(MainManager.map.mapid)
		{
			case MainManager.Maps.StreamMountain5:
				// Two entities, paired with posses below: entity i moves between posses[i] and
				// posses[i + 2], so posses holds both start points first and then both end points.
				EntityControl[] boss = MainManager.GetEntities(4, 5);
				
				MainManager.ShakeScreen(0.1f, 0.75f);
				MainManager.PlaySound("Rumble", -1, 1, 1, true);
				for(int i = 0; i < p.Length; i++)
				{
					p[i].Emoticon(MainManager.Emoticons.Exclamation, 60);
				}
				MainManager.FadeMusic(0.03f);
				
				// Only the leader's emoticon timer is polled; every member got the same 60-frame
				// emoticon in the loop above, so they expire together.
				while(p[0].emoticoncooldown > 0) { yield return null; }
				MainManager.StopSound("Rumble");
				MainManager.ChangeMusic(1);
				MainManager.SetCamera(Vector3.zero, MainManager.defaultcamangle, MainManager.defaultcamoffset, 0.035f);
				MoveParty(new Vector3[] {
				new Vector3(-1.3f, -1, -0.2f),
				new Vector3(-2.75f, -1, -0.5f),
				new Vector3(-4.3f, -1, -0.11f),
				new Vector3(-5.9f, -1, 0.75f) }, true
				);
				while(!MainManager.PartyIsNotMoving()) { yield return null; }
				
				// Chompy() may return null when that entity is absent, in which case the wait and
				// the flip are skipped.
				if(Chompy() != null)
				{
					while(Chompy().forcemove) { yield return null; }
					Chompy().flip = true;
				}
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 13;
					p[i].flip = true;
				}
				
				Vector3[] posses = new Vector3[4] { new Vector3(2.85f, -7.5f), new Vector3(5.85f, -7.5f), new Vector3(2.85f, -1), new Vector3(5.85f, -1) };
				for(int i = 0; i < boss.Length; i++)
				{
					boss[i].LockRigid(true);
				}
				MainManager.ShakeScreen(0.1f);
				// s advances by TieFramerate(1) each frame and the loop runs while s < m + 1. With
				// m = 20 the last pass has s/m of about 1 or more, and Vector3.Lerp clamps t, so
				// each entity ends exactly on its end point.
				float s = 0;
				float m = 20;
				bool hit = false;
				do
				{
					for(int i = 0; i < boss.Length; i++)
					{
						boss[i].transform.position = Vector3.Lerp(posses[i], posses[i + 2], s / m);
					}
					// hit makes the splashes and sound fire once, on the first frame where s
					// reaches 15 (0.75 × 20).
					if(!hit && s / m >= 0.75f)
					{
						for(int i = 0; i < boss.Length; i++)
						MainManager.WaterSplash(posses[i + 2], Vector3.one * 2);
						MainManager.PlaySound("WaterSplash3");
						hit = true;
					}
					s += MainManager.TieFramerate(1);
					yield return null;
				} while (s < m + 1);
				// The shake started before the rise is cleared directly once the movement loop
				// ends.
				MainManager.screenshake = Vector3.zero;
				
				yield return sec;
				
				MainManager.PlaySound("TidalWormSummon");
				boss[0].animstate = 104;
				MainManager.ShakeScreen(0.2f, 1.5f);
				
				yield return sec;
				yield return sec;
				
				// StartBattle runs as its own coroutine; this event idles and then polls
				// MainManager.battle until it is cleared.
				StartCoroutine(BattleControl.StartBattle(new int[] { 50 }, -1, -1, "Bounty", null, false));
				
				yield return sec;
				
				while(MainManager.battle)
				{
					
					yield return null;
				}
				
				// Post-battle reset: entity speeds restored, camera returned at speed 1, party set
				// to state 13 facing flipped, bosses to state 11.
				MainManager.ResetEntitySpeed();
				MainManager.SetCamera(Vector3.zero, MainManager.defaultcamangle, MainManager.defaultcamoffset, 1);
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 13;
					p[i].flip = true;
				}
				for(int i = 0; i < boss.Length; i++)
				{
					boss[i].animstate = 11;
				}
				
				yield return null;
				MainManager.FadeOut();
				yield return sec;
				
				boss[0].animstate = 105;
				yield return quartersec;
				MainManager.PlaySound("TidalDeath2");
				MainManager.ShakeScreen(0.05f);
				// The same timing scheme is reused in reverse with m = 50, moving each entity from
				// its end point back to its start; the splash fires once at s ≥ 25.
				s = 0;
				m = 50;
				hit = false;
				do
				{
					for(int i = 0; i < boss.Length; i++)
					{
						boss[i].transform.position = Vector3.Lerp(posses[i + 2], posses[i], s / m);
					}
					if(!hit && s / m >= 0.5f)
					{
						for(int i = 0; i < boss.Length; i++)
						MainManager.WaterSplash(posses[i + 2], Vector3.one * 1.5f);
						hit = true;
					}
					s += MainManager.TieFramerate(1);
					yield return null;
				} while (s < m + 1);
				MainManager.screenshake = Vector3.zero;
				
				yield return halfsec;
				MainManager.ShakeScreen(0.05f, 1);
				yield return halfsec;
				
				// The reward sprite appears one unit above posses[2], the first entity's end
				// point.
				SpriteRenderer r = MainManager.NewSpriteObject(posses[2] + new Vector3(0, 1), null, MainManager.itemsprites[0, 29]);
			
				MainManager.WaterSplash(posses[2], new Vector3(1, 1.5f, 1));
				
				yield return halfsec;
				yield return quartersec;
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 0;
				}
				// The leader walks to the sprite's x and z at height -1; the sprite is destroyed
				// only after forcemove clears, so it vanishes on arrival.
				p[0].MoveTowards(new Vector3(r.transform.position.x, -1, r.transform.position.z));
				while(p[0].forcemove)
				{
					yield return null;
				}
				
				UnityEngine.Object.Destroy(r.gameObject);
				
				// GiveItem opens a message; waiting on MainManager.instance.message keeps the flag
				// from being set until that message closes.
				GiveItem(1, 29, -4);
				while(MainManager.instance.message)
				{
					yield return null;
				}
				MainManager.instance.flags[496] = true;
				break;
			// boss2 is kept active throughout, and the map limits saved here are restored just
			// before the flag is set.
			case MainManager.Maps.MysteryIslandInside: // Peacock Spider defeat
				MainManager.FadeMusic(0.05f);
				EntityControl boss2 = MainManager.GetEntity(2);
				boss2.alwaysactive = true;
				Vector3[] lim = SaveMapLimits(true);
				MainManager.SetCamera(new Vector3(6.7f, 11, 39.55f));
				MoveParty(new Vector3[] {
				new Vector3(6.2f, 11, 38.39f),
				new Vector3(4.75f, 11, 38.75f),
				new Vector3(3.45f, 11, 37.97f),
				new Vector3(2.25f, 11, 37.5f) }, true
				);
				// Besides party and Chompy movement, this also waits for musiccoroutine to be
				// null, so the music fade started above is done before ChangeMusic runs.
				while(!MainManager.PartyIsNotMoving() || (MainManager.map.chompy != null && MainManager.map.chompy.forcemove) || MainManager.musiccoroutine != null) { yield return null; }
				for(int i = 0; i < p.Length; i++)
				{
					p[i].flip = true;
				}
				if(MainManager.map.chompy != null)
				{
					MainManager.map.chompy.flip = true;
				}
				yield return halfsec;
				s = 0;
				m = 20;
				// The boss drops straight down from y = 20 to y = 11 over 20 steps, ending where
				// the impact smoke and thump play.
				Vector3 ss = new Vector3(10, 20, 38), eend = new Vector3(10, 11, 38);
				MainManager.PlaySound("Fall2");
				MainManager.ChangeMusic(1);
				do
				{
					boss2.transform.position = Vector3.Lerp(ss, eend, s / m);
					s += MainManager.TieFramerate(1);
					yield return null;
				} while (s < m + 1);
				MainManager.PlayParticle("impactsmoke", eend);
				MainManager.PlaySound("Thump5");
				for(int i = 0; i < p.Length; i++)
				{
					// Both override flags are set so the jump and state 11 hold; they are cleared
					// two seconds later before the battle.
					p[i].overrideanim = true;
					p[i].overrridejump = true;
					p[i].animstate = 11;
					p[i].Jump();
				}
				MainManager.ShakeScreen(0.2f, 0.75f);
				yield return sec;
				boss2.animstate = 100;
				MainManager.PlaySound("PeacockSpiderNPCSummon");
				yield return sec;
				for(int i = 0; i < p.Length; i++)
				{
					p[i].overrideanim = false;
					p[i].overrridejump = false;
					p[i].animstate = 13;
				}
				yield return sec;
			
				StartCoroutine(BattleControl.StartBattle(new int[] { 55 }, -1, -1, "Bounty", null, false)); // peacock spider
				yield return sec;
				while(MainManager.battle != null)
				{
					yield return null;
				}
				
				MainManager.ResetEntitySpeed();
				MainManager.SetCameraInstant(new Vector3(6.7f, 11, 39.55f));
				for(int i = 0; i < p.Length; i++)
				{
					p[i].flip = true;
					p[i].animstate = 13;
				}
				boss2.flip = false;
				boss2.animstate = 11;
				
				MainManager.FadeOut();
				yield return sec;
				MainManager.PlaySound("Death1", -1, 0.9f, 1);
				// SlowSpinStop runs alongside this coroutine; the 0.8-second wait lets it play
				// before the model is switched to state 18.
				StartCoroutine(boss2.SlowSpinStop(new Vector3(0, 30), 45));
				
				yield return new WaitForSeconds(0.8f);
				boss2.animstate = 18;
				boss2.SetAnim();
				boss2.model.transform.localPosition = new Vector3(0, 0.1f);
				MainManager.PlaySound("Death3", -1, 0.9f, 1);
				MainManager.PlayParticle("impactsmoke", eend);
				
				SpriteRenderer item = MainManager.NewSpriteObject(boss2.transform.position, null, MainManager.itemsprites[0, 150]);
	
				s = 0;
				m = 30;
				do
				{
					// The item arcs from the boss to a point 1 unit right of and 0.5 above the
					// leader over 30 steps, recomputed each frame from both current positions.
					item.transform.position = MainManager.BeizierCurve3(boss2.transform.position, p[0].transform.position + new Vector3(1f, 0.5f), 3, s / m);
					s += MainManager.TieFramerate(1);
					yield return null;
				} while (s < m + 1);
				MainManager.PlaySound("ItemBounce1");
				s = 0;
				m = 20;
				// eend is reused as the item's landing point; both curve endpoints are that point,
				// so the item ends where it started and any motion comes only from the curve's
				// third argument.
				eend = item.transform.position;
				do
				{
					item.transform.position = MainManager.BeizierCurve3(eend, eend, 1.5f, s / m);
					s += MainManager.TieFramerate(1);
					yield return null;
				} while (s < m + 1);
				yield return halfsec;
				
				UnityEngine.Object.Destroy(item.gameObject);
				
				GiveItem(1, 150, -4);
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				ss = new Vector3(0, -999);
				eend = boss2.transform.position;
				// The boss toggles between (0, -999) and its real spot every tenth of a second.
				// With i from 0 to 9 it is hidden on even i and shown on odd i, ending visible,
				// before being destroyed.
				for(int i = 0; i < 10; i++)
				{
					boss2.transform.position = i % 2 == 0 ? ss : eend;
					yield return tenthsec;
				}
				UnityEngine.Object.Destroy(boss2.gameObject);
				ReturnMapLimits(lim);
				
				MainManager.instance.flags[502] = true;
				break;
		// Only p[0] through p[2] are moved here, so this branch indexes three party members.
		case MainManager.Maps.SeedlingHaven:
				MainManager.FadeMusic(0.03f);
				EntityControl boss3 = MainManager.GetEntity(2);
				MainManager.SetCamera(null, new Vector3(-36, 0, 1.8f), 0.03f);
				p[0].MoveTowards(-34.9f, 0.3f);
				p[1].MoveTowards(-33.4f, 0.9f);
				p[2].MoveTowards(-32, 0.37f);
				while(!MainManager.PartyIsNotMoving()) { yield return null; }
				
				yield return halfsec;
				boss3.FlipSimple();
				boss3.Emoticon(MainManager.Emoticons.Exclamation, 100);
				MainManager.PlaySound("Wam");
				MainManager.ChangeMusic(1);
				// Waits on the boss's 100-frame emoticon before it changes animation.
				while(boss3.emoticoncooldown > 0) { yield return null; }
				
				boss3.animstate = 1;
				yield return halfsec;
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 13;
				}
				yield return new WaitForSeconds(0.75f);
			
				StartCoroutine(BattleControl.StartBattle(new int[] { 35 }, -1, -1, "Bounty", null, false));
				yield return halfsec;
				while(MainManager.battle != null)
				{
					yield return null;
				}
				
				MainManager.SetCamera(null, new Vector3(-36, 0, 1.8f), 1);
				boss3.animstate = 11;
				MainManager.ResetEntitySpeed();
				for(int i = 0; i < p.Length; i++)
				{
					p[i].flip = false;
					p[i].animstate = 13;
				}
				
				yield return null;
				MainManager.FadeOut();
				yield return sec;
				// Death runs as a separate coroutine; the event waits until it sets iskill before
				// spawning the reward.
				StartCoroutine(boss3.Death());
				while(!boss3.iskill)
				{
					yield return null;
				}
				
				// The reward spawns half a unit above boss3.startpos, whose nullable Value must be
				// set.
				SpriteRenderer itemm = MainManager.NewSpriteObject(boss3.startpos.Value + Vector3.up * 0.5f, null, MainManager.itemsprites[0, 118]);
		
				yield return halfsec;
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 0;
				}
				p[0].MoveTowards(itemm.transform.position.x, itemm.transform.position.z);
				while(p[0].forcemove)
				{
					yield return null;
				}
				
				UnityEngine.Object.Destroy(itemm.gameObject);
				
				GiveItem(1, 118, -4);
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				MainManager.instance.flags[143] = true;
				MainManager.UpdateJounal(MainManager.Library.Discovery, 19);
				break;
		case MainManager.Maps.AbandonedCityTent: // Mothfly defeat
				EntityControl boss4 = MainManager.GetEntity(1);
				MainManager.SetCamera(null, new Vector3(-1.5f, 0), 0.035f);
				// The dialogue is attached to boss4's transform and npcdata, and the event waits
				// for the message to close before animating.
				MainManager.instance.StartCoroutine(MainManager.SetText("|align,left,true,3||hide||fwait,1||flip,caller||fwait,1||hide||halfline||spd,0.075||size,1.5||mothfly,9|?", true, Vector3.zero, boss4.transform, boss4.npcdata));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				yield return halfsec;
				boss4.animstate = 101;
				MainManager.ShakeScreen(0.05f);
				for(int i = 0; i < p.Length; i++)
				{
					p[i].overrridejump = true;
					p[i].overrideanim = true;
					p[i].animstate = 11;
					p[i].Jump();
				}
				MainManager.instance.StartCoroutine(MainManager.SetText("|shaky||size,2||line||boxstyle,1||spd,0.075||mothfly,5,0.45|!!!", true, Vector3.zero, boss4.transform, boss4.npcdata));
				while(MainManager.instance.message)
				{
					yield return null;
				}
				StartCoroutine(BattleControl.StartBattle(new int[] { 77 }, -1, -1, "Bounty", null, false));
				
				yield return sec;
				while(MainManager.battle != null)
				{
					yield return null;
				}
				// The particle system is taken from the map's first child; Simulate(1) advances it
				// one second, so it starts already in progress at the boss position.
				ParticleSystem part = MainManager.map.GetChilds(new int[] { 0 })[0].GetComponent<ParticleSystem>();
				part.Simulate(1);
				part.Play();
				part.transform.position = boss4.transform.position + new Vector3(0, 0.5f);
				// The reward position is read from boss4.startpos before boss4 is destroyed on the
				// next line.
				SpriteRenderer meggame = MainManager.NewSpriteObject(boss4.startpos.Value + Vector3.up * 0.5f, null, MainManager.itemsprites[0, 146]);
				UnityEngine.Object.Destroy(boss4.gameObject);
				
				for(int i = 0; i < p.Length; i++)
				{
					p[i].overrridejump = false;
					p[i].overrideanim = false;
					p[i].animstate = 13;
					p[i].flip = true;
				}
				MainManager.ResetEntitySpeed();
				MainManager.SetCamera(null, new Vector3(-1.5f, 0), 1);
				
				yield return null;
				MainManager.FadeOut();
				MainManager.PlaySound("MothflyFlee", -1, 1, 0.75f);
				
				yield return new WaitForSeconds(2f);
				// After two seconds the particle system is moved to (0, -50), off the scene,
				// rather than stopped.
				part.transform.position = new Vector3(0, -50);
				
				yield return sec;
				yield return halfsec;
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 0;
				}
				p[0].MoveTowards(meggame.transform.position.x, meggame.transform.position.z);
				while(p[0].forcemove)
				{
					yield return null;
				}
				
				UnityEngine.Object.Destroy(meggame.gameObject);
				
				GiveItem(1, 146, -4);
				while(MainManager.instance.message)
				{
					yield return null;
				}

				MainManager.instance.flags[454] = true;
				// Besides flag 454 this branch also sets librarystuff[0, 40].
				MainManager.instance.librarystuff[0, 40] = true;
				break;
		case MainManager.Maps.PitcherPlantArena:
				EntityControl boss5 = MainManager.GetEntity(1);
				// The boss's real scale is kept in bossscale while startscale is zeroed, so it
				// stays invisible until the grow loop scales it from zero back up.
				Vector3 bossscale = boss5.startscale;
				boss5.startscale = Vector3.zero;
				boss5.alwaysactive = true;
				MainManager.SetCamera(new Vector3(0, 0, 13));
				MoveParty(new Vector3[] {
				new Vector3(-1.55f, 0, 10.9f),
				new Vector3(-2.95f, 0, 11.4f),
				new Vector3(-4.22f, 0, 10.65f),
				new Vector3(-5.65f, 0, 11.45f) }
				);
				while(!MainManager.PartyIsNotMoving() || (MainManager.map.chompy != null && MainManager.map.chompy.forcemove)) { yield return null; }
				for(int i = 0; i < p.Length; i++)
				{
					p[i].flip = true;
				}
				if(MainManager.map.chompy != null)
				{
					MainManager.map.chompy.flip = true;
				}
				yield return halfsec;
				// The rumble uses sound slot 9, which StopSound(9) ends once the leader's emoticon
				// expires.
				MainManager.PlaySound("Rumble", 9, 1, 1, true);
				MainManager.ShakeScreen(0.1f, -1);
				MainManager.ChangeMusic(1);
				for(int i = 0; i < p.Length; i++)
				{
					p[i].Emoticon(MainManager.Emoticons.Exclamation, 100);
					p[i].backsprite = false;
				}
				while(p[0].emoticoncooldown > 0) { yield return null; }
				MainManager.StopSound(9);
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 11;
				}
				MainManager.ShakeScreen(0.2f, 1, true);
				boss5.transform.position = new Vector3(3.8f, 0, 11);
				MainManager.PlaySound("Charge");
				MainManager.DeathSmoke(boss5.transform.position);
				MainManager.PlayParticle("DirtExplode", boss5.transform.position);
				s = 0;
				m = 50;
				// The camera offset is raised and pulled back for the reveal; the shared tail
				// resets the camera afterwards.
				MainManager.instance.camoffset += new Vector3(0, 1, -1);
				do
				{
					// This grow loop steps by MainManager.framestep instead of TieFramerate, with
					// m = 50.
					boss5.startscale = Vector3.Lerp(Vector3.zero, bossscale, s / m);
					s += MainManager.framestep;
					yield return null;
				} while (s < m + 1);
				yield return sec;
				MainManager.ShakeScreen(0.2f, 1, true);
				boss5.animstate = 11;
				MainManager.PlaySound("Roar3", -1, 0.9f, 1);
				yield return sec;
				yield return halfsec;
				
				// This battle call passes 1 as the third argument, where the other branches pass
				// -1.
				StartCoroutine(BattleControl.StartBattle(new int[] { 98 }, -1, 1, "Bounty", null, false));
				yield return sec;
				while(MainManager.battle != null)
				{
					yield return null;
				}
				
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 13;
					p[i].flip = true;
				}
				MainManager.SetCameraInstant(new Vector3(0, 0, 13));
				
				yield return null;
				MainManager.FadeOut();
				yield return sec;
				// m is still 50 from the grow loop, so the shrink takes the same number of steps.
				s = 0;
				MainManager.PlaySound("ChargeDown");
				do
				{
					boss5.startscale = Vector3.Lerp(bossscale, Vector3.zero, s / m);
					s += MainManager.framestep;
					yield return null;
				} while (s < m + 1);
				MainManager.DeathSmoke(boss5.transform.position);
				MainManager.PlaySound("ChargeDown2");
				SpriteRenderer reward = MainManager.NewSpriteObject(boss5.transform.position + Vector3.up * 0.5f, null, MainManager.itemsprites[0, 151]);
				
				yield return sec;
				for(int i = 0; i < p.Length; i++)
				{
					p[i].animstate = 0;
				}
				// The target position is passed before boss5 is destroyed on the next line.
				p[0].MoveTowards(boss5.transform.position);
				UnityEngine.Object.Destroy(boss5.gameObject);
				while(p[0].forcemove)
				{
					yield return null;
				}
				
				UnityEngine.Object.Destroy(reward.gameObject);
				
				GiveItem(1, 151, -4);
				while(MainManager.instance.message)
				{
					yield return null;
				}
				
				MainManager.instance.flags[494] = true;
				break;
		}
		
		// Restore party follow
		temproutine = StartCoroutine(PartyMover(false));
		// Waits until PartyMover has finished and temproutine is null, then resets camera and
		// music.
		while (temproutine != null)
		{
			yield return null;
		}
		
		MainManager.ResetCamera();
		MainManager.ChangeMusic();
		
		yield return null;
		EndEvent();
	}
	
	/// <summary>
	/// Sends followers away and plays one of two NPC scenes depending on whether the map is
	/// DesertFGBorder, setting flag 322 or 323 respectively.
	/// </summary>
	private IEnumerator Event125()
	{
		EntityControl[] p = MainManager.GetPartyEntities(true);
		MainManager.TeleportFollowers(2, MainManager.TPDir.Away, MainManager.player.transform);
		
		if(MainManager.map.mapid == MainManager.Maps.DesertFGBorder)
		{
			MainManager.SetCamera(null, new Vector3(6.2f, 0.5f, 9), 0.03f);
			// The three entities are set to layer 9 and kept always active so they can walk off
			// together.
			EntityControl[] ent = MainManager.GetEntities(4, 5, 6);
			for(int i = 0; i < ent.Length; i++)
			{
				ent[i].flip = true;
				ent[i].gameObject.layer = 9;
				ent[i].alwaysactive = true;
			}
			ent[1].animstate = 6;
			
			p[0].MoveTowards(7.3f, 7.42f);
			p[1].MoveTowards(8.8f, 8);
			p[2].MoveTowards(10, 7);
			if(MainManager.map.chompy != null)
			{
				MainManager.map.chompy.MoveTowards(11.4f, 7.7f);
			}
			while(!MainManager.PartyIsNotMoving()) { yield return null; }
			if(MainManager.map.chompy != null)
			{
				while(MainManager.map.chompy.forcemove) { yield return null; }
				MainManager.map.chompy.flip = false;
			}
			for(int i = 0; i < p.Length; i++)
			{
				p[i].flip = false;
			}
			yield return quartersec;
			// ent[0] speaks map dialogue 6 while the party faces it.
			MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[6], true, Vector3.zero, ent[0].transform, ent[0].npcdata));
			while(MainManager.instance.message)
			{
				yield return null;
			}
			for(int i = 0; i < p.Length; i++)
			{
				p[i].backsprite = true;
			}
			for(int i = 0; i < ent.Length; i++)
			{
				ent[i].MoveTowards(7, 17.5f);
			}
			// The fade-in runs while the three entities walk to the same point. They are destroyed
			// once none is moving, then the camera resets and the screen fades back out.
			MainManager.FadeIn(0.035f);
			while(!MainManager.EntitiesAreNotMoving(ent))
			{
				yield return null;
			}
			for(int i = 0; i < ent.Length; i++)
			{
				UnityEngine.Object.Destroy(ent[i].gameObject);
			}
			MainManager.ResetCamera(true);
			yield return halfsec;
			MainManager.FadeOut();
			yield return sec;
			
			MainManager.instance.flags[322] = true;
		}
		else
		{
			MainManager.SetCamera(null, new Vector3(2.65f, 0.5f, 5.25f), 0.03f);
			EntityControl[] ent = MainManager.GetEntities(1, 2, 3);
			for(int i = 0; i < ent.Length; i++)
			{
				ent[i].gameObject.layer = 9;
				ent[i].alwaysactive = true;
			}
			ent[1].animstate = 6;
			
			// In this branch p[1] takes the middle spot and speaks the first line of dialogue.
			p[1].MoveTowards(1.4f, 3.45f);
			p[0].MoveTowards(-0.1f, 3.43f);
			p[2].MoveTowards(-1.47f, 3.05f);
			if(MainManager.map.chompy != null)
			{
				MainManager.map.chompy.MoveTowards(-3, 3.5f);
			}
			while(!MainManager.PartyIsNotMoving()) { yield return null; }
			if(MainManager.map.chompy != null)
			{
				// forcejump is set before waiting, so Chompy can jump while moving to its spot.
				MainManager.map.chompy.forcejump = true;
				while(MainManager.map.chompy.forcemove) { yield return null; }
				MainManager.map.chompy.flip = true;
			}
			for(int i = 0; i < p.Length; i++)
			{
				p[i].backsprite = false;
				p[i].flip = true;
			}

			yield return null;
			// The "|breakend|" tag is appended to map dialogue 1 before it is shown.
			MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[1] + "|breakend|", true, Vector3.zero, p[1].transform, p[1].npcdata));
			while(MainManager.instance.message)
			{
				yield return null;
			}
			
			ent[1].MoveTowards(0, -2.5f);
			ent[2].MoveTowards(0, -2.5f);
			// EntitiesAreNotMoving gets all three, but only ent[1] and ent[2] were sent off; each
			// frame the party turns to face ent[1] as it leaves.
			while(!MainManager.EntitiesAreNotMoving(ent))
			{
				for(int i = 0; i < p.Length; i++)
				{
					p[i].FaceTowards(ent[1].transform.position);
				}
				yield return null;
			}
			UnityEngine.Object.Destroy(ent[1].gameObject);
			UnityEngine.Object.Destroy(ent[2].gameObject);
			for(int i = 0; i < p.Length; i++)
			{
				p[i].flip = true;
			}
			yield return null;
			
			// ent[0] is the one entity not destroyed; it speaks dialogue 3 and then walks to the
			// player.
			MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.map.dialogues[3], true, Vector3.zero, ent[0].transform, ent[0].npcdata));
			while(MainManager.instance.message)
			{
				yield return null;
			}
			
			ent[0].MoveTowards(MainManager.player.transform.position);
			temproutine = StartCoroutine(PartyMover(false));
			while (temproutine != null)
			{
				yield return null;
			}
			// ent[0] becomes a follower only after PartyMover finishes, using its own animid.
			MainManager.AddFollower(ent[0], ent[0].animid);
			MainManager.ResetCamera(false);
			
			MainManager.instance.flags[323] = true;
		}
		
		yield return null;
		EndEvent();
	}
	
	/// <summary>
	/// Works on the NPC held in call, which must be set before this coroutine starts. It first
	/// waits for any open message to close.
	/// </summary>
	private IEnumerator Event126()
	{
		while(MainManager.instance.message)
		{
			yield return null;
		}
		call.entity.FaceTowards(MainManager.player.transform.position);
		yield return null;
		// The glitch dialogue comes from commondialogue[122] and is anchored to the caller.
		MainManager.instance.StartCoroutine(MainManager.SetText("|shaky||glitchy||boxstyle,1|" + MainManager.commondialogue[122], true, Vector3.zero, call.transform, call));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		// This battle passes null where Event124 passes "Bounty".
		StartCoroutine(BattleControl.StartBattle(new int[] { 47 }, -1, -1, null, null, false));
		yield return sec;
		while(MainManager.battle != null)
		{
			yield return null;
		}
		MainManager.ResetEntitySpeed();
		call.entity.animstate = 0;
		MainManager.ResetCamera(true);
		// Both action frequencies are set to 200 and behaviors[1] is switched to FacePlayer, so
		// after the battle the NPC turns to the player.
		call.actionfrequency = new float[2] {200, 200};
		call.behaviors[1] = NPCControl.ActionBehaviors.FacePlayer;
		yield return null;
		call.entity.animstate = 0;
		MainManager.FadeOut();
		yield return sec;
		MainManager.instance.StartCoroutine(MainManager.SetText("|boxstyle,2||anim,caller,0||glitchy|" + MainManager.commondialogue[123], true, Vector3.zero, call.transform, call));
		while(MainManager.instance.message)
		{
			yield return null;
		}
		// The region is activated before the flag check, so it happens whether or not the check
		// passes.
		call.ActivateRegion();
		// Flag 329 and the extra player line are set only when all of flags 326, 327 and 328 are
		// already true.
		if(MainManager.instance.flags[326] && MainManager.instance.flags[327] && MainManager.instance.flags[328])
		{
			MainManager.instance.StartCoroutine(MainManager.SetText(MainManager.commondialogue[124], true, Vector3.zero, MainManager.player.transform));
			while(MainManager.instance.message)
			{
				yield return null;
			}
			MainManager.instance.flags[329] = true;
		}
		
		MainManager.ChangeMusic();
		yield return null;
		EndEvent();
	}
}

/*
 * Checks the overworld after a new game: map loading, the party chain, walking, map transfers, the
 * inn, party rotation, particle helpers and a forced walk over a step. A test reads the party
 * through playerdata[i].entity. Slot 0 is the leader, tagged Player, and each later slot follows
 * the one before it. Movement comes from held or pressed harness keys, or from TransferMap,
 * InnSleep and text commands run as coroutines. Every wait is bounded by a frame count. Positions
 * are compared within tolerances because entities settle over several frames.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The map and the party on it: a new game loads map 0 with the party, the leader walks on the
	/// direction keys with the followers behind, map transfers, the inn, switching the party and
	/// the particle helpers.
	/// </summary>
	public class WorldTests
	{
		/// <summary>
		/// Looked up on every call, so a test sees whatever body the slot holds after a swap or
		/// transfer.
		/// </summary>
		static EntityControl Party(int i)
		{
			return MainManager.instance.playerdata[i].entity;
		}

		[Fact]
		public void ANewGameLoadsMapZeroWithTheParty()
		{
			Harness.NewGame();
			Assert.Equal("0", MainManager.map.name);
			Assert.Equal(MainManager.Maps.Map0, MainManager.map.mapid);
			// Loading the new game leaves exactly one map in the scene.
			Assert.Single(Object.FindObjectsOfType<MapControl>());
			Assert.Same(MainManager.player.entity, Party(0));
			Assert.Equal("Player", Party(0).tag);
			for (int i = 1; i < MainManager.instance.playerdata.Length; i++)
			{
				Assert.Equal("PFollower", Party(i).tag);
				// Every follower follows the slot just before it, making one chain back to the
				// leader.
				Assert.Same(Party(i - 1), Party(i).following);
				Assert.Equal(MainManager.instance.playerdata[i].animid, Party(i).animid);
			}
			Harness.NoErrors();
		}

		[Fact]
		public void TheLeaderWalksOnAHeldKeyAndTheFollowersFollowInOrder()
		{
			Harness.NewGame();
			Vector3 start = Party(0).transform.position;
			// Key 3 is held for 60 frames, then 30 more frames let the followers settle. The
			// leader must gain more than 4 on x with no change in y.
			Harness.Hold(3, 60);
			Harness.Frames(30);
			Assert.True(Party(0).transform.position.x - start.x > 4f, "leader at " + Party(0).transform.position);
			Assert.Equal(start.y, Party(0).transform.position.y, 2);
			// Each follower stops 1 unit plus its follow offset behind the one before it.
			for (int i = 1; i < MainManager.instance.playerdata.Length; i++)
			{
				float gap = Party(i - 1).transform.position.x - Party(i).transform.position.x;
				// With a followoffset of 0, the gap must fall between 0.9 and 1.1 units.
				Assert.InRange(gap, 0.9f + Party(i).followoffset, 1.1f + Party(i).followoffset);
				Assert.Equal(start.y, Party(i).transform.position.y, 2);
			}
			Harness.NoErrors();
		}

		[Fact]
		public void TransferMapWalksOutAndCarriesThePartyToTheOtherMap()
		{
			Harness.NewGame();
			MapControl old = MainManager.map;
			EntityControl leader = Party(0);
			MainManager.instance.StartCoroutine(MainManager.TransferMap(1, new Vector3(2f, 0f, 0f), new Vector3(5f, 0f, 5f), new Vector3(6f, 0f, 5f), null));
			// The wait needs the old map replaced by one named "1" and minipause cleared before
			// anything is checked.
			Harness.Until(() => MainManager.map != old && MainManager.map.name == "1" && !MainManager.instance.minipause, 600);
			Harness.Frames(2);
			// The old map is gone, not just hidden.
			Assert.Single(Object.FindObjectsOfType<MapControl>());
			Assert.Equal(MainManager.Maps.AbandonedCityTent, MainManager.map.mapid);
			// The same leader entity is carried over to the new map, not made again.
			Assert.Same(leader, Party(0));
			// The leader lands on the third vector, (6, 0, 5); the followers sit within 0.5 of the
			// second, (5, 0, 5).
			Assert.True(Vector3.Distance(Party(0).transform.position, new Vector3(6f, 0f, 5f)) < 0.05f, "leader at " + Party(0).transform.position);
			for (int i = 1; i < MainManager.instance.playerdata.Length; i++)
			{
				Assert.True(Vector3.Distance(Party(i).transform.position, new Vector3(5f, 0f, 5f)) < 0.5f, "follower at " + Party(i).transform.position);
			}
			// Control is handed back to the player once the transfer ends.
			Assert.True(MainManager.player.CanAct());
			Harness.NoErrors();
		}

		[Fact]
		public void TheTransferCommandEndsItsWalksWhereThePartyAlreadyStands()
		{
			// |transfer| walks the leader to where it stands, places it at the target and walks it
			// to that same point: each move must end at once for the transfer to finish.
			Harness.NewGame();
			MainManager m = MainManager.instance;
			m.StartCoroutine(MainManager.SetText("|transfer,1,3,0,4|", true, Vector3.zero, null, null));
			Harness.Until(() => MainManager.map.name == "1" && !m.minipause && !m.message, 900);
			Assert.True(Vector3.Distance(Party(0).transform.position, new Vector3(3f, 0f, 4f)) < 0.05f, "leader at " + Party(0).transform.position);
			// The forced move has ended and the animation is back at its base state.
			Assert.False(Party(0).forcemove);
			Assert.Equal(Party(0).basestate, Party(0).animstate);
			Harness.NoErrors();
		}

		[Fact]
		public void AnExtraFollowerComesToTheNextMapAndTheInnKeepsItOnTheGround()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			// Adds a follower with animid 6, then goes to map 2 with the leader at (1, 0, 1).
			m.StartCoroutine(MainManager.SetText("|addfollower,6||transfer,2,1,0,1|", true, Vector3.zero, null, null));
			Harness.Until(() => MainManager.map.name == "2" && !m.minipause && !m.message, 900);
			EntityControl f = Assert.Single(MainManager.map.tempfollowers);
			Assert.Equal(6, f.animid);
			Assert.Same(Party(m.playerdata.Length - 1), f.following);
			// The extra follower lands 0.3 behind the leader on z, at (1, 0, 1.3).
			Assert.True(Vector3.Distance(f.transform.position, new Vector3(1f, 0f, 1.3f)) < 0.05f, "follower at " + f.transform.position);
			// The inn puts the extra follower on the leader: both must stay on the ground.
			m.StartCoroutine(MainManager.SetText("|innsleep,4,0,4|", true, Vector3.zero, null, null));
			Harness.Until(() => !m.message, 900);
			// 60 frames let both bodies settle before their heights are checked to one decimal.
			Harness.Frames(60);
			Assert.Equal(0f, Party(0).transform.position.y, 1);
			Assert.Equal(0f, f.transform.position.y, 1);
			Harness.NoErrors();
		}

		[Fact]
		public void InnSleepHealsTheParty()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			for (int i = 0; i < m.playerdata.Length; i++)
			{
				// Everyone starts at 1 HP, so a full heal is easy to see.
				m.playerdata[i].hp = 1;
			}
			// InnSleep runs to completion within 600 frames.
			Harness.Run(MainManager.InnSleep(null, null, false, false, null, null), 600);
			for (int i = 0; i < m.playerdata.Length; i++)
			{
				Assert.Equal(m.playerdata[i].maxhp, m.playerdata[i].hp);
			}
			Harness.NoErrors();
		}

		[Fact]
		public void TheSwitchKeyRotatesThePartyAndTheChainKeepsItsOrder()
		{
			Harness.NewGame();
			MainManager m = MainManager.instance;
			int[] before = new int[m.playerdata.Length];
			EntityControl[] bodies = new EntityControl[m.playerdata.Length];
			for (int i = 0; i < before.Length; i++)
			{
				before[i] = m.playerdata[i].animid;
				bodies[i] = Party(i);
			}
			// One press of key 6 rotates the party once.
			Harness.Press(6);
			for (int i = 0; i < before.Length; i++)
			{
				// [a, b, c] becomes [b, c, a]; the bodies stay in their slots and take the new looks.
				Assert.Equal(before[(i + 1) % before.Length], m.playerdata[i].animid);
				Assert.Same(bodies[i], Party(i));
				Assert.Equal(m.playerdata[i].animid, Party(i).animid);
				if (i > 0)
				{
					Assert.Same(Party(i - 1), Party(i).following);
				}
			}
			Assert.Equal("Player", Party(0).tag);
			Harness.NoErrors();
		}

		[Fact]
		public void PlayParticleAndDeathSmokeMakeTheirEffects()
		{
			Harness.NewGame();
			GameObject p = MainManager.PlayParticle("Heal", new Vector3(1f, 2f, 3f));
			Assert.Equal("Heal(Clone)", p.name);
			Assert.Equal(new Vector3(1f, 2f, 3f), p.transform.position);
			Harness.Frames(310);
			// Waits 310 frames for the 5 s lifetime the message names; a destroyed Unity object
			// compares equal to null.
			Assert.True(p == null, "the particle outlives its 5 s");
			MainManager.DeathSmoke(new Vector3(4f, 0f, 1f), Vector3.one * 2f);
			// DeathSmoke moves and scales the shared deathpart system and makes it emit.
			ParticleSystem smoke = MainManager.deathpart;
			Assert.Equal(new Vector3(4f, 0f, 1f), smoke.transform.position);
			Assert.Equal(Vector3.one * 2f, smoke.transform.localScale);
			Assert.True(smoke.particleCount > 0);
			Harness.NoErrors();
		}

		[Fact]
		public void AForcedWalkWithForcejumpHopsOntoAStepInTheWay()
		{
			Harness.NewGame();
			// Five units along z from the leader, so the walker and the step stand away from the
			// party.
			Vector3 start = Party(0).transform.position + new Vector3(0f, 0f, 5f);
			GameObject step = new GameObject("Step");
			step.layer = 8;
			step.transform.position = start + new Vector3(4f, 0.3f, 0f);
			// A box 0.6 tall centred 0.3 above the start has its top at start.y + 0.6, the height
			// the walker must reach.
			step.AddComponent<BoxCollider>().size = new Vector3(4f, 0.6f, 4f);
			// As the walk-in events do: a new entity walks to a mark beyond the step, forcejump set.
			EntityControl e = EntityControl.CreateNewEntity("walker", 0, start);
			Harness.Frames(5);
			e.MoveTowards(start + new Vector3(4f, 0f, 0f));
			e.forcejump = true;
			// Waits until the forced move is over and the walker is back on the ground.
			Harness.Until(() => !e.forcemove && e.onground, 300);
			Assert.Equal(start.x + 4f, e.transform.position.x, 1);
			Assert.Equal(start.y + 0.6f, e.transform.position.y, 1);
			// The hop clears forcejump once it is done.
			Assert.False(e.forcejump);
			Harness.NoErrors();
		}
	}
}

/*
 * Each test boots a scene through Harness (Boot for the title, NewGame where the component needs
 * the player, the map or its entities) and builds one map component on a bare GameObject. It sets
 * the fields a map would set and steps frames with Harness.Frames or Harness.Until. It then
 * asserts what the component changed on transforms, materials, lights, audio or the scene graph,
 * and every test ends with Harness.NoErrors.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The small components that map objects carry, each put in the scene as a map or the game's
	/// own caller would put it, and watched doing its one job.
	/// </summary>
	public class ComponentTests
	{
		/// <summary>
		/// Builds a renderer with no mesh whose shared materials keep the given order, so a
		/// component's material index (materialid, RenderQueue.materials) points into that order.
		/// </summary>
		static MeshRenderer Mesh(string name, params Material[] materials)
		{
			MeshRenderer r = new GameObject(name).AddComponent<MeshRenderer>();
			r.sharedMaterials = materials;
			return r;
		}

		[Fact]
		public void CamLimiterPutsTheCameraRigBackWhereItEntered()
		{
			Harness.Boot();
			Transform rig = MainManager.MainCamera.transform.parent;
			// The rig gets a collider of radius 0.5 so it has a body the limiter can meet.
			rig.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
			rig.position = new Vector3(100f, 0f, 100f);
			CamLimiter limiter = new GameObject("Limiter").AddComponent<CamLimiter>();
			limiter.transform.position = new Vector3(106f, 0f, 100f);
			// Two frames before the rig moves, then one frame at 100.9: the test expects that last
			// spot outside the limiter to be the one restored.
			Harness.Frames(2);
			rig.position = new Vector3(100.9f, 3f, 100f);
			Harness.Frames(1);
			rig.position = new Vector3(103f, 3f, 101f);
			Harness.Frames(2);
			// Moving to (103, 3, 101) enters the limiter; x and z return to 100.9 and 100, while
			// the new height 3 is left as it is.
			Assert.Equal(100.9f, rig.position.x, 3);
			Assert.Equal(100f, rig.position.z, 3);
			Assert.Equal(3f, rig.position.y, 3);
			Harness.NoErrors();
		}

		[Fact]
		public void CheckOutlinesBlackensOutlinesAndSizesThem()
		{
			Harness.Boot();
			Transform mainmesh = new GameObject("MainMesh").transform;
			// The loose cube sits outside MainMesh and Wall is a child of it, so the two renderers
			// show the two sizing cases.
			MeshRenderer loose = Mesh("Cube", new Material(MainManager.outlinemain));
			MeshRenderer child = Mesh("Wall", new Material(MainManager.outlinemain));
			child.transform.parent = mainmesh;
			new GameObject("Outlines").AddComponent<CheckOutlines>().SetUp(mainmesh, 10f);
			Harness.Frames(2);
			Assert.Equal(Color.black, loose.material.color);
			// The loose cube expects the length of a unit scale vector, halved, times the size
			// passed to SetUp: 1.732 / 2 * 10 ≈ 8.66; the child under MainMesh expects twice the
			// size, 20.
			Assert.Equal(Vector3.one.magnitude / 2f * 10f, loose.material.GetFloat("_Outline"), 3);
			Assert.Equal(20f, child.material.GetFloat("_Outline"), 3);
			Harness.NoErrors();
		}

		[Fact]
		public void ConveyorSpriteCarriesItsSpritesAlongTheNodesAndPlaysItsParticles()
		{
			Harness.Boot();
			ConveyorSprite c = new GameObject("Conveyor").AddComponent<ConveyorSprite>();
			// The nodes make an L: two units along x, then two along z, so a sprite's position
			// shows which leg it is on.
			c.nodes = new Vector3[] { Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(2f, 0f, 2f) };
			c.sprites = new Sprite[] { new Sprite(), new Sprite() };
			c.framespeed = 20f;
			// Only the first entry names a particle; the empty second entry is expected to spawn
			// nothing.
			c.particle = new string[] { "Sparkle", "" };
			Harness.Frames(11);
			Assert.Equal(2, c.transform.childCount);
			Transform first = c.transform.GetChild(0), second = c.transform.GetChild(1);
			// After 11 frames the first sprite is on the x leg and the second already on the z leg
			// at x = 2.
			Assert.InRange(first.position.x, 0.5f, 1.5f);
			Assert.InRange(second.position.z, 0.5f, 1.5f);
			Assert.Equal(2f, second.position.x, 3);
			Assert.Null(GameObject.Find("Sparkle(Clone)"));
			Sprite shown = first.GetComponent<SpriteRenderer>().sprite;
			Harness.Frames(12);
			Assert.NotSame(shown, first.GetComponent<SpriteRenderer>().sprite);
			// By frame 23 the sprite has changed at framespeed 20 and one Sparkle has appeared at
			// the first node, the origin.
			Assert.Equal(Vector3.zero, GameObject.Find("Sparkle(Clone)").transform.position);
			Harness.NoErrors();
		}

		[Fact]
		public void ABrokenRockScattersUnderTheMapThenFadesAway()
		{
			Harness.NewGame();
			GameObject rock = new GameObject("Rock");
			rock.transform.position = new Vector3(1f, 0f, 1f);
			MainManager.CrackRock(rock.transform, true);
			Harness.Frames(2);
			// The rock object itself is gone within two frames; only its pieces stay, parented to
			// the map and already moving.
			Assert.True(rock == null);
			CrackRockBreak pieces = Object.FindObjectOfType<CrackRockBreak>();
			Assert.Same(MainManager.map.transform, pieces.transform.parent);
			Assert.NotEqual(Vector3.zero, pieces.GetComponentInChildren<Rigidbody>().velocity);
			Harness.Frames(90);
			Renderer piece = pieces.GetComponentInChildren<Renderer>();
			// After 90 frames the first piece is partly faded, and the pieces object must be
			// destroyed within 60 more.
			Assert.InRange(piece.materials[0].color.a, 0.05f, 0.95f);
			Harness.Until(() => pieces == null, 60);
			Harness.NoErrors();
		}

		[Fact]
		public void DeadLanderZonesMarkThePlayersZoneAndTurnTheWatcherToARock()
		{
			Harness.NewGame();
			// activeid is static, so it is set back to -1 first; otherwise a value left by an
			// earlier test could satisfy the assertion.
			DeadLanderOmega.activeid = -1;
			DeadLanderOmega omega = new GameObject("Omega").AddComponent<DeadLanderOmega>();
			omega.id = 3;
			omega.transform.position = new Vector3(0f, 0f, 10f);
			DeadLanderZones zone = new GameObject("Zone").AddComponent<DeadLanderZones>();
			zone.id = 3;
			zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			zone.transform.position = MainManager.player.transform.position + new Vector3(0f, 0.5f, 0f);
			DeadLanderZones rockzone = new GameObject("RockZone").AddComponent<DeadLanderZones>();
			rockzone.id = 3;
			rockzone.onlyrock = true;
			rockzone.setoffset = new Vector3(4f, 0f, 0f);
			rockzone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			rockzone.transform.position = new Vector3(20f, 0.5f, 0f);
			Harness.Frames(2);
			// The zone on the player marks id 3 active, but lookat stays null until a push rock
			// enters the rock-only zone.
			Assert.Equal(3, DeadLanderOmega.activeid);
			Assert.Null(omega.lookat);
			GameObject rock = new GameObject("PushRock");
			rock.tag = "PushRock";
			rock.AddComponent<BoxCollider>();
			// Gravity is off so the rock stays inside the trigger at (20, 0.5, 0).
			rock.AddComponent<Rigidbody>().useGravity = false;
			rock.transform.position = new Vector3(20f, 0.5f, 0f);
			Harness.Frames(2);
			// The watcher looks at its own position plus the zone's setoffset: (0, 0, 10) + (4, 0,
			// 0) = (4, 0, 10).
			Assert.Equal(new Vector3(4f, 0f, 10f), omega.lookat);
			Harness.NoErrors();
		}

		[Fact]
		public void ExpBagGrowsWithThePartyExpAndBouncesWhenNearlyFull()
		{
			Harness.Boot();
			Transform hud = new GameObject("ExpHUD").transform;
			Transform holder = new GameObject("Holder").transform;
			holder.parent = hud;
			SkinnedMeshRenderer body = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
			body.sharedMaterials = new Material[] { new Material(), new Material() };
			body.transform.parent = hud;
			ExpBag bag = new GameObject("Bag").AddComponent<ExpBag>();
			bag.transform.parent = holder;
			// At 50 of 100 exp the body's second material gets outline 0.1 and the bag scale (0.7,
			// 1.125); there is no bounce yet.
			MainManager.instance.partyexp = 50;
			MainManager.instance.neededexp = 100;
			Harness.Frames(2);
			Assert.Equal(0.1f, body.materials[1].GetFloat("_Outline"), 3);
			Assert.Equal(0.7f, bag.transform.localScale.x, 3);
			Assert.Equal(1.125f, bag.transform.localScale.y, 3);
			Assert.Null(holder.GetComponent<SpriteBounce>());
			MainManager.instance.partyexp = 80;
			Harness.Frames(2);
			// At 80 of 100 a SpriteBounce appears on the holder, with its basescale taken from the
			// bag's current scale.
			Assert.NotNull(holder.GetComponent<SpriteBounce>());
			Assert.Equal(bag.transform.localScale, holder.GetComponent<SpriteBounce>().basescale);
			Harness.NoErrors();
		}

		[Fact]
		public void FlagAnimationPlaysTheAnimationOfTheLastSetFlagAndFallsBack()
		{
			Harness.Boot();
			GameObject flag = new GameObject("Flag");
			Animator anim = flag.AddComponent<Animator>();
			FlagAnimation f = flag.AddComponent<FlagAnimation>();
			f.flags = new int[] { 10, 11, 12 };
			f.anims = new string[] { "Closed", "Half", "Open" };
			MainManager m = MainManager.instance;
			// Flags 11 and 12 are both set; the later one in the list wins, so "Open" plays.
			m.flags[11] = true;
			m.flags[12] = true;
			Harness.Frames(2);
			Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Open"));
			m.flags[11] = false;
			m.flags[12] = false;
			Harness.Frames(2);
			// With none of the flags set, including 10, the first animation "Closed" is the
			// fallback.
			Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Closed"));
			Harness.NoErrors();
		}

		[Fact]
		public void MaterialColorTintsItsMaterialAndTagsTheObject()
		{
			Harness.Boot();
			MeshRenderer r = Mesh("Lamp", new Material(), new Material());
			MaterialColor c = r.gameObject.AddComponent<MaterialColor>();
			c.color = new Color(0.2f, 0.4f, 0.6f, 1f);
			c.materialid = 1;
			c.settag = true;
			Harness.Frames(2);
			// Only materials[1] gets the color; materials[0] keeps its own color, and settag makes
			// the object's tag NoMapColor.
			Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 1f), r.materials[1].color);
			Assert.NotEqual(c.color, r.materials[0].color);
			Assert.Equal("NoMapColor", r.tag);
			Harness.NoErrors();
		}

		[Fact]
		public void AChoiceWaveTurnsTheLettersOfTheSelectedOptionRed()
		{
			Harness.Boot();
			MainManager m = MainManager.instance;
			Transform box = new GameObject("Box").transform;
			// Option 1 selects the second choice, so the letters of "No" must turn red and "Yes"
			// stay black; spd 0 writes each text at once.
			m.option = 1;
			m.StartCoroutine(MainManager.SetText("|spd,0|Yes|choicewave,0|", new Vector3(0f, 0f, 10f), box));
			m.StartCoroutine(MainManager.SetText("|spd,0|No|choicewave,1|", new Vector3(0f, -1f, 10f), box));
			Harness.Until(() => Object.FindObjectsOfType<PromptAnim>().Length == 2, 120);
			Harness.Frames(3);
			foreach (PromptAnim p in Object.FindObjectsOfType<PromptAnim>())
			{
				TextMesh letter = p.transform.GetChild(0).GetComponent<TextMesh>();
				Assert.Equal(letter.text == "N" || letter.text == "o" ? Color.red : Color.black, letter.color);
			}
			Harness.NoErrors();
		}

		[Fact]
		public void PulsingLightSwingsItsRangeAroundTheBase()
		{
			Harness.Boot();
			Light light = new GameObject("Torch").AddComponent<Light>();
			PulsingLight p = light.gameObject.AddComponent<PulsingLight>();
			p.basevalue = 5f;
			p.ammount = 2f;
			p.speed = 3f;
			float low = 99f, high = -99f;
			for (int i = 0; i < 150; i++)
			{
				Harness.Frames(1);
				low = Mathf.Min(low, light.range);
				high = Mathf.Max(high, light.range);
			}
			// Base 5 and amount 2 make the range swing between 3 and 7; the bounds leave 0.2 for
			// frames that miss the exact peak.
			Assert.InRange(low, 3f, 3.2f);
			Assert.InRange(high, 6.8f, 7f);
			Harness.NoErrors();
		}

		[Fact]
		public void RayDetectorFlagsAWallInFrontOfTheLeader()
		{
			Harness.NewGame();
			EntityControl leader = MainManager.player.entity;
			GameObject detector = new GameObject("RayDetector");
			detector.transform.parent = leader.transform;
			// The detector sits 0.75 up on the leader and faces +x, the side where the wall is
			// placed.
			detector.transform.localPosition = new Vector3(0f, 0.75f, 0f);
			detector.transform.eulerAngles = new Vector3(0f, 90f, 0f);
			SphereCollider s = detector.AddComponent<SphereCollider>();
			s.radius = 0.6f;
			s.isTrigger = true;
			detector.AddComponent<RayDetector>();
			Harness.Frames(2);
			Assert.False(leader.hitwall);
			GameObject wall = new GameObject("Wall");
			wall.layer = 8;
			wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 3f, 3f);
			// The wall is on layer 8, 0.6 in front of the leader at detector height, which sets
			// hitwall; moving it 10 further clears the flag again.
			wall.transform.position = leader.transform.position + new Vector3(0.6f, 0.75f, 0f);
			Harness.Frames(2);
			Assert.True(leader.hitwall);
			wall.transform.position += Vector3.right * 10f;
			Harness.Frames(2);
			Assert.False(leader.hitwall);
			Harness.NoErrors();
		}

		[Fact]
		public void RenderQueueSetsTheQueueAfterATenthOfASecondAndSwitchesOff()
		{
			Harness.Boot();
			MeshRenderer r = Mesh("Water", new Material(), new Material());
			RenderQueue q = r.gameObject.AddComponent<RenderQueue>();
			q.materials = new int[] { 1 };
			q.queue = 3100;
			Harness.Frames(2);
			// After two frames the queue is still unchanged; by frame 8 it is 3100 on the listed
			// index only, and the component has disabled itself.
			Assert.NotEqual(3100, r.materials[1].renderQueue);
			Harness.Frames(6);
			Assert.Equal(3100, r.materials[1].renderQueue);
			Assert.NotEqual(3100, r.materials[0].renderQueue);
			Assert.False(q.enabled);
			Harness.NoErrors();
		}

		[Fact]
		public void ShadowLiteLaysItsShadowOnTheGroundBelow()
		{
			Harness.Boot();
			GameObject ground = new GameObject("Ground");
			ground.layer = 8;
			ground.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
			// The ground box spans y −1 to 0 and x −10 to 10, so its top face is at 0.
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			ShadowLite s = new GameObject("Projectile").AddComponent<ShadowLite>();
			s.transform.position = new Vector3(1f, 8f, 1f);
			Harness.Frames(2);
			SpriteRenderer shadow = s.transform.Find("shadow").GetComponent<SpriteRenderer>();
			Assert.True(shadow.enabled);
			// The shadow rests 0.025 above the ground top, straight below the object at x = 1.
			Assert.Equal(0.025f, shadow.transform.position.y, 4);
			Assert.Equal(1f, shadow.transform.position.x, 4);
			// 8 units up of the 10 it reaches: the shadow keeps a fifth of its size.
			Assert.Equal(0.2f, shadow.transform.localScale.x, 3);
			// At x = 30 no ground lies below, and the shadow renderer must switch off.
			s.transform.position = new Vector3(30f, 8f, 1f);
			Harness.Frames(1);
			Assert.False(shadow.enabled);
			Harness.NoErrors();
		}

		[Fact]
		public void SoundControlStaysSilentUntilTheCooldownEnds()
		{
			Harness.Boot();
			// While the global cooldown of 10 runs the source is held at 0; after it, the volume
			// is startvolume times the game's sound volume.
			MainManager.instance.globalcooldown = 10f;
			AudioSource a = new GameObject("Waterfall").AddComponent<AudioSource>();
			a.volume = 1f;
			SoundControl c = a.gameObject.AddComponent<SoundControl>();
			c.startvolume = 0.5f;
			Harness.Frames(2);
			Assert.Equal(0f, a.volume);
			Harness.Frames(12);
			Assert.Equal(0.5f * MainManager.soundvolume, a.volume, 4);
			Harness.NoErrors();
		}

		[Fact]
		public void SpriteParticleCallerSpawnsOneParticlePerSwitchToItsSprite()
		{
			Harness.NewGame();
			EntityControl npc = EntityControl.CreateNewEntity("Torch", -1, new Vector3(3f, 0f, 3f));
			// mapentityid 0 indexes map.entities, so the torch entity is put in that array.
			MainManager.map.entities = new EntityControl[] { npc };
			Sprite lit = new Sprite();
			GameObject spark = new GameObject("Spark");
			SpriteParticleCaller c = new GameObject("Caller").AddComponent<SpriteParticleCaller>();
			c.mapentityid = 0;
			c.targetsprite = lit;
			c.particleprefab = spark;
			c.timer = -1;
			c.position = new Vector3(3f, 1f, 3f);
			Harness.Frames(2);
			Assert.Null(GameObject.Find("Spark(Clone)"));
			npc.sprite.sprite = lit;
			Harness.Frames(3);
			GameObject made = GameObject.Find("Spark(Clone)");
			Assert.Equal(new Vector3(3f, 1f, 3f), made.transform.position);
			// The first clone is destroyed so the count below sees only the spark from the second
			// switch to the sprite.
			Object.Destroy(made);
			npc.sprite.sprite = null;
			Harness.Frames(1);
			npc.sprite.sprite = lit;
			Harness.Frames(1);
			// Going to null and back to the lit sprite counts as a new switch and gives exactly
			// one more spark, not one per frame.
			Assert.Equal(1, System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "Spark(Clone)").Length);
			Harness.NoErrors();
		}
	}
}

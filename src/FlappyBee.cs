/*
 * Runs a side-scrolling flapping minigame in which a fixed player dodges scrolling walls.
 * TitleShow waits for a key, builds every sprite and collider, and then starts ReadySet. ReadySet
 * counts down and turns on physics. Update then drives play and pause through gamestate. Walls,
 * clouds and ground come from fixed pools that scroll left and are recycled on the right.
 * FlappyBeePlayer, attached to the player, sends trigger and collision events back into UseItem or
 * Dead, and gamestate 3 makes both of those ignore further events.
 */
using UnityEngine;
using System.Collections;

public class FlappyBee : MonoBehaviour
{
	/// <summary>
	/// Formatting prefix put in front of every string passed to MainManager.SetText in this class.
	/// </summary>
	public static string args = "|center||color,4||dropshadow,0.1,-0.1||textangle|";
	int score;
	int longest;

	/// <summary>
	/// 0 until ReadySet finishes, when Update does nothing; 1 is play, 2 is pause and 3 is ending.
	/// </summary>
	int gamestate;
	/// <summary>
	/// Index of the wall most recently placed on the far right; a wall that scrolls off is placed
	/// walldistance beyond walls[wallid]. ReadySet starts it at Length-2, so the first wrap moves
	/// it to the last, rightmost wall. With walls at 5, 10 and 15, wall 0 wraps first, wallid
	/// becomes 2, and wall 0 lands 5 past wall 2.
	/// </summary>
	int wallid;
	int cloudid;
	/// <summary>
	/// Count of flowers or star-time enemy hits in a row; it is reset when a flower scrolls more
	/// than one unit behind the player.
	/// </summary>
	int combo;
	/// <summary>
	/// Walls passed. It sets scroll speed and wall spacing up to 100, and it gates item and enemy
	/// spawns.
	/// </summary>
	int progress;
	int itemprogress;

	const int maxwalls = 3;
	const float scale = 2;
	const float wallopening = 2.5f;
	const float walldistance = 5;
	const float clouddistance = 3.5f;

	/// <summary>
	/// Factor from MainManager.TieFramerate(1); every movement and timer in Update is scaled by it.
	/// </summary>
	float framestep;
	float speed;
	/// <summary>
	/// Star timer set to 300 and counted down by framestep; while it is above zero, Dead spares the
	/// player.
	/// </summary>
	float invul;
	float inputcooldown;

	bool antialias;
	bool cloudwrapped;

	public struct Player
	{
		public SpriteRenderer sprite;
		public Rigidbody2D rigid;
	}
	public struct Walls
	{
		public SpriteRenderer[] wall;
		public bool passed;
	}
	/// <summary>
	/// Player velocity saved when pausing and restored on resume.
	/// </summary>
	Vector2 vel;

	DynamicFont stext;
	Transform textholder;

	SpriteRenderer back;
	SpriteRenderer enemy;
	/// <summary>
	/// Public so FlappyBeePlayer can recognise the item's collider by its transform.
	/// </summary>
	public SpriteRenderer item;

	Sprite[] sprites;
	Player player;
	Walls[] walls;
	SpriteRenderer[] clouds;
	SpriteRenderer[] ground;

	void Start()
	{
		StartCoroutine(TitleShow());
	}
	IEnumerator TitleShow()
	{
		MainManager.FadeMusic(0.05f);
		// Saved so End can hand the original FXAA setting back to EndMiniGame after this class
		// forces it on.
		antialias = MainManager.MainCamera.GetComponent<FXAA>().enabled;
		yield return EventControl.sec;

		// Blocks until the music fade started above has finished.
		while (MainManager.musiccoroutine != null)
		{
			yield return null;
		}

		textholder = new GameObject().transform;
		textholder.parent = transform;
		textholder.localPosition = Vector3.zero;
		StartCoroutine(MainManager.SetText(args + MainManager.menutext[211], 1, null, false, true, new Vector3(0, 4), Vector3.one, Vector3.one * 2, textholder));
		StartCoroutine(MainManager.SetText(args + "|rainbow|" + MainManager.menutext[209], 1, null, false, true, Vector3.zero, Vector3.one, Vector3.one * 1, textholder));

		yield return null;

		MainManager.ChangeMusic("FlyingBee");
		MainManager.CheckSamira("FlyingBee");
		MainManager.MainCamera.GetComponent<FXAA>().enabled = true;
		MainManager.SetMonitor();
		MainManager.SetRenderTexture(RenderType.vertical);

		sprites = Resources.LoadAll<Sprite>("Sprites/Misc/dungeongame");
		MainManager.SetCamera(new Vector3(0, 70, 3), Vector3.zero, 1);
		back = MainManager.NewSpriteObject("back", new Vector3(0.9f, 2.25f), Vector3.zero, transform, Resources.Load<Sprite>("Sprites/Misc/game2"), MainManager.spritedefaultunity);
		back.sortingOrder = -10;
		back.transform.localScale = new Vector3(wallopening, wallopening, 1);

		yield return null;

		MainManager.FadeOut();
		yield return EventControl.sec;

		while (!MainManager.GetKey(4))
		{
			yield return null;
		}
		MainManager.PlaySound("FBPoint");

		MainManager.FadeIn();
		yield return EventControl.sec;

		MainManager.DestroyText(textholder);

		back.sprite = sprites[25];
		back.transform.localScale = Vector3.one * 200;

		player.sprite = MainManager.NewSpriteObject("player", new Vector3(-3, 2.25f), Vector3.zero, transform, sprites[19], MainManager.spritedefaultunity);
		player.sprite.transform.localScale = Vector3.one * 2;
		player.sprite.sortingOrder = -5;
		// The body stays kinematic with zero gravity until ReadySet. X is frozen so the player
		// holds its column while the world scrolls past.
		player.rigid = player.sprite.gameObject.AddComponent<Rigidbody2D>();
		player.rigid.gravityScale = 0;
		player.rigid.constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;
		player.sprite.gameObject.AddComponent<FlappyBeePlayer>().main = this;
		BoxCollider2D bcol = player.sprite.gameObject.AddComponent<BoxCollider2D>();
		bcol.size = new Vector2(.3f, .2f);
		bcol.offset = new Vector2(0, -.05f);
		player.rigid.isKinematic = true;
		clouds = new SpriteRenderer[6];
		for (int i = 0; i < clouds.Length; i++)
		{
			clouds[i] = MainManager.NewSpriteObject("cloud " + i, new Vector3(i * clouddistance, Random.Range(2f, 4.5f)), Vector3.zero, transform, sprites[Random.Range(22, 25)], MainManager.spritedefaultunity);
			clouds[i].transform.localScale = Vector3.one * 2;
			clouds[i].sortingOrder = -9;
		}
		walls = new Walls[maxwalls];
		for (int i = 0; i < walls.Length; i++)
		{
			walls[i].wall = new SpriteRenderer[2];
			for (int j = 0; j < 2; j++)
			{
				// Each wall is two trigger sprites; touching either one goes through
				// FlappyBeePlayer to Dead.
				walls[i].wall[j] = MainManager.NewSpriteObject("wall " + i, new Vector3(i, Random.Range(-.9f, 1.1f)), Vector3.zero, transform, sprites[21], MainManager.spritedefaultunity);
				walls[i].wall[j].gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
				walls[i].wall[j].transform.localScale = new Vector3(scale, wallopening, scale);
				walls[i].wall[j].sortingOrder = -7;
				if (j == 1)
				{
					// The upper half is parented to the lower one, so moving wall[0] moves the
					// pair, and wall[1]'s local y sets the spacing between them.
					walls[i].wall[1].transform.parent = walls[i].wall[0].transform;
					walls[i].wall[1].transform.localPosition = new Vector3(0, wallopening);
				}
			}
			if (i > 0)
			{
				walls[i].wall[0].transform.localPosition = new Vector3(walldistance * 2, 0);
			}
		}
		ground = new SpriteRenderer[2];
		for (int i = 0; i < ground.Length; i++)
		{
			ground[i] = MainManager.NewSpriteObject("ground " + i, new Vector3(0, i == 0 ? -.4f : .3f), Vector3.zero, transform, sprites[17 + i], MainManager.spritedefaultunity);
			ground[i].transform.localScale = new Vector3(scale, scale + 0.25f, scale);
			ground[i].drawMode = SpriteDrawMode.Tiled;
			ground[i].tileMode = SpriteTileMode.Continuous;
			ground[i].size = new Vector2(30, 0.375f);
			ground[i].sortingOrder = i == 0 ? -6 : -8;
			if (i == 0)
			{
				// The two non-trigger boxes form a floor and, offset upward, a ceiling; touching
				// them reaches Dead through OnCollisionEnter2D.
				ground[i].gameObject.AddComponent<BoxCollider2D>().size = new Vector2(30, 0.35f);
				BoxCollider2D c = ground[i].gameObject.AddComponent<BoxCollider2D>();
				c.offset = new Vector2(0, 2.8f);
				c.size = new Vector2(30, 0.35f);
			}
		}

		// Item and enemy are single reused objects; enabled marks them active, and y 999 parks
		// them out of view.
		item = MainManager.NewSpriteObject("item", new Vector3(0, 999), Vector3.zero, transform, null, MainManager.spritedefaultunity);
		item.enabled = false;
		item.transform.localScale = Vector3.one * 2;
		bcol = item.gameObject.AddComponent<BoxCollider2D>();
		bcol.isTrigger = true;
		bcol.size = new Vector2(.5f, .5f);

		enemy = MainManager.NewSpriteObject("enemy", new Vector3(0, 999), Vector3.zero, transform, null, MainManager.spritedefaultunity);
		enemy.enabled = false;
		enemy.transform.localScale = Vector3.one * 2;
		bcol = enemy.gameObject.AddComponent<BoxCollider2D>();
		bcol.isTrigger = true;
		bcol.size = new Vector2(.4f, .3f);

		StartCoroutine(ReadySet());
	}
	IEnumerator ReadySet()
	{
		// Cloud 0 becomes a larger sprite placed left of the screen and is handled as a special
		// case in Update until cloudwrapped is set.
		clouds[0].sprite = sprites[26];
		clouds[0].transform.localPosition = new Vector3(-4, 4);
		clouds[0].transform.localScale = Vector3.one * 3;
		for (int i = 0; i < walls.Length; i++)
		{
			// Spaces the walls at 5, 10 and 15, overriding the placement from TitleShow.
			walls[i].wall[0].transform.localPosition = new Vector3(i * walldistance + walldistance, Random.Range(-.9f, 1.1f));
		}
		yield return null;

		MainManager.FadeOut();
		yield return EventControl.sec;
		for (int i = 0; i < 3; i++)
		{
			MainManager.PlaySound("FBCountdown");
			StartCoroutine(MainManager.SetText(args + (3 - i), 1, null, false, true, new Vector3(0, 2), Vector3.one, Vector3.one * 2, textholder));
			// Each countdown number stays up for three quarters of a second.
			yield return EventControl.halfsec;
			yield return EventControl.quartersec;
			MainManager.DestroyText(textholder);
		}

		MainManager.PlaySound("FBStart");
		StartCoroutine(MainManager.SetText(args + MainManager.menutext[214], 1, null, false, true, new Vector3(0, 2), Vector3.one, Vector3.one * 2, textholder));
		yield return EventControl.sec;
		MainManager.DestroyText(textholder);

		// stext must exist before gamestate becomes 1, because case 1 writes to it every frame.
		stext = DynamicFont.SetUp(false, 3, 1, 0, Vector2.one, textholder, new Vector2(-5f, -0.75f));
		stext.tridimentional = true;

		wallid = walls.Length - 2;
		cloudid = clouds.Length - 2;
		gamestate = 1;
		player.rigid.gravityScale = 1.25f;
		player.rigid.isKinematic = false;
		yield return null;
	}
	void Update()
	{
		framestep = MainManager.TieFramerate(1);
		switch (gamestate)
		{
			case 1://Gameplay

				stext.text = MainManager.menutext[189] + " " + score.ToString().PadLeft(6, '0');
				// Speed goes from -0.05 at progress 0 to -0.1 at 100, with Lerp clamping beyond
				// that; progress 40 gives -0.07.
				speed = Mathf.Lerp(-0.05f, -0.1f, (float)progress / 100);
				if (player.sprite != null)
				{
					if (invul > 0)
					{
						// Blinks while invulnerable, and blinks faster once fewer than 100 units
						// of the timer remain.
						player.sprite.enabled = Mathf.Sin(Time.time * (invul < 100 ? 50 : 35)) > 0;
					}
					else
					{
						player.sprite.enabled = true;
					}
					if (MainManager.GetKey(4))
					{
						// A flap replaces the vertical velocity instead of adding to it.
						player.rigid.velocity = new Vector2(0, 4.5f);
						inputcooldown = 5;
					}
					else if (MainManager.GetKey(8))
					{
						// Pause makes the body kinematic and stores its velocity, so resuming
						// carries on with the same motion.
						gamestate = 2;
						back.color = Color.gray;
						player.rigid.isKinematic = true;
						player.rigid.gravityScale = 0;
						vel = player.rigid.velocity;
						player.rigid.velocity = Vector2.zero;
						StartCoroutine(MainManager.SetText(args + MainManager.menutext[213], 1, null, false, true, new Vector3(0, 3.45f), Vector3.one, Vector3.one, textholder));
					}
					player.sprite.sprite = sprites[(Mathf.Sin(Time.time * 25) > 0) ? 19 : 20];
				}
				for (int i = 0; i < walls.Length; i++)
				{
					walls[i].wall[0].transform.localPosition += new Vector3(speed * framestep, 0);
					if (!walls[i].passed)
					{
						// The passed flag keeps a wall from scoring twice until it is recycled.
						if (walls[i].wall[0].transform.localPosition.x <= player.sprite.transform.localPosition.x)
						{
							score += 10;
							MainManager.PlaySound("FBPoint", -1, 1, 0.5f);
							progress++;
							walls[i].passed = true;
						}
					}
					if (walls[i].wall[0].transform.localPosition.x < -7)
					{
						wallid++;
						if (wallid >= walls.Length)
						{
							wallid = 0;
						}
						walls[i].wall[0].transform.localPosition = new Vector3(walls[wallid].wall[0].transform.localPosition.x + walldistance, Random.Range(-.9f, 1.1f));
						// The spacing shrinks from wallopening toward wallopening - 0.4 as
						// progress climbs; progress 50 gives 2.3.
						walls[i].wall[1].transform.localPosition = new Vector3(0, Mathf.Lerp(wallopening, wallopening - 0.4f, (float)progress / 100));
						walls[i].passed = false;
						// A new item spawns only if none is active, placed wallopening to the
						// right of the recycled wall.
						if (!item.enabled)
						{
							bool star = false;
							// A star needs combo above 7, itemprogress a multiple of 5 (7 with no
							// enemy), and a roll of 0–9 at or under 5 (under 3 with no enemy),
							// which is 6 in 10 or 4 in 10. Otherwise a flower spawns.
							if (combo > 7)
							{
								if (itemprogress % (enemy.enabled ? 5 : 7) == 0)
								{
									if (Random.Range(0, 10) <= (enemy.enabled ? 5 : 3))
									{
										MakeItem(1, walls[i].wall[0].transform.localPosition.x + wallopening);
										star = true;
									}
								}
							}
							if (!star)
							{
								MakeItem(0, walls[i].wall[0].transform.localPosition.x + wallopening);
							}
							itemprogress++;
						}

						if (combo > 3 && progress > 7)
						{
							// With invul above 30 the enemy can come every 5 walls; otherwise
							// every 15 past progress 100 and every 10 before that. The roll of 0–3
							// always passes during a star and passes 3 times in 4 otherwise.
							if (progress % (invul > 30 ? 5 : (progress > 100 ? 15 : 10)) == 0 && !enemy.enabled)
							{
								if (Random.Range(0, 4) <= (invul > 30 ? 3 : 2))
								{
									enemy.transform.localPosition = new Vector3(7, Random.Range(1.25f, clouddistance));
									enemy.enabled = true;
								}
							}
						}
					}
				}
				for (int i = 0; i < clouds.Length; i++)
				{
					// Cloud 0 moves at full ground speed until any cloud first wraps and sets
					// cloudwrapped. After that every cloud drifts at 0.35 for parallax.
					clouds[i].transform.localPosition += new Vector3(speed * framestep * (i == 0 && !cloudwrapped ? 1 : 0.35f), 0);
					if (clouds[i].transform.localPosition.x < -7)
					{
						cloudwrapped = true;
						cloudid++;
						if (cloudid >= clouds.Length)
						{
							cloudid = 0;
						}
						clouds[i].transform.localPosition = new Vector3(clouds[cloudid].transform.position.x + clouddistance, Random.Range(1.5f, 4.5f));
						clouds[i].sprite = sprites[Random.Range(22, 25)];
					}
				}
				if (item.enabled)
				{
					item.transform.localPosition += new Vector3(speed * framestep, 0);
					item.flipX = Mathf.Sin(Time.time * 15f) > 0;
					if (item.transform.localPosition.x < -7)
					{
						item.enabled = false;
					}
					// A flower the player has passed by more than one unit breaks the combo.
					if (item.sprite == sprites[27])
					{
						if (item.transform.localPosition.x < player.sprite.transform.localPosition.x - 1f)
						{
							combo = 0;
						}
					}
				}

				if (enemy.enabled)
				{
					// Past progress 150 the enemy also bobs, with a sine term added to its y each
					// frame.
					enemy.transform.localPosition += new Vector3(speed * framestep * 0.75f, progress > 150 ? Mathf.Sin(Time.time * 10) : 0);
					enemy.sprite = sprites[(Mathf.Sin(Time.time * 45) > 0) ? 29 : 30];
					if (enemy.transform.localPosition.x < -7)
					{
						enemy.enabled = false;
					}
				}

				for (int i = 0; i < ground.Length; i++)
				{
					ground[i].transform.localPosition += new Vector3(speed * framestep * (i == 0 ? 1 : 0.65f), 0);
					// Crossing x = -1 flips the strip to the matching positive x, so -1.02 becomes
					// 1.02 and the 30-wide tiled strip keeps sliding within that range.
					if (ground[i].transform.localPosition.x < -1)
					{
						ground[i].transform.localPosition = new Vector3(Mathf.Abs(ground[i].transform.localPosition.x), ground[i].transform.localPosition.y);
					}
				}

				if (inputcooldown > 0)
				{
					inputcooldown -= framestep;
				}
				if (invul > 0)
				{
					invul -= framestep;
				}

				break;

			case 2://Pause
				// Key 4 resumes with the saved velocity, and key 5 leaves the game through End.
				if (MainManager.GetKey(4))
				{
					back.color = Color.white;
					MainManager.DestroyText(textholder);
					gamestate = 1;
					player.rigid.isKinematic = false;
					player.rigid.gravityScale = 1.25f;
					player.rigid.velocity = vel;
				}
				else if (MainManager.GetKey(5))
				{
					MainManager.DestroyText(textholder);
					gamestate = 3;
					StartCoroutine(End());
				}
				break;
		}
	}
	/// <summary>
	/// Type 0 selects sprite 27 (flower), type 1 selects 28 (star); height is random between 1.5
	/// and 4.
	/// </summary>
	void MakeItem(int itemtype, float xpos)
	{
		item.enabled = true;
		item.sprite = sprites[27 + itemtype];
		item.transform.localPosition = new Vector3(xpos, Random.Range(1.5f, 4f));
	}
	/// <summary>
	/// Shows the combo count above the player, in rainbow from 5 up; it rises and is destroyed
	/// after one second.
	/// </summary>
	void Combo()
	{
		Transform txt = new GameObject().transform;
		StartCoroutine(MainManager.SetText(args + (combo >= 5 ? "|rainbow|" : "") + "x" + combo, 1, null, false, true, player.sprite.transform.position, Vector3.one, Vector3.one, txt));
		StartCoroutine(MainManager.MoveTowards(txt, Vector3.up, 30, true, true));
		Destroy(txt.gameObject, 1f);
	}
	public void UseItem()
	{
		if (gamestate != 3)
		{
			if (item.sprite == sprites[27])//Flower
			{
				// Pitch rises by 0.05 per combo and is capped at 1.25 from combo 5 on. The score
				// added is 10 times the increased combo, so a third flower in a row gives 30.
				MainManager.PlaySound("FBFlower", -1, Mathf.Clamp(1 + (combo * 0.05f), 1, 1.25f), 1);
				combo++;
				score += (10 * combo);
				Combo();
			}
			else//Star
			{
				invul = 300;
				MainManager.PlaySound("FBStart");
			}
			// Parks the item so its trigger cannot fire again before the next MakeItem.
			item.transform.localPosition = new Vector3(0, 999);
			item.enabled = false;
		}
	}
	IEnumerator End()
	{
		MainManager.battleresult = true;
		MainManager.FadeIn();
		yield return EventControl.sec;

		// flagvar[29] keeps the best score and is overwritten only when this run beats it.
		if (score > MainManager.instance.flagvar[29])
		{
			MainManager.instance.flagvar[29] = score;
		}

		MainManager.EndMiniGame(antialias, score);
		yield return null;

		Destroy(gameObject);
	}
	/// <summary>
	/// Called by FlappyBeePlayer for any hit except the item. While invulnerable, only the enemy
	/// counts, giving combo points; walls, floor and ceiling are ignored.
	/// </summary>
	public IEnumerator Dead(Transform caller)
	{
		if (gamestate != 3)
		{
			if (invul <= 0)
			{
				MainManager.battleresult = false;
				// Releases the constraints and throws the player back and up with spin. Setting
				// gamestate 3 stops Update and blocks repeated calls.
				player.rigid.constraints = RigidbodyConstraints2D.None;
				player.rigid.velocity = new Vector2(-5, 15);
				player.rigid.AddTorque(-20);
				gamestate = 3;
				MainManager.FadeMusic(0.5f);
				MainManager.PlaySound("FBDeath");
				yield return EventControl.sec;
				yield return EventControl.halfsec;
				MainManager.SetCamera(new Vector3(0, 90), Vector3.zero, 1);
				back.color = Color.black;
				back.transform.localScale = Vector3.one * 1000;
				yield return null;

				MainManager.PlaySound("FBGameOver");
				StartCoroutine(MainManager.SetText(args + MainManager.menutext[215], 1, null, false, true, new Vector3(0, 22), Vector3.one, Vector3.one * 2, textholder));
				// The game-over screen stays up until key 4, then End closes the minigame.
				while (!MainManager.GetKey(4))
				{
					yield return null;
				}
				StartCoroutine(End());
			}
			else
			{
				if (caller == enemy.transform)
				{
					combo++;
					MainManager.PlaySound("FBStart", -1, 1.1f, 1);
					score += (10 * combo);
					Combo();
					enemy.transform.localPosition = new Vector3(0, 999);
					enemy.enabled = false;
				}
			}
		}
	}
}
/// <summary>
/// Added to the player object by TitleShow, with main set to the running game.
/// </summary>
public class FlappyBeePlayer : MonoBehaviour
{
	public FlappyBee main;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (main != null)
		{
			// The item is recognised by its transform; every other trigger, walls or enemy, counts
			// as a hit.
			if (other.transform == main.item.transform)
			{
				main.UseItem();
			}
			else
			{
				// Runs on main, so the coroutine belongs to the game object rather than to this
				// component.
				main.StartCoroutine(main.Dead(other.transform));
			}
		}
	}
	void OnCollisionEnter2D(Collision2D other)
	{
		if (main != null)
		{
			main.StartCoroutine(main.Dead(other.transform));
		}
	}
}

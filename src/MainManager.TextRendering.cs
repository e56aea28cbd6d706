/*
 * Renders a string as screen or world text, one TextMesh per character, and runs the inline
 * |name,arg,...| commands embedded in it as the parser reaches them, all inside the SetText
 * coroutine. With dialogue set, it first builds a textbox from the Textbox prefab under the GUI
 * camera, halts the player and followers, and then publishes its progress through shared static
 * and instance fields such as instance.waitinput, instance.skiptext, instance.message, tempdiag,
 * diagstring and currentdialogue, polling them each frame until they change. Commands may rewrite
 * text in place, so the loop index is rewound and keepindex set whenever that happens; branching
 * commands replace the whole text and restart from index 0. Prompts, item lists, battles and
 * minigames are started from here and then awaited by polling. When the text ends, a dialogue
 * waits for a final confirmation unless exitonly was set, then restores camera, constraints,
 * collisions and pause state and runs any queued map transfer or event.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;

public partial class MainManager : MonoBehaviour
{
	/// <summary>
	/// Runs as a coroutine; the nested calls in this method start it with instance.StartCoroutine.
	/// linebreak is the wrap width handed to OrganizeLines, or null for no wrapping. size scales
	/// letters, line height and bleep volume, and position is local to parent; a dialogue whose
	/// position is near zero uses a default origin inside the box instead. caller, when given, is
	/// the NPC that names such as "caller" and "this" and commands such as Save, Kill and Align act
	/// on.
	/// </summary>
	public static IEnumerator SetText (string text, int fonttype, float? linebreak, bool dialogue, bool tridimensional, Vector3 position, Vector3 cameraoffset, Vector2 size, Transform parent, NPCControl caller = null)
	{
		// Seconds to wait after each drawn character. Dialogue starts at 0.02, or 0.03 for
		// AsianLang text. Other text gets a leading |spd,0|, so it all appears in the first frame
		// unless a command yields.
		float speed = 0;
		// Horizontal pen position in textholder's local space. Each letter, icon, star or button
		// adds its width, and a newline, Line or Blank puts it back to 0.
		float xextra = 0;
		// Vertical pen position, starting at 0 and going negative. With lineheight L and size.y 2,
		// one '\n' moves it to -2L, or to -2.5L for AsianLang dialogue.
		float linecount = 0;
		// Widest xextra reached since the last Blank. Centring uses half of it, and it is also
		// copied to the static MainManager.textwidth.
		float textwidth = 0;
		float bleeppitch = 1;
		// Bleep volume follows the text size: size (1,1) gives about 1.414. Size recomputes it,
		// and Bleep with a fourth argument overrides it.
		float bleepvolume = size.magnitude;
		// Index into instance.textcolors used for the next letters; Blank sets it back to 0.
		int color = 0;
		// Sorting order given to new letters, icons and stars. Backbox draws at sort - 2 so that
		// it stays behind them.
		int sort = 0;
		// Destination map index set by Warp or Transfer. It is used only after teardown, and only
		// when tempteleport is non-null.
		int newmap = 0;
		// Event id to start after the text closes; -1 means none. It is set from the static
		// eventtoss when a tossed-item list finishes.
		int tossevent = -1;
		// Characters and icons drawn on the current page. Blank zeroes it, and Mothfly pads its
		// icons with spaces only while it is below 2.
		int lettercount = 0;
		// Number of upcoming commands that are parsed but not executed. Ignorenext sets it, and it
		// is decremented after every command, including the Ignorenext itself.
		int ignorecommands = 0;
		bool center = false;
		bool wavy = false;
		bool shaky = false;
		bool MakeRainbow = false;
		bool MakeGlitch = false;
		// Set by a command that rewrote text or moved i itself, so that the usual jump past the
		// command's text is skipped once. It is cleared after every command.
		bool keepindex = false;
		// When true, the closing wait for confirmation is skipped. It does not stop parsing; the
		// rest of the text still runs first.
		bool exitonly = false;
		// Set by Prompt for "main" or "menu" prompts, and passed to GetText both for the choice
		// labels and for the chosen branch.
		bool excludetravelcommands = false;
		// Set by a bare |minibubble| in text drawn inside a bubble. It keeps letter and
		// punctuation delays even while skipping, lets Wait run, and destroys the parent bubble at
		// the end.
		bool minibubbleexit = false;
		// Captured before dialogue forces overridefollower to true, and written back on close. A
		// numeric Event sets it to true so that the override carries into the event.
		bool keepfollower = MainManager.instance.overridefollower;
		// Set by Questprompt. A prompt answer then gets quest activation commands, or
		// camera-restore commands, appended to its text.
		bool questprompt = false;
		// Set by a numeric Event so that closing the box leaves minipause on while the event runs.
		bool insidemessage = false;
		// Toggled by Fadeletter. While it is on, letters get the fade effect and drop shadows
		// start clear and fade in.
		bool noletterfade = false;
		// Set by |font,n,lock|. While it is true, characters keep the chosen font and the CJK
		// detection that switches to font 3 is skipped.
		bool nofontlock = false;
		// Player flip captured at open. It is re-applied during the first ten character positions
		// and refreshed after Align.
		bool defflip = false;
		// Toggled by Triui. New letters then go on layer 15 instead of 5 or 0.
		bool MakeTri = false;
		// Toggled by Single. While it is on, characters are appended to one shared TextMesh in
		// letter instead of getting one mesh each, with no bleeps or delays.
		bool noletters = false;
		// Set by Testdiag. From then on only a short list of display and flow commands execute
		// (see the gate below), and Tail commands do nothing.
		bool testmode = false;
		// Decided once per call. Only dialogue text gets the asiansize prefix, the slower speed
		// and the taller lines.
		bool asiantext = dialogue && MainManager.AsianLang ();
		// Set by |size,...,lock|. Later Size commands are then ignored unless their fourth
		// argument is "force" or "unlock".
		bool sizelock = false;
		// Static flag cleared on every call; Lockbacktrack sets it for the current dialogue.
		notextbacktrack = false;
		// Offset of the drop shadow drawn behind each letter; null means no shadow.
		Vector2? shadow = null;
		// Entities whose colliders Igcolmove set to ignore the player. Their collisions are
		// re-enabled when the dialogue closes outside an event.
		List<EntityControl> ignoredcolliders = new List<EntityControl>();
		// Camera offset before cameraoffset is added; it is written back on close.
		Vector3 defaultcampos = MainManager.instance.camoffset;
		MainManager.instance.camoffset2 = Vector3.zero;
		TextMesh letter = null;
		TextMesh lettershadow = null;
		Vector3? tempteleport = null;
		SpriteRenderer backbox = null;
		// Root of every letter, icon, star and button drawn by this call, named after the full
		// input text.
		GameObject textholder = new GameObject("Text: " + text);
		GameObject containerholder = null;
		Animator containeranimator = null;
		// Bubbles opened by Minibubble, or the parent bubble when this text is bubble text.
		// Destroyminibubble and Waitminibubble take indices into this list.
		List<MiniBubble> onlybubbles = new List<MiniBubble>();
		// Icons and buttons are GameObjects rather than letter meshes, so they are tracked here
		// and destroyed by Blank and Next.
		List<GameObject> defaultletterholders = new List<GameObject>();
		// Token bar created by Showtokens; it is destroyed at the end of the call if it still
		// exists.
		Transform tokenicon = null;
		// Bleep clip for letters. It is set from the parent entity, by Bleep or by Tail, and stays
		// null when none of these supplies one.
		AudioClip sound = null;
		// Starts as the player's current constraints (a placeholder when there is no player) and
		// is refreshed before the dialogue changes them. It is written back when a dialogue closes
		// outside an event.
		RigidbodyConstraints oldconstraint = dialogue && player != null ? player.entity.rigid.constraints : RigidbodyConstraints.FreezePosition;

		if (text != null)
		{
			// Turns Windows line breaks into a single '\n' so that each break moves the pen once;
			// any stray '\r' is skipped by the letter branch.
			text = text.Replace("\r\n", "\n");
		}
			
		// Parenting happens before positioning, so position is read in parent's local space.
		textholder.transform.parent = parent;
		textholder.transform.localPosition = position;

		// Screen text is squared to its parent; tridimensional text keeps the rotation it
		// inherits.
		if (!tridimensional)
		{
			textholder.transform.localEulerAngles = Vector3.zero;
		}

		textholder.transform.localScale = Vector3.one;
		textholder.tag = "Text";

		if (linebreak != null)
		{
			// Wraps the raw text once, up front. Commands that insert new text later re-wrap that
			// text themselves.
			text = OrganizeLines (text, (float)linebreak, size.x, fonttype);

		}

		// For languageid 3, the default font 0 is replaced by font 3 for the whole call.
		if (languageid == 3 && fonttype == 0)
		{
			fonttype = 3;
		}
	
		if (dialogue)
		{
			// Dialogue resets the shared prompt and page state so that nothing from a previous box
			// carries over.
			instance.letterprompt = -1;
			define = new List<string[]>();
			// tempdiag records the current page as replayable text. It always opens with a size
			// command so that a recalled page renders at its own size; size (1,1) gives
			// "|size,1,1|".
			tempdiag = ("|size," + (size.x) + "," + (size.y) + "|").ToString ();

			if (asiantext)
			{
				// AsianLang dialogue gets the asiansize command prefix and a slower 0.03 s per
				// character.
				text = text.Insert(0, MainManager.asiansize);
				speed = 0.03f;
			}
			else
			{
				speed = 0.02f;
			}
			// Page history for backtracking starts empty, at page 0.
			currentdialogue = 0;
			instance.skiptext = false;
			instance.isholdingskip = false;
			instance.waitinput = false;
			backtracking = false;
			diagstring = new List<string> ();
			instance.discoveryhud = -1;
			noskip = false;
			// The input cooldown is set to 10 at open. Letters drawn at speed 0 later keep
			// refreshing it to 5.
			instance.inputcooldown = 10f;
			instance.overridefollower = true;
			instance.hudcooldown = 0f;
		
			// The money display is touched only when a caller is given. Shop and caravan callers
			// show it unless the second dialogue entry's y is 1, and any other caller hides it.
			if (caller != null)
			{
				if (caller.interacttype == NPCControl.Interaction.Shop || caller.interacttype == NPCControl.Interaction.CaravanBadge)
				{
					if ((int)caller.shopkeeper.dialogues[1].y != 1)
					{
						instance.showmoney = 10f;
					}
					else
					{
						instance.showmoney = 0;
					}
				}
				else
				{
					instance.showmoney = 0;
				}
			}
			
			instance.promptpick = -1;
			instance.message = true;
			instance.minipause = true;

			// Outside events, the player turns toward the caller (or its shopkeeper), stops, and
			// has its current constraints saved for restoring at close.
			if (player != null && !instance.inevent)
			{
				if (caller != null)
				{
					if (caller.interacttype == NPCControl.Interaction.Shop || caller.interacttype == NPCControl.Interaction.CaravanBadge)
					{
						player.entity.FaceTowards(caller.shopkeeper.transform.position);
					}
					else 
					{
						player.entity.FaceTowards(caller.transform.position);
					}
				}

				defflip = player.entity.flip;
				player.entity.StopMoving();
				oldconstraint = player.entity.rigid.constraints;

				// With a caller, followers are moved away from it, and the coroutine yields one
				// frame before building the box.
				if (caller != null)
				{
					TeleportFollowers(2.55f, 1.5f, TPDir.Away, caller.transform.position);
					yield return null;
				}
			}

			// Offsets of magnitude 0.1 or less are ignored. A larger one is added here and undone
			// at close by restoring defaultcampos.
			if (cameraoffset.magnitude > 0.1f)
			{
				instance.camoffset += cameraoffset;
			}

			// The Textbox prefab must keep the tail as child 0 and the blinker as child 1, because
			// both are fetched by index.
			containerholder = Instantiate(Resources.Load("Prefabs/Textbox")) as GameObject;
			MainManager.maintextbox = containerholder;

			instance.texttail = containerholder.transform.GetChild(0);
			instance.tailtarget = parent;

			// A parent entity supplies the starting bleep clip and pitch; the clip path ends in
			// the entity's dialoguebleepid.
			if (parent != null && parent.GetComponent<EntityControl>() != null)
			{
				sound = Resources.Load<AudioClip>("Audio/Sounds/Dialogue/Dialogue" + parent.GetComponent<EntityControl>().dialoguebleepid);
				bleeppitch = parent.GetComponent<EntityControl>().bleeppitch;
			}

			if (instance.playerdata != null)
			{
				// Index 0 is skipped. Every other active party entity has its forced movement
				// stopped and its sprite re-enabled.
				for (int i = 1; i < instance.playerdata.Length; i++)
				{
					if (instance.playerdata [i].entity != null && instance.playerdata[i].entity.gameObject.activeInHierarchy)
					{
						instance.playerdata[i].entity.StopForceMove();
						instance.playerdata[i].entity.sprite.enabled = true;
					}
				}
			}

			if (map != null)
			{
				// Iterates over an array copy of map.tempfollowers, skipping null entries.
				EntityControl[] followers = map.tempfollowers.ToArray();

				for (int i = 0; i < followers.Length; i++)
				{
					if (followers[i] != null)
					{
						followers[i].StopForceMove();
					}
				}
			}

			// Global commands run once over the whole text before any drawing, and again after
			// each Goto.
			GlobalCommand(ref text);

			// The text moves into the box, and the box sits under the GUI camera at local position
			// (0, 3.25, 10).
			textholder.transform.parent = containerholder.transform;
			containerholder.transform.parent = GUICamera.transform;
			instance.textbox = textholder.transform;
			containerholder.transform.localEulerAngles = Vector3.zero;
			containerholder.transform.localPosition = new Vector3(0, 3.25f, 10);

			// The text origin is the given position, or (-5.5, 0.9) inside the box when position
			// is near zero. Center with an argument re-applies the same rule.
			if (position.magnitude > 0.1f)
			{
				textholder.transform.localPosition = position;
			}
			else
			{
				textholder.transform.localPosition = new Vector3(-5.5f, 0.9f);
			}

			// The box starts at zero scale. Its DialogueAnim shrink flag is what the rest of the
			// method toggles to hide and show it.
			containerholder.transform.localScale = Vector3.zero;
			containerholder.AddComponent<DialogueAnim>();

			instance.blinker = containerholder.transform.GetChild(1).GetComponent<SpriteRenderer>();
			containeranimator = containerholder.GetComponent<Animator>();
			textholder.transform.localEulerAngles = Vector3.zero;

			if (map != null)
			{
				// Stops scripted movement on the map before the first letter is drawn.
				map.StopMovingEntities();
			}

			// Waits until the player's switchcooldown reaches 0 or less before drawing; with no
			// player there is no wait.
			while (player != null)
			{
				if (player.switchcooldown <= 0)
				{
					break;
				}
				yield return null;
			}
		}
		else
		{
			// Non-dialogue text is drawn instantly by prefixing a speed 0 command.
			text = text.Insert(0, "|spd,0|");
		}

		// The index walks text, but text can be replaced mid-loop. Commands that load new text set
		// i to -1, so the loop's i++ restarts at index 0.
		for (int i = 0; i < text.Length; i++)
		{
			if (dialogue)
			{
				// The current font size, font and wrap width are republished to static fields on
				// every step.
				fontdsize = size.x;
				fontdtype = fonttype;
				linebr = (float)linebreak;

				// For the first ten positions outside events, the player's facing is forced back
				// to defflip.
				if (i < 10 && player != null && !instance.inevent)
				{
					player.entity.flip = defflip;
				}
			}

			// A newline resets x and drops one line; newline characters produce no mesh.
			if (text[i] == '\n')
			{
				xextra = 0;
				linecount -= lineheight * size.y * (asiantext ? 1.25f : 1);
			}
			else
			{
				//The code to get all keywords
				if (text[i] == '|')
				{
					// SetTalk receives false before every command, and true again when a letter,
					// icon or space is drawn.
					SetTalk(dialogue, false);

					string commandtext = string.Empty;

					// The command text is everything after this '|' up to the next '|' or the end
					// of text; at "|color,2|hi" it is "color,2".
					for (int k = i + 1; k < text.Length; k++)
					{
						if (text[k] != '|')
						{
							commandtext = (commandtext + text[k]);
						}
						else
						{
							break;
						}
					}
		
					// Arguments are split on commas, and args[0] names the command. Dots are
					// removed and case is ignored, so "|Spd,0|" and "|spd,0|" parse alike. A name
					// that is not a Commands member makes Enum.Parse throw.
					string[] commandargs = commandtext.Split(new char[] { ',' });
					Commands command = (Commands)Enum.Parse(typeof(Commands), commandargs[0].Replace(".", string.Empty), true);

					if (dialogue)
					{
						// Formatting commands are copied into tempdiag so that a recalled page
						// redraws its icons, buttons, size and effects. Letters are added to it
						// separately as they are drawn.
						if (command == Commands.Icon ||
							command == Commands.Button ||
							command == Commands.Size ||
							command == Commands.Shaky ||
							command == Commands.Wavy ||
							command == Commands.Rainbow ||
							command == Commands.Glitchy ||
							command == Commands.Halfline ||
							command == Commands.Quarterline)
						{
							tempdiag = (tempdiag + "|" + commandtext + "|");
						}
					}

					// Commands run unless Ignorenext is counting down. In test mode, non-dialogue
					// text runs none of them, and dialogue runs only Next, Blank, Speed, Icon,
					// Menu, Color, Shaky, Faketail, Rainbow, Glitchy, Wavy, Tail, Tailextra, Goto,
					// Call, Minibubble, Breakend and any command whose raw name contains "line".
					if (!(ignorecommands > 0 || (testmode && (!dialogue ||
						(command != Commands.Next && command != Commands.Blank && 
						command != Commands.Speed && command != Commands.Icon && 
						command != Commands.Menu && command != Commands.Color && 
						command != Commands.Shaky && command != Commands.Faketail && 
						command != Commands.Rainbow && command != Commands.Glitchy && 
						command != Commands.Wavy && command != Commands.Tail && 
						command != Commands.Tailextra && command != Commands.Goto && 
						command != Commands.Call && command != Commands.Minibubble &&
						command != Commands.Breakend && !commandargs[0].Contains("line"))))))
					{
						switch(command)
						{
							case Commands.Testdiag:
							{
								testmode = true;
								break;
							}

							case Commands.Single:
							{
								noletters = !noletters;
								break;
							}

							case Commands.Singlebreak:
							{
								if (noletters)
								{
									// In single-mesh mode, re-runs OrganizeLines over the whole
									// text with a width of 99999.
									text = OrganizeLines (text, 99999, size.x, fonttype);
								}
								break;
							}

							case Commands.Define:
							{
								// Stores the pair with its arguments swapped: |define,a,b| adds {
								// "b", "a" } to the static define list.
								define.Add(new string[] { commandargs[2], commandargs[1] } );
								break;
							}

							case Commands.Showtokens:
							{
								// With no argument, (re)creates the token bar at x 15 and lets its
								// DialogueAnim slide it to x 7; its height is -3 when money is
								// shown and -4.25 otherwise. |showtokens,null| removes it.
								if (commandargs.Length == 1)
								{
									if (tokenicon != null)
									{
										Destroy(tokenicon.gameObject);
									}

									SpriteRenderer newholder = NewUIObject(
										"TokenBar", GUICamera.transform, new Vector3(15f, instance.showmoney > 0 ? -3f : -4.25f, 10f),
										new Vector3(0.55f, 0.6f, 1f), guisprites[(int)GUISprites.TokenFrame]
									).GetComponent<SpriteRenderer>();
							
									newholder.color = new Color(0.9f, 0.5f, 0f);
									tokenicon = newholder.transform;
							
									// The count comes from flagvar[levelcap], zero-padded to four
									// digits (37 becomes "0037"), and is drawn by a nested
									// non-dialogue SetText on the bar.
									instance.StartCoroutine(SetText(
										"|sort,10||color,4||dropshadow,0.1,-0.1|" + 
										instance.flagvar[levelcap].ToString().PadLeft(4, '0'), 2, null, false, false,
										new Vector3(-0.75f, -0.4f), Vector3.zero, Vector2.one * 1.75f, newholder.transform, null));

									newholder = NewUIObject(
										"Icon", tokenicon, new Vector3(-2.25f, 0.1f), 
										Vector3.one * 2f, itemsprites[0, 110], 1
									).GetComponent<SpriteRenderer>();

									DialogueAnim anim = tokenicon.gameObject.AddComponent<DialogueAnim>();
									anim.targetpos = new Vector3(7f, anim.transform.localPosition.y, 10f);
									anim.targetscale = new Vector3(0.55f, 0.6f, 1f);
									anim.speed = 0.4f;
								}
								else if (tokenicon != null && commandargs[1] == "null")
								{
									Destroy(tokenicon.gameObject);
								}

								break;
							}
					
							case Commands.Breakend:
							{
								// Replaces every occurrence of this exact command with a break,
								// bubble cleanup and end. Setting i to i - 1, plus the loop's i++,
								// lands back on the same index, which now holds the first '|' of
								// the new commands.
								text = text.Replace("|" + commandtext + "|", "|break||destroyminibubble||end|");
								i = i - 1;
								// keepindex stops the normal skip past the command. The text has
								// changed, so the old command length no longer applies.
								keepindex = true;
								break;
							}

							case Commands.Fixchompy:
							{
								if (map.chompy != null)
								{
									// Points map.chompy's following field at the last playerdata
									// entity.
									map.chompy.following = instance.playerdata[instance.playerdata.Length - 1].entity;
								}

								break;
							}

							case Commands.Switch:
							{
								// Looks up an entity by numeric id. With two arguments it toggles
								// npcdata.hit; with three it sets hit from the boolean.
								EntityControl thisentity = GetEntity(System.Convert.ToInt32(commandargs[1]));
							
								if (commandargs.Length == 2)
								{
									thisentity.npcdata.hit = !thisentity.npcdata.hit;
								}
								else
								{
									thisentity.npcdata.hit = System.Convert.ToBoolean(commandargs[2]);
								}

								break;
							}
					
							case Commands.Triui:
							{
								MakeTri = !MakeTri;
								break;
							}

							case Commands.Igcolmove:
							{
								// Adds the entity to ignoredcolliders and disables collision
								// between the player and the entity's main, pusher, scol and
								// boxcol colliders. They are re-enabled when the dialogue closes
								// outside an event.
								EntityControl entity = GetEntity(commandargs[1], caller.entity);

								if (entity != null && player != null)
								{
									ignoredcolliders.Add(entity);
									Physics.IgnoreCollision(entity.ccol, player.entity.ccol, true);

									if (entity.npcdata != null)
									{
										if (entity.npcdata.pusher != null) {Physics.IgnoreCollision(entity.npcdata.pusher, player.entity.ccol, true);}
										if (entity.npcdata.scol != null) {Physics.IgnoreCollision(entity.npcdata.scol, player.entity.ccol, true);}
										if (entity.npcdata.boxcol != null) {Physics.IgnoreCollision(entity.npcdata.boxcol, player.entity.ccol, true);}
									}
								
									player.entity.hitwall = false;
								}

								break;
							}
					
							case Commands.Battle:
							{
								int[] enemyids = null;

								// "all" passes GradualFill over the number of Enemies names.
								// Otherwise ids are dot-separated, so "3.3.7" gives {3, 3, 7}. The
								// optional args[2] is passed as a string and args[3] as an int,
								// with -1 when it is missing.
								if (commandargs[1] == "all")
								{
									enemyids = GradualFill(System.Enum.GetNames(typeof(Enemies)).Length);
								}
								else
								{
									string[] data = commandargs[1].Split(new char[] { '.' });
									enemyids = new int[data.Length];

									for (int k = 0; k < enemyids.Length; k++)
									{
										enemyids[k] = System.Convert.ToInt32(data[k]);
									}
								}

								SaveCameraPosition();
								instance.StartCoroutine (BattleControl.StartBattle(enemyids, (commandargs.Length > 3 ? System.Convert.ToInt32(commandargs[3]) : -1),  -1, (commandargs.Length > 2 ? commandargs[2] : null)));
							
								// The box is hidden and message cleared during the battle. After
								// battle becomes null and another half second passes, both are
								// restored to their earlier state.
								bool oldmessage = instance.message;
								instance.message = false;
								containerholder.GetComponent<DialogueAnim>().shrink = true;
								yield return new WaitForSeconds(0.5f);

								while (true)
								{
									if (battle == null)
									{
										break;
									}

									yield return null;
								}

								yield return new WaitForSeconds(0.5f);
								instance.message = oldmessage;
								containerholder.GetComponent<DialogueAnim>().shrink = false;

								break;
							}

							case Commands.Lockbacktrack:
							{
								notextbacktrack = true;
								break;
							}

							case Commands.Removestat:
							{
								// Removes the stat bonus at the index that GetValueFromString
								// returns; "true" as the optional second argument applies bonuses
								// immediately.
								print(GetValueFromString(commandargs[1]));
								instance.statbonus.RemoveAt(GetValueFromString(commandargs[1]));

								if (commandargs.Length > 2 && commandargs[2] == "true")
								{
									ApplyStatBonus();
								}
								break;
							}
					
							case Commands.Addstat:
							{
								// Adds a bonus from three values read with GetValueFromString, the
								// first cast to StatBonus. "true" as the fourth argument applies
								// bonuses at once.
								AddStatBonus(
									(StatBonus)GetValueFromString(commandargs[1]),
									GetValueFromString(commandargs[2]),
									GetValueFromString(commandargs[3])
								);

								if (commandargs.Length > 4 && commandargs[4] == "true")
								{
									ApplyStatBonus();
								}

								break;
							}
					
							case Commands.Area:
							{
								// Replaces the literal "|area|" with the current area's name; only
								// that exact, argument-free spelling is matched.
								text = text.Replace("|area|", areanames[instance.areaid]);
								i = i - 1;
								keepindex = true;
								break;
							}
					
							case Commands.Librarybook:
							{
								// Increments flagvar[15] and refreshes the first LibraryShelf
								// found in the scene.
								instance.flagvar[15]++;
								FindObjectOfType<LibraryShelf>().Refresh();
								break;
							}
					
							case Commands.Setbreak:
							{
								// Changes the wrap width used by later re-wraps. With "true" as
								// the second argument, the whole text is re-wrapped at once with
								// the new width.
								if (commandargs.Length > 1)
								{
									if (commandargs[1] == "null")
									{
										linebreak = null;
									}
									else
									{
										linebreak = (float)System.Convert.ToDouble(commandargs[1]);
									}

									if (commandargs.Length > 2 && commandargs[2] == "true")
									{
										text = OrganizeLines (text, (float)linebreak, size.x, fonttype);
									}
								}
								break;
							}

							case Commands.Music:
							{
								// The default fade speed is 0.1. No argument, or "null", passes a
								// null clip; anything else is passed as the clip name.
								float newspeed = 0.1f;

								if (commandargs.Length > 2)
								{
									newspeed = (float)System.Convert.ToDouble (commandargs[2]);
								}

								if (commandargs.Length == 1 || commandargs[1] == "null")
								{
									ChangeMusic((AudioClip)null, newspeed);
								}
								else
								{
									ChangeMusic(commandargs[1], newspeed);
								}
								break;
							}
					
							case Commands.Sound:
							{
								// The argument order is name, channel, volume, pitch and loop. The
								// defaults are channel -1, volume 1, pitch 1 and no loop.
								float newvolume = 1;
								float newpitch = 1;
								int channel = -1;
								bool loopstate = false;

								if (commandargs.Length > 2)
								{
									channel = System.Convert.ToInt32(commandargs[2]);
								}

								if (commandargs.Length > 3)
								{
									newvolume = (float)System.Convert.ToDouble(commandargs[3]);
								}

								if (commandargs.Length > 4)
								{
									newpitch = (float)System.Convert.ToDouble(commandargs[4]);
								}

								if (commandargs.Length > 5)
								{
									loopstate = System.Convert.ToBoolean(commandargs[5]);
								}

								PlaySound(commandargs[1], channel, newvolume, newpitch, loopstate);
								break;
							}

							case Commands.Shakecamera:
							{
								// The first argument is the shake strength on every axis and the
								// second is the duration. A third argument of "true" is passed as
								// the flag.
								ShakeScreen(Vector3.one * (float)System.Convert.ToDouble(commandargs[1]), (float)System.Convert.ToDouble(commandargs[2]), (commandargs.Length > 3 && commandargs[3] == "true"));
								break;
							}
					
							case Commands.Setprize:
							{
								// Prizes whose flag value is 2 move to 3. "find" matches the first
								// prize with the given id, "this" matches the caller's animstate,
								// and otherwise the number (or the number after "var") is a direct
								// index into prizeflags.
								if (commandargs[1] == "find")
								{
									int prizeid = IntFromString(commandargs[2]);

									for (int k = 0; k < instance.prizeids.Length; k++)
									{
										if (instance.prizeids[k] == prizeid && instance.flagvar[instance.prizeflags[k]] == 2)
										{
											instance.flagvar[instance.prizeflags[k]] = 3;
											break;
										}
									}
								}
								else if (commandargs[1] == "this" && caller != null)
								{
									for (int k = 0; k < instance.prizeids.Length; k++)
									{
										if (instance.prizeids[k] == caller.entity.animstate && instance.flagvar[instance.prizeflags[k]] == 2)
										{
											instance.flagvar[instance.prizeflags[k]] = 3;
											break;
										}
									}
								}
								else
								{
									instance.flagvar[instance.prizeflags[commandargs[1] == "var" ? System.Convert.ToInt32(commandargs[2]) : System.Convert.ToInt32(commandargs[1])]] = 3;
								}

								break;
							}
					
							case Commands.Fadeletter:
							{
								noletterfade = !noletterfade;
								break;
							}

							case Commands.Kinematicplayer:
							{
								// "temp" makes the player kinematic and appends the reverting
								// command to the end of the text, so the player switches back when
								// parsing reaches it. Any other value sets the state directly.
								if (commandargs[1] == "temp")
								{
									player.entity.rigid.isKinematic = true;
									text = text + "|kinematicplayer,false|";
								} 
								else
								{
									player.entity.rigid.isKinematic = System.Convert.ToBoolean(commandargs[1]);
								}
								break;
							}

							case Commands.Removefollower:
							{
								// No argument clears every extra follower; otherwise one id is
								// removed.
								if (commandargs.Length == 1)
								{
									instance.extrafollowers = new List<int>();
								}
								else
								{
									instance.extrafollowers.Remove(System.Convert.ToInt32(commandargs[1]));
								}

								break;
							}

							case Commands.Follow:
							// Follow is Addfollower with "this" and "true": the caller joins and
							// the party is moved.
							commandargs = new string[]{string.Empty, "this", "true"};
							goto case Commands.Addfollower;

							case Commands.Addfollower:
							{
								// "this" adds the caller. With "true", the box is hidden and
								// PartyMover runs until EventControl.temproutine becomes null.
								// Other forms add an id, or with "var" the value of
								// flagvar[args[2]], to extrafollowers.
								if (commandargs[1] == "this")
								{
									if (caller != null)
									{
										AddFollower(caller.entity);
									}

									if (commandargs.Length > 2 && commandargs[2] == "true")
									{
										containerholder.GetComponent<DialogueAnim>().shrink = true;
										EventControl.temproutine = instance.StartCoroutine(events.PartyMover());

										while (EventControl.temproutine != null)
										{
											yield return null;
										}
									
										containerholder.GetComponent<DialogueAnim>().shrink = false;
									}
								}
								else
								{
									if (commandargs[1] == "var")
									{
										instance.extrafollowers.Add(instance.flagvar[System.Convert.ToInt32(commandargs[2])]);
									}
									else 
									{
										instance.extrafollowers.Add(System.Convert.ToInt32(commandargs[1]));
									}
								}

								break;
							}

							case Commands.Dropshadow:
							{
								// No argument removes the shadow, one argument gives an equal x
								// and y offset, and two give x and y separately;
								// |dropshadow,0.1,-0.1| gives (0.1, -0.1).
								if (commandargs.Length == 1)
								{
									shadow = null;
								}
								else if (commandargs.Length == 2)
								{
									shadow = Vector2.one * (float)System.Convert.ToDouble(commandargs[1]);
								}
								else
								{
									shadow = new Vector2((float)System.Convert.ToDouble(commandargs[1]), (float)System.Convert.ToDouble(commandargs[2]));
								}
								break;
							}

							case Commands.Stars:
							{
								// Draws the given number of star sprites at the pen on layer 5.
								// Each star advances x by its half width minus punctuationdelay.
								// They are scaled (0.5, 0.5, 0.5) outside battle and (0.5, 0.25,
								// 1) during one.
								int stars = System.Convert.ToInt32(commandargs[1]);

								for (int k = 0; k < stars; k++)
								{
									SpriteRenderer star = new GameObject().AddComponent<SpriteRenderer>();
									star.sprite = guisprites[(int)GUISprites.SpiralStar];
									star.transform.parent = textholder.transform;
									star.transform.localScale = (battle != null ? new Vector3(0.5f, 0.25f, 1) : (Vector3.one / 2f));
									star.transform.localEulerAngles = Vector3.zero;
									star.color = Color.white;
									star.gameObject.layer = 5;
									star.sortingOrder = sort + k;
									star.transform.localPosition = new Vector3(xextra, linecount);
									xextra += star.sprite.bounds.extents.x - punctuationdelay;
								}

								break;
							}

							case Commands.Mothfly:
							{
								// Expands into Icon commands for sprite 146 and re-reads them.
								// While lettercount is below 2, |mothfly,2| becomes
								// "|icon,146,0.35|  |icon,146,0.35| "; later on the page, no
								// spaces are added.
								int max = commandargs.Length > 1 ? System.Convert.ToInt32(commandargs[1]) : 1;
								string icons = string.Empty;
								float iconsize = commandargs.Length > 2 ? (float)System.Convert.ToDouble(commandargs[2]) : 0.35f;

								for (int k = 0; k < max; k++)
								{
									string _text = icons;
									icons = _text + "|icon,146," + iconsize + "|";

									if (lettercount < 2)
									{
										if (k == 0)
										{
											icons = icons + "  ";
										}

										if (k == 1)
										{
											icons = icons + " ";
										}
									}
								}
										
								text = text.Replace("|" + commandtext + "|", icons);
								i = i - 1;
								keepindex = true;

								break;
							}

							case Commands.Icon:
							{
								// The arguments are sprite index, scale and an optional sort. The
								// sprite sits at the pen, shifted by half its pivot converted to
								// units; x then advances by its width, and BreakLine may wrap the
								// line.
								int spriteown = System.Convert.ToInt32(commandargs[1]);
								float iconscale = 1f;

								if (commandargs.Length > 2)
								{
									iconscale = (float)System.Convert.ToDouble(commandargs[2]);
								}

								SpriteRenderer newholder = NewUIObject(
									"icon" + spriteown, textholder.transform, new Vector3(xextra, linecount), new Vector3(size.x, size.y, 1) * iconscale,
									guisprites[spriteown], commandargs.Length > 3 ? System.Convert.ToInt32(commandargs[3]) : sort
									).GetComponent<SpriteRenderer>();
								newholder.transform.localPosition = new Vector3(xextra, linecount) + (Vector3)newholder.sprite.pivot / (newholder.sprite.pixelsPerUnit * 2);
									
								// Sprite 24 gets an extra fixed offset of (-0.1, -0.25).
								if (spriteown == 24)
								{
									newholder.transform.localPosition = newholder.transform.localPosition + new Vector3(-0.1f, -0.25f);
								}

								// Tagged like a letter and tracked so that Blank and Next destroy
								// it.
								newholder.gameObject.tag = "Letter";
								defaultletterholders.Add(newholder.gameObject);
								xextra += newholder.bounds.size.x;
							
								if (linebreak != null)
								{
									BreakLine(ref xextra, ref linecount, (float)linebreak, size);
								}

								FontEffects effects = newholder.gameObject.AddComponent<FontEffects>();
								effects.SetEffects(shaky, wavy, MakeRainbow, false, false, 0, i);

								if (spriteown == 146)
								{
									effects.rotate = true;
								}

								// In single-mesh mode, the command is replaced by a tab and
								// re-read, so the shared mesh gets a tab where the icon sits; the
								// icon stays drawn.
								if (noletters)
								{
									text = text.Replace("|" + commandtext + "|", "\t");
									i = i - 1;
									keepindex = true;
								}

								// In dialogue an icon counts as a letter: it bleeps and waits one
								// letter delay unless text is being skipped.
								if (dialogue)
								{
									lettercount += 1;
									SetTalk(true, true);

									if (speed > 0 && !instance.skiptext)
									{
										PlayBleep (sound, bleeppitch, bleepvolume, i);
										yield return new WaitForSeconds(speed);
									} 
								}

								break;
							}

							case Commands.Checksum:
							{
								// Jumps like Goto to dialogue args[4] when the first two values,
								// summed, exceed the third. All three values go through
								// GetValueFromString.
								if (GetValueFromString(commandargs[1]) + GetValueFromString(commandargs[2]) > GetValueFromString(commandargs[3]))
								{
									commandargs = new string[]{string.Empty, commandargs[4]};
									goto case Commands.Goto;
								}
								break;
							}
					
							case Commands.Emoticon:
							{
								// Resolves the name relative to the caller, then shows emoticon
								// args[2] with args[3].
								GetEntity(caller, commandargs[1]).Emoticon(System.Convert.ToInt32(commandargs[2]), System.Convert.ToInt32(commandargs[3]));
								break;
							}

							case Commands.Tab:
							{
								if (letter != null)
								{
									// Sets the tab size on the single shared mesh; it has no
									// effect when no shared mesh exists yet.
									letter.tabSize = (float)System.Convert.ToDouble(commandargs[1]);
								}

								break;
							}
					
							case Commands.Exp:
							case Commands.Level:
							{
								int amm = 0;
								bool set = false;

								// "add" and "sub" change the current value by a number, or by
								// flagvar[N] when written "varN"; anything else sets the value.
								// Exp is clamped to 0..neededexp - 1 and level to 1..99, so level
								// 98 plus 5 gives 99.
								if (commandargs[1] == "add")
								{
									if (commandargs[2].Contains("var"))
									{
										amm = instance.flagvar[System.Convert.ToInt32(commandargs[2].Replace("var", string.Empty))];
									}
									else
									{
										amm = System.Convert.ToInt32(commandargs[2]);
									}
								}
								else if (commandargs[1] == "sub")
								{
									if (commandargs[2].Contains("var"))
									{
										amm = -instance.flagvar[System.Convert.ToInt32(commandargs[2].Replace("var", string.Empty))];
									}
									else
									{
										amm = -System.Convert.ToInt32(commandargs[2]);
									}
								}
								else
								{
									set = true;

									if (commandargs[1].Contains("var"))
									{
										amm = instance.flagvar[System.Convert.ToInt32(commandargs[1].Replace("var", string.Empty))];
									}
									else
									{
										amm = System.Convert.ToInt32(commandargs[1]);
									}
								}


								if (set)
								{
									if (command == Commands.Exp)
									{
										instance.partyexp = Mathf.Clamp(amm, 0, instance.neededexp - 1);
									}
									else
									{
										instance.partylevel = Mathf.Clamp(amm, 1, 99);
									}
								}
								else
								{
									if (command == Commands.Exp)
									{
										instance.partyexp = Mathf.Clamp(instance.partyexp + amm, 0, instance.neededexp - 1);
									}
									else
									{
										instance.partylevel = Mathf.Clamp(instance.partylevel + amm, 1, 99);
									}
								}

								break;
							}

							case Commands.Font:
							{
								// Switches the font for the following letters. A third argument
								// sets nofontlock to whether that argument equals "lock".
								fonttype = System.Convert.ToInt32(commandargs[1]);

								if (commandargs.Length > 2)
								{
									nofontlock = commandargs[2] == "lock";
								}

								break;
							}
					
							case Commands.Breakflag:
							{
								// When the flag is false, the final confirmation wait is skipped;
								// the remaining text still runs.
								if (!instance.flags[System.Convert.ToInt32(commandargs[1])])
								{
									exitonly = true;
								}

								break;
							}

							case Commands.Openpause:
							{
								// Opens the given pause window when a pause menu exists, and marks
								// the text to close without waiting.
								if (pausemenu != null)
								{
									pausemenu.ChangeWindow(System.Convert.ToInt32(commandargs[1]));
								}
							
								exitonly = true;
								break;
							}
					
							case Commands.Exitgame:
							{
								// From a pause menu opened on the main screen, the application
								// quits. Otherwise music fades, a transition plays, and scene 0
								// loads after one second.
								if (pausemenu != null && pausemenu.calledfrommain)
								{
									Application.Quit();
								}
								else
								{
									FadeMusic(punctuationdelay);
									PlayTransition(0, 0, 0.1f);
									yield return new WaitForSeconds(1f);
									UnityEngine.SceneManagement.SceneManager.LoadScene(0);
								}

								exitonly = true;
								break;
							}

							case Commands.Bleep:
							{
								// With one argument, "@name" copies a named entity's bleep id and
								// pitch, while a number n reads endata[n + 1], so |bleep,4| uses
								// endata[5]. The clip itself is loaded after the branch from the
								// resulting id.
								if (commandargs.Length == 2)
								{
									if (commandargs[1][0] == '@')
									{
										EntityControl getentity = GetEntity(commandargs[1].Replace("@", string.Empty));
										commandargs[1] = getentity.dialoguebleepid.ToString();
										bleeppitch = getentity.bleeppitch;
									}
									else
									{
										int enemyid = System.Convert.ToInt32(commandargs[1]) + 1;
										commandargs[1] = endata[enemyid].bleepid.ToString();
										bleeppitch = endata[enemyid].bleeppitch;
									}
								}
								else
								{
									// With a pitch argument, commandargs[1] is used directly as the
									// bleep id.
									bleeppitch = (float)System.Convert.ToDouble(commandargs[2]);
									
									if (commandargs.Length > 3)
									{
										bleepvolume = (float)System.Convert.ToDouble(commandargs[3]);
									}
								}
								
								sound = Resources.Load<AudioClip>("Audio/Sounds/Dialogue/Dialogue" + commandargs[1]);
								break;
							}
					
							case Commands.Discovery:
							{
								// "all" sets every entry of librarystuff. Otherwise entry id of
								// row 0 is recorded through UpdateJounal, but only if it is not
								// set yet.
								if (commandargs[1] == "all")
								{
									for(int k = 0; k < instance.librarystuff.GetLength(0); k++)
									{
										for(int p = 0; p < instance.librarystuff.GetLength(1); p++)
										{
											instance.librarystuff[k, p] = true;
										}
									}
								}
								else
								{
									int id = System.Convert.ToInt32(commandargs[1]);

									if (!instance.librarystuff[0, id])
									{
										UpdateJounal(Library.Discovery, id);
									}
								}
								
								break;
							}
					
							case Commands.Hidespeed:
							{
								// Sets the box's shrinkspeed, the same as Boxspeed.
								containerholder.GetComponent<DialogueAnim>().shrinkspeed = (float)System.Convert.ToDouble(commandargs[1]);
								break;
							}
					
							case Commands.Jump:
							{
								EntityControl entity = null;

								// With a caller, the name is resolved relative to it; otherwise
								// args[1] must be a numeric id. An optional second argument is
								// passed to Jump.
								if (caller != null)
								{
									entity = GetEntity(commandargs[1], caller.entity);
								}
								else
								{
									entity = GetEntity(System.Convert.ToInt32(commandargs[1]));
								}
								
								if (commandargs.Length == 2)
								{
									entity.Jump();
								}
								else
								{
									entity.Jump((float)System.Convert.ToDouble(commandargs[2]));
								}

								break;
							}

							case Commands.Setvar:
							{
								// "add" and "sub" take an index and an amount, or "var" and a
								// source index, so |setvar,sub,3,var,7| does flagvar[3] -=
								// flagvar[7]. The plain form |setvar,i,v| assigns.
								if(commandargs[1] == "add" || commandargs[1] == "sub")
								{
									instance.flagvar[System.Convert.ToInt32(commandargs[2])] += (commandargs[3] =="var" ? instance.flagvar[System.Convert.ToInt32(commandargs[4])] : System.Convert.ToInt32(commandargs[3])) * (commandargs[1]=="sub" ? -1 : 1);
								}
								else
								{
									instance.flagvar[System.Convert.ToInt32(commandargs[1])] = System.Convert.ToInt32(commandargs[2]);
								}

								break;
							}
					
							case Commands.Teleportparty:
							{
								// With no arguments, TeleportFollowers uses its defaults.
								// Otherwise it gets a distance and a TPDir name, relative to the
								// caller.
								if (commandargs.Length == 1) 
								{
									TeleportFollowers();
								}
								else
								{
									TeleportFollowers(
										(float)System.Convert.ToDouble(commandargs[1]), 
										(TPDir)Enum.Parse(typeof(TPDir), commandargs[2], true),
										caller.transform
									);
								}
							
								break;
							}
					
							case Commands.Resetregion:
							{
								for(int k = 0; k < instance.regionalflags.Length; k++)
								{
									instance.regionalflags[k] = false;
								}

								break;
							}
						
							case Commands.Destroydescbox:
							{
								// Closes the caller's description window for callers that are not
								// shops or caravan badge sellers, or whenever args[1] is "1".
								if (caller != null && 
									(caller.interacttype != NPCControl.Interaction.CaravanBadge && 
									caller.interacttype != NPCControl.Interaction.Shop) ||
									(commandargs.Length > 1 && commandargs[1] == "1")){
									caller.DestroyDescWindow();
								}

								break;
							}

							case Commands.Giveitem:
							{
								// "all" adds every Items id to section 0 and ends the command
								// there.
								if (commandargs[1] == "all")
								{
									for(int k = 0; k < System.Enum.GetNames(typeof(Items)).Length; k++)
									{
										instance.items[0].Add(k);
									}
							
									break;
								}
								
								// The entity the tail points at before the pickup plays; its
								// originalid lets the first-badge text send the tail back to it.
								EntityControl defaultsteal = (instance.tailtarget != null ? instance.tailtarget.GetComponent<EntityControl>() : null);
								// The arguments are type, count or id (or "var" and a flagvar
								// index), a dialogue id to continue with after the pickup, and an
								// optional holder entity id. Type -1 is money, 0 and 1 are item
								// sections, 2 is badges, and 3 updates flagvar[14] and
								// crystalbflags.
								int infotype = System.Convert.ToInt32(commandargs[1]);
								int number = 0;
								int price = 0;
								int action = -1;
							
								if (commandargs[2] == "var")
								{
									number = instance.flagvar[System.Convert.ToInt32(commandargs[3])];
									price = System.Convert.ToInt32(commandargs[4]);

									if (commandargs.Length > 5)
									{
										action = System.Convert.ToInt32(commandargs[5]);
									}
								}
								else
								{
									number = System.Convert.ToInt32(commandargs[2]);
									price = System.Convert.ToInt32(commandargs[3]);
							
									if (commandargs.Length > 4)
									{
										action = System.Convert.ToInt32(commandargs[4]);
									}
								}
							
								instance.flagstring[1] = menutext[125];
								
								// For badges, when flags[681] is set, any id other than 11 is
								// replaced by the result of GetRandomMedal.
								if (infotype == 2 && instance.flags[681] && number != 11)
								{
									number = GetRandomMedal();
								}

								// Non-shop callers open a description window for types 0 to 2.
								// Type 1 with id 110 is the exception while insideid is not -1.
								if (infotype < 3 && infotype > -1 && caller != null && 
								(caller.interacttype != NPCControl.Interaction.CaravanBadge && 
								caller.interacttype != NPCControl.Interaction.Shop)){
								
									if (!(infotype == 1 && instance.insideid != -1 && number == 110))
									{
										caller.CreateDescWindow(infotype == 2 ? 2 : 0, number);
									}
								}
							
								// A full section 0 ends the command here: nothing is added, and
								// the text continues after it.
								if ((infotype == 0 && 
									instance.items[0].ToArray().Length + 1 > instance.maxitems) &&
									infotype == 0)
								{
									break;
								}
							
								// The box hides while the pickup plays. The three sprites are the
								// item above the holder, a faux message box, and that box's
								// cursor.
								DialogueAnim diag = containerholder.GetComponent<DialogueAnim>();
								diag.shrink = true;
								SpriteRenderer[] itemgetsprites = new SpriteRenderer[3];
								Sprite itemsprite = null;

								if (infotype == 3)
								{
									itemsprite = guisprites[(int)GUISprites.CBIcon];
								}
								else if (infotype > -1)
								{
									itemsprite = GetItemSprite(infotype == 2, number);
								}
								else if (number > 1)
								{
									itemsprite = itemsprites[0, 7];
								}
								else
								{
									itemsprite = itemsprites[0, 6];
								}

								// The holder is GetEntity(action). Its velocity is zeroed, and the
								// item sprite floats 2.75 units above it on layer 14.
								EntityControl itemholder = GetEntity(action);
								itemholder.rigid.velocity = Vector3.zero;
								itemgetsprites[0] = NewSpriteObject(
									"tempitem", itemholder.transform.position + new Vector3(0, 2.75f, -0.1f), 
									instance.globalcamdir.eulerAngles, null,
									itemsprite, spritemat);
								itemgetsprites[1] = NewUIObject(
									"fauxmessage", GUICamera.transform, new Vector3(0, 3f, 10), Vector3.one,
									Resources.LoadAll<Sprite>("Sprites/GUI/textbox")[3]).GetComponent<SpriteRenderer>();
								itemgetsprites[0].gameObject.layer = 14;
								SpriteRenderer back = NewSpriteObject("back", new Vector3(0, 0, 0.2f), Vector3.zero, itemgetsprites[0].transform, guisprites[85], itemgetsprites[0].material);
								back.transform.localScale = Vector3.zero;
								back.gameObject.AddComponent<DialogueAnim>();
								back.gameObject.layer = 14;

								// The backdrop is tinted by type: (0, lineheight, lineheight) for
								// type 0, (1, spacing, 0.4) for type 1, and orange otherwise.
								if (infotype == 0)
								{
									back.material.color = new Color(0, lineheight, lineheight);
								}
								else if(infotype == 1)
								{
									back.material.color = new Color(1, spacing, 0.4f);
								}
								else
								{
									back.material.color = new Color(1, 0.5f, 0);
								}

								// Message 106 is used for items. Money switches to message 110 and
								// is then treated as type 0 for the pickup sound.
								int textnumber = 106;
							
								if (infotype > -1)
								{
									instance.showmoney = 0;
									instance.moneyt = instance.money;
								}
							
								// For money, the amount is added and clamped to 0..999 (990 + 25
								// gives 999), the counter is shown, and the amount is stored in
								// flagvar[0] for the message.
								if (infotype == -1)
								{
									instance.showmoney = 1;
									instance.money = Mathf.Clamp(instance.money + number, 0, 999);
									instance.flagvar[0] = number;
									textnumber = 110;
									infotype = 0;
								}
								else if (infotype < 2)
								{
									// flagstring[0] and flagstring[1] receive the entry's fields 0
									// and 3 for the message, and the id is added to its section.
									instance.flagstring[0] = itemdata[0, number, 0];
									instance.flagstring[1] = itemdata[0, number, 3];
									instance.items[infotype].Add(number);
								}
								else if (infotype == 2)
								{
									instance.flagstring[0] = GetBadgeName(number);
									instance.flagstring[1] = badgedata[number, 6];
									instance.badges.Add(new int[] { number, -2 });
								}
								else if (infotype == 3)
								{
									instance.flagvar[14]++;
									instance.flagstring[0] = menutext[112];
									instance.crystalbflags[number] = true;
								}
							
								// A nested non-dialogue SetText draws the pickup message, centred,
								// in the faux box.
								instance.StartCoroutine(SetText(
									"|sort,1||center||halfline|" + menutext[textnumber], 
									Vector3.zero, itemgetsprites[1].transform));

								// The holder's animation is forced to state 4 during the pickup
								// and reset to 0 afterwards.
								itemholder.overrideanim = true;
								itemholder.animstate = 4;
								PlaySound("ItemGet" + infotype);
								yield return new WaitForSeconds(0.45f);

								itemgetsprites[2] = NewUIObject(
									"fauxcursor", itemgetsprites[1].transform, new Vector3(6f, -2f), Vector3.one,
									cursorsprite[0], 20).GetComponent<SpriteRenderer>();
								itemgetsprites[2].gameObject.AddComponent<SpriteBounce>().SetUp(0.1f, 7f);
								itemgetsprites[2].transform.localEulerAngles = new Vector3(0, 0, -90);
								// Waits for confirmation through the shared waitinput flag,
								// starting one frame after the cursor appears.
								instance.waitinput = true;
								yield return null;

								while (true)
								{
									if (instance.waitinput)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}
							
								for (int k = 0; k < itemgetsprites.Length; k++)
								{
									Destroy(itemgetsprites[k].gameObject);
								}
								
								diag.shrink = false;
								instance.waitinput = false;
								instance.skiptext = false;
								itemholder.overrideanim = false;
								itemholder.animstate = 0;
								string text_to_add = string.Empty;
								
								// Before flags[31] is set, a badge pickup inserts
								// commondialogue[31] in box style 4, sets the flag, and then
								// returns the tail to the entity saved above.
								if (!instance.flags[31] && infotype == 2)
								{
									text_to_add = "|tail,null||destroydescbox||blank||boxstyle,4|" + commondialogue[31] + "|flag,31,true||break||gettail," + defaultsteal.originalid + "||boxstyle,0|";
								}

								// Replaces the whole text with the follow-up dialogue and restarts
								// at index 0.
								text = OrganizeLines (text_to_add + "|destroydescbox||blank|" + GetDialogueText(price), 
															(float)linebreak, size.x, fonttype);
								keepindex = true;
								i = -1;
							
								break;
							}
					
							case Commands.Lockmovement:
							{
								// Freezes X and Z movement and rotation. oldconstraint is written
								// back on close, outside events.
								player.entity.rigid.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ | 
																  RigidbodyConstraints.FreezeRotation;
								break;
							}
					
							case Commands.Backbox:
							{
								// Created once per call, at 40% opacity in text colour args[1]
								// (white by default) and two sort steps behind the text. Each new
								// letter resizes it.
								if (backbox == null)
								{
									backbox = NewUIObject(
										"backbox", textholder.transform, Vector3.zero, Vector3.one,
										guisprites[(int)GUISprites.BoostBoard], sort - 2
									).GetComponent<SpriteRenderer>();

									Color col = Color.white;

									if (commandargs.Length > 1)
									{
										col = instance.textcolors[System.Convert.ToInt32(commandargs[1])];
									}

									backbox.color = new Color(col.r, col.g, col.b, 0.4f);
								}

								break;
							}

							case Commands.Lock:
							{
								instance.message = true;
								instance.minipause = true;
								break;
							}

							case Commands.Removemaplimits:
							{
								// With no argument, false is passed to RemoveLimit here and to
								// RestoreLimit in Resetmaplimits.
								if (commandargs.Length == 1)
								{
									map.RemoveLimit(false);
								}
								else
								{
									map.RemoveLimit(System.Convert.ToBoolean(commandargs[1]));
								}

								break;
							}
					
							case Commands.Resetmaplimits:
							{
								if (commandargs.Length == 1)
								{
									map.RestoreLimit(false);
								}
								else
								{
									map.RestoreLimit(System.Convert.ToBoolean(commandargs[1]));
								}						
								break;
							}
					
							case Commands.Resetcamera:
							{
								ResetCamera();
								break;
							}

							case Commands.Shoppool:
							{
								// "reset" clears every badge shop, or only shop args[2]; otherwise
								// badge args[2] is added to shop args[1]. Either number may be
								// written "varN" to read flagvar[N] instead.
								if (commandargs[1] == "reset")
								{
									if (commandargs.Length == 2)
									{
										for (int k = 0; k < instance.badgeshops.Length; k++)
										{
											instance.badgeshops[k] = new List<int>();
										}
									}
									else
									{
										instance.badgeshops[commandargs[2].Contains("var") ? instance.flagvar[System.Convert.ToInt32(commandargs[2].Replace("var", string.Empty))] : System.Convert.ToInt32(commandargs[2])] = new List<int>(); 
									}
								}
								else
								{
									instance.badgeshops[
										commandargs[1].Contains("var") ? instance.flagvar[System.Convert.ToInt32(commandargs[1].Replace("var", string.Empty))] : System.Convert.ToInt32(commandargs[1])].Add(
										commandargs[2].Contains("var") ? instance.flagvar[System.Convert.ToInt32(commandargs[2].Replace("var", string.Empty))] : System.Convert.ToInt32(commandargs[2]));
								}

								break;
							}
						
							case Commands.Optiontovar:
							{
								// Stores the last chosen prompt option in flagvar[args[1]], or in
								// flagvar[0] when there is no argument.
								instance.flagvar[commandargs.Length == 1 ? 0 : System.Convert.ToInt32(commandargs[1])] = instance.option;
								break;
							}
						
							case Commands.Next:
							{
								// Ends skipping and waits until waitinput is cleared elsewhere.
								instance.waitinput = true;
								instance.skiptext = false;
								noskip = false;

								if (instance.tailtarget != null)
								{
									// The speaker's talking flag is cleared while waiting.
									instance.tailtarget.GetComponent<EntityControl>().talking = false;
								}

								while (true)
								{
									if (instance.waitinput)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}	

								// One extra frame passes after input before the page is recorded.
								yield return null;
								
								// Only a new page is recorded. When currentdialogue equals the
								// page count and no backtrack is running, the wrapped tempdiag is
								// pushed and tempdiag restarts with the size prefix.
								if (currentdialogue == diagstring.Count && !backtracking)
								{
									currentdialogue++;
									diagstring.Add(OrganizeLines(tempdiag, (float)linebreak, size.x, fonttype));
									tempdiag = ("|size," + (size.x) + "," + (size.y) + "|").ToString ();
								}

								// While currentdialogue stays below the page count, this page's
								// icons and buttons are destroyed each frame and the method waits;
								// it continues once the count is reached again.
								while (true)
								{
									if (currentdialogue < diagstring.Count)
									{
										if (defaultletterholders != null && defaultletterholders.Count > 0)
										{
											for (int k = 0; k < defaultletterholders.Count; k++)
											{
												if (defaultletterholders.ToArray()[k] != null)
												{
													Destroy(defaultletterholders.ToArray()[k].gameObject);
												}
											}
										}

										yield return null;
									}
									else
									{
										break;
									}
								}

								yield return null;
								backtracking = false;
								// Falls through to Blank, which clears the page for the following
								// text.
								goto case Commands.Blank;
							}

							case Commands.Chapterintro:
							{
								// ChapterName runs as a coroutine stored in chaptername. This
								// polls until chaptername is null, then restores message and
								// minipause.
								bool savedmessage = instance.message;
								bool savedminipause = instance.minipause;
								chaptername = instance.StartCoroutine(ChapterName(System.Convert.ToInt32(commandargs[1])));
								
								while (true)
								{
									if (chaptername != null)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}

								instance.message = savedmessage;
								instance.minipause = savedminipause;
								break;
							}
					
							case Commands.Break:
							{
								// Like Next, but without recording or clearing the page: it waits
								// for confirmation and continues on the same page.
								instance.waitinput = true;
								instance.skiptext = false;
								noskip = false;

								if (instance.tailtarget != null)
								{
									instance.tailtarget.GetComponent<EntityControl>().talking = false;
								}
							
								while (true)
								{
									if (instance.waitinput)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}
								break;
							}

							case Commands.Cancelaction:
							{
								if (player != null)
								{
									player.CancelAction();
								}

								break;
							}

							case Commands.Backline:
							{
								xextra = 0;
								// Moves the pen up one line. The factor comes from args[2], not
								// args[1], and defaults to 1.
								linecount += lineheight * size.y * (commandargs.Length > 2 ? (float)System.Convert.ToDouble(commandargs[2]) : 1);

								if (dialogue)
								{
									if (!backtracking)
									{
										tempdiag = (tempdiag + "|" + commandtext + "|").ToString ();
									}
								}

								break;
							}

							case Commands.Line:
							{
								// |line| drops one full line and |line,0.5| half a line. Halfline
								// and Quarterline jump here with 0.5 and 0.25, and Pauseline,
								// Shopline, Unpauseline and Libraryline jump here only when their
								// condition holds.
								float newlinefactor = 1;

								if (commandargs.Length > 1)
								{
									newlinefactor = (float)System.Convert.ToDouble(commandargs[1]);
								}

								xextra = 0;
								linecount -= lineheight * size.y * newlinefactor;

								if (!noletters)
								{
									if (dialogue)
									{
										if (!backtracking)
										{
											tempdiag = (tempdiag + "|" + commandtext + "|").ToString ();
										}
									}
								}
								else
								{
									// In single-mesh mode, the shared mesh and its shadow are
									// released so that the next characters start a new mesh on the
									// new line.
									letter = null;
									lettershadow = null;
								}

								break;
							}

							case Commands.Pauseline:
							{
								// Breaks the line only while a pause window with windowid below 3
								// is open.
								if (pausemenu != null && pausemenu.windowid < 3)
								{
									goto case Commands.Line;
								}
								
								break;
							}

							case Commands.Shopline:
							{
								// Breaks the line when FreePlayer is true, or when an item list is
								// open with no pause menu.
								if (FreePlayer() || (instance.itemlist != null && pausemenu == null))
								{
									goto case Commands.Line;
								}
								
								break;
							}
						
							case Commands.Unpauseline:
							{
								if (pausemenu == null)
								{
									goto case Commands.Line;
								}
								
								break;
							}

							case Commands.Mapsize:
							{
								// Mapsize, Librarysize, Unpausesize and Questsize apply Size only
								// in the window or quest board state that each one tests.
								if (pausemenu != null && pausemenu.windowid == 6)
								{
									goto case Commands.Size;
								}
								break;
							}

							case Commands.Librarysize:
							{
								if (pausemenu != null && pausemenu.windowid == 3)
								{
									goto case Commands.Size;
								}
								break;
							}

							case Commands.Unpausesize:
							{
								if (pausemenu == null && instance.questboardobj == null)
								{
									goto case Commands.Size;
								}
								break;
							}
						
							case Commands.Questsize:
							{
								if (instance.questboardobj != null)
								{
									goto case Commands.Size;
								}
								break;
							}

							case Commands.Questbreak:
							{
								// When the presence of questboardobj matches the argument (true by
								// default), i jumps to the end of text, so parsing stops after
								// this command.
								if (instance.questboardobj != null == (commandargs.Length == 1 || System.Convert.ToBoolean(commandargs[1])))
								{
									i = text.Length;
								}

								break;
							}

							case Commands.Libraryline:
							{
								if (pausemenu != null && pausemenu.windowid == 3)
								{
									goto case Commands.Line;
								}
								break;
							}

							case Commands.Halfline:
							{
								commandargs= new string[]{string.Empty, "0.5"};
								goto case Commands.Line;
							}

							case Commands.Quarterline:
							{
								commandargs= new string[]{string.Empty, "0.25"};
								goto case Commands.Line;
							}

							case Commands.Blank:
							{
								// Clears the page: text colour back to 0, every letter mesh passed
								// to DisableLetter, pen, counters and width reset, and icons and
								// buttons destroyed; then one frame passes.
								color = 0;
								TextMesh[] removelist = textholder.GetComponentsInChildren<TextMesh>();

								for (int k = 0; k < removelist.Length; k++)
								{
									DisableLetter(removelist[k]);
								}
															
								linecount = 0;
								xextra = 0;
								lettercount = 0;
								textwidth = 0;
								ResetDiag();

								GameObject[] listtodestroy = defaultletterholders.ToArray();
								
								for (int k = 0; k < listtodestroy.Length; k++)
								{
									Destroy(listtodestroy[k]);
								}
								defaultletterholders = new List<GameObject>();
								yield return null;

								// |blank,target| then retargets the tail by running Tail with the
								// same arguments.
								if (commandargs.Length > 1)
								{
									goto case Commands.Tail;
								}

								break;
							}

							case Commands.Center:
							{
								// Toggles centring. Any argument also resets linecount and moves
								// the holder back to its origin.
								center = !center;

								if(commandargs.Length > 1)
								{
									linecount = 0;

									if (position.magnitude > 0.1f)
									{
										textholder.transform.localPosition = position;
									}
									else
									{
										textholder.transform.localPosition = new Vector3(-5.5f, 0.9f);
									}
								}
								break;
							}
						
							case Commands.Stopskip:
							{
								instance.skiptext = false;
								break;
							}

							case Commands.Noskip:
							{
								instance.skiptext = false;
								// noskip forces letter and button delays even while skipping,
								// until Next or Break resets it.
								noskip = true;
								break;
							}

							case Commands.End:
							{
								// Skips the closing wait; an item caller also plays its death.
								exitonly = true;

								if (caller != null && caller.objecttype == NPCControl.ObjectTypes.Item) 
								{
									caller.StartCoroutine(caller.entity.Death());
								}

								break;
							}

							case Commands.Hide:
							{
								if (containerholder != null && containerholder.GetComponent<DialogueAnim>() != null)
								{
									containerholder.GetComponent<DialogueAnim>().shrink = !containerholder.GetComponent<DialogueAnim>().shrink;
								}

								break;
							}
					
							case Commands.Faketail:
							{
								if (containerholder != null && containerholder.GetComponent<DialogueAnim>() != null)
								{
									// Collapses and reopens the box, waiting punctuationdelay
									// after each step.
									DialogueAnim _anim = containerholder.GetComponent<DialogueAnim>();
									_anim.shrink = true;
									yield return new WaitForSeconds(punctuationdelay);
									_anim.shrink = false;
									yield return new WaitForSeconds(punctuationdelay);
								}

								break;
							}
					
							case Commands.Rainbow:
							{
								// Also updates the current shared mesh in single-mesh mode.
								// Per-letter meshes pick up the flag as they are created.
								MakeRainbow = !MakeRainbow;

								if (letter != null)
								{
									FontEffects effects = letter.GetComponent<FontEffects>();

									if (effects == null)
									{
										effects = letter.gameObject.AddComponent<FontEffects>();
									}
									
									effects.SetEffects(false, false, MakeRainbow, false, false, 0, 0);
								}

								break;
							}

							case Commands.Shaky:
							{
								// Shaky, Wavy and Glitchy are read when each following letter is
								// created; letters already drawn keep their effects.
								shaky = !shaky;
								break;
							}
					
							case Commands.Wavy:
							{
								wavy = !wavy;
								break;
							}
					
							case Commands.Glitchy:
							{
								MakeGlitch = !MakeGlitch;
								break;
							}

							case Commands.Overfollower:
							{
								// With an argument, sets the override. Without one, stops forced
								// movement for every party member from index 1 and flips the
								// override.
								if (commandargs.Length > 1)
								{
									instance.overridefollower = System.Convert.ToBoolean(commandargs[1]);								
								}
								else
								{
									for (int k = 1; k < instance.playerdata.Length; k++)
									{
										instance.playerdata [k].entity.StopForceMove();
									}
									instance.overridefollower = !instance.overridefollower;
								}

								break;
							}

							case Commands.Choicewave:
							{
								// Attaches a PromptAnim to this text with choice index args[1];
								// any second argument passes true.
								textholder.AddComponent<PromptAnim>().SetUp(System.Convert.ToInt32(commandargs[1]), (commandargs.Length > 2));
								break;
							}

							case Commands.Spd:
							case Commands.Speed:
							{
								// -1 restores 0.02. Any other value becomes the delay in seconds,
								// with 0 meaning instant.
								float spd = (float)System.Convert.ToDouble(commandargs[1]);
								
								if (spd == -1)
								{
									speed = 0.0200f;
								}
								else
								{
									speed =	spd;
								}

								break;
							}

							case Commands.Color:
							{
								// Also recolours the single shared mesh immediately.
								color = System.Convert.ToInt32(commandargs[1]);
							
								if (letter != null)
								{
									letter.GetComponent<MeshRenderer>().material.color = instance.textcolors[color];
								}

								break;
							}
					
							case Commands.Anim:
							{
								// Skipped while a pause menu is open. The animation is a number or
								// an Animations name, and the target is "this" (the tail),
								// "parent", "party", or a name resolved against the caller.
								if (pausemenu == null)
								{
									int animations = 0;

									if (char.IsNumber(commandargs[2][0]))
									{
										animations = System.Convert.ToInt32(commandargs[2]);
									}
									else
									{
										animations = (int)Enum.Parse(typeof(Animations), commandargs[2]);
									}

									EntityControl[] entity = null;

									if (commandargs[1] == "this")
									{
										entity = new EntityControl[1] { instance.tailtarget.GetComponent<EntityControl>() };
									}
									else if (commandargs[1] == "parent")
									{
										entity = new EntityControl[1] { parent.GetComponent<EntityControl>() };
									}
									else if (commandargs[1] == "party")
									{
										entity = GetPartyEntities();
									}
									else if (caller != null)
									{
										entity = new EntityControl[1] {GetEntity(commandargs[1], caller.entity)};
									}
									else					
									{
										entity = new EntityControl[1] {GetEntity(commandargs[1])};
									}

									if (entity != null)
									{
										for (int k = 0; k < entity.Length; k++)
										{
											entity [k].changedstate = true;
											entity [k].animstate = animations;
										}
									}

									yield return null;
								}

								break;
							}

							case Commands.Questprompt:
							{
								questprompt = true;

								break;
							}

							case Commands.Copyvar:
							{
								// Writes the literal args[1] into flagvar[args[2]].
								instance.flagvar[System.Convert.ToInt32(commandargs[2])] = System.Convert.ToInt32(commandargs[1]);
								break;
							}

							case Commands.Addvar:
							{
								// Adds a value to flagvar[args[1]]. A third argument of "-"
								// subtracts, "*" multiplies and "/" divides; with flagvar[4] at
								// 10, |addvar,4,3,*| gives 30. Dividing by 0 throws.
								int num = GetValueFromString(commandargs[2]);
								bool set = false;

								if (commandargs.Length > 3)
								{
									switch (commandargs[3])
									{
										case "-":
										num *= -1;
										break;

										case "*":
										set = true;
										instance.flagvar[System.Convert.ToInt32(commandargs[1])] *= num;
										break;

										case "/":
										set = true;
										instance.flagvar[System.Convert.ToInt32(commandargs[1])] /= num;
										break;
									}
								}

								if (!set)
								{
									instance.flagvar[System.Convert.ToInt32(commandargs[1])] += num;
								}

								
								break;
							}

							case Commands.Scorecheck:
							{
								// Behind a fade, the camera moves to y 70, where a scoreboard is
								// built with FXAA enabled and render texture 2. The earlier FXAA
								// state is put back afterwards.
								FadeIn();
								yield return EventControl.sec;
								map.RemoveLimit(true);
								SetCameraInstant(new Vector3(0, 70));
								bool oldfxaa = MainCamera.GetComponent<FXAA>().enabled;
								MainCamera.GetComponent<FXAA>().enabled = true;
								SetRenderTexture(2);
								Transform scoreboard = NewSolidColor("score", Color.Lerp(Color.white, Color.black, 0.75f), 0.01f, new Vector3(0, 70, 3), new Vector2(0.5f, 0.5f)).transform;
								instance.StartCoroutine(SetText(FlappyBee.args + menutext[237], 1, null, false, true, new Vector3(0, 4.8f), Vector3.one, Vector3.one * 2f, scoreboard, null));
								Transform presskey = new GameObject().transform;
								presskey.parent = scoreboard;
								FadeOut();
								yield return EventControl.sec;
								float textline = 2;

								// Two rows are drawn: labels menutext[210] and menutext[211], and
								// scores flagvar[28] and flagvar[29] padded to five digits. Each
								// row sits 1.65 units lower than the previous one.
								for (int k = 0; k < 2; k++)
								{
									instance.StartCoroutine(SetText(FlappyBee.args + "|center|" + menutext[210 + k], 1, null, false, true, new Vector3(-7, textline, -3), Vector3.one, new Vector2(1.5f, 2), scoreboard, null));
									yield return EventControl.halfsec;
									instance.StartCoroutine(SetText(FlappyBee.args + "|center|" + instance.flagvar[28 + k].ToString().PadLeft(5, '0'), 1, null, false, true, new Vector3(4, textline, -3), Vector3.one, Vector3.one * 2f, scoreboard, null));
									yield return EventControl.halfsec;
									textline -= 1.65f;
								}

								instance.StartCoroutine(SetText(FlappyBee.args + menutext[238], 1, null, false, true, new Vector3(0, 0, -3), Vector3.one, new Vector2(1.5f, 2), presskey, null));
								yield return EventControl.halfsec;

								// The press-key text blinks by jumping between y -2 and y 999 with
								// the sign of sin(10t), until GetKey(4) or GetKey(5) is true.
								while (!GetKey(4) && !GetKey(5))
								{
									presskey.localPosition = new Vector3(0, Mathf.Sin(Time.time * 10) > 0 ? -2 : 999);
									yield return null;
								}

								presskey.position = new Vector3(0, 999);
								FadeIn();
								yield return EventControl.sec;
								SetRenderTexture(0);
								MainCamera.GetComponent<FXAA>().enabled = oldfxaa;
								Destroy(scoreboard.gameObject);
								map.RestoreLimit(true);
								ResetCamera(true);
								yield return null;
								FadeOut();
								yield return EventControl.sec;
								break;
							}
					
							case Commands.DungeonGame:
							case Commands.BeeGame:
							case Commands.PartyGame:
							{
								// The box hides, the screen fades, and the camera limits widen to
								// ±999 while the game object sits at y 70. The current music name
								// and fog colour are kept for restoring.
								containerholder.GetComponent<DialogueAnim>().shrink = true;
								Color temp = RenderSettings.fogColor;

								FadeIn();

								string temp2 = MainManager.music[0].clip.name;
								yield return new WaitForSeconds(1);

								Vector3[] oldlimits = new Vector3[] { map.camlimitneg, map.camlimitpos };
								map.camlimitneg = Vector3.one * -999;
								map.camlimitpos = Vector3.one * 999;
								Transform minigameobj = null;

								if (command == Commands.DungeonGame)
								{
									// flagvar[6] records which game was started. PartyGame builds
									// nothing, so minigameobj stays null and the next use throws.
									minigameobj = new GameObject().AddComponent<MazeGame>().transform;
									instance.flagvar[6] = 1;
								}
								else if (command == Commands.BeeGame)
								{
									minigameobj = new GameObject().AddComponent<FlappyBee>().transform;
									instance.flagvar[6] = 0;
								}

								minigameobj.position = new Vector3(0, 70);
								instance.camspeed = 1f;
								yield return null;
								instance.camspeed = 0.1f;
								yield return null;
							
								// Waits until the minigame object is destroyed, then restores the
								// limits, camera, fog, music and box.
								while (true)
								{
									if (minigameobj != null)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}

								map.camlimitneg = oldlimits[0];
								map.camlimitpos = oldlimits[1];
								ResetCamera(true);
								RenderSettings.fogEndDistance = map.fogend;
								RenderSettings.fogColor = temp;	
								ChangeMusic(temp2);
								FadeOut();
								yield return EventControl.sec;

								instance.skiptext = false;
								containerholder.GetComponent<DialogueAnim>().shrink = false;

								// Re-fetches the blinker from the box when instance.blinker is
								// null.
								if (instance.blinker == null)
								{
									instance.blinker = containerholder.transform.GetChild(1).GetComponent<SpriteRenderer>();
								}
								break;
							}

							case Commands.Cardbattle:
							{
								CardGame card = MainCamera.gameObject.AddComponent<CardGame>();
								Transform savedtexttail = instance.texttail;
								//Get entity whos deck will be used as the enemies deck
								int enemydeck = commandargs.Length == 1 || commandargs[1] == "this" ? caller.entity.originalid + 1 : System.Convert.ToInt32(commandargs[1]);
								//Get a extra deck to be used in the battle
								int[] extradeck = null;

								// The extra deck is "@n" for CardGame.pdecks[n], or ids joined by
								// '@', so "3@5@9" gives {3, 5, 9}. The enemy deck defaults to the
								// caller's originalid + 1.
								if (commandargs.Length > 3)
								{
									if (commandargs[3][0] == '@')
									{
										extradeck = CardGame.pdecks[System.Convert.ToInt32(commandargs[3].Replace("@", string.Empty))];
									}
									else
									{
										List <int> list = new List<int>();
										string[] deckinfo = commandargs[3].Split(new char[] { '@' });

										for (int k = 0; k < deckinfo.Length; k++)
										{
											list.Add(System.Convert.ToInt32(deckinfo[k]));
										}

										extradeck = list.ToArray();
									}
								}
							
								int cardreward = commandargs.Length > 2 ? System.Convert.ToInt32(commandargs[2]) : -1;

								//Start deck game
								card.StartCoroutine(card.StartCard(enemydeck, cardreward, extradeck));
								// Hides the box and polls instance.cardgame until it is null, then
								// restores message, the tail and the box.
								containerholder.GetComponent<DialogueAnim>().shrink = true;
								instance.message = false;
								yield return new WaitForSeconds(1);

								while (instance.cardgame != null)
								{
									yield return null;
								}
							
								instance.message = true;
								instance.texttail = savedtexttail;
								containerholder.GetComponent<DialogueAnim>().shrink = false;

								if (instance.blinker == null)
								{
									instance.blinker = containerholder.transform.GetChild(1).GetComponent<SpriteRenderer>();
								}
								break;
							}
						
							case Commands.Prompt:
							{
								// "yesno" is rewritten into a two-option map prompt labelled with
								// menutext[5] and menutext[6]. The next two arguments are the
								// dialogue ids for each answer.
								if (commandargs[1] == "yesno")
								{
									commandtext = "prompt,map,0.5,2," + commandargs[2] + "," + commandargs[3] + ",@" + menutext[5] + ",@" + menutext[6];
									commandargs = commandtext.Split(new char[] { ',' });
								}

								float extraboxsize = 0;
								float nolettersize = 0;
								// Argument layout: [1] kind; [2] ';'-separated size hints, where
								// "$n" offsets the box height and "xn" sets a minimum width; [3]
								// option count n; [4..3+n] target ids; [4+n..3+2n] labels; last,
								// the cancel option. Hints starting with any other character are
								// ignored.
								string[] data = commandargs[2].Split(new char[] { ';' });
							
								for (int k = 0; k < data.Length; k++)
								{
									switch (data[k][0])
									{
										case '$':
										extraboxsize += (float)System.Convert.ToDouble(data[k].Replace("$", string.Empty));
										break;

										case 'x':
										nolettersize += (float)System.Convert.ToDouble(data[k].Replace("x", string.Empty));
										break;
									}
								}

								instance.prompt = true;
								instance.numberprompt = false;
								instance.option = 0;
								instance.maxoptions = System.Convert.ToInt32(commandargs[3]);
							
								float promptsize = 0;
								string[] choices = new string[instance.maxoptions];
								bool cardgame = (commandargs[1] == "card");
								excludetravelcommands = (commandargs[1] == "main" || commandargs[1] == "menu");
								
								for (int k = 0; k < instance.maxoptions; k++)
								{
									// A label starting with '@' is literal text, with '}' standing
									// for ',' and '{' for '|'. "card" prompts read carddiag, and
									// all others call GetText by id.
									if (commandargs[4 + instance.maxoptions + k][0] == '@')
									{
										choices[k] = commandargs[4 + instance.maxoptions + k].Remove(0, 1).Replace("}", ",").Replace("{", "|");
									}
									else if (cardgame)
									{
										choices[k] = instance.cardgame.carddiag[System.Convert.ToInt32(commandargs[4 + instance.maxoptions + k])];
									}
									else
									{
										choices[k] = GetText(excludetravelcommands, System.Convert.ToInt32(commandargs[4 + instance.maxoptions + k]));
									}

									float checksize = GetTextLenght(choices[k], fonttype);
								
									if (checksize > promptsize)
									{
										promptsize = checksize;
									}
								}

								// "none" or "-1" disables cancel, "$k" cancels to option k, and
								// anything else cancels to the last option. A yesno prompt ends in
								// its "no" label, so it cancels to option 1.
								if (commandargs[commandargs.Length - 1] == "none" || commandargs[commandargs.Length - 1] == "-1")
								{
									listcancel = -1;
								}
								else if (commandargs[commandargs.Length - 1][0] == '$')
								{
									listcancel = System.Convert.ToInt32(commandargs[commandargs.Length - 1].Replace("$", string.Empty));
								}
								else
								{
									listcancel = instance.maxoptions - 1;
								}

								// Width comes from the longest label: a measured length of 5 gives
								// 5 / 2.5 + 0.1 = 2.1, so the box width is 2.1 * 2.1 + 0.75 ≈ 5.16
								// (at least 2) and its height is 0.5 + n. The box sits at -0.6n,
								// raised 0.65 for 5 options and 1 for 6.
								promptsize /= 2.5f;
								promptsize += 0.1f;

								if (nolettersize > promptsize)
								{
									promptsize = nolettersize;
								}

								instance.promptbox = Create9Box(
									new Vector3(0, (-0.6f * (instance.maxoptions)) + 
										(instance.maxoptions == 5 ? 0.65f : instance.maxoptions == 6 ? 1 : 0) + extraboxsize, 10), 
									new Vector2(Mathf.Clamp((promptsize * 2.1f) + 0.75f, 2, Mathf.Infinity), 0.5f + (float)instance.maxoptions), 0, -5, 
									containerholder == null ? Color.white : containerholder.GetComponent<SpriteRenderer>().color, true
								);

								// The first label's y is 0.25 + 0.5(n - 2), so 0.25 for two
								// options, with each following label 1 lower.
								float textpos = 0.25f + (0.5f * (instance.maxoptions - 2));

								// Outside battle, prompts with more than three options are raised
								// by 0.1 per option.
								if ((instance.maxoptions > 3) && battle == null)
								{
									instance.promptbox.localPosition += new Vector3(instance.promptbox.localPosition.x, 0.1f * instance.maxoptions);
								}

								instance.promptpointers = new int[instance.maxoptions];
								CreateCursor(instance.promptbox);
								
								for (int k = 0; k < instance.maxoptions; k++)
								{
									instance.StartCoroutine(SetText(
										choices[k] + "|choicewave," + k + "|", 0, null, false, false,
										new Vector3(-promptsize - 0.1f, textpos), Vector3.zero, new Vector3(0.85f, 0.85f, 1), instance.promptbox, null));
									
									// promptpointers[k] holds option k's dialogue id. The loop
									// step after this character uses it once promptpick is set.
									instance.promptpointers[k] = System.Convert.ToInt32(System.Convert.ToInt32(commandargs[4 + k]));
									textpos -= 1;
								}

								instance.cursor.transform.localPosition = new Vector3(instance.promptbox.GetChild(1).localPosition.x - 0.25f, 
									instance.promptbox.GetChild(1).localPosition.y + 0.25f, 10);
								
								break;
							}
	
							case Commands.LetterPrompt:
							{
								// Stores the whole command text in flagstring[2], sets flagvar[5]
								// to -1, hides the box, and opens the letter prompt in the box
								// colour.
								instance.inputcooldown = 5;
								instance.flagstring[2] = commandtext;
								instance.flagvar[5] = -1;
								containerholder.GetComponent<DialogueAnim>().shrink = true;
								CreateLetterPrompt(-1, containerholder.GetComponent<SpriteRenderer>().color);
								break;
							}

							case Commands.NumberPrompt:
							{
								instance.letterprompt = -1;
								instance.inputcooldown = 5;

								// A value of -555 in flagvar[0] is reset to 0 before the number
								// prompt opens.
								if (instance.flagvar[0] == -555)
								{
									instance.flagvar[0] = 0;
								}

								instance.prompt = true;
								instance.flagvar[5] = -1;
								instance.numberprompt = true;
								instance.flagstring[0] = string.Empty;
								instance.option = 0;
								// The arguments are list type, the value for flagvar[10], the
								// redirect id and the cancel id.
								instance.maxoptions = 11;
								instance.promptbox = Create9Box(new Vector3(0, -1.2f, 10), new Vector2(7, 3), 0, -3, 
									containerholder == null ? Color.white : containerholder.GetComponent<SpriteRenderer>().color, true);
								listtype = System.Convert.ToInt32(commandargs[1]);
								instance.flagvar[10] = System.Convert.ToInt32(commandargs[2]);
								listredirect = System.Convert.ToInt32(commandargs[3]);
								listcancel = System.Convert.ToInt32(commandargs[4]);
								instance.npromptholder = new GameObject("number holder").transform;
								instance.npromptholder.transform.parent = instance.promptbox.transform;
								instance.npromptholder.transform.localPosition = new Vector3(0, 0.5f, 0.05f);
								instance.npromptholder.transform.localEulerAngles = Vector3.zero;
								instance.npromptholder.transform.localScale = Vector3.one;
							
								// Twelve entries are drawn. Digits 0 to 9 go across the first row,
								// from x -2.25 to 2.25 in steps of 0.5. The second row, 0.75
								// lower, holds menutext[42] at x -1.5 and menutext[74] at x 1.5.
								float digitx = -2.25f;
								float digity = -0.25f;

								for (int k = 0; k < instance.maxoptions + 1; k++)
								{
									string set = (k + "|choicewave," + k + ",true|").ToString();

									if (k == 10) {set = (menutext[42] + "|choicewave," + k + "|").ToString();}
									else if (k == 11) {set = (menutext[74] + "|choicewave," + k + "|").ToString();}
								
									instance.StartCoroutine(SetText(
										"|center|" + set, 0, null, false, false,
										new Vector3(digitx, digity), Vector3.zero, new Vector3(0.85f, 0.85f, 1), instance.promptbox, null));
										digitx += 0.5f;

									if (k == 9)
									{
										digity -= 0.75f;
										digitx = -1.5f;
									}
									else if (k > 9)
									{
										digitx = 1.5f;
									}
								}
							
								instance.RefreshNumberPrompt();
								break;
							}

							case Commands.Sort:
							{
								// Also applies the new order to the single shared mesh.
								sort = System.Convert.ToInt32(commandargs[1]);

								if (letter != null)
								{
									letter.GetComponent<MeshRenderer>().sortingOrder = sort;
								}

								break;
							}

							case Commands.Save:
							{
								// Saves with the caller's first vector. The text is then replaced
								// by menutext[8] on success or menutext[9] otherwise, and parsing
								// restarts.
								if (Save(caller.vectordata[0]))
								{
									PlaySound("AtkSuccess", -1, 1, 0.6f);
									text = OrganizeLines ("|blank|" + menutext[8] + "|stopskip|", (float)linebreak, size.x, fonttype);
								}
								else
								{
									text = OrganizeLines ("|blank|" + menutext[9] + "|stopskip|", (float)linebreak, size.x, fonttype);
								}

								i = -1;
								keepindex = true;
								break;
							}

							case Commands.Parent:
							{
								// Later commands use the npcdata of entity args[1] as the caller.
								caller = GetEntity(System.Convert.ToInt32(commandargs[1])).npcdata;
								break;
							}

							case Commands.Tail:
							case Commands.Tailextra:
							case Commands.Gettail:
							{
								if (testmode)
								{
									break;
								}

								// Calls ResetDiag(false), then the old speaker stops talking.
								ResetDiag(false);
								Transform oldtail = instance.tailtarget;

								if (instance.tailtarget != null)
								{
									instance.tailtarget.GetComponent<EntityControl>().talking = false;
								}

								// "instant" as the second argument skips the collapse and reopen.
								bool instanttail = commandargs.Length > 2 && commandargs[2] == "instant";
								EntityControl newtail = null;

								if (commandargs[1] == "caller" && caller != null)
								{
									newtail = caller.entity;
								}
								else if (commandargs[1] == "parent" && parent != null)
								{
									newtail = parent.GetComponent<EntityControl>();
								}
								else if (commandargs[1] != "null")
								{
									// Gettail ids up to 2 for which HasPlayer is true map to
									// GetEntity(-(4 + id)), so id 1 gives -5. Other ids take the
									// first scene entity with that originalid.
									if (command == Commands.Gettail)
									{
										int tailid = System.Convert.ToInt32(commandargs[1]);

										if (tailid <= 2 && HasPlayer(tailid))
										{
											newtail = GetEntity(-(4 + tailid));
										}
										else
										{
											EntityControl[] entities = FindObjectsOfType<EntityControl>();

											for (int k = 0; k < entities.Length; k++)
											{
												if (entities[k].originalid == tailid)
												{
													newtail = entities[k];
													break;
												}
											}
										}
									}
									else if (command == Commands.Tailextra && map != null)
									{
										// Tailextra indexes map.tempfollowers directly.
										newtail = map.tempfollowers.ToArray()[System.Convert.ToInt32(commandargs[1])];
									}
									else if (caller != null)
									{
										newtail = GetEntity(commandargs[1], caller.entity);
									}
									else
									{
										newtail = GetEntity(commandargs[1]);
									}
								}
								else
								{
									// "null" removes the tail.
									instance.tailtarget = null;
								}

								// The box collapses for 0.035 s, unless the change is instant or
								// the speaker is unchanged.
								if (!instanttail && (newtail == null || newtail.transform != oldtail))
								{
									containerholder.GetComponent<DialogueAnim>().shrink = true;
									yield return new WaitForSeconds(0.035f);
								}

								if (newtail != null)
								{
									instance.tailtarget = newtail.transform;
								}

								yield return null;

								// The bleep follows the new speaker; with no speaker, letters get
								// a null clip.
								if (newtail != null)
								{
									sound = Resources.Load<AudioClip>("Audio/Sounds/Dialogue/Dialogue" + newtail.dialoguebleepid);
									bleeppitch = newtail.bleeppitch;
								}
								else
								{
									sound = null;
								}

								yield return null;

								if (!instanttail)
								{
									containerholder.GetComponent<DialogueAnim>().shrink = false;

									// A third argument that is not "instant" is then applied
									// through Anim, which reads args[1] as the target and args[2]
									// as the animation.
									if (commandargs.Length == 3)
									{
										goto case Commands.Anim;
									}
								}

								break;
							}

							case Commands.Flag:
							{
								// Four arguments read the flag index from flagvar:
								// |flag,var,7,true| sets flags[flagvar[7]]. Mapflag uses the same
								// layout.
								if (commandargs.Length > 3)
								{
									instance.flags[instance.flagvar[System.Convert.ToInt32(commandargs[2])]] = System.Convert.ToBoolean(commandargs[3]);
								}
								else
								{
									instance.flags[System.Convert.ToInt32(commandargs[1])] = System.Convert.ToBoolean(commandargs[2]);
								}
								break;
							}

							case Commands.Mapflag:
							{
								if (commandargs.Length > 3)
								{
									map.mapflags[instance.flagvar[System.Convert.ToInt32(commandargs[2])]] = System.Convert.ToBoolean(commandargs[3]);
								}
								else
								{
									map.mapflags[System.Convert.ToInt32(commandargs[1])] = System.Convert.ToBoolean(commandargs[2]);
								}
								break;
							}

							case Commands.Regionalflag:
							{
								instance.regionalflags[System.Convert.ToInt32(commandargs[1])] = System.Convert.ToBoolean(commandargs[2]);
								break;
							}

							case Commands.Checkmoney:
							{
								int num = 0;
								int textindex = 2;

								// The "var" form reads the amount from flagvar[args[2]] and the
								// dialogue id from args[3]. When money is below the amount, the
								// text jumps to that dialogue.
								if (commandargs[1].Contains("var"))
								{
									num = instance.flagvar[System.Convert.ToInt32(commandargs[2])];
									textindex = 3;
								}
								else
								{
									num = System.Convert.ToInt32(commandargs[1]);
								}
								
								if (instance.money < num)
								{
									text = "|blank|" + OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[textindex])), (float)linebreak, size.x, fonttype);
									i = -1;
									keepindex = true;
								}

								break;
							}

							case Commands.Checkinvqtd:
							{
								// "full" jumps when section 0 has reached maxitems or section 2
								// has reached maxstorage. Otherwise it jumps when the section
								// holds at most args[2] entries.
								if (commandargs[2] == "full")
								{
									int section = System.Convert.ToInt32(commandargs[1]);

									if ((section == 0 && 
										instance.items[section].ToArray().Length >= instance.maxitems) ||
										(section == 2 &&
										instance.items[section].ToArray().Length >= instance.maxstorage))
									{
										text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[3])), (float)linebreak, size.x, fonttype);
										i = -1;
										keepindex = true;
									}
								}
								else if (commandargs[2] != "full" && instance.items[System.Convert.ToInt32(commandargs[1])].ToArray().Length <= System.Convert.ToInt32(commandargs[2]))
								{
									text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[3])), (float)linebreak, size.x, fonttype);
									i = -1;
									keepindex = true;
								}

								break;
							}
					
							case Commands.Additemtoss:
							{
								int numberammount = 0;
								int sectionitem = System.Convert.ToInt32(commandargs[1]);

								if (commandargs[2].Contains("var"))
								{
									numberammount = instance.flagvar[System.Convert.ToInt32(commandargs[3])];
								}
								else
								{
									numberammount = System.Convert.ToInt32(commandargs[2]);
								}

								// With room (section 0 below maxitems, or any other section), the
								// entry is added (section 2 as a badge, section 3 adds nothing)
								// and the text ends through End.
								if ((sectionitem == 0 && instance.items[0].ToArray().Length + 1 <= instance.maxitems) || 
									(sectionitem != 0))
								{

									if (sectionitem != 2 && sectionitem != 3)
									{
										instance.items[sectionitem].Add(numberammount);
									}
									else
									{
										if (sectionitem == 2)
										{
											instance.badges.Add(new int[]{numberammount, -2});
										}
									}

									if (caller != null)
									{
										caller.DestroyDescWindow();
									}

									goto case Commands.End;

								}
								else
								{
									// Without room, the caller's hit flag is cleared, its optional
									// toss event is queued in eventtoss, and the text becomes a
									// pick-item list. That list's redirect -2 and cancel -3 are
									// handled after it closes.
									if (caller != null)
									{
										caller.hit = false;
										caller.DestroyDescWindow();
										
										if (caller.data.Length > 1 && caller.data[1] > -1)
										{
											eventtoss = caller.data[1];
										}
									}

									text = "|blank||boxstyle,4||spd,0|" + menutext[3] + "|pickitem,0,1,true,false,-2,-3,5|";
						
									instance.blinker.enabled = false;
									i = -1;
									keepindex = true;

									break;
								}
							}

							case Commands.Additem:
							{
								int numberammount = 0;

								if (commandargs[2].Contains("var"))
								{
									numberammount = instance.flagvar[System.Convert.ToInt32(commandargs[3])];
								}
								else
								{
									numberammount = System.Convert.ToInt32(commandargs[2]);
								}

								instance.items[System.Convert.ToInt32(commandargs[1])].Add(numberammount);
								break;
							}
					
							case Commands.Money:
							{
								if (commandargs[1] == "var")
								{
									// "var,-,n" subtracts flagvar[n], "var,n" adds it, and a plain
									// number is added as is. The total is clamped to 0..999.
									if(commandargs[2][0] == '-')
									{
										instance.money -= instance.flagvar[System.Convert.ToInt32(commandargs[3])];
									}
									else
									{
										instance.money += instance.flagvar[System.Convert.ToInt32(commandargs[2])];
									}
								}
								else
								{
									instance.money += System.Convert.ToInt32(commandargs[1]);
								}
								instance.money = Mathf.Clamp(instance.money, 0, 999);

								break;
							}

							case Commands.Heal:
							{
								// "tp" heals TP only, for the party order. Otherwise a full heal
								// runs, and any argument also zeroes hudcooldown.
								if (commandargs.Length > 1 && commandargs[1] == "tp")
								{
									Heal(new Healing[] { Healing.TPOnly }, instance.partyorder, true, true);
								}
								else
								{
									Heal();
									
									if (commandargs.Length > 1)
									{
										instance.hudcooldown = 0;
									}
								}

								break;
							}

							case Commands.Termacadecheck:
							{
								// Jumps to args[2] when both high scores are beaten and to args[1]
								// when only one is; otherwise parsing continues.
								if (instance.flagvar[28] > mkhs && instance.flagvar[29] > beehs) { commandargs = new string[]{string.Empty, commandargs[2]}; goto case Commands.Goto; }
								else if (instance.flagvar[28] > mkhs || instance.flagvar[29] > beehs) {commandargs = new string[]{string.Empty, commandargs[1]}; goto case Commands.Goto; }
							
								break;
							}
					
							case Commands.Caravanmedal:
							{	
								// Jumps to args[1], without clearing the page, when
								// PrizeBadges(true) has more than one entry.
								if (PrizeBadges(true).Length > 1)
								{
									commandargs = new string[] { string.Empty, commandargs[1], "keep" };
									goto case Commands.Goto;
								}
								else
								{
									break;
								}
							}
					
							case Commands.Goto:
							{
								// "random" picks one id from args[2] onward. Random.Range with int
								// bounds excludes the upper bound, so each listed id can be
								// chosen.
								if (commandargs[1] == "random")
								{
									text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[UnityEngine.Random.Range(2, commandargs.Length)])), (float)linebreak, size.x, fonttype);

									if (currentdialogue == diagstring.Count && !backtracking)
									{
										currentdialogue++;
										diagstring.Add(OrganizeLines(tempdiag, (float)linebreak, size.x, fonttype));
										tempdiag = ("|size," + (size.x) + "," + (size.y) + "|").ToString ();
									}
								}
								else
								{
									// Extra arguments are appended after the new dialogue as
									// commands. A sole "keep" drops the leading blank, so the new
									// text continues on the current page.
									string nextextra = string.Empty;

									if (commandargs.Length > 2)
									{
										for (int k = 2; k < commandargs.Length; k++)
										{
											nextextra = nextextra + "|" + commandargs[k] + "|";
										}
									}

									string nextextratext = nextextra == "|keep|" ? string.Empty : "|blank|";
									text = nextextratext + OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[1])) + nextextra, (float)linebreak, size.x, fonttype);

									// The page being left is recorded, as in Next.
									if (currentdialogue == diagstring.Count && !backtracking)
									{
										currentdialogue++;
										diagstring.Add(OrganizeLines(tempdiag, (float)linebreak, size.x, fonttype));
										tempdiag = ("|size," + (size.x) + "," + (size.y) + "|").ToString ();
									}
								}
								
								// The new text gets global commands and parsing restarts at index
								// 0.
								GlobalCommand(ref text);
								i = -1;
								keepindex = true;
								break;
							}

							case Commands.String:
							case Commands.Sstring:
							case Commands.Menu:
							case Commands.Call:
							{
								string newstring = string.Empty;

								// Inline substitution: Call inserts dialogue text, Menu a menu
								// string, and String and Sstring a flagstring. Every identical
								// copy of the command is replaced, and "true" re-wraps the whole
								// text.
								if (command == Commands.Call)
								{
									newstring = GetDialogueText(System.Convert.ToInt32(commandargs[1]));
								}
								else if (command == Commands.Menu)
								{
									newstring = menutext[System.Convert.ToInt32(commandargs[1])];
								}
								else
								{
									newstring = instance.flagstring[System.Convert.ToInt32(commandargs[1])];
								}

								newstring = newstring.Replace("\r\n", "\n");
								text = text.Replace("|" + commandtext + "|", newstring);

								if (commandargs.Length > 2 && commandargs[2] == "true")
								{
									text = OrganizeLines(text, (float)linebreak, size.x, fonttype);
								}

								i = i - 1;
								keepindex = true;
								break;
							}

							case Commands.Anstring:
							{
								// Inserts itemdata[0, id, 3], or badgedata[id, 6] when the type is
								// not 0. "varN" reads the id from flagvar[N].
								int itemid = commandargs[1].Contains("var") ? instance.flagvar[System.Convert.ToInt32(commandargs[1].Replace("var", string.Empty))] : System.Convert.ToInt32(commandargs[1]);
								int itemtype = commandargs.Length > 2 ? System.Convert.ToInt32(commandargs[2]) : 0;
								text = text.Replace("|" + commandtext + "|", itemtype == 0 ? itemdata[0, itemid, 3] : badgedata[itemid, 6]);
								i = i - 1;
								keepindex = true;
								break;
							}

							case Commands.Var:
							{
								// With one argument, inserts flagvar's value into the text. With
								// two, assigns GetValueFromString of the second argument.
								if (commandargs.Length == 2)
								{
									string value = instance.flagvar[System.Convert.ToInt32(commandargs[1])].ToString();
									text = text.Replace("|" + commandtext + "|", value);
									i = i - 1;
									keepindex = true;
								}
								else
								{
									instance.flagvar[System.Convert.ToInt32(commandargs[1])] = GetValueFromString(commandargs[2]);
								}
								break;
							}

							case Commands.Cberrytotal:
							case Commands.Medaltotal:
							{
								// Inserts CrystalBerryAmmount or the badge count.
								string total = command == Commands.Cberrytotal ? CrystalBerryAmmount().ToString() : instance.badges.Count.ToString();
								text = text.Replace("|" + commandtext + "|", total);
								i = i - 1;
								keepindex = true;
								break;
							}

							case Commands.Flagvalue:
							{
								string value = string.Empty;

								// Inserts "True" or "False". Three arguments read the flag index
								// from flagvar[args[2]].
								if (commandargs.Length > 2)
								{
									value = instance.flags[instance.flagvar[System.Convert.ToInt32(commandargs[2])]].ToString();
								}
								else
								{
									value = instance.flags[System.Convert.ToInt32(commandargs[1])].ToString();
								}

								text = text.Replace("|" + commandtext + "|", value);
								i = i - 1;
								keepindex = true;
								break;
							}

							case Commands.Currency:
							{
								string value = string.Empty;

								if (commandargs[1] == "var")
								{
									value = instance.flagvar[System.Convert.ToInt32(commandargs[2])].ToString();
								}
								else
								{
									value = commandargs[1];
								}

								// Adds a unit word: menutext[0] when the amount is exactly 1,
								// menutext[1] otherwise, so |currency,5| becomes "5 " followed by
								// menutext[1].
								value = value + " " + menutext[System.Convert.ToInt32(value) == 1 ? 0 : 1];
								text = text.Replace("|" + commandtext + "|", value);
								i = i - 1;
								keepindex = true;
								break;
							}

							case Commands.Kill:
							{
								EntityControl entity = GetEntity(commandargs[1], caller.entity);

								// Shop or caravan entities in animid 2 first reset their badge
								// shop. Then NPCs other than caravan badge sellers run
								// Death(true), and the player's npc list is cleared.
								if (entity.npcdata != null)
								{
									if (entity.npcdata.interacttype == NPCControl.Interaction.Shop || entity.npcdata.interacttype == NPCControl.Interaction.CaravanBadge)
									{
										if (entity.animid == 2)
										{
											if (entity.npcdata.interacttype == NPCControl.Interaction.CaravanBadge)
											{
												entity.npcdata.SetBadgeShop(true);
											}
											else
											{
												entity.npcdata.shopkeeper.SetBadgeShop(true);
											}
										}
									}
								}

								if (entity.npcdata != null && entity.npcdata.interacttype != NPCControl.Interaction.CaravanBadge)
								{
									entity.StartCoroutine(entity.Death(true));
								}

								if (player != null)
								{
									player.npc = new List<NPCControl>();
								}
								break;
							}

							case Commands.Position:
							{
								// Changes only the holder's y.
								textholder.transform.localPosition = new Vector3(textholder.transform.localPosition.x, (float)System.Convert.ToDouble(commandargs[1]), textholder.transform.localPosition.z);
								break;
							}

							case Commands.Boxstyle:
							{
								// "-1" hides the box sprite and removes the tail. Other values are
								// Animator state names.
								if (commandargs[1] == "-1")
								{
									containerholder.GetComponent<SpriteRenderer>().enabled = false;
									instance.tailtarget = null;
								}
								else if (containeranimator != null)
								{
									containeranimator.Play(commandargs[1]);
								}
								break;
							}

							case Commands.Boxspeed:
							{
								containerholder.GetComponent<DialogueAnim>().shrinkspeed = (float)System.Convert.ToDouble(commandargs[1]);
								break;
							}

							case Commands.Pickitem:
							{
								instance.inputcooldown = 5;

								// Four arguments are type, redirect and cancel, with store 0, five
								// entries and descriptions on. Longer forms give type, store,
								// description, sell, redirect, cancel and an optional amount. The
								// list is then awaited after this character.
								if (commandargs.Length == 4)
								{
									storeid = 0;
									listtype = System.Convert.ToInt32(commandargs[1]);
									listammount = 5;
									listcancel = System.Convert.ToInt32(commandargs[3]);
									listredirect = System.Convert.ToInt32(commandargs[2]);
									listdesc = true;
									listsell = false;
								}
								else
								{
									storeid = System.Convert.ToInt32(commandargs[2]);
									listcancel = System.Convert.ToInt32(commandargs[6]);
									listredirect = System.Convert.ToInt32(commandargs[5]);

									if (commandargs.Length < 8)
									{
										listammount = 5;
									}
									else
									{
										listammount = System.Convert.ToInt32(commandargs[7]);
									}

									listtype = System.Convert.ToInt32(commandargs[1]);
									listdesc = System.Convert.ToBoolean(commandargs[3]);
									listsell = System.Convert.ToBoolean(commandargs[4]);
								}

								ShowItemList(listtype, defaultlistpos, listdesc, listsell);
								break;
							}

							case Commands.Clonestring:
							{
								instance.flagstring[System.Convert.ToInt32(commandargs[2])] = instance.flagstring[System.Convert.ToInt32(commandargs[1])];
								break;
							}

							case Commands.Checkmapflag:
							{
								// Jumps to args[2], without a blank, when the map flag is set.
								if (map.mapflags[System.Convert.ToInt32(commandargs[1])])
								{
									text = OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[2])), (float)linebreak, size.x, fonttype);
									instance.skiptext = false;
									keepindex = true;
									i = -1;
								}
								break;
							}

							case Commands.Checkpos:
							{
								// Jumps to args[3] when the player's x, y or z is below args[2].
								// An unknown axis also counts as not passed.
								if (player != null)
								{
									bool passed = false;

									switch (commandargs[1])
									{
										case "x":
										passed = player.transform.position.x >= (float)System.Convert.ToDouble(commandargs[2]);
										break;

										case "y":
										passed = player.transform.position.y >= (float)System.Convert.ToDouble(commandargs[2]);
										break;

										case "z":
										passed = player.transform.position.z >= (float)System.Convert.ToDouble(commandargs[2]);
										break;
									}

									if (!passed)
									{
										text = OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[3])), (float)linebreak, size.x, fonttype);
										instance.skiptext = false;
										keepindex = true;
										i = -1;
									}
								}
								break;
							}

							case Commands.Checkminibubble:
							{
								// Jumps to args[1] when any MiniBubble exists in the scene.
								if (FindObjectsOfType<MiniBubble>().Length > 0)
								{
									text = OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[1])), (float)linebreak, size.x, fonttype);
									instance.skiptext = false;
									keepindex = true;
									i = -1;
								}
								break;
							}

							case Commands.Checkanim:
							{
								if (caller != null)
								{
									EntityControl entity = GetEntity(commandargs[1], caller.entity);
									// A leading '!' inverts the test: |checkanim,caller,!2,40|
									// jumps to 40 when the entity is not in state 2.
									bool negate = commandargs[2][0] == '!';
									int animid = System.Convert.ToInt32(commandargs[2].Replace("!", string.Empty));

									if (negate ? entity.animstate != animid : entity.animstate == animid)
									{
										text = OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[3])), (float)linebreak, size.x, fonttype);
										instance.skiptext = false;
										keepindex = true;
										i = -1;
									}
								}
								break;
							}

							case Commands.Checktrue:
							case Commands.Checkflag:
							case Commands.Battlewon:
							{
								// The "var" form jumps to args[4] when flagvar[args[2]] differs
								// from args[3].
								if (commandargs[1] == "var")
								{
									if (instance.flagvar[System.Convert.ToInt32(commandargs[2])] != System.Convert.ToInt32(commandargs[3]))
									{
										text = OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[4])), (float)linebreak, size.x, fonttype);
										instance.skiptext = false;
										keepindex = true;
										i = -1;
									}
								}
								else
								{
									// Ids joined by '@' are tested together with CheckAllBool. For
									// a single id, Checkflag jumps to args[2] when the flag is
									// false, Checktrue jumps when it is true, and Battlewon jumps
									// to args[1] when battleresult is false.
									bool allchecked = false;
									string[] flaglist = commandargs[1].Split(new char[] { '@' });

									if (flaglist.Length > 1)
									{
										bool[] flagstates = new bool[flaglist.Length];

										for (int k = 0; k < flaglist.Length; k++)
										{
											flagstates[k] = instance.flags[System.Convert.ToInt32(flaglist[k])];
										}

										allchecked = CheckAllBool(flagstates, command == Commands.Checktrue);
									}

									if (allchecked || (flaglist.Length == 1 && 
										((command == Commands.Battlewon && !battleresult) || 
										(command != Commands.Battlewon && instance.flags[System.Convert.ToInt32(commandargs[1])] == (command != Commands.Checkflag)))))
									{
										text = OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[command == Commands.Battlewon ? 1 : 2])), (float)linebreak, size.x, fonttype);
										instance.skiptext = false;
										keepindex = true;
										i = -1;
									}
								}
								break;
							}

							case Commands.Entityalive:
							{
								EntityControl entity = GetEntity(System.Convert.ToInt32(commandargs[1]));

								// Jumps when the entity exists and is active in the hierarchy.
								if (entity != null && entity.gameObject.activeInHierarchy)
								{
									text = OrganizeLines(GetDialogueText(System.Convert.ToInt32(commandargs[2])), (float)linebreak, size.x, fonttype);
									instance.skiptext = false;
									keepindex = true;
									i = -1;
								}
								break;
							}

							case Commands.Removeitemat:
							{
								// The index defaults to listoption when there is no second
								// argument or it is "opt".
								instance.items[IntFromString(commandargs[1])].RemoveAt(commandargs.Length == 2 || commandargs[2] == "opt" ? listoption : IntFromString(commandargs[2]));
								break;
							}

							case Commands.Removeitem:
							{
								// Section "3" removes the first badge with the given id (or the
								// flagvar value after "var"). Other sections remove one item
								// value.
								if (commandargs[1] == "3")
								{
									int[][] badgelist = instance.badges.ToArray();

									for (int k = 0; k < instance.badges.Count; k++)
									{
										if (badgelist[k][0] == (commandargs[2] == "var" ? instance.flagvar[System.Convert.ToInt32(commandargs[3])] : System.Convert.ToInt32(commandargs[2])))
										{
											instance.badges.RemoveAt(k);
											break;
										}
									}
								}
								else
								{
									int[] values = new int[commandargs.Length - 1];

									for (int k = 1; k < commandargs.Length; k++)
									{
										if (commandargs[k].Contains("var"))
										{
											values[k - 1] = instance.flagvar[System.Convert.ToInt32(commandargs[k + 1])];
										}
										else
										{
											values[k - 1] = System.Convert.ToInt32(commandargs[k]);
										}
									}

									instance.items[values[0]].Remove(values[1]);
								}
								break;
							}

							case Commands.Getstorage:
							{
								// Inserts the free storage count: maxstorage minus the size of
								// section 2.
								text = text.Replace("|" + commandtext + "|", (instance.maxstorage - instance.items[2].ToArray().Length).ToString());
								i = i - 1;
								keepindex = true;
								break;
							}

							case Commands.Button:
							{
								ButtonSprite control = new GameObject(commandtext).AddComponent<ButtonSprite>();
								int controltype = -1;
							
								if (commandargs.Length >= 3)
								{
									controltype = System.Convert.ToInt32(commandargs[2]);
								}

								string extratext = null;
								
								if (commandargs.Length >= 4)
								{
									extratext = commandargs[3];
								}
									
								int buton = System.Convert.ToInt32(commandargs[1]);
								float extraspace = 0.25f;
								bool longbutton = false;

								// Long button glyphs on non-console input take extra space. The
								// pen moves one lineheight, or two for long glyphs.
								if (controltype != 1 && !InputIOManager.InputIO.IsConsole && InputIOManager.InputIO.LongButton(buton))
								{
									extraspace += spacing;
									longbutton = true;
								}

								control.tridimentional = tridimensional;
								control.SetUp(buton, controltype, extratext, new Vector2(xextra + extraspace, linecount + (0.225f * size.y)), 
										new Vector3(size.x/2.2f, size.y/2.2f, 1), sort, null);

								if (!tridimensional)
								{
									control.gameObject.layer = 5;
								}
								control.transform.parent = textholder.transform;
								control.transform.localEulerAngles = Vector3.zero;
								defaultletterholders.Add(control.gameObject);
								xextra += lineheight;

								if (longbutton)
								{
									xextra += lineheight;
								}

								if (speed > 0 && !instance.skiptext || noskip)
								{
									yield return new WaitForSeconds(speed);
								}
	
								break;
							}

							case Commands.Movewait:
							{
								// Polls the entity's forcemove flag each frame until it clears.
								EntityControl entity = GetEntity(commandargs[1], (caller!= null ? caller.entity : null));

								while(true)
								{
									if (entity.forcemove)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}

								break;
							}

							case Commands.Move:
							case Commands.Moveahead:
							{
								EntityControl entity = GetEntity(caller, commandargs[1]);
								entity.backsprite = false;
								float stoppos = 0;

								// A "null" height makes the entity ignore y. Moveahead is
								// relative: |moveahead,caller,2,null,0| heads to the current
								// position plus (2, 0, 0). Speed, follow mode and animation are
								// optional.
								if (commandargs[3] != "null")
								{
									stoppos = (float)System.Convert.ToDouble(commandargs[3]);
								}
								else
								{
									entity.ignorey = true;
								}
							
								float movespeed = 1;
								int followmove = 1;
								int animaoverride = 0;
							
								if (commandargs.Length > 5)
								{
									movespeed = (float)System.Convert.ToDouble(commandargs[5]);
								}

								if (commandargs.Length > 6)
								{
									followmove = System.Convert.ToInt32(commandargs[6]);
								}

								if (commandargs.Length > 7)
								{
									animaoverride = System.Convert.ToInt32(commandargs[7]);
								}

								entity.MoveTowards(
									new Vector3(
										(float)System.Convert.ToDouble(commandargs[2]), 
										command == Commands.Move ? stoppos : 0,
										(float)System.Convert.ToDouble(commandargs[4])
									) + (command == Commands.Move ? Vector3.zero : entity.transform.position), 
									movespeed, followmove, animaoverride
								);

								break;
							}

							case Commands.Forcewait:
							case Commands.Fwait:
							{
								// Waits even while skipping and then cancels skip; it does nothing
								// while a pause menu is open.
								if (pausemenu == null)
								{
									yield return new WaitForSeconds((float)System.Convert.ToDouble(commandargs[1]));
									instance.skiptext = false;
								}

								break;
							}
					
							case Commands.Wait:
							{
								// Skipped while text is being skipped, unless this is bubble text.
								if (!instance.skiptext || minibubbleexit)
								{
									yield return new WaitForSeconds((float)System.Convert.ToDouble(commandargs[1]));
								}
								break;
							}

							case Commands.Face:
							{
								// "party" turns every playerdata entity toward entity args[2].
								// Otherwise args[1] is flipped to face args[2] by x, and "true"
								// makes args[2] face back.
								if (commandargs[1] == "party")
								{
									for (int k = 0; k < instance.playerdata.Length; k++)
									{
										if (caller != null)
										{
											instance.playerdata[k].entity.FaceTowards(GetEntity(caller, commandargs[2]).transform.position);
										}
										else
										{
											instance.playerdata[k].entity.FaceTowards(GetEntity(commandargs[2]).transform.position);
										}
									}
								}
								else
								{
									EntityControl maincall = null;
									EntityControl target = null;

									if (caller != null)
									{
										maincall = GetEntity(commandargs[1], caller.entity);
										target = GetEntity(commandargs[2], caller.entity);
									}
									else
									{
										maincall = GetEntity(commandargs[1]);
										target = GetEntity(commandargs[2]);
									}

									maincall.flip = target.transform.position.x > maincall.transform.position.x;

									if (commandargs.Length > 3 && commandargs[3] == "true")
									{
										target.FaceTowards(maincall.transform.position);
									}
								}
							
								break;
							}

							case Commands.Camangle:
							{
								MainManager.instance.camangleoffset = new Vector3((float)System.Convert.ToDouble(commandargs[1]), (float)System.Convert.ToDouble(commandargs[2]), (float)System.Convert.ToDouble(commandargs[3]));
								break;
							}

							case Commands.Camoffset:
							{
								MainManager.instance.camoffset = new Vector3((float)System.Convert.ToDouble(commandargs[1]), (float)System.Convert.ToDouble(commandargs[2]), (float)System.Convert.ToDouble(commandargs[3]));
								break;
							}

							case Commands.Camspeed:
							{
								float newspeed = (float)System.Convert.ToDouble(commandargs[1]);

								// Values of zero or less fall back to 0.1.
								if (newspeed > 0)
								{
									instance.camspeed = newspeed;
								}
								else
								{
									instance.camspeed = 0.1f;
								}

								break;
							}

							case Commands.Camtarget:
							{
								// Three coordinates set a fixed camera point, "null" clears both
								// targets, and a name follows that entity.
								if(commandargs.Length > 2)
								{
									MainManager.instance.camtarget = null;
									instance.camtargetpos = new Vector3((float)System.Convert.ToDouble(commandargs[1]), (float)System.Convert.ToDouble(commandargs[2]), (float)System.Convert.ToDouble(commandargs[3]));
								}
								else if(commandargs[1] == "null")
								{
									MainManager.instance.camtargetpos = null;
									MainManager.instance.camtarget = null;
								}
								else
								{
									MainManager.instance.camtargetpos = null;
									MainManager.instance.camtarget = GetEntity(commandargs[1], caller != null ? caller.entity : null).transform;
								}

								break;
							}
					
							case Commands.Savecamera:
							{
								// Savecamera passes true and Loadcamera false to
								// SaveCameraPosition.
								SaveCameraPosition(true);
								break;
							}
					
							case Commands.Loadcamera:
							{
								SaveCameraPosition(false);
								break;
							}

							case Commands.Flip:
							{
								if (commandargs[1] == "party")
								{
									bool? state = null;

									if (commandargs.Length > 2)
									{
										state = System.Convert.ToBoolean(commandargs[2]);
									}

									for (int k = 0; k < instance.playerdata.Length; k++)
									{
										if (state == null)
										{
											instance.playerdata[k].entity.flip = !instance.playerdata[k].entity.flip;
										}
										else
										{
											instance.playerdata[k].entity.flip = (bool)state;
										}
									}
								}
								else
								{
									EntityControl entity = null;

									if (caller != null)
									{
										entity = GetEntity(commandargs[1], caller.entity);
									}
									else
									{
										entity = GetEntity(commandargs[1]);
									}

									if (commandargs.Length == 2)
									{
										entity.flip = !entity.flip;
									}
									else
									{
										entity.flip = System.Convert.ToBoolean(commandargs[2]);
									}
								}

								break;
							}

							case Commands.Warp:
							case Commands.Transfer:
							{
								// Queues a map change for after close. "varN" reads the map from
								// flagvar[N]. Missing coordinates give (0, 0, 0).
								exitonly = true;

								if (commandargs[1].Contains("var"))
								{
									newmap = instance.flagvar[System.Convert.ToInt32(commandargs[1].Replace("var", string.Empty))];
								}
								else
								{
									newmap = System.Convert.ToInt32(commandargs[1]);
								}
							
								// Ids at or beyond the number of Maps names become 1.
								if(newmap >= System.Enum.GetNames(typeof(Maps)).Length)
								{
									newmap = 1;
								}
							
								if (commandargs.Length > 2)
								{
									tempteleport = new Vector3((float)System.Convert.ToDouble(commandargs[2]), (float)System.Convert.ToDouble(commandargs[3]), (float)System.Convert.ToDouble(commandargs[4]));							
								}
								else
								{
									tempteleport = Vector3.zero;
								}									
								break;
							}
					
							case Commands.Loadmap:
							{
								if (commandargs.Length == 1)
								{
									LoadMap();
								}
								else
								{
									LoadMap(System.Convert.ToInt32(commandargs[1]));
								}
						
								// One frame passes after the map loads.
								yield return null;
								break;
							}

							case Commands.Checkallquests:
							{
								// Jumps when boardquests[2] holds at least 60 entries.
								if (instance.boardquests[2].Count >= 60)
								{
									text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[1])), (float)linebreak, size.x, fonttype);
									i = -1;
									instance.skiptext = false;
									keepindex = true;
								}

								break;
							}

							case Commands.Checkvar:
							{
								// "atleast" jumps when the value is below the threshold and
								// "moreand" when it is at or above it; the threshold may be
								// "varN". The plain form jumps on equality: |checkvar,3,1,50| goes
								// to 50 when flagvar[3] is 1.
								if (commandargs[1] == "atleast")
								{
									if (instance.flagvar[System.Convert.ToInt32(commandargs[2])] < (commandargs[3].Contains("var") ? 
										instance.flagvar[System.Convert.ToInt32(commandargs[3].Replace("var", string.Empty))] : System.Convert.ToInt32(commandargs[3])))
									{
										text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[4])), (float)linebreak, size.x, fonttype);
										i = -1;
										instance.skiptext = false;
										keepindex = true;
									}
								}
								else if (commandargs[1] == "moreand")
								{

									if (instance.flagvar[System.Convert.ToInt32(commandargs[2])] >= (commandargs[3].Contains("var") ? 
										instance.flagvar[System.Convert.ToInt32(commandargs[3].Replace("var", string.Empty))] : System.Convert.ToInt32(commandargs[3])))
									{
										text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[4])), (float)linebreak, size.x, fonttype);
										i = -1;
										instance.skiptext = false;
										keepindex = true;
									}
								}
								else
								{
									if (instance.flagvar[System.Convert.ToInt32(commandargs[1])] == System.Convert.ToInt32(commandargs[2]))
									{
										text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[3])), (float)linebreak, size.x, fonttype);
										i = -1;
										instance.skiptext = false;
										keepindex = true;
									}
								}

								break;
							}
					
							case Commands.Common:
							{
								// Replaces the text with a common line and restarts.
								text = OrganizeLines("|blank|" + commondialogue[System.Convert.ToInt32(commandargs[1])], (float)linebreak, size.x, fonttype);
								i = -1;
								instance.skiptext = false;
								keepindex = true;
								break;
							}

							case Commands.Fademusic:
							{
								if (commandargs.Length == 1)
								{
									// With no argument, the music fades at 0.025.
									FadeMusic(0.025f);
								}
								else
								{
									FadeMusic((float)System.Convert.ToDouble(commandargs[1]));
								}

								break;
							}

							case Commands.FadeIn:
							case Commands.FadeOut:
							{
								float fadespeed = 0.1f;
								int fadecolor = 0;
								int overrider = 0;

								if (commandargs.Length > 1)
								{
									fadespeed = (float)System.Convert.ToDouble(commandargs[1]);
								}

								if (commandargs.Length > 2)
								{
									fadecolor = System.Convert.ToInt32(commandargs[2]);
								}

								if (commandargs.Length > 3 && char.IsNumber(commandargs[3][0]))
								{
									overrider = System.Convert.ToInt32(commandargs[3]);
								}

								// The transition id comes from parsing the command name into
								// Transitions. The arguments are speed (0.1 by default), colour
								// mode, and a textcolors index for the overlay, where 0 means
								// black.
								PlayTransition(
									(int)Enum.Parse(typeof(Transitions), commandargs[0], true), fadecolor, fadespeed,
									overrider == 0 ? Color.black : instance.textcolors[overrider]);

								// "kill" with FadeIn stops the caller talking, waits 0.75 + (1 -
								// speed) s, destroys it, fades back and waits again; at speed 0.1
								// each wait is 1.65 s.
								if (command == Commands.FadeIn && commandargs.Length > 3 && commandargs[3] == "kill" && caller != null)
								{
									caller.entity.talking = false;
									yield return new WaitForSeconds(0.75f + (1f - fadespeed));
									Destroy(caller.gameObject);
									PlayTransition(1, fadecolor, fadespeed, Color.black);
									yield return new WaitForSeconds(0.75f + (1f - fadespeed));
								}

								break;
							}
					
							case Commands.Align:
							{
								if (caller != null)
								{
									EntityControl oldfollowing = map.chompy != null ? map.chompy.following : null;
									// "true" as args[2] toggles the box before and after the walk.
									bool togglebox = commandargs[2] == "true";
									bool oldoverride = instance.overridefollower;
									bool facecaller = false;
									instance.overridefollower = true;
									TeleportFollowers(2.5f, TPDir.Away, player.transform);
									// The default gap is three caller radii plus 0.1. A numeric
									// fourth argument replaces it; a boolean one instead decides
									// whether the caller faces the player at the end.
									float distance = caller.entity.ccol.radius * 3f + 0.1f;

									if (commandargs.Length >= 4)
									{
										if (char.IsNumber(commandargs[3][0]))
										{
											distance = (float)System.Convert.ToDouble(commandargs[3]);
										}
										else
										{
											facecaller = System.Convert.ToBoolean(commandargs[3]);
										}
									}

									Vector3 alignpos = caller.transform.position + instance.globalcamdir.right.normalized * distance;
									Vector3 aligndir = instance.globalcamdir.right.normalized;

									// The party lines up to the caller's right along the camera
									// axis. "left" uses the left side, "near" does so when the
									// player is left of the caller, and "front" does so when the
									// caller is not flipped.
									switch (commandargs[1])
									{
										case "left":
										alignpos = caller.transform.position - instance.globalcamdir.right.normalized * distance;
										aligndir = -instance.globalcamdir.right.normalized;
										break;

										case "near":
										if (player.entity.campos.x < caller.entity.campos.x)
										{
											goto case "left";
										}
										break;

										case "front":
										if (!caller.entity.flip)
										{
											goto case "left";
										}
										break;
									}

									if (caller.pusher != null)
									{
										caller.pusher.enabled = false;
									}

									// Members other than the player jump. Each member k walks to
									// 1.3k beyond the line's start while ignoring collision with
									// the caller.
									for (int k = 0; k < instance.playerdata.Length; k++)
									{
										if (instance.playerdata[k].entity.transform != player.transform)
										{
											instance.playerdata[k].entity.forcejump = true;
										}

										instance.playerdata[k].entity.backsprite = false;
										instance.playerdata[k].entity.MoveTowards(alignpos + aligndir * k * 1.3f, 1f, 1, 0, true, caller.transform.position);
										Physics.IgnoreCollision(instance.playerdata[k].entity.ccol, caller.entity.ccol, true);
									}

									if (map.chompy != null)
									{
										map.chompy.following = instance.playerdata[instance.playerdata.Length - 1].entity;
										map.chompy.MoveTowards(map.chompy.following.forcetarget + aligndir * 0.95f + instance.globalcamdir.forward * -0.45f, 1f, 1, 0, true);
										map.chompy.forcejump = true;
										Physics.IgnoreCollision(map.chompy.ccol, caller.entity.ccol, true);
									}

									if (togglebox && containerholder != null && containerholder.GetComponent<DialogueAnim>() != null)
									{
										containerholder.GetComponent<DialogueAnim>().shrink = !containerholder.GetComponent<DialogueAnim>().shrink;
									}

									// framestep accumulates while waiting. Past 300, everyone,
									// including chompy, is snapped to their targets each frame.
									float aligntimer = 0;

									while (!PartyIsNotMoving())
									{
										for (int k = 0; k < instance.playerdata.Length; k++)
										{
											instance.playerdata[k].entity.backsprite = false;

											if (!instance.playerdata[k].entity.forcemove)
											{
												instance.playerdata[k].entity.FaceTowards(caller.transform.position);
											}
										}

										aligntimer += framestep;

										if (aligntimer > 300)
										{
											for (int k = 0; k < instance.playerdata.Length; k++)
											{
												instance.playerdata[k].entity.transform.position = instance.playerdata[k].entity.forcetarget;
											}
										}

										yield return null;
									}

									if (map.chompy != null)
									{
										while (map.chompy.forcemove)
										{
											if (aligntimer > 300)
											{
												map.chompy.transform.position = map.chompy.forcetarget;
											}
											else
											{
												aligntimer += framestep;
											}

											yield return null;
										}

										Physics.IgnoreCollision(map.chompy.ccol, caller.entity.ccol, false);
										map.chompy.FaceTowards(caller.transform.position);
										map.chompy.animstate = 0;
									}

									if (togglebox && containerholder != null && containerholder.GetComponent<DialogueAnim>() != null)
									{
										containerholder.GetComponent<DialogueAnim>().shrink = !containerholder.GetComponent<DialogueAnim>().shrink;
									}

									// Restores collisions with the caller and turns every member
									// toward it.
									for (int k = 0; k < instance.playerdata.Length; k++)
									{
										Physics.IgnoreCollision(instance.playerdata[k].entity.ccol, caller.entity.ccol, false);
										instance.playerdata[k].entity.backsprite = false;
										instance.playerdata[k].entity.FaceTowards(caller.transform.position);
									}

									if (caller.pusher != null)
									{
										caller.pusher.enabled = true;
									}

									instance.skiptext = false;
									instance.overridefollower = oldoverride;
									defflip = player.entity.flip;

									if (facecaller)
									{
										caller.entity.FaceTowards(player.transform.position);
									}

									if (map.chompy != null)
									{
										map.chompy.following = oldfollowing;
									}
								}

								break;
							}

							case Commands.Ignorenext:
							{
								ignorecommands = System.Convert.ToInt32(commandargs[1]);
								break;
							}

							case Commands.Sizemulti:
							{
								// Scales the current size: size (1,1) with |sizemulti,2,0.5|
								// becomes |size,2,0.5|.
								commandargs = new string[]{string.Empty, string.Empty + (size.x * ((float)System.Convert.ToDouble(commandargs[1]))), 
									string.Empty + (size.y * ((float)System.Convert.ToDouble(commandargs[2])))};
								goto case Commands.Size;
							}

							case Commands.Size:
							{
								// A locked size changes only with "force". The "unpause" form
								// applies args[2] and args[3] only while an item list is open with
								// no pause menu.
								if (!sizelock || (commandargs.Length > 3 && commandargs[3] == "force"))
								{
									if (commandargs[1] == "unpause" && pausemenu == null && instance.inlist)
									{
										size = new Vector2(
																commandargs[2] == "x" ? size.x : (float)System.Convert.ToDouble(commandargs[2]), 
																commandargs[3] == "y" ? size.y : (float)System.Convert.ToDouble(commandargs[commandargs.Length == 3 ? 2 : 3]));
									}
									else if (commandargs[1] != "unpause")
									{
										if (commandargs.Length > 2)
										{
											size = new Vector2(commandargs[1] == "x" ? size.y : (float)System.Convert.ToDouble(commandargs[1]), 
																commandargs[2] == "y" ? size.y : (float)System.Convert.ToDouble(commandargs[2]));
										}
										else
										{
											// One argument sets both axes. "lock" as the fourth
											// argument freezes later changes.
											size = new Vector2((float)System.Convert.ToDouble(commandargs[1]), (float)System.Convert.ToDouble(commandargs[1]));
										}

										if (commandargs.Length > 3 && commandargs[3] == "lock")
										{
											sizelock = true;
										}
									}

									// The shared mesh is rescaled, the command is recorded for
									// page recall, and the bleep volume follows the new size.
									if (letter != null)
									{
										letter.transform.localScale = new Vector3(size.x, size.y, 1) * letterfixer;
									}

									if (!backtracking && dialogue)
									{
										tempdiag = (tempdiag + "|" + commandtext + "|").ToString ();
									}

									bleepvolume = size.magnitude;
								}
								else if (commandargs.Length > 3 && commandargs[3] == "unlock")
								{
									sizelock = false;
									goto case Commands.Size;
								}
								break;
							}

							case Commands.Minibubble:
							{
								string bubbletext = string.Empty;

								// With no arguments, this text is bubble text: the parent's
								// MiniBubble is registered and destroyed when the text ends.
								if (commandargs.Length == 1)
								{
									minibubbleexit = true;
									onlybubbles.Add(parent.gameObject.GetComponent<MiniBubble>());
								}
								else
								{
									// Bubble text is '@' literal text or a dialogue id, and its
									// owner is entity args[2] (the player in test mode). The
									// position is given as x, y, or taken from the owner's
									// viewport x minus 0.5 with an offset (0.85 by default).
									if (commandargs[1][0] == '@')
									{
										bubbletext = commandargs[1].Replace("}", ",").Replace("{", "|").Remove(0, 1);
									}
									else
									{
										bubbletext = GetDialogueText(System.Convert.ToInt32(commandargs[1]));
									}

									Vector3 catchbubble = new Vector3(0, 1.0f, 10);
									EntityControl action = null;

									if (testmode)
									{
										action = player.entity;
									}
									else if (caller != null)
									{
										action = GetEntity(commandargs[2], caller.entity);
									}
									else
									{
										action = GetEntity(commandargs[2]);
									}

									if (action != null)
									{
										if(commandargs.Length > 4)
										{
											catchbubble = new Vector3((float)System.Convert.ToDouble(commandargs[3]), (float)System.Convert.ToDouble(commandargs[4]), 10);
										}
										else
										{
											float getentitypos = MainCamera.WorldToViewportPoint(action.transform.position).x - 0.5f;
											float entityoffset = 0.85f;
											
											if (commandargs.Length == 4)
											{
												entityoffset = (float)System.Convert.ToDouble(commandargs[3]);
											}

											catchbubble = GetMinibubblePos(getentitypos, entityoffset);
										}

										// Each new bubble sorts 3 above the previous one, starting
										// at 10.
										onlybubbles.Add(MiniBubble.SetUp(bubbletext, action, catchbubble, 10 + 3 * onlybubbles.ToArray().Length));
									}
								}

								break;
							}

							case Commands.Destroyminibubble:
							{
								// With no argument, destroys every registered bubble; otherwise
								// only the one at that index, if it exists.
								if (commandargs.Length == 1)
								{
									for (int k = 0; k < onlybubbles.ToArray().Length; k++)
									{
										if (onlybubbles.ToArray()[k] != null)
										{
											onlybubbles.ToArray()[k].DestroyThis();
										}
									}
								}
								else
								{
									int index = System.Convert.ToInt32(commandargs[1]);

									if (index < onlybubbles.ToArray().Length)
									{
										if (onlybubbles.ToArray()[index] != null)
										{
											onlybubbles.ToArray()[index].DestroyThis();
										}
									}
								}

								break;
							}

							case Commands.Halt:
							{
								yield return null;
								break;
							}

							case Commands.Waitminibubble:
							{
								// Without an argument, waits until every registered bubble is
								// gone, pruning destroyed entries each frame. With an index, waits
								// for that bubble only.
								if (commandargs.Length == 1)
								{
									while(true)
									{
										if (onlybubbles.ToArray().Length > 0)
										{
											for (int k = 0; k < onlybubbles.ToArray().Length; k++)
											{
												if (onlybubbles.ToArray()[k] == null)
												{
													onlybubbles.RemoveAt(k);
												}
											}

											yield return null;
										}
										else
										{
											break;
										}
									}
								}
								else
								{
									int index = System.Convert.ToInt32(commandargs[1]);
									
									while(true)
									{
										if (onlybubbles.ToArray()[index] != null)
										{
											yield return null;
										}
										else
										{
											break;
										}
									}
								}
								break;
							}

							case Commands.Showmoney:
							{
								// Showmoney sets the counter to 10 and Hidemoney to -1.
								instance.showmoney = 10;
								break;
							}

							case Commands.Hidemoney:
							{
								instance.showmoney = -1;
								break;
							}

							case Commands.Event:
							{
								// A number starts that event, keeps the follower override and
								// minipause, and skips the closing wait. Anything else sets
								// inevent.
								if (char.IsNumber(commandargs[1][0]))
								{
									events.StartEvent(System.Convert.ToInt32(commandargs[1]), caller);	
									keepfollower = true;
									insidemessage = true;
									exitonly = true;
								}
								else
								{
									instance.inevent = System.Convert.ToBoolean(commandargs[1]);
								}

								break;
							}

							case Commands.Camlimit:
							{
								// Camera limits come from six values: the negative corner, then
								// the positive corner.
								map.camlimitneg = VectorFromString(new string[]{commandargs[1], commandargs[2], commandargs[3]});
								map.camlimitpos = VectorFromString(new string[]{commandargs[4], commandargs[5], commandargs[6]});
								break;
							}

							case Commands.Innsleep:
							{
								// Inn sleep takes an optional old position (args 1 to 3), a flag
								// (args[4]), a new position (args 5 to 7) and a camera position
								// (args 8 to 10). It waits on chaptername, then closes without
								// confirmation.
								if (containerholder != null && containerholder.GetComponent<DialogueAnim>() != null) 
								{
									containerholder.GetComponent<DialogueAnim>().shrink = true;
								}

								Vector3? oldpos = null;
								Vector3? newpos = null;
								Vector3? newcam = null;
								
								if (commandargs.Length > 1)
								{
									oldpos = VectorFromString(new string[]{commandargs[1], commandargs[2], commandargs[3]});
								}

								if (commandargs.Length > 5)
								{
									newpos = VectorFromString(new string[]{commandargs[5], commandargs[6], commandargs[7]});
									newcam = VectorFromString(new string[] {commandargs[8], commandargs[9], commandargs[10]});
								}

								chaptername = instance.StartCoroutine(InnSleep(caller, oldpos, commandargs.Length > 4 && commandargs[4] == "true", false, newpos, newcam));
								
								while (true)
								{
									if (chaptername != null)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}

								exitonly = true;
								break;
							}

							case Commands.Lore:
							{
								// Takes line flagvar[0] of LoreText, keeps the part after its
								// first '@', appends page commands ending in |goto,1|, and inserts
								// it as flagstring 0 through String with re-wrap.
								instance.flagstring[0] = Resources.Load<TextAsset>("Data/Dialogues" + languageid + "/LoreText").ToString().Split(new char[] { '\n' })[instance.flagvar[0]].Split(new char[] { '@' })[1] + "|break||hide||fwait,0.05||boxstyle,3||fwait,0.05||hide||goto,1|";
								commandargs = new string[]{"string", "0", "true"};
								goto case Commands.String;
							}
					
							case Commands.Waitcn:
							{
								// Waits until chaptername is null.
								while (true)
								{
									if (chaptername != null)
									{
										yield return null;
									}
									else
									{
										break;
									}
								}
								break;
							}

							case Commands.Addquest:
							{
								// With one argument, calls AddQuest. With two, moves the quest to
								// a board, updating the journal for boards above 0.
								if (commandargs.Length == 2)
								{
									AddQuest(
										System.Convert.ToInt32(commandargs[1]));
								}
								else
								{
									int newboard = System.Convert.ToInt32(commandargs[2]);

									if (newboard > 0)
									{
										UpdateJounal();
									}

									ChangeBoardQuest(System.Convert.ToInt32(commandargs[1]), newboard);
								}
								break;
							}

							case Commands.Transitionsort:
							{
								SpriteRenderer spr = GetTransitionSprite();

								if (spr != null)
								{
									spr.sortingOrder = System.Convert.ToInt32(commandargs[1]);
								}
								break;
							}

							case Commands.Checkregional:
							{
								// With three arguments, jumps when the regional flag is false;
								// with four, jumps when it equals args[3].
								if (commandargs.Length < 4 && !instance.regionalflags[System.Convert.ToInt32(commandargs[1])] ||
									commandargs.Length == 4 && instance.regionalflags[System.Convert.ToInt32(commandargs[1])] == System.Convert.ToBoolean(commandargs[3]))
								{
									text = OrganizeLines("|blank|" + GetDialogueText(System.Convert.ToInt32(commandargs[2])), (float)linebreak, size.x, fonttype);
									i = -1;
									instance.skiptext = false;
									keepindex = true;
								}

								break;
							}

							case Commands.Limit:
							{
								// Changes the wrap width without re-wrapping the current text.
								if (commandargs[1] == "null")
								{
									linebreak = null;
								}
								else
								{
									linebreak = (float)System.Convert.ToDouble(commandargs[1]);
								}

								break;
							}
					
							case Commands.Addprize:
							{
								AddPrizeMedal(System.Convert.ToInt32(commandargs[1]));
								break;
							}

							case Commands.Itemname:
							{
								// A third argument of "1" selects badge data and, since it is also
								// the flagstring index, stores the name in flagstring[1]. Other
								// third arguments pick the flagstring index for an item name.
								if (commandargs.Length >= 3 && commandargs[2] == "1")
								{
									instance.flagstring[commandargs.Length > 2 ? System.Convert.ToInt32(commandargs[2]) : 0] = badgedata[IntFromString(commandargs[1]), 0];
								}
								else
								{
									instance.flagstring[commandargs.Length > 2 ? System.Convert.ToInt32(commandargs[2]) : 0] = itemdata[0, IntFromString(commandargs[1]), 0];
								}
								break;
							}

							case Commands.Itemvalue:
							{
								// Same layout as Itemname, writing the value into flagvar instead.
								if (commandargs.Length >= 3 && commandargs[2] == "1")
								{
									instance.flagvar[commandargs.Length > 2 ? System.Convert.ToInt32(commandargs[2]) : 0] = System.Convert.ToInt32(badgedata[IntFromString(commandargs[1]), 5]);
								}
								else
								{
									instance.flagvar[commandargs.Length > 2 ? System.Convert.ToInt32(commandargs[2]) : 0] = System.Convert.ToInt32(itemdata[0, IntFromString(commandargs[1]), 4]);
								}
								break;
							}

							case Commands.Particle:
							{
								// Plays the particle at the named entity's position plus the
								// offset in args 3 to 5.
								PlayParticle(commandargs[1], (GetEntity(caller, commandargs[2])).transform.position + VectorFromString(new string[]{commandargs[3], commandargs[4], commandargs[5]}));
								break;
							}

							case Commands.Createitem:
							{
								// Spawns at the player unless coordinates are given, with
								// extraspawn 300 by default. The item inherits insideid and
								// freezes its constraints.
								Vector3 newpos = player.transform.position;
								int extraspawn = 300;

								if (commandargs.Length > 3)
								{
									newpos = new Vector3((float)System.Convert.ToDouble(commandargs[3]), (float)System.Convert.ToDouble(commandargs[4]), (float)System.Convert.ToDouble(commandargs[5]));
								}

								if (commandargs.Length > 6)
								{
									extraspawn = System.Convert.ToInt32(commandargs[6]);
								}

								NPCControl obj = EntityControl.CreateItem(
									newpos, 
									System.Convert.ToInt32(commandargs[1]),
									System.Convert.ToInt32(commandargs[2]),
									Vector3.zero,
									extraspawn
								);

								obj.insideid = instance.insideid;
								obj.freezeconstraints = true;
								break;
							}

							case Commands.Alwaysactive:
							{
								GetEntity(commandargs[1], caller.entity).alwaysactive = System.Convert.ToBoolean(commandargs[2]);
								break;
							}
					
							case Commands.Updateanim:
							{
								GetEntity(commandargs[1], caller.entity).UpdateAnimSpecific();
								break;
							}

							case Commands.Removebadgeshop:
							{
								int shopid = System.Convert.ToInt32(commandargs[1]);
								int badgeid = 0;

								if (commandargs[2] == "var")
								{
									badgeid = instance.flagvar[System.Convert.ToInt32(commandargs[3])];
								}
								else
								{
									badgeid = System.Convert.ToInt32(commandargs[2]);
								}

								// The badge's slot in the available pool becomes -1, which keeps
								// the other positions, and the badge leaves that shop.
								int[] badgepool = instance.avaliablebadgepool[shopid].ToArray();

								for (int k = 0; k < badgepool.Length; k++)
								{
									if (badgepool[k] == badgeid)
									{
										instance.avaliablebadgepool[shopid].RemoveAt(k);
										instance.avaliablebadgepool[shopid].Insert(k, -1);
										instance.badgeshops[shopid].Remove(badgeid);
										break;
									}
								}
								break;
							}

							case Commands.Deathsmoke:
							{
								// Smoke appears at the parent, or at a named entity with an
								// optional uniform scale.
								if (commandargs.Length == 1)
								{
									DeathSmoke(parent.transform.position);
								}
								else if  (commandargs.Length == 2)
								{
									DeathSmoke(GetEntity(commandargs[1], caller.entity).transform.position);
								}
								else if  (commandargs.Length == 3)
								{
									DeathSmoke(GetEntity(commandargs[1], caller.entity).transform.position, Vector3.one * (float)System.Convert.ToDouble(commandargs[2]));
								}
								break;
							}

							case Commands.Addboard:
							{
								int newboard = 0;

								// The board quest is given as a number or a BoardQuests name.
								if (char.IsNumber(commandargs[1][0]))
								{
									newboard = System.Convert.ToInt32(commandargs[1]);
								}
								else
								{
									newboard = (int)Enum.Parse(typeof(BoardQuests), commandargs[1]);
								}

								ChangeBoardQuest(newboard);
								break;
							}

							case Commands.Textangle:
							{
								// With no arguments, resets the holder's rotation; otherwise sets
								// it from three values.
								if (commandargs.Length == 1)
								{
									textholder.transform.localEulerAngles = Vector3.zero;
								}
								else
								{
									textholder.transform.localEulerAngles = VectorFromString(new string[]{
												commandargs[1], commandargs[2], commandargs[3]});
								}
								break;
							}

							case Commands.Completequest:
							{
								CompleteQuest(System.Convert.ToInt32(commandargs[1]));
								break;
							}

							case Commands.Takeopenquests:
							{
								// Quests on board 0, except the five listed, have their flag set
								// and move to board 1. Board 0 keeps the exceptions, or a single
								// 0. If board 0 holds only 0, or only exceptions, parsing jumps
								// like Goto to args[1].
								int[] takelist = instance.boardquests[0].ToArray();
								List<int> exceptionlist = new List<int>();

								if (takelist.Length > 1 || takelist[0] != 0)
								{
									for (int k = 0; k < takelist.Length; k++)
									{
										if (takelist[k] != (int)BoardQuests.FindDuskMaw &&
											takelist[k] != (int)BoardQuests.FindLostContract && 
											takelist[k] != (int)BoardQuests.MachoBeeIdol && 
											takelist[k] != (int)BoardQuests.TheStranger && 
											takelist[k] != (int)BoardQuests.Spilled)
										{
											int flag = System.Convert.ToInt32(boardquestdata[takelist[k], 3]);

											if (flag > -1)
											{
												instance.flags[flag] = true;
											}
										}
										else
										{
											exceptionlist.Add(takelist[k]);
										}
									}

									if (takelist.Length - exceptionlist.Count == 0)
									{
										goto case Commands.Goto;
									}

									List <int> makelist = new List<int>(takelist);

									for (int k = exceptionlist.Count - 1; k >= 0; k--)
									{
										makelist.Remove(exceptionlist.ToArray()[k]);
									}

									instance.boardquests[1].AddRange(makelist.ToArray());
									instance.boardquests[1].Remove(0);
									instance.boardquests[0] = new List<int>(exceptionlist.Count == 0 ? new int[1] : exceptionlist.ToArray());
								}
								else
								{
									goto case Commands.Goto;
								}
								break;
							}

							case Commands.Activateselectedquest:
							{
								// Uses flagvar[0], or the argument. It moves the quest to board 1,
								// sets its flag, adds 0 to board 0 if it is now empty, refreshes
								// flagstring[11] and sets flags[2].
								if (commandargs.Length > 1)
								{
									instance.flagvar[0] = GetValueFromString(commandargs[1]);
								}

								instance.boardquests[0].Remove(instance.flagvar[0]);
								ChangeBoardQuest(instance.flagvar[0], 1);
								int flag = System.Convert.ToInt32(boardquestdata[instance.flagvar[0], 3]);
									
								if (flag > -1)
								{
									instance.flags[flag] = true;
								}

								if (instance.boardquests[0].ToArray().Length == 0)
								{
									instance.boardquests[0].Add(0);
								}

								instance.flagstring[11] = BoardString();
								instance.flags[2] = true;
								break;
							}

							default:
							{
								// Commands without a case here do nothing.
								break;
							}
						}
					}

					// The decrement also runs for the Ignorenext that set the count, so
					// |ignorenext,2| skips one following command.
					if(ignorecommands > 0)
					{
						ignorecommands--;
					}

					if(!keepindex)
					{
						// i is on the opening '|', so adding the command length plus 1 lands on
						// the closing '|', and the loop's i++ moves past it. For "|spd,0|" at
						// index 5, i becomes 11.
						i = i + (commandtext.Length + 1);
					}

					keepindex = false;
				}
				else
				{
					// A space creates no mesh. The pen moves by spacing * size.x, and the space
					// joins the page record and any shared mesh.
					if (text[i] == ' ')
					{
						lettercount += 1;
						tempdiag += " ";
						xextra += spacing * size.x;

						if (dialogue)
						{
							SetTalk(dialogue, true);
						}

						if (letter != null)
						{
							letter.text += " ";
						}
					}
					else if (text[i] == '\r')
					{
						//do nothing
					}
					else
					{
						// Instant dialogue letters keep inputcooldown at 5 while they are drawn.
						if (dialogue && speed == 0)
						{
							instance.inputcooldown = 5;
						}

						int temperaryfonttype = fonttype;

						if (!nofontlock)
						{
							// For languageid 3 dialogue outside number prompts, or for any kana,
							// Kangxi radical or CJK ideograph, the font switches to 3 and stays
							// there for the rest of the call.
							if ((languageid == 3 && dialogue && !instance.numberprompt) || Regex.IsMatch(text[i] + string.Empty, @"\p{IsHiragana}|\p{IsKatakana}|\p{IsKangxiRadicals}|\p{IsCJKUnifiedIdeographs}"))
							{
								temperaryfonttype = 3;
								fonttype = 3;
							}
						}

						if (!noletters)
						{
							lettercount += 1;
							SetTalk(dialogue, true);

							// The last character gets no bleep; every character is added to the
							// page record.
							if (dialogue && i < text.Length - 1)
							{
								PlayBleep(sound, bleeppitch, bleepvolume, i);
							}
							if (dialogue)
							{
								tempdiag = tempdiag + text[i];
							}

							// When GetEmptyLetter gives null, the character is not drawn and the
							// pen does not move.
							TextMesh letterobj = GetEmptyLetter();

							if (letterobj != null)
							{
								// Layer 15 is used for Triui text, 5 for screen text and 0 for
								// world text.
								if (MakeTri)
								{
									letterobj.gameObject.layer = 15;
								}
								else if (!tridimensional)
								{
									letterobj.gameObject.layer = 5;
								}
								else
								{
									letterobj.gameObject.layer = 0;
								}
									
								letterobj.tag = "Letter";
								// The letter is placed 0.1 below the line plus letteroffset,
								// coloured, and scaled by size and letterfixer.
								SetLetter(ref letterobj, temperaryfonttype, string.Empty + text[i], 
											textholder.transform, (new Vector2(xextra, linecount - 0.1f) + letteroffset),
											instance.textcolors[color], sort, 
											new Vector3(size.x, size.y, 1) * letterfixer);
								
								// The shadow copy sits at the shadow offset in half-transparent
								// black, starting clear and fading in under Fadeletter. It takes
								// the letter's sort order, and the letter's order is raised by one
								// so that the letter draws above it.
								if (shadow != null)
								{
									MeshRenderer attach = letterobj.GetComponent<MeshRenderer>();
									lettershadow = GetEmptyLetter();
									lettershadow.gameObject.layer = letterobj.gameObject.layer;
									SetLetter(ref lettershadow, temperaryfonttype, letterobj.text, textholder.transform,
															letterobj.transform.localPosition + (Vector3)shadow.Value, 
															noletterfade ? Color.clear : new Color(0, 0, 0, 0.5f), 
															attach.sortingOrder, letterobj.transform.localScale);	

									if (noletterfade)
									{
										instance.StartCoroutine(GradualColor(lettershadow.GetComponent<MeshRenderer>(), new Color(0, 0, 0, 0.5f), 200));
									}
									attach.sortingOrder++;
								}

								// FontEffects is added only when at least one effect is on.
								if (MakeRainbow || wavy || MakeGlitch || shaky || noletterfade)
								{
									letterobj.gameObject.AddComponent<FontEffects>().SetEffects(shaky, wavy, MakeRainbow, MakeGlitch, noletterfade, fonttype, i);
								}

								xextra += GetLetterOffset(text[i], temperaryfonttype, size.x);
							}

							// Tracks the widest x and publishes it. With center on, position.x 0
							// and a width of 4 put the holder at x -2.
							if (xextra > textwidth)
							{
								textwidth = xextra;
							}

							MainManager.textwidth = textwidth;
							Vector3 cameracenter = new Vector3(position.x - (textwidth / 2), position.y, position.z);
							lasttextcenter = cameracenter.x;

							if (center)
							{
								textholder.transform.localPosition = new Vector3(position.x - (textwidth / 2), position.y, position.z);
							}

							// Waits speed seconds per letter in dialogue unless text is being
							// skipped; noskip or bubble text waits even then.
							if (minibubbleexit || (dialogue && ((speed > 0 && !instance.skiptext) || noskip)))
							{
								yield return new WaitForSeconds(speed);
							}

							// Adds a punctuation pause after punctuation other than apostrophes,
							// '/', ')' and the inverted question and exclamation marks, when the
							// next character is not '|', ')' or an inverted mark and the character
							// is not among the last two.
							if ((dialogue && speed > 0 && !instance.skiptext) || minibubbleexit)
							{
								if (char.IsPunctuation(text[i]) && i + 1 < text.Length - 1 && text[i + 1] != '|' && text[i + 1] != ')' && text[i + 1] != '\u00BF' && text[i + 1] != '\u00A1' && text[i] != '\'' && text[i] != '/' && text[i] != '\u00BF' && text[i] != ')' && text[i] != '\u00A1')
								{
									if (!char.IsPunctuation(text[i + 1]) || text[i + 1] != '.' || text[i + 1] != '!' || text[i + 1] != '?' || text[i + 1] != ')' || text[i + 1] != '\uFF1F' || text[i + 1] != '\u3001' || text[i + 1] != '\u3002' || text[i + 1] != '\uFF01' || text[i + 1] != '\u00BF' || text[i + 1] != '\u00A1')
									{
										yield return new WaitForSeconds(punctuationdelay);
									}
								}
							}
						}
						else
						{
							// In single-mesh mode, one shared mesh starts at the holder origin.
							// Each character advances x by GetLetterOffset and re-places the mesh,
							// shifted left by half its measured length when center is on.
							if (letter == null)
							{
								letter = GetEmptyLetter();
								SetLetter(ref letter, temperaryfonttype, string.Empty, textholder.transform, Vector3.zero,
										instance.textcolors[color], sort, new Vector3(size.x, size.y, 1) * letterfixer);
							}

							xextra += GetLetterOffset(letter, size.x);
							letter.text += text[i];
							letter.transform.localPosition = new Vector3(!center ? 0 : -(GetTextLenght(letter.text, temperaryfonttype) / 2), linecount) 
								+ (Vector3)letteroffset;
								
							if (shadow != null)
							{
								// The shared shadow is a child of the shared mesh, at the shadow
								// offset and one sort step behind.
								if (lettershadow == null)
								{
									lettershadow = GetEmptyLetter();
									SetLetter(
										ref lettershadow, temperaryfonttype, string.Empty, letter.transform, 
										shadow != null ? (Vector3)shadow.Value : new Vector3(), new Color(0, 0, 0, 0.5f), 
												sort - 1, Vector3.one);
								}

								lettershadow.text = letter.text;
							}
						}

						// The back box follows the pen: at xextra 5 and size (1,1) it sits at x
						// 2.5 with a width scale of 1.
						if (backbox != null)
						{
							backbox.transform.localPosition = new Vector3(xextra / 2f, size.y / 2f + 0.1f, -5f);
							backbox.transform.localScale = new Vector3(xextra / 5f * size.x, size.y * 1.5f, 1f);
						}
					}
				}
			}

			// After every step in dialogue, the loop waits for any open prompt or item list to
			// close.
			if (dialogue)
			{
				SetTalk(dialogue, false);

				while (instance.prompt || instance.itemlist != null)
				{
					yield return null;
				}

				// A prompt answer replaces the text with the chosen branch from promptpointers,
				// plus any quest commands, and restarts at index 0.
				if (instance.promptpick > -1 && instance.promptpointers.Length > 0)
				{
					string questtext = string.Empty;

					if (questprompt)
					{
						if (instance.promptpick == 0)
						{
							questtext = "|activateselectedquest||break|" + (!instance.flags[64] ? "|tail,null||blank||boxstyle,4|" + menutext[170] + "|flag,64,true||break|" : string.Empty) + "|loadcamera||end|";
						}
						else
						{
							questtext = "|break||loadcamera||end|";
						}
					}

					// When flagvar[0] holds -555, the box is reopened.
					if (instance.flagvar[0] == -555)
					{
						containerholder.GetComponent<DialogueAnim>().shrink = false;
					}

					text = "|blank|" + GetText(excludetravelcommands, instance.promptpointers[instance.promptpick]);

					// questtext is appended only when a wrap width is set.
					if (linebreak != null)
					{
						text = OrganizeLines(text, (float)linebreak, size.x, fonttype) + questtext;
					}

					// The prompt box shrinks and is destroyed after 0.5 s.
					DialogueAnim promptanim = instance.promptbox.GetComponent<DialogueAnim>();

					if (promptanim == null)
					{
						promptanim = instance.promptbox.gameObject.AddComponent<DialogueAnim>();
					}

					promptanim.shrink = true;
					Destroy(instance.promptbox.gameObject, 0.5f);
					instance.promptpick = -1;
					i = -1;
					yield return null;
				}

				if (instance.inlist)
				{
					// Redirects -2 and -3 come from a tossed-item list. The caller's item is freed
					// and bounced away. For -2, it also shows flagvar[1], which is swapped out of
					// the list for flagvar[0]. The text then closes without waiting.
					if (listredirect != null && (listredirect.Value == -2 || listredirect.Value == -3))
					{
						caller.entity.ccol.enabled = true;
						caller.entity.rigid.useGravity = true;
						caller.entity.rigid.constraints = RigidbodyConstraints.FreezeRotation;
						caller.transform.parent = map.transform;
						caller.bounces = 0;
						caller.StartCoroutine(caller.entity.LateVelocity(RandomItemBounce(6f, 12f)));
						Destroy(caller.entity.sprite.transform.GetChild(0).gameObject);
						caller.entity.Unfix();
						caller.touchcooldown = 70f;
						caller.tossed = true;
						caller.timer = 600f;

						if (listredirect.Value == -2)
						{
							caller.entity.animstate = instance.flagvar[1];
							caller.entity.itemstate = instance.flagvar[1];
							caller.entity.basestate = instance.flagvar[1];
							instance.items[listtype].Remove(instance.flagvar[1]);
							instance.items[listtype].Add(instance.flagvar[0]);
						}

						exitonly = true;
						listredirect = null;
						player.actioncooldown = 30f;

						if (eventtoss > -1)
						{
							tossevent = eventtoss;
						}
					}
					else if (listredirect != null && listredirect.Value != -1)
					{
						// Any other redirect except -1 jumps to that dialogue.
						text = OrganizeLines("|blank|" + GetDialogueText(listredirect.Value), (float)linebreak, size.x, fonttype);
						i = -1;
					}
				}

				SetTalk(dialogue, true);
				instance.inlist = false;

				// The player's npc list is cleared after every step.
				if (player != null)
				{
					player.npc = new List<NPCControl>();
				}
			}
		}

		if(dialogue)
		{
			// After the last character, dialogue waits for confirmation unless exitonly was set.
			SetTalk(dialogue, false);
			instance.waitinput = true;
			instance.skiptext = false;

			while (true)
			{
				if (instance.waitinput && !exitonly)
				{
					yield return null;
				}
				else
				{
					break;
				}
			}
					
			// A looping bleep source is stopped from looping and faded out.
			if (bleeps != null)
			{
				bleeps.loop = false;
				instance.StartCoroutine(FadeSound(bleeps, 0.1f));
			}

			// Every letter mesh is passed to DisableLetter before the holder is destroyed.
			TextMesh[] removelist = textholder.GetComponentsInChildren<TextMesh>();

			for (int k = 0; k < removelist.Length; k++)
			{
				DisableLetter(removelist[k]);
			}

			Destroy(textholder);
					
			// minipause stays on for events and for text that started an event.
			if(!insidemessage && !instance.inevent)
			{
				instance.minipause = false;
			}

			instance.message = false;

			if (cameraoffset.magnitude > 0.1f)
			{
				instance.camoffset = defaultcampos;
			}

			// overridefollower returns to its value from before the dialogue, or to true after an
			// Event.
			instance.overridefollower = keepfollower;
			// The box shrinks and is destroyed one second later.
			if (containerholder != null)
			{
				containerholder.GetComponent<DialogueAnim>().shrink = true;
				Destroy(containerholder, 1);
			}

			// Outside events, the player's constraints and Igcolmove collisions are restored, and
			// actions wait 20.
			if (player != null && !instance.inevent)
			{
				player.entity.rigid.constraints = oldconstraint;
				player.actioncooldown = 20;
				EntityControl[] colist = ignoredcolliders.ToArray();

				for (int k = 0; k < colist.Length; k++)
				{
					Physics.IgnoreCollision(colist[k].ccol, player.entity.ccol, false);

					if (colist[k].npcdata != null)
					{
						if (colist[k].npcdata.pusher != null) {Physics.IgnoreCollision(colist[k].npcdata.pusher, player.entity.ccol, false);}
						if (colist[k].npcdata.scol != null) {Physics.IgnoreCollision(colist[k].npcdata.scol, player.entity.ccol, false);}
						if (colist[k].npcdata.boxcol != null) {Physics.IgnoreCollision(colist[k].npcdata.boxcol, player.entity.ccol, false);}
					}
				}
			}

			instance.waitinput = false;

			// EndOfMessage runs only outside events and battles.
			if (!instance.inevent && battle == null)
			{
				EndOfMessage();
			}
		}
		else
		{
			// Bubble text destroys its own bubble when it ends.
			if (minibubbleexit && parent.GetComponent<MiniBubble>() != null)
			{
				parent.GetComponent<MiniBubble>().DestroyThis();
			}
		}

		// One frame passes after teardown before a queued map change or event starts.
		yield return null;

		// A queued Warp or Transfer runs now, using the stored position as both of its last two
		// arguments.
		if (tempteleport != null)
		{
			instance.StartCoroutine(
				TransferMap(
					newmap, 
					player.transform.position, 
					(Vector3)tempteleport, 
					(Vector3)tempteleport
				)
			);
		}

		// A toss event queued by a finished item list starts now, and eventtoss is reset to -1.
		if (tossevent > -1)
		{
			events.StartEvent(eventtoss, caller);
			eventtoss = -1;
		}

		if (tokenicon != null)
		{
			Destroy(tokenicon.gameObject);
		}

		// Removes one entry of value 110 from items[1] at the end of every call.
		if (instance.items != null)
		{
			instance.items[1].Remove(110);
		}

		// An item object caller that was hit is destroyed.
		if (caller != null && caller.entitytype == NPCControl.NPCType.Object && caller.objecttype == NPCControl.ObjectTypes.Item && caller.hit)
		{
			Destroy(caller.gameObject);
		}
	}
}

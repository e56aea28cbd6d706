/*
 * Runs one timed button-press minigame as a coroutine, chosen by an ActionCommands value and tuned
 * by a float array whose slots mean different things per command. A first switch builds the
 * on-screen frame, bar, pips, cursor or crosshair sprites into the shared commandsprites field and
 * the ButtonSprite prompts into buttons, and picks presskey. A second switch builds the
 * RandomPressBar layout. A third runs that command's per-frame input loop, measuring progress in
 * MainManager.TieFramerate ticks against initialtimer. Results go back through shared fields such
 * as commandsuccess, doingaction, combo, barfill and successfulchain, and FinishAction runs one
 * frame after the loop ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class BattleControl : MonoBehaviour {

	/// <summary>
	/// timer is a countdown in TieFramerate ticks for most commands. LongRandomBar instead adds it
	/// to a 0-to-1 progress value each tick, so there it acts as a speed. A value of -1 marks a
	/// tapping bar with no time limit. What each data slot means depends on commandtype and is
	/// noted at each case.
	/// </summary>
	IEnumerator DoCommand(float timer, ActionCommands commandtype, params float[] data){
		// If always mashing is on, do special action for some commands
		if(MainManager.mashcommandalt){
			// If timer is 0, max it out
			if(timer <= 0){
				// With mashing forced on, a zero or negative timer becomes 300 ticks. This happens
				// before infinite is computed, so a -1 timer no longer counts as unlimited here.
				timer = 300;
			}
			// Turn tapping key and random tapping bar into sequential keys
			if(commandtype == ActionCommands.TappingKey){
				// Six random keys in a row, all visible, because data has a single entry.
				commandtype = ActionCommands.SequentialKeys;
				data = new float[]{6};
			}
			else if(commandtype == ActionCommands.RandomTappingBar){
				// The second data entry puts SequentialKeys in its hidden mode, where every key
				// after the first stays off the bar until its turn.
				commandtype = ActionCommands.SequentialKeys;
				data = new float[]{6, 1};
			}
		}
		// Used for all actions and abilities
		doingaction = true;
		commandsuccess = false;
		// A one-slot scratch array. TappingKey uses slot 0 as its flash cooldown, while the bar
		// and cue commands replace it with arrays of their own.
		float[] internaldata = new float[1];
		// Kept so the loops can turn the remaining timer into a 0-to-1 fraction, as in timer /
		// initialtimer for bar fill or cursor position.
		float initialtimer = timer;
		// Only the TappingKey loop reads this. It then keeps running past its countdown and ends
		// only through its full-bar exit.
		bool infinite = timer == -1;
		int[] intdata = null;
		TextMesh[] letters = null;
		switch(commandtype){
			// Set up after this switch
			case ActionCommands.RandomPressBar:
				break;
			// Random button press after a bar of pips fills up
			case ActionCommands.RandomPressKeyTimer:
				// data[0] chooses the pool for the hidden key. Integer Random.Range excludes its
				// upper bound, so 0 gives 4 to 6, 1 gives 0 to 3 and 2 gives 0 to 6. Any other
				// value leaves presskey as it was.
				if(data[0] == 0){
					presskey = Random.Range(4, 7);
				}
				else if(data[0] == 1){
					presskey = Random.Range(0, 4);
				}
				else if(data[0] == 2){
					presskey = Random.Range(0, 7);
				}
				// Start with empty bar
				commandsprites = new SpriteRenderer[(int)data[1] + 2];
				commandsprites[0] = MainManager.NewUIObject("barholder", null, new Vector3(-7, 1, 10), new Vector3(1, 1, 1), MainManager.guisprites[62]).GetComponent<SpriteRenderer>();
				CreatePips(2);
				// The ? that appears on the last pip
				letters = new TextMesh[1];
				letters[0] = new GameObject().AddComponent<TextMesh>();
				MainManager.SetFont(letters[0], 1);
				letters[0].text = "?";
				letters[0].transform.parent = commandsprites[commandsprites.Length - 1].transform;
				letters[0].transform.localPosition = Vector3.zero;
				letters[0].transform.localScale = new Vector3(hudshakeintensity, hudshakeintensity, 1);
				letters[0].gameObject.layer = 5;
				letters[0].anchor = TextAnchor.MiddleCenter;
				letters[0].GetComponent<MeshRenderer>().sortingOrder = 30;
				// The random button to press
				buttons = new ButtonSprite[1];
				// Parented to the last pip and kept hidden until the final press window. At that
				// point the run loop activates it and destroys the ?.
				buttons[0] = new GameObject("Button").AddComponent<ButtonSprite>().SetUp(presskey, -1, string.Empty, default, Vector3.one * 0.75f, 50, commandsprites[commandsprites.Length - 1].transform);
				buttons[0].gameObject.SetActive(false);
				break;
			// Press a button on time
			case ActionCommands.PressKeyTimer:
				// data[0] is the key to press.
				presskey = (int)data[0];
				commandsprites = new SpriteRenderer[2];
				buttons = new ButtonSprite[1];
				// Slot 0 is the filled hexagon that turns green or red with the result. Slot 1 is
				// the outline the run loop shrinks as time runs down.
				commandsprites[0] = MainManager.NewUIObject("hexagon", null, new Vector3(-5.5f, 1.5f, 10), Vector3.one * 1.5f, MainManager.guisprites[42], 0).GetComponent<SpriteRenderer>();
				commandsprites[0].color = Color.yellow;
				commandsprites[1] = MainManager.NewUIObject ("hexagon outline", commandsprites[0].transform, Vector3.zero, Vector3.one * 2, MainManager.guisprites[80], 1).GetComponent<SpriteRenderer>();
				// The button to press
				buttons[0] = new GameObject("Button").AddComponent<ButtonSprite>().SetUp(presskey, -1, string.Empty, default, Vector3.one * 0.75f, 5, commandsprites[0].transform, Color.gray);
				break;
			// Press a button on time but with a bar instead of a shrinking square
			case ActionCommands.MultiPressBar:
				presskey = 4;
				buttons = new ButtonSprite[1];
				// Button
				buttons[0] = new GameObject("Button").AddComponent<ButtonSprite>().SetUp(presskey, -1, string.Empty, new Vector3(-0.8f, 1, 10), Vector3.one * 0.75f, 2, MainManager.GUICamera.transform);
				// The bar
				commandsprites = new SpriteRenderer[4];
				commandsprites[0] = MainManager.NewUIObject("barbottom", null, new Vector3(-7, 1, 10), new Vector3(5, 1, 1), MainManager.guisprites[58]).GetComponent<SpriteRenderer>();
				commandsprites[0].color = Color.clear;
				// Get the start pos
				internaldata = new float[2];
				// data[0] and data[1] bound a random zone start, data[2] is the zone width and
				// data[3] the cursor speed, all on a 0-100 scale. Dividing by 100 maps them into
				// the bar's 0-to-1 local space, so a start of 40 with width 15 gives a zone from
				// 0.40 to 0.55.
				internaldata[0] = Random.Range(data[0], data[1]);
				commandsprites[1] = MainManager.NewUIObject("barmiddle", commandsprites[0].transform, new Vector3(internaldata[0] / 100, 0), new Vector3(data[2] / 100, 1, 1), MainManager.guisprites[58]).GetComponent<SpriteRenderer>();
				commandsprites[1].sortingOrder = 1;
				commandsprites[1].color = new Color(0.38f, 0.89f, 0.46f);
				// The cursor
				commandsprites[2] = MainManager.NewUIObject ("cursor", commandsprites[0].transform, new Vector3(0, 0.25f), new Vector3(0.45f, hudshakeintensity, 1), MainManager.cursorsprite[0]).GetComponent<SpriteRenderer>();
				commandsprites[2].sortingOrder = 2;
				commandsprites[2].transform.localEulerAngles = new Vector3(0, 0, 270);
				// The bar holder goes last
				commandsprites[3] = MainManager.NewUIObject("barholder", null, new Vector3(-7, 1, 10), new Vector3(1, 1, 1), MainManager.guisprites[62]).GetComponent<SpriteRenderer>();
				break;
			// Press a sequence of random buttons in order
			case ActionCommands.SequentialKeys:
				overridechallengeblock = true;
				// Looped bar sound on sound slot 9. The run loop raises
				// MainManager.sounds[9].pitch and stops slot 9 when it ends.
				MainManager.PlaySound("Barfill", 9, 1, 0.5f, true);
				// With one data entry there are just three bar sprites. With a second entry,
				// data[0] - 1 marker slots follow, one per hidden key after the first, so six keys
				// give eight slots.
				commandsprites = new SpriteRenderer[3 + (data.Length == 1 ? 0 : (int)data[0] - 1)];
                commandsprites[0] = MainManager.NewUIObject ("barbottom", null, new Vector3(-7, 1, 10), new Vector3(1, 1, 1), MainManager.guisprites[62]).GetComponent<SpriteRenderer>();
				// Slot 2 is created before slot 1 because the yellow fill in slot 1 is parented to
				// it.
				commandsprites[2] = MainManager.NewUIObject ("barbottomsmall", commandsprites[0].transform, new Vector3(2, 1, -0.1f), new Vector3(2, 1, 1), MainManager.guisprites[64], 2).GetComponent<SpriteRenderer>();
				commandsprites[1] = MainManager.NewUIObject ("bar", commandsprites[2].transform, Vector3.zero, Vector3.one, MainManager.guisprites[58], 10).GetComponent<SpriteRenderer>();
				commandsprites[1].color = Color.yellow;
				intdata = new int[(int)data[0]];
				buttons = new ButtonSprite[intdata.Length];
				float distfromcenter = 0;
				// Keys are drawn from 0 to 6. If any of them is a long button, every prompt is
				// spread 0.45 further out on each side.
				for(int i = 0; i < intdata.Length; i++){
					intdata[i] = Random.Range(0, 7);
					if(InputIOManager.InputIO.LongButton(intdata[i])){
						distfromcenter = .45f;
					}
				}
				for(int i = 0; i < intdata.Length; i++){
					Color dotcolor = Color.gray;
					if(i == 0){
						dotcolor = Color.white;
					}
					// X spreads the keys evenly from -distfromcenter to 5 + distfromcenter, so six
					// keys with no long button land at 0, 1, 2, 3, 4 and 5. In hidden mode, every
					// key but the first starts at y 999, away from the bar, until the run loop
					// moves it onto its marker.
					buttons[i] = new GameObject("Button" + i).AddComponent<ButtonSprite>().SetUp(intdata[i], -1, string.Empty, new Vector3(Mathf.Lerp(-distfromcenter, 5 + distfromcenter, 1 / (data[0] - 1) * i), data.Length == 1 || i == 0 ? 0 : 999, 8), Vector3.one * 0.65f, 2, commandsprites[0].transform, dotcolor);
					if(InputIOManager.InputIO.LongButton(intdata[i])){
						buttons[i].shrunkkey = true;
					}
				}
				if(data.Length > 1){
					for(int i = 3; i < commandsprites.Length; i++){
						// Slot 3 + k marks key k + 1 at the same evenly spaced x that key would
						// get with no long button, so with six keys the markers fall at 1 through
						// 5.
						commandsprites[i] = MainManager.NewUIObject("q", commandsprites[0].transform, new Vector3(Mathf.Lerp(0, 5, 1 / (data[0] - 1) * (i - 2)), 0, 8), Vector3.one * 0.75f, MainManager.guisprites[171]).GetComponent<SpriteRenderer>();
						commandsprites[i].sortingOrder = 10;
					}
				}
				// The run loop reads each key from intdata directly; presskey only mirrors the
				// first one.
				presskey = intdata[0];
				break;
			// A cursor slides along a bar past cues placed at increasing distances
			case ActionCommands.LongRandomBar:
				presskey = 4;
				// successfulchain counts cues that were hit. It is the only result this command
				// records, since its run loop never sets commandsuccess.
				successfulchain = 0;
				buttons = new ButtonSprite[1];
				buttons[0] = new GameObject("Button").AddComponent<ButtonSprite>().SetUp(presskey, -1, string.Empty, new Vector3(-5.2f, 2.35f, 10), Vector3.one * 0.75f, 2, MainManager.GUICamera.transform);
				// The bar
				commandsprites = new SpriteRenderer[3 + (int)data[0]];
				// Slot 0 is the bar, slot 1 a fill that starts at zero width, slot 2 the cursor,
				// and slots 3 onward hold one grey cue per data[0].
				commandsprites[0] = MainManager.NewUIObject("barbottom", null, new Vector3(-4.45f, 2.4f, 10), Vector3.one, MainManager.guisprites[81]).GetComponent<SpriteRenderer>();
				commandsprites[1] = MainManager.NewUIObject("barslide", commandsprites[0].transform, Vector3.zero, Vector3.one, MainManager.guisprites[82]).GetComponent<SpriteRenderer>();
				commandsprites[1].color = Color.yellow;
				commandsprites[1].transform.localScale = new Vector3(0, 1, 1);
				commandsprites[1].sortingOrder = 1;
				// The cursor
				commandsprites[2] = MainManager.NewUIObject ("cursor", commandsprites[0].transform, Vector3.zero, Vector3.one * 0.5f, MainManager.cursorsprite[0], 20).GetComponent<SpriteRenderer>();
				commandsprites[2].transform.localEulerAngles = new Vector3(180, 0, 90);
				// Cue positions are in the bar's local units; the cursor covers 0 to 8.55. The
				// first cue falls between data[1] and 2.0625. Each later cue lies at least 1 past
				// the previous one and below 8.25 divided by the cues still left, so with three
				// cues the upper limits are 2.0625, 4.125, then 8.25.
				internaldata = new float[(int)data[0]];
				for(int i = 0; i < (int)data[0]; i++){
					if(i > 0)
						internaldata[i] = Random.Range(internaldata[i - 1] + 1, 8.25f / ((int)data[0] - i));
					else
						internaldata[i] = Random.Range(data[1], 2.0625f);
					// The cues
					commandsprites[i + 3] = MainManager.NewUIObject ("Button", commandsprites[0].transform, new Vector3(internaldata[i], 0, hudshakeintensity), Vector3.one * 0.65f, MainManager.guisprites[42], 20).GetComponent<SpriteRenderer>();
					commandsprites[i + 3].color = Color.gray;
					commandsprites[i + 3].sortingOrder = 2 + i;
				}
				break;
			// Place the crosshairs over the target
			case ActionCommands.Crosshairs:
				presskey = 4;
				MainManager.PlaySound("Crosshair", 9, 1, 0.5f, true);
				commandsprites = new SpriteRenderer[2];
				Vector3 spawnpos = new Vector3();
				// data[1] picks the target. Zero or more is an enemydata index, while a negative
				// value -n means playerdata[n - 1], so -1 is the first player entry. Underground
				// enemies get a fixed half-unit lift instead of their height and cursor offset.
				if((int)data[1] >= 0){
					int testindex = (int)data[1];
					if(enemydata[testindex].position == BattlePosition.Underground)
						spawnpos = enemydata[testindex].battleentity.transform.position + Vector3.up / 2;
					else
						spawnpos = enemydata[testindex].battleentity.transform.position
							+ (Vector3.up * (enemydata[testindex].battleentity.height - 1)
							+ enemydata[testindex].cursoroffset);
				}
				else {
					int testindex = Mathf.Abs((int)data[1]) - 1;
					spawnpos = MainManager.instance.playerdata[testindex].battleentity.transform.position
						+ (Vector3.up * (MainManager.instance.playerdata[testindex].battleentity.height - 1)
						+ MainManager.instance.playerdata[testindex].cursoroffset);
				}
				for(int i = 0; i < 2; i++){
					// Both crosshair sprites start on the target in battle-map space on layer 15.
					// Slot 0 becomes the fixed target mark (sprite 93) and slot 1 the piece that
					// flies in.
					commandsprites[i] = MainManager.NewUIObject("cross" + i, battlemap.transform, spawnpos, Vector3.one, MainManager.guisprites[41], 10 + i).GetComponent<SpriteRenderer>();
					commandsprites[i].gameObject.layer = 15;
				}
				commandsprites[0].sprite = MainManager.guisprites[93];
				break;
			//Tap a random button that changes over time to fill a bar
			case ActionCommands.RandomTappingBar:
				// Shares TappingKey's setup. commandtype stays RandomTappingBar, so the random-key
				// branches inside that case still apply.
				goto case ActionCommands.TappingKey;
			// Hold down a button while a bar of pips fills up, ending on a release
			case ActionCommands.HoldKeyCountdown:
				// data[0] is the pip count and data[1] the key to hold. Slot 0 is the frame, and
				// slots 1 through data[0] are lit one per phase by the run loop.
				presskey = (int)data[1];
				buttons = new ButtonSprite[1];
				buttons[0] = new GameObject("Button").AddComponent<ButtonSprite>().SetUp(presskey, -1, string.Empty, new Vector3(-0.8f, 1, 10), Vector3.one * 0.75f, 2, MainManager.GUICamera.transform);
				commandsprites = new SpriteRenderer[(int)data[0] + 1];
				commandsprites[0] = MainManager.NewUIObject("barholder", null, new Vector3(-7, 1, 10), new Vector3(1, 1, 1), MainManager.guisprites[62]).GetComponent<SpriteRenderer>();
				CreatePips(1);
				break;
			// Press a button while it is lit to succeed a check
			case ActionCommands.PressKey:
				// data[0] is the key. Whether the prompt is lit comes from caninputcooldown in the
				// run loop.
				presskey = (int)data[0];
				commandsprites = new SpriteRenderer[1];
				commandsprites[0] = MainManager.NewUIObject ("Button", null, new Vector3(-6, 1.4f, 10), Vector3.one * 1.3f, MainManager.guisprites[42], 20).GetComponent<SpriteRenderer>();
				// If it's a second parameter and it's not zero, hide the button for multi-problem commands
				if(data.Length > 1 && data[1] > 0)
					commandsprites[0].enabled = false;
				break;
			// Tap the appropriate button to fill the bar completely before it drains
			case ActionCommands.TappingKey:
				MainManager.PlaySound("Barfill", 4, 1, 0.7f, true);
				// data[0] is either a key from 4 upward, which maps to prompt index presskey - 4,
				// or -1 for the mode that alternates keys 2 and 3. data[1] is the fill per press
				// and data[2] the drain. A fourth entry lets a full bar end the command early.
				presskey = (int)data[0];
				// The random tapping bar starts on a random key
				if(commandtype == ActionCommands.RandomTappingBar)
					presskey = Random.Range(4, 7);
				// Creates four prompts for keys 4 to 7 with only the active one shown, or two
				// prompts for keys 2 and 3, both shown.
				buttons = new ButtonSprite[presskey == -1 ? 2 : 4];
				internaldata = new float[1];
				commandsprites = new SpriteRenderer[2];
				commandsprites[0] = MainManager.NewUIObject("barholder", null, new Vector3(-7, 1.5f, 10), new Vector3(1, 1, 1), MainManager.guisprites[81]).GetComponent<SpriteRenderer>();
				commandsprites[1] = MainManager.NewUIObject("bar", commandsprites[0].transform, Vector3.zero, new Vector3(0, 1, 1), MainManager.guisprites[82]).GetComponent<SpriteRenderer>();
				commandsprites[1].sortingOrder = 1;
				commandsprites[1].color = Color.yellow;
				for(int i = 0; i < buttons.Length; i++){
					// The buttons to tap
					buttons[i] = new GameObject("Button" + i).AddComponent<ButtonSprite>().SetUp(presskey == -1 ? i + 2 : 4 + i, -1, string.Empty, new Vector3(2.35f, 1.5f, 10), Vector3.one * 0.75f, 2, MainManager.GUICamera.transform);
					// If it's the 00 key, show both, otherwise show only the one to tap
					buttons[i].gameObject.SetActive(presskey == -1 || i == presskey - 4);
				}
				// If it's the 00 key, just grab 2 for success
				if(presskey == -1)
					presskey = 2;
				break;
		}
		// Lays out RandomPressBar here rather than in the first switch. Its bar, zone and cursor
		// match MultiPressBar: data[0] to data[2] set the zone the same way and data[3] is the
		// speed.
		switch(commandtype){
			case ActionCommands.RandomPressBar:
				presskey = 4;
				buttons = new ButtonSprite[1];
				buttons[0] = new GameObject("Button").AddComponent<ButtonSprite>().SetUp(presskey, -1, string.Empty, new Vector3(-0.8f, 1, 10), Vector3.one * 0.75f, 2, MainManager.GUICamera.transform);
				commandsprites = new SpriteRenderer[4];
				commandsprites[0] = MainManager.NewUIObject("barbottom", null, new Vector3(-7, 1, 10), new Vector3(5, 1, 1), MainManager.guisprites[58]).GetComponent<SpriteRenderer>();
				commandsprites[0].color = Color.clear;
				internaldata = new float[2];
				internaldata[0] = Random.Range(data[0], data[1]);
				commandsprites[1] = MainManager.NewUIObject("barmiddle", commandsprites[0].transform, new Vector3(internaldata[0] / 100, 0), new Vector3(data[2] / 100, 1, 1), MainManager.guisprites[58]).GetComponent<SpriteRenderer>();
				commandsprites[1].sortingOrder = 1;
				commandsprites[1].color = new Color(0.38f, 0.89f, 0.46f);
				commandsprites[2] = MainManager.NewUIObject ("cursor", commandsprites[0].transform, new Vector3(0, 0.25f), new Vector3(0.45f, hudshakeintensity, 1), MainManager.cursorsprite[0]).GetComponent<SpriteRenderer>();
				commandsprites[2].sortingOrder = 2;
				commandsprites[2].transform.localEulerAngles = new Vector3(0, 0, 270);
				commandsprites[3] = MainManager.NewUIObject("barholder", null, new Vector3(-7, 1, 10), new Vector3(1, 1, 1), MainManager.guisprites[62]).GetComponent<SpriteRenderer>();
				break;
		}
		// Operate each action command
		switch(commandtype){
			//Tap a random button that changes over time to fill a bar
			case ActionCommands.RandomTappingBar:
				goto case ActionCommands.TappingKey;
			// Press when the moving crosshair lines up with the target
			case ActionCommands.Crosshairs:
				// data[0] is the number of hits needed and data[2] the minimum start distance of
				// the moving cross. An optional data[3] shortens the timer after each hit.
				EntityControl targetentity = null;
				combo = 0;
				if((int)data[1] >= 0){
					targetentity = enemydata[(int)data[1]].battleentity;
				}
				else {
					targetentity = MainManager.instance.playerdata[Mathf.Abs((int)data[1]) - 1].battleentity;
				}
				int maxpresses = (int)data[0];
				// Blocks presses for the first 10 ticks, and again after every hit.
				caninputcooldown = 10;
				float tempvol = 0;
				Vector3 randompos = Vector3.zero;
				// Rerolls until the start point is at least data[2] from the target in the screen
				// plane.
				do {
					randompos = MainManager.ClampMagnitude(MainManager.RandomVector(data[2] * 2), data[2], data[2]) + commandsprites[0].transform.position;
				} while(Vector2.Distance(
					new Vector2(randompos.x, randompos.y), new Vector2(commandsprites[0].transform.position.x, commandsprites[0].transform.position.y)) < data[2]
				);
				while(timer > 0){
					// Rotate
					for(int i = 0; i < commandsprites.Length; i++){
						commandsprites[i].transform.eulerAngles += new Vector3(0, 0, MainManager.TieFramerate(7));
					}
					// Move the crosshair toward the target over time
					commandsprites[1].transform.position = Vector3.LerpUnclamped(new Vector3(randompos.x, randompos.y, commandsprites[0].transform.position.z), commandsprites[0].transform.position, (1 - timer / initialtimer) * 1.15f);
					// Turns green only on ticks where the floored timer is a multiple of 3 and the
					// cross is within 0.75. A press within 0.85 still counts as a hit, so the
					// colour is only a hint.
					if(Mathf.FloorToInt(timer) % 3 == 0){
						if(Vector3.Distance(commandsprites[0].transform.position, commandsprites[1].transform.position) < 0.75f)
							commandsprites[1].color = Color.green;
					}
					// A press farther than 0.85 away fails the whole command at once.
					if(MainManager.GetKey(presskey, false) && caninputcooldown <= 0){
						if(Vector3.Distance(commandsprites[0].transform.position, commandsprites[1].transform.position) > 0.85f){
							MainManager.PlayBuzzer();
							commandsprites[1].color = Color.red;
							break;
						}
						else {
							// Stops any success word still on screen before starting a new one.
							if(wordroutine != null){
								StopCoroutine(wordroutine);
								Destroy(commandword.gameObject);
							}
							wordroutine = StartCoroutine(ShowSuccessWord(targetentity));
							commandsprites[1].color = Color.white;
							do {
								randompos = MainManager.ClampMagnitude(MainManager.RandomVector(data[2] * 2), data[2], data[2]) + commandsprites[0].transform.position;
							} while(Vector2.Distance(
								new Vector2(randompos.x, randompos.y), new Vector2(commandsprites[0].transform.position.x, commandsprites[0].transform.position.y)) < data[2]
							);
							// Each hit resets the countdown, optionally shortened by data[3]. With
							// initialtimer 60 and data[3] 5, the next approach lasts 55 ticks.
							maxpresses--;
							// Makes it so you can configure an initial timer and a timer decrement
							if(data.Length > 3){
								initialtimer -= data[3];
							}
							timer = initialtimer;
							combo++;
							// Mute the crosshair sound briefly and play a beep that goes up a pitch with each press
							tempvol = MainManager.sounds[9].volume;
							MainManager.sounds[9].volume = 0;
							MainManager.PlaySound("ACBeep", -1, 0.9f + combo / 10f, 1f - 0.075f * combo);
							yield return new WaitForSeconds(0.05f);
							MainManager.sounds[9].volume = tempvol;
							caninputcooldown = 10;
						}
					}
					// Do this down here because there's a frame where the position doesn't change until input is handled
					if(maxpresses == 0){
						commandsprites[0].enabled = false;
						commandsprites[1].enabled = false;
						commandsuccess = true;
						break;
					}
					if(caninputcooldown > 0){
						caninputcooldown -= MainManager.TieFramerate(1);
					}
					timer -= MainManager.TieFramerate(1);
					yield return null;
				}
				MainManager.StopSound(9);
				doingaction = false;
				// If not every press landed, it's a miss
				if(!commandsuccess)
					commandsprites[1].color = Color.red;
				else
					MainManager.PlaySound("AtkSuccess");
				// Half-second pause with the red or plain cross still visible.
				yield return EventControl.halfsec;
				break;
			// Slide a cursor back and forth and press the button while it is over the marked part of the bar
			case ActionCommands.RandomPressBar:
				yield return new WaitForSeconds(0.35f);
				MainManager.PlaySound("Crosshair", 9, 0.9f, 0.25f, true);
				// Doubled so the cursor gets one initialtimer to slide out and another to slide
				// back. While timer is above initialtimer, temptimer grows by data[3] per tick,
				// then shrinks. With initialtimer 100 and data[3] 2, the cursor reaches the far
				// end after 50 ticks and is back after 100.
				timer *= 2;
				float temptimer = 0;
				while(timer > 0){
					// Slide until it reaches good part or doesn't get pressed on time
					commandsprites[2].transform.localPosition = new Vector3(temptimer / initialtimer, commandsprites[2].transform.localPosition.y);
					if(MainManager.GetKey(presskey, false)){
						// A hit needs the cursor, read as a percentage, inside the zone from
						// internaldata[0] to internaldata[0] + data[2], ends included.
						if(commandsprites[2].transform.localPosition.x * 100 >= internaldata[0])
							if(commandsprites[2].transform.localPosition.x * 100 <= internaldata[0] + data[2]){
								commandsuccess = true;
								buttons[0].basesprite.color = new Color(0.75f, 0.75f, 0.75f);
							}
						// Outside demo mode, any press ends the command, hit or miss. In demo mode
						// a miss only buzzes and the cursor keeps moving.
						if(!demomode || commandsuccess){
							doingaction = false;
							MainManager.StopSound(9);
							yield return EventControl.sec;
							break;
						}
						else if(demomode){
							if(!commandsuccess)
								MainManager.PlayBuzzer();
						}
					}
					timer -= MainManager.TieFramerate(data[3]);
					temptimer += MainManager.TieFramerate((timer / initialtimer > 1 ? 1 : -1) * data[3]);
					// In demo mode the out-and-back pass restarts instead of ending.
					if(demomode && timer < 0){
						timer = initialtimer * 2;
						temptimer = 0;
					}
					yield return null;
				}
				MainManager.StopSound(9);
				break;
			// Button that shrinks to get pressed on time
			case ActionCommands.PressKeyTimer:
				bool pressed = false;
				commandsuccess = false;
				while(timer > 0){
					// The outline shrinks from twice its size to nothing. hudshakeintensity is
					// subtracted from the fraction, which Vector3.Lerp clamps to 0..1.
					commandsprites[1].transform.localScale = Vector3.Lerp(
						Vector3.one * 2, Vector3.zero,
						1 - timer / initialtimer - hudshakeintensity
					);
					if(buttons[0].basesprite != null)
						buttons[0].basesprite.color = timer < defaultpresstime ? Color.white : Color.gray;
					if(!pressed){
						// If the button is pressed on the same frame
						if(MainManager.GetKey(presskey)){
							pressed = true;
							doingaction = false;
							// A press while more than defaultpresstime remains, or with more than
							// one key down, is a miss.
							if(timer > defaultpresstime || MainManager.MultipleKeys(false) > 1){
								MainManager.PlayBuzzer();
								commandsprites[0].color = Color.red;
							}
							else {
								MainManager.PlaySound("Ding2");
								commandsuccess = true;
								commandsprites[0].color = Color.green;
							}
							yield return EventControl.halfsec;
							break;
						}
						// If the wrong button is pressed
						else if(MainManager.GetKey(-4)){
							pressed = true;
							commandsuccess = false;
							MainManager.PlayBuzzer();
							commandsprites[0].color = Color.red;
						}
					}
					timer -= MainManager.TieFramerate(1);
					yield return null;
				}
				break;
			// Wait for the pips to fill, then press the shown button
			case ActionCommands.RandomPressKeyTimer:
				yield return new WaitForSeconds(0.15f);
				// One phase per pip plus a final press phase. With data[1] = 3 there are four
				// phases. Slots 2, 3 and 4 light after the first three, with a beep only after the
				// first two, and the fourth phase is the press window.
				maxpresses = (int)data[1] + 1;
				for(int i = 0; i < maxpresses; i++){
					timer = initialtimer;
					// On the last pip, replace the ? with the button prompt
					if(i == maxpresses - 1){
						MainManager.PlaySound("ACReady");
						// The press window lasts a fixed 45 ticks; earlier phases each last
						// initialtimer ticks.
						timer = 45;
						buttons[0].gameObject.SetActive(true);
						if(letters[0] != null)
							Destroy(letters[0].gameObject);
					}
					while(timer > 0){
						if(i == maxpresses - 1){
							// Only a lone press of presskey wins, and any other key ends the
							// command as a miss. If the window runs out, commandsuccess stays
							// false.
							if(MainManager.GetKey(presskey, false) && MainManager.MultipleKeys(false) == 1){
								commandsuccess = true;
								doingaction = false;
								break;
							}
							// Any other key fails
							else if(MainManager.AnyKeyButThis(presskey, false)){
								commandsuccess = false;
								doingaction = false;
								break;
							}
						}
						timer -= MainManager.TieFramerate(1);
						yield return null;
					}
					// Make the next pip yellow and play the beep sound
					if(i + 1 < commandsprites.Length - 1){
						commandsprites[i + 2].color = Color.yellow;
						if(i + 1 < commandsprites.Length - 2)
							MainManager.PlaySound("ACBeep");
					}
				}
				break;
			// Slide a cursor across in time and press the button
			case ActionCommands.MultiPressBar:
				yield return new WaitForSeconds(0.35f);
				while(timer > 0){
					// Slide until it reaches good part or doesn't get pressed on time
					commandsprites[2].transform.localPosition = new Vector3(1 - timer / initialtimer, commandsprites[2].transform.localPosition.y);
					if(MainManager.GetKey(presskey, false)){
						if(commandsprites[2].transform.localPosition.x * 100 >= internaldata[0])
							if(commandsprites[2].transform.localPosition.x * 100 <= internaldata[0] + data[2]){
								commandsuccess = true;
								buttons[0].basesprite.color = new Color(0.75f, 0.75f, 0.75f);
							}
						doingaction = false;
						yield return EventControl.sec;
						break;
					}
					timer -= MainManager.TieFramerate(data[3]);
					yield return null;
				}
				break;
			// Press the button as the cursor passes each cue, missed cues turn red
			case ActionCommands.LongRandomBar:
				yield return new WaitForSeconds(0.35f);
				temptimer = 0;
				int pipindex = 0;
				maxpresses = Mathf.RoundToInt(data[0]);
				// temptimer rises by timer each tick until it reaches 1, so timer acts as the
				// speed here; a timer of 0.01 takes about 100 ticks. The cursor sits at temptimer
				// * 8.55 along the bar.
				while(temptimer < 1){
					// Fill the bar up as time goes on
					commandsprites[1].transform.localScale = new Vector3(temptimer, 1, 1);
					commandsprites[2].transform.localPosition = new Vector3(temptimer * 8.55f, 0.25f);
					if(pipindex < maxpresses){
						// Once the cursor is more than 1 unit past the current cue, that cue
						// counts as missed and the next cue becomes current.
						if(temptimer * 8.55f > internaldata[pipindex] + 1){
							commandsprites[3 + pipindex].color = Color.red;
							MainManager.PlayBuzzer();
							pipindex++;
						}
						if(MainManager.GetKey(presskey, false) && pipindex < maxpresses){
							// A press within 0.45 of the current cue hits it. A press anywhere
							// else uses up that cue as a miss, so each cue takes exactly one
							// press.
							if(MainManager.GetDistance(temptimer * 8.55f, internaldata[pipindex]) < 0.45f){
								successfulchain++;
								commandsprites[3 + pipindex].color = Color.yellow;
							}
							else {
								commandsprites[3 + pipindex].color = Color.red;
								MainManager.PlayBuzzer();
							}
							pipindex++;
							MainManager.PlaySound(pipindex == maxpresses ? "ACReady" : "ACBeep");
						}
					}
					temptimer += MainManager.TieFramerate(timer);
					yield return null;
				}
				break;
			// Press the keys in order before time runs out
			case ActionCommands.SequentialKeys:
				pipindex = 0;
				combo = 0;
				yield return null;
				for(int i = 1; i < intdata.Length; i++){
					if(buttons[i] != null)
						if(buttons[i].basesprite != null)
							buttons[i].basesprite.color = Color.gray;
				}
				while(timer > 0){
					// Pitch stays at 1 until half the time has passed, then climbs to 1.5 at zero.
					// With 25% left it is 0.5 + 0.75 = 1.25.
					MainManager.sounds[9].pitch = Mathf.Clamp(0.5f + (1 - timer / initialtimer), 1, 1.5f);
					// Drain the bar as time goes on
					commandsprites[1].transform.localScale = new Vector3(timer / initialtimer, 1, 1);
					// Only the current key, intdata[pipindex], advances the sequence.
					if(MainManager.GetKey(intdata[pipindex], false)){
						buttons[pipindex].basesprite.color = Color.green;
						// If the keys are hidden, move the next key into the place of its marker and hide the marker
						if(data.Length > 1 && pipindex < intdata.Length - 1){
							// In hidden mode, the next key moves onto its marker in slot 3 +
							// pipindex, and that marker is turned off.
							buttons[pipindex + 1].transform.localPosition = commandsprites[3 + pipindex].transform.localPosition;
							commandsprites[3 + pipindex].gameObject.SetActive(false);
						}
						pipindex++;
						combo++;
						// barfill measures progress against six keys, so three keys give 0.5. Lerp
						// clamps, so sequences longer than six stay at 1.
						barfill = Mathf.Lerp(0, 1, (float)pipindex / 6);
						// Each beep is pitched up by pipindex * hudshakeintensity; the last key
						// plays ACReady at pitch 1.
						MainManager.PlaySound(pipindex < intdata.Length ? "ACBeep" : "ACReady", -1, pipindex < intdata.Length ? 1 + pipindex * hudshakeintensity : 1, 1);
						if(pipindex < intdata.Length)
							buttons[pipindex].basesprite.color = Color.white;
					}
					else if(MainManager.GetKey(-4, false)){
						buttons[pipindex].basesprite.color = Color.red;
						commandsuccess = false;
						MainManager.PlayBuzzer();
						// With infinitecommand set, a miss leaves doingaction and the slot 9 loop
						// running, because the code after the loop restarts the sequence.
						if(!infinitecommand){
							doingaction = false;
							MainManager.StopSound(9);
						}
						yield return EventControl.halfsec;
						break;
					}
					// Exits once all keys are pressed
					if(pipindex >= intdata.Length){
						commandsuccess = true;
						doingaction = false;
						infinitecommand = false;
						barfill = 1;
						MainManager.StopSound(9);
						yield return EventControl.halfsec;
						break;
					}
					timer -= MainManager.TieFramerate(1);
					yield return null;
				}
				// Repeats after a miss or timeout while infinitecommand is set. The same keys in
				// intdata are reused, timer and progress reset, and the case runs from the top
				// again. Completing every key clears infinitecommand, which ends the repeat.
				if(infinitecommand && !commandsuccess){
					timer = initialtimer;
					barfill = 0;
					buttons[0].basesprite.color = Color.white;
					pipindex = 0;
					combo = 0;
					goto case ActionCommands.SequentialKeys;
				}
				MainManager.StopSound(9);
				break;
			case ActionCommands.TappingKey:
				overridechallengeblock = true;
				// Integer Random.Range, so the first key change comes after 70 to 99 ticks. Later
				// changes use 70 to 149.
				float keytimer = Random.Range(70, 100);
				// infinite keeps the loop going after timer runs out.
				while(timer > 0 || infinite){
					// The slot 4 bar sound rises from pitch 1 to 2 as the bar fills. The drawn bar
					// eases toward barfill by 0.2 of the gap each tick instead of jumping.
					MainManager.sounds[4].pitch = Mathf.Clamp(barfill + 1, 1, 2);
					commandsprites[1].transform.localScale = new Vector3(
						Mathf.Lerp(commandsprites[1].transform.localScale.x, barfill, MainManager.TieFramerate(0.2f))
						, 1, 1);
					// Flash button every few ticks
					if(Mathf.FloorToInt(timer) % 3 == 0 && internaldata[0] <= 0){
						// 00 key
						if((int)data[0] == -1){
							// In the alternating mode, the second prompt moves right of the first,
							// and the two swap white and grey on each flash.
							buttons[1].transform.localPosition = new Vector3(3.5f, 1.5f, 10);
							if(buttons[0].basesprite != null){
								if(buttons[0].basesprite.color == Color.gray){
									buttons[0].basesprite.color = Color.white;
									buttons[1].basesprite.color = Color.gray;
								}
								else {
									buttons[0].basesprite.color = Color.gray;
									buttons[1].basesprite.color = Color.white;
								}
							}
						}
						else {
							if(buttons[presskey - 4].basesprite != null)
								if(buttons[presskey - 4].basesprite.color == Color.gray)
									buttons[presskey - 4].basesprite.color = Color.white;
								else
									buttons[presskey - 4].basesprite.color = Color.gray;
						}
						internaldata[0] = 3;
					}
					if(MainManager.GetKey(presskey, false)){
						// Halved due to press being registered on both frames it's in contact
						barfill += MainManager.TieFramerate(data[1]) / 80 
							* (MainManager.fps == 0 && MainManager.vsync == 0 ? 0.5f : 1);
						if((int)data[0] == -1){
							// In the alternating mode, each counted press switches the wanted key
							// between 2 and 3, so the two keys must be pressed in turn.
							presskey = presskey == 2 ? 3 : 2;
						}
					}
					// Switch keys for random tapping bar
					if(commandtype == ActionCommands.RandomTappingBar && keytimer <= 0){
						presskey = Random.Range(4, 7);
						for(int i = 0; i < buttons.Length; i++)
							buttons[i].gameObject.SetActive(i == presskey - 4);
						keytimer = Random.Range(70, 150);
					}
					else
						keytimer -= MainManager.TieFramerate(1);
					// Decrease what's already filled
					barfill -= MainManager.TieFramerate(Mathf.Clamp(data[2], 1, data[1] / 2) / 100) / 2;
					barfill = Mathf.Clamp01(barfill);
					// If it's filled completely, exit out of the bar
					if(barfill >= 1 && data.Length > 3){
						MainManager.PlaySound("ACReady");
						commandsuccess = true;
						commandsprites[1].color = Color.green;
						commandsprites[1].transform.localScale = Vector3.one;
						break;
					}
					internaldata[0] -= MainManager.TieFramerate(1);
					timer -= MainManager.TieFramerate(1);
					yield return null;
				}
				// Stops the slot 4 sound and hides the prompts whether the bar filled or time ran
				// out.
				MainManager.StopSound(4, hudshakeintensity);
				for(int i = 0; i < buttons.Length; i++)
					buttons[i].gameObject.SetActive(false);
				yield return new WaitForSeconds(0.35f);
				break;
			case ActionCommands.HoldKeyCountdown:
				yield return new WaitForSeconds(0.15f);
				// One phase per pip plus a final release phase. With data[0] = 3 there are four
				// phases: slots 1, 2 and 3 light after the first three, the last with ACReady. In
				// the fourth, the key must be let go before the timer ends.
				maxpresses = (int)data[0] + 1;
				for(int i = 0; i < maxpresses; i++){
					timer = initialtimer;
					if(i == maxpresses - 1){
						buttons[0].basesprite.color = new Color(1, 1, 1);
					}
					else {
						buttons[0].basesprite.color = new Color(0.75f, 0.75f, 0.75f);
					}
					while(timer > 0){
						// Releasing during the last phase ends it at once. Holding through it
						// leaves the key down at the check below, so the command ends without
						// success.
						if(i == maxpresses - 1 && !MainManager.GetKey(presskey, true)){
							timer = 0;
						}
						timer -= MainManager.TieFramerate(1);
						yield return null;
					}
					// In demo mode, the last phase waits for a release instead of ending while the
					// key is held.
					if(i == maxpresses - 1 && demomode){
						while(MainManager.GetKey(presskey, true)){
							yield return null;
						}
					}
					// Success needs the key up after the last phase.
					if(i == maxpresses - 1 && !MainManager.GetKey(presskey, true)){
						commandsuccess = true;
						doingaction = false;
						yield return new WaitForSeconds(0.3f);
					}
					else if(!MainManager.GetKey(presskey, true) && i > 0){
						if(demomode){
							while(!MainManager.GetKey(presskey, true)){
								yield return null;
							}
						}
						else {
							doingaction = false;
							break;
						}
					}
					if(i < commandsprites.Length - 1){
						commandsprites[i + 1].color = Color.yellow;
						MainManager.PlaySound(i == commandsprites.Length - 2 ? "ACReady" : "ACBeep");
					}
				}
				break;
			case ActionCommands.PressKey:
				// Timer detection
				float inputcooldown = 0;
				// Loops until killinput is set; both exits below set it before breaking.
				while(!killinput){
					// The prompt is lit while caninputcooldown is above zero. This case only
					// lowers that value, so the window opens only when other code raises it.
					if(caninputcooldown > 0){
						commandsprites[0].color = Color.yellow;
					}
					else {
						commandsprites[0].color = new Color(0.75f, 0.75f, 0.75f);
					}
					// Input detection
					if(MainManager.GetKey(presskey, false)){
						// A press wins only while the prompt is lit and no press of presskey came
						// in the last 20 ticks. Each press that does not win restarts that 20-tick
						// lockout.
						if(caninputcooldown > 0 && inputcooldown <= 0){
							doingaction = false;
							commandsuccess = true;
							caninputcooldown = 0;
							yield return EventControl.sec;
							killinput = true;
							break;
						}
						// This prevents you from being detecting as mashing, in case you press it on the exact same frame as it appears
						inputcooldown = 20;
					}
					// A wrong button triggers a failure
					else if(MainManager.GetKey(-4, false)){
						commandsuccess = false;
						killinput = true;
						doingaction = false;
						caninputcooldown = 0;
						yield return EventControl.sec;
						break;
					}
					if(inputcooldown > 0){
						inputcooldown -= MainManager.TieFramerate(1);
					}
					caninputcooldown -= MainManager.TieFramerate(1);
					yield return null;
				}
				commandsprites[0].color = new Color(0.75f, 0.75f, 0.75f);
				break;
		}
		// For every command, one more frame passes before FinishAction runs.
		yield return null;
		FinishAction();
	}
}

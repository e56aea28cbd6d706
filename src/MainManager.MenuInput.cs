using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class MainManager : MonoBehaviour {
    /// <summary>
    /// Core music switch that the other ChangeMusic overloads funnel into. It stops any running
    /// switch, starts SwitchMusic for the given slot, then records the clip's Musics enum index in
    /// musicids[id]. A null clip records -1. lastmusic is updated only when the recorded index is 0
    /// or higher.
    /// </summary>
    public static void ChangeMusic(AudioClip musicclip, float fadespeed, int id, bool seamless = false) {
        // Only the newest switch keeps running; the handle of the previous coroutine is dropped in
        // favour of the new one.
        if (musiccoroutine != null) instance.StopCoroutine(musiccoroutine);
        musiccoroutine = instance.StartCoroutine(SwitchMusic(musicclip,fadespeed,id,seamless));
        if (musicclip != null) {
            // Enum.Parse needs the clip's asset name to match a Musics member exactly, or it
            // throws ArgumentException. The stored value is that member's integer value.
            musicids[id] = (int)Enum.Parse(typeof(Musics),musicclip.name);
        } else musicids[id] = -1;
        // Silence (-1) never overwrites lastmusic, so it keeps the last real track that was
        // requested.
        if (musicids[id] > -1) lastmusic = musicids[id];
    }

    /// <summary>
    /// Loads from Resources at "Audio/Music/&lt;name&gt;" into slot 0. Resources.Load returns null
    /// for a missing asset, which ends up recorded as silence (-1).
    /// </summary>
    public static void ChangeMusic(string musicclip, float fadespeed) {
        ChangeMusic(Resources.Load<AudioClip>("Audio/Music/"+musicclip),fadespeed,0);
    }

    /// <summary>
    /// Returns the index of the first entry in sounds that is playing a clip with this exact name,
    /// or -1 if there is none. Sources with a null clip are skipped before the name is compared.
    /// </summary>
    public static int SoundIsPlaying(string name) {
        for (int i=0; i<sounds.Length; i++) {
            if (sounds[i].isPlaying && sounds[i].clip != null && sounds[i].clip.name == name) return i;
        }
        return -1;
    }

    /// <summary>
    /// Two-argument form that targets music slot 0.
    /// </summary>
    public static void ChangeMusic(AudioClip musicclip, float fadespeed) {
        ChangeMusic(musicclip, fadespeed, 0);
    }

    /// <summary>
    /// Same loading path as the string overload above, but for any slot id.
    /// </summary>
    public static void ChangeMusic(string musicclip, float fadespeed, int id) {
        ChangeMusic(Resources.Load<AudioClip>("Audio/Music/"+musicclip),fadespeed,id);
    }

    /// <summary>
    /// Plays the current map's selected track when a map is loaded, its music array is non-empty
    /// and musicid is not negative. Otherwise it fades to silence. Both routes go through the 0.075
    /// default fade on slot 0.
    /// </summary>
    public static void ChangeMusic() {
        if (map != null && map.music != null && map.music.Length > 0 && map.musicid > -1) ChangeMusic(map.music[map.musicid]);
        else ChangeMusic((AudioClip)null);
    }

    /// <summary>
    /// Indexes map.music directly, so a map must be loaded and mapid must be inside the array.
    /// </summary>
    public static void ChangeMusic(int mapid) {
        ChangeMusic(map.music[mapid]);
    }

    /// <summary>
    /// A null name fades to silence at speed 0.1. Any other name is loaded from the music folder
    /// and fades at the same speed.
    /// </summary>
    public static void ChangeMusic(string musicclip) {
        if (musicclip == null) ChangeMusic((AudioClip)null,0.1f);
        else ChangeMusic(Resources.Load<AudioClip>("Audio/Music/"+musicclip),0.1f);
    }

    /// <summary>
    /// Default fade speed 0.075 on slot 0.
    /// </summary>
    public static void ChangeMusic(AudioClip musicclip) {
        ChangeMusic(musicclip,0.075f);
    }

    /// <summary>
    /// Checks the consecutive KeyCode values JoystickButton0 up to JoystickButton0+diaglimit-1.
    /// hold chooses between Input.GetKey (held) and Input.GetKeyDown (pressed this frame).
    /// </summary>
    private static bool AnyJoyKey(bool hold) {
        for (int i=0; i < diaglimit; i++) {
            if (!hold && Input.GetKeyDown(KeyCode.JoystickButton0 + i)) return true;
            if (hold && Input.GetKey(KeyCode.JoystickButton0 + i)) return true;
        }
        return false;
    }

    /// <summary>
    /// True when any of the four stick axes reported by InputIO is non-zero.
    /// </summary>
    private static bool AnyJoyStick() {
        return (InputIOManager.InputIO.JoyStick(0) != 0 || InputIOManager.InputIO.JoyStick(2) != 0 ||
           InputIOManager.InputIO.JoyStick(1) != 0 || InputIOManager.InputIO.JoyStick(3) != 0);
    }

    /// <summary>
    /// Runs once per frame at the end of Update and decides whether controller mode is on. Outside
    /// consoles, a key or mouse press with no joystick button or axis activity turns it off.
    /// Controller activity, a console, or forcecontrollerupdate turns it on and picks a layout id
    /// (joyid) before the button mapping is reloaded.
    /// </summary>
    private void GetJoystick() {
        // With usejoystick at 0 on a non-console platform, controller mode is always turned off.
        if (usejoystick > 0 || InputIOManager.InputIO.IsConsole) {
            // Input.anyKeyDown also counts mouse buttons, so clicking the mouse switches back to
            // keyboard mode as well.
            if (!InputIOManager.InputIO.IsConsole && 
                Input.anyKeyDown && 
                !AnyJoyKey(false) && !AnyJoyStick()) 
            joystick = false;
            else if (forcecontrollerupdate || (!joystick && (InputIOManager.InputIO.IsConsole || AnyJoyKey(false) || AnyJoyStick()))) {
                // Clearing the flag makes the layout detection run once per request, not every
                // frame.
                forcecontrollerupdate = false;
                joystick = true;
                 // usejoystick 4 takes forcejoystick as the layout and 2 uses layout 0. Values 1
                 // and 3 detect the layout from controller names. Values 5 and above keep the
                 // current joyid.
                 if (usejoystick == 4) {
                    joyid = forcejoystick;
                 }  else if (usejoystick == 2) {
                    joyid = 0;
                } else if (usejoystick < 5) {
                    // The default case covers every platform that is not one of the console cases
                    // listed below.
                    switch (Application.platform) {
                        default:
                        string[] controllers = Controllers();
                        for (int i = 0; i < controllers.Length; i++) {
                            // With usejoystick 1, the first connected controller decides the
                            // layout. With 3, only the controller at index forcejoystick is
                            // inspected.
                            if (usejoystick < 3 || i == forcejoystick) {
                                // The first matching test wins, so the exact and specific names
                                // come before the broad substrings. For example, a name equal to
                                // "Wireless Gamepad" gets 2 before the wider "Wireless" test could
                                // give 1. Names that match nothing fall back to 0.
                                if (controllers[i].Contains("Fight Pad Pro")) joyid = 7;
                                else if (controllers[i] == "Bluetooth Gamepad   " || controllers[i].Contains("PC/PS3/Android")) joyid = 6;
                                else if (controllers[i].Contains("ðñò")) joyid = 5;
                                else if (controllers[i] == "Wireless Gamepad") joyid = 2;
                                else if (controllers[i].Contains("Xbox") || controllers[i].Contains("XBOX")) joyid = 0;
                                else if (controllers[i].Contains("Wireless") || controllers[i].Contains("PS4") ||
                                    controllers[i].Contains("Sony") || controllers[i].Contains("tation")
                                    || controllers[i].Contains("PLAYSTATION") || controllers[i].Contains("3 TURBO")) joyid = 1;
                                else joyid = 0;
                                // Logs the detected controller name to the Unity console.
                                print(controllers[i]);
                                // Leaves the for loop after the first controller that is
                                // considered. The break after the loop then ends the default case.
                                break;
                            }
                        } break;
                        // Console platforms get a fixed layout id without inspecting controller
                        // names.
                        case RuntimePlatform.Switch:
                            joyid = 2; break;
                        case RuntimePlatform.PS4:
                            joyid = 1; break;
                        case RuntimePlatform.XboxOne:
                            joyid = 0; break;
                    }
                }
                // Rebuilds the button mapping so that it matches the joyid chosen above.
                InputIOManager.InputIO.GetJoyButtons();
            }
        } else joystick = false;
        // While controller mode is active outside consoles, the screen is kept from sleeping.
        // Otherwise the system's own sleep timeout is restored.
        if (joystick && !InputIOManager.InputIO.IsConsole) Screen.sleepTimeout = SleepTimeout.NeverSleep;
        else Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// Redraws a page from the dialogue history (diagstring) while the player backtracks. The page
    /// shown is chosen by currentdialogue and drawn in colour 7.
    /// </summary>
    private static void ShowBackDialogue() {
        DestroyAllChildren(instance.textbox);
        // ToArray copies the history on every call; currentdialogue must be below its Count.
        string backdialogue = diagstring.ToArray()[currentdialogue];
        // In battle, runs of three spaces and then runs of two are removed. For example, "a   b"
        // and "a  b" both become "ab".
        if (battle != null) backdialogue = backdialogue.Replace("   ",string.Empty).Replace("  ",string.Empty);
        // The first character is read directly, so the history entry must not be empty. One
        // leading space is dropped.
        if (backdialogue[0] == ' ') backdialogue = backdialogue.Remove(0, 1);
        instance.StartCoroutine(SetText("|color,7|"+backdialogue,Vector3.zero,instance.textbox));
    }

    /// <summary>
    /// Returns true when the skill can be paid for. With badge 72 equipped or a negative cost, the
    /// player pays in HP and must keep at least 1. For example, hp 10 with cost -9 passes (9 &gt;=
    /// 9), while cost -10 fails. Otherwise the shared tp pool must cover the cost.
    /// </summary>
    private static bool HasSkillCost(int tpcost, int playerid) {
        if (BadgeIsEquipped(72,playerid) || tpcost < 0) return instance.playerdata[playerid].hp-1 >= Mathf.Abs(tpcost);
        else return instance.tp >= tpcost;
    }

    /// <summary>
    /// Rotates obj's euler angles from their starting value to target over frametime frames, using
    /// SmoothLerp or a plain Lerp. Vector3.Lerp works per component and clamps t to 1, so the last
    /// step lands exactly on target, and 350 to 10 turns the long way through 180.
    /// </summary>
    public static IEnumerator Spin(Transform obj, Vector3 target, float frametime, bool smooth) {
        float i = 0;
        Vector3 s = obj.eulerAngles;
        do {
            if (smooth) obj.eulerAngles = SmoothLerp(s,target,i/frametime);
            else obj.eulerAngles = Vector3.Lerp(s,target,i/frametime);
            // Advances the frame counter by TieFramerate(1) each frame. The loop continues until i
            // reaches frametime+1, so the last lerp has t of 1 or more.
            i += TieFramerate(1);
            yield return null;
        } while (i < frametime+1);
    }

    /// <summary>
    /// Auto-repeat for a held direction. keyhold[0] must first climb past 15, then it returns true
    /// each time keyhold[1] reaches 7. With framestep 1, that gives one true about every 8 frames
    /// after the initial delay. The counters are shared by all directions and are only cleared by
    /// ResetKeyHold.
    /// </summary>
    public static bool KeyHold(Directions direction) {
        if (GetKey((int)direction,true)) {
            //keyhold: 0 = how long the key has been held for, 1 = movement interval, (for example: for every X seconds frames, move the player)
            if (keyhold[0] > 15) {
                // The interval counter resets to 0 on each repeat, so the cadence stays steady
                // while the key is held.
                if (keyhold[1] >= 7) {
                    keyhold[1] = 0;
                    return true;
                } else keyhold[1] += framestep;
            } else keyhold[0] += framestep;
        }
        return false;
    }

    /// <summary>
    /// Clears the repeat counters only when none of the four direction keys (0–3) is held. Moving
    /// from one held direction to another therefore keeps the fast repeat.
    /// </summary>
    public static void ResetKeyHold() {
        if (!GetKey(0,true) && !GetKey(1,true) && !GetKey(2,true) && !GetKey(3,true)) {
            keyhold[0] = 0;
            keyhold[1] = 0;
        }
    }

    /// <summary>
    /// Per-frame menu input, active once basicload is set. It handles dialogue advancing,
    /// backtracking and skipping; choice and number/letter prompts; and item, skill and quest
    /// lists. It finishes with controller detection. inputcooldown must be at or below 0 for most
    /// actions, and the values set here (5, 10, 15, 20) are the delays before the next one is
    /// accepted.
    /// </summary>
    private void Update() {
        if (basicload) {
            if (message) {
                // Plain dialogue input only applies when neither a prompt nor a list is open.
                if (!prompt && itemlist == null) {
                    if (blinker != null) {
                        // The blinker is shown only while text is waiting for the player.
                        if (waitinput) blinker.enabled = true;
                        else blinker.enabled = false;
                    }
                    // When currentdialogue equals diagstring.Count, the live text is on screen. A
                    // confirm then resumes waiting text, or sets skiptext to fast-forward text
                    // that is still printing. Otherwise the player is browsing history and steps
                    // forward one page.
                    if (GetKey(4,false) || GetKey(5,false)) {
                        if (currentdialogue == diagstring.Count) {
                            if (inputcooldown <= 0) {
                                if (waitinput) {
                                    waitinput = false;
                                    PlaySound(Resources.Load<AudioClip>("Audio/Sounds/Confirm1"), -1, 0.4f, 0.5f);
                                    inputcooldown = 10;
                                } else skiptext = true;
                            }
                        } else {
                            inputcooldown = 10;
                            PlaySound(Resources.Load<AudioClip>("Audio/Sounds/Confirm1"), -1, 0.6f, 0.5f);
                            currentdialogue++;
                            // Stepping forward past the last history page removes the history view
                            // and returns to the live text.
                            if (currentdialogue == diagstring.Count) {
                                DestroyText(instance.textbox);
                                waitinput = false;
                            }
                            else ShowBackDialogue();
                        }
                    } else if (GetKey(6,false) && !notextbacktrack) {
                        if (currentdialogue > 0 && waitinput && textbox != null && inputcooldown <= 0) {
                            inputcooldown = 10;
                            PlaySound("FunnyStep2", -1, 1, 0.5f);
                            // The first step back from the live text appends the current text
                            // (tempdiag, reflowed by OrganizeLines) to history, and backtracking
                            // keeps this from happening twice. Example: with Count 2 and
                            // currentdialogue 2, the append makes Count 3 and the decrement shows
                            // page 1. Two forward presses later currentdialogue reaches 3 = Count
                            // and the live text returns.
                            if (currentdialogue == diagstring.Count && !backtracking) {
                                diagstring.Add(OrganizeLines(tempdiag.Replace("  ",string.Empty),linebr,fontdsize,fontdtype));
                                ResetDiag();
                                backtracking = true;
                            }
                            currentdialogue--;
                            ShowBackDialogue();
                        }
                    } else if (GetKey(5,true) && inputcooldown <= 0 && !noskip && !inlist && currentdialogue == diagstring.Count) {
                        isholdingskip = true;
                        if (waitinput) PlaySound(Resources.Load<AudioClip>("Audio/Sounds/Confirm1"), -1, 0.6f, 0.5f);
                        waitinput = false;
                        skiptext = true;
                        inputcooldown = 20;
                    }
                } else if (prompt && inputcooldown <= 0) {
                    // The cursor eases toward the selected row. Child 1 gives the x anchor and
                    // child 1+option gives the row's y, with a 0.25 offset on each.
                    if (!numberprompt && cursor != null) {
                        cursor.transform.localPosition = Vector3.Lerp(cursor.transform.localPosition,
                            new Vector3(promptbox.GetChild(1).localPosition.x - 0.25f,promptbox.GetChild(1+option).localPosition.y + 0.25f,10),TieFramerate(0.2f));
                    }

                    if (blinker != null) blinker.enabled = false;

                    // Choice prompts wrap, so 0 moves to maxoptions-1. In number prompts, the -555
                    // grid mode moves up one row of width flagvar[1], clamped to the grid. Other
                    // number prompts jump to 0. flagvar[5] records the direction for the
                    // blank-cell skip below.
                    if (GetKey(0,false) || KeyHold(Directions.Up)) {
                        PlayScrollSound();
                        if (!numberprompt) {
                            option--;
                            if (option < 0) option = maxoptions-1;
                        }
                        else {
                            if (instance.flagvar[0] == -555) {
                                option = Mathf.Clamp(option-flagvar[1],0,maxoptions-1);
                            } else option = 0;
                            flagvar[5] = 0;
                        }
                    }
                    else if (GetKey(1,false) || KeyHold(Directions.Down)) {
                        // Mirror of the up case: choice prompts wrap to 0, and grid mode moves
                        // down one row.
                        PlayScrollSound();
                        if (!numberprompt) {
                            option++;
                            if (option >= maxoptions) option = 0;
                        }
                        else {
                            if (instance.flagvar[0] == -555) {
                                option = Mathf.Clamp(option+flagvar[1],0,maxoptions-1);
                            } else option = maxoptions-1;
                            flagvar[5] = 1;
                        }
                    } else if (!GetKey(2,true) && !GetKey(3,true)) ResetKeyHold();

                    if (numberprompt) {
                        // Key 8 jumps the cursor to the last option, the exit button in grid mode.
                        if (GetKey(8) && inputcooldown <= 0) {
                            option = maxoptions - 1;
                        }
                        // When letter entry is active (letterprompt above -1), key 6 cycles
                        // letterprompt through 0–3 and rebuilds the grid in the prompt box's
                        // current colour.
                        if (GetKey(6,false) && letterprompt > -1 && inputcooldown <= 0) {
                            letterprompt ++;
                            if (letterprompt >= 4) letterprompt = 0;
                            CreateLetterPrompt(letterprompt,instance.promptbox.GetComponentInChildren<SpriteRenderer>().color);
                        }
                        else if (GetKey(2,false) || KeyHold(Directions.Left)) {
                            PlayScrollSound();
                            if (option > 0) {
                                option--;
                                if (instance.flagvar[0] == -555 && (option+1)%flagvar[1] == 0 && option < maxoptions-4) option += flagvar[1];
                            }
                            else if (instance.flagvar[0] == -555) option += flagvar[1]-1;
                            flagvar[5] = 2;
                        }
                        else if (GetKey(3,false) || KeyHold(Directions.Right)) {
                            PlayScrollSound();
                            // Moving right is bounded one lower when letters are active. In grid
                            // mode, stepping onto a multiple of the row width wraps back to that
                            // row's start. Example with width 10: 9 becomes 10, then 0.
                            if (option < maxoptions+(letterprompt > -1 ? -1 : 0)) {
                                option++;
                                if (instance.flagvar[0] == -555 && option%flagvar[1] == 0 && option < maxoptions-1) option -= flagvar[1];
                            }
                            flagvar[5] = 3;
                        } else if (!GetKey(0,true) && !GetKey(1,true)) ResetKeyHold();
                    }
                    // After a grid move, the cursor keeps stepping in the last direction while it
                    // sits on a blank in the character layout flagstring[1], clamped to the option
                    // range, and then clears flagvar[5]. This is an else-if chain with confirm, so
                    // a frame that moved the cursor does not also confirm.
                    if (numberprompt && flagvar[0] == -555 && flagvar[5] > -1) {
                        while (option < flagstring[1].Length-1 && flagstring[1][option] == ' ') {
                            switch (flagvar[5]) {
                                case 0: option = option - flagvar[1]; break;
                                case 1: option = option + flagvar[1]; break;
                                case 2: option--; break;
                                case 3: option++; break;
                            }
                            option = Mathf.Clamp(option,0,maxoptions-1);
                        }
                        flagvar[5] = -1;
                    }
                    else if (GetKey(4,false)) {
                        // Confirm. A choice prompt stores the picked option in promptpick and
                        // closes the prompt.
                        PlaySound("Confirm",-1);
                        inputcooldown = 5;
                        if (!numberprompt) {
                            promptpick = option;
                            prompt = false;
                            skiptext = false;
                        }
                        else {
                            // In grid mode, options below maxoptions-3 append the character at
                            // that cell. The last three options are delete, space and exit. Text
                            // goes into flagstring[listtype] up to flagvar[10] characters. Example
                            // with maxoptions 40: 0–36 type, 37 deletes, 38 adds a space, 39
                            // exits. Exit needs non-empty text and reads listredirect.Value, so
                            // listredirect must be set.
                            promptpick = 0;
                            if (instance.flagvar[0] == -555) {
                                if (option < maxoptions-3) {
                                    if (flagstring[listtype].Length < flagvar[10]) {
                                        flagstring[listtype] += string.Empty+flagstring[1][option];
                                        RefreshNumberPrompt();
                                    } else PlayBuzzer();
                                }
                                else if (option == maxoptions-3) {
                                    if (flagstring[listtype].Length > 0) {
                                        flagstring[listtype] = flagstring[listtype].Remove(flagstring[listtype].Length-1);
                                        RefreshNumberPrompt();
                                    } else PlayBuzzer();
                                } else if (option == maxoptions-2) {
                                    if (flagstring[listtype].Length < flagvar[10]) {
                                        flagstring[listtype] += " ";
                                        RefreshNumberPrompt();
                                    } else PlayBuzzer();
                                } else if (option == maxoptions-1) //Exit Button
                                    if (flagstring[listtype].Length > 0) {
                                        promptpointers = new int[]{listredirect.Value};
                                        prompt = false;skiptext = false;
                                    } else PlayBuzzer();
                            }
                            else
                            if (option < 10) {
                                // Numeric keypad: options 0–9 append that digit to flagstring[0],
                                // up to flagvar[10] characters. A full buffer plays the buzzer.
                                if (flagstring[0].Length < flagvar[10]) {
                                    flagstring[0] += string.Empty+option;
                                    RefreshNumberPrompt();
                                } else PlayBuzzer();
                            }
                            else if (option == 10) { 
                                // Option 10 confirms. Empty input follows listcancel. Otherwise
                                // Convert.ToInt32 turns the digits into flagvar[listtype], for
                                // example "042" gives 42, and then listredirect is followed.
                                // Strings outside the Int32 range throw, so the flagvar[10] length
                                // limit bounds the value.
                                if (flagstring[0].Length == 0) promptpointers = new int[]{listcancel};
                                else {
                                    flagvar[listtype] = Convert.ToInt32(flagstring[0]);
                                    promptpointers = new int[]{listredirect.Value};
                                }
                                prompt = false; skiptext = false;
                            } else 
                                if (flagstring[0].Length > 0) {
                                    // Any option above 10 is a backspace, and it buzzes when the
                                    // buffer is empty.
                                    flagstring[0] = flagstring[0].Remove(flagstring[0].Length-1);
                                    RefreshNumberPrompt();
                                } else PlayBuzzer();
                        }
                        // Runs after every confirm in both prompt kinds.
                        ResetDiag(false);
                    } else if (GetKey(5,false)) {
                        // Cancel in a number prompt: outside grid mode it closes the prompt
                        // through listcancel. In grid mode it acts as a backspace and buzzes when
                        // the text is empty.
                        if (numberprompt) {
                            PlaySound("Cancel",10);
                            if (instance.flagvar[0] != -555) {
                                promptpick = 0;
                                promptpointers = new int[]{listcancel};
                                prompt = false; inputcooldown = 15; skiptext = false;
                                ResetDiag(false);
                            }
                            else if (flagstring[listtype].Length > 0) {
                                flagstring[listtype] = flagstring[listtype].Remove(flagstring[listtype].Length-1);
                                RefreshNumberPrompt();
                            }
                            else PlayBuzzer();
                        }
                        else if (listcancel > -1) {
                            // A choice prompt is cancelled only when listcancel is -1 or above;
                            // that option then becomes the answer. Otherwise cancel does nothing.
                            PlaySound("Cancel", 10);
                            skiptext = false;
                            inputcooldown = 10;
                            promptpick = listcancel;
                            option = listcancel;
                            prompt = false;
                            skiptext = false;
                        }
                    }
                }
            }
            // The list branch runs whether or not a message is open.
            if (itemlist != null) {
                // Equivalent to !pause || inbattle, so lists in battle take input even while
                // paused. For example, with inbattle false and pause true, input is ignored.
                if ((!inbattle && !pause) || inbattle) {
                    if (inputcooldown <= 0) {
                        // While selling, showmoney is set to 10 every frame so the money display
                        // stays up.
                        if (listsell) showmoney = 10;
                        // Cursor x depends on the list: -7.3 for the quest board, -3.1 for the
                        // diaglimit list (the one confirmed as a language choice below) and 2 for
                        // the rest. y drops one lineheight per listcursor step.
                        if (cursor != null) {
                            if (questboardobj == null) {
                                if (listtype == diaglimit) {//Needed update thanks to Xbox sillyness
                                    cursor.transform.localPosition = Vector3.Lerp(cursor.transform.localPosition,new Vector3(-3.1f, 0.25f - listcursor * lineheight, 10),TieFramerate(0.2f));
                                }
                                else cursor.transform.localPosition = Vector3.Lerp(cursor.transform.localPosition,new Vector3(2f, 0.75f - listcursor * lineheight, 10),TieFramerate(0.2f));
                            } else {
                                cursor.transform.localPosition = Vector3.Lerp(cursor.transform.localPosition,
                                    new Vector3(-7.3f, 2.8f - listcursor * lineheight, 10),TieFramerate(0.2f));
                            }
                        }
                        // The list is redrawn only if the move actually changed option.
                        int prevoption = option;

                        if (GetKey(0,false) || KeyHold(Directions.Up)) {
                            UpdateList(true);
                            if (option != prevoption) ShowItemList(listtype,listpos,listdesc, listsell);
                        }
                        else if (GetKey(1,false) || KeyHold(Directions.Down)) {
                            UpdateList(false);
                            if (option != prevoption) ShowItemList(listtype,listpos,listdesc, listsell);
                        }
                        else if (GetKey(2,false)) {
                            // Left pages up by listammount single steps. On the quest board it
                            // switches to the previous board, cycling listtype through 14–16 (14
                            // wraps to 16).
                            if (questboardobj == null) {
                                for (int i = 0; i < listammount; i++) UpdateList(Directions.Up);
                                if (option != prevoption) ShowItemList(listtype,listpos,listdesc, listsell);
                            } else {
                                PlaySound("PageFlip");
                                ResetList();
                                listtype--;
                                if (listtype < 14) listtype = 16;
                                UpdateQuestBoard();
                                ShowItemList(listtype,listpos,true,false);
                            }
                        }
                        else if (GetKey(3,false)) {
                            // Right pages down. On the quest board it cycles the other way (16
                            // wraps to 14).
                            if (questboardobj == null) {
                                for (int i = 0; i < listammount; i++) UpdateList(Directions.Down);
                                if (option != prevoption) ShowItemList(listtype,listpos,listdesc, listsell);
                            }
                            else {
                                PlaySound("PageFlip");
                                ResetList();
                                listtype++;
                                if (listtype > 16) listtype = 14;
                                UpdateQuestBoard();
                                ShowItemList(listtype,listpos,true,false);
                            }
                        } else ResetKeyHold();

                        // Confirm dispatches by context. On the quest board it accepts a quest or
                        // removes one. The diaglimit list selects a language, and negative
                        // listtype means a skill list. Other lists feed battle actions, or store
                        // the choice in flagvar[storeid] outside battle. Lists 17 and 18 simply
                        // close.
                        if (GetKey(4,false)) {
                            PlaySound("Confirm",10);
                            listcanceled = false;
                            if (savelastlist) {
                                overridedlist = SaveList();//saved to set current cursor pos after list closes, should've used the indexing of a array but OH WELL
                                savelastlist = false;
                            }
                            if (questboardobj != null) {
                                // On board 14, a pick with listvar value 0 cannot be taken and
                                // buzzes. A valid pick closes the board, turns the party toward
                                // the caller and opens its quest prompt, with the quest id stored
                                // in flagvar[0].
                                if (listtype == 14 && boardcaller != null) {
                                    if (listvar[option] != 0) {
                                        CloseQuestBoard();
                                        EntityControl caller = GetEntity(boardcaller.data[0]);
                                        for (int i = 0; i < playerdata.Length; i++) {
                                            playerdata[i].entity.FaceTowards(caller.transform.position);
                                        }
                                        StartCoroutine(SetText("|questprompt|"+GetDialogueText(boardcaller.data[1]), true, Vector3.zero,caller.transform,caller.npcdata));
                                        flagvar[0] = listvar[option];
                                        DestroyList();
                                    } else PlayBuzzer();
                                }
                                else if (Convert.ToInt32(map.name) == 0) {
                                    // Off board 14, a quest is removed from its board only when
                                    // the map's name parses as 0. Convert.ToInt32 throws
                                    // FormatException for non-numeric names.
                                    instance.boardquests[listtype-14].Remove(listvar[option]);
                                    CloseQuestBoard();
                                    DestroyList();
                                }
                            }
                            else if (listtype == diaglimit) {
                                // Sets the language, reloads settings and variables, and restarts
                                // the intro of the StartMenu found in the scene.
                                languageid = listvar[option];
                                InputIOManager.InputIO.LoadSettings(true);
                                SetVariables(); DestroyList();
                                StartCoroutine(FindObjectOfType<StartMenu>().Intro());
                            }
                            else if (listtype < 0) {
                                // listtype -1 refers to player 0, -2 to player 1, and so on.
                                int playerid = Mathf.Abs(listtype)-1;
                                int tpcost = GetTPCost(playerid,option);
                                instance.flagvar[0] = tpcost;
                                // Despite its name, noskillcost is true when the cost can be paid.
                                bool noskillcost = HasSkillCost(tpcost,playerid);
                                if (battle.CanSkill(listvar[option]) && noskillcost) {
                                    battle.SetItem(listvar[option]); DestroyList();
                                }
                                else {
                                    // An unaffordable skill flashes a HUD sprite red: the player's
                                    // own sprite when paying in HP, otherwise index 3.
                                    if (!noskillcost) hudsprites[BadgeIsEquipped(72,playerid) ? playerid : 3].color = Color.red;
                                    PlayBuzzer();
                                }
                            }
                            else if (listtype != 18 && listtype != 17) {
                                if (instance.inbattle)
                                {
                                    // For the strategy list: 0 needs AllPartyFree or exactly one
                                    // living player, 1 needs spying not disabled, and 2 and 3 are
                                    // always accepted. Other battle lists accept any pick.
                                    if (battle.currentaction != BattleControl.Pick.StrategyList ||
                                        (battle.currentaction == BattleControl.Pick.StrategyList &&
                                         ((option == 1 && !battle.disablespy) || (option == 0 && (AllPartyFree() || GetAlivePlayerAmmount() == 1)) || option == 3 || option == 2))) {  battle.SetItem(listvar[option]); DestroyList();  }
                                    else PlayBuzzer();
                                }
                                else {
                                    flagvar[storeid] = listvar[option];
                                    int id = listtype;
                                    // Lists 1 and 2 read the same itemdata table as list 0.
                                    if (id == 2 || id == 1) id = 0;
                                    // For a valid pick with listtype below 22, flagstring[0] gets
                                    // column 0 of the entry, from badgedata for list 3 and
                                    // itemdata otherwise. Selling sets flagvar[10] to half of
                                    // column 4, floored and clamped to 1–999. Example: 25 gives
                                    // 12, and 1 gives 0, which is clamped to 1.
                                    if (listvar[option] > -1 && listtype < 22) {
                                        flagstring[0] = (listtype == 3 || listtype == 32) ? badgedata[listvar[option],0] : itemdata[id,listvar[option],0];
                                        if (listsell) flagvar[10] = Mathf.Clamp(Mathf.FloorToInt(Convert.ToInt32(itemdata[id,listvar[option],4])/2), 1, 999);
                                    }
                                    DestroyList();
                                }
                            } else DestroyList();
                        } else if (GetKey(5,false) && listtype != diaglimit) {
                            // Cancel does not work in the diaglimit list. Otherwise the board
                            // closes with its camera position, battle cancels its list, or
                            // listredirect is set to listcancel.
                            PlaySound("Cancel",10);
                            listcanceled = true;
                            inputcooldown = 15;
                            instance.skiptext = false;
                            if (questboardobj != null) {
                                CloseQuestBoard();
                                SaveCameraPosition(false);
                            } else if (battle != null) {
                                battle.CancelList();
                            }else listredirect = listcancel;
                            DestroyList();
                        }
                    }
                }
            }
            // Controller detection runs after input has been processed each frame.
            GetJoystick();
        }
    }

    /// <summary>
    /// Fades the renderer's material colour to color over frametime frames, then back to the
    /// original, and finally clears templetter. Reading render.material gives the renderer its own
    /// material instance. The != null checks use Unity's destroyed-object test, so a destroyed
    /// renderer ends the coroutine.
    /// </summary>
    public static IEnumerator TempColor(Color color, float frametime, SpriteRenderer render) {
        float i = 0;
        Color c = render.material.color;
        do {
            if (render != null) render.material.color = Color.Lerp(c,color,i/frametime);
            else yield break;
            yield return null;
            i += TieFramerate(1);
        } while (i < frametime+1);
        // The counter restarts for the return fade, and the extra yield holds the peak colour for
        // one frame.
        i = 0;
        yield return null;
        do {
            if (render != null) render.material.color = Color.Lerp(color,c,i/frametime);
            else yield break;
            yield return null;
            i += TieFramerate(1);
        } while (i < frametime+1);
        if (render != null) render.material.color = c;
        templetter = null;
    }

    /// <summary>
    /// Maps fontid through FontID. The font is set only when fontid is inside fonts, but fontmat is
    /// indexed without a check, so it must cover the id. The shader always comes from fontmat[0].
    /// </summary>
    public static void SetFont(TextMesh letter, int fontid) { //For Templetters
        fontid = FontID(fontid);
        if (fontid < fonts.Length) letter.font = fonts[fontid];
        MeshRenderer renderer = letter.gameObject.GetComponent<MeshRenderer>();
        renderer.material = fontmat[fontid];
        renderer.material.shader = fontmat[0].shader;
    }

    /// <summary>
    /// Shows text as pop-up letters, one TextMesh per non-space character, 0.05 s apart, each
    /// growing to scale 2 and optionally given a rainbow effect. After showtime it shrinks each
    /// letter in turn and destroys it 2 s later, then clears templetter. A null spacebreaks becomes
    /// {-1}, which matches no index.
    /// </summary>
    public static IEnumerator TempLetters(string text, int[] spacebreaks, bool rainbow, Vector3 posLeave0ToCenter, float showtime) {
        TextMesh[] roundletter = new TextMesh[text.Length];
        if (spacebreaks == null) spacebreaks = new int[]{-1};
        float space = 0;
        List<int> breaks = new List<int>(spacebreaks);
        for (int i = 0; i < roundletter.Length; i++) {
            // Spaces get no letter object and no delay, so they leave null slots that the shrink
            // loop skips.
            if (text[i] == ' ') continue;
            if (breaks.Contains(i)) space++;
            roundletter[i] = GetEmptyLetter();
            roundletter[i].text = string.Empty+text[i];
            DialogueAnim anim = roundletter[i].gameObject.AddComponent<DialogueAnim>();
            if (rainbow) {
                FontEffects eff = roundletter[i].gameObject.AddComponent<FontEffects>();
                eff.SetEffects(false,false,true,false,false,2,i);
            }
            anim.targetscale = Vector3.one * 2;
            anim.shrinkspeed = punctuationdelay;
            // WaitForSeconds uses scaled time, so Time.timeScale changes the reveal speed.
            yield return new WaitForSeconds(0.05f);
        }
        yield return new WaitForSeconds(showtime);
        for (int i = 0; i < roundletter.Length; i++) {
            if (roundletter[i] != null) {
                roundletter[i].GetComponent<DialogueAnim>().shrink = true;
                // The 2 s delay on Destroy leaves time for the shrink animation.
                Destroy(roundletter[i].gameObject,2f);
                yield return new WaitForSeconds(0.05f);
            }
        }
        templetter = null;
    }

    /// <summary>
    /// Lerps a renderer's material colour to target with the same frame counting as Spin.
    /// </summary>
    public static IEnumerator GradualColor(Renderer obj, Color target, float frametime) {
        Color source = obj.material.color;
        float i = 0;
        do {
            obj.material.color = Color.Lerp(source,target,i/frametime);
            i += TieFramerate(1);
            yield return null;
        } while (i < frametime+1);
    }

    /// <summary>
    /// SpriteRenderer variant that lerps .color instead of the material. The sprite flag only
    /// distinguishes the overload.
    /// </summary>
    public static IEnumerator GradualColor(SpriteRenderer obj, Color target, float frametime, bool sprite) {
        Color source = obj.color;
        float i = 0;
        do {
            obj.color = Color.Lerp(source,target,i/frametime);
            i += TieFramerate(1);
            yield return null;
        } while (i < frametime+1);
    }

    /// <summary>
    /// Sorts the quest board pages so that the selected board (listtype 14–16) sits on top at order
    /// 5. With board 14 selected, the others get -22, -24. With 16 selected, they get -20, -18.
    /// Each page's text goes one order above its page.
    /// </summary>
    private static void UpdateQuestBoard() {
        instance.questboardobj.GetChild(5).gameObject.SetActive(listtype == 14);//show signature area if viewing user board
        Transform questobj = instance.questboardobj.GetChild(1);
        // The array can include questobj's own renderer, so the loop starts at 1 and the parent
        // check keeps only direct child pages.
        Renderer[] questarray = questobj.GetComponentsInChildren<Renderer>();
        int boardid = 0;
        for (int i = 1; i < questarray.Length; i++) {
            if (questarray[i].transform.parent == questobj) {
                if (boardid == listtype - 14) questarray[i].sortingOrder = 5;
                else if (listtype - 14 == 0) questarray[i].sortingOrder = -20 - (boardid * 2);
                else questarray[i].sortingOrder = -20 + (boardid * 2);
                Renderer[] textarray = questarray[i].transform.GetChild(0).GetComponentsInChildren<Renderer>();
                for (int u = 0; u < textarray.Length; u++) {
                    textarray[u].sortingOrder = questarray[i].sortingOrder + 1;
                }
                boardid++;
            }
        }
    }

    private void CloseQuestBoard() {
        Destroy(questboardobj.GetChild(3).gameObject);//For some reason the dots doesn't get destroyed
        Destroy(questboardobj.GetChild(4).gameObject);//For some reason the left arrow doesn't get destroyed
        for (int i = 0; i < questboardobj.childCount; i++) {
            // Destroy is deferred to the end of the frame, so childCount and GetChild indexes stay
            // valid during this loop.
            if (questboardobj.GetChild(i) != null) DestroyText(questboardobj.GetChild(i));
        }
        //fix for buttons being unresponsive
        ButtonSprite[] buttons = questboardobj.GetComponentsInChildren<ButtonSprite>();
        for (int i = 0; i < buttons.Length; i++) buttons[i].transform.parent = questboardobj.GetChild(0);
        DialogueAnim[] dialogues = questboardobj.GetComponentsInChildren<DialogueAnim>();
        // Each remaining DialogueAnim is told to shrink during the 0.1 s before the board object
        // is destroyed.
        for (int i = 0; i < dialogues.Length; i++) dialogues[i].shrink = true;
        Destroy(questboardobj.gameObject,0.1f);
        // Closing the board also resets player state: a 20-step action cooldown, and minipause and
        // inlist cleared.
        player.actioncooldown = 20;
        minipause = false;
        inlist = false;
    }

    /// <summary>
    /// Closes the open item list. It adds a shrink animation and destroys the list after 0.5 s,
    /// removes the cursor at once and stores the last option in listoption. It then resets option
    /// and listY to -1.
    /// </summary>
    public void DestroyList() {
        // Nulling itemlist right after starting the delayed destroy stops Update's list branch
        // from the next frame, while the shrink plays out.
        itemlist.gameObject.AddComponent<DialogueAnim>().shrink = true;
        Destroy(itemlist.gameObject,0.5f);
        itemlist = null; Destroy(cursor.gameObject);
        skiptext = false;
        listoption = option;//Bug if 0 (false) could lead make some item reselected again, example: opening the shop
        option = -1;listY = -1;
    }
}

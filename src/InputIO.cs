using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace InputIOManager
{
    /// <summary>
    /// The key bindings, the controller buttons and the files of the game: the settings file and the
    /// save slots, all kept in Application.persistentDataPath. Key ids are the ones GetKey takes:
    /// 0 up, 1 down, 2 left, 3 right, 4 confirm, 5 cancel, 6 switch, 7 EXP toggle, 8 pause.
    /// </summary>
    public static class InputIO
    {
        /// <summary>
        /// Keyboard binding of each key id. The rebinding list (list type 19) has one row per entry.
        /// </summary>
        public static KeyCode[] keys;

        /// <summary>
        /// Controller button of each key id (for the directions, a d-pad button when one is bound).
        /// KeyCode.None means the id has no button.
        /// </summary>
        public static KeyCode[] joybuttons;

        public static readonly KeyCode[] defaultkeys = new KeyCode[]
        {
            KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
            KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.Return
        };

        // Controller buttons for confirm, cancel, switch, EXP toggle and pause (ids 4 to 8); the
        // directions come from the stick and the d-pad axes.
        static readonly int[] defaultjoybuttons = new int[] { -1, -1, -1, -1, 0, 1, 2, 3, 7 };

        // JoyStick(0..3): stick X, stick Y, d-pad X, d-pad Y. Y is positive up.
        static readonly string[] axes = new string[] { "Horizontal", "Vertical", "DPadX", "DPadY" };

        // A stick counts as pushed past this much.
        public const float deadzone = 0.5f;

        public const string settingsfile = "settings.dat";

        // The save file's own encoding: each character below 128 is XORed with this sequence, so
        // the same call encodes and decodes and the text stays plain ASCII where it was.
        static readonly byte[] encryptkey = new byte[] { 0x13, 0x37, 0x2A, 0x55, 0x0F, 0x61, 0x3C, 0x48 };

        // The six challenge modes a save slot shows (line 0 of a save): flags 613 and up, the
        // block of flags the battle code reads as challenge rules (613, 614, 615).
        static readonly int[] challengeflags = new int[] { 613, 614, 615, 616, 617, 618 };

        public static bool IsEditor
        {
            get { return Application.isEditor; }
        }

        public static bool IsConsole
        {
            get
            {
                return Application.platform == RuntimePlatform.Switch || Application.platform == RuntimePlatform.PS4 ||
                    Application.platform == RuntimePlatform.XboxOne;
            }
        }

        /// <summary>
        /// Run once on the first boot: default bindings and controller buttons. LoadSettings replaces
        /// the bindings with the saved ones.
        /// </summary>
        public static void StartUp()
        {
            keys = (KeyCode[])defaultkeys.Clone();
            GetJoyButtons();
        }

        /// <summary>
        /// Refreshes the controller buttons after the controller (MainManager.joyid) or the binding
        /// mode changed. In mode 5 the buttons are the player's own (MainManager.joybinds, -55 for
        /// none); otherwise every layout uses the default buttons.
        /// </summary>
        public static void GetJoyButtons()
        {
            joybuttons = new KeyCode[defaultkeys.Length];
            for (int i = 0; i < joybuttons.Length; i++)
            {
                int button = defaultjoybuttons[i];
                if (MainManager.usejoystick == 5 && i < MainManager.joybinds.Length && MainManager.joybinds[i] != -55)
                {
                    button = Mathf.Abs(MainManager.joybinds[i]);
                }
                joybuttons[i] = button < 0 ? KeyCode.None : KeyCode.JoystickButton0 + button;
            }
        }

        /// <summary>
        /// -1, 0 or 1 for an axis: 0 stick X, 1 stick Y, 2 d-pad X, 3 d-pad Y.
        /// </summary>
        public static int JoyStick(int axis)
        {
            float value = Input.GetAxisRaw(axes[axis]);
            if (value > deadzone)
            {
                return 1;
            }
            if (value < -deadzone)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The name of the key bound to id, as the button glyphs write it (for example "Z" or
        /// "UpArrow").
        /// </summary>
        public static string KeyboardString(int id)
        {
            return keys[id].ToString();
        }

        /// <summary>
        /// A key whose name is longer than one character, other than an arrow, takes a wider button
        /// (the same rule the line wrapping uses for |button| glyphs).
        /// </summary>
        public static bool LongButton(int id)
        {
            string name = KeyboardString(id);
            return name.Length > 1 && !name.Contains("Arrow");
        }

        static string FilePath(string file)
        {
            return Path.Combine(Application.persistentDataPath, file);
        }

        public static string ReadFile(string file)
        {
            return File.ReadAllText(FilePath(file), Encoding.UTF8);
        }

        static void WriteFile(string file, string text)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath(file), text, new UTF8Encoding(false));
        }

        public static bool SaveExists(int slot)
        {
            return File.Exists(FilePath("save" + slot + ".dat"));
        }

        /// <summary>
        /// The save file's encoding, its own inverse: Encrypt(Encrypt(text)) is text.
        /// </summary>
        public static string Encrypt(string text)
        {
            StringBuilder s = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                s.Append(c < 128 ? (char)(c ^ encryptkey[i % encryptkey.Length]) : c);
            }
            return s.ToString();
        }

        /// <summary>
        /// Writes the current game to save slot MainManager.saveslot in the 18 lines that
        /// MainManager.Load reads. The position is savepos, or where the player stands.
        /// </summary>
        public static bool Save(Vector3? savepos)
        {
            try
            {
                MainManager m = MainManager.instance;
                Vector3 pos = savepos ?? MainManager.player.transform.position;
                string[] lines = new string[18];

                List<string> seg = new List<string> { Number(pos.x), Number(pos.y), Number(pos.z) };
                for (int i = 0; i < challengeflags.Length; i++)
                {
                    seg.Add(m.flags[challengeflags[i]].ToString());
                }
                seg.Add(m.playerdata[0].entityname.Replace(",", string.Empty));
                lines[0] = string.Join(",", seg);

                string[] party = new string[m.playerdata.Length];
                for (int i = 0; i < party.Length; i++)
                {
                    MainManager.BattleData d = m.playerdata[i];
                    party[i] = string.Join(",", d.trueid, d.hp, d.maxhp, d.basehp, d.atk, d.baseatk, d.def, d.basedef);
                }
                lines[1] = string.Join("@", party);

                lines[2] = string.Join(",", m.partylevel, m.partyexp, m.neededexp, m.basetp, m.tp, m.money,
                    Convert.ToInt32(MainManager.map.name), m.areaid, m.bp, m.maxbp, m.maxitems, m.maxstorage,
                    m.clockhour, m.clockmin, m.clocksec, MainManager.SaveProgressIcons());

                lines[3] = JoinLists(m.avaliablebadgepool);
                lines[4] = JoinLists(m.badgeshops);
                lines[5] = JoinLists(m.boardquests);
                lines[6] = JoinLists(m.items);
                lines[7] = JoinRows(m.badges);
                lines[8] = JoinRows(m.samiramusics);
                lines[9] = JoinRows(m.statbonus);

                string[] library = new string[m.librarystuff.GetLength(0)];
                for (int i = 0; i < library.Length; i++)
                {
                    string[] row = new string[m.librarystuff.GetLength(1)];
                    for (int j = 0; j < row.Length; j++)
                    {
                        row[j] = m.librarystuff[i, j].ToString();
                    }
                    library[i] = string.Join(",", row);
                }
                lines[10] = string.Join("@", library);

                lines[11] = string.Join(",", m.flags);
                string[] strings = new string[m.flagstring.Length];
                for (int i = 0; i < strings.Length; i++)
                {
                    strings[i] = m.flagstring[i] ?? string.Empty;
                }
                lines[12] = string.Join("|SPLIT|", strings);
                lines[13] = string.Join(",", m.flagvar);
                lines[14] = string.Join(",", m.regionalflags);
                lines[15] = string.Join(",", m.crystalbflags);
                lines[16] = string.Join(",", m.extrafollowers);

                string[] encounters = new string[m.enemyencounter.GetLength(0)];
                for (int i = 0; i < encounters.Length; i++)
                {
                    string[] row = new string[m.enemyencounter.GetLength(1)];
                    for (int j = 0; j < row.Length; j++)
                    {
                        row[j] = m.enemyencounter[i, j].ToString();
                    }
                    encounters[i] = string.Join(",", row);
                }
                lines[17] = string.Join("@", encounters);

                string text = string.Join("\n", lines);
                WriteFile("save" + MainManager.saveslot + ".dat", IsConsole ? text : Encrypt(text));
                return true;
            }
            catch (Exception e)
            {
                Debug.Log("Save failed: " + e.Message);
                return false;
            }
        }

        static string Number(float value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        // Lists of ints: ',' between the ints, '@' between the lists.
        public static string JoinLists(List<int>[] lists)
        {
            string[] s = new string[lists.Length];
            for (int i = 0; i < s.Length; i++)
            {
                s[i] = string.Join(",", lists[i]);
            }
            return string.Join("@", s);
        }

        static string JoinRows(List<int[]> rows)
        {
            string[] s = new string[rows.Count];
            for (int i = 0; i < s.Length; i++)
            {
                s[i] = string.Join(",", rows[i]);
            }
            return string.Join("@", s);
        }

        /// <summary>
        /// Boot (languagepicked false): reads the settings file when there is one (language, volumes,
        /// screen, controller, key bindings), applies them, and with the language known sets the game
        /// variables as a boot with a known language does; with no file the defaults stay and the
        /// language is still to be picked. After the language pick (true): the defaults with the
        /// picked language are applied and written as the settings file.
        /// </summary>
        public static void LoadSettings(bool languagepicked)
        {
            if (!languagepicked && File.Exists(FilePath(settingsfile)))
            {
                string[] lines = ReadFile(settingsfile).Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    int split = lines[i].IndexOf('=');
                    if (split > 0)
                    {
                        ReadSetting(lines[i].Substring(0, split), lines[i].Substring(split + 1));
                    }
                }
            }
            MainManager.ApplySettings();
            if (languagepicked)
            {
                SaveSettings();
            }
            else if (MainManager.languageid > -1)
            {
                MainManager.instance.SetVariables();
            }
        }

        static void ReadSetting(string name, string value)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            switch (name)
            {
                case "language": MainManager.languageid = Convert.ToInt32(value, c); break;
                case "musicvolume": MainManager.musicvolume = Convert.ToSingle(value, c); break;
                case "soundvolume": MainManager.soundvolume = Convert.ToSingle(value, c); break;
                case "bleepvolume": MainManager.bleepvolume = Convert.ToSingle(value, c); break;
                case "fps": MainManager.fps = Convert.ToInt32(value, c); break;
                case "vsync": MainManager.vsync = Convert.ToInt32(value, c); break;
                case "fullscreen": MainManager.fullscreen = Convert.ToBoolean(value); break;
                case "resolution": MainManager.resolutionindex = Convert.ToInt32(value, c); break;
                case "lowshadows": MainManager.lowshadows = Convert.ToBoolean(value); break;
                case "lowtexture": MainManager.lowtexture = Convert.ToBoolean(value); break;
                case "outline": MainManager.enableoutline = Convert.ToInt32(value, c); break;
                case "particles": MainManager.particlelevel = Convert.ToInt32(value, c); break;
                case "nowind": MainManager.nowindeffect = Convert.ToBoolean(value); break;
                case "joystick": MainManager.usejoystick = Convert.ToInt32(value, c); break;
                case "forcejoystick": MainManager.forcejoystick = Convert.ToInt32(value, c); break;
                case "monoaudio": MainManager.monoaudio = Convert.ToBoolean(value); break;
                case "mash": MainManager.mashcommandalt = Convert.ToBoolean(value); break;
                case "keepmusic": MainManager.keepmusicafterbattle = Convert.ToBoolean(value); break;
                case "joybinds":
                    string[] binds = value.Split(',');
                    for (int i = 0; i < binds.Length && i < MainManager.joybinds.Length; i++)
                    {
                        MainManager.joybinds[i] = Convert.ToInt32(binds[i], c);
                    }
                    GetJoyButtons();
                    break;
                case "keys":
                    string[] k = value.Split(',');
                    for (int i = 0; i < k.Length && i < keys.Length; i++)
                    {
                        keys[i] = (KeyCode)Enum.Parse(typeof(KeyCode), k[i]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the current settings as name=value lines (invariant culture).
        /// </summary>
        public static void SaveSettings()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            string[] lines = new string[]
            {
                "language=" + MainManager.languageid,
                "musicvolume=" + MainManager.musicvolume.ToString(c),
                "soundvolume=" + MainManager.soundvolume.ToString(c),
                "bleepvolume=" + MainManager.bleepvolume.ToString(c),
                "fps=" + MainManager.fps,
                "vsync=" + MainManager.vsync,
                "fullscreen=" + MainManager.fullscreen,
                "resolution=" + MainManager.resolutionindex,
                "lowshadows=" + MainManager.lowshadows,
                "lowtexture=" + MainManager.lowtexture,
                "outline=" + MainManager.enableoutline,
                "particles=" + MainManager.particlelevel,
                "nowind=" + MainManager.nowindeffect,
                "joystick=" + MainManager.usejoystick,
                "forcejoystick=" + MainManager.forcejoystick,
                "monoaudio=" + MainManager.monoaudio,
                "mash=" + MainManager.mashcommandalt,
                "keepmusic=" + MainManager.keepmusicafterbattle,
                "joybinds=" + string.Join(",", MainManager.joybinds),
                "keys=" + string.Join(",", keys)
            };
            WriteFile(settingsfile, string.Join("\n", lines));
        }
    }
}

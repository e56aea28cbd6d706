using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// The boot scene (scene 0): what the game's boot looks up in it. Tests build it the same way.
    /// </summary>
    public static class BootScene
    {
        public static void Build()
        {
            // The project's layer settings: layer 9 (party followers, and NPCs the party is made to
            // walk through) collides neither with itself nor with the leader's default layer 0.
            Physics.IgnoreLayerCollision(9, 9);
            Physics.IgnoreLayerCollision(9, 0);

            // The main camera sits in a rig (its parent) that the camera follow moves. Child 0
            // holds the listener, child 1 is the camera that draws with it into the render texture.
            GameObject rig = new GameObject("CameraRig");
            GameObject main = new GameObject("MainCamera");
            main.tag = "MainCamera";
            main.transform.parent = rig.transform;
            main.AddComponent<Camera>();
            main.AddComponent<FXAA>();
            GameObject listener = new GameObject("Listener");
            listener.transform.parent = main.transform;
            listener.AddComponent<AudioListener>();
            GameObject second = new GameObject("SecondCamera");
            second.transform.parent = main.transform;
            second.AddComponent<Camera>().depth = -1;

            // The GUI camera draws the UI layer (5) in front of the world; child 0 is the screen
            // quad that shows a downsampled picture.
            GameObject gui = new GameObject("GUICamera");
            gui.transform.position = new Vector3(0, 500, 0);
            Camera guicamera = gui.AddComponent<Camera>();
            guicamera.orthographic = true;
            guicamera.orthographicSize = 5;
            guicamera.depth = 1;
            guicamera.clearFlags = CameraClearFlags.Depth;
            guicamera.cullingMask = 1 << 5;
            GameObject quad = new GameObject("RenderQuad");
            quad.layer = 5;
            quad.transform.parent = gui.transform;
            quad.transform.localPosition = new Vector3(0, 0, 20);
            quad.AddComponent<MeshRenderer>().material = new Material();
            quad.SetActive(false);

            new GameObject("MainManager").AddComponent<MainManager>();
            new GameObject("StartMenu").AddComponent<StartMenu>();
        }
    }

    /// <summary>
    /// Stands in for the engine host: builds the boot scene, runs frames at 60 per second until the
    /// game quits, turns typed keys into key presses and prints the text on screen when it changes,
    /// and the map when one is loaded.
    /// With stdin redirected it reads a script instead of the keyboard: whitespace-separated key
    /// names (KeyCode names such as Z, X, Return, UpArrow, or up/down/left/right/enter) each pressed
    /// once, and "wait N" to let N frames pass; it then runs as fast as it can.
    /// Options: --frames N (stop after N frames), --data DIR (save folder; also GAME_DATA_DIR).
    /// </summary>
    public static class Program
    {
        // A key is held this many frames, then let go for as many before the next one.
        const int holdframes = 3;

        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            int maxframes = -1;
            string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length)
                {
                    maxframes = Convert.ToInt32(args[++i]);
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
            }
            if (!string.IsNullOrEmpty(data))
            {
                EngineHost.PersistentDataPath = Path.GetFullPath(data);
            }

            bool scripted = Console.IsInputRedirected;
            Queue<string> script = scripted ? ReadScript(Console.In.ReadToEnd()) : new Queue<string>();
            // A scripted run stops a while after its last key unless a frame count is given.
            const int afterscript = 600;
            int scriptend = -1;

            EngineHost.RegisterScene(0, BootScene.Build);
            EngineHost.LoadScene(0);

            Stopwatch clock = Stopwatch.StartNew();
            string shown = null;
            MapControl shownmap = null;
            KeyCode held = KeyCode.None;
            int keytimer = 0, wait = 0;
            while (!EngineHost.QuitRequested && (maxframes < 0 || EngineHost.FrameCount < maxframes))
            {
                // Key handling: the held key is let go after holdframes, then a gap, then the next.
                if (keytimer > 0)
                {
                    keytimer--;
                    if (keytimer == holdframes && held != KeyCode.None)
                    {
                        EngineHost.SetKey(held, false);
                        held = KeyCode.None;
                    }
                }
                else if (wait > 0)
                {
                    wait--;
                }
                else if (scripted)
                {
                    if (script.Count > 0)
                    {
                        string token = script.Dequeue();
                        if (token == "wait")
                        {
                            wait = script.Count > 0 ? Convert.ToInt32(script.Dequeue()) : 60;
                        }
                        else
                        {
                            Press(ParseKey(token), ref held, ref keytimer);
                        }
                    }
                    else if (scriptend < 0)
                    {
                        scriptend = EngineHost.FrameCount;
                    }
                    else if (maxframes < 0 && EngineHost.FrameCount - scriptend > afterscript)
                    {
                        break;
                    }
                }
                else if (Console.KeyAvailable)
                {
                    Press(MapKey(Console.ReadKey(true)), ref held, ref keytimer);
                }

                EngineHost.Step();

                string text = ScreenText();
                if (text != shown)
                {
                    shown = text;
                    Console.WriteLine("---- frame " + EngineHost.FrameCount + " ----");
                    Console.WriteLine(text);
                }
                // A map has no text of its own: its loading is told in the same way.
                if (MainManager.map != shownmap)
                {
                    shownmap = MainManager.map;
                    if (shownmap != null)
                    {
                        Console.WriteLine("---- frame " + EngineHost.FrameCount + ": map " + shownmap.name + " (" + (MainManager.Maps)Convert.ToInt32(shownmap.name) + ") ----");
                    }
                }

                if (!scripted)
                {
                    // 60 frames a second of real time.
                    long due = (long)(EngineHost.FrameCount * 1000.0 / 60.0);
                    long now = clock.ElapsedMilliseconds;
                    if (due > now)
                    {
                        Thread.Sleep((int)(due - now));
                    }
                }
            }
            return 0;
        }

        static void Press(KeyCode key, ref KeyCode held, ref int keytimer)
        {
            if (key == KeyCode.None)
            {
                return;
            }
            held = key;
            EngineHost.SetKey(key, true);
            keytimer = holdframes * 2;
        }

        static Queue<string> ReadScript(string text)
        {
            Queue<string> tokens = new Queue<string>();
            foreach (string line in text.Split('\n'))
            {
                string l = line;
                int comment = l.IndexOf('#');
                if (comment >= 0)
                {
                    l = l.Substring(0, comment);
                }
                foreach (string t in l.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    tokens.Enqueue(t);
                }
            }
            return tokens;
        }

        /// <summary>
        /// A script token: a KeyCode name (any case) or up/down/left/right/enter/space/esc.
        /// </summary>
        public static KeyCode ParseKey(string token)
        {
            switch (token.ToLowerInvariant())
            {
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "enter": return KeyCode.Return;
                case "space": return KeyCode.Space;
                case "esc": return KeyCode.Escape;
            }
            KeyCode key;
            if (Enum.TryParse(token, true, out key))
            {
                return key;
            }
            Console.Error.WriteLine("Unknown key in script: " + token);
            return KeyCode.None;
        }

        static KeyCode MapKey(ConsoleKeyInfo info)
        {
            switch (info.Key)
            {
                case ConsoleKey.UpArrow: return KeyCode.UpArrow;
                case ConsoleKey.DownArrow: return KeyCode.DownArrow;
                case ConsoleKey.LeftArrow: return KeyCode.LeftArrow;
                case ConsoleKey.RightArrow: return KeyCode.RightArrow;
                case ConsoleKey.Enter: return KeyCode.Return;
                case ConsoleKey.Escape: return KeyCode.Escape;
                case ConsoleKey.Spacebar: return KeyCode.Space;
                case ConsoleKey.Backspace: return KeyCode.Backspace;
                case ConsoleKey.Tab: return KeyCode.Tab;
            }
            if (info.Key >= ConsoleKey.A && info.Key <= ConsoleKey.Z)
            {
                return KeyCode.A + (info.Key - ConsoleKey.A);
            }
            if (info.Key >= ConsoleKey.D0 && info.Key <= ConsoleKey.D9)
            {
                return KeyCode.Alpha0 + (info.Key - ConsoleKey.D0);
            }
            return KeyCode.None;
        }

        struct Glyph
        {
            public float x, y;
            public string text;
        }

        /// <summary>
        /// The text on screen: every non-empty TextMesh of an active object under a camera that
        /// lies inside that camera's view, put in lines from the top (glyphs within a small height
        /// of each other share a line) and left to right, with a space where the gap is wide.
        /// </summary>
        public static string ScreenText()
        {
            List<Glyph> glyphs = new List<Glyph>();
            foreach (Camera cam in UnityEngine.Object.FindObjectsOfType<Camera>())
            {
                if (cam.transform.parent != null && cam.transform.parent.GetComponentInParent<Camera>() != null)
                {
                    continue;
                }
                foreach (TextMesh t in cam.GetComponentsInChildren<TextMesh>())
                {
                    if (string.IsNullOrEmpty(t.text))
                    {
                        continue;
                    }
                    Vector3 v = cam.WorldToViewportPoint(t.transform.position);
                    if (v.z <= 0 || v.x < -0.05f || v.x > 1.05f || v.y < -0.05f || v.y > 1.05f)
                    {
                        continue;
                    }
                    // A drop shadow is the same text a hair away: it is shown once.
                    if (!glyphs.Exists(g => g.text == t.text && Mathf.Abs(g.x - v.x) < 0.01f && Mathf.Abs(g.y - v.y) < 0.01f))
                    {
                        glyphs.Add(new Glyph { x = v.x, y = v.y, text = t.text });
                    }
                }
            }
            glyphs.Sort((a, b) => b.y != a.y ? b.y.CompareTo(a.y) : a.x.CompareTo(b.x));

            StringBuilder s = new StringBuilder();
            int start = 0;
            while (start < glyphs.Count)
            {
                int end = start + 1;
                while (end < glyphs.Count && glyphs[start].y - glyphs[end].y < 0.025f)
                {
                    end++;
                }
                List<Glyph> line = glyphs.GetRange(start, end - start);
                line.Sort((a, b) => a.x.CompareTo(b.x));
                // The usual step between letters of this line; a gap well past it is a space.
                List<float> steps = new List<float>();
                for (int i = 1; i < line.Count; i++)
                {
                    steps.Add(line[i].x - line[i - 1].x);
                }
                steps.Sort();
                float step = steps.Count > 0 ? steps[steps.Count / 2] : 0;
                for (int i = 0; i < line.Count; i++)
                {
                    // Texts of more than one letter (numbers, labels) stand apart.
                    if (i > 0 && (line[i].text.Length > 1 || line[i - 1].text.Length > 1 || line[i].x - line[i - 1].x > step * 1.6f + 0.002f))
                    {
                        s.Append(' ');
                    }
                    s.Append(line[i].text);
                }
                s.Append('\n');
                start = end;
            }
            return s.ToString().TrimEnd('\n');
        }
    }
}

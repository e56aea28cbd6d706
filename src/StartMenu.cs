using System.Collections;
using UnityEngine;
using InputIOManager;

/// <summary>
/// The start menu. Boot keeps it disabled and enables it when everything is loaded. On the first
/// boot (no language yet) it opens the language list (list type 20), whose confirm in
/// MainManager.Update starts Intro; otherwise it starts Intro itself. Intro shows the title and its
/// options: a new game (fresh variables, then map 0) or loading a save slot (each slot's summary
/// from MainManager.Load(slot, true); loading goes through event 22, which loads the slot and its
/// map), the settings (the pause menu's settings window, opened from here), or quitting.
/// </summary>
public class StartMenu : MonoBehaviour
{
    // guisprites indexes of the seven progress marks counted by SaveProgressIcons. A save slot
    // shows one per mark reached, and the story quests 11 to 17 show the mark they belong to.
    public static int[] psprite = new int[] { 196, 197, 198, 199, 200, 201, 202 };

    enum State { Waiting, Language, Intro, Title, Slots, Settings, Starting }

    // menutext rows of the four title options (new game, load game, settings, quit).
    static readonly int[] options = new int[] { 300, 301, 302, 303 };

    State state;
    Transform holder, languagehelp, cursor;
    int option, helpshown = -1;
    LoadData?[] slots;

    void Update()
    {
        switch (state)
        {
            case State.Waiting:
                if (MainManager.languageid < 0)
                {
                    OpenLanguageList();
                }
                else
                {
                    StartCoroutine(Intro());
                }
                break;

            case State.Language:
                // The list itself is run by MainManager.Update; this keeps the help line of the
                // highlighted language above it until the pick closes the list.
                if (MainManager.instance.itemlist != null && MainManager.instance.option > -1 && MainManager.instance.option != helpshown)
                {
                    helpshown = MainManager.instance.option;
                    MainManager.DestroyText(languagehelp);
                    StartCoroutine(MainManager.SetText("|spd,0||color,4||center|" + MainManager.languagehelp[MainManager.listvar[helpshown]], new Vector3(0, 3.5f), languagehelp));
                }
                break;

            case State.Title:
                if (Move(options.Length))
                {
                    MainManager.PlaySound("Confirm");
                    switch (option)
                    {
                        case 0:
                            StartCoroutine(NewGame());
                            break;
                        case 1:
                            ShowSlots();
                            break;
                        case 2:
                            OpenSettings();
                            break;
                        case 3:
                            state = State.Starting;
                            Application.Quit();
                            break;
                    }
                }
                break;

            case State.Settings:
                // The pause menu runs the settings; leaving them closes it and the options return.
                if (MainManager.pausemenu == null)
                {
                    ShowOptions();
                }
                break;

            case State.Slots:
                if (Move(slots.Length))
                {
                    if (slots[option] != null)
                    {
                        MainManager.PlaySound("Confirm");
                        StartCoroutine(LoadGame(option));
                    }
                    else
                    {
                        MainManager.PlayBuzzer();
                    }
                }
                else if (MainManager.GetKey(5))
                {
                    MainManager.PlaySound("Cancel");
                    ShowOptions();
                }
                break;
        }
    }

    /// <summary>
    /// Moves the cursor over count rows with up and down; true when confirm is pressed.
    /// </summary>
    bool Move(int count)
    {
        if (MainManager.instance.inputcooldown > 0)
        {
            return false;
        }
        if (MainManager.GetKey(0) || MainManager.KeyHold(Directions.Up))
        {
            option = option > 0 ? option - 1 : count - 1;
            MainManager.PlayScrollSound();
        }
        else if (MainManager.GetKey(1) || MainManager.KeyHold(Directions.Down))
        {
            option = option < count - 1 ? option + 1 : 0;
            MainManager.PlayScrollSound();
        }
        else
        {
            MainManager.ResetKeyHold();
        }
        cursor.localPosition = new Vector3(-4.6f, RowY(option) + 0.25f, 0);
        return MainManager.GetKey(4);
    }

    // Rows of the title options and of the save slots go down from here.
    static float RowY(int row)
    {
        return -0.5f - row * 1.2f;
    }

    void OpenLanguageList()
    {
        state = State.Language;
        MainManager.SetUpList(MainManager.diaglimit, false, false);
        MainManager.ShowItemList(MainManager.diaglimit, new Vector2(-1.5f, 1), false, false);
        // The language rows carry no label of their own; each bar gets its language's name.
        for (int i = 0; i < MainManager.listvar.Length; i++)
        {
            Transform bar = MainManager.instance.itemlist.Find("Bar" + i);
            StartCoroutine(MainManager.SetText("|spd,0||sort,20||color,4|" + MainManager.languagenames[MainManager.listvar[i]], new Vector3(-2, -0.15f), bar));
        }
        languagehelp = MainManager.NewUIObject("LanguageHelp", MainManager.GUICamera.transform, new Vector3(0, 0, 10)).transform;
        helpshown = -1;
    }

    /// <summary>
    /// Title music and picture, then the options. MainManager starts it after the language pick,
    /// the start menu itself on a boot that knows the language.
    /// </summary>
    public IEnumerator Intro()
    {
        state = State.Intro;
        if (languagehelp != null)
        {
            MainManager.DestroyText(languagehelp, false);
            Destroy(languagehelp.gameObject);
        }
        MainManager.ChangeMusic("Title");
        holder = MainManager.NewUIObject("StartMenu", MainManager.GUICamera.transform, new Vector3(0, 0, 10)).transform;
        Sprite[] title = Resources.LoadAll<Sprite>("Sprites/GUI/title" + MainManager.languageid);
        if (title.Length == 0)
        {
            title = Resources.LoadAll<Sprite>("Sprites/GUI/title0");
        }
        MainManager.NewUIObject("Title", holder, new Vector3(0, 2.5f, 0), Vector3.one, title[0], 5);
        yield return new WaitForSeconds(0.5f);
        ShowOptions();
    }

    void ShowOptions()
    {
        Clear();
        for (int i = 0; i < options.Length; i++)
        {
            StartCoroutine(MainManager.SetText("|spd,0||color,4|" + MainManager.menutext[options[i]], new Vector3(-4, RowY(i)), holder));
        }
        option = 0;
        state = State.Title;
    }

    /// <summary>
    /// The settings window of the pause menu, marked as opened from the start menu: cancel closes
    /// it, and its exit option quits the game.
    /// </summary>
    void OpenSettings()
    {
        Clear();
        Destroy(cursor.gameObject);
        state = State.Settings;
        MainManager.pausemenu = new GameObject("PauseMenu").AddComponent<PauseMenu>();
        MainManager.pausemenu.calledfrommain = true;
        MainManager.pausemenu.ChangeWindow(4);
    }

    /// <summary>
    /// One row per save slot with its summary: name, level, area, play time and the progress
    /// marks; a slot with no save (or one that does not read) shows as empty.
    /// </summary>
    void ShowSlots()
    {
        Clear();
        slots = new LoadData?[MainManager.saveslots];
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = MainManager.Load(i, true);
            string text;
            if (slots[i] == null)
            {
                text = "|color,1|SLOT " + (i + 1) + " - EMPTY";
            }
            else
            {
                LoadData d = slots[i].Value;
                text = d.filename + "  Lv " + d.level + "  " + MainManager.areanames[d.areaid] + "  " + d.timeh + ":" + d.timem.ToString("00") + ":" + d.times.ToString("00");
                for (int j = 0; j < d.progression && j < psprite.Length; j++)
                {
                    MainManager.NewUIObject("Progress" + j, holder, new Vector3(4 + j * 0.6f, RowY(i) - 0.45f, 0), Vector3.one * 0.5f, MainManager.guisprites[psprite[j]], 5);
                }
            }
            StartCoroutine(MainManager.SetText("|spd,0||color,4|" + text, new Vector3(-4, RowY(i)), holder));
        }
        option = 0;
        state = State.Slots;
    }

    // Empties the menu holder and puts a fresh cursor in it.
    void Clear()
    {
        MainManager.DestroyText(holder, false);
        for (int i = holder.childCount - 1; i >= 0; i--)
        {
            if (holder.GetChild(i).name != "Title")
            {
                Destroy(holder.GetChild(i).gameObject);
            }
        }
        cursor = MainManager.NewUIObject("Cursor", holder, new Vector3(-4.6f, RowY(0) + 0.25f, 0), Vector3.one, MainManager.cursorsprite[0], 10).transform;
        cursor.localEulerAngles = new Vector3(0, 0, -90);
        MainManager.instance.inputcooldown = 10;
    }

    // Covers the screen and takes the start menu away.
    IEnumerator Leave()
    {
        state = State.Starting;
        MainManager.FadeMusic(0.05f);
        MainManager.FadeIn();
        while (MainManager.transition != null)
        {
            yield return null;
        }
        MainManager.DestroyText(holder, false);
        Destroy(holder.gameObject);
    }

    /// <summary>
    /// A new game in the first empty slot (slot 1 when all are used): fresh variables, the party on
    /// map 0, then the screen uncovers.
    /// </summary>
    IEnumerator NewGame()
    {
        yield return Leave();
        MainManager.saveslot = 0;
        for (int i = MainManager.saveslots - 1; i >= 0; i--)
        {
            if (!InputIO.SaveExists(i))
            {
                MainManager.saveslot = i;
            }
        }
        MainManager.instance.SetVariables();
        MainManager.LoadMap(0, true);
        yield return null;
        MainManager.TeleportFollowers(true);
        MainManager.ResetCamera(true);
        MainManager.ChangeMusic();
        MainManager.FadeOut();
        enabled = false;
    }

    /// <summary>
    /// Loads a save slot: event 22 reads the slot, loads its map and puts the party where it
    /// saved.
    /// </summary>
    IEnumerator LoadGame(int slot)
    {
        yield return Leave();
        MainManager.saveslot = slot;
        MainManager.events.StartEvent(22);
        enabled = false;
    }
}

/*
 * Builds or refreshes one scrolling on-screen list, such as items, badges, skills, library
 * entries, quests, settings, key bindings, music or battle actions, depending on the integer
 * `type`. The switch first fills the shared static `listvar` with the row values and sometimes
 * `listredirect`, `vardata` or a rewritten `type`. The display is rebuilt only when the visible
 * window start `listlow` differs from the cached `listY`, or when `listtype` is 200. A rebuild
 * destroys the old `itemlist` object, creates one bar per row from `listlow` up to `listmax`, and
 * adds scroll arrows. After that, if `showdescription` is set, a description box for the row at
 * `instance.option` is built.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using InputIOManager;
using BadgeTypes = BadgeList.Badges;

public partial class MainManager : MonoBehaviour
{
    public static void ShowItemList(int type, Vector2 position, bool showdescription, bool sell)
    {
        // With no list on screen, `listY` is forced to -1 so that the `listlow != listY` test
        // further down fails to match and the first call always builds the rows.
        if (instance.itemlist == null)
        {
            listY = -1;
        }
        // The list position and the cancel flag are stored in shared statics, so callers read them
        // after this returns rather than receiving them as results.
        listpos = position;
        listcanceled = false;
        // `curtype` picks the first index into `itemsprites`/`itemdata` for item rows, while
        // `namevar` keeps the original `type` after some cases below rewrite `type`. For example,
        // case 29 becomes -1, but `namevar` still reads 29, which later zeroes the displayed skill
        // cost.
        int curtype = type;
        int namevar = type;
        // Holds per-row extra columns only for the stat bonus list (case 23). It stays null for
        // every other type.
        int[,] vardata = null;
        switch (type)
        {
            // Skill lists for a party member: type -1, -2 and -3 map to `playerdata` index 0, 1
            // and 2 through `Mathf.Abs(type) - 1`. For example, -2 gives `playerdata[1]`.
            case -3:
            case -2:
            case -1:
                listvar = instance.playerdata[Mathf.Abs(type) - 1].skills.ToArray();
                curtype = -1;
                listredirect = null;
                break;
            // Type 2 reads `instance.items[2]` in the default case but keeps `curtype` 0, so its
            // sprites and names come from the first `itemdata` table.
            case 2:
                curtype = 0;
                goto default;

            // Library tabs 10–13 become library index 0–3. The IDs are reordered by the matching
            // library order before display.
            case 10:
            case 11:
            case 12:
            case 13:
                listvar = OrganizeArrayInt(GetLibraryIDs(type - 10), GetLibraryOrder(type - 10));
                listredirect = null;
                break;

            // Type 21 lists quests from `GetOverralQuests`. The row code below treats negative
            // values and absolute values 11–17 specially.
            case 21:
                listvar = GetOverralQuests();
                listredirect = null;
                break;

            // The row count comes from `flagvar[15]`, and each row later reads line i of the
            // LoreText resource. That resource needs at least that many lines.
            case 22:
                listvar = GradualFill(instance.flagvar[15]);
                listredirect = -66;
                break;

            // Quest board lists 14–16 map to board index 0–2.
            case 14:
            case 15:
            case 16:
                listvar = GetQuestsBoard(type - 14);
                listredirect = null;
                break;

            // On console the settings list is a fixed set of indices, and the entry 15 is left out
            // when the pause menu was opened from the main menu. Other platforms take the list
            // from `GetSettings`.
            case 17:
                if (InputIO.IsConsole)
                {
                    if (pausemenu.calledfrommain)
                    {
                        listvar = new int[] { 0, 1, 2, 19, 200 };
                    }
                    else
                    {
                        listvar = new int[] { 0, 1, 2, 19, 200, 15 };
                    }
                }
                else
                {
                    listvar = GetSettings();
                }
                listredirect = null;
                break;

            // Music list: an optional -1 sentinel row comes first when `SamiraMissing` returns
            // anything, followed by the first field of each `samiramusics` entry. For example,
            // with something missing and three tracks, `listvar` is {-1, a, b, c}.
            case 18:
                curtype = -1;
                List<int> orderlist = new List<int>();
                int[][] orderarray = instance.samiramusics.ToArray();
                if (SamiraMissing().Length > 0)
                {
                    orderlist.Add(-1);
                }
                for (int i = 0; i < orderarray.Length; i++)
                {
                    orderlist.Add(orderarray[i][0]);
                }
                listvar = orderlist.ToArray();
                break;
            // Both binding lists get one row per entry of `InputIO.keys`, using the row index as
            // the value.
            case 19:
            case 30:
                orderlist = new List<int>();
                for (int i = 0; i < InputIO.keys.Length; i++)
                {
                    orderlist.Add(i);
                }
                listvar = orderlist.ToArray();
                listredirect = null;
                break;
            case 20:
                listvar = new int[] { 0, 3, 1 };
                listredirect = null;
                break;
            // Badge rows are indices into `instance.badges`, not badge IDs. The ID is looked up
            // per row as `badges[index][0]`. `listredirect` is cleared only while paused.
            case 3:
                listvar = GradualFill(instance.badges.Count);
                if (instance.pause)
                {
                    listredirect = null;
                }
                break;
            // The four battle action rows 0–3. The row and description code reorders them through
            // a fixed remap table.
            case 9:
                listvar = new int[] { 0, 1, 2, 3 };
                curtype = -1;
                listredirect = null;
                break;

            // Each `statbonus` entry is read as {stat, amount, target}. The stat goes to
            // `listvar`, and amount and target go to the parallel `vardata` row. An empty
            // collection gives the single -1 sentinel row.
            case 23:
                int[][] array = instance.statbonus.ToArray();
                if (array.Length == 0)
                {
                    listvar = new int[] { -1 };
                }
                else
                {
                    listvar = new int[array.Length];
                    vardata = new int[array.Length, 2];
                    for (int i = 0; i < array.Length; i++)
                    {
                        listvar[i] = array[i][0];
                        vardata[i, 0] = array[i][1];
                        vardata[i, 1] = array[i][2];
                    }
                }
                break;

            case 24:
                listvar = GetBosses();
                break;

            case 25:
                listvar = instance.multilist;
                break;

            // One row per first-dimension entry of `termacadeprize`. Each row value is a prize row
            // index into that table.
            case 26:
                listvar = GradualFill(termacadeprize.GetLength(0));
                break;
            // Cases 27, 28, 29 and 31 pass the member count of an enum to `GradualFill` and
            // rewrite `type`, so they reuse the item, badge, skill or map row rendering below.
            case 27:
                type = 0;
                curtype = 0;
                listvar = GradualFill(Enum.GetNames(typeof(Items)).Length);
                break;
            case 28:
                type = 3;
                curtype = 3;
                listvar = GradualFill(Enum.GetNames(typeof(BadgeTypes)).Length);
                break;
            case 29:
                type = -1;
                curtype = -1;
                listvar = GradualFill(Enum.GetNames(typeof(Skills)).Length);
                break;
            case 31:
                type = 31;
                curtype = 31;
                listvar = GradualFill(Enum.GetNames(typeof(Maps)).Length);
                break;
            // Shows the prepared `multilist` with badge rendering (type 3), so its values are read
            // as `instance.badges` indices.
            case 32:
                type = 3;
                curtype = 3;
                listvar = instance.multilist;
                listredirect = null;
                break;

            // Card list: `multilist` sorted by `CardGame.order`. Each value indexes
            // `cardgame.carddata`.
            case 33:
                listvar = OrganizeArrayInt(instance.multilist, CardGame.order);
                break;
            // This case always shows a description. The first entry returned by
            // `PrizeBadges(true)` is dropped before display.
            case 34:
                showdescription = true;
                List<int> templist = new List<int>(PrizeBadges(true));
                templist.RemoveAt(0);
                listvar = templist.ToArray();
                break;
            // Item inventories: `instance.items[type]` is shown as-is, or as the single -1
            // sentinel row when empty. The sentinel keeps `listvar` non-empty, so the row and
            // description code always has an entry at option 0.
            default:
                curtype = 0;
                if (instance.items[type].ToArray().Length == 0)
                {
                    listvar = new int[] { -1 };
                }
                else
                {
                    listvar = instance.items[type].ToArray();
                }
                break;
        }
        // `maxoptions` bounds the cursor and tells the row loop when to stop early.
        instance.maxoptions = listvar.Length;
        // The rows are rebuilt only when the visible window moved (`listlow` changed since the
        // last build) or for the language list (type 200), which is always redrawn. Otherwise only
        // the description part further down runs.
        if (listlow != listY || listtype == 200)
        {
            // On the first build the window is reset to start at row 0 and span `listammount`
            // rows. A cursor is also created and the `inlist` flag set. `listY` is recorded before
            // this reset, so it keeps the old `listlow`.
            listY = listlow;
            if (instance.itemlist == null)
            {
                listmax = listammount;
                listlow = 0;
                instance.option = 0;
                listcursor = 0;
                CreateCursor(GUICamera.transform);
                instance.inlist = true;
                instance.cursor.transform.position = GUICamera.transform.position;
            }
            // Each child's text is passed to `DestroyText` before the parent object is destroyed,
            // so text objects tied to the old rows are released along with it.
            if (instance.itemlist != null)
            {
                for (int i = 0; i < instance.itemlist.childCount; i++)
                {
                    DestroyText(instance.itemlist.GetChild(i), false);
                }
                Destroy(instance.itemlist.gameObject);
            }
            instance.itemlist = new GameObject("ItemList").transform;
            // A list shown on the quest board is parented to the board object. Otherwise it is
            // parented to the GUI camera, with z = 10 so it renders in front of that camera.
            if (instance.questboardobj != null)
            {
                instance.itemlist.parent = instance.questboardobj;
            }
            else
            {
                instance.itemlist.parent = GUICamera.transform;
            }
            instance.itemlist.localPosition = new Vector3(position.x, position.y, 10);
            // The language list adds a centered header showing the help text for the language
            // under the cursor.
            if (listtype == 200)
            {
                instance.StartCoroutine(SetText("|color,4||center||sort,20|" + languagehelp[listvar[instance.option]], new Vector3(2.5f, 3.5f), instance.itemlist));
            }
            // `y` is the running vertical position. It starts at 0.25 and moves down by
            // `lineheight` for each row, with an extra 0.2 for some paused layouts.
            float y = 0.25f;
            // The up arrow appears only when rows are hidden above (`listlow > 0`) and the list is
            // longer than one window.
            if (listlow > 0 && instance.maxoptions > listammount)
            {
                // Outside pause, for the listed types, the arrow is drawn beside the list. Quest
                // boards (14–16) use a different sprite and a right-side position. The 180°
                // rotation turns the sprite to point up.
                if (!instance.pause && (type <= 16 || type == 18 || type >= 22))
                {
                    SpriteRenderer uparrow = new GameObject("UpArrow").AddComponent<SpriteRenderer>();
                    uparrow.gameObject.layer = 5;
                    uparrow.transform.parent = instance.itemlist;
                    if (type >= 14 && type <= 16)
                    {
                        uparrow.sprite = guisprites[1];
                        uparrow.transform.localPosition = new Vector2(8.8f, y + 0.2f);
                    }
                    else
                    {
                        uparrow.sprite = guisprites[3];
                        uparrow.transform.localPosition = new Vector2(1, y + lineheight);
                    }
                    uparrow.transform.localEulerAngles = new Vector3(0, 0, 180);
                    uparrow.sortingOrder = 3;
                }
                else
                {
                    // Inside the pause menu, the arrow x position depends on the open window: 11
                    // by default, and 9.5, 11.25, 8.5 or 7 for windows 3, 4, 5 and 1.
                    if (pausemenu != null)
                    {
                        SpriteRenderer arrow = NewUIObject("uparrow", null, Vector3.zero, Vector3.one, guisprites[1]).GetComponent<SpriteRenderer>();
                        arrow.transform.parent = instance.itemlist;
                        arrow.transform.localEulerAngles = new Vector3(0, 0, 180);
                        float var = 11;
                        if (pausemenu.windowid == 3)
                        {
                            var = 9.5f;
                        }
                        else if (pausemenu.windowid == 4)
                        {
                            var = 11.25f;
                        }
                        else if (pausemenu.windowid == 5)
                        {
                            var = 8.5f;
                        }
                        else if (pausemenu.windowid == 1)
                        {
                            var = 7;
                        }
                        arrow.transform.localPosition = new Vector2(var, y + spacing);
                        arrow.transform.localScale = Vector3.one * 1.25f;
                    }


                }
            }
            // A pending override list is loaded once and then cleared, so it applies only to this
            // rebuild.
            if (overridedlist != null)
            {
                LoadList(overridedlist);
                overridedlist = null;
            }
            string text = string.Empty;
            string add = string.Empty;
            // Horizontal scale for item and badge icons. The vertical scale is a fixed 0.6.
            float itemscale = 0.55f;
            #region Item list
            // The loop covers the visible window `listlow` to `listmax` and breaks at the first
            // index past `maxoptions`. For example, with `listlow` 8, `listmax` 16 and 11 options,
            // it draws rows 8–10.
            for (int i = listlow; i < listmax; i++)
            {
                if (i < instance.maxoptions)
                {
                    SpriteRenderer bar = new GameObject("Bar" + i).AddComponent<SpriteRenderer>();
                    // The bar background sprite is set only outside pause and for the listed
                    // types. In other cases the bar still exists as an unsprited parent for the
                    // row's text and icons.
                    if (!instance.pause && (type < 14 || type == 18 || type >= 22))
                    {
                        bar.sprite = guisprites[0];
                    }
                    bar.gameObject.layer = 5;
                    bar.transform.parent = instance.itemlist;
                    bar.sortingOrder = -1;
                    if (!instance.pause)
                    {
                        bar.transform.localScale = new Vector3(1.15f, 1, 1);
                    }
                    bar.transform.localPosition = new Vector2(1.4f, y);
                    bar.color = new Color(1, 1, 1, 0.75f);
                    // `yshift`, `yshift2` and `yshift3` are the row text's x offset, y offset and
                    // scale, passed in the final `SetText` call for the row. Each branch below
                    // overrides them for its layout.
                    y -= lineheight;
                    float yshift = -2;
                    float yshift2 = -0.15f;
                    Vector2 yshift3 = new Vector2(0.75f, 0.75f);
                    if (type == 22)
                    {
                        // Line i of the language's LoreText resource is split at '@'. The part
                        // before the first '@' is the row label, and the part after it is stored
                        // in `flagstring[0]` only for the row under the cursor. The resource is
                        // loaded again for every row.
                        string[] arrays = ((TextAsset)Resources.Load("Data/Dialogues" + languageid + "/LoreText")).ToString().Split('\n')[i].Split('@');
                        add = arrays[0];
                        if (i == instance.option)
                        {
                            instance.flagstring[0] = arrays[1];
                        }
                        yshift = -2.65f;
                    }
                    else if (type == 26)
                    {
                        // Prize table columns used here: 0 is the kind (2 means badge), 1 is the
                        // item or badge ID, 2 is the price text, 3 is a flag switch and 4 is a
                        // flag index. A badge prize is shown with `menutext[59]` and a fixed
                        // sprite while `flags[681]` is set.
                        bool isbadge = termacadeprize[listvar[i], 0] == 2;
                        int varx = termacadeprize[listvar[i], 1];
                        SpriteRenderer itemsprite = new GameObject("itemsprite").AddComponent<SpriteRenderer>();
                        itemsprite.transform.parent = bar.transform;
                        itemsprite.transform.localPosition = new Vector2(-2.5f, 0);
                        itemsprite.gameObject.layer = 5;
                        itemsprite.transform.localScale = new Vector3(itemscale, 0.6f, 1);
                        if (isbadge && instance.flags[681])
                        {
                            itemsprite.sprite = guisprites[190];
                            add = menutext[59];
                        }
                        else
                        {
                            itemsprite.sprite = itemsprites[isbadge ? 1 : 0, varx];
                            add = isbadge ? badgedata[varx, 0] : itemdata[0, varx, 0];
                        }
                        // When column 3 is 1 and the flag named by column 4 is set, the row shows
                        // `menutext[190]` in place of the price and TP icon.
                        if (termacadeprize[listvar[i], 3] == 1 && instance.flags[termacadeprize[listvar[i], 4]])
                        {
                            instance.StartCoroutine(SetText("|sort,10||size,0.6,0.75||color,1|" + menutext[190], new Vector3(1, -0.15f), bar.transform));
                        }
                        else
                        {
                            instance.StartCoroutine(SetText("|sort,10||size,0.6,0.75|" + termacadeprize[listvar[i], 2], new Vector3(1.4f, -0.15f), bar.transform));
                            NewUIObject("tp", bar.transform, new Vector3(2.55f, 0), new Vector3(0.6f, 0.65f, 1), itemsprites[0, 110], 10);
                        }
                    }
                    else if (type >= 0 && type <= 2)
                    {
                        SpriteRenderer itemsprite = new GameObject("itemsprite").AddComponent<SpriteRenderer>();
                        if (listvar[i] == -1)
                        {
                            add = "|color,1|" + menutext[200];
                        }
                        else
                        {
                            itemsprite.sprite = itemsprites[curtype, listvar[i]];
                            itemsprite.transform.parent = bar.transform;
                            itemsprite.transform.localPosition = new Vector2(-2.5f, 0);
                            itemsprite.gameObject.layer = 5;
                            itemsprite.transform.localScale = new Vector3(itemscale, 0.6f, 1);
                            add = itemdata[curtype, listvar[i], 0];
                            if (instance.pause)
                            {
                                bar.transform.localPosition = new Vector3(1, y + lineheight, 0);
                                yshift3 = Vector2.one;
                                itemsprite.transform.localScale = new Vector3(0.9f, 0.9f, 1);
                                itemsprite.transform.localPosition = new Vector2(-2.75f, 0);
                                y -= 0.2f;
                            }
                        }
                    }
                    else if (type == 33)
                    {
                        yshift = -2.65f;
                        add = enemynames[instance.cardgame.carddata[listvar[i]].enemyid];
                        instance.flagvar[6] = instance.option;
                    }
                    else if (type == 31)
                    {
                        yshift = -2.65f;
                        add = Enum.GetNames(typeof(Maps))[listvar[i]];
                    }
                    else if (type == 24)
                    {
                        yshift = -2.65f;
                        switch (listvar[i])
                        {
                            case -1:
                                add = map.dialogues[13];
                                break;
                            case 51:
                                add = map.dialogues[74];
                                break;
                            case 85:
                                add = map.dialogues[75];
                                break;
                            case 92:
                                add = map.dialogues[76];
                                break;
                            case 74:
                                add = map.dialogues[77];
                                break;
                            default:
                                add = enemynames[listvar[i]];
                                break;
                        }
                        instance.flagvar[6] = instance.option;
                    }
                    else if (type == 23)
                    {
                        yshift = -2.65f;
                        if (listvar[i] == -1)
                        {
                            add = "|color,1|" + menutext[200];
                            instance.flagvar[0] = -1;
                        }
                        else
                        {
                            add = ((StatBonus)listvar[i]) + " x" + vardata[i, 0] + " to " + (vardata[i, 1] == -1 ? "All" : menutext[46 + vardata[i, 1]]);
                            instance.flagvar[1] = instance.option;
                        }
                    }
                    else if (type >= -3 && type <= -1)
                    {
                        // The cost comes from `GetTPCost` with the party index and the row index
                        // i, and is forced to 0 when the list was opened as type 29. A negative
                        // cost, or badge 72 equipped on that member, marks the cost as colored.
                        // The sign is then dropped, so -3 is shown as 3 with the smaller alternate
                        // icon.
                        int target = Mathf.Abs(type) - 1; int tpcost = namevar == 29 ? 0 : GetTPCost(target, i);
                        string add2 = string.Empty; string add3 = string.Empty; bool tpcolored = BadgeIsEquipped(72, target) || tpcost < 0;
                        tpcost = Mathf.Abs(tpcost);
                        // In the pause menu the cost sits at the right, padded to two characters,
                        // and shows "  -" when the cost is zero. The TP icon is omitted in that
                        // case.
                        if (instance.pause)
                        {
                            y -= 0.2f; yshift2 = -0.2f;
                            yshift3 = Vector2.one;
                            yshift = -0.75f;
                            instance.StartCoroutine(SetText("|sort,10|" + (tpcost == 0 ? "  -" : tpcost.ToString().PadLeft(2, ' ')), new Vector3(6.9f, -0.2f), bar.transform));
                            if (tpcost != 0)
                            {
                                NewUIObject("tp", bar.transform, new Vector3(8.45f, 0), Vector3.one * 0.6f * (tpcolored ? 0.65f : 1), guisprites[tpcolored ? 24 : 28], 10);
                            }
                            add2 = "|single|";
                        }
                        else
                        {
                            // In battle, a cost the member cannot pay gets a color tag on both the
                            // number and the skill name, because `add2` prefixes the name below as
                            // well.
                            if (!HasSkillCost(tpcost, target))
                            {
                                add2 = "|color,1|";
                            }
                            yshift = -2.65f;
                            instance.StartCoroutine(SetText("|sort,10||size,0.75|" + add2 + tpcost.ToString().PadLeft(2, ' '), new Vector3(1.6f, -0.15f), bar.transform));
                            NewUIObject("tp", bar.transform, new Vector3(2.55f, 0), new Vector3(0.45f, 0.5f, 1) * (tpcolored ? 0.65f : 1), guisprites[tpcolored ? 24 : 28], 10);
                            // For some skill IDs, small icons are appended after the name for each
                            // of certain equipped badges. Skill 16 gets the icons of both the 24
                            // group and the 2/18 group.
                            switch (listvar[i])
                            {
                                case 3:
                                    add3 += " |size,0.55,0.6|";
                                    if (BadgeIsEquipped(67))
                                    {
                                        add3 += "|icon,195|";
                                    }
                                    break;
                                case 2:
                                case 18:
                                    add3 += " |size,0.55,0.6|";
                                    if (BadgeIsEquipped(28))
                                    {
                                        add3 += "|icon,194|";
                                    }
                                    break;
                                case 24:
                                case 16:
                                    add3 += " |size,0.55,0.6|";
                                    if (BadgeIsEquipped(57))
                                    {
                                        add3 += "|icon,192|";
                                    }
                                    if (BadgeIsEquipped(41))
                                    {
                                        add3 += "|icon,191|";
                                    }
                                    if (BadgeIsEquipped(22))
                                    {
                                        add3 += "|icon,193|";
                                    }
                                    if (listvar[i] == 16)
                                    {
                                        add3 += " |size,0.55,0.6|";
                                        if (BadgeIsEquipped(28))
                                        {
                                            add3 += "|icon,194|";
                                        }
                                    }
                                    break;
                            }
                        }
                        add = (add2 + skilldata[listvar[i], 0] + add3);
                    }
                    else if ((type >= 10 && type <= 13) || type == 21)
                    {
                        // Library and overall quest rows use full-scale text with a small left
                        // offset. Each row is marked single-line afterwards.
                        yshift = -0.5f;
                        yshift3 = Vector2.one;
                        if (type == 21)
                        {
                            // Quest rows use `boardquestdata[|value|, 0]` for the name. A negative
                            // value draws a green check, or a character icon when the absolute
                            // value is 11–17. A positive value of 11–17 draws the same icon tinted
                            // black. The icon comes from `StartMenu.psprite[|value| - 11]`, so -12
                            // uses `psprite[1]`. The tab width is taken per `languageid`, and the
                            // four entries cover ids 0–3.
                            add = boardquestdata[Mathf.Abs(listvar[i]), 0];
                            float[] tabwidths = { 6, 6, 6, 3 };
                            if (listvar[i] < 0)
                            {
                                if (Mathf.Abs(listvar[i]) >= 11 && Mathf.Abs(listvar[i]) <= 17)
                                {
                                    NewUIObject("icon", bar.transform, new Vector3(-0.3f, 0.2f), Vector3.one * 0.75f, guisprites[StartMenu.psprite[Mathf.Abs(listvar[i]) - 11]], 5);
                                    add = "\t" + add + "|tab," + tabwidths[languageid] + "|";
                                }
                                else
                                {
                                    NewUIObject("check", bar.transform, new Vector3(-0.3f, 0.2f), Vector3.one, guisprites[113], 5).GetComponent<SpriteRenderer>().color = Color.green;
                                    add = "\t" + add + "|tab," + (tabwidths[languageid] * 0.85f) + "|";
                                }
                            }
                            else if (Mathf.Abs(listvar[i]) >= 11 && Mathf.Abs(listvar[i]) <= 17)
                            {
                                NewUIObject("icon", bar.transform, new Vector3(-0.3f, 0.25f), Vector3.one * 0.75f, guisprites[StartMenu.psprite[Mathf.Abs(listvar[i]) - 11]], 5).GetComponent<SpriteRenderer>().color = Color.black;
                                add = "\t" + add + "|tab," + tabwidths[languageid] + "|";
                            }
                        }
                        else
                        {
                            // Library rows are numbered from 1 and padded to three digits, so row
                            // index 4 shows "005 - ". An entry not yet marked in `librarystuff`
                            // shows `menutext[59]`.
                            add = (i + 1).ToString().PadLeft(3, '0') + " - ";
                            // Library 1 is indexed by the enemy ID in `listvar`. Library 2 uses
                            // the row index into `libraryorder` for the item name. Only libraries
                            // 0 and 3 reach the last branch, where the condition selects i, so
                            // both the seen check and the name use `libraryorder[lib, i]`.
                            if (curtype - 10 == 1)
                            {
                                if (instance.librarystuff[1, listvar[i]])
                                {
                                    add += enemynames[listvar[i]];
                                }
                                else
                                {
                                    add += menutext[59];
                                }
                            }
                            else if (curtype - 10 == 2)
                            {
                                if (instance.librarystuff[2, i])
                                {
                                    add += itemdata[0, libraryorder[2, i], 0];
                                }
                                else
                                {
                                    add += menutext[59];
                                }
                            }
                            else
                            {
                                if (instance.librarystuff[curtype - 10, libraryorder[curtype - 10, curtype - 10 == 0 || curtype - 10 == 3 ? i : listvar[i]]])
                                {
                                    add += librarydata[curtype - 10, libraryorder[curtype - 10, i], 0];
                                }
                                else
                                {
                                    add += menutext[59];
                                }
                            }
                        }
                        // Single-line mode is inserted in front of any size tag, so it ends up as
                        // the first tag in the string.
                        if (AsianLang() && pausemenu != null)
                        {
                            add = add.Insert(0, "|size,0.75,y,lock|");
                        }
                        add = add.Insert(0, "|single|");
                    }
                    else if (type >= 14 && type <= 16)
                    {
                        yshift = 0;
                        yshift3 = Vector2.one;
                        add = boardquestdata[listvar[i], 0];
                        if (pausemenu == null && AsianLang())
                        {
                            add = add.Insert(0, "|size,0.6,0.8,lock|");
                        }
                    }
                    else if (type == 17)
                    {
                        // `settingsindex` maps each setting to its `menutext` label. The label for
                        // 36 is swapped for `menutext[37]` when opened from the main menu.
                        if (settingsindex[listvar[i]] == 36 && pausemenu.calledfrommain)
                        {
                            add = menutext[37];
                        }
                        else
                        {
                            add = menutext[settingsindex[listvar[i]]];
                        }
                        // Every setting except 35, 36, 37 and 231 gets a left and right arrow pair
                        // at x 3.75 and 8.75, rotated -90° and +90°.
                        if (settingsindex[listvar[i]] != 35 && settingsindex[listvar[i]] != 36 && settingsindex[listvar[i]] != 37 && settingsindex[listvar[i]] != 231)
                        {
                            float number = 3.75f;
                            for (int j = 0; j < 2; j++)
                            {
                                SpriteRenderer sliderleft = NewUIObject("slider" + j, bar.transform, new Vector3(number, 0), Vector3.one, guisprites[1]).GetComponent<SpriteRenderer>();
                                sliderleft.sortingOrder = 10;
                                if (j == 0)
                                {
                                    sliderleft.transform.localEulerAngles = new Vector3(0, 0, -90);
                                }
                                else
                                {
                                    sliderleft.transform.localEulerAngles = new Vector3(0, 0, 90);
                                }
                                number += 5;
                            }
                        }
                        switch (settingsindex[listvar[i]])
                        {
                            // Volume rows draw 10 pips, 0.4 apart. A pip j is filled when the
                            // rounded volume × 10 exceeds j, so a volume of 0.64 rounds to 6 and
                            // fills pips 0–5.
                            case 33:
                            case 34:
                            case 160:
                                float numberp = 4.45f;
                                for (int j = 0; j < 10; j++)
                                {
                                    SpriteRenderer pip = NewUIObject("pip", bar.transform, new Vector3(numberp, 0), Vector3.one / 4, guisprites[59]).GetComponent<SpriteRenderer>();
                                    pip.sortingOrder = 10 + j;
                                    if ((settingsindex[listvar[i]] == 33 && Mathf.RoundToInt(pausemenu.mvolume * 10) > j) || (settingsindex[listvar[i]] == 34 && Mathf.RoundToInt(pausemenu.svolume * 10) > j) || (settingsindex[listvar[i]] == 160 && Mathf.RoundToInt(pausemenu.dvolume * 10) > j))
                                    {
                                        pip.sprite = guisprites[42];
                                        pip.color = Color.yellow;
                                        pip.transform.localScale = Vector3.one / 3;
                                    }
                                    numberp += 0.4f;
                                }
                                break;
                            case 245:
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[pausemenu.mash ? 247 : 246], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 261:
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[pausemenu.monoaudio ? 262 : 263], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 30:
                            case 31:
                                int value = 41;
                                if ((settingsindex[listvar[i]] == 31 && pausemenu.lowtex) || (settingsindex[listvar[i]] == 30 && pausemenu.lowshadow))
                                {
                                    value = 40;
                                }
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[value], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 28:
                                instance.StartCoroutine(SetText("|center||size,0.75|" + ((int)(resolution[pausemenu.resolutionid].x)) + "x" + ((int)(resolution[pausemenu.resolutionid].y)), new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 157:
                                // Joystick modes 4 and 5 map to `menutext[224]` and
                                // `menutext[230]`. Any other mode m uses `menutext[218 + m]`, so
                                // mode 2 gives 220.
                                value = pausemenu.joystick == 4 ? 224 : pausemenu.joystick == 5 ? 230 : 218 + pausemenu.joystick;
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[value], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            // In mode 4 the value is a preset name. Otherwise it is the selected
                            // controller's name, with "Controller" shortened to "Contr." and cut
                            // to `diaglimit` characters. A `joystickid` of -1 shows
                            // `menutext[223]`.
                            case 222:
                                if (pausemenu.joystick == 4)
                                {
                                    instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[precjoystring[pausemenu.joystickid]], new Vector3(6.25f, -0.15f), bar.transform));
                                }
                                else
                                {
                                    string s = string.Empty;
                                    if (pausemenu.joystickid > -1)
                                    {
                                        string s2 = Controllers()[pausemenu.joystickid].Replace("Controller", "Contr.");
                                        for (int j = 0; j < diaglimit; j++)
                                        {
                                            if (j < s2.Length)
                                            {
                                                s += s2[j];
                                            }
                                        }
                                    }
                                    instance.StartCoroutine(SetText("|center||size,0.75|" + (pausemenu.joystickid == -1 ? menutext[223] : "|size,0.65,0.75|" + s), new Vector3(6.25f, -0.15f), bar.transform));
                                }
                                break;
                            case 239:
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[keepmusicafterbattle ? 240 : 241], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 29:
                            case 183:
                                value = 38;
                                // 38 and 39 act as the on/off pair here. V-sync 0 or windowed mode
                                // selects 39.
                                if ((settingsindex[listvar[i]] == 183 && pausemenu.vsyc == 0) || (settingsindex[listvar[i]] == 29 && !pausemenu.fulls))
                                {
                                    value = 39;
                                }
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[value], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 80:
                                value = 81;
                                if (pausemenu.fps == 1)
                                {
                                    value = 82;
                                }
                                else if (pausemenu.fps == 2)
                                {
                                    value = 107;
                                }
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[value], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 116:
                                value = 38;
                                if (!MainCamera.GetComponent<FXAA>().enabled)
                                {
                                    value = 39;
                                }
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[value], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 140:
                                value = 38;
                                if (nowindeffect)
                                {
                                    value = 39;
                                }
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[value], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 156:
                            case 147:
                                // Outline and particle level 0, 1 and 2 map to `menutext[39]`,
                                // `menutext[40]` and `menutext[41]`.
                                value = 39;
                                if ((settingsindex[listvar[i]] == 147 && enableoutline == 1) || (settingsindex[listvar[i]] == 156 && particlelevel == 1))
                                {
                                    value = 40;
                                }
                                else if ((settingsindex[listvar[i]] == 147 && enableoutline == 2) || (settingsindex[listvar[i]] == 156 && particlelevel == 2))
                                {
                                    value = 41;
                                }
                                instance.StartCoroutine(SetText("|center||size,0.75|" + menutext[value], new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                            case 32:
                                // Downsample 0 shows `menutext[39]`. Any other index shows its
                                // factor as a percent, so a factor of 0.5 prints "50%".
                                instance.StartCoroutine(SetText("|center||size,0.75|" + (downsample == 0 ? menutext[39] : downsamples[downsample] * 100 + "%"), new Vector3(6.25f, -0.15f), bar.transform));
                                break;
                        }
                        add = add.Insert(0, "|single|");
                    }
                    else if (type == 19)
                    {
                        // Key binding rows embed a button tag for key i next to label `menutext[i
                        // + 88]`.
                        add = "|button," + i + ",0|" + menutext[i + 88];
                    }
                    else if (type == 30)
                    {
                        string s = string.Empty;
                        // Row 0 of the joystick binding list shows a label with six button
                        // sprites, starting at x 0 and spaced 0.75 apart.
                        if (i == 0)
                        {
                            add = menutext[254];
                            float number = 0;
                            for (int j = 0; j < 6; j++)
                            {
                                NewUIObject("ic " + j, bar.transform, new Vector3(number, 0), Vector3.one, GetButtonSpriteD(j), bar.sortingOrder + 1);
                                if (i == 0 || i == 5)
                                {
                                    number += 0.75f;
                                }
                                else
                                {
                                    number += 0.5f;
                                }
                            }
                        }
                        else if (i - 1 < 4)
                        {
                            int first = 0; int second = 0;
                            switch (i - 1)
                            {
                                case 0:
                                    first = 166;
                                    second = 167;
                                    break;
                                case 1:
                                    first = 164;
                                    second = 165;
                                    break;
                                case 2:
                                    first = 21;
                                    second = 19;
                                    break;
                                case 3:
                                    first = 12;
                                    second = diaglimit;
                                    break;
                            }
                            add = "|icon," + first + ",0.5||icon," + second + ",0.5||size,0.8,1| " + menutext[i + 249];
                            s = joybinds[i - 1] == -55 ? "???" : menutext[255] + " " + Mathf.Abs(joybinds[i - 1]);
                        }
                        else
                        {
                            // For later rows, the icon base (13, 86 or 127) depends on
                            // `joystickid`, and the row adds i − 5. Row 5 with `joystickid` 1 uses
                            // icon 86.
                            int iconid = 13;
                            if (pausemenu.joystickid == 1)
                            {
                                iconid = 86;
                            }
                            else if (pausemenu.joystickid == 2)
                            {
                                iconid = 127;
                            }
                            add = "|icon," + (iconid + i - 5) + ",0.5||size,0.6,1| " + menutext[i + 87];
                            s = joybinds[i - 1] == -55 ? "???" : menutext[totalitems] + " " + Mathf.Abs(joybinds[i - 1]);
                        }
                        if (s.Length > 0)
                        {
                            instance.StartCoroutine(SetText("|center||size,0.75|" + s, new Vector3(6.25f, -0.15f), bar.transform));
                        }
                    }
                    else if (type == 200)
                    {
                        yshift3 = Vector2.one;
                        add = "|sort,20||color,4|" + languagenames[listvar[i]];
                    }
                    else if (type == 18)
                    {
                        yshift = -2.65f;
                        if (listvar[i] == -1)
                        {
                            add = "|color,1|" + commondialogue[152];
                        }
                        else
                        {
                            // Because a leading -1 row shifts every track down by one, the
                            // `samiramusics` index is i − 1 when the sentinel is present. A track
                            // whose second field is not -1 is tinted.
                            int[] musdata = instance.samiramusics.ToArray()[i + (listvar.Contains(-1) ? -1 : 0)];
                            if (musdata[1] == -1)
                            {
                                add = musicnames[musdata[0]];
                            }
                            else
                            {
                                add = "|color,3|" + musicnames[musdata[0]];
                            }
                        }
                    }
                    else if (type == 33 || type == 34)
                    {
                        if (listvar[i] > -1)
                        {
                            add = "|single|" + badgedata[listvar[i], 0];
                            SpriteRenderer itemsprite = new GameObject("itemsprite").AddComponent<SpriteRenderer>();
                            itemsprite.sprite = itemsprites[1, listvar[i]];
                            itemsprite.transform.parent = bar.transform;
                            itemsprite.gameObject.layer = 5;
                            yshift2 = -0.2f;
                            itemsprite.transform.parent = bar.transform;
                            itemsprite.transform.localPosition = new Vector2(-2.5f, 0);
                            itemsprite.gameObject.layer = 5;
                            itemsprite.transform.localScale = new Vector3(itemscale, 0.6f, 1);
                        }
                    }
                    else if (type == 3)
                    {
                        // Badge rows look up the badge ID through `instance.badges[index][0]`. The
                        // second field of that entry controls the extra strip in the pause layout.
                        if (listvar.Length == 0 || listvar[i] > -1)
                        {
                            int badgeid = instance.badges.ToArray()[listvar[i]][0];
                            add = "|single|" + badgedata[badgeid, 0];
                            SpriteRenderer itemsprite = new GameObject("itemsprite").AddComponent<SpriteRenderer>();
                            itemsprite.sprite = itemsprites[1, badgeid];
                            itemsprite.transform.parent = bar.transform;
                            itemsprite.gameObject.layer = 5;
                            if (instance.pause)
                            {
                                yshift = 0.35f;
                                y -= 0.2f;
                                yshift2 = -0.3f;
                                itemsprite.transform.localScale = new Vector3(lineheight, lineheight, 1);
                                itemsprite.transform.localPosition = new Vector2(-0.25f, 0);
                                yshift3 = Vector2.one;
                                // In the pause layout an owner field above -2 adds a
                                // half-transparent strip behind the badge. With -1 the strip uses
                                // `menucolors[3]`. Any other value is a character index, which
                                // sets the strip color and its icon `guisprites[5 + id]`.
                                // Character 1's color is darkened by 0.1 per channel.
                                if (instance.badges.ToArray()[listvar[i]][1] > -2)
                                {
                                    SpriteRenderer charsprite = new GameObject("Bar" + i).AddComponent<SpriteRenderer>();
                                    charsprite.sprite = guisprites[0];
                                    charsprite.gameObject.layer = 5;
                                    charsprite.transform.parent = bar.transform;
                                    charsprite.sortingOrder = -1;
                                    charsprite.transform.localPosition = new Vector2(4.3f, 0);
                                    charsprite.transform.localScale = new Vector3(1.8f, 1, 1);
                                    charsprite.color = new Color(1, 1, 1, 0.5f);
                                    if (instance.badges.ToArray()[listvar[i]][1] == -1)
                                    {
                                        charsprite.color = instance.menucolors[3];
                                    }
                                    else
                                    {
                                        int id = instance.badges.ToArray()[listvar[i]][1];
                                        SpriteRenderer charicon = NewUIObject("charicon", charsprite.transform, new Vector3(1.2f, 0), new Vector3(0.225f, 0.4f, 1), guisprites[5 + id], 10).GetComponent<SpriteRenderer>();
                                        Color color2 = instance.charcolor[id];
                                        if (id == 1)
                                        {
                                            color2 = new Color(color2.r - 0.1f, color2.g - 0.1f, color2.b - 0.1f);
                                        }
                                        charsprite.color = color2;
                                    }
                                }
                            }
                            else
                            {
                                yshift2 = -0.2f;
                                itemsprite.transform.parent = bar.transform;
                                itemsprite.transform.localPosition = new Vector2(-2.5f, 0);
                                itemsprite.gameObject.layer = 5;
                                itemsprite.transform.localScale = new Vector3(itemscale, 0.6f, 1);
                            }
                            // Outside sell mode the badge's cost from `badgedata[id, 2]` is shown,
                            // clamped to 0–999, or to 0–1 while `flags[613]` is set.
                            if (!sell)
                            {
                                instance.StartCoroutine(SetText("|font,0|" + Mathf.Clamp(Convert.ToInt32(badgedata[badgeid, 2]), 0, instance.flags[613] ? 1 : 999), 0, null, false, false, new Vector3(7.5f, -0.2f), Vector3.zero, yshift3, bar.transform, null));
                                NewUIObject("mpicon", bar.transform, new Vector3(8.8f, 0), Vector3.one * 0.4f, guisprites[61], 200);
                            }
                        }
                        else
                        {
                            add = "|color,1|" + menutext[23];
                        }
                    }
                    else if (type == 9)
                    {
                        yshift = -2.6f;
                        // Rows 0–3 take their labels from `menutext[65 + {1,2,0,3}[i]]`. Flee (row
                        // 3) is shown disabled when fleeing is off. Row 0 is disabled when not all
                        // of the party is free and more than one member is alive. Spy (row 1) is
                        // disabled when `disablespy` is set.
                        int[] spydata = new int[] { 1, 2, 0, 3 };
                        if ((i == 3 && !battle.canflee) || (i == 0 && (!AllPartyFree() && GetAlivePlayerAmmount() > 1)) || (i == 1 && battle.disablespy))
                        {
                            add = "|color,1|" + menutext[65 + spydata[i]];
                        }
                        else
                        {
                            add = menutext[65 + spydata[i]];
                            if (i == 2)
                            {
                                add.Insert(0, "|single|");
                                add += " |size,0.55,0.6|";
                                // These badge checks use the true ID of the player whose turn it
                                // is, so the icons reflect that member's equipment.
                                if (BadgeIsEquipped(62, instance.playerdata[battle.currentturn].trueid))
                                {
                                    add += "|icon,187|";
                                }
                                if (BadgeIsEquipped(56, instance.playerdata[battle.currentturn].trueid))
                                {
                                    add += "|icon,188|";
                                }
                                if (BadgeIsEquipped(61, instance.playerdata[battle.currentturn].trueid))
                                {
                                    add += "|icon,189|";
                                }
                            }
                        }
                    }
                    // Every row's text goes through this single call. In pause, types 3 and 32 get
                    // two leading spaces and other types get no prefix. Outside pause, a size tag
                    // shrinks the text.
                    instance.StartCoroutine(SetText((instance.pause ? type == 3 || type == 32 ? "  " : string.Empty : "|size,0.6,0.8|") + add, 0, null, false, false, new Vector3(yshift, yshift2), Vector3.zero, yshift3, bar.transform, null));
                }
                else
                {
                    // When the window reaches past the last option the loop stops, because every
                    // later index would also be out of range.
                    break;
                }
            }
            #endregion
            if (instance.maxoptions > listammount)
            {
                // The down arrow shows only when the cursor is not on the last option and rows
                // remain hidden below. For example, with 12 options, a window of 8 and `listlow`
                // 4, the second test is 4 < 4, which is false, so there is no arrow.
                if (instance.option < instance.maxoptions - 1 && listlow < instance.maxoptions - listammount)
                {
                    // The placement mirrors the up arrow, but uses the final `y` below the last
                    // drawn row and no rotation.
                    if (!instance.pause && (type <= 16 || type == 18 || type >= 22))
                    {
                        SpriteRenderer downarrow = new GameObject("DownArrow").AddComponent<SpriteRenderer>();
                        downarrow.gameObject.layer = 5;
                        downarrow.transform.parent = instance.itemlist;
                        if (type >= 14 && type <= 16)
                        {
                            downarrow.sprite = guisprites[1];
                            downarrow.transform.localPosition = new Vector2(8.8f, y + 0.5f);
                        }
                        else
                        {
                            downarrow.transform.localPosition = new Vector2(1, y);
                            downarrow.sprite = guisprites[3];
                        }
                        downarrow.sortingOrder = 3;
                    }
                    else
                    {
                        if (pausemenu != null)
                        {
                            SpriteRenderer downarrow = NewUIObject("downarrow", null, Vector3.zero, Vector3.one, guisprites[1]).GetComponent<SpriteRenderer>();
                            downarrow.transform.parent = instance.itemlist;
                            downarrow.transform.localEulerAngles = new Vector3(0, 0, 0);
                            float var = 11;
                            if (pausemenu.windowid == 3)
                            {
                                var = 9.5f;
                            }
                            else if (pausemenu.windowid == 4)
                            {
                                var = 11.25f;
                            }
                            else if (pausemenu.windowid == 5)
                            {
                                var = 8.5f;
                            }
                            else if (pausemenu.windowid == 1)
                            {
                                var = 7;
                            }
                            downarrow.transform.localPosition = new Vector2(var, y + 0.5f);
                            downarrow.transform.localScale = Vector3.one * 1.25f;
                        }
                    }
                }
            }
        }
        // The description is rebuilt on every call, even when the rows were not, so moving the
        // cursor within the window updates only this box.
        if (showdescription && listvar.Length > 0)
        {
            string add = string.Empty;
            string add2 = string.Empty;
            if (listdescbox != null)
            {
                Destroy(listdescbox.gameObject);
            }
            // Types 14–16 get a quest detail panel. All other types get a text box. Since `type`
            // was rewritten above, for example 27 is handled here as 0.
            if (type < 14 || type > 16)
            {
                bool isempty = false;
                // For item, badge and prize lists, the -1 sentinel marks the list as empty and no
                // box is drawn. Badge lists (type 3) resolve the badge ID through
                // `instance.badges`. Other item types read the name from column 0 and the
                // description from column 2 of `itemdata`.
                if ((type >= 0 && type < 9) || type == 33 || type == 34)
                {
                    if (listvar[instance.option] > -1)
                    {
                        if (type == 33 || type == 34)
                        {
                            add = badgedata[listvar[instance.option], 1];
                            add2 = badgedata[listvar[instance.option], 0];
                        }
                        else
                        {
                            if (type == 3)
                            {
                                int badge = instance.badges.ToArray()[listvar[instance.option]][0];
                                add = badgedata[badge, 1];
                                add2 = badgedata[badge, 0];
                            }
                            else if (type == 33)
                            {
                                add = badgedata[listvar[instance.option], 1];
                                add2 = badgedata[listvar[instance.option], 0];
                            }
                            else
                            {
                                add = itemdata[curtype, listvar[instance.option], 2];
                                add2 = itemdata[curtype, listvar[instance.option], 0];
                            }
                        }
                    }
                    else
                    {
                        isempty = true;
                    }
                }
                else if (type >= -3 && type <= -1)
                {
                    add = skilldata[listvar[instance.option], 1];
                }
                else if (type == 9)
                {
                    // Battle action descriptions use the same remap as the row labels, starting at
                    // `menutext[69]`.
                    int[] spydata = new int[] { 1, 2, 0, 3 };
                    add = menutext[69 + spydata[instance.option]];
                }
                else if (type == 17)
                {
                    add = menutext[0];
                }
                else if (type == 26)
                {
                    if (termacadeprize[listvar[instance.option], 0] == 2)
                    {
                        if (instance.flags[681])
                        {
                            add = menutext[59];
                        }
                        else
                        {
                            add = badgedata[termacadeprize[listvar[instance.option], 1], 1];
                        }
                    }
                    else
                    {
                        add = itemdata[0, termacadeprize[listvar[instance.option], 1], 2];
                    }
                }
                if (!isempty)
                {
                    // The box is an 11×3 nine-slice parented to the list, so it is destroyed along
                    // with the list.
                    Transform box = Create9Box(Vector3.zero, new Vector2(11, 3), 0, -3, Color.white, true);
                    box.parent = instance.itemlist;
                    box.transform.localEulerAngles = Vector3.zero;
                    box.transform.localPosition = new Vector3(-7.5f, -4.25f);
                    // Selling sets `showmoney` to 10 and stores the sale price in `flagvar[10]`:
                    // half the price in column 4 of `itemdata[listtype, ...]`, using integer
                    // division and clamped to 1–999. A price of 15 gives 7, and 1 gives 0, which
                    // is raised to 1. The name and `menutext[49]` are placed above the
                    // description.
                    if (sell)
                    {
                        instance.showmoney = 10;
                        instance.flagvar[10] = Mathf.Clamp(Mathf.FloorToInt(Convert.ToInt32(itemdata[listtype, listvar[instance.option], 4]) / 2), 1, 999);
                        add = add2 + " - " + menutext[49] + "|line|" + add;
                    }
                    instance.StartCoroutine(SetText("|single||singlebreak," + itemdescbreak + "|" + add, 0, null, false, false, new Vector3(-5.25f, 0.6f), Vector3.zero, new Vector2(0.75f, 0.75f), box, null));
                    listdescbox = box;
                }
            }
            else
            {
                // For quest boards, a nonzero quest shows its image (sprite index from column 4),
                // a line from column 2 and a star rating from column 5. The text from column 1 is
                // shown only up to the first '}' and then the first '{'.
                listdescbox = NewChild("descbox", instance.itemlist);
                if (listvar[instance.option] != 0)
                {
                    NewUIObject("Image", listdescbox, new Vector3(10.5f, 0), Vector3.one * 2, librarysprites[Convert.ToInt32(boardquestdata[listvar[instance.option], 4])], 10).tag = "Text";
                    instance.StartCoroutine(SetText("|size,0.75||sort,1|" + menutext[104] + " " + boardquestdata[listvar[instance.option], 2] + "|line||halfline|" + menutext[105] + " |stars," + boardquestdata[listvar[instance.option], 5] + "|", new Vector3(12, 0.35f), listdescbox));
                }
                instance.StartCoroutine(SetText("|sort,1||single||singlebreak,6|" + boardquestdata[listvar[instance.option], 1].Split('}')[0].Split('{')[0], 0, null, false, false, new Vector3(9.9f, -1.75f), Vector3.zero, new Vector2(0.65f, 0.75f), listdescbox, null));
            }
        }
        // The list's local rotation is cleared even when nothing was rebuilt.
        instance.itemlist.localEulerAngles = Vector3.zero;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

public partial class MainManager : MonoBehaviour
{
    #region Vectors
    /// <summary>
    /// A random offset within ±range on every axis.
    /// </summary>
    public static Vector3 RandomVector(float range)
    {
        return RandomVector(range, range, range);
    }

    public static Vector3 RandomVector(Vector3 range)
    {
        return RandomVector(range.x, range.y, range.z);
    }

    public static Vector3 RandomVector(float x, float y, float z)
    {
        return new Vector3(UnityEngine.Random.Range(-x, x), UnityEngine.Random.Range(-y, y), UnityEngine.Random.Range(-z, z));
    }

    /// <summary>
    /// Euler angles lerped per axis along the short way round.
    /// </summary>
    public static Vector3 LerpVectorAngle(Vector3 a, Vector3 b, float t)
    {
        return new Vector3(Mathf.LerpAngle(a.x, b.x, t), Mathf.LerpAngle(a.y, b.y, t), Mathf.LerpAngle(a.z, b.z, t));
    }

    /// <summary>
    /// A point on the arc from a to b that rises height above their midpoint (a quadratic curve);
    /// t runs from 0 at a to 1 at b.
    /// </summary>
    public static Vector3 BeizierCurve3(Vector3 a, Vector3 b, float height, float t)
    {
        Vector3 control = Vector3.Lerp(a, b, 0.5f) + Vector3.up * height;
        return Vector3.Lerp(Vector3.Lerp(a, control, t), Vector3.Lerp(control, b, t), t);
    }

    /// <summary>
    /// The vector with its length kept between min and max.
    /// </summary>
    public static Vector3 ClampMagnitude(Vector3 v, float min, float max)
    {
        return v.normalized * Mathf.Clamp(v.magnitude, min, max);
    }

    public static int HowManyTrue(bool[] array)
    {
        int count = 0;
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i])
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Shuffles the list in place.
    /// </summary>
    public static void RandomSort(ref List<int> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            int temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }
    #endregion

    #region Entities
    public static Maps CurrentMap()
    {
        return map.mapid;
    }

    /// <summary>
    /// True when no party member (nor chompy) is being moved by a MoveTowards.
    /// </summary>
    public static bool PartyIsNotMoving()
    {
        for (int i = 0; i < instance.playerdata.Length; i++)
        {
            if (instance.playerdata[i].entity != null && instance.playerdata[i].entity.forcemove)
            {
                return false;
            }
        }
        return map == null || map.chompy == null || !map.chompy.forcemove;
    }

    public static bool EntitiesAreNotMoving(EntityControl[] entities)
    {
        for (int i = 0; i < entities.Length; i++)
        {
            if (entities[i] != null && entities[i].forcemove)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Makes the entity play its current animation state again at once.
    /// </summary>
    public static void ForceAnim(EntityControl entity)
    {
        entity.oldstate = -1;
        entity.SetAnimForce();
    }

    public static bool HasFollower(AnimIDs id)
    {
        return instance.extrafollowers.Contains((int)id - 1);
    }

    /// <summary>
    /// True when the party member with this true id is in the party.
    /// </summary>
    public static bool HasPlayer(int trueid)
    {
        return GetPlayerDataNullable(trueid) != null;
    }

    /// <summary>
    /// The data of party slot id, or with bytrueid of the member whose true id is id.
    /// </summary>
    public static BattleData GetPlayerData(int id, bool bytrueid = false)
    {
        if (bytrueid)
        {
            return GetPlayerDataNullable(id).Value;
        }
        return instance.playerdata[id];
    }

    /// <summary>
    /// The data of the member with this true id, or null when that member is not in the party.
    /// </summary>
    public static BattleData? GetPlayerDataNullable(int trueid)
    {
        for (int i = 0; i < instance.playerdata.Length; i++)
        {
            if (instance.playerdata[i].trueid == trueid)
            {
                return instance.playerdata[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Whether the player is under the player's own control: no event, battle or menu.
    /// </summary>
    public static bool FreePlayer()
    {
        return player != null && !instance.inevent && !instance.inbattle && pausemenu == null;
    }

    /// <summary>
    /// A particle burst where something is hurt; damage also gives the hit shake.
    /// </summary>
    public static void HurtParticle(Vector3 position, bool damage)
    {
        HitPart(position);
        if (damage)
        {
            ShakeScreen(0.1f, 0.2f);
        }
    }

    /// <summary>
    /// Sets partyorder to 0..n-1 for a party of these true ids. Load, which rebuilds playerdata
    /// itself, passes remake false; no caller asks for a rebuild here.
    /// </summary>
    public static void ChangeParty(int[] ids, bool remake)
    {
        instance.partyorder = GradualFill(ids.Length);
    }

    /// <summary>
    /// Each member's skills are the type 0 rows of Data/LevelData ("level,0,trueid,skill") of
    /// their true id up to the party level, in file order.
    /// </summary>
    public static void RefreshSkills()
    {
        string[] ld = Resources.Load<TextAsset>("Data/LevelData").ToString().Split('\n');
        for (int p = 0; p < instance.playerdata.Length; p++)
        {
            List<int> skills = new List<int>();
            for (int i = 0; i < ld.Length; i++)
            {
                string[] t = ld[i].Split(',');
                if (t.Length > 3 && Convert.ToInt32(t[0]) <= instance.partylevel && Convert.ToInt32(t[1]) == 0 && Convert.ToInt32(t[2]) == instance.playerdata[p].trueid)
                {
                    int skill = Convert.ToInt32(t[3]);
                    if (!skills.Contains(skill))
                    {
                        skills.Add(skill);
                    }
                }
            }
            instance.playerdata[p].skills = skills;
        }
    }
    #endregion

    #region Progress
    /// <summary>
    /// Records a permanent stat raise as [kind, amount, target] (target -1 is the whole party) and
    /// raises the base value it stands for: HP basehp, Attack baseatk, Defense basedef, TP basetp.
    /// MP has no base value; its callers raise maxbp themselves. ApplyStatBonus brings the
    /// current stats up to date.
    /// </summary>
    public static void AddStatBonus(StatBonus type, int ammount, int target = -1)
    {
        instance.statbonus.Add(new int[] { (int)type, ammount, target });
        switch (type)
        {
            case StatBonus.TP:
                instance.basetp += ammount;
                break;
            case StatBonus.HP:
            case StatBonus.Attack:
            case StatBonus.Defense:
                for (int i = 0; i < instance.playerdata.Length; i++)
                {
                    if (target == -1 || instance.playerdata[i].trueid == target)
                    {
                        if (type == StatBonus.HP)
                        {
                            instance.playerdata[i].basehp += ammount;
                            instance.playerdata[i].hp += ammount;
                        }
                        else if (type == StatBonus.Attack)
                        {
                            instance.playerdata[i].baseatk += ammount;
                        }
                        else
                        {
                            instance.playerdata[i].basedef += ammount;
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Recomputes the current stats from the base values and the equipped badges.
    /// </summary>
    public static void ApplyStatBonus()
    {
        ApplyBadges();
    }

    /// <summary>
    /// Makes prize medal id claimable (state 1) unless it is already further along.
    /// </summary>
    public static void AddPrizeMedal(int id)
    {
        if (instance.flagvar[instance.prizeflags[id]] < 1)
        {
            instance.flagvar[instance.prizeflags[id]] = 1;
        }
    }

    /// <summary>
    /// A random badge id.
    /// </summary>
    public static int GetRandomMedal()
    {
        return UnityEngine.Random.Range(0, badgedata.GetLength(0));
    }

    /// <summary>
    /// Puts a quest on the open board unless it is already on one of the boards.
    /// </summary>
    public static void AddQuest(int id)
    {
        for (int i = 0; i < instance.boardquests.Length; i++)
        {
            if (instance.boardquests[i].Contains(id))
            {
                return;
            }
        }
        ChangeBoardQuest(id, 0);
    }

    /// <summary>
    /// The inventory in the save file's form: the item lists separated by '@', ids by ','.
    /// </summary>
    public static string GetItemString()
    {
        return InputIOManager.InputIO.JoinLists(instance.items);
    }

    /// <summary>
    /// Restores item list type from a GetItemString text; add keeps the items already held.
    /// </summary>
    public static void InventoryFromString(string s, int type, bool add)
    {
        string[] seg = s.Split('@');
        if (!add)
        {
            instance.items[type].Clear();
        }
        if (type < seg.Length)
        {
            string[] se = seg[type].Split(',');
            for (int i = 0; i < se.Length; i++)
            {
                if (se[i] != string.Empty)
                {
                    instance.items[type].Add(Convert.ToInt32(se[i]));
                }
            }
        }
    }
    #endregion
}

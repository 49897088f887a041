/*
 * Loads the game's static tables from a bundled JSON resource and keeps the player's settings and
 * save slots, all behind one lazily created singleton. Sys() builds the instance on a hidden
 * GameObject that survives scene loads, and init decodes the "Datas" asset into dictionaries for
 * settings, texts, spells, talents, stages, roles and experience, then starts a save load. Loading
 * goes to the Google Play Games saved-game snapshot when the player is authenticated and otherwise
 * reads the PlayerPrefs copy; every path ends in loadAndParseFile, which fills the fields and runs
 * the stored callback. writeFiles turns the same fields into one JSON string, commits it to the
 * open snapshot if there is one, and stores it in PlayerPrefs on every call. After each commit the
 * snapshot is opened again for the next save. The static members wrap Sys(), so callers never need
 * to hold the instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Text;

public class GameSystem : MonoBehaviour {

    /// <summary>
    /// True only on the frame of the press, because both checks use the Down variants. On any other
    /// platform, the macOS editor included, it returns false.
    /// </summary>
    public static bool AndroidBackKey()
    {
        return ((Application.platform == RuntimePlatform.Android) && Input.GetKeyDown(KeyCode.Escape)) || // Android Back key
            ((Application.platform == RuntimePlatform.WindowsEditor) && Input.GetMouseButtonDown(1)) ; // Simulate Back key by Right-Click on Editor
    }

    /// <summary>
    /// While true, GetStageData skips the stage tables.
    /// </summary>
    public bool develop = true;
    /// <summary>
    /// 0 makes IsMainStageNew and IsSubStageNew use progress and newFlag; any other value makes
    /// them use the per-stage newFlags lists.
    /// </summary>
    public int stageDifficulty;
    public int mainStage = 2;
    public int subStage = 1;

    private string _nextScene;
    /// <summary>
    /// LoadScene sets this before it switches to the scene named "Load", so code in that scene can
    /// read which scene comes next.
    /// </summary>
    public string nextScene
    {
        get
        {
            return _nextScene;
        }
    }

    /// <summary>
    /// Read from the save file and written back as it is; it becomes 0 when the file has no such
    /// key.
    /// </summary>
    public int fileVersion;
    public GameObject worldBackgroundObj;

    public bool loginDontHintFlag; // 不提示本地帳號資料是否要刪除
    public bool isAlreadyLogin; // 是否之前有登入

    /// <summary>
    /// Each setting in the JSON is an array, and only its first element is kept, as a float.
    /// </summary>
    private Dictionary<string, float> settingsTable; // <KEY, VALUE>
    /// <summary>
    /// Kept as the raw decoded hashtable. GetText reads each entry as a hashtable with "ZHTW" and
    /// "ENUS" keys.
    /// </summary>
    private Hashtable textsTable; // <KEY, [STRING_TW, STRING_EN]>
    private Dictionary<string, SpellData> spellsTable; // <KEY, DATA>
    /// <summary>
    /// The key is the four costs joined as text in earth, water, fire, wind order. For example,
    /// costs 1, 0, 2, 0 give "1020".
    /// </summary>
    private Dictionary<string, string> spellCostsTable; // <COSTS, KEY>
    private Dictionary<string, TalentData> talentsTable; // <KEY, DATA>
    /// <summary>
    /// Filled from the separate "TalentLink" resource, not from "Datas".
    /// </summary>
    private Dictionary<string, TalentLinkData> talentLinksTable; // <SERIAL, DATA>
    /// <summary>
    /// Each list is filled in file order. Index sub matches sub serial sub only when a main stage's
    /// rows appear in order starting at sub 0.
    /// </summary>
    private Dictionary<int, List<StageData>> stagesTable; // <MAIN_SERIAL, SUB_STAGES>
    private Dictionary<int, RoleData> rolesTable; // <SERIAL, DATA>
    /// <summary>
    /// Both lists come from the same Exps rows, and index i holds the values for level i + 1.
    /// </summary>
    private List<int> nextExpList;
    private List<int> allExpList;

    /// <summary>
    /// 0 selects the ZHTW texts and any other value selects ENUS. The value is stored in the save
    /// file.
    /// </summary>
    private int _currentLanguage;
    private SaveData _currentData;
    /// <summary>
    /// Null when the loaded file has no "auto_save" entry. SaveFile creates it on demand.
    /// </summary>
    private SaveData _autoSaveData;
    /// <summary>
    /// Replaced by a new list on each load. It stays unassigned until the first loadAndParseFile
    /// runs.
    /// </summary>
    private List<SaveData> allSaveDatas;

    /// <summary>
    /// Handle to the open cloud snapshot that the next commit uses. It is null until an open
    /// succeeds and again after each commit until the reopen succeeds. writeFiles skips the cloud
    /// while it is null.
    /// </summary>
    private ISavedGameMetadata gameMetaData;

    /// <summary>
    /// Changes take effect in GetText at once but reach the save file only on the next write.
    /// </summary>
    public static int Language
    {
        get
        {
            return Sys()._currentLanguage;
        }
        set
        {
            Sys()._currentLanguage = value;
        }
    }

    /// <summary>
    /// When nothing has been assigned, the first read stores a freshly built DevelopSaveData, so
    /// the getter never returns null. Assigning null makes the next read build that data again.
    /// </summary>
    public static SaveData CurrentData
    {
        get
        {
            if (Sys()._currentData == null)
            {
                Sys()._currentData = DevelopSaveData;
            }
            return Sys()._currentData;
        }
        set
        {
            Sys()._currentData = value;
        }
    }

    /// <summary>
    /// Builds a new SaveData on every get: a role holding every listed spell, talent experience for
    /// level 60, a fixed talent graph, progress padded to five entries, and every tutorial flag set
    /// except the last. It reads the experience and talent-link tables, so it goes through Sys()
    /// and initialises the system when needed.
    /// </summary>
    public static SaveData DevelopSaveData
    {
        get
        {
            SaveData data = new SaveData();

            RoleProperty v = new RoleProperty(0);
            v.addSpell("earth");
            v.addSpell("water");
            v.addSpell("fire");
            v.addSpell("wind");

            v.addSpell("armor");
            v.addSpell("fortress");
            v.addSpell("aegis");
            v.addSpell("assault");
            v.addSpell("reflection");
            v.addSpell("counter");
            v.addSpell("cure");
            v.addSpell("spread");

            v.addSpell("slow");
            v.addSpell("regeneration");
            v.addSpell("penetrate");
            v.addSpell("freeze");
            v.addSpell("break");
            v.addSpell("buffer");
            v.addSpell("prepare");
            v.addSpell("criticle");
            v.addSpell("extend");
            v.addSpell("struggle");
            v.addSpell("transform");
            v.addSpell("resurrection");
            v.addSpell("heal");
            v.addSpell("burning");
            v.addSpell("berserk");
            v.addSpell("kill");
            v.addSpell("sneak");
            v.addSpell("growing");
            v.addSpell("tough");
            v.addSpell("immolation");
            v.addSpell("increase");
            v.addSpell("haste");
            v.addSpell("echo");

            // Resolves to allExpList[59], or to the last entry allowed by GetMaxLevel when fewer
            // levels are available.
            v.TalentExp = GetCurrentAllExp(60);
            string[] talentStrings = new string[]{
                "101", "102", "103", "104", "105", "106", "107", "108", "109", "110", "154",
                "201", "202", "213", "214", "215", "216", "217", "218", "219", "220", "251", "254",
                "401", "402", "403", "404", "405", "406", "407", "408", "409", "410", "411", "412",
                "601", "602", "614", "615", "616", "617", "618", "654",
            };
            // Each serial is resolved through the talent-link table to its effect key for the
            // role's talents, while the raw serial goes into the graph. A serial missing from that
            // table throws KeyNotFoundException.
            for (int i = 0; i < talentStrings.Length; i++)
            {
                v.talents.Add(TalentLinkToData(talentStrings[i]));
                data.currentGraph.graph.Add(talentStrings[i]);
            }

            data.player = v;
            data.player.reset();
            data.difficultyHardFlag = false;
            // Pads any missing entries with 7 before the first and fifth entries are set, so both
            // indexes exist.
            while (data.progress.Count < 5)
            {
                data.progress.Add(7);
            }
            data.progress[0] = 7;
            data.progress[4] = 6;

            for (int i = 0; i < data.tutorialFlags.Length; i++)
            {
                data.tutorialFlags[i] = true;
            }
            // Only the last tutorial flag is cleared.
            data.tutorialFlags[data.tutorialFlags.Length - 1] = false;

            return data;
        }
    }

    /// <summary>
    /// Same spells and experience as DevelopSaveData, but with no talents or graph, hard
    /// difficulty, every progress entry 7, every tutorial flag set and newFlag cleared.
    /// </summary>
    public static SaveData TestSaveData
    {
        get
        {
            SaveData data = new SaveData();

            RoleProperty v = new RoleProperty(0);
            v.addSpell("earth");
            v.addSpell("water");
            v.addSpell("fire");
            v.addSpell("wind");

            v.addSpell("armor");
            v.addSpell("fortress");
            v.addSpell("aegis");
            v.addSpell("assault");
            v.addSpell("reflection");
            v.addSpell("counter");
            v.addSpell("cure");
            v.addSpell("spread");

            v.addSpell("slow");
            v.addSpell("regeneration");
            v.addSpell("penetrate");
            v.addSpell("freeze");
            v.addSpell("break");
            v.addSpell("buffer");
            v.addSpell("prepare");
            v.addSpell("criticle");
            v.addSpell("extend");
            v.addSpell("struggle");
            v.addSpell("transform");
            v.addSpell("resurrection");
            v.addSpell("heal");
            v.addSpell("burning");
            v.addSpell("berserk");
            v.addSpell("kill");
            v.addSpell("sneak");
            v.addSpell("growing");
            v.addSpell("tough");
            v.addSpell("immolation");
            v.addSpell("increase");
            v.addSpell("haste");
            v.addSpell("echo");

            v.TalentExp = GetCurrentAllExp(60);
            data.player = v;
            data.player.reset();
            data.difficultyHardFlag = true;
            while (data.progress.Count < 5)
            {
                data.progress.Add(7);
            }
            data.progress[0] = 7;
            
            for (int i = 0; i < data.tutorialFlags.Length; i++)
            {
                data.tutorialFlags[i] = true;
            }

            data.newFlag = false;

            return data;
        }
    }

    public static SaveData AutoSaveData
    {
        get
        {
            return Sys()._autoSaveData;
        }
        set
        {
            Sys()._autoSaveData = value;
        }
    }

    /// <summary>
    /// Both locks default to true when the save file lacks them, and are ignored while
    /// CONST.FUNCTION_NO_TRIAL is set. While levelMaxLock is in force, GetMaxLevel returns 60.
    /// </summary>
    private bool levelMaxLock;
    private bool difficultyHardLock;

    /// <summary>
    /// Kept in a field because the cloud path finishes in later callbacks. loadAndParseFile invokes
    /// it at the end of parsing.
    /// </summary>
    private CCCallFunc.CallbackWithoutParam fileLoadCallback;
    /// <summary>
    /// Every scene change passes through the "Load" scene, with the real target kept in _nextScene.
    /// </summary>
    public static void LoadScene(string scene)
    {
        Sys()._nextScene = scene;
        SceneManager.LoadScene("Load");
    }

    public static int GetAllSaveDataCount()
    {
        return Sys().allSaveDatas.Count;
    }

    public static List<SaveData> GetAllSaveDatas()
    {
        return Sys().allSaveDatas;
    }

    public static SaveData GetSaveData(int index)
    {
        return Sys().allSaveDatas[index];
    }

    /// <summary>
    /// Adds empty SaveData slots until index exists, then copies into the slot object instead of
    /// replacing it. For example, index 3 with two slots adds two new ones.
    /// </summary>
    public static void SetSaveData(int index, SaveData saveData)
    {
        while (Sys().allSaveDatas.Count < (index + 1))
        {
            Sys().allSaveDatas.Add(new SaveData());
        }
        Sys().allSaveDatas[index].copyFrom(saveData);
    }

    /// <summary>
    /// Copies CurrentData into the auto-save slot, creating it first if needed, and then writes the
    /// whole file. SaveSystemFile writes without touching the auto-save.
    /// </summary>
    public static void SaveFile()
    {
        if (AutoSaveData == null)
        {
            AutoSaveData = new SaveData();
        }
        AutoSaveData.copyFrom(CurrentData);

        Sys().writeFiles();
    }

    public static void SaveSystemFile()
    {
        Sys().writeFiles();
    }

    /// <summary>
    /// On the cloud path the callback runs from the saved-game callbacks, after this method has
    /// returned.
    /// </summary>
    public static void LoadFile(CCCallFunc.CallbackWithoutParam callback)
    {
        Sys().loadFiles(callback);
    }

    public static bool IsLevelMaxLocked()
    {
        if (CONST.FUNCTION_NO_TRIAL)
        {
            return false;
        }

        return Sys().levelMaxLock;
    }

    public static bool IsDifficultyHardLocked()
    {
        if (CONST.FUNCTION_NO_TRIAL)
        {
            return false;
        }

        return Sys().difficultyHardLock;
    }

    /// <summary>
    /// An unknown key throws KeyNotFoundException.
    /// </summary>
    public static float GetSetting(string key)
    {
        return Sys().settingsTable[key];
    }

    /// <summary>
    /// Any Language other than 0 falls back to the English text.
    /// </summary>
    public static string GetText(string key)
    {
        Hashtable text = Sys().textsTable[key].ToHashtable();
        return GUtil.ToString(text[Language == 0 ? "ZHTW" : "ENUS"]);
    } 

    /// <summary>
    /// Returns null for an unknown key. The cost overload below instead throws when the combination
    /// is not in the table.
    /// </summary>
    public static SpellData GetSpellData(string spellKey)
    {
        return Sys().spellsTable.ContainsKey(spellKey) ? Sys().spellsTable[spellKey] : null;
    }

    /// <summary>
    /// Builds the same key as init. For example, (1, 0, 2, 0) looks up "1020" and then that spell's
    /// data.
    /// </summary>
    public static SpellData GetSpellData(int earth, int water, int fire, int wind)
    {
        return Sys().spellsTable[Sys().spellCostsTable[earth.ToString() + water.ToString() + fire.ToString() + wind.ToString()]];
    }

    public static TalentData GetTalentData(string talentKey)
    {
        return Sys().talentsTable.ContainsKey(talentKey) ? Sys().talentsTable[talentKey] : null;
    }

    public static RoleData GetRoleData(int serial)
    {
        return Sys().rolesTable[serial];
    }

    /// <summary>
    /// Public and static so it can run without the singleton. The asset is unloaded right after
    /// decoding, and LINK is split on commas into the link array. A repeated SERIAL throws on
    /// Dictionary.Add.
    /// </summary>
    public static Dictionary<string, TalentLinkData> LoadTalentLinkData()
    {
        TextAsset talentLink = Resources.Load("TalentLink") as TextAsset;
        Hashtable links = (Hashtable)JSON.JsonDecode(talentLink.text);
        Resources.UnloadAsset(talentLink);
        talentLink = null;

        ArrayList linksData = links["TalentLink"].ToArrayList();
        Dictionary<string, TalentLinkData> datas = new Dictionary<string, TalentLinkData>();
        for (int i = 0; i < linksData.Count; i++)
        {
            Hashtable data = linksData[i].ToHashtable();

            TalentLinkData link = new TalentLinkData();
            link.key = GUtil.ToString(data["SERIAL"]);
            link.effectKey = GUtil.ToString(data["EFFECT"]);
            link.links = GUtil.ToString(data["LINK"]).Split(',');

            datas.Add(link.key, link);
        }

        return datas;
    }

    /// <summary>
    /// Maps a talent serial to its effect key. It throws KeyNotFoundException for an unknown
    /// serial.
    /// </summary>
    public static string TalentLinkToData(string linkName)
    {
        return Sys().talentLinksTable[linkName].effectKey;
    }

    /// <summary>
    /// While develop is true, it ignores main and sub and returns a new StageData whose normal and
    /// hard monster fields share one three-serial array. Otherwise it indexes the stage list for
    /// main by sub.
    /// </summary>
    public static StageData GetStageData(int main, int sub)
    {
        if (Sys().develop)
        {
            StageData data = new StageData();
            data.normalMonsters = data.hardMonsters = new int[]
            {
                1000, 1001, 1002
            };
            return data;
        }
        return Sys().stagesTable[main][sub];
    }

    /// <summary>
    /// Returns nextExpList[level - 1], or 0 at level 1 or below and at or above the max level. For
    /// example, level 5 returns nextExpList[4].
    /// </summary>
    public static int GetCurrentExp(int level)
    {
        if (level <= 1)
        {
            return 0;
        }

        int maxLevel = GetMaxLevel();
        if (level >= maxLevel)
        {
            return 0;
        }

        return Sys().nextExpList[level - 1];
    }

    /// <summary>
    /// Returns nextExpList[level], or 0 once level reaches the max. For example, level 5 returns
    /// nextExpList[5].
    /// </summary>
    public static int GetNextExp(int level)
    {
        int maxLevel = GetMaxLevel();
        if (level >= maxLevel)
        {
            return 0;
        }

        return Sys().nextExpList[level];
    }

    /// <summary>
    /// Levels above the max are clamped. With the lock on, level 70 returns allExpList[59], the
    /// same as level 60.
    /// </summary>
    public static int GetCurrentAllExp(int level)
    {
        if (level <= 1)
        {
            return 0;
        }

        int maxLevel = GetMaxLevel();
        if (level > maxLevel)
        {
            level = maxLevel;
        }

        return Sys().allExpList[level - 1];
    }

    /// <summary>
    /// A level at or past the max is pulled back to max - 1, so with the lock on, level 60 returns
    /// allExpList[59], the same value as GetCurrentAllExp(60).
    /// </summary>
    public static int GetNextAllExp(int level)
    {
        int maxLevel = GetMaxLevel();
        if (level >= maxLevel)
        {
            level = maxLevel - 1;
        }

        return Sys().allExpList[level];
    }

    /// <summary>
    /// Scans for the first i where allExpList[i] &lt;= allExps &lt; allExpList[i + 1] and returns i
    /// + 1. It returns the max level once i reaches max - 1. With allExpList starting 0, 100, 250,
    /// a value of 120 matches i = 1 and gives level 2. An empty list returns 1.
    /// </summary>
    public static int GetLevel(int allExps)
    {
        for (int i = 0; i < Sys().allExpList.Count; i++)
        {
            if ((i >= GetMaxLevel() - 1) || (allExps >= Sys().allExpList[i] && allExps < Sys().allExpList[i + 1]))
            {
                return i + 1;
            }
        }

        return 1;
    }

    /// <summary>
    /// Depends on the lock state and the number of Exps rows, so callers must not cache it across
    /// an unlock.
    /// </summary>
    public static int GetMaxLevel()
    {
        return IsLevelMaxLocked() ? 60 : Sys().nextExpList.Count;
    }

    /// <summary>
    /// main is 1-based. On difficulty 0 a main stage counts as new only when it is the last
    /// unlocked one (progress count equals main) and newFlag is set. Otherwise it is new when any
    /// of its sub flags is set, and false when newFlags has no list for it.
    /// </summary>
    public static bool IsMainStageNew(int main)
    {
        if (Sys().stageDifficulty == 0)
        {
            return (CurrentData.progress.Count == main && CurrentData.newFlag);
        }
        else
        {
            if (CurrentData.newFlags.Count < main)
            {
                return false;
            }
            for (int i = 0; i < CurrentData.newFlags[main - 1].Count; i++)
            {
                if (CurrentData.newFlags[main - 1][i])
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Difficulty 0 also requires progress[main - 1] to equal sub. Otherwise it reads newFlags[main
    /// - 1][sub - 1] and returns false when either index is past the stored lists.
    /// </summary>
    public static bool IsSubStageNew(int main, int sub)
    {
        if (Sys().stageDifficulty == 0)
        {
            return (CurrentData.progress.Count == main && CurrentData.progress[main - 1] == sub && CurrentData.newFlag);
        }
        else
        {
            if (CurrentData.newFlags.Count < main || CurrentData.newFlags[main - 1].Count < sub)
            {
                return false;
            }
            return CurrentData.newFlags[main - 1][sub - 1];
        }
    }

    /// <summary>
    /// True when atk and hit form one of the pairs Earth/Water, Water/Fire, Fire/Wind or
    /// Wind/Earth. Combined flag values can match more than one pair.
    /// </summary>
    public static bool IsWeakElement(Element atk, Element hit)
    {
        return (ContainsElement(atk, Element.Earth) && ContainsElement(hit, Element.Water))
            || (ContainsElement(atk, Element.Water) && ContainsElement(hit, Element.Fire))
            || (ContainsElement(atk, Element.Fire) && ContainsElement(hit, Element.Wind))
            || (ContainsElement(atk, Element.Wind) && ContainsElement(hit, Element.Earth));
    }

    /// <summary>
    /// A bitwise flag test that is true only when every bit of contains is set in element.
    /// </summary>
    public static bool ContainsElement(Element element, Element contains)
    {
        return (element & contains) == contains;
    }

    private GameSystem() { }
    private static GameSystem _system = null;
    /// <summary>
    /// _system is assigned before init runs, so a Sys() call reached during init returns this same
    /// instance instead of creating a second one. DontDestroyOnLoad keeps the tables and save data
    /// across scene loads.
    /// </summary>
    public static GameSystem Sys()
    {
        if (_system == null)
        {
            GameObject system = new GameObject("_GameSystem");
            _system = system.AddComponent<GameSystem>();
            _system.init();
            DontDestroyOnLoad(system);
        }
        return _system;
    }

    /// <summary>
    /// Talents are parsed before Spells because each player spell also adds a TalentData under the
    /// spell key. A spell key that is already a talent key throws on Add, as do duplicate keys in
    /// any table.
    /// </summary>
    private void init()
    {
        TextAsset data = Resources.Load("Datas") as TextAsset;
        Hashtable datas = (Hashtable)JSON.JsonDecode(data.text);
        Resources.UnloadAsset(data);
        data = null;

        // Settings
        Hashtable settings = datas["Settings"].ToHashtable();
        settingsTable = new Dictionary<string, float>();
        foreach (string setKey in settings.Keys)
        {
            settingsTable.Add(setKey, ((ArrayList)settings[setKey])[0].ToFloat());
        }

        // Texts
        textsTable = datas["Texts"].ToHashtable();

        // Talents
        ArrayList talents = datas["Talents"].ToArrayList();
        talentsTable = new Dictionary<string, TalentData>();
        for (int i = 0; i < talents.Count; i++)
        {
            Hashtable talent = talents[i].ToHashtable();
            string key = GUtil.ToString(talent["KEY"]);
            TalentData data__ = new TalentData();
            data__.key = key;
            data__.value_01 = talent["VALUE_01"].ToFloat();
            data__.value_02 = talent["VALUE_02"].ToFloat();
            data__.value_03 = talent["VALUE_03"].ToFloat();
            data__.name_zhtw = GUtil.ToString(talent["NAME_ZHTW"]);
            data__.description_zhtw = GUtil.ToString(talent["DESCRIPTION_ZHTW"]);
            data__.skillDescription_zhtw = GUtil.ToString(talent["SKILL_DESCRIPTION_ZHTW"]);
            talentsTable.Add(data__.key, data__);
        }
        // Loaded here so that DevelopSaveData and TalentLinkToData can resolve serials once init
        // has run.
        talentLinksTable = LoadTalentLinkData();

        // Spells
        ArrayList spells = datas["Spells"].ToArrayList();
        spellsTable = new Dictionary<string, SpellData>();
        spellCostsTable = new Dictionary<string, string>();
        for (int i = 0; i < spells.Count; i++)
        {
            Hashtable spell = spells[i].ToHashtable();
            string spellKey = GUtil.ToString(spell["SPELL"]);
            // SpellData
            SpellData data__ = new SpellData();
            data__.key = spellKey;
            data__.earthCost = spell["EARTH"].ToInt();
            data__.waterCost = spell["WATER"].ToInt();
            data__.fireCost = spell["FIRE"].ToInt();
            data__.windCost = spell["WIND"].ToInt();
            data__.value_01 = spell["VALUE_01"].ToFloat();
            data__.value_02 = spell["VALUE_02"].ToFloat();
            data__.value_03 = spell["VALUE_03"].ToFloat();
            data__.name_zhtw = GUtil.ToString(spell["NAME_ZHTW"]);
            data__.secondName_zhtw = GUtil.ToString(spell["SECOND_NAME_ZHTW"]);
            data__.description_zhtw = GUtil.ToString(spell["DESCRIPTION_ZHTW"]);
            data__.insert_zhtw = GUtil.ToString(spell["INSERT_ZHTW"]);
            data__.replace_zhtw = GUtil.ToString(spell["REPLACE_ZHTW"]);

            // The cost string built next must be unique as well, so two spells with equal costs
            // throw on Add.
            spellsTable.Add(data__.key, data__);
            // SpellCost
            spellCostsTable.Add(
                data__.earthCost.ToString() + data__.waterCost.ToString()
                + data__.fireCost.ToString() + data__.windCost.ToString(),
                data__.key);
            // TalentData
            TalentData talent = new TalentData();
            // Spell rows also carry talent columns, which become a TalentData that shares the
            // spell's key.
            talent.key = spellKey;
            talent.value_01 = spell["TALENT_VALUE_01"].ToFloat();
            talent.value_02 = spell["TALENT_VALUE_02"].ToFloat();
            talent.value_03 = spell["TALENT_VALUE_03"].ToFloat();
            talent.name_zhtw = GUtil.ToString(spell["TALENT_NAME_ZHTW"]);
            talent.description_zhtw = GUtil.ToString(spell["TALENT_DESCRIPTION_ZHTW"]);

            talentsTable.Add(talent.key, talent);
        }

        // MonsterSpells
        spells = datas["MonsterSpells"].ToArrayList();
        // Monster spells share spellsTable but get no cost entry, so they can only be found by key
        // and never by cost.
        for (int i = 0; i < spells.Count; i++)
        {
            Hashtable spell = spells[i].ToHashtable();
            string spellKey = GUtil.ToString(spell["SPELL"]);
            // SpellData
            SpellData data__ = new SpellData();
            data__.key = spellKey;
            data__.value_01 = spell["VALUE_01"].ToFloat();
            data__.value_02 = spell["VALUE_02"].ToFloat();
            data__.value_03 = spell["VALUE_03"].ToFloat();
            data__.name_zhtw = GUtil.ToString(spell["NAME_ZHTW"]);
            data__.secondName_zhtw = GUtil.ToString(spell["SECOND_NAME_ZHTW"]);
            data__.description_zhtw = GUtil.ToString(spell["DESCRIPTION_ZHTW"]);

            spellsTable.Add(data__.key, data__);
        }

        // Stages
        ArrayList stages = datas["Stages"].ToArrayList();
        stagesTable = new Dictionary<int, List<StageData>>();
        for (int i = 0; i < stages.Count; i++)
        {
            Hashtable stage = stages[i].ToHashtable();
            // SERIAL has the form "main-sub". For example, "3-2" gives main 3 and sub 2, and "3-0"
            // marks the row for the main stage itself.
            string[] serials = GUtil.ToString(stage["SERIAL"]).Split('-');
            int mainSerial = serials[0].ToInt();
            int subSerial = serials[1].ToInt();
            if (!stagesTable.ContainsKey(mainSerial))
            {
                stagesTable.Add(mainSerial, new List<StageData>());
            }
            StageData data__ = new StageData();
            // Added before the sub 0 check, so the main-stage row takes a list slot with only its
            // names filled. That keeps later list positions matching their sub serials.
            stagesTable[mainSerial].Add(data__);
            data__.name_zhtw = GUtil.ToString(stage["NAME_ZHTW"]);
            data__.name_enus = GUtil.ToString(stage["NAME_ENUS"]);
            // Main-stage rows have no reward spell or monsters, so those fields keep their
            // defaults.
            if (subSerial == 0)
            {
                continue;
            }
            data__.rewardSpell = GUtil.ToString(stage["SPELL"]);
            // Comma lists of monster serials. For example, "1000,1001" becomes [1000, 1001].
            string[] monsters = GUtil.ToString(stage["NORMAL"]).Split(',');
            data__.normalMonsters = new int[monsters.Length];
            for (int j = 0; j < monsters.Length; j++)
            {
                data__.normalMonsters[j] = monsters[j].ToInt();
            }
            monsters = GUtil.ToString(stage["HARD"]).Split(',');
            data__.hardMonsters = new int[monsters.Length];
            for (int j = 0; j < monsters.Length; j++)
            {
                data__.hardMonsters[j] = monsters[j].ToInt();
            }
        }

        // Roles
        ArrayList roles = datas["Roles"].ToArrayList();
        rolesTable = new Dictionary<int, RoleData>();
        // Carried across rows: a row with an empty SERIAL adds its skill to the most recent role
        // that had a serial.
        RoleData builder = null;
        for (int i = 0; i < roles.Count; i++)
        {
            Hashtable role = roles[i].ToHashtable();
            string serial = GUtil.ToString(role["SERIAL"]);
            if (!string.IsNullOrEmpty(serial))
            {
                builder = new RoleData();
                builder.serial = serial.ToInt();
                builder.module = GUtil.ToString(role["MODULE"]);
                builder.name_zhtw = GUtil.ToString(role["NAME_ZHTW"]);
                builder.name_enus = GUtil.ToString(role["NAME_ENUS"]);
                // An element string outside the five cases leaves the field at its default value.
                switch (GUtil.ToString(role["ELEMENT"]))
                {
                    case "Void":
                        builder.element = Element.Void;
                        break;
                    case "Earth":
                        builder.element = Element.Earth;
                        break;
                    case "Water":
                        builder.element = Element.Water;
                        break;
                    case "Fire":
                        builder.element = Element.Fire;
                        break;
                    case "Wind":
                        builder.element = Element.Wind;
                        break;
                }
                builder.hp = role["HP"].ToFloat();
                builder.atk = role["ATK"].ToFloat();
                builder.def = role["DEF"].ToFloat();
                builder.spd = role["SPD"].ToFloat();
                builder.exp = role["EXP"].ToInt();
                builder.skills = new List<RoleData.Skill>();

                rolesTable.Add(builder.serial, builder);
            }

            // Every row adds one skill, including the row that starts a new role.
            RoleData.Skill skill = new RoleData.Skill();
            skill.key = GUtil.ToString(role["SKILL"]);
            skill.cooldown = role["COOLDOWN"].ToInt();
            skill.conditionTarget = GUtil.ToString(role["TARGET"]);
            skill.conditionHPGrater = role["GREATER"].ToFloat();
            skill.conditionHPLess = role["LESS"].ToFloat();
            skill.priority = role["PRIORITY"].ToInt();
            builder.skills.Add(skill);
        }

        // Exps
        ArrayList exps = datas["Exps"].ToArrayList();
        nextExpList = new List<int>();
        allExpList = new List<int>();
        // Row order sets the level: row i is level i + 1. The two lists therefore always have the
        // same length.
        for (int i = 0; i < exps.Count; i++)
        {
            Hashtable exp = exps[i].ToHashtable();
            nextExpList.Add(exp["NEXT_EXP"].ToInt());
            allExpList.Add(exp["ALL_EXP"].ToInt());
        }

        // Runs with no callback. On the cloud path the save fields are assigned only once the
        // asynchronous read ends, so code that needs them should call LoadFile with a callback.
        loadFiles(null);

        if (CONST.FUNCTION_IAB)
        {
        }
    }

    private float toFloat(object value)
    {
        string s = GUtil.ToString(value);
        if (string.IsNullOrEmpty(s))
        {
            return 0.0f;
        }
        return s.ToFloat();
    }

    private void loadFiles(CCCallFunc.CallbackWithoutParam callback)
    {
        fileLoadCallback = callback;
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            // Reads from the cache or the network, and resolves conflicts by keeping the original
            // snapshot.
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution("ElementalCraftGameData",
                    DataSource.ReadCacheOrNetwork,
                    ConflictResolutionStrategy.UseOriginal,
                    onSavedGameOpened);
        }
        else
        {
            // "{}" decodes to an empty hashtable, so a first run gets every default value.
            loadAndParseFile(PlayerPrefs.GetString("GameSave", "{}"));
        }
    }

    /// <summary>
    /// A failed open falls back to the local PlayerPrefs copy, and gameMetaData stays null so later
    /// saves stay local.
    /// </summary>
    private void onSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            gameMetaData = game;
            PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, onSavedGameDataRead);
        }
        else
        {
            loadAndParseFile(PlayerPrefs.GetString("GameSave", "{}"));
        }
    }

    private void onSavedGameDataRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // Decoded as UTF-16 (Encoding.Unicode) to match the encoding writeFiles uses. The text
            // is then copied into PlayerPrefs so the local fallback holds the last good cloud
            // read.
            string fileContents = System.Text.Encoding.Unicode.GetString(data);
            PlayerPrefs.SetString("GameSave", fileContents);
            PlayerPrefs.Save(); // 111225T21:55, 有時候不會執行儲存
            loadAndParseFile(fileContents);
        }
        else
        {
            loadAndParseFile(PlayerPrefs.GetString("GameSave", "{}"));
        }
    }

    private void loadAndParseFile(string fileContents)
    {
        // Malformed or empty text that decodes to null is treated as an empty file, so every field
        // below takes its default.
        Hashtable file = (Hashtable)JSON.JsonDecode(fileContents);

        if (file == null)
        {
            file = new Hashtable();
        }

        if (file.ContainsKey("fileVersion"))
        {
            fileVersion = file["fileVersion"].ToInt();
        }
        else
        {
            fileVersion = 0;
        }

        if (file.ContainsKey("loginDontHintFlag"))
        {
            loginDontHintFlag = file["loginDontHintFlag"].ToBool();
        }
        else
        {
            // Default value
            loginDontHintFlag = false;
        }

        if (file.ContainsKey("isAlreadyLogin"))
        {
            isAlreadyLogin = file["isAlreadyLogin"].ToBool();
        }
        else
        {
            // Default value
            isAlreadyLogin = false;
        }

        if (file.ContainsKey("levelMaxLock"))
        {
            levelMaxLock = file["levelMaxLock"].ToBool();
        }
        else
        {
            // Default value
            levelMaxLock = true;
        }

        if (file.ContainsKey("difficultyHardLock"))
        {
            difficultyHardLock = file["difficultyHardLock"].ToBool();
        }
        else
        {
            // Default value
            difficultyHardLock = true;
        }

        // Volumes go straight to GAudio and are not kept on this object. writeFiles reads them
        // back from GAudio.
        if (file.ContainsKey("bgmVol"))
        {
            GAudio.SetBGMVolume(file["bgmVol"].ToFloat());
        }
        else
        {
            GAudio.SetBGMVolume(1.0f);
        }

        if (file.ContainsKey("sfxVol"))
        {
            GAudio.SetSFXVolume(file["sfxVol"].ToFloat());
        }
        else
        {
            GAudio.SetSFXVolume(1.0f);
        }

        if (file.ContainsKey("language"))
        {
            _currentLanguage = file["language"].ToInt();
        }
        else
        {
            _currentLanguage = 0;
        }

        // The auto-save is stored as a string inside the JSON, produced by parseTo and read back
        // by parseFrom.
        if (file.ContainsKey("auto_save"))
        {
            _autoSaveData = new SaveData();
            _autoSaveData.parseFrom(GUtil.ToString(file["auto_save"]));
        }
        else
        {
            _autoSaveData = null;
        }
		
		allSaveDatas = new List<SaveData>();
        // Each element is a string parsed into its own SaveData. A missing list gives zero slots.
        ArrayList saveDatas = (ArrayList)file["save_datas"];
        if (saveDatas == null)
        {
            saveDatas = new ArrayList();
        }
        for (int i = 0; i < saveDatas.Count; i++)
        {
            SaveData saveData = new SaveData();
            saveData.parseFrom(GUtil.ToString(saveDatas[i]));
            allSaveDatas.Add(saveData);
        }

        // Runs once per load, after every field has been set.
        if (fileLoadCallback != null)
        {
            fileLoadCallback();
        }
    }

    /// <summary>
    /// Writes the same keys that loadAndParseFile reads, so a file written here loads back to the
    /// same state.
    /// </summary>
    private void writeFiles()
    {
        Hashtable file = new Hashtable();

        file["fileVersion"] = fileVersion;
        file["loginDontHintFlag"] = loginDontHintFlag;
        file["isAlreadyLogin"] = isAlreadyLogin;
        file["levelMaxLock"] = levelMaxLock;
        file["difficultyHardLock"] = difficultyHardLock;
        file["bgmVol"] = GAudio.GetBGMVolume();
        file["sfxVol"] = GAudio.GetSFXVolume();
        file["language"] = _currentLanguage;

        // Left out when there is no auto-save, so the next load sets it back to null.
        if (_autoSaveData != null)
        {
            file["auto_save"] = _autoSaveData.parseTo();
        }

        ArrayList saveDatas = new ArrayList();
        for (int i = 0; i < allSaveDatas.Count; i++)
        {
            saveDatas.Add(allSaveDatas[i].parseTo());
        }
        file["save_datas"] = saveDatas;

        string fileContents = JSON.JsonEncode(file);

        // The cloud commit needs both an authenticated player and an open snapshot. Otherwise only
        // the local copy is written.
        if (PlayGamesPlatform.Instance.IsAuthenticated()
            && gameMetaData != null)
        {
            // An empty metadata update, so the commit changes only the data.
            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
            SavedGameMetadataUpdate updatedMetadata = builder.Build();
            PlayGamesPlatform.Instance.SavedGame.CommitUpdate(gameMetaData, updatedMetadata,
                System.Text.Encoding.Unicode.GetBytes(fileContents), onSavedGameWritten);
        }
        // Written on every call, even when a cloud commit was started, so the local copy stays
        // current if that commit fails.
        PlayerPrefs.SetString("GameSave", fileContents);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Runs whatever the commit status is. Until the reopen succeeds, writeFiles writes only to
    /// PlayerPrefs.
    /// </summary>
    private void onSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        // a commit closes the snapshot: open it again for the next save
        gameMetaData = null;
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution("ElementalCraftGameData",
                DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseOriginal,
                onSavedGameReopened);
    }

    /// <summary>
    /// On failure gameMetaData stays null, so saves stay local until a later loadFiles opens the
    /// snapshot again.
    /// </summary>
    private void onSavedGameReopened(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            gameMetaData = game;
        }
    }
}

/*
 * Holds the player's persistent state: talent experience, spells, the current and favorite talent
 * graphs, stage progress, difficulty, new-content and tutorial flags, and a save time. It moves
 * that state to and from a JSON string or another SaveData instance. parseTo builds a Hashtable of
 * plain values and encodes it. parseFrom decodes such a string and rebuilds the player's talent
 * list from the current graph rather than from stored talents. copyFrom fills this instance's own
 * collections from another's instead of sharing list references. TalentGraph is a named list of
 * strings that serializes to a name/graph table.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SaveData
{
    /// <summary>
    /// Defaults: progress starts as [1], newFlag is true, the eight tutorial flags are all false,
    /// and the timeStamp is empty, so isSaved reports false.
    /// </summary>
    public SaveData()
    {
        _currentGraph = new TalentGraph();
        _favoriteGraphs = new List<TalentGraph>();
        _progress = new List<int>();
        _progress.Add(1);
        difficultySelect = 0;
        newFlag = true;
        _newFlags = new List<List<bool>>();
        tutorialFlags = new bool[8];
        timeStamp = string.Empty;
    }

    #region Player

    /// <summary>
    /// Created on first access with RoleProperty(0), so reading player never returns null.
    /// Assigning null just causes a fresh one on the next read.
    /// </summary>
    private RoleProperty _player;
    public RoleProperty player {
        get {
            if (_player == null) {
                _player = new RoleProperty(0);
            }
            return _player;
        }
        set {
            _player = value;
        }
    }

    public int totalTalent {
        get {
            return player.TalentLevel - 1;
        }
    }

    TalentGraph _currentGraph;
    public TalentGraph currentGraph {
        get {
            return _currentGraph;
        }
    }

    List<TalentGraph> _favoriteGraphs;
    public List<TalentGraph> favoriteGraphs {
        get {
            return _favoriteGraphs;
        }
    }


    List<int> _progress;      // Current progress
    public List<int> progress {
        get {
            return _progress;
        }
    }

    public int difficultySelect;    // The index of the difficulty KK
    public bool difficultyHardFlag; // Did player even passed the hard KK

    public bool newFlag;            // New progress flag
    List<List<bool>> _newFlags;     // New stage flags
    public List<List<bool>> newFlags {
        get {
            // Pads lazily on every read: one row per progress entry, and at least progress[i]
            // flags per row, with new flags set to true. For example, progress [3,1] with no rows
            // yields [[true,true,true],[true]]. Longer rows and extra rows are kept.
            while (_newFlags.Count < progress.Count) {
                _newFlags.Add(new List<bool>());
            }
            for (int i = 0; i < progress.Count; i++) {
                while (_newFlags[i].Count < progress[i]) {
                    _newFlags[i].Add(true);
                }
            }
            return _newFlags;
        }
    }

    public bool[] tutorialFlags;    // Is tutorial already shown

    #endregion Player

    #region Save Data

    public string timeStamp;      // The time at recording
    public void setTimeStampNow()
    {
        // Any non-empty stamp makes isSaved true. The format is fixed as year/month/day plus
        // 24-hour time.
        this.timeStamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
    }
    public bool isSaved()
    {
        return !string.IsNullOrEmpty(timeStamp);
    }

    #endregion Save Data

    #region Copy

    public void copyFrom(SaveData target)
    {
        // Required: otherwise the clears below would empty this instance's own lists before
        // copying from them.
        if (this == target) {
            return;
        }
        // Player
        this.player.TalentExp = target.player.TalentExp;
        this.player.talents.Clear();
        for (int i = 0; i < target.player.talents.Count; i++) {
            this.player.talents.Add(target.player.talents[i]);
        }
        this.player.getAllSpells().Clear();
        for (int i = 0; i < target.player.getAllSpells().Count; i++) {
            this.player.getAllSpells().Add(target.player.getAllSpells()[i]);
        }
        // reset runs after talents and spells are refilled, so it sees the copied lists.
        this.player.reset();

        // Graph
        this.currentGraph.name = target.currentGraph.name;
        // copyGraph copies entries only, so the name is set separately.
        this.currentGraph.copyGraph(target.currentGraph);

        // Favorite
        this.favoriteGraphs.Clear();
        for (int i = 0; i < target.favoriteGraphs.Count; i++) {
            var f = new TalentGraph();
            f.name = target.favoriteGraphs[i].name;
            f.copyGraph(target.favoriteGraphs[i]);
            this.favoriteGraphs.Add(f);
        }

        // Progress
        this.progress.Clear();
        for (int i = 0; i < target.progress.Count; i++) {
            this.progress.Add(target.progress[i]);
        }

        // Difficulty
        this.difficultySelect = target.difficultySelect;
        this.difficultyHardFlag = target.difficultyHardFlag;

        this.newFlag = target.newFlag;
        // Reading target.newFlags pads the target's rows to match its progress before they are
        // copied.
        var nfs = target.newFlags;
        _newFlags = new List<List<bool>>();
        for (int i = 0; i < nfs.Count; i++) {
            _newFlags.Add(new List<bool>());
            for (int j = 0; j < nfs[i].Count; j++) {
                _newFlags[i].Add(nfs[i][j]);
            }
        }

        // The length is at least eight even when the source array is shorter. Extra slots stay
        // false.
        tutorialFlags = new bool[Mathf.Max(target.tutorialFlags.Length, 8)];
        for (int i = 0; i < target.tutorialFlags.Length; i++) {
            tutorialFlags[i] = target.tutorialFlags[i];
        }

        // TimeStamp
        this.timeStamp = target.timeStamp;
    }

    #endregion Copy

    #region Json

    public string parseTo()
    {
        Hashtable table = new Hashtable();
        table.Add("talent_exp", player.TalentExp);
        // Talents themselves are not written. parseFrom rebuilds them from current_graph.
        List<string> spells = player.getAllSpells();
        ArrayList spellsParse = new ArrayList();
        for (int i = 0; i < spells.Count; i++) {
            spellsParse.Add(spells[i]);
        }
        table.Add("spells", spellsParse);
        table.Add("current_graph", currentGraph.toObject());
        ArrayList favoriteParse = new ArrayList();
        for (int i = 0; i < favoriteGraphs.Count; i++) {
            favoriteParse.Add(favoriteGraphs[i].toObject());
        }
        table.Add("favorite_graph", favoriteParse);

        ArrayList progressParse = new ArrayList();
        for (int i = 0; i < progress.Count; i++) {
            progressParse.Add(progress[i]);
        }
        table.Add("progress", progressParse);

        table.Add("difficultySelect", difficultySelect);
        table.Add("difficultyHardFlag", difficultyHardFlag);

        table.Add("newFlag", newFlag);
        progressParse = new ArrayList();
        // This goes through the newFlags property, so the saved rows are already padded to match
        // progress.
        for (int i = 0; i < newFlags.Count; i++) {
            var n = new ArrayList();
            for (int j = 0; j < newFlags[i].Count; j++) {
                n.Add(newFlags[i][j]);
            }
            progressParse.Add(n);
        }
        table.Add("newFlags", progressParse);

        progressParse = new ArrayList();
        for (int i = 0; i < tutorialFlags.Length; i++) {
            progressParse.Add(tutorialFlags[i]);
        }
        table.Add("tutorialFlags", progressParse);

        table.Add("time_stamp", timeStamp);

        return JSON.JsonEncode(table);
    }

    public void parseFrom(string json)
    {
        // Assumes the decoded root is a Hashtable; the cast throws otherwise.
        Hashtable table = (Hashtable)JSON.JsonDecode(json);
        player.TalentExp = GUtil.ToInt(table["talent_exp"]);
        List<string> spells = player.getAllSpells();
        spells.Clear();
        var spellsParse = GUtil.ToArrayList(table["spells"]);
        for (int i = 0; i < spellsParse.Count; i++) {
            spells.Add(GUtil.ToString(spellsParse[i]));
        }
        currentGraph.fromObject(GUtil.ToHashtable(table["current_graph"]));
        player.talents.Clear();
        // Talents are derived: each entry of the loaded current graph is mapped through
        // GameSystem.TalentLinkToData, and reset runs only after that.
        for (int i = 0; i < currentGraph.graph.Count; i++) {
            player.talents.Add(GameSystem.TalentLinkToData(currentGraph.graph[i]));
        }
        player.reset();

        var favoritesParse = GUtil.ToArrayList(table["favorite_graph"]);
        favoriteGraphs.Clear();
        for (int i = 0; i < favoritesParse.Count; i++) {
            var graph = new TalentGraph();
            graph.fromObject(GUtil.ToHashtable(favoritesParse[i]));
            favoriteGraphs.Add(graph);
        }

        var progressParse = GUtil.ToArrayList(table["progress"]);
        // progress and newFlags are replaced only when ToArrayList yields a list. Otherwise the
        // earlier values stay, and newFlags padding fills gaps on the next read.
        if (progressParse != null) {
            progress.Clear();
            for (int i = 0; i < progressParse.Count; i++) {
                progress.Add(GUtil.ToInt(progressParse[i]));
            }
        }

        difficultySelect = GUtil.ToInt(table["difficultySelect"]);
        difficultyHardFlag = GUtil.ToBool(table["difficultyHardFlag"]);

        newFlag = GUtil.ToBool(table["newFlag"]);
        progressParse = GUtil.ToArrayList(table["newFlags"]);
        if (progressParse != null) {
            _newFlags = new List<List<bool>>();
            for (int i = 0; i < progressParse.Count; i++) {
                _newFlags.Add(new List<bool>());
                var innerList = GUtil.ToArrayList(progressParse[i]);
                for (int j = 0; j < innerList.Count; j++) {
                    _newFlags[i].Add(GUtil.ToBool(innerList[j]));
                }
            }
        }

        // A missing list becomes empty, which gives eight false flags. If more flags were saved,
        // all of them are kept.
        progressParse = GUtil.ToArrayList(table["tutorialFlags"]) ?? new ArrayList();
        tutorialFlags = new bool[Mathf.Max(progressParse.Count, 8)];
        for (int i = 0; i < progressParse.Count; i++) {
            tutorialFlags[i] = GUtil.ToBool(progressParse[i]);
        }

        timeStamp = GUtil.ToString(table["time_stamp"]);
    }

    #endregion Json
}

/// <summary>
/// A named list of string entries. graph is created lazily, so a new instance serializes with an
/// empty list.
/// </summary>
public class TalentGraph
{
    public string name;

    List<string> _graph;
    public List<string> graph {
        get {
            if (_graph == null) {
                _graph = new List<string>();
            }
            return _graph;
        }
    }

    // copy

    public void copyGraph(TalentGraph target)
    {
        // Replaces rather than appends: existing entries are dropped before the copy.
        graph.Clear();

        for (int i = 0; i < target.graph.Count; i++) {
            graph.Add(target.graph[i]);
        }
    }

    // Json

    public Hashtable toObject()
    {
        Hashtable table = new Hashtable();

        // toObject and fromObject share the keys "name" and "graph". Entries are stored in list
        // order.
        table.Add("name", name);

        ArrayList graphTable = new ArrayList();
        for (int i = 0; i < graph.Count; i++) {
            graphTable.Add(graph[i]);
        }
        table.Add("graph", graphTable);

        return table;
    }

    public void fromObject(Hashtable table)
    {
        name = GUtil.ToString(table["name"]);

        // Entries are converted back with GUtil.ToString in saved order, replacing the current
        // list.
        ArrayList graphTable = GUtil.ToArrayList(table["graph"]);
        graph.Clear();
        for (int i = 0; i < graphTable.Count; i++) {
            graph.Add(GUtil.ToString(graphTable[i]));
        }
    }
}

/*
 * Defines a task that counts campaign battle wins. It is offered only when startNode passes
 * checkNode and endNode fails it in the player's world map data. The progress listens to a static
 * battle-finish report, adds one per win up to target, and saves the count under count.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksWinCampaignBattle : TasksBase
{
    public string startNode;
    public string endNode;
    public int target;

    protected override bool Condition()
    {
        if (!base.Condition()) return false;
        if (!checkNode(startNode)) return false;
        if (checkNode(endNode)) return false;

        return true;
    }

    /// <summary>
    /// Returns false if the nodes object, the named node, its events or its Battle entry is
    /// missing, or if Battle's enabled flag is true. Otherwise it returns true, so a present Battle
    /// entry whose enabled is false or absent gives true.
    /// </summary>
    private bool checkNode(string name)
    {
        // fetching node data from world map
        if (Player.current.worldMapData.Object("nodes") == null ||
            Player.current.worldMapData.Object("nodes").Object(name) == null ||
            Player.current.worldMapData.Object("nodes").Object(name).Object("events") == null ||
            Player.current.worldMapData.Object("nodes").Object(name).Object("events").Object("Battle") == null ||
            Player.current.worldMapData.Object("nodes").Object(name).Object("events").Object("Battle").Bool("enabled", false)) return false;
        return true;
    }

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksWinCampaignBattle _task;
        private int _count;

        public Progress(TasksWinCampaignBattle task)
        {
            _task = task;
            _count = 0;
        }

        public override bool isCompleted
        {
            get { return _count >= _task.target; }
        }

        public override TasksBase task
        {
            get { return _task; }
        }

        public override void ReadJson(JObject obj)
        {
            if (obj == null)
            {
                _count = 0;
                return;
            }
            _count = obj.Int("count");
        }

        public override void WriteJson(JObject obj)
        {
            obj["count"] = _count;
        }

        public override string GetDescription()
        {
            var val = "<color=" + ColorCurrentProgress + ">" + _count.ToString() + "</color>/" + _task.target;
            var str = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), val);
            return str;
        }

        /// <summary>
        /// The handler goes on a static event rather than on the player, so p is unused. Deactivate
        /// must remove the same handler.
        /// </summary>
        public override void Initialize(Player p)
        {
            BattleEvent.onReportBattleFinish.AddListener(CheckBattle);
        }

        public override void Deactivate(Player p)
        {
            BattleEvent.onReportBattleFinish.RemoveListener(CheckBattle);
        }

        /// <summary>
        /// Losses leave the count unchanged, and the cap holds it at target. For example, 3 of 3
        /// stays 3 after another win.
        /// </summary>
        private void CheckBattle(bool win)
        {
            if (win)
            {
                _count = Mathf.Min(_count + 1, _task.target);
            }
        }
    }
}

/*
 * Defines a task that counts duel wins for players inside both the level and the rating windows.
 * The progress subscribes to the static duel-finish report and ignores scenes that are missing or
 * disable tasks. It adds one per win up to target and saves the count under count.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksWinDuels : TasksRatingCondition
{
    public int target;

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksWinDuels _task;
        private int _count;

        public Progress(TasksWinDuels task)
        {
            _task = task;
            _count = 0;
        }

        /// <summary>
        /// A target of 0 is already complete at count 0.
        /// </summary>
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

        public override void Initialize(Player p)
        {
            DuelBattleConfiguration.onReportDuelFinish.AddListener(CheckDuel);
        }

        public override void Deactivate(Player p)
        {
            DuelBattleConfiguration.onReportDuelFinish.RemoveListener(CheckDuel);
        }

        /// <summary>
        /// The scene check comes before the win check, so a win in a scene with tasks disabled does
        /// not count.
        /// </summary>
        private void CheckDuel(BattleScene scene, bool win)
        {
            if (!scene || scene.disableTasks) return;
            if (win)
            {
                _count = Mathf.Min(_count + 1, _task.target);
            }
        }
    }
}

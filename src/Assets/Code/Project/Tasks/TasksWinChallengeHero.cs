/*
 * Defines a task that counts challenge-hero battle wins for players within the level window. The
 * progress subscribes to the static challenge battle report on Initialize and unsubscribes on
 * Deactivate. It adds one per win, capped at target, and saves the count under count.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksWinChallengeHero : TasksLevelCondition
{
    public int target;

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksWinChallengeHero _task;

        private int _count;

        public Progress(TasksWinChallengeHero task)
        {
            _task = task;
            _count = 0;
        }

        public override void Initialize(Player p)
        {
            ChallengeHeroEvent.onReportBattleFinish.AddListener(checkBattle);
        }

        public override void Deactivate(Player p)
        {
            ChallengeHeroEvent.onReportBattleFinish.RemoveListener(checkBattle);
        }

        /// <summary>
        /// Only wins count. The cap keeps the stored count at or below target, so isCompleted stays
        /// true once it is reached.
        /// </summary>
        private void checkBattle(bool win)
        {
            if (win)
            {
                _count = Mathf.Min(_count + 1, _task.target);
            }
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
            _count = obj.Int("count", 0);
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
    }
}

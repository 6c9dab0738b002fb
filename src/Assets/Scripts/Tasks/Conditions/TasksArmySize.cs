/*
 * Counts won battles fought with an army of exactly armySize stacks, capped at countWin, and is
 * complete when the count reaches countWin. Progress subscribes to battle end in Initialize,
 * unsubscribes in Deactivate and keeps its count in JSON.
 */
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksArmySize : TasksLevelCondition
{
    public int armySize;
    public int countWin;

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksArmySize _task;

        private int _count;

        public Progress(TasksArmySize task)
        {
            _task = task;
            _count = 0;
        }

        public override void Initialize(Player p)
        {
            p.onBattleEnd.AddListener(AfterBattle);
        }

        public override void Deactivate(Player p)
        {
            p.onBattleEnd.RemoveListener(AfterBattle);
        }

        public override bool isCompleted
        {
            get { return _count >= _task.countWin; }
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

            // A null object or a missing count both read as 0.
            _count = obj.Int("count", 0);
        }

        public override void WriteJson(JObject obj)
        {
            obj["count"] = _count;
        }

        public override string GetDescription()
        {
            // Renders as count/countWin with the count highlighted, for example 1/3.
            var count = "<color=#ffea00>" + _count.ToString() + "</color>" + "/" + _task.countWin;
            var description = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
            return description;
        }

        private void AfterBattle(BattleScene scene)
        {
            if (!scene || scene.disableTasks || !BattleResult.win || !scene.userPlayer || scene.userPlayer.totalArmy == null)
            {
                return;
            }

            // Only an exact size counts: with armySize 4, a won battle with 3 or 5 stacks adds
            // nothing, and the count never passes countWin.
            if (scene.userPlayer.totalArmy.Count == _task.armySize)
            {
                _count = Mathf.Min(_count + 1, _task.countWin);
            }
        }
    }
}

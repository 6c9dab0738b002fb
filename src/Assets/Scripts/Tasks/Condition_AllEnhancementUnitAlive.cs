/*
 * Counts won battles in which none of the player's non-summoned stacks died, up to a target, and
 * is complete once the count reaches it. Progress listens to the player's battle-end event between
 * Initialize and Deactivate and keeps its count in JSON under count.
 */
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksAllUnitAlive : TasksLevelCondition
{
    public int target;

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksAllUnitAlive _task;
        private int _count;

        public Progress(TasksAllUnitAlive task)
        {
            _task = task;
            _count = 0;
        }

        public override TasksBase task
        {
            get { return _task; }
        }

        public override bool isCompleted
        {
            // A target of zero or less counts as complete from the start.
            get { return _count >= _task.target; }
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
            // The count is wrapped in a color tag, giving for example 2/5 with the 2 highlighted.
            var count = "<color=#ffea00>" + _count.ToString() + "</color>" + "/" + _task.target;
            return string.Format(Localization.GetMessage("Tasks." + id + ".Description"), count);
        }

        public override void Initialize(Player p)
        {
            p.onBattleEnd.AddListener(AfterBattle);
        }

        public override void Deactivate(Player p)
        {
            p.onBattleEnd.RemoveListener(AfterBattle);
        }

        private void AfterBattle(BattleScene scene)
        {
            // A battle that is missing, has tasks disabled, has no player army or was not won
            // leaves the count unchanged.
            if (!scene || scene.disableTasks || !scene.userPlayer || scene.userPlayer.totalArmy == null || !BattleResult.win)
            {
                return;
            }

            // An empty army never counts, and summoned stacks may die without breaking the
            // condition.
            bool isComplete = scene.userPlayer.totalArmy.Count > 0;
            for (int i = 0; i < scene.userPlayer.totalArmy.Count; i++)
            {
                var stack = scene.userPlayer.totalArmy[i];
                if (stack.isDead && !stack.isSummoned)
                {
                    isComplete = false;
                    break;
                }
            }

            if (isComplete)
            {
                // Capped at the target, so further wins at 5 of 5 leave it at 5.
                _count = Mathf.Min(_task.target, _count + 1);
            }
        }
    }
}

/*
 * Defines a task that counts battles won with an army of one profession. After each battle the
 * progress looks at the user's whole army, ignoring summoned stacks. If every other stack has the
 * task's profession, the win count rises by one, capped at countWin. The count is saved under
 * count and drives both completion and the description.
 */
using System;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksProfession : TasksLevelCondition
{
    public CreatureProfession profession;
    public int countWin;

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksProfession _task;

        private int _count;

        public Progress(TasksProfession task)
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
            _count = obj.Int("count", 0);
        }

        public override void WriteJson(JObject obj)
        {
            obj["count"] = _count;
        }

        public override string GetDescription()
        {
            // Builds the colored "current/target" fragment, for example 2/5, which fills {0} in
            // the localized description.
            var val = "<color=" + ColorCurrentProgress + ">" + _count.ToString() + "</color>/" + _task.countWin;
            var str = string.Format(Localization.GetMessage("Tasks." + id + ".Description"), val);
            return str;
        }

        private void AfterBattle(BattleScene scene)
        {
            // Skips scenes with tasks disabled, lost battles, and scenes with no user army.
            if (!scene || scene.disableTasks) return;
            if (!BattleResult.win) return;
            if (!scene.userPlayer || scene.userPlayer.totalArmy == null) return;
            var checkWin = true;
            for (var i = 0; i < scene.userPlayer.totalArmy.Count; i++)
            {
                CreatureStack stack = scene.userPlayer.totalArmy[i];
                // One non-summoned stack of another profession disqualifies the battle; summoned
                // stacks never do. An empty army, or one made only of summoned stacks, still
                // counts.
                if (stack.creature.metadata.profession != _task.profession && !stack.isSummoned)
                {
                    checkWin = false;
                    break;
                }
            }
            if (checkWin)
            {
                // Capped so the saved count never exceeds countWin. For example, at 5 of 5 another
                // win keeps 5.
                _count = Mathf.Min(_count + 1, _task.countWin);
            }
        }
    }
}

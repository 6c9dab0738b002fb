/*
 * Defines a task that counts spells cast in battle on allies, on enemies, or on either. After each
 * battle that does not disable tasks, the progress adds the scene's spell count for the configured
 * target type. The total is capped at target and saved under count. Wins and losses count alike.
 */
using System;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksSpells : TasksLevelCondition
{
    public int target;
    public ActionTargetType targetType;

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksSpells _task;
        private int _count;

        public Progress(TasksSpells task)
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
        private void AfterBattle(BattleScene scene)
        {
            if (!scene || scene.disableTasks) return;
            // Scenes without a CPU opponent army are skipped entirely.
            if (!scene.cpuPlayer || scene.cpuPlayer.totalArmy == null) return;
            // Any other target type adds nothing.
            if (_task.targetType == ActionTargetType.Ally)
            {
                _count = Mathf.Min(_count + scene.spellsAppliedAlly, _task.target);
            }
            else if (_task.targetType == ActionTargetType.Enemy)
            {
                _count = Mathf.Min(_count + scene.spellsAppliedEnemy, _task.target);
            }
            else if (_task.targetType == ActionTargetType.AnyCreature)
            {
                // AnyCreature adds both counts. For example, 2 ally and 3 enemy spells at count 4
                // with target 8 give min(9, 8) = 8.
                _count = Mathf.Min(_count + scene.spellsAppliedAlly + scene.spellsAppliedEnemy, _task.target);
            }
        }
    }
}

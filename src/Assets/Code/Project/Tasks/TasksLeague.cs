/*
 * Defines a task that completes once the player's rating places them in at least the configured
 * league. The task is offered only when the base condition holds. If completedTask names a player
 * variable, that variable must also be true. The progress object latches completion and saves it
 * under isCompleted. The flag is checked on every read of isCompleted and whenever the player's
 * remote status changes.
 */
using System;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

/// <summary>
/// Task should be completed when player has league at least set up
/// </summary>
public class TasksLeague : TasksBase
{
    public string completedTask;
    [DuelLeagueSelect]
    public int league;

    protected override bool Condition()
    {
        if (!base.Condition()) return false;
        // An empty completedTask skips this check. Otherwise the named boolean variable,
        // defaulting to false, must be true.
        if (!string.IsNullOrEmpty(completedTask) && !Player.current.variables.Bool(completedTask, false)) return false;
        return true;
    }

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksLeague _tasks;
        private bool _isCompleted;

        public Progress(TasksLeague task)
        {
            _tasks = task;
            _isCompleted = false;
        }

        public override bool isCompleted
        {
            // The assignment inside the expression latches the flag. Once the league for the
            // current rating reaches the target, a later drop in rating does not clear it.
            get { return (_isCompleted || (_isCompleted = Tables.GetPlayerLeague(Player.current.cache.rating) >= _tasks.league)); }
        }

        public override TasksBase task
        {
            get { return _tasks; }
        }

        public override void ReadJson(JObject obj)
        {
            // Missing saved data means not completed.
            if (obj == null)
            {
                _isCompleted = false;
                return;
            }

            _isCompleted = obj.Bool("isCompleted");
        }

        public override void WriteJson(JObject obj)
        {
            obj["isCompleted"] = _isCompleted;
        }

        public override string GetDescription()
        {
            return Localization.GetMessage("Tasks." + id + ".Description");
        }
        private void CheckPlayerRating(Player p)
        {
            if (!_isCompleted)
            {
                _isCompleted = Tables.GetPlayerLeague(Player.current.cache.rating) >= _tasks.league;
            }
        }

        /// <summary>
        /// Deactivate must run later to remove the listener added here.
        /// </summary>
        public override void Initialize(Player p)
        {
            Player.current.onRemoteStatusChanged.AddListener(CheckPlayerRating);
        }

        public override void Deactivate(Player p)
        {
            Player.current.onRemoteStatusChanged.RemoveListener(CheckPlayerRating);
        }
    }
}

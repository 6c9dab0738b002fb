/*
 * Defines a task that completes once the player's cached data shows them as registered. The
 * progress latches completion and saves it under isCompleted. It checks on every read of
 * isCompleted and whenever the player's remote status changes. Missing saved data means not
 * completed.
 */
using System;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TasksRegisterPlayer : TasksBase
{
    /// <summary>
    /// Adds no rule of its own to the base condition.
    /// </summary>
    protected override bool Condition()
    {
        return base.Condition();
    }

    public override TasksProgress CreateProgress()
    {
        return new Progress(this);
    }

    private class Progress : TasksProgress
    {
        private TasksRegisterPlayer _task;
        private bool _isCompleted;

        public Progress(TasksRegisterPlayer task)
        {
            _task = task;
            _isCompleted = false;
        }

        public override void Initialize(Player p)
        {
            p.onRemoteStatusChanged.AddListener(CheckPlayerRegistration);
        }

        public override void Deactivate(Player p)
        {
            p.onRemoteStatusChanged.RemoveListener(CheckPlayerRegistration);
        }

        public override bool isCompleted
        {
            // Once set, the flag stays true even if the cached registration value later reads
            // false.
            get { return (_isCompleted || (_isCompleted = Player.current.cache.isRegistered)); }
        }

        public override TasksBase task
        {
            get { return _task; }
        }

        public override void ReadJson(JObject obj)
        {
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
            var str = Localization.GetMessage("Tasks." + id + ".Description");
            return str;
        }

        private void CheckPlayerRegistration(Player p)
        {
            if (!_isCompleted)
            {
                _isCompleted = Player.current.cache.isRegistered;
            }
        }
    }
}

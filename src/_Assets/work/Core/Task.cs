/*
 * Runs a player's task board of three slots, each holding a task progress or empty, while the
 * player is at level 7 or above and the "initializeTask" variable is set. Step drives two clocks:
 * a shared one that makes a paid-style task change available again after 82800 accumulated
 * seconds, and per-slot clocks that fill an empty slot once its cooldown from Tables.TaskCooldown
 * has elapsed. New tasks come from TasksBase.GetRandomTasks, filtered so no two slots hold the
 * same task. ReadJson and WriteJson persist both clocks and each slot's progress, and changes are
 * announced through onAvailableUpdateTask and onChangeTasks.
 */
using RalteNex;
using System;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class Task : IPlayerPlugin
    {
        /// <summary>
        /// Slot count; sizes both per-slot arrays and bounds every index check below.
        /// </summary>
        public const int TaskMaxCount = 3;
        public const int TaskTypesCount = 2;

        /// <summary>
        /// Task type passed to the random picker for each slot index: slot 0 draws type 1, slots 1
        /// and 2 draw type 0.
        /// </summary>
        public static readonly int[] TaskTypes = { 1, 0, 0 };

        /// <summary>
        /// Seconds accumulated toward the next change being available; only advanced while
        /// isAvailableUpdate is false.
        /// </summary>
        private float _timeSinceUpdate;
        /// <summary>
        /// Stars collected through AddStars and not yet taken by GetPendingStars; reset to 0 on
        /// every ReadJson.
        /// </summary>
        private SecurityInt _pendingStars;

        /// <summary>
        /// A null entry means the slot is empty and its cooldown clock in _timeSinceTask is
        /// running.
        /// </summary>
        private TasksProgress[] _progress = new TasksProgress[TaskMaxCount];
        private float[] _timeSinceTask = new float[TaskMaxCount];

        public string id { get { return "task"; } }

        public bool isAvailableUpdate { get; private set; }

        /// <summary>
        /// Seconds until a change becomes available again, e.g. 82800 - 80000 = 2800.
        /// </summary>
        public float secondsToChange
        {
            get
            {
                return 82800f - _timeSinceUpdate;
            }
        }

        /// <summary>
        /// Gate for Step: below level 7 or before the "initializeTask" variable is set, no clock
        /// advances.
        /// </summary>
        private bool isActiveTask
        {
            get
            {
                return Player.current.level >= 7 && Player.current.variables.Bool("initializeTask");
            }
        }

        public void Initialize(Player player)
        {
        }

        public void Step(float dt)
        {
            if(!isActiveTask)
                return;

            // The update clock stops once a change is available; it restarts from 0 after
            // ChangeTask consumes it.
            if(!isAvailableUpdate)
            {
                _timeSinceUpdate += dt;
                if(_timeSinceUpdate >= 82800f)
                {
                    isAvailableUpdate = true;
                    _timeSinceUpdate = 0f;
                    onAvailableUpdateTask.Fire(Player.current);
                }
            }
            // Several slots can fill in one frame, but onChangeTasks fires at most once per Step.
            bool needNotification = false;
            for(int i = 0; i < _progress.Length; i++)
            {
                if(_progress[i] == null)
                {
                    _timeSinceTask[i] += dt;
                    // The slot is marked changed even when the picker finds no task; the slot then
                    // stays null with its clock reset to 0 and waits a full cooldown again.
                    if(_timeSinceTask[i] >= Tables.TaskCooldown[i])
                    {
                        _timeSinceTask[i] = 0f;
                        _progress[i] = GetNewTaskProgress(TaskTypes[i]);
                        if (_progress[i] != null)
                        {
                            _progress[i].Initialize(Player.current);
                        }
                        needNotification = true;
                    }
                }
            }
            if (needNotification)
            {
                onChangeTasks.Fire(Player.current);
            }
        }

        /// <summary>
        /// Returns 0 for an out-of-range index or an occupied slot; otherwise the remaining
        /// cooldown, e.g. cooldown 600 with 450 elapsed gives 150.
        /// </summary>
        public float GetSecondsToTask(int index)
        {
            if(index < 0 || index >= _progress.Length)
                return 0f;
            if(_progress[index] != null)
            {
                return 0f;
            }
            float secondsToTask = Tables.TaskCooldown[index] - _timeSinceTask[index];
            return secondsToTask;
        }

        /// <summary>
        /// Restores state saved by WriteJson; baseTimestampUtc is not used here.
        /// </summary>
        public void ReadJson(JObject obj, DateTime baseTimestampUtc)
        {
            _pendingStars = 0;
            // No saved data: clear every slot, deactivating existing progress, and start with a
            // change available.
            if(obj == null)
            {
                _timeSinceTask = new float[TaskMaxCount];
                _timeSinceUpdate = 0f;
                isAvailableUpdate = true;
                for(int i = 0; i < _progress.Length; i++)
                {
                    if(_progress[i] != null)
                        _progress[i].Deactivate(Player.current);
                    _progress[i] = null;
                }
                return;
            }
            isAvailableUpdate = obj.Bool("availableUpdate");
            // The saved update clock is ignored while a change is available, and negative values
            // are clamped to 0.
            _timeSinceUpdate = isAvailableUpdate ? 0f : Mathf.Max(0f, obj.Float("timeUpdate"));
            JArray array = obj.Array("timeTask");
            if(array != null)
            {
                for(int i = 0; i < array.Count; i++)
                {
                    // Extra saved entries beyond TaskMaxCount are dropped, so an old save with
                    // more slots still loads.
                    if(i >= _progress.Length)
                        break;
                    _timeSinceTask[i] = Mathf.Max(0f, array[i].Float());
                }
            }
            array = obj.Array("tasks");
            if(array != null)
            {
                for(int i = 0; i < array.Count; i++)
                {
                    if(i >= _progress.Length)
                        break;
                    JObject item = array[i].Object();
                    // Null entries, written by WriteJson for empty slots, and names no longer
                    // known to TasksBase both leave the slot empty.
                    var factory = item != null ? TasksBase.Find(item.String("name")) : null;
                    if(factory == null)
                    {
                        _progress[i] = null;
                        continue;
                    }
                    TasksProgress t = factory.CreateProgress();
                    _progress[i] = t;
                    // Progress is read before Initialize so that Initialize sees the restored
                    // values.
                    t.ReadJson(item);
                    t.Initialize(Player.current);
                }
            }
        }

        public void WriteJson(JObject obj)
        {
            obj["availableUpdate"] = isAvailableUpdate;
            // timeUpdate is only meaningful while waiting, matching how ReadJson ignores it
            // otherwise.
            if(!isAvailableUpdate)
                obj["timeUpdate"] = _timeSinceUpdate;
            JArray array = new JArray();
            for(int i = 0; i < _progress.Length; i++)
            {
                array.Add(_timeSinceTask[i]);
            }
            obj["timeTask"] = array;
            array = new JArray();
            for(int i = 0; i < _progress.Length; i++)
            {
                if(_progress[i] != null)
                {
                    JObject item = new JObject();
                    _progress[i].WriteJson(item);
                    item["name"] = _progress[i].id;
                    array.Add(item);
                }
                else
                {
                    // A null keeps array positions aligned with slot indices so ReadJson restores
                    // each task into its own slot.
                    array.Add(null);
                }
            }
            obj["tasks"] = array;
        }

        public TasksProgress GetProgress(int index)
        {
            if(index < 0 || index >= _progress.Length)
                return null;
            return _progress[index];
        }

        /// <summary>
        /// Replaces a slot's task and consumes the available change; returns false without touching
        /// the slot if the index is bad or no distinct task can be found.
        /// </summary>
        public bool ChangeTask(int index)
        {
            if(index < 0 || index >= _progress.Length)
                return false;
            TasksProgress old = _progress[index];
            // The old task is still in _progress while the new one is picked, so DifferentTask
            // also rules out drawing the same task again.
            _progress[index] = GetNewTaskProgress(TaskTypes[index]);
            if(_progress[index] == null)
            {
                _progress[index] = old;
                return false;
            }
            if(old != null)
                old.Deactivate(Player.current);
            _progress[index].Initialize(Player.current);
            isAvailableUpdate = false;
            // Caps the clock so at least 82800 - 75600 = 7200 seconds must pass before the next
            // change; after a normal reset the clock is 0 and stays 0.
            _timeSinceUpdate = Mathf.Min(75600f, _timeSinceUpdate);
            onAvailableUpdateTask.Fire(Player.current);
            onChangeTasks.Fire(Player.current);
            return true;
        }

        /// <summary>
        /// Fills or replaces a slot immediately, unlike ChangeTask leaving the update clock
        /// untouched but restarting this slot's cooldown clock.
        /// </summary>
        public bool GetTask(int index)
        {
            if (index < 0 || index >= _progress.Length)
                return false;
            TasksProgress old = _progress[index];
            _progress[index] = GetNewTaskProgress(TaskTypes[index]);
            if (_progress[index] == null)
            {
                _progress[index] = old;
                return false;
            }
            if (old != null)
            {
                old.Deactivate(Player.current);
            }
            _progress[index].Initialize(Player.current);
            _timeSinceTask[index] = 0f;
            onChangeTasks.Fire(Player.current);
            return true;
        }

        /// <summary>
        /// Empties the slot without resetting its cooldown clock, so Step refills it after whatever
        /// cooldown time remains.
        /// </summary>
        public void DeleteTask(int index)
        {
            if (index < 0 || index >= _progress.Length)
                return;
            if (_progress[index] != null)
            {
                _progress[index].Deactivate(Player.current);
            }
            _progress[index] = null;
            onChangeTasks.Fire(Player.current);
        }

        /// <summary>
        /// Fills every empty slot at once and makes a change available, without firing
        /// onChangeTasks.
        /// </summary>
        public void InitializeTasks()
        {
            isAvailableUpdate = true;
            for (int i = 0; i < _progress.Length; i++)
            {
                if (_progress[i] == null)
                {
                    _progress[i] = GetNewTaskProgress(TaskTypes[i]);
                    if (_progress[i] != null)
                    {
                        _progress[i].Initialize(Player.current);
                    }
                }
            }
        }

        /// <summary>
        /// Zero and negative amounts are ignored.
        /// </summary>
        public void AddStars(int stars)
        {
            if(stars > 0)
                _pendingStars = (int)_pendingStars + stars;
        }

        /// <summary>
        /// Hands out the collected stars once: a second call returns 0 until AddStars is called
        /// again.
        /// </summary>
        public int GetPendingStars()
        {
            int recievedStars = _pendingStars;
            _pendingStars = 0;
            return recievedStars;
        }

        public RalteNex.Event<Player> onAvailableUpdateTask = new RalteNex.Event<Player>();
        public Event<Player> onChangeTasks = new Event<Player>();

        /// <summary>
        /// Filter for the random picker: rejects a task whose className matches the id of any task
        /// already in a slot.
        /// </summary>
        private bool DifferentTask(TasksBase task)
        {
            for(int i = 0; i < _progress.Length; i++)
            {
                if(_progress[i] == null)
                    continue;
                if(_progress[i].id == task.className)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the picker finds no task of that type passing DifferentTask; callers
        /// treat that as "leave the slot as it was".
        /// </summary>
        private TasksProgress GetNewTaskProgress(int taskType)
        {
            var newTask = TasksBase.GetRandomTasks(DifferentTask, taskType);
            if (newTask == null)
                return null;
            return newTask.CreateProgress();
        }
    }
}

/*
 * Shows the player's task slots, scrolling a fixed window of them through the task containers. The
 * player can buy a task for an empty slot, claim a completed one, or replace one for free or for
 * 15 diamonds. OnConfigure subscribes to the player's task events and OnDestroy removes them, so
 * any task change reconfigures and reorganizes the slots. A timer coroutine counts down while a
 * visible slot is empty, and a ping coroutine checks connectivity before a reward is granted.
 * OrganizeTask decides which slots are visible and whether the timer runs.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using LitJson;
using RalteNex;

public class TaskPopup : Popup
{
    public TaskPopupSlot slotPrototype;
    public Transform[] taskContainers;
    public Transform tasksParent;
    public PPTextMesh[] times;
    public PPButtonBase okButton;
    public PPButtonBase upButton;
    public PPButtonBase downButton;
    public CooldownTaskUpdatePopup popupPrototype;

    /// <summary>
    /// One entry per task slot; the list index equals the task number.
    /// </summary>
    List<TaskPopupSlot> _slotTask;
    /// <summary>
    /// The slot shown in the first container; OrganizeTask keeps it in range.
    /// </summary>
    int _startIndex;
    /// <summary>
    /// Handle of the running countdown, or null when none runs; it is checked so a second countdown
    /// is not started.
    /// </summary>
    IEnumerator _timerCoroutine;
    /// <summary>
    /// Non-null while a reward claim is in progress, which blocks repeated claims.
    /// </summary>
    IEnumerator _pingCoroutine;

    public void Refresh()
    {
        for (int i = 0; i < _slotTask.Count; i++)
        {
            var progress = Player.current.tasks.GetProgress(i);
            _slotTask[i].Configure(progress, i);
        }
        OrganizeTask();
    }

    /// <summary>
    /// Matches the task events' Player parameter and ignores it.
    /// </summary>
    public void PreRefresh(Player p)
    {
        Refresh();
    }

    protected override void OnPreConfigure()
    {
        // Created here so that OnConfigure can fill it.
        _slotTask = new List<TaskPopupSlot>();
    }

    protected override void OnConfigure()
    {
        var player = Player.current;
        player.tasks.onAvailableUpdateTask.AddListener(PreRefresh);
        player.tasks.onChangeTasks.AddListener(PreRefresh);
        _startIndex = 0;
        // Exactly three slots are built, for task numbers 0 to 2.
        for (int i = 0; i < 3; ++i)
        {
            var progress = player.tasks.GetProgress(i);
            var taskSlot = Instantiate(slotPrototype);
            taskSlot.gameObject.SetActive(true);
            Utilities.AttachTo(taskSlot.transform, tasksParent, Vector3.zero);
            // Chains the slot's fading to the popup's opacity so that both fade together.
            taskSlot.opacityController.opacityController = this.opacityController;
            taskSlot.Configure(progress, i);
            // All slots share one handler, which finds its slot through the button's
            // ComponentReference.
            taskSlot.applyButton.Tap = OnApplyButtonTap;
            taskSlot.applyButton.IsEnabled = true;
            _slotTask.Add(taskSlot);
        }

        okButton.Tap = CloseHandler;
        upButton.Tap = OnScrollTap;
        downButton.Tap = OnScrollTap;
        OrganizeTask();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        var player = Player.current;
        player.tasks.onAvailableUpdateTask.RemoveListener(PreRefresh);
        player.tasks.onChangeTasks.RemoveListener(PreRefresh);
        if (_timerCoroutine != null)
        {
            StopCoroutine(_timerCoroutine);
            _timerCoroutine = null;
        }
    }

    private void OrganizeTask()
    {
        // Example with 3 slots and 2 containers: maxStart is 1, so _startIndex is clamped to 0 or
        // 1. The up button is enabled at 1 and the down button at 0.
        int maxStart = Mathf.Max(0, _slotTask.Count - taskContainers.Length);
        _startIndex = Mathf.Clamp(_startIndex, 0, maxStart);

        upButton.IsEnabled = _startIndex > 0;
        downButton.IsEnabled = _startIndex < maxStart;

        bool find = false;
        for (int i = 0; i < _slotTask.Count; ++i)
        {
            // Slot i goes to container i - _startIndex. Slots outside the window are moved under
            // tasksParent and hidden.
            int index = i - _startIndex;
            var progress = Player.current.tasks.GetProgress(i);
            if (index >= 0 && index < taskContainers.Length)
            {
                Utilities.AttachTo(_slotTask[i].transform, taskContainers[index], Vector3.zero);
                _slotTask[i].opacityController.opacity = 1f;
                // The countdown text is shown only over an empty slot.
                times[index].opacity = progress == null ? 1f : 0f;
                find |= progress == null;
            }
            else
            {
                Utilities.AttachTo(_slotTask[i].transform, tasksParent, Vector3.zero);
                _slotTask[i].opacityController.opacity = 0f;
            }

            // find only ever turns true, so any visible empty slot keeps a timer running; with
            // none, the timer is stopped.
            if (find)
            {
                if (_timerCoroutine == null)
                    StartCoroutine(_timerCoroutine = TimerCoroutine());
            }
            else if (_timerCoroutine != null)
            {
                StopCoroutine(_timerCoroutine);
                _timerCoroutine = null;
            }
        }
    }

    private void OnScrollTap(PPButtonBase button)
    {
        // Moves the window by the button's Index; OrganizeTask then clamps the result.
        _startIndex += button.Index;
        OrganizeTask();
    }

    private void OnApplyButtonTap(PPButtonBase button)
    {
        TaskPopupSlot task = (TaskPopupSlot)button.ComponentReference;

        if (task == null)
            return;

        // An empty slot can be filled at once for taskDiamondCost diamonds.
        if (task.progress == null)
        {
            var prompt = PromptPopup.Create(string.Format(Localization.GetMessage("TaskPopup.GetNewTask"), task.taskDiamondCost,
               PPText.Decline(task.taskDiamondCost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1f, 1f);
            prompt.onResult = p =>
            {
                if (p.result == PromptPopupResult.Yes)
                {
                    // Diamonds are taken before the task is requested. If GetTask fails, they are
                    // given back and the failure is logged.
                    if (!Player.current.SpendDiamonds(task.taskDiamondCost, "Task", "GetNew"))
                    {
                        DiamondShopPopup.ShowNotEnough();
                        return;
                    }

                    if (!Player.current.tasks.GetTask(task.numTask))
                    {
                        AlertPopup.Create(Localization.GetMessage("TaskPopup.ErrorGetNewTask"));
                        Player.current.AddDiamonds(task.taskDiamondCost, "Task", "GetNew");
                        Player.current.LogAction("task.get", new JObject(1) { { "failed", "true" } });
                        return;
                    }
                    else
                        Player.current.LogAction("task.get", new JObject(1) { { "diamonds", -task.taskDiamondCost } });

                    // Saved only after a successful purchase.
                    Player.current.Save(false);
                }
            };
        }
        else if (task.progress.isCompleted)
        {
            // Only one claim runs at a time.
            if (_pingCoroutine == null)
                StartCoroutine(_pingCoroutine = PingOnCompleted(task));
        }
        else if (Player.current.tasks.isAvailableUpdate)
        {
            // A free change is offered while isAvailableUpdate is set.
            var prompt = PromptPopup.Create(Localization.GetMessage("TaskPopup.ChangeTask"), 1f, 1f);
            prompt.onResult = p =>
            {
                if (p.result == PromptPopupResult.Yes)
                {
                    if (!Player.current.tasks.ChangeTask(task.numTask))
                        AlertPopup.Create(Localization.GetMessage("TaskPopup.ErrorChangeTask"));
                    else
                        Player.current.Save(false);
                }
            };
        }
        else
        {
            // Otherwise the change costs a fixed 15 diamonds, the same figure TaskPopupSlot
            // displays.
            var prompt = PromptPopup.Create(string.Format(Localization.GetMessage("TaskPopup.ChangeTaskDiamond"), 15, PPText.Decline(15, Localization.GetMessage("Common.Diamond"),
                Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1f, 1f);
            prompt.onResult = p =>
            {
                if (p.result == PromptPopupResult.Yes)
                {
                    // Same spend-then-refund order as buying a task.
                    if (!Player.current.SpendDiamonds(15, "Task", "Update"))
                    {
                        DiamondShopPopup.ShowNotEnough();
                        return;
                    }

                    if (!Player.current.tasks.ChangeTask(task.numTask))
                    {
                        AlertPopup.Create(Localization.GetMessage("TaskPopup.ErrorChangeTaskDiamond"));
                        Player.current.AddDiamonds(15, "Task", "Update");
                        Player.current.LogAction("task.update", new JObject(1) { { "failed", "true" } });
                        return;
                    }
                    else
                        Player.current.LogAction("task.update", new JObject(1) { { "diamonds", -15 } });

                    Player.current.Save(false);
                }
            };
        }
    }

    /// <summary>
    /// Runs every frame and writes the time left for each visible empty slot; container i maps to
    /// task number i + _startIndex.
    /// </summary>
    private IEnumerator TimerCoroutine()
    {
        while (true)
        {
            bool find = false;
            for (int i = 0; i < taskContainers.Length; ++i)
            {
                int index = i + _startIndex;
                var progress = Player.current.tasks.GetProgress(index);
                if (progress != null)
                    continue;

                find = true;
                times[i].text = string.Format(Localization.GetMessage("TaskPopup.TimerNewTask"), Utilities.MakeTime(Mathf.FloorToInt(Player.current.tasks.GetSecondsToTask(index))));
            }
            
            // When no visible slot is empty, the handle is cleared before Refresh so that
            // OrganizeTask can start a new timer if needed.
            if(!find)
            {
                _timerCoroutine = null;
                Refresh();
                yield break;
            }
            yield return null;
        }
    }

    private IEnumerator PingOnCompleted(TaskPopupSlot task)
    {
        var loading = LoadingPopup.Create(Localization.GetMessage("RegisterProvider.Connection"), .5f, 1f);

        // The request is disposed when the block exits, after all waiting and reward handling.
        using (RemoteRequestSecure r = Remote.current.Ping())
        {
            while (r.status == RemoteRequestStatus.Working)
                yield return null;

            // Waits until the loading popup is destroyed before any follow-up popup is shown.
            loading.Close();
            while (loading)
                yield return null;


            // After a failed ping, the player may still claim offline; either answer releases the
            // claim lock.
            if (r.status == RemoteRequestStatus.Error)
            {
                var prompt = PromptPopup.Create(Localization.GetMessage("TaskPopup.OfflineMode"), 1f, 1f);
                prompt.onResult = p =>
                {
                    if (p.result == PromptPopupResult.Yes)
                    {
                        // The reward text is read before GetReward and DeleteTask run.
                        AlertPopup.Create(string.Format(Localization.GetMessage("TaskPopup.Received"), task.progress.DescriptionReward()));
                        task.progress.GetReward();
                        Player.current.tasks.DeleteTask(task.numTask);
                        Player.current.Save(false);
                    }
                    _pingCoroutine = null;
                };
            }
            else
            {
                AlertPopup.Create(string.Format(Localization.GetMessage("TaskPopup.Received"), task.progress.DescriptionReward()));
                task.progress.GetReward();
                Player.current.tasks.DeleteTask(task.numTask);
                Player.current.Save(false);
                _pingCoroutine = null;
            }
        }
    }
}

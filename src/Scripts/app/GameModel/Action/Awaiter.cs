/*
 * Finishes once the wrapped UniTask completes. It polls IsCompleted on each update, so it ends on
 * the first update after completion.
 */
using System;
using UnityEngine;
using app.manager;
using UniRx.Async;

namespace app.gamemodel.action
{
    /// <summary>
    /// タスク待ち用Action
    /// </summary>
    class Awaiter : Action
    {
        UniTask task { get; set; }

        public Awaiter(UniTask task)
        {
            this.task = task;
        }

        public override void update()
        {
            base.update();
            isFinished = task.IsCompleted;
        }
    }
}

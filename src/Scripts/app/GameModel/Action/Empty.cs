/*
 * Finishes in start, filling one step with nothing. EmptyI is a shared instance for reuse.
 */
using System;
using UnityEngine;
using app.manager;
using UniRx;

namespace app.gamemodel.action
{
    /// <summary>
    /// 空白のフレームを作る
    /// </summary>
    class Empty : Action
    {
        public static readonly Empty EmptyI = new Empty();

        public override void start()
        {
            base.start();
            isFinished = true;
        }
    }
}

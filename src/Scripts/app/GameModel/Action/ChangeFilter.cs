/*
 * Starts a colour change on the Filter attached to the game camera and finishes when the filter's
 * isLerping turns false. Completion comes from a UniRx subscription set up in start, not from
 * update.
 */
using System;
using System.Linq;
using UnityEngine;
using app.manager;
using UniRx;

namespace app.gamemodel.action
{
    /// <summary>
    /// フィルター色の変更
    /// </summary>
    class ChangeFilter : Action
    {
        /// <summary>フィルター色の番号</summary>
        public static class Type { public const int Damage = 0, OutSide = 1; }

        /// <summary>
        /// index is one of the Type numbers and timer is passed to changeColor unchanged.
        /// </summary>
        int index { get; set; }
        float timer { get; set; }

        public ChangeFilter(int index, float timer)
        {
            this.index = index;
            this.timer = timer;
        }

        public override void start()
        {
            var filter = GameManager.gameCamera.GetComponent<Filter>();
            filter.changeColor(index, timer);
            filter.ObserveEveryValueChanged(x => x.isLerping)
                .Where(x => x == false)
                .Subscribe(_ =>
                {
                    isFinished = true;
                });
        }
    }
}

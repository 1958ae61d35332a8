/*
 * Forwards start, update and end to optional delegates, calling each one only when it is set.
 * Nothing here sets isFinished. Sequence.add wraps plain delegates in this class with noWaitFinish
 * set.
 */
using System;
using UnityEngine;

namespace app.gamemodel.action
{
    /// <summary>
    /// StartとUpdateとEND時に呼び出し版。
    /// </summary>
    public class GeneralEvent : Action
    {
        public System.Action onStart;
        public System.Action onUpdate;
        public System.Action onEnd;

        /// <summary>
        /// 開始時.
        /// </summary>
        public override void start()
        {
            base.start();
            if (onStart != null)
            {
                onStart();
            }
        }

        /// <summary>
        /// 更新時。
        /// </summary>
        public override void update()
        {
            base.update();
            if (onUpdate != null)
            {
                onUpdate();
            }
        }

        /// <summary>
        /// 終了時。
        /// </summary>
        public override void end()
        {
            // onEnd runs before base.end, whereas onStart and onUpdate run after the base call.
            if (onEnd != null)
            {
                onEnd();
            }
            base.end();
        }
    }
}

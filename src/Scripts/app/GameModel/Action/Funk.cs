/*
 * Finishes when the supplied Func<bool> returns true. The func is called on each update and its
 * result overwrites isFinished every time.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// ファンク用Action: Funcの終了をもって終了
    /// </summary>
    public class Funk : Action
    {
        Func<bool> awaiter { get; set; }

        public Funk(Func<bool> awaiter)
        {
            this.awaiter = awaiter;
        }

        public override void update()
        {
            base.update();
            isFinished = awaiter();
        }
    }
}

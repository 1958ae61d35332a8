/*
 * One-shot action that stops the model's effect with the given id in start and finishes at once.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// 指定したvfxを止める
    /// </summary>
    public class StopEffect : Action
    {
        int id { get; set; }

        public StopEffect(int id)
        {
            this.id = id;
        }

        public override void start()
        {
            base.start();
            cachedGameModel.stopEffect(id);
            isFinished = true;
        }
    }
}

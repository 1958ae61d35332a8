/*
 * One-shot actions that change the game model's moveDirection, in radians, at start and finish at
 * once. AddMoveDirection turns it by a fixed angle and re-wraps it with normalizeRad.
 * SetRandomDirection picks a value between -π and π.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// 移動方向に加算
    /// </summary>
    public class AddMoveDirection : Action
    {
        float dir { get; set; }

        public AddMoveDirection(float dir)
        {
            this.dir = dir;
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        public override void start()
        {
            base.start();
            cachedGameModel.moveDirection = (cachedGameModel.moveDirection + dir).normalizeRad();
            isFinished = true;
        }
    }

    public class SetRandomDirection : Action
    {
        /// <summary>
        /// 開始処理
        /// </summary>
        public override void start()
        {
            base.start();
            cachedGameModel.moveDirection = AppRandom.range(AppRandom.freeRandom, -3.1415927f, 3.1415927f);
            isFinished = true;
        }
    }
}

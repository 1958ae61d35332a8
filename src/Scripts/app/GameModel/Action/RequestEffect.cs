/*
 * Effect and sprite actions driven through the game model. RequestEffect starts an effect and
 * either finishes at once or waits for its particle system to stop. When autoStop is set, its end
 * also stops the effect by id. ActivateObject places an object at cog plus an offset turned by
 * moveDirection on its first update. StopSpriteAnimation and RequestSpriteAnimation act once in
 * start, choosing a plain or scale-aware model call by withScale.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// エフェクトの要求
    /// </summary>
    public class RequestEffect : Action
    {
        public int id { get; set; }
        public bool autoStop { get; set; }
        public bool isPlayOnly { get; set; }
        public bool waitFinish { get; set; }
        /// <summary>
        /// The particle system returned by the request, kept only so waitFinish can poll it.
        /// </summary>
        ParticleSystem vfx { get; set; }

        public RequestEffect(int i = 0, bool _autoStop = false)
        {
            id = i;
            autoStop = _autoStop;
        }

        public override void start()
        {
            base.start();
            vfx = cachedGameModel.requestEffect(id, 0f, false, isPlayOnly);

            // Without waitFinish the action finishes right away, and the effect keeps playing on
            // its own.
            if (!waitFinish)
            {
                isFinished = true;
            }
        }

        public override void update()
        {
            base.update();

            // A missing particle system counts as done, so a request that returned nothing does
            // not block.
            if (waitFinish && (vfx == null || !vfx.isPlaying))
            {
                isFinished = true;
            }
        }

        public override void end()
        {
            // autoStop stops the effect by id at end, whether or not it is still playing.
            if (autoStop)
            {
                cachedGameModel.stopEffect(id);
            }
            vfx = null;
            base.end();
        }
    }

    /// <summary>
    /// クラス「オブジェクト生成」
    /// </summary>
    public class ActivateObject : Action
    {
        /** オブジェクト番号 */
        public int id { get; set; }

        /** オフセット */
        public Vector3 offset { get; set; }

        public ActivateObject(int id = 0, Vector3 offset = default(Vector3))
        {
            this.id = id;
            this.offset = offset;
        }

        public override void update()
        {
            base.update();
            // The offset is turned by moveDirection through rotateZ, so it is given relative to
            // the model's facing.
            cachedGameModel.activateObject(id, cachedGameModel.cog + offset.rotateZ(cachedGameModel.moveDirection));
            isFinished = true;
        }
    }

    /// <summary>
    /// スプライトアニメ停止
    /// </summary>
    public class StopSpriteAnimation : Action

    {
        int id { get; set; }
        public bool withScale { get; set; }

        public StopSpriteAnimation(int id)
        {
            this.id = id;
        }

        public override void start()
        {
            base.start();
            if (withScale)
            {
                // withScale switches between autoStopSpriteAnimation and stopSpriteAnimation for
                // the same id.
                cachedGameModel.autoStopSpriteAnimation(id);
            }
            else
            {
                cachedGameModel.stopSpriteAnimation(id);
            }
            isFinished = true;
        }
    }

    /// <summary>
    /// スプライトアニメリクエスト       
    /// </summary>
    public class RequestSpriteAnimation : Action

    {
        int id { get; set; }
        int table { get; set; }
        public float xOffset { get; set; }
        public float offset { get; set; }

        public RequestSpriteAnimation(int i, int table = 0)
        {
            id = i;
            this.table = table;
        }

        public bool withScale { get; set; }

        public override void start()
        {
            base.start();
            if (withScale)
            {
                // offset here is an angle added to moveDirection. xOffset and table are passed
                // through unchanged.
                cachedGameModel.requestSpriteAnimationWithScale(id, cachedGameModel.moveDirection + offset, xOffset, table);
            }
            else
            {
                cachedGameModel.requestSpriteAnimation(id, cachedGameModel.moveDirection + offset, xOffset, table);
            }
            isFinished = true;
        }
    }
}

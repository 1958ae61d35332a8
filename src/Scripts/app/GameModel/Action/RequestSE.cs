/*
 * Sound-effect actions. RequestSE plays through the game model, either once or every repeatTimer,
 * and marks itself always in repeat mode. RequestCommonSEOld and RequestCommonSE play through
 * SEManager by type or by table and id, and loop when loopTimer is above 0. All three set
 * isFinished on their first update, so repeats depend on the owner still updating them.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    public class RequestSE : Action
    {
        int table { get; set; }
        int id { get; set; }
        float timer { get; set; }
        float repeatTimer { get; set; }

        /// <summary>
        /// The default repeatTimer of -1 means play once. Zero or more turns on repeating.
        /// </summary>
        public RequestSE(int t = 0, int i = 0, float repeatTimer = -1.0f)
        {
            table = t;
            id = i;
            this.repeatTimer = repeatTimer;
        }

        public override void start()
        {
            base.start();
            if (repeatTimer >= 0f)
            {
                always = true;
                // timer starts at 0, so the first sound plays on the first update.
                timer = 0f;
            }
        }

        public override void update()
        {
            base.update();

            if (repeatTimer >= 0f)
            {
                timer -= deltaTime;
                // With repeatTimer 10 and deltaTime 1, timer drops to -1 and the sound plays, then
                // timer becomes 9, so sounds follow every 10 updates. Adding rather than assigning
                // keeps the leftover so the rate does not drift.
                if (timer <= 0f)
                {
                    timer += repeatTimer;
                    cachedGameModel.requestSE(table, id);
                }
            }
            else
            {
                cachedGameModel.requestSE(table, id);
            }
            isFinished = true;
        }
    }

    /// <summary>
    /// ＳＥ
    /// </summary>
    public class RequestCommonSEOld : Action
    {
        SEManager.SEType type { get; set; } = SEManager.SEType.AttackSword;
        float timer { get; set; }
        public float loopTimer { get; set; }

        public RequestCommonSEOld(SEManager.SEType t = SEManager.SEType.AttackSword)
        {
            type = t;
        }

        public override void start()
        {
            base.start();
            timer = 0.0f;
        }

        public override void update()
        {
            base.update();
            // Unlike RequestSE, start does not set always here. The looping branch only runs again
            // if the owner keeps updating the action after it finishes.
            if (loopTimer > 0.0f)
            {
                timer -= deltaTime;
                if (timer <= 0.0f)
                {
                    timer += loopTimer;
                    SEManager.Instance.RequestSE(type);
                }
            }
            else
            {
                SEManager.Instance.RequestSE(type);
            }
            isFinished = true;
        }
    }

    /// <summary>
    /// ＳＥ
    /// </summary>
    public class RequestCommonSE : Action
    {
        int table { get; set; }
        int id { get; set; }
        float timer { get; set; }
        public float loopTimer { get; set; }

        public RequestCommonSE(int table, int id)
        {
            this.table = table;
            this.id = id;
        }

        public override void start()
        {
            base.start();
            timer = 0.0f;
        }

        public override void update()
        {
            base.update();
            if (loopTimer > 0.0f)
            {
                timer -= deltaTime;
                if (timer <= 0.0f)
                {
                    timer += loopTimer;
                    SEManager.Instance.RequestSE(table, id);
                }
            }
            else
            {
                SEManager.Instance.RequestSE(table, id);
            }
            isFinished = true;
        }
    }
}

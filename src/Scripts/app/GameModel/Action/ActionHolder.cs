/*
 * Runs child actions side by side, starting each one lazily in update once its timing offset has
 * passed since the holder started. Started children are updated until they finish, and those
 * marked always keep being updated afterwards. The holder finishes once every child has started
 * and every child is finished. end is forwarded only to children that were actually started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace app.gamemodel.action
{
    public class ActionHolder : Action
    {
        class Work
        {
            public Action action { get; set; }
            public float timing { get; set; }
            public bool isStarted { get; set; }
        }

        List<Work> works { get; set; } = new List<Work>();
        float timer { get; set; }

        public ActionHolder add(Action a, float t = 0.0f)
        {
            works.Add(new Work { action = a, timing = t });
            return this;
        }

        // 開始
        public override void start()
        {
            base.start();
            timer = 0.0f;
            // Children receive the game model here because their own start only runs later in
            // update. Clearing isStarted lets the holder be run again.
            foreach (var it in works)
            {
                it.action.cachedGameModel = cachedGameModel;
                it.isStarted = false;
            }
        }

        public override void update()
        {
            base.update();

            var isFin = true;
            foreach (var it in works)
            {
                if (!it.isStarted)
                {
                    isFin = false;
                    // Timing is compared before timer advances, so a child with timing 0 starts on
                    // the first update. A child that starts is also updated in that same frame.
                    if (it.timing <= timer)
                    {
                        it.isStarted = true;
                        it.action.start();
                        it.action.update();
                    }
                }
                else if (!it.action.isFinished)
                {
                    // A running child keeps the holder open. A finished child marked always is
                    // still updated but no longer holds it open.
                    it.action.update();
                    isFin = false;
                }
                else if (it.action.always)
                {
                    it.action.update();
                }
            }

            if (isFin)
            {
                isFinished = isFin;
            }
            timer += deltaTime;
        }

        public override void end()
        {
            foreach (var it in works)
            {
                if (it.isStarted)
                {
                    it.action.end();
                }
            }
            base.end();
        }
    }
}

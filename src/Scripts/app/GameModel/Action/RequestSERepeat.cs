/*
 * Plays a model sound every duration time units for as long as it is updated. It marks itself
 * finished on every update, and always is set in the constructor so owners that honour always keep
 * calling it.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    public class RequestSERepeat : Action
    {
        int table { get; set; }
        int id { get; set; }
        float duration { get; set; }
        float timer { get; set; }

        public RequestSERepeat(int table = 0, int id = 0, float duration = 10.0f)
        {
            this.table = table;
            this.id = id;
            this.duration = duration;

            always = true;
            // timer is set only in the constructor, so the first sound comes on the first update
            // and a restart continues the old countdown.
            timer = 0.0f;
        }

        public override void update()
        {
            base.update();

            timer -= deltaTime;
            if (timer <= 0.0f)
            {
                cachedGameModel.requestSE(table, id);
                timer += duration;
            }
            isFinished = true;
        }
    }
}

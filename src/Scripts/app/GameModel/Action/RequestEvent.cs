/*
 * Fires a list of EventData callbacks against the game model, each once its timing is reached,
 * with time counted in the model's deltaTime. The action finishes once all events have been
 * requested. end calls onFinished on every event, including ones that never ran.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    class RequestEvent : Action
    {
        public List<EventData> eventList { get; set; } = new List<EventData>();
        float timer { get; set; }

        public void add(EventData e)
        {
            eventList.Add(e);
        }

        public override void update()
        {
            base.update();

            var isFinish = true;

            foreach (var it in eventList)
            {
                if (!it.isRequested)
                {
                    isFinish = false;
                    // Timing is checked before timer advances, so an event with timing 0 runs on
                    // the first update.
                    if (it.timing <= timer)
                    {
                        it.isRequested = true;
                        it.execute(cachedGameModel);
                    }
                }
            }
            // isFinished is recomputed every update. On the update where the last event fires it
            // is still false, so the action finishes on the following update.
            isFinished = isFinish;
            // Uses the model's deltaTime rather than the action's own.
            timer += cachedGameModel.deltaTime;
        }

        public override void end()
        {
            foreach (var it in eventList)
            {
                it.onFinished();
            }
            base.end();
        }
    }

    public abstract class EventData
    {
        public float timing { get; set; }
        /// <summary>
        /// Set once the event has run and never cleared here, so events in a reused list do not
        /// fire again.
        /// </summary>
        public bool isRequested { get; set; }
        public abstract void execute(GameModel owner);

        public virtual void onFinished()
        {
        }
    }
}

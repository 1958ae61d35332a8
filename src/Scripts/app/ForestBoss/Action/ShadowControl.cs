/*
 * Moves a boss hand's shadow between 128 units below the hand and offsetY, resizing it as it goes,
 * and places the shadow from the hand's position on every update. A positive duration lerps the
 * offset over time and finishes when the timer reaches it. Zero or less snaps straight to the end
 * state and finishes at once. reverse runs the same path from offsetY back down to -128.
 */
using System;
using UnityEngine;
using app.manager;
using app.enemy.action;
using app.enemy;

namespace app.forestboss.action
{
    public class ShadowControl : app.enemy.action.Action
    {
        ForestBossHand hand { get; set; }
        public float duration { get; set; }
        public bool reverse { get; set; }
        float timer { get; set; }
        float shadowOffset { get; set; }
        public float offsetY { get; set; }

        public override void start()
        {
            base.start();
            hand = cachedEnemy as ForestBossHand;
            timer = 0f;
            // always is set so that an owner which keeps updating always actions keeps the shadow
            // placed relative to the hand after the fade is done.
            always = true;
        }

        public override void update()
        {
            base.update();

            timer += deltaTime;
            if (duration > 0f)
            {
                if (reverse)
                {
                    shadowOffset = Mathf.Lerp(offsetY, -128f, (timer / duration).min(1f));
                }
                else
                {
                    shadowOffset = Mathf.Lerp(-128f, offsetY, (timer / duration).min(1f));
                }
                // The size maps the offset onto 0.5..1. At -128 it is 0.5 + 0.5 * 0 = 0.5, at 0 it
                // is 1, and an offset of -64 gives 0.75.
                hand.shadow.setSize(0.5f + 0.5f * (1f - (shadowOffset / -128f)));

                if (timer >= duration)
                {
                    isFinished = true;
                }
            }
            else
            {
                if (reverse)
                {
                    shadowOffset = offsetY;
                    hand.shadow.setSize(1f);
                }
                else
                {
                    shadowOffset = -128.0f;
                    hand.shadow.setSize(0.5f);
                }
                isFinished = true;
            }

            var pos = hand.position;
            pos.y += shadowOffset;
            hand.shadow.transform.position = pos;
        }
    }
}

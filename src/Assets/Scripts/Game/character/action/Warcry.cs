/*
 * One-shot action that calls forceFind on each enemy in EnemyManager within range of the
 * character. range is squared in the constructor so it compares with lengthXYSq without a square
 * root.
 */
using app.gamemodel;
using app.manager;
using UnityEngine;

namespace app.character.action
{
    class Warcry : Action
    {
        private float range { get; set; }

        public Warcry(float range)
        {
            this.range = range.sq();
        }

        public override void start()
        {
            base.start();
            foreach (var e in EnemyManager.Instance.enemyWorks)
            {
                if ( e.position.lengthXYSq(cachedCharacter.position) <= range)
                {
                    e.forceFind();
                }
            }
            isFinished = true;
        }
    }
}

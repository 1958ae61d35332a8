/*
 * Bomb bullet that flies along a Parabola for Time units with a peak of 4 blocks, then switches to
 * Explode. Explode adds a Timer(180), effect 0, hiding of the sprite, SE (0, 0) and collider 0,
 * and kills the bullet when the state's actions finish. start puts each launch back into Loop.
 */
using app.bullet.action;
using app.gamemodel.action;
using UnityEngine;
using Timer = app.gamemodel.action.Timer;
using RequestEffect = app.gamemodel.action.RequestEffect;
using RequestSE = app.gamemodel.action.RequestSE;
using Parabola = app.bullet.action.Parabola;

namespace app.bullet
{
    public class BulletBomb : Bullet
    {
        [SerializeField]
        float Time = 180;

        enum BBState
        {
            Loop,
            Explode,
        }

        protected override void Awake()
        {
            base.Awake();

            this.createStateList<BBState>();

            createState((int)BBState.Loop)
                .add(new Parabola() { maxTime = Time, maxHeight = 4f.block() })
                .addThinkFinishedEvent(() =>
                {
                    this.setState(BBState.Explode, false);
                })
                ;

            createState((int)BBState.Explode)
                .add(new Timer(180))
                .add(new RequestEffect(0, false))
                .add(new HideSprite(true))
                .add(new RequestSE(0, 0))
                .add(new RequestCollision(0))
                .addThinkFinishedEvent(kill)
                ;

        }

        protected override void start()
        {
            base.start();
            this.setState(BBState.Loop, false);
        }
    }
}

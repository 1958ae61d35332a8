/*
 * A fireball that runs FBLoop with collision in the Move state; when that thinking finishes it
 * switches to Explode. Explode calls explode on its owner at its own position and then kills
 * itself. A wall hit found in Update kills it directly, with no explosion.
 */
using app.flameball.action;
using app.gamemodel.action;

namespace app
{
    public class BulletFlameBall : bullet.Bullet
    {
        enum State
        {
            Move,

            Explode
        }

        protected override void Awake()
        {
            base.Awake();
            this.createStateList<State>();
            createState((int)State.Move).
                add(new FBLoop()).
                add(new RequestCollision(5)
                {
                    always = true
                }).
                addThinkFinishedEvent(() =>
                {
                    this.setState(State.Explode, false);
                });
            // The owner is cast to EnemyDragon, so any other owner type throws
            // InvalidCastException here.
            createState((int)State.Explode).
                add(() =>
                {
                    ((EnemyDragon)owner).explode(position);
                }).
                addThinkFinishedEvent(() => kill());
            this.checkWallHit = true;
        }

        protected override void start()
        {
            base.start();
            this.setState(State.Move, false);
        }

        protected override void Update()
        {
            base.Update();
            // checkWallHit is enabled in Awake, so this status can be set; killing here skips the
            // Explode state.
            if(this.isBulletStatus(bullet.Bullet.BulletStatus.WallHit))
            {
                this.kill();
            }
        }
    }
}

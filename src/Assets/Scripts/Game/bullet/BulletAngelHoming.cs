/*
 * Homing bullet with a single Loop state that runs Homing, requests collider 3 every frame, and
 * kills the bullet when the state's actions finish. The base wall check is turned on, and Update
 * kills the bullet as soon as a wall or the bullet eraser sets WallHit.
 */
using app.bullet.angelHoming.action;
using app.gamemodel.action;

namespace app.bullet
{
    public class BulletAngelHoming : Bullet
    {
        private enum State
        {
            Loop,
        }


        protected override void Awake()
        {
            base.Awake();

            this.createStateList<State>();
            createState((int)State.Loop)
                .add(new Homing())
                .add(new RequestCollision(3) { always = true })
                .addThinkFinishedEvent(kill)
                ;
            checkWallHit = true;
        }

        protected override void start()
        {
            base.start();

            this.setState(State.Loop, true);
        }

        protected override void Update()
        {
            base.Update();

            if (isBulletStatus(BulletStatus.WallHit))
            {
                kill();
            }
        }
    }
}

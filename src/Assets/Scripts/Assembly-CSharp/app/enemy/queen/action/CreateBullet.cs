/*
 * Fires bullets from the shuriken's position through the queen every timing frame units, passing
 * an offset that grows by offsetSpeed per frame unit.
 */
using app.character;
using app.manager;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class CreateBullet : Action
    {
        private float timing { get; set; } = 20f;

        private float timer { get; set; }

        private float offset { get; set; }

        private float offsetSpeed { get; set; }

        private EnemyShuriken shuriken { get; set; }

        public CreateBullet(EnemyShuriken shuriken, float timing = 20f, float offsetSpeed = 0f)
        {
            this.shuriken = shuriken;
            this.timing = timing;
            this.offsetSpeed = offsetSpeed;
        }

        public override void start()
        {
            base.start();
            timer = 0f;
            // Marked finished from the start and flagged always; firing below still runs on each
            // update it receives.
            isFinished = true;
            always = true;
            offset = 0f;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            offset += offsetSpeed * deltaTime;
            if(timer >= timing)
            {
                cachedQueen.createBulletCore(offset, shuriken.position);
                SEManager.Instance.RequestSE(3, 8);
                // Subtracting keeps the overshoot, e.g. timing 20 with a tick landing at 21 leaves
                // 1, so shots keep their cadence.
                timer -= timing;
            }
        }
    }
}

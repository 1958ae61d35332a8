/*
 * A whip-art action that doubles motionSpeed while active and lets the player walk at 70% speed.
 * While moving, it replays the attack animation every 14 time units and flips the sprite to face
 * left or right. end restores motionSpeed to 1.
 */
using UnityEngine;

namespace app.player.action
{
    public class WhipArts : Action
    {
        private float timer { get; set; }

        public WhipArts()
        {
            base.always = true;
        }

        public override void start()
        {
            base.start();
            cachedPlayer.motionSpeed = 2.0f;
            this.timer = 0.0f;
        }

        public override void update()
        {
            base.update();
            isFinished = true; //終了
            // Without move input, nothing moves and the timer does not count down.
            if (!cachedPlayer.input.isMoveInput) return;
            cachedPlayer.moveDirection = cachedPlayer.input.inputDirection;
            float speed = cachedPlayer.getSpeed() * 0.7f; //移動速度 
            cachedPlayer.moveDelta(cachedPlayer.moveDirection.cos() * speed, cachedPlayer.moveDirection.sin() * speed); //移動

            timer -= deltaTime;
            // timer starts at 0, so the first moving update plays the animation. Adding 14 instead
            // of resetting keeps any overshoot.
            if (timer <= 0.0f)
            {
                timer += 14.0f;
                cachedPlayer.setAttackAnimation(); //攻撃モーション
                if (cachedPlayer.getDirection() == GameModel.Direction.Left)
                {
                    cachedPlayer.flipSplite(true);
                } 
                else
                {
                    cachedPlayer.flipSplite(false);
                }
            }
        }

        public override void end()
        {
            cachedPlayer.motionSpeed = 1.0f;
            base.end();
        }
    }
}

/*
 * Steers a character at the player with speed and turn rate that both ramp up: speed grows by
 * accel to maxSpeed, and turn rate by angleAccel to speedRadMax. It starts aimed straight at the
 * player and is marked finished from the start, with always set.
 */
using app.character;
using app.enemy;
using app.manager;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class Homing : Action
    {
        private float speedRadMax { get; set; }

        private float speedRad { get; set; }

        private float maxSpeed { get; set; }

        private float accel { get; set; }

        private float angleAccel { get; set; }

        private float speed { get; set; }

        private Character shuriken { get; set; }

        public Homing(float maxSpeed, float speedRadMax, float accel, float angleAccel, Character shuriken)
        {
            this.maxSpeed = maxSpeed;
            this.speedRadMax = speedRadMax;
            this.accel = accel;
            this.angleAccel = angleAccel;
            this.shuriken = shuriken;
        }

        public override void start()
        {
            base.start();
            speed = 0f;
            speedRad = 0f;
            always = true;
            isFinished = true;
            shuriken.moveDirection = shuriken.getPlayerDirection();
        }

        public override void update()
        {
            base.update();

            speed += deltaTime * accel;
            speed = speed.min(maxSpeed);
            speedRad += angleAccel * deltaTime;
            speedRad = speedRadMax.min(speedRad);

            var a = shuriken.moveDirection;
            var tgt = GameManager.player.position - shuriken.position;
            var b = tgt.radZ();
            // Turns at most speedRad * deltaTime radians toward the current bearing to the player,
            // so early on, with the turn rate near 0, it barely curves.
            a = a.angleTowards(b, speedRad * deltaTime);

            shuriken.moveDirection = a;
            // Moves along the new heading at the ramped speed.
            shuriken.moveDelta(a.cos() * speed, a.sin() * speed);
        }
    }
}

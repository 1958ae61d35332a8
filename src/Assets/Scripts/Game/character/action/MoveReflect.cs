/*
 * Movement action that drives the character along moveDirection for maxTime units and bounces off
 * terrain. A terrain hit reflects the direction about the hit normal, shakes the camera and plays
 * SE (3, 6). A damage hit from an attacker that is not a Bullet turns the character toward the
 * damage direction.
 */
using app.gamemodel;
using app.manager;
using UnityEngine;

namespace app.character.action
{
    /// <summary>
    /// 移動
    /// </summary>
    public class MoveReflect : Action
    {
        private float speed { get; set; }
        private float timer { get; set; }
        private float maxTime { get; set; }

        public float boost { get; set; } = 60;
        public float brake { get; set; } = 60;

        public MoveReflect(float speed = 3.2f, float timer = 300f)
        {
            this.speed = speed;
            maxTime = timer;
        }

        public override void start()
        {
            base.start();
            this.timer = maxTime;
        }

        public override void update()
        {
            base.update();

            if (cachedCharacter.terrainHitResult.HasValue)
            {
                // This mirrors the direction about the normal and then flips it by π. With the
                // normal at π/2 and a heading of -π/4, v is 5π/4 and the result is π/4: a
                // down-right move leaves up-right.
                var rad = cachedCharacter.terrainHitResult.Value.normal.atan2().normalizeRad();
                var v = rad - (cachedCharacter.moveDirection - rad).normalizeRad();
                cachedCharacter.moveDirection = ((v.normalizeRad() + Mathf.PI).normalizeRad());

                GameManager.gameCamera.RequestCameraShake(2.5f, 0.2f);
                SEManager.Instance.RequestSE(3, 6);
            }
            else if (cachedCharacter.isTempStatusOld(Character.CharacterTempStatus.DamageHit))
            {
                if (cachedCharacter.damageInfo != null 
                    && cachedCharacter.damageInfo.damageObject != null
                    && !(cachedCharacter.damageInfo.attackObject is bullet.Bullet))
                {
                    cachedCharacter.moveDirection = cachedCharacter.damageInfo.damageDirection;
                }
            }

            var movePower = speed;
            // The timer counts down from maxTime. With 300 and boost 60, power climbs from 0 at
            // 300 to full at 240. Below brake 60 it falls as timer/60, so it is half speed at 30.
            if (timer >= maxTime - boost)
            {
                movePower = speed * (1f - ((timer - (maxTime - boost))) / (boost));
            }
            else if (timer < brake)
            {
                movePower = speed * ((timer) / brake);
            }

            cachedCharacter.moveDelta(movePower * cachedCharacter.moveDirection.cos(), movePower * cachedCharacter.moveDirection.sin());
            timer -= deltaTime;
            if (timer <= 0)
            {
                isFinished = true;
            }
        }
    }
}

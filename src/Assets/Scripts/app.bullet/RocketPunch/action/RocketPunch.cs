/*
 * Fist bullet that moves along its starting moveDirection and is drawn toward its owner. A
 * displacement value follows 96·sin(2π·rate) over 120 units of time, and each update uses only the
 * change from the previous value. A rising value steps outward along the start direction, and a
 * falling value steps toward the owner.
 */
using app.bullet.action;
using app.manager;
using UnityEngine;

namespace app.bullet.rocketpunch.action
{
    /// <summary>
    /// 自身向かって跳ね返ってくるアクション
    /// </summary>
    class RocketPunch : BulletAction
    {
        private float duration { get; set; } = 120;
        private float distance { get; set; } = 96f;
        private float timer { get; set; }
        private int rno { get; set; }
        private float dir { get; set; }
        private float oldPos { get; set; }
       
        public override void start()
        {
            base.start();

            rno = 0;
            timer = 0f;
            oldPos = 0f;
            dir = cachedBullet.moveDirection;
        }

        public override void update()
        {
            base.update();

            //所有者が居ない場合は終了
            if (cachedBullet.owner == null)
            {
                // The action ends at once if the owner is gone, because the return steps steer
                // toward the owner.
                isFinished = true;
                return;
            }
            // 指定した距離をsin波で往復する動きをする
            timer += deltaTime;
            float rate = timer / duration;
            rate = rate.min(1.0f);


            const float PI = Mathf.PI;
            float disV = distance * Mathf.Sin(PI * 2f * rate);
            float distance2 = disV - oldPos;        // 前回との差分
            oldPos = disV;


            // Collider 3 is requested only during the first fifth of the cycle.
            if (rate <= 0.2f)  cachedBullet.requestCollider(3);

            

            // On an outward step, the move is skipped rather than shortened when checkWall, given
            // a start half a block ahead and the target, returns true.
            if (distance2 > 0.0f)       // 行き
            {
                // いったん出す
                var target = cachedBullet.position + new Vector3(
                    distance2 * dir.cos(),
                    distance2 * dir.sin(), 0f);

                // 前方に障害物が無ければ移動
                if (!GameManager.Instance.stagegenerator.checkWall(cachedBullet.position + (target - cachedBullet.position).normalized * Extentions.block(0.5f), target, 6))
                {
                    cachedBullet.position = target;
                }
            }
            else
            {
                // 帰り所有者が引っ張っている状態
                var a = (cachedBullet.owner.cog - cachedBullet.position).radZ();
                // On a return step, the same step length is moved toward the owner's centre, and
                // the action ends once the owner is within that length.
                cachedBullet.move(-distance2 * a.cos(), -distance2 * a.sin());
                // 持ち主との距離が近くなったら終了
                if (cachedBullet.owner.cog.lengthXY(cachedBullet.position) <= -distance2) isFinished = true;
            }
        }
    }
}

/*
 * Actions that spawn projectiles from the owning game model, each driven through start and update
 * and marking completion by setting isFinished. The one-shot kinds request a bullet or arrow at
 * the model's cog, optionally pushed along or across its move direction, and finish in the same
 * call. CreateBulletRangeStrike fires three timed shots at nearby enemies and remembers earlier
 * targets so that later shots prefer new ones. BulletGeneratorRot takes pooled bullets over time
 * and spreads their angles evenly between two directions.
 */
using System;
using UnityEngine;
using app.manager;

namespace app.gamemodel.action
{
    /// <summary>
    /// 弾Ａ
    /// </summary>
    public class CreateBullet : Action
    {
        public int bulletID { get; set; }
        public float rotOffset { get; set; }
        /// <summary>
        /// When false, the bullet angle is rotOffset alone rather than rotOffset added to the move
        /// direction.
        /// </summary>
        bool useMoveDirection { get; set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        public CreateBullet(int _bulletID, bool useMoveDirection = false)
        {
            bulletID = _bulletID;
            this.useMoveDirection = useMoveDirection;
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        public override void start()
        {
            // With moveDirection 1.57 and rotOffset 0.1, the angle is 1.67 when useMoveDirection
            // is set and 0.1 when it is not.
            cachedGameModel.requestBullet(bulletID, cachedGameModel.cog,
                (useMoveDirection ? cachedGameModel.moveDirection : 0.0f) + rotOffset);
            // 終了
            isFinished = true;
        }
    }

    /// <summary>
    /// 弾C
    /// </summary>
    public class CreateBulletOffset : Action
    {
        public int bulletID { get; set; }
        float offset { get; set; }
        /// <summary>
        /// A scratch vector reused on every start; its z stays 0.
        /// </summary>
        Vector3 v = new Vector3();

        /// <summary>
        /// The constructor.
        /// </summary>
        public CreateBulletOffset(int _bulletID, float offset)
        {
            bulletID = _bulletID;
            this.offset = offset;
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        public override void start()
        {
            // Pushes the spawn point offset units ahead along the move direction, so with
            // direction 0 and offset 1 the bullet appears one unit to the right of cog.
            v.x = offset * cachedGameModel.moveDirection.cos();
            v.y = offset * cachedGameModel.moveDirection.sin();

            cachedGameModel.requestBullet(bulletID, cachedGameModel.cog + v,
                cachedGameModel.moveDirection);
            // 終了
            isFinished = true;
        }
    }


    /// <summary>
    /// 弾C
    /// </summary>
    public class CreateBulletOffsetX : Action
    {
        public int bulletID { get; set; }
        float offset { get; set; }
        Vector3 v = new Vector3();

        /// <summary>
        /// The constructor.
        /// </summary>
        public CreateBulletOffsetX(int _bulletID, float offset)
        {
            bulletID = _bulletID;
            this.offset = offset;
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        public override void start()
        {
            // Adding a quarter turn makes the offset sideways, so with direction 0 and offset 1
            // the bullet appears at cog plus (0, 1) but still flies along moveDirection.
            v.x = offset * (cachedGameModel.moveDirection + Mathf.PI / 2.0f).cos();
            v.y = offset * (cachedGameModel.moveDirection + Mathf.PI / 2.0f).sin();

            cachedGameModel.requestBullet(bulletID, cachedGameModel.cog + v,
                cachedGameModel.moveDirection);
            // 終了
            isFinished = true;
        }
    }

    /// <summary>
    /// 範囲外弾
    /// </summary>
    public class CreateBulletRangeStrike : Action
    {
        public int bulletID { get; set; }                    // 弾ＩＤ

        float timer { get; set; }
        int count { get; set; }
        /// <summary>
        /// Slot n holds the enemy chosen by shot n; three slots match the three shots fired before
        /// finishing.
        /// </summary>
        GameObject[] targetList { get; set; } = new GameObject[3];

        /// <summary>
        /// The constructor.
        /// </summary>
        public CreateBulletRangeStrike(int _bulletID, bool useMoveDirection = false)
        {
            bulletID = _bulletID;
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        public override void start()
        {
            base.start();
            // Starting at 0 makes the first update fire at once, because subtracting deltaTime
            // leaves timer at or below zero.
            timer = 0.0f;
            count = 0;
        }

        public override void update()
        {
            base.update();
            timer -= deltaTime;
            if (timer <= 0f)
            {
                var targetFirst = (GameObject)null;
                var targetSecond = (GameObject)null;
                var minDistanceFirst = float.MaxValue;
                var minDistanceSecond = float.MaxValue;
                var select = (GameObject)null;

                // A squared radius of 5 blocks, compared with squared distances.
                var range = 5f.block().sq();

                foreach (var it in EnemyManager.Instance.enemyWorks)
                {
                    if (it.isTrap || it.isPet)
                    {
                        continue;
                    }

                    var d = Vector3Extensions.lengthSq(it.position, cachedGameModel.position);
                    if (d > range)
                    {
                        continue;
                    }

                    // An enemy already hit by an earlier shot is kept only as a fallback
                    // candidate.
                    var isSecond = false;
                    for (int i = 0; i < count; i++)
                    {
                        if (targetList[i] == it.gameObject)
                        {
                            isSecond = true;
                        }
                    }

                    // Enemies A at squared distance 4 and B at 9: shot one picks A, shot two picks
                    // B because A is already listed, and shot three picks A again because both are
                    // listed and A is nearer.
                    if (!isSecond)
                    {
                        if (d < minDistanceFirst)
                        {
                            minDistanceFirst = d;
                            targetFirst = it.gameObject;
                        }
                    }
                    else
                    {
                        if (d < minDistanceSecond)
                        {
                            minDistanceSecond = d;
                            targetSecond = it.gameObject;
                        }
                    }
                    // A new target always wins over an earlier one, whatever their distances.
                    if (targetFirst != null)
                    {
                        select = targetFirst;
                    }
                    else if (targetSecond != null)
                    {
                        select = targetSecond;
                    }
                }
                // Stores null when nothing is in range; null never equals an enemy object, so it
                // does not affect later searches.
                targetList[count] = select;

                cachedGameModel.requestSE(2, 6);

                if (select != null)
                {
                    cachedGameModel.requestBullet(bulletID, select.transform.position, 0.0f);
                }
                else
                {
                    // 見つからなかったら、移動方向に出す。
                    var pos = cachedGameModel.cog + new Vector3(2.0f.block() * cachedGameModel.moveDirection.cos(),
                        2.0f.block() * cachedGameModel.moveDirection.sin(), 0.0f);
                    // With no enemy in range, the shot lands 2 blocks ahead of cog along the move
                    // direction.
                    cachedGameModel.requestBullet(bulletID, pos, 0.0f);
                }

                // Later shots wait until 14 deltaTime has been used up.
                timer = 14.0f;
                count++;
                if (count >= 3)
                {
                    isFinished = true;
                }
            }
        }
    }

    /// <summary>
    /// 弾Ａ
    /// </summary>
    public class CreateArrow : Action
    {
        float offset { get; set; }
        float directionOffset { get; set; }
        Action<app.bullet.BulletStraight> initializer { get; set; }

        Vector3 offsetVec;

        /// <summary>
        /// The constructor.
        /// </summary>
        public CreateArrow(float o = 0.0f, Action<app.bullet.BulletStraight> init = null, float directionOffset = 0f)
        {
            offset = o;
            initializer = init;
            this.directionOffset = directionOffset;
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public override void update()
        {
            base.update();
            // The arrow is made in update, not start, so spawning waits for the first update.
            var arrow = GameManager.Instance.createArrow();
            arrow.level = cachedGameModel.level;

            var dir = cachedGameModel.moveDirection + directionOffset;
            offsetVec.x = offset * dir.cos();
            offsetVec.y = offset * dir.sin();

            arrow.position = cachedGameModel.cog + offsetVec;
            arrow.rotationZ = dir;
            arrow.owner = cachedGameModel;
            isFinished = true;

            // Runs after all defaults are set, so the callback can override any of them; a null
            // callback is skipped.
            initializer?.Invoke(arrow);
        }
    }
    /// <summary>
    /// 弾Ａ
    /// </summary>
    public class BulletGeneratorRot : Action
    {
        public float startRad { get; set; } = (225f * Mathf.Deg2Rad);
        public float endRad { get; set; } = (315f * Mathf.Deg2Rad);
        /// <summary>
        /// With the defaults, ten bullets are spread from 225 to 315 degrees.
        /// </summary>
        public int div { get; set; } = 10;
        public float duration { get; set; } = 60f;
        public float delay { get; set; }
        public int se { get; set; } = -1;
        public Vector3 offset { get; set; }
        public int table { get; set; }

        float timer { get; set; }
        float divTime { get; set; }
        float nextTime { get; set; }
        int cnt { get; set; }
        float divRad { get; set; }
        float s { get; set; }
        float e { get; set; }
        float d { get; set; }

        ObjectPool pool { get; set; }

        public BulletGeneratorRot(ObjectPool p)
        {
            pool = p;
        }

        public override void start()
        {
            base.start();
            s = startRad.ciculerRad();
            e = endRad.ciculerRad();
            timer = 0f;

            // One gap fewer than bullets: with div 10 and duration 60, divTime is 60/9 (about
            // 6.67) and divRad is 90 degrees/9, that is 10 degrees; if e comes out below s, divRad
            // is negative and the spread runs the other way.
            if (div > 1)
            {
                var k = div - 1;
                divTime = duration / k;
                divRad = (e - s) / k;
            }
            else
            {
                // With one bullet or none, a zero step makes update's end check finish on the
                // first bullet, which is aimed at e.
                divTime = 0f;
                divRad = 0f;
            }
            // d marks when the spread ends: the delay plus the duration.
            d = duration;
            d += delay;
            nextTime = delay;
            cnt = 0;
        }

        public override void update()
        {
            base.update();
            // A loop, not an if, so a long frame can emit several bullets at once to catch up with
            // the schedule.
            while (timer >= nextTime)
            {
                nextTime += divTime;
                var b = pool.request<bullet.Bullet>(GameManager.objectPoolParent);
                b.owner = cachedGameModel;
                b.level = cachedGameModel.level;
                b.position = cachedGameModel.position + offset;
                b.rotation = Quaternion.identity;
                if (se >= 0)
                {
                    cachedGameModel.requestSE(table, se);
                }

                // The bullet fired at or after d is aimed exactly at e, which closes the spread;
                // with defaults, bullets 0 to 8 get 225 to 305 degrees and the tenth gets 315.
                if (timer >= d || divTime <= 0f)
                {
                    isFinished = true;
                    b.rotationZ = e;
                    return;
                }
                b.rotationZ = s + divRad * cnt++;
            }
            // timer advances after spawning, so with no delay the first bullet comes out on the
            // first update at timer 0.
            timer += deltaTime;
        }
    }
}

/*
 * Old-style bullet actions that work through owner: a sprite colour fade, sound and camera-shake
 * requests, a container that updates several actions in parallel, a collider request, a wait for
 * the animator's current state to finish, and a fall with bounces and shadow scaling. Each returns
 * Finish, Continue or Interruption from update. The one-shot requests finish on their first
 * update, and ActionContainer derives its result from its children's results.
 */
using UnityEngine;

namespace app.bullet.action
{
    /// <summary>
    /// 色を変える
    /// </summary>
    public class ColorAnimation : BulletActionOld
    {
        public Color sc { get; set; }
        public Color ec { get; set; }
        public float duration { get; set; } = 60f;
        private float timer { get; set; }

        public override void start()
        {
            base.start();

            timer = 0f;
        }

        public override Result update()
        {
            // The end check comes before the lerp, so the last frame sets ec exactly; the lerp
            // weight runs 0, then deltaTime/60 and so on, and the update after the timer reaches
            // 60 finishes.
            if (timer >= duration)
            {
                owner.cachedSprite.color = ec;
                return Result.Finish;
            }
            owner.cachedSprite.color = Color.Lerp(sc, ec, timer / duration);
            timer += deltaTime;
            return Result.Continue;
        }
    }
    public class RequestSE : BulletActionOld
    {
        public int table { get; set; }
        public int id { get; set; }
        public RequestSE(int t = 0, int i = 0)
        {
            table = t;
            id = i;
        }
        public override Result update()
        {
            owner.requestSE(table, id);
            return Result.Finish;
        }
    }
    public class RequestCommonSE : BulletActionOld
    {
        private app.manager.SEManager.SEType type { get; set; } = app.manager.SEManager.SEType.AttackSword;

        public RequestCommonSE(app.manager.SEManager.SEType t = app.manager.SEManager.SEType.AttackSword)
        {
            type = t;
        }
        public override Result update()
        {
            app.manager.SEManager.Instance.RequestSE(type);
            return Result.Finish;
        }
    }
    /// <summary>
    /// 画面を揺らす
    /// </summary>
    public class RequestCameraShake : BulletActionOld
    {
        public override Result update()
        {
            // Strength and duration are fixed, and this action takes no parameters.
            app.manager.GameManager.gameCamera.RequestCameraShake(2.5f, 0.2f);

            return Result.Finish;
        }
    }

    /// <summary>
    /// 複数アクション管理用
    /// </summary>
    public class ActionContainer : BulletActionOld
    {
        /// <summary>
        /// actions and flags are parallel lists that add keeps at the same length; flags[i] marks
        /// child i as done.
        /// </summary>
        private System.Collections.Generic.List<BulletActionOld> actions { get; set; } = new System.Collections.Generic.List<BulletActionOld>();
        private System.Collections.Generic.List<bool> flags { get; set; } = new System.Collections.Generic.List<bool>();

        public override void start()
        {
            base.start();

            // Every done flag is cleared, and the container's owner is handed to each child before
            // it starts, so the container's owner must be set first.
            int max = flags.Count;
            for (int i = 0; i < max; ++i)
            {
                flags[i] = false;
                actions[i].owner = owner;

                actions[i].start();
            }
        }

        public ActionContainer add(BulletActionOld action)
        {
            actions.Add(action);
            flags.Add(false);

            return this;
        }

        public override Result update()
        {
            int max = actions.Count;

            bool r = false;

            for (int i = 0; i < max; ++i)
            {
                if (!flags[i])
                {
                    Result isEnd = actions[i].update();

                    if (isEnd == Result.Interruption)
                    {
                        // An Interruption from any child returns at once, so the later children
                        // are not updated on that call.
                        return Result.Interruption;
                    }

                    if (isEnd == Result.Finish)
                    {
                        // A child marked always is never flagged done, so it is updated on every
                        // call, but its Finish does not keep the container running.
                        if (!actions[i].always) flags[i] = true;
                    }
                    else r = true;
                }
            }

            // The container continues while any child returned Continue; for example, Finish plus
            // Continue gives Continue, and two Finishes give Finish. With no children, it finishes
            // at once.
            if (r) return Result.Continue;

            return Result.Finish;
        }
    }


    /// <summary>
    /// 当たり判定をONに変更
    /// </summary>
    public class Collision : BulletActionOld
    {
        public int id { get; set; }

        public override Result update()
        {
            owner.requestCollider(id, null);

            return Result.Finish;
        }
    }

    /// <summary>
    /// スプライトアニメーションが終わるまで待機
    /// </summary>
    public class WaitAnimationFinish : BulletActionOld
    {
        public override Result update()
        {
            if (owner.cachedAnimator != null)
            {
                // The action finishes when layer 0's current state reaches normalized time 1;
                // without an animator it never finishes.
                if (owner.cachedAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f) return Result.Finish;
            }
            return Result.Continue;
        }
    }

    /// <summary>
    /// 自然落下、跳ね返り
    /// </summary>
    public class Drop : BulletActionOld
    {
        private float speedY { get; set; }

        public float targetY { get; set; } = -Extentions.block(5f);
        public float gravity { get; set; } = Extentions.block(0.01f);

        /// <summary>
        /// X方向ランダム値
        /// </summary>
        public float randomX { get; set; } = Extentions.block(10f);
        /// <summary>
        /// 跳ね返り
        /// </summary>
        public float boundRate { get; set; } = 0.2f;
        /// <summary>
        /// 跳ね返り回数
        /// </summary>
        public int boundCount { get; set; } = 3;
        /// <summary>
        /// 時間
        /// </summary>
        public float duration { get; set; } = 60f;
        /// <summary>
        /// 影のオフセット
        /// </summary>
        public float shadowOffsetY { get; set; } = -16;

        private float randomSpeedX { get; set; }
        private int count { get; set; }
        private float timer { get; set; }
        private float startY { get; set; }

        public override void start()
        {
            base.start();

            speedY = 0.0f;
            count = 0;
            timer = 0f;
            // startY anchors the shadow scale, which is 0 at the start height and 1 at targetY.
            startY = owner.position.y;

            randomSpeedX = Random.Range(-Extentions.block(0.05f), Extentions.block(0.05f));

            if (owner.shadow != null)
            {
                owner.shadow.setSize(0f);
            }
        }

        public override Result update()
        {
            Vector3 pos = owner.position;

            // Gravity and bouncing stop after boundCount floor hits; each hit clamps y to targetY
            // and reverses the speed scaled by boundRate, so -2 becomes 0.4 at a rate of 0.2.
            if (count < boundCount)
            {
                // 落下
                speedY -= gravity * deltaTime;
                pos.y += speedY * deltaTime;

                if (pos.y < targetY)
                {
                    pos.y = targetY;
                    speedY *= -boundRate;
                    count++;
                }
            }

            // 落下しきった寄り後時間計測開始
            if (count >= 1)
            {
                // The timer runs from the first floor hit, and the action ends after duration even
                // if bounces remain; the sideways slide slows linearly to zero over that time.
                timer += deltaTime;
                if (timer >= duration) return Result.Finish;

                float rate = timer / duration;

                // 落下中の滑る計算
                float sv = randomSpeedX * (1.0f - rate);
                pos.x += sv * deltaTime;

                // 見た目の回転
                owner.rotationZ -= sv * 0.1f * deltaTime;
            }

            owner.position = pos;

            // 影の制御
            if (owner.shadow != null)
            {
                // The shadow grows with the fraction of the fall covered and is placed at targetY
                // plus shadowOffsetY; pos is reused here after the bullet's position has already
                // been written.
                owner.shadow.setSize(((pos.y - startY) / (targetY - startY)).clamp(0.0f, 1.0f));
                pos.y = targetY + shadowOffsetY;
                owner.shadow.transform.position = pos;
            }

            return Result.Continue;
        }
    }
}

/*
 * Defines bullet behaviours in two styles: BulletAction subclasses of the game-model Action, which
 * cache the owning Bullet in start and signal completion through isFinished, and BulletActionOld
 * classes, which hold an explicit owner and return Continue, Finish or Interruption from update.
 * start runs before any update, and the new-style subclasses rely on base.start() having set
 * cachedBullet before they touch it. The derived classes request and release warnings, play
 * animations, wait, hide sprites, spawn effects, and make a hit bullet hop and spin until it falls
 * back below its start height.
 */
using UnityEngine;
using app.gamemodel.action;
using app.manager;

namespace app.bullet.action
{
    public class BulletAction : app.gamemodel.action.Action
    {
        protected Bullet cachedBullet { get; set; }

        public override void start()
        {
            base.start();

            // The as-cast yields null when the model is not a Bullet, so every subclass that
            // dereferences cachedBullet needs a Bullet owner.
            cachedBullet = cachedGameModel as Bullet;
        }
    }
    public class RequestWarning : BulletAction
    {
        public override void start()
        {
            base.start();

            cachedBullet.requestWarning(cachedBullet.targetPos);

            // The action finishes on its first start, but the warning stays up until end releases
            // it.
            isFinished = true;
        }

        public override void end()
        {
            cachedBullet.releaseWarning();
            base.end();
        }

    }
    public class BulletActionOld
    {
        public enum Result
        {
            Continue,
            Finish,
            Interruption,       // 終了処理も行わない
        }
        public Bullet owner { get; set; }
        public bool always { get; set; }

        /// <summary>
        /// owner is read on every access, so it must be assigned before start or update;
        /// ActionContainer assigns it to its children in its own start.
        /// </summary>
        protected float deltaTime => owner.deltaTime;
        public virtual void start() { }
        /// <summary>
        /// The default reports Finish, so actions that override only start, such as PlayAnimation,
        /// finish on their first update.
        /// </summary>
        public virtual Result update() { return Result.Finish; }
    }

    /// <summary>
    /// スプライトの影を消す
    /// </summary>
    public class ReleaseShadow : BulletActionOld
    {
        public override Result update()
        {
            owner.releaseShadow();

            return Result.Finish;
        }
    }

    /// <summary>
    /// アニメーション開始
    /// </summary>
    public class PlayAnimation : BulletActionOld
    {
        public int nameHash { get; set; }

        public override void start()
        {
            base.start();
            // Restarts the state at normalized time 0, and layer -1 lets the Animator choose the
            // layer; nothing happens when the owner has no animator.
            owner.cachedAnimator?.Play(nameHash, -1, 0.0f);
        }
    }
    /// <summary>
    /// 地面に跳ねて終了
    /// </summary>
    public class Blocked : BulletAction
    {
        private float speedY { get; set; }
        private float speedX { get; set; }
        private float pY { get; set; }
        private float gravity { get; set; } = Extentions.block(0.01f);
        private float angZ { get; set; }

        public override void start()
        {
            base.start();

            // The bullet is launched upward at a random speed between block(0.1) and block(0.2)
            // with a small random sideways drift, and gravity then pulls it back down.
            speedY = Random.Range(Extentions.block(0.1f), Extentions.block(0.2f));
            speedX = Random.Range(-Extentions.block(0.02f), +Extentions.block(0.02f));

            pY = cachedBullet.position.y;

            angZ = cachedBullet.transform.eulerAngles.z;
        }

        public override void update()
        {
            Vector3 pos = cachedBullet.position;
            pos.x += speedX * deltaTime;
            pos.y += speedY * deltaTime;

            speedY -= gravity * deltaTime;

            angZ += 10.0f * deltaTime;

            // The action ends once the bullet is falling and this step would take it below the
            // starting height; that step's position and rotation are not applied, so the bullet
            // stays where it was last drawn.
            if (speedY < 0.0f && pos.y < pY)
            {
                isFinished = true;
                return;
            }

            cachedBullet.position = pos;
            cachedBullet.rotation = Quaternion.Euler(0.0f, 0.0f, angZ);

            isFinished = false;
        }
    }
    /// <summary>
    /// 待ち
    /// </summary>
    public class Timer : BulletActionOld
    {
        private float timer { get; set; }
        public float maxTime { get; set; }

        public override void start()
        {
            base.start();

            timer = maxTime;
        }

        public override Result update()
        {
            // Counts down from maxTime; a maxTime of zero or less finishes on the first update.
            timer -= owner.deltaTime;

            if (timer <= 0.0f) return Result.Finish;

            return Result.Continue;
        }
    }
    /// <summary>
    /// スプライトを表示OFF
    /// </summary>
    public class HideSpriteOld : BulletActionOld
    {
        public override Result update()
        {
            owner.cachedSprite.enabled = false;
            return Result.Finish;
        }
    }
    public class Tween : BulletAction
    {
    }
    public class RequestEffect : BulletActionOld
    {
        public int id { get; set; }

        public override Result update()
        {
            owner.requestEffect(id, 0.0f);

            return Result.Finish;
        }
    }
    public class RequestAnimation : BulletActionOld
    {
        private SpriteAnimation cachedSprite { get; set; }

        public override void start()
        {
            base.start();

            // The component is looked up once and then reused on later starts.
            if (cachedSprite == null) cachedSprite = owner.GetComponent<SpriteAnimation>();

            cachedSprite.play();
        }
        public override Result update()
        {
            if (!cachedSprite.isPlay) return Result.Finish;

            return Result.Continue;
        }
    }
}

/*
 * Base class for projectiles. Start subscribes onAttackHit and onDamageHit to the collision
 * controller and then calls setupActions, which subclasses override to queue BulletActionOld steps
 * with addBulletAtion. On each frame Update either disposes a bullet flagged for removal, or
 * requests its colliders, optionally checks walls and advances the current action step. Hit
 * callbacks work out damage from baseAttack, weapon skills and the owner, and record status flags.
 * Within this class only initialize clears those flags, and subclasses read them to decide when to
 * kill. kill and Update call dispose() and destroy the GameObject only when it returns false.
 */
using System.Collections.Generic;
using app.bullet.action;
using UnityEngine;
using app.gamemodel;
using app.manager;

namespace app.bullet
{
    public class Bullet : GameModel
    {
        public enum EvadeType
        {
            None,
            Evade,
            Break,
        }


        protected enum BulletState
        {
            Loop,
        }

        [System.Flags]
        public enum BulletStatus
        {
            None = 0,
            DamageHit = 1 << 0,
            WallHit = 1 << 1,
        }

        public EvadeType evade { get; protected set; } = EvadeType.None;

        private List<BulletActionOld> actions { get; set; } = new List<BulletActionOld>();

        private float _rotationZ { get; set; }
        /// <summary>
        /// Setting rotationZ also rotates the transform about Z; the value goes through deg()
        /// before reaching Quaternion.Euler.
        /// </summary>
        public float rotationZ
        {
            get => _rotationZ;
            set
            {
                _rotationZ = value;
                transform.rotation = Quaternion.Euler(0, 0, value.deg());
            }
        }
        /// <summary>
        /// Index of the running action step; startAction makes that step's start() run once before
        /// its first update.
        /// </summary>
        private int actionIndex { get; set; }
        public float elementDamageRate { get; set; } = 1f;
        protected bool destroyOnAttackHit { get; set; } = false;
        /// <summary>
        /// Set on an attack hit when destroyOnAttackHit is true; the next Update disposes the
        /// bullet instead of running it.
        /// </summary>
        private bool isDestracted { get; set; }
        private bool startAction = true;
        protected bool checkWallHit { get; set; } = false;
        public float baseAttack { get; set; } = 1f;
        public WeaponData weapon { get; set; }
        private BulletWarning warning { get; set; }
        public float freeParam0 { get; set; }

        public void requestWarning(Vector3 pos)
        {
            // Any earlier warning is released first, so a bullet holds at most one.
            releaseWarning();
            warning = GameManager.Instance.setWarning(pos);
        }

        public void releaseWarning()
        {
            if (warning != null)
            {
                warning.dispose();
                warning = null;
            }
        }

        private BulletStatus bulletStatus { get; set; } = BulletStatus.None;
        public void addBulletStatus(BulletStatus status)
        {
            // OR only adds bits, so a flag stays set until initialize resets the whole set.
            bulletStatus |= status;
        }
        public bool isBulletStatus(BulletStatus status)
        {
            // True when any of the given bits is set, so a combined argument works as an "either"
            // test.
            return (bulletStatus & status) != 0;
        }

        public bool isPenetrate => (skill & WeaponData.Skills.Penetrate) != 0;
        public bool randomCurve => (skill & WeaponData.Skills.Curve) != 0;
        public bool large => (skill & WeaponData.Skills.Wide) != 0;
        public bool knockBack => (skill & WeaponData.Skills.Knockback) != 0;

        public WeaponData.Skills skill { get; set; } = WeaponData.Skills.None;

        /// <summary>
        /// Enemy bullets deal table.getEnemyAttack(level) × BaseDamage × baseAttack. Other bullets
        /// deal baseAttack × BaseDamage raised by max(1), so 0.5 × 1 gives 1.
        /// </summary>
        protected virtual void onAttackHit(CollisionContoller.DamageData damage, CollisionData collision, GameModel model)
        {
            if (knockBack)
            {
                // Knockback is scaled before the damage value is set, so it does not depend on the
                // damage.
                damage.knockBack *= 1.5f;
            }

            if (this.category == Category.Enemy)
            {
                damage.damage = table.getEnemyAttack(level) * collision.BaseDamage * baseAttack;
            }
            else
            {
                damage.damage = (baseAttack * collision.BaseDamage).max(1);

                if (weapon != null)
                {
                    // The Bomb skill hides the normal hit effect and has a Player owner spawn its
                    // bullet 0 at the hit point.
                    if ( weapon.hasSkill(WeaponData.Skills.Bomb))
                    {
                        damage.addFlag(CollisionContoller.DamageData.DamageFlag.NoHitEffect);
                        var p = owner as Player;
                        if (p != null)
                        {
                            p.requestBullet(0, damage.damagePosition, 0.0f);
                        }
                    }
                        
                    // Absorb passes the final damage to the owner, which must be a Player here.
                    if ( weapon.hasSkill(WeaponData.Skills.Absorb))
                    {
                        (owner as Player).requestAbsorb(damage.damage);
                    }
                }
            }

            if (destroyOnAttackHit)
            {
                // Removal is put off until the next Update rather than done during the collision
                // callback.
                isDestracted = true;
            }
        }

        private float getElementDamage(float damage)
        {
            return damage * elementDamageRate;
        }

        /// <summary>
        /// Only one element applies, checked in the order Fire, Ice, Thunder. Each deals 20 ×
        /// elementDamageRate, so a rate of 1.5 gives 30. Steal is separate: each call has a 20%
        /// chance to drop one bronze coin at the hit point.
        /// </summary>
        protected void applySkill(CollisionContoller.DamageData damage)
        {
            if ((skill & WeaponData.Skills.Fire) != 0)
            {
                damage.element = Character.BadStatus.Fire;
                damage.elementDmg = getElementDamage(20f);
                damage.hitEffect = CollisionData.HitEffectType.Fire;
            }
            else if ((skill & WeaponData.Skills.Ice) != 0)
            {
                damage.element = Character.BadStatus.Ice;
                damage.elementDmg = getElementDamage(20f);
                damage.hitEffect = CollisionData.HitEffectType.Ice;
            }
            else if ((skill & WeaponData.Skills.Thunder) != 0)
            {
                damage.element = Character.BadStatus.Thunder;
                damage.elementDmg = getElementDamage(20f);
                damage.hitEffect = CollisionData.HitEffectType.Thunder;
            }
            if ((skill & WeaponData.Skills.Steal) != 0 && AppRandom.check(AppRandom.freeRandom, 0.2f))
            {
                GameManager.Instance.createCoin(damage.damagePosition, Coin.CoinType.Bronze,1, DropItem.PickupMode.None);
            }
        }

        protected void chargeMP(CollisionData collision)
        {
            // MP is charged only when the owner is in the Player category and is actually a
            // Player.
            if (owner != null && owner.category == Category.Player)
            {
                var p = owner as Player;
                if (p != null)
                {
                    p.chargeMP(collision.MPCharge);
                }
            }
        }

        /// <summary>
        /// Runs when this bullet itself is struck. It flashes red, shows the damage effect,
        /// suppresses the usual effect with NoEffect and records DamageHit for subclasses.
        /// </summary>
        protected virtual void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            setColor(10f, Color.red);
            setDamageEffect(data);
            data.addFlag(CollisionContoller.DamageData.DamageFlag.NoEffect);
            addBulletStatus(BulletStatus.DamageHit);
        }

        /// <summary>
        /// Resets the state of each shot. Clearing weapon and skill keeps an earlier shot's skills
        /// from carrying over, and clearWorks drops collider requests still pending.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            actionIndex = 0;
            isDestracted = false;
            weapon = null;

            if (cachedSprite != null)
            {
                cachedSprite.enabled = true;
            }

            position = Vector3.zero;
            rotation = Quaternion.identity;
            rotationZ = 0f;
            startAction = true;
            bulletStatus = BulletStatus.None;
            baseAttack = 1f;
            elementDamageRate = 1f;
            skill = WeaponData.Skills.None;
            cachedCollisionController.clearWorks();
        }


        protected override void Start()
        {
            base.Start();

            cachedCollisionController.onAttackHit += onAttackHit;
            cachedCollisionController.onDamageHit += onDamageHit;
            // setupActions runs after the subscriptions, once per object, so the action list is
            // built only once.
            setupActions();
        }

        protected virtual void setupActions()
        {

        }

        protected T getAction<T>(int index) where T : BulletActionOld
        {
            // A wrong T throws InvalidCastException from the cast.
            return (T)actions[index];
        }

        protected void addBulletAtion(BulletActionOld bullet)
        {
            // Null actions are ignored. Setting owner lets the action reach this bullet.
            if (bullet == null)
            {
                return;
            }
            actions.Add(bullet);
            bullet.owner = this;
        }

        public void kill()
        {
            // The warning is released before disposal so its marker does not outlive the bullet.
            releaseWarning();
            if (!dispose())
            {
                Destroy(gameObject);
            }
        }

        public void updateWallHit()
        {
            var bulletEraser = GameManager.Instance.bulletEraser;
            if (bulletEraser != null)
            {
                // A bullet within the bullet eraser's radius counts as a wall hit, and the terrain
                // test is skipped; squared distances are compared to avoid a square root.
                if (bulletEraser.transform.position.lengthXYSq(position) <= bulletEraser.radiusSQ)
                {
                    addBulletStatus(BulletStatus.WallHit);
                    return;
                }
            }

            //壁に当たったかの判定
            var generator = GameManager.Instance.stagegenerator;
            if (generator == null)
            {
                return;
            }
            if (generator.isWall(position))
            {
                addBulletStatus(BulletStatus.WallHit);
            }
        }
        protected override void start()
        {
            base.start();

            // The Wide skill scales the bullet by 1.5; otherwise the scale is reset so one from an
            // earlier shot does not remain.
            if (large)
            {
                transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            }
            else
            {
                transform.localScale = Vector3.one;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Update()
        {
            //dispose
            if (isDestracted)
            {
                // A flagged bullet does nothing else this frame.
                if (!dispose())
                {
                    Destroy(gameObject);
                }
                return;
            }
            base.Update();

            if (cachedCollisionController != null)
            {
                // A negative collider id means none; valid ones are requested again every frame.
                if (DamageColliderID >= 0)
                {
                    cachedCollisionController.requestCollider(DamageColliderID, null);
                }
                if (colliderID >= 0)
                {
                    cachedCollisionController.requestCollider(colliderID, null);
                }
            }

            if (checkWallHit)
            {
                updateWallHit();
            }

            //廻す
            if (actionIndex < actions.Count)
            {
                if (startAction)
                {
                    actions[actionIndex].start();
                    startAction = false;
                }

                var result = actions[actionIndex].update();

                if (result == BulletActionOld.Result.Interruption)
                {
                    return;
                }
                else if (result == BulletActionOld.Result.Finish)
                {
                    ++actionIndex;
                    startAction = true;
                }
            }
        }
    }

}

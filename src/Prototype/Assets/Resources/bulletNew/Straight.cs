/*
 * Configures a general bullet from the Resource asset. Awake builds only the states that the
 * resource flags call for, and the hit, guard and wall handlers choose among them. A normal flight
 * ends in onFinished, which fades out through Erase when StopParticle is set and kills outright
 * otherwise. With Const set, a hit or a wall hit parks the bullet in a timed Const state instead.
 * A hit on a model also makes LateUpdate carry the bullet along with that model's cog.
 */
using app.gamemodel;
using app.manager;
using app.gamemodel.action;
using static EasingLerps;
using UnityEngine;

namespace app.bullet
{
    public class BulletStraight : Bullet
    {
        public enum BAState
        {
            Loop,
            LoopCurve,
            Parry,
            Erase,
            Const,
            Idle,
        }

        [SerializeField]
        private BulletStraightParameterResource Resource;

        /// <summary>
        /// The model hit by a Const bullet. LateUpdate follows it only while isConstModel is true.
        /// </summary>
        private GameModel constTarget
        {
            get;
            set;
        }

        /// <summary>
        /// True when Const was entered from a hit on a model. False when it was entered from a wall
        /// hit, in which case the bullet stays where it stopped.
        /// </summary>
        private bool isConstModel
        {
            get;
            set;
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            createStateHash<BAState>(ref stateHashes, -1);
            
            evade = Resource.Evade;

            #region ブロックチェックあり
            // Only this branch adds wallhit to the flight states. Otherwise the two branches build
            // the same Straight and Curve flights, and start chooses between them through
            // randomCurve.
            if (Resource.CheckWallHit)
            {
                checkWallHit = true;
                
                var createSequence = createState((int)BAState.Loop).add(new action.Straight
                {
                    distance = Resource.Distance.block(),
                    speed = Resource.Speed.block()
                });

                createSequence.add(new RequestCollision(Resource.Collision){always = true}).addThinkEvent(wallhit).addThinkFinishedEvent(() => onFinished());

                var one = createState((int) BAState.LoopCurve).add(new action.Curve
                {
                    distance = Resource.Distance.block(),
                    speed = Resource.Speed.block()
                });
                one.add(new RequestCollision(Resource.Collision){always = true}).addThinkEvent(wallhit).addThinkFinishedEvent(()=>onFinished());
            }
            #endregion
            #region ブロックチェックなし
            else
            {
                
                var createSequence = createState((int)BAState.Loop).add(new action.Straight
                {
                    distance = Resource.Distance.block(),
                    speed = Resource.Speed.block()
                });
                createSequence.add(new RequestCollision(Resource.Collision){always = true}).addThinkFinishedEvent(()=>onFinished());

                var one = createState((int) BAState.LoopCurve).add(new action.Curve
                {
                    distance = Resource.Distance.block(),
                    speed = Resource.Speed.block()
                });
                one.add(new RequestCollision(Resource.Collision){always = true}).addThinkFinishedEvent(()=>onFinished());
            }
            #endregion

            // Parry is what onGuard switches to for reflectable bullets; the bullet dies once
            // Blocked finishes.
            createState((int)BAState.Parry)
                .add(new action.Blocked())
                .addThinkFinishedEvent(()=>
            {
                kill();
            });
            
            // The Const and Erase states exist only under their flags. wallhit, onAttackHit,
            // onFinished and LateUpdate test the same flags before using them.
            if (Resource.Const)
            {
                createState((int)BAState.Const).add(new Timer(1.5f*60)).addThinkFinishedEvent(() =>
                {
                    kill();
                });
            }
            
            if(Resource.StopParticle)
            {
                createState((int)BAState.Erase)
                    .add(new Sequence()
                        .add(new HideSprite(true),false)
                        .add(new StopEffect(0),false)
                        .add(new Timer(60),false))
                    .addThinkFinishedEvent(()=>
                {
                    kill();
                });
            }

            // Subscribed once in Awake. These handlers decide between Parry and kill depending on
            // whether the hit was guarded.
            cachedCollisionController.onGuard += onGuard;
            cachedCollisionController.onNoGuard += onNoGuard;

            if (Resource.CheckTerrainHit)
            {
                checkWallHit = true;
            }
        }

        /// <summary>
        /// Runs on every think tick of a flight state but acts only once the WallHit status is
        /// raised.
        /// </summary>
        private void wallhit()
        {
            if (isBulletStatus(BulletStatus.WallHit))
            {
                if (Resource.Const)
                {
                    setState(BAState.Const);
                    isConstModel = false;
                }
                else
                {
                    onFinished();
                }
            }
        }

        private void onFinished()
        {
            if(Resource.StopParticle)
            {
                // Erase hides the sprite and stops effect 0 before the kill, which gives its
                // particles 60 to fade instead of vanishing at once.
                setState((int)BAState.Erase,false);
            }
            else
            {
                kill();
            }
        }

        public override void initialize()
        {
            base.initialize();
            // initialize clears isSkill, so a caller that wants skill behaviour must set it
            // afterwards.
            isSkill = false;
        }

        protected override void start()
        {
            base.start();

            if (randomCurve)
            {
                setState(BAState.LoopCurve, true);
            }
            else
            {
                setState(BAState.Loop, true);
            }
        }

        private void onGuard()
        {
            // Reflectable takes priority over the other flags: a guarded reflectable bullet goes
            // to Parry even when it penetrates or is Const.
            if (Resource.Reflectable)
            {
                setState((int)BAState.Parry, false);
            }
            else if(!Resource.Penetrate && !Resource.Const && !isPenetrate) 
            {
                kill();
            }
        }

        private void onNoGuard()
        {
            if (!Resource.Penetrate && !this.isPenetrate && !Resource.Const && !this.isPenetrate)
            {
                kill();
            }
        }
        
        protected override void onAttackHit(CollisionContoller.DamageData damage, CollisionData collision, GameModel model)
        {
            #region 基本処理
            base.onAttackHit(damage, collision, model);
            // applySkill sees the damage before the skill halving below, and MP is charged only by
            // non-skill bullets.
            applySkill(damage);

            if (!isSkill)
            {
                chargeMP(collision);
            }
            #endregion

            #region ペネトレーションがfalseだったら、ガードされるか、当たったら消滅
            if (!Resource.Penetrate && !isPenetrate)
            {
                // A non-penetrating bullet marks its damage Once. With Const it also latches onto
                // the hit model, tilts rotationZ by a random amount between -0.3 and 0.3, and
                // enters Const.
                damage.addFlag(CollisionContoller.DamageData.DamageFlag.Once);
                
                if (Resource.Const)
                {
                    constTarget = damage.damageObject;
                    rotationZ += AppRandom.range(AppRandom.freeRandom, -0.3f, 0.3f);
                    setState(BAState.Const);
                    isConstModel = true;
                }
            }
            #endregion
            
            #region スキルの場合は、ダメージ半減
            if(isSkill)
            {
                // For example, a damage of 40 becomes 20.
                damage.damage *= 0.5f;
            }
            #endregion
        }
        
        protected override void LateUpdate()
        {
            base.LateUpdate();
            // Follows the latched target every frame and kills the bullet once the target
            // reference is null.
            if(Resource.Const && isState(BAState.Const) && isConstModel)
            {
                if(constTarget==null)
                {
                    kill();
                }
                else
                {
                    this.transform.position = constTarget.cog;
                }
            }
        }

        public bool isSkill
        {
            get;
            set;
        }
        
        /// <summary>
        /// Shared by every BulletStraight instance; createStateHash fills it through ref.
        /// </summary>
        private static int[] stateHashes;
    }
}

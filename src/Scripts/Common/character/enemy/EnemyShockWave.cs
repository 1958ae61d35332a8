/*
 * An enemy whose behaviour is a list of states built in Awake. It waits until it has found the
 * player and chases while the player is out of range; otherwise, once its attack timer runs out,
 * it winds up and fires four pooled shock-wave bullets, switching each time between an
 * axis-aligned cross and a diagonal cross. Death passes through DieStart, Die and DieEnd: the
 * sprite is tinted red, then hidden, and items drop outside tutorials and the arena. Hits taken
 * during DieStart or Die set a knockback that fades out in Update. The bullet pool is created in
 * Start, so the attack states need Start to have run.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using static EasingLerps;
using UnityEngine;
using app.bullet;
using app.character.action;
using app.enemy.action;
using app.gamemodel.action;
using app.manager;
using static Extentions;
using Chase = app.enemy.action.Chase;

namespace app
{
    public class EnemyShockWave : Enemy
    {
        /// <summary>
        /// Each value is cast to int to serve as a state id for createState, and is passed to
        /// setState and isState.
        /// </summary>
        enum ESState
        {
            Wait,
            Damage,
            AttackWait,
            AttackA,
            AttackB,
            Run,
            DieStart,
            Die,
            DieEnd,
        }

        [SerializeField]
        private Bullet ShockWavePrefab;
        /// <summary>
        /// This stays unset until Start, so initializeBullet only works after Start.
        /// </summary>
        private ObjectPool bulletPool { get; set; }
        private Vector3  dir;
        /// <summary>
        /// Set to KnockBackTime by a hit while dying, then counted down in Update. Knockback
        /// movement happens only while it is above zero.
        /// </summary>
        private float    knockBackTimer { get; set; }
        /// <summary>
        /// Its parity chooses the bullet pattern in setAttack, and the random start varies which
        /// pattern comes first.
        /// </summary>
        private int      attackIndex { get; set; }
        
        /// <summary>
        /// One duration shared by the Damage timer, the death waits, the red tint tween and the
        /// fade of the knockback.
        /// </summary>
        const float KnockBackTime = 60.0f;
        
        protected override void Awake()
        {
            base.Awake();
            attackIndex = AppRandom.range(AppRandom.freeRandom,0,2);

            // The DieEnd state finishes death itself by calling dieEnd.
            autoDieDisabled = true;
            this.createStateList<ESState>();
            
            // 待機
            createState((int)ESState.Wait).
                add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true }).
                addThinkEvent(updateWait);

            // ダメージ
            createState((int)ESState.Damage).
                add(new PlayAnimation(AnimationHashes.Damage)).
                add(new Timer(KnockBackTime)).
                add(new ApplyKnockBack()).
                addThinkFinishedEvent(()=>setState(ESState.Wait));
            
            // 攻撃待ち
            createState((int)ESState.AttackWait).
                add(new PlayAnimation(MultiAnimationHashes.AttackWaitS)).
                addSetupEvent(() => targetPos = getTargetPosition()).
                add(new Timer(24f)).
                addSetupEvent(setAttackDirection).
                add(new AddTempStatus(CharacterTempStatus.AttackStart | CharacterTempStatus.NoKnockBack)).
                addThinkFinishedEvent(setAttack);

            // 攻撃Ａ
            createState((int)ESState.AttackA).
                add(new PlayAnimation(AnimationHashes.Attack)).
                add(createBulletA).
                add(new RequestCommonSEOld(Character_Common.Attack_Miss)).
                wait(100f).
                add(new AddTempStatus(CharacterTempStatus.Attack | CharacterTempStatus.NoKnockBack)).
                addThinkFinishedEvent(()=>
                {
                    setState(ESState.Wait);
                    attackTimer = 0;
                });
            
            // 攻撃Ｂ
            createState((int)ESState.AttackB).
                add(new PlayAnimation(AnimationHashes.Attack)).
                add(createBulletB).
                add(new RequestCommonSEOld(Character_Common.Attack_Miss)).
                wait(100f).
                add(new AddTempStatus(CharacterTempStatus.Attack | CharacterTempStatus.NoKnockBack)).
                addThinkFinishedEvent(()=>
                {
                    setState(ESState.Wait);
                    attackTimer = 0;
                });
			
            // 歩く
            createState((int)ESState.Run)
                .add(new Chase( (AnimationHashes.Wait,AnimationHashes.Wait,AnimationHashes.Wait),param.ChaseRange.block() ) {  })
                .addSetupEvent(() => targetPos = getTargetPosition())
                .addThinkEvent(updateRun)
                .addThinkFinishedEvent(gotoWait);

            // 死亡開始
            createState((int)ESState.DieStart).
                add(new PlayAnimation(AnimationHashes.Die)).
                wait(KnockBackTime).
                addThinkFinishedEvent(()=>setState(ESState.Die));

            // 死亡
            var tweenColor = cachedSprite.DOColor( Color.red, KnockBackTime );
            // The red tint tween is created once in Awake, and only this state's TweenAction uses
            // it.
            createState((int)ESState.Die).
                add(new RequestCommonSEOld(Character_Common.Enemy_Dead2)).
                add(new TweenAction(tweenColor)).
                addThinkFinishedEvent(()=>setState(ESState.DieEnd));

            // 死亡
            createState((int)ESState.DieEnd).
                add( new HideSprite( true ) ). 
                add( new RequestCommonSEOld(Character_Common.Enemy_Dead1) ).
                wait( KnockBackTime ).	//なんかいい感じに消す。
                add( new RequestEffect(0) ). 
                add( new RequestCollision(2) ). 
                addThinkFinishedEvent(dieEnd)
                ;
        }

        void setAttack()
        {
            // Post-increment, so the test reads the old value. Starting at 0, the attacks go A
            // (index becomes 1), then B (becomes 2), then A again.
            if (attackIndex++ % 2 == 0)
            {
                setState(ESState.AttackA);
            }
            else
            {
                setState(ESState.AttackB);
            }
        }
        void dieEnd()
        {
	        //死亡状態に設定
	        addStatus( CharacterStatus.DieEnd );

	        // Item drops are skipped in tutorials and in arena mode, but DieEnd is still set in
	        // both.
	        if(!Singleton<SystemManager>.Instance.isTutorial)
	        {
		        if( Singleton<GameManager>.Instance.Mode != GameManager.GameMode.Arena )
		        { 
			        onItemDrop();
		        }
	        }
        }
        protected override void onDamageHit( CollisionContoller.DamageData data, GameModel owner, int partsID )
        {
            // Once dead, hits never reach the base handler. Only DieStart and Die turn a hit into
            // knockback and a sound; in DieEnd the hit is ignored.
            if( isDead )
            {
                if ( isState(ESState.DieStart) || isState(ESState.Die))
                {
                    knockBackTimer = KnockBackTime;
                    // The cosine and sine of the hit's direction angle make dir a unit vector.
                    // Update scales it by the knockback speed.
                    dir.x = data.damageDirection.cos();
                    dir.y = data.damageDirection.sin();
                    
                    requestSE(Character_Enemy.Hit_Magic);
                }
                return;
            }

            base.onDamageHit( data, owner, partsID );
        }
        protected override void onDie( GameModel owner )
        {
            base.onDie( owner );

            // The base death handling runs first, and then the DieStart state begins the death
            // chain.
            setState(ESState.DieStart);
        }

        void gotoWait()
        {
            setState(ESState.Wait);
        }
        void updateWait()
        {
            // Until the player is found, attackTimer does not advance.
            if( !isFind )
            {
                return;
            }
            attackTimer += deltaTime;
            
            // The extra 0.5 adds a margin over the Chase range. With ChaseRange 1.5, Run starts
            // only at 2.0 or more, so the enemy does not flip between Wait and Run at the edge.
            if( getPlayerDistance() >= ( param.ChaseRange + 0.5f ).block() )
            {
                setState(ESState.Run);
                return;
            }
            else if( attackTimer >= param.AttackTiming )
            {
                // An attack comes only when the player is in range and the timer has reached
                // AttackTiming. The attack states reset the timer to 0 when they finish.
                setState(ESState.AttackWait);
            }
        }
        void updateRun()
        {
            if( !isFind )
            {
                setState(State.Wait);
                return;
            }
            targetPos = getTargetPosition();
            // The timer keeps running while chasing, so an attack can follow soon after the enemy
            // reaches range.
            attackTimer += deltaTime;
        }

        void createBulletA()
        {
            // Four bullets at 0, 90, -90 and 180 degrees. createBulletB uses the same cross turned
            // by 45 degrees.
            initializeBullet( 0.0f );
            initializeBullet( 90.0f.deg2rad() );
            initializeBullet( -90.0f.deg2rad() );
            initializeBullet( 180.0f.deg2rad() );
        }
        
        void createBulletB()
        {
            initializeBullet( 45.0f.deg2rad() );
            initializeBullet( 135.0f.deg2rad() );
            initializeBullet( -45.0f.deg2rad() );
            initializeBullet( 225.0f.deg2rad() );
        }
        
        void initializeBullet( float z )
        {
            var bullet = bulletPool.request<Bullet>( GameManager.temp );
            bullet.level = level;
            bullet.owner = this;
            // The angle is in radians and is used for both the sprite rotation and the travel
            // direction, so each wave faces the way it moves.
            bullet.rotationZ = bullet.moveDirection = z;
            bullet.position = cog;
        }

        protected override void Start()
        {
            base.Start();

            // Created here rather than in Awake, where the states that use it are built.
            bulletPool = new ObjectPool( ShockWavePrefab, GameManager.temp );
        }

        protected override void Update()
        {
            base.Update();

            if( isState(ESState.DieStart) || isState(ESState.Die) )
            {
                // A damage collider is requested every frame while dying, so that hits keep
                // reaching onDamageHit and can trigger knockback.
                cachedCollisionController.requestCollider( DamageColliderID );
            }
            if( knockBackTimer > 0.0f )
            {
                // The ratio starts at 1 on the hit (timer 60 of 60) and falls toward 0 as the
                // timer runs down. After easing, it scales PetChaseRange to give this frame's
                // speed.
                var spd = PetChaseRange * (knockBackTimer/KnockBackTime).easing(EasingInOutType.EaseIn);
                move(dir.x * spd, dir.y * spd);
                // The timer may end below zero. The check above then stops all movement.
                knockBackTimer -= deltaTime;
            }
        }
    }
}

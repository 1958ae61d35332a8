/*
 * Controls a dragon head that slides in from the side, breathes one flame burst at each of nine
 * set heights, then slides out and hands over to the main Dragon. setup puts it at x -400 and
 * enters Appear. When Appear or an Attack finishes, setupAttack takes the next height from
 * attackPattern, or switches to Disappear once the heights run out. Hits on the head are passed to
 * Dragon with the NoDie flag.
 */
using app.bullet;
using app.gamemodel.action;
using UnityEngine;
using DG.Tweening;

namespace app
{
    public class EnemyDragonHeadSide : Enemy
    {
        private static readonly int RoarHStart = Animator.StringToHash("RoarHStart");
        private static readonly int RoarHEnd = Animator.StringToHash("RoarHEnd");
        [SerializeField]
        Bullet      FlamePrefab;
        [SerializeField]
        EnemyDragon Dragon;

        /// <summary>
        /// Index of the next attackPattern entry; setup resets it to 0.
        /// </summary>
        int index { get; set; }

        float[]     attackPattern { get; set; }

        private enum DHState
        {
            Appear,
            Damage,
            Attack,
            Disappear,
        }

        private ObjectPool flamePool { get; set; }
        
        protected override void Awake()
        {
            base.Awake();

            flamePool = new ObjectPool((PooledObject)FlamePrefab ,app.manager.GameManager.temp );

            createStateList<DHState>();

            var tween0 = transform.DOMoveX(-200.0f, 80.0f);
            createState(DHState.Appear).add(new TweenAction(tween0)).addThinkFinishedEvent(setupAttack);
            var tween1 = transform.DOMoveX(-220.0f, 4.0f);
            var tween2 = transform.DOMoveX(-200.0f, 10.0f);
            // Attack sequence: MovePositionY, pull back to x -220, spawn a flame, play the sound,
            // then push forward to -200.
            var sequence0 = new app.gamemodel.action.Sequence().add(new app.dragon.action.MovePositionY())
                                          .add(new TweenAction(tween1))
                                          .add(new EventTrigger(createBullet))
                                          .add(new RequestSE(0,3,-1f),true)
                                          .add(new TweenAction(tween2));
            createState(DHState.Attack).add( new PlayAnimation(RoarHStart) )
                                                 .add(sequence0)
                                                 .addThinkFinishedEvent(setupAttack);
            var tween3 = transform.DOMoveX(-400.0f, 160.0f);
            createState(DHState.Disappear).add(new PlayAnimation(RoarHEnd) )
                                                 .add(new TweenAction(tween3))
                                                 .addThinkFinishedEvent(finish);
            // Nine heights, so a full run is nine attacks; e.g. index 0 sets targetPos y to -20
            // and index 8 sets it to -90.
            attackPattern = new float[]{ -20,-30,-10,-40,-50,-20,-30,-60,-90 };
        }

        void finish()
        {
            // Dragon is activated and set up before this head deactivates itself.
            Dragon.gameObject.SetActive(true);
            Dragon.setup();
            this.gameObject.SetActive(false);
        }
        
        void createBullet()
        {
            var bullet = flamePool.request<Bullet>( app.manager.GameManager.temp );
            bullet.owner = this;
            var _v   = position;
                _v.y -= 20;
                // The flame starts 20 right of and 20 below the head, with direction and rotation
                // 0.
                _v.x += 20;
            bullet.position        = _v;
            bullet.moveDirection
                                   = bullet.rotationZ = 0;
        }
        
        void setupAttack()
        {
            // After the ninth attack index equals 9, the array length, so the head leaves instead
            // of attacking.
            if( index >= attackPattern.Length )
            {
                setState(DHState.Disappear);
                return;
            }
            setState(DHState.Attack,true);
            var pos = new Vector3( 0, attackPattern[index++], 0 );
            targetPos          = pos;
        }

        protected override void onDamageHit( CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            // NoDie is added before forwarding so this hit cannot kill the head.
            data.addFlag(CollisionContoller.DamageData.DamageFlag.NoDie);
            Dragon.notifyDamageHit(data,owner,partsID);
        }

        /// <summary>
        /// Overridden empty, so the base reaction to damage does not run for the head.
        /// </summary>
        protected override void setDamageState()
        {
        }

        public void setup()
        {
            setState(DHState.Appear);

            position = new Vector3( -400,0,0 ); 
            this.index = 0;
        }
        
    }
}

/*
 * Drives a boss hand that rises, slams onto the stage and throws three smash bullets, then stays
 * in place until told to leave. setup places it below the screen at y -80 and enters Start. Start
 * and Finish are action chains built once in Awake, with tweens, sorting-layer switches and events
 * fired in order. Update watches the smash bullets the hand has spawned and kills any that reach a
 * grid-collider tile. finish is the outside call that moves it to the exit chain, which ends by
 * deactivating the GameObject.
 */
using System.Collections.Generic;
using app.bullet;
using DG.Tweening;
using UnityEngine;

namespace app
{
    public class EnemyDragonHand : Enemy
    {
        private enum DHState
        {
            Start,
            Damage,
            Finish,
        }

        [SerializeField]
        SpriteRenderer UpperSprite;
        [SerializeField]
        Bullet        SmashBullet;

        /// <summary>
        /// Every smash bullet spawned by createSmash is added here so Update can test it against
        /// terrain; the initial capacity of 3 matches one volley.
        /// </summary>
        List<Bullet> created { get; set; } = new List<Bullet>(3);

        public ObjectPool smashPool { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();

            // Smash bullets come from a pool seeded with the SmashBullet prefab and parented under
            // GameManager.temp, so repeated slams reuse instances.
            smashPool = new ObjectPool( (PooledObject)SmashBullet , app.manager.GameManager.temp );

            createStateList<DHState>();
            
            var tweener0 = transform.DOMoveY(20, 20.0f);
            var tweener1 = transform.DOMoveY(-46.0f, 10.0f);
            // Start chain: rise to y 20, move the upper sprite in among characters, slam down to y
            // -46, shake the camera, play the sound, then spawn the smashes.
            var seq0     = new gamemodel.action.Sequence().add(new gamemodel.action.TweenAction(tweener0))
                                                          .add(new gamemodel.action.EventTrigger(setCharacterPriority))
                                                          .add(new gamemodel.action.TweenAction(tweener1))
                                                          .add(new gamemodel.action.RequestCameraShake(2.5f,.2f))
                                                          .add(new gamemodel.action.RequestSE(0,1,-1),true)
                                                          .add(new gamemodel.action.EventTrigger(createSmash));
            
            // Endless after the slam keeps the hand in Start until finish() switches state.
            createState(DHState.Start).add(seq0).add(new gamemodel.action.Endless());

            var tweener2 = transform.DOMoveY(20, 20.0f);
            var tweener3 = transform.DOMoveY(-80.0f, 20.0f);
            // Finish chain: hold on Timer 60, rise again, drop the upper sprite back behind, then
            // sink to y -80, the height setup places it at; deactivation runs when the chain
            // completes.
            var seq1     = new gamemodel.action.Sequence().add(new gamemodel.action.Timer(60))
                                                          .add(new gamemodel.action.TweenAction(tweener2))
                                                          .add(new gamemodel.action.EventTrigger(setDefaultPriority))
                                                          .add(new gamemodel.action.TweenAction(tweener3));
            
            createState(DHState.Finish).add(seq1).addThinkFinishedEvent(()=>{ gameObject.SetActive(false); });
        }

        void createSmash()
        {
            for( int i=0;i<3;++i )
            {
                var bullet = smashPool.request<Bullet>(app.manager.GameManager.temp);
                // Bullets take the hand's owner rather than the hand itself.
                bullet.owner       = owner;
                Vector3 _v         = position; 
                    // Each smash spawns 40 units above the hand.
                    _v.y          += 40;
                bullet.position    = _v;
                // 0.7853982 is π/4, so i = 0, 1, 2 gives directions -π/4, -π/2 and -3π/4, a
                // downward fan, with the sprite rotated to match.
                bullet.moveDirection
                                   = bullet.rotationZ = -0.7853982f - 0.7853982f * i;
                created.Add( bullet );
            }
        }   

        void setCharacterPriority()
        {
            // Character layer with order 0 draws the upper sprite among characters while the hand
            // is raised; setDefaultPriority undoes this with Default and order -1.
            UpperSprite.sortingLayerID = SortingLayer.NameToID("Character");
            UpperSprite.sortingOrder = 0;
        }

        void setDefaultPriority()
        {
            UpperSprite.sortingLayerID = SortingLayer.NameToID("Default");
            UpperSprite.sortingOrder = -1;
        }
        
        public void finish()
        {
            setState( DHState.Finish );
        }

        public void setup()
        {
            start();
            setState(DHState.Start);
            setDefaultPriority();
            // y is set straight to -80, the same height the Finish chain ends at, so each run
            // starts from below.
            var _v = transform.position; 
            _v.y = -80;
            transform.position = _v;
        }

        protected override void Update()
        {
            base.Update();

            var stagegenerator = app.manager.GameManager.Instance.stagegenerator;
            if( stagegenerator != null )
            {
                foreach( var b in created )
                {
                    if( b == null )continue;
                    if( !b.gameObject.activeSelf )continue;
                    var pos   = b.transform.position;
                    var aster = stagegenerator.getAster(pos);
                    if( aster == null )continue;
                    // A smash bullet is killed as soon as its position lies on a tile whose
                    // collider type is Grid; null, inactive and aster-less bullets are skipped.
                    if( aster.getColliderType(pos) == UnityEngine.Tilemaps.Tile.ColliderType.Grid )
                    {
                        b.kill();
                    }
                }
            }
        }
        
    }
}

/*
 * Root bullet that targets the player's position, then runs a sound, an effect, a Timer(60), a
 * warning and collision 1 before its attack-start animation, moves to End, plays the attack
 * animation and kills itself. If the attack hits the player, the damage is zeroed, the player is
 * moved to the root's position and the Detention state begins. While in Detention, the player
 * receives the Detention status on every think update. Each update in which the player shows
 * DetentionRelease costs the root one hp and shakes the camera, and the root is killed at zero hp.
 */
using app.gamemodel;
using app.gamemodel.action;
using app.manager;
using static app.Character;
using UnityEngine;

namespace app.bullet
{
    /// <summary>
    /// プレイヤーの位置に木の根を伸ばし、当たったプレイヤーを拘束するギミック
    /// </summary>
    public class BulletWoodRoot : Bullet
    {
        public enum BAState
        {
            Start,
            Detention,
            End,
        }

        private static int[] stateHashes;

        private int hp { get; set; }
        
        protected override void Awake()
        {
            base.Awake();

            localCategory = GameModel.Category.Enemy;

            // The table is passed by ref into a static field, so all instances share one set of
            // state hashes.
            this.createStateHash<BAState>(ref stateHashes);

            var attack = new Sequence()
                        .add(new RequestCommonSEOld(SEManager.SEType.Appear00), false)
                        .add(new RequestEffect(0))
                        .add(new Timer(60f))
                        .add(new action.RequestWarning(),true)
                        .add(new RequestCollision(1),false)
                        .add(new PlayAnimation(AnimationHashes.AttackAStart));

            createState((int)BAState.Start)
                      .addSetupEvent(() =>
            {
                targetPos = playerPosition;
            })
                      .add(attack)
                      .addThinkFinishedEvent(() =>
            {
                setState(BAState.End);
            });

            createState((int)BAState.End)
                    .add(new PlayAnimation(AnimationHashes.AttackA))
                    .addThinkFinishedEvent(() =>
            {
                kill();
            });
            
            var loop = createState((int)BAState.Detention)
                   .add(new PlayAnimation(AnimationHashes.Wait) { noAutoFinish = true });
            loop.add(new RequestCollision(0) { always = true });

            loop.addThinkEvent(updateDetention);
        }
        /// <summary>
        /// 拘束状態の更新
        /// </summary>
        public void updateDetention()
        {
            var player = GameManager.player;
            player.addTempStatus(CharacterTempStatus.Detention);
            if(player.isTempStatusOld(CharacterTempStatus.DetentionRelease))
            {
                hp--;
                GameManager.gameCamera.RequestCameraShake(2.5f, 0.2f);
                if (hp <= 0)
                {
                    kill();
                }
            }

        }
        protected override void start()
        {
            base.start();

            this.setState(BAState.Start);
            // hp is reset on every start, so each root withstands 8 DetentionRelease updates
            // before it is killed.
            hp = 8;
        }

        protected override void onAttackHit(CollisionContoller.DamageData damage, CollisionData collision, GameModel model)
        {
            // Only hits on the player instance are handled here; hits on other models return
            // without changes.
            if (damage.damageObject != GameManager.Instance.playerI) { return; }

            damage.damage = 0f;
            this.setState(BAState.Detention);

            damage.damageObject.position = position;
        }
        /// <summary>
        /// The empty override means damage dealt to the root has no effect.
        /// </summary>
        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID) { }

    }
}

/*
 * One-shot root for the forest boss: on start it enters its single Loop state and fixes targetPos
 * at its own position. It then runs a camera shake, a sound, the wait animation and a warning,
 * waits 50, plays the attack animation with collision 1, waits 10 and plays the return animation.
 * It kills itself when the state's thinking finishes.
 */
using app.gamemodel;
using app.gamemodel.action;
using app.manager;
using UnityEngine;

namespace app.bullet
{
    /// <summary>
    /// 森のボスの攻撃段階で使用される根のギミック
    /// </summary>
    public class ForestBossRoot : Bullet
    {
        private enum State
        {
            Loop,
        }

        /// <summary>
        /// The Animator state hashes are computed once and shared by all instances.
        /// </summary>
        private static readonly int ACT_Wait = Animator.StringToHash("RootAttackWait");
        private static readonly int ACT_Attack = Animator.StringToHash("RootAttack");
        private static readonly int ACT_Return = Animator.StringToHash("RootAttackReturn");

        protected override void Awake()
        {
            base.Awake();

			this.createStateList<State>();

            var attack = new Sequence()
                        .add(new RequestCameraShake(2.5f, 0.2f),false)
                        .add(new RequestCommonSEOld(SEManager.SEType.Appear00),true)
                        .add(new PlayAnimation(ACT_Wait), true)
                        .add(new action.RequestWarning(),true)
                        .wait(50,true)
                        .add(new PlayAnimation(ACT_Attack),false)
                        .add(new RequestCollision(1),true)
                        .wait(10,false)
                        .add(new PlayAnimation(ACT_Return),false)
                        ;

            createState((int)State.Loop)
                .addSetupEvent(() =>
            {
                targetPos = transform.position;
            })
                      .add(attack)
                      .addThinkFinishedEvent(() =>
            {
                kill();
            });
        }

        protected override void start()
        {
            base.start();

            setState(State.Loop, true);

        }
    }
}

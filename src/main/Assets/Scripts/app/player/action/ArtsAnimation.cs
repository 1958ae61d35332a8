/*
 * Plays a weapon-art effect on the player's effect animator. The state is named from the weapon
 * category plus an index, and it is rotated to face the move direction. Non-looping animations
 * hide the effect sprite once normalized time reaches 1. end always hides it.
 */
using UnityEngine;
using m = app.manager;

namespace app.player.action
{
    public class ArtsAnimation : Action
    {
        private int animationHash { get; set; }

        private bool isLoop { get; set; }

        //! 予約開始直後にt=1.0fになっているので一フレームスキップさせる
        private bool firstSkip { get; set; }

        public ArtsAnimation(WeaponData.Category category, int index = 0, bool isLoop = false)
        {
            // A category named X with index 2 plays the state "X2".
            animationHash = Animator.StringToHash(AppString.build(category.ToString()).Append(index).ToString());
            this.isLoop = isLoop;
        }

        public override void start()
        {
            base.start();
            cachedPlayer.EffectAnimator.enabled = true;
            cachedPlayer.EffectSprite.enabled = true;
            // Layer -1 with time 0 starts the state from its beginning on every start.
            cachedPlayer.EffectAnimator.Play(animationHash, -1, 0.0f);
            cachedPlayer.EffectAnimator.gameObject.transform.rotation = Quaternion.Euler(0, 0, cachedPlayer.moveDirection.deg());
            isFinished = true;
            always = true;
            firstSkip = true;
        }

        public override void update()
        {
            base.update();
            if(firstSkip)
            {
                firstSkip = false;
                return;
            }
            // Runs only when not looping and a character animator is cached. The time tested is
            // the effect animator's.
            if(!isLoop)
            if (cachedAnimator != null)
            {
                if (cachedPlayer.EffectAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                {
                    cachedPlayer.EffectSprite.enabled = false;
                    cachedPlayer.EffectAnimator.enabled = false;
                }
            }
        }

        public override void end()
        {
            cachedPlayer.EffectSprite.enabled = false;
            cachedPlayer.EffectAnimator.enabled = false;
            base.end();
        }
    }
}

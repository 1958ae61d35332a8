/*
 * Performs one weapon swing for the player. setup shows and scales the weapon sprite, then
 * requests the hit collider, an optional wave bullet, a scaled effect and the weapon sound. update
 * then moves the sprite according to AnimationType until duration. Time advances by deltaTime
 * times the player's attack speed. In the last 8 units, an A or B attack input is stored in
 * yoyakuID. end sets hideWeaponTimer to 10.
 */
using System.Linq;
using UnityEngine;
using m = app.manager;

namespace app.player.action
{
    public class Attack : Action
    {
        /// <summary>
        /// 武器振りのアニメーション種類
        /// </summary>
        public enum AnimationType
        {
            None, //!< 表示無し
            Slash, //!< 前方へ振りかぶり(普通の剣振
            StrikeMini, //!< 真下に振り下ろし(ワンチャンス
            Strike, //!< 真下にやや前方に振りかぶって振り下ろし(両手剣
            Stay, //!< 手元に構え
            Blow, //!< 飛ばす
        };

        public AnimationType type { get; set; } = AnimationType.Slash;

        private float timer { get; set; }

        public int colliderID { get; set; }

        public int effectID { get; set; }

        public float duration { get; set; }

        private void setup()
        {
            // Example: Slash with the Wide skill and an orb rate of 0.5 gives 1.25 + 0.25 + 0.25 +
            // 0.6 = 2.35.
            float scaleOffset = 1.25f;
            if(type == AnimationType.Slash || type == AnimationType.Strike)
            {
                scaleOffset += 0.25f;
            }
            if(cachedPlayer.hasWeaponSkill(WeaponData.Skills.Wide))
            {
                scaleOffset += 0.25f;
            }
            scaleOffset += cachedPlayer.inventory.orbAttackRangeRate * 1.2f;
            timer = 0.0f;
            // Without a current weapon, the type falls back to None, so update draws no weapon
            // motion.
            if (cachedPlayer.currentWeapon != null && type != AnimationType.None)
            {
                cachedPlayer.WeaponSprite.gameObject.SetActive(true);
                cachedPlayer.WeaponSprite.sprite = cachedPlayer.currentWeapon.sprite;
                cachedPlayer.WeaponSprite.transform.localScale = new Vector3(scaleOffset, scaleOffset, scaleOffset);
                cachedPlayer.hideWeaponTimer = 0.0f;
            }
            else
            {
                type = AnimationType.None;
            }

            // A negative colliderID or effectID skips that request.
            if (colliderID >= 0)
            {
                cachedPlayer.requestCollider(colliderID);
            }
            if(cachedPlayer.hasWeaponSkill(WeaponData.Skills.Wave))
            {
                cachedPlayer.requestBullet(1, cachedPlayer.cog + new Vector3(16.0f * cachedPlayer.moveDirection.cos(), 16.0f * cachedPlayer.moveDirection.sin(), 0), cachedPlayer.moveDirection);
            }

            if (effectID >= 0)
            {
                // The third argument is 0 for collider 14, 48 for collider 16, and 32 for any
                // other collider.
                if(colliderID == 14)        //真下なでなで
                {
                    cachedPlayer.requestSpriteAnimationWithScale(0, cachedPlayer.moveDirection, 0.0f, effectID, scaleOffset);
                }
                else
                if (colliderID == 16)
                {
                    cachedPlayer.requestSpriteAnimationWithScale(0, cachedPlayer.moveDirection, 48.0f, effectID, scaleOffset);
                }
                else
                {
                    cachedPlayer.requestSpriteAnimationWithScale(0, cachedPlayer.moveDirection, 32.0f, effectID, scaleOffset);
                }
            }

            cachedPlayer.requestSE(0, (int)cachedPlayer.currentWeaponCategory);
        }

        public override void start()
        {
            base.start();
            setup();
        }

        public override void update()
        {
            base.update();

            cachedPlayer.addTempStatus(Character.CharacterTempStatus.Attack);

            // This is checked before timer advances, so the frame that crosses duration still
            // animates and the finish is seen on the next update.
            if (timer >= duration)
            {
                isFinished = true;
            }
            else
            {
                // Buffer window: with a duration of 20, inputs count from timer 12 onward. A wins
                // when both trigger.
                if (timer >= duration - 8.0f)
                {
                    if (cachedPlayer.input.isAttackATrigger)
                    {
                        cachedPlayer.yoyakuID = 0;
                    }
                    else
                    if (cachedPlayer.input.isAttackBTrigger)
                    {
                        cachedPlayer.yoyakuID = 1;
                    }
                }
            }

            if(type == AnimationType.Slash)
            {
                //剣振りアニメーション
                float t = Mathf.Min(timer / 4, 1.0f);
                // Sweeps from +45 to -45 degrees around the move direction over the first 4 units.
                // For example, timer 2 gives no offset.
                float moveDirection = cachedPlayer.moveDirection + Mathf.Lerp(45.0f * Mathf.Deg2Rad, -45.0f * Mathf.Deg2Rad, t);
                cachedPlayer.WeaponSprite.transform.eulerAngles = new Vector3(0, 0, moveDirection.deg() - 90.0f);
                cachedPlayer.WeaponSprite.transform.position = cachedPlayer.cog + new Vector3(moveDirection.cos() * 32.0f, moveDirection.sin() * 32.0f, 0.0f);
            }
            else
            if (type == AnimationType.StrikeMini)
            {
                //剣振り下ろしアニメーション
                float t = Mathf.Min(timer / 4, 1.0f);
                float moveDirection = cachedPlayer.moveDirection;
                cachedPlayer.WeaponSprite.transform.eulerAngles = new Vector3(0, 0, moveDirection.deg() - 90.0f);
                // Pushes out from 0 to 16 units over the first 4 timer units.
                var offset = Mathf.Lerp(0.0f, 16.0f, t);
                cachedPlayer.WeaponSprite.transform.position = cachedPlayer.cog + new Vector3(moveDirection.cos() * offset, moveDirection.sin() * offset, 0.0f);
            }
            else
            if (type == AnimationType.Strike)
            {
                //剣振り下ろしアニメーション
                float t = Mathf.Min(timer / 4, 1.0f);
                float moveDirection = cachedPlayer.moveDirection;
                cachedPlayer.WeaponSprite.transform.eulerAngles = new Vector3(0, 0, moveDirection.deg() - 90.0f);
                // Starts 16 units behind the centre and ends 32 units ahead.
                var offset = Mathf.Lerp(-16.0f, 32.0f, t);
                cachedPlayer.WeaponSprite.transform.position = cachedPlayer.cog + new Vector3(moveDirection.cos() * offset, moveDirection.sin() * offset, 0.0f);
            }
            else
            if(type == AnimationType.Stay)
            {
                //剣構えポーズ
                float moveDirection = cachedPlayer.moveDirection;
                cachedPlayer.WeaponSprite.transform.eulerAngles = new Vector3(0, 0, moveDirection.deg() + 180.0f);
                cachedPlayer.WeaponSprite.transform.position = cachedPlayer.cog + new Vector3(moveDirection.cos() * 16.0f, moveDirection.sin() * 16.0f, 0.0f);
            }

            // Higher attack speed shortens the swing. For example, speed 2 with deltaTime 1
            // finishes a duration of 16 in 8 updates.
            timer += deltaTime * cachedPlayer.getAttackSpeed();
        }

        public override void end()
        {
            cachedPlayer.hideWeaponTimer = 10.0f;
            base.end();
        }
    }
}

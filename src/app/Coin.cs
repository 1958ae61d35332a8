/*
 * Defines a pickup coin. Its type picks the sprite frame and, for gold, starts a particle effect
 * in setup, which must run after coinType is set. onPickup converts num through the inventory coin
 * rate, halves it outside maniac mode and floors it at 1. It then logs the amount, adds it to user
 * data, plays a sound and, in base play mode, requests a save.
 */
using app.manager;
using UnityEngine;

namespace app
{
    public class Coin : DropItem
    {
        public enum CoinType
        {
            Bronze,
            Silver,
            Gold,
        }

        [SerializeField]
        public ParticleSystem ParticleAnimation = null;

        public int num
        {
            get;
            set;
        } = 1;

        public CoinType coinType
        {
            get;
            set;
        }

        private void Awake()
        {
            this.isInhale = true;
        }

        public void setup()
        {
            this.Sprite.setAnimationIndex((int)this.coinType);

            if (this.coinType == CoinType.Gold)
            {
                this.ParticleAnimation.Play();
            }
        }

        public override void onPickup()
        {
            // For example, num 5 at rate 1.5 gives 7 after the uint cast and 3 once halved; a
            // result of 0 is lifted to 1.
            var get = (uint)(this.num * GameManager.inventory.orbCoinRate);

            if (!SystemManager.Instance.isManiacMode)
            {
                get /= 2;
            }

            get = get.max(1);

            GameManager.Instance.pushBattleLog(get.ToString() + TextManager.getText(TextManager.Category.System, 31));

            // お金を捧げる
            SystemManager.Instance.userData.addCoin(get);

            // ＳＥ再生.
            SEManager.Instance.RequestSE(SEManager.SEType.CoinGet);

            // 普通にゲームを遊んでいるなら冒険ファイルを更新する
            if (SystemManager.Instance.playMode == SystemManager.PlayMode.Base)
            {
                // セーブを要求.
                SystemManager.Instance.requestSave(false, AppSaveData.SaveOption.Normal);
            }
        }
    }
}

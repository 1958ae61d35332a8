/*
 * Marks an object that the player can activate with the submit button. It decides, from its own
 * disabled flag and two optional callbacks, whether the object may respond right now. Each frame,
 * ButtonInteractableManager reads isInteractable and range to pick the nearest object, then calls
 * interact on submit or when its label is clicked. interact routes by Type to BaseManager or
 * FarmController. For None, it hands the event to a BaseTreasureBox, Mine or Miner found on this
 * object or a parent.
 */
using System;
using UnityEngine;
using app.manager;

namespace app
{
    // 村(Base)や牧場(Farm)で、プレイヤーが近くに立って決定ボタンを押すと反応するもの
    // (店、宝箱、鉱山、鉱夫、牧場主...)。近さの判定と決定はButtonInteractableManagerが行い、
    // 反応の内容はTypeで決まる(Noneなら持ち主のコンポーネントが反応する)
    public class ButtonInteractable : MonoBehaviour
    {
        public enum IntaractableType
        {
            None,
            WeaponShop,
            ExchangeShop,
            VarietyStore,
            CustomizeShop,
            OrbShop,
            Dungeon,
            Chestbox,
            EnemyLibrary,
            Trainer,
            Ending,
            TimeGate,
            Farm,
            PetFarm,
            ReturnToBase,
        }

        [SerializeField]
        IntaractableType Type = IntaractableType.None;

        //反応する距離(ブロック)
        [SerializeField]
        float Range = 1.5f;

        public IntaractableType type => Type;

        /// <summary>
        /// Range is stored in blocks and passed through Extentions.block. The manager squares the
        /// result and compares it against the squared x/y distance to the player.
        /// </summary>
        public float range => Extentions.block(Range);

        //trueの間は反応しない
        public bool disabled { get; set; }

        //反応してよいか(0:通常、それ以外は呼び出し側の状態番号)
        public Func<int> customCondition { get; set; }

        //アイコン(吹き出し)を出す条件
        public Func<bool> customIconDispCondition { get; set; }

        //反応するか: 持ち主の条件がある間は、状態番号が0(通常)か吹き出しが出ている時だけ(空の鉱山、物語が進むまでの鉱夫は反応しない)
        public bool isInteractable()
        {
            if (disabled) return false;
            // When neither callback is set, the object is available whenever it is not disabled.
            if (customCondition == null && customIconDispCondition == null) return true;
            // When either callback exists, the object responds if customCondition returns 0 or the
            // icon condition holds. An icon callback alone therefore decides by itself. A nonzero
            // state with the icon hidden blocks it.
            return (customCondition != null && customCondition() == 0) || isIconEnabled();
        }

        public bool isIconEnabled()
        {
            if (disabled) return false;
            // Without an icon callback, no bubble is shown even when the object is enabled.
            if (customIconDispCondition != null) return customIconDispCondition();
            return false;
        }

        //外から種類を設定する(牧場のチュートリアル後など)
        public void setupOuter(int type)
        {
            // The int is cast directly. A value that matches no member hits no switch case, so
            // interact then does nothing.
            Type = (IntaractableType)type;
        }

        //決定された
        public void interact()
        {
            // This is checked again because the manager's label button calls interact directly,
            // without going through isInteractable.
            if (disabled) return;
            switch (Type)
            {
                case IntaractableType.WeaponShop: BaseManager.Instance.onWeaponShopEnter(); break;
                case IntaractableType.ExchangeShop: BaseManager.Instance.onExchangeShopEnter(); break;
                case IntaractableType.VarietyStore: BaseManager.Instance.onVarietyStoreEnter(); break;
                case IntaractableType.CustomizeShop: BaseManager.Instance.onCustomizeShopEnter(); break;
                case IntaractableType.OrbShop: BaseManager.Instance.onOrbShopEnter(); break;
                case IntaractableType.Dungeon: BaseManager.Instance.onDungeon(); break;
                case IntaractableType.Chestbox: BaseManager.Instance.onChestbox(); break;
                case IntaractableType.EnemyLibrary: BaseManager.Instance.openEnemyLibraryWindow(); break;
                case IntaractableType.Trainer: BaseManager.Instance.dispTrainer(); break;
                case IntaractableType.Ending: BaseManager.Instance.onDispEnding(); break;
                case IntaractableType.TimeGate: BaseManager.Instance.onTimeGate(); break;
                case IntaractableType.Farm: BaseManager.Instance.onFarmEntered(); break;
                case IntaractableType.None:
                    //持ち主(村の宝箱、鉱山、鉱夫)に任せる
                    GetComponentInParent<BaseTreasureBox>()?.onInteract();
                    // All three lookups run, so every matching owner component found from this
                    // object upward gets the call. The null-conditional calls skip owners that are
                    // absent.
                    GetComponentInParent<Mine>()?.onInteract();
                    GetComponentInParent<Miner>()?.onMessageEnd();
                    break;
                case IntaractableType.PetFarm: FarmController.Instance.enableFarmer(); break;
                case IntaractableType.ReturnToBase: FarmController.Instance.returnToBase(); break;
            }
        }
    }
}

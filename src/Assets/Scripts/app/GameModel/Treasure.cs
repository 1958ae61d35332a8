/*
 * Treasure that costs coins: Start registers it with GameManager, marks its tile in the stage path
 * grid, drops a random equipment item at ItemPosition, and shows a price. A UniRx watch on the
 * user's coins keeps isActive and the price colour current, red while the coins fall short.
 * onInteract takes the price, clears the path mark and hides the price display.
 */
using System;
using UniRx;
using UnityEngine;
using app.manager;

namespace app {
  public class Treasure : MonoBehaviour, Interactable {
    [SerializeField]
    Number Num;
    [SerializeField]
    Vector3 ItemPosition = Vector3.zero;
    bool _isActive = true;
    int targetCoin { get; set; } = 500;

    public float maxTime { get { return 2f * 60f; } }

    public string text {
      get {
        return _text;
      }
    }
    string _text { get; set; }

    public int seed { get; set; }

    public bool isDisposed { get; set; }

    public Vector3 position {
      get {
        return Num.gameObject.transform.position;
        }
    }
    public bool interacted { get; set; }

    public bool isActive { get { return _isActive; } }

    public float range {
      get {
        // 16 * 128 = 2048 world units.
        return 16f * 128f;
      }
    }

    void Start()
    {
      GameManager.Instance.registerInteractable(this);

      _text = TextManager.getText(TextManager.Category.System2, 4);//表示用テキスト

      //通常処置はプレイヤーがやってくれている
      var aster = GameManager.Instance.stagegenerator?.getAster(position);
      if(aster != null)
      {
        aster.setPath(position, true);
      }


      //アイテム生成
      var drop = GameManager.table.generateRandomEquipment(GameManager.Instance.baseLevel, seed, GameManager.Instance.dropLevel, InventoryManager.inventory.orbDropRate);
      drop.drop(ItemPosition + transform.position, DropItem.PickupMode.Direct);

      //コインの額
      targetCoin = 500 + GameManager.Instance.baseLevel * 200;

      if(drop.item.rarityRaw == ItemData.Rarity.Rare)
      {
        targetCoin /= 2;
      }
      else if(drop.item.rarityRaw == ItemData.Rarity.Legendary)
      {
        targetCoin = targetCoin * 3 / 2;
      }
      Num.set(targetCoin);
      // ObserveEveryValueChanged checks coins each frame and emits only on change, starting with
      // the current value; AddTo ties the subscription's lifetime to this GameObject.
      SystemManager.Instance.userData.ObserveEveryValueChanged(a => { return a.coins; })
        .Subscribe(coin => {
          update(coin);
        })
        .AddTo(gameObject);
    }

    void update(int coin)
    {
      // Active means the user can afford it; the number turns white when affordable and red
      // otherwise.
      _isActive = coin >= targetCoin;
      Num.setColor(_isActive ? Color.white : Color.red);
    }

    public void onInteract()
    {
      isDisposed = true;
      var inventory = GameManager.player.inventory;
      // targetCoin is at least 250 here, the lowest possible price, so the cast to uint keeps its
      // value.
      SystemManager.Instance.userData.subCoin((uint)targetCoin);

      var aster = GameManager.Instance.stagegenerator?.getAster(position);
      if(aster != null)
      {
        // Undoes the path mark set in Start.
        aster.setPath(position, false);
      }
      Num.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
      isDisposed = true;
    }
  }
}

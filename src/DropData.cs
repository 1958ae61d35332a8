/*
 * Describes what a defeated source can leave behind and spawns it when asked. Callers hold a
 * DropData reference and call drop with a world position. Each subclass then forwards the call to
 * the shared GameManager singleton, which creates the matching pickup. The base drop is empty, so
 * a plain DropData instance drops nothing. Only the item, gold and material variants pass the
 * pickup mode on; the heal and portion variants ignore it.
 */
using UnityEngine;
using app;

public class DropData {

    public virtual void drop(Vector3 position, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
    {

    }
}



public class DropItemData : DropData
{
    public ItemData item { get; set; }

    public override void drop(Vector3 position, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
    {
        Singleton<app.manager.GameManager>.Instance.createDropItem(this.item, position, pickupMode);
    }
}

public class DropGoldData : DropData
{
    public int gold { get; set; }

    public override void drop(Vector3 position, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
    {
        var manager = Singleton<app.manager.GameManager>.Instance;

        // The coin type depends on the amount: 500 or more gives Gold, 50 to 499 gives Silver, and
        // anything below 50, including zero or negative amounts, gives Bronze. For example, 120
        // gold spawns a Silver coin that carries all 120.
        if (this.gold >= 500)
        {
            manager.createCoin(position, Coin.CoinType.Gold, this.gold, pickupMode);
        }
        else if (this.gold >= 50)
        {
            manager.createCoin(position, Coin.CoinType.Silver, this.gold, pickupMode);
        }
        else
        {
            manager.createCoin(position, Coin.CoinType.Bronze, this.gold, pickupMode);
        }
    }
}

public class DropMaterialData : DropData
{
    public Inventory.Material material { get; set; }

    public override void drop(Vector3 position, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
    {
        Singleton<app.manager.GameManager>.Instance.setMaterial(position, this.material, pickupMode);
    }
}

public class DropHealData : DropData
{
    public DropHeal.Type type { get; set; }

    public DropHealData(DropHeal.Type type)
    {
        this.type = type;
    }

    public override void drop(Vector3 position, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
    {
        Singleton<app.manager.GameManager>.Instance.setHeal(position, this.type);
    }
}

public class DropPortionData : DropData
{
    public override void drop(Vector3 position, DropItem.PickupMode pickupMode = DropItem.PickupMode.None)
    {
        Singleton<app.manager.GameManager>.Instance.createPortion(position);
    }
}

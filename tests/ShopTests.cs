// The weapon shop (GUIShop from BaseManager), from the program's start: buy, sell, sell all, forge; coins, items, the save.
using System.Linq;
using System.Text.RegularExpressions;
using app;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        const string shop = "BaseManager/WeaponShop";
        /// <summary>
        /// The shop is 44 steps to the Right of the village's entrance.
        /// </summary>
        static readonly string openShop = Village.enter + Village.walkAndSubmit("Right", 44);

        // The prices of the items under `list` on the screen, in order.
        static int[] prices(string screen) => Regex.Matches(screen, "PriceText \"(\\d+)\"").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        [Fact]
        public void buysSellsAndSellsAllForCoinsAndKeepsThemInTheSave()
        {
            var save = Village.newPlayer();
            var store = prices(Harness.run(openShop + $"show {shop}/StoreWindow\n", save));
            var screen = Village.play(openShop +
                $"click {shop}/StoreWindow/Store/Item(Clone)\nclick {shop}/ExecuteButton\nwait 21\nshow {shop}/BuyWindow\n" +
                $"click {shop}/BuyWindow/ButtonYes\nwait 1\n" +
                $"click {shop}/SellPageButton\nwait 1\nshow {shop}/InventoryWindow\n" +
                $"click {shop}/InventoryWindow/SellAllButton\nwait 21\nshow {shop}/SellAllWindow\nclick {shop}/SellAllWindow/ButtonYes\nwait 1\n" +
                $"click {shop}/ExitButton\nwait 2\n", save);

            Assert.Contains($"BuyText \"{store[0]}\"", screen);
            // Only the prices after the first InventoryWindow count, so the store's own PriceTexts
            // are left out.
            int[] bag = prices(screen.Substring(screen.IndexOf("InventoryWindow")));
            Assert.Equal(4, bag.Length);                                   // the three things the player had, and the bought one
            // Selling pays half the price, rounded down by integer division. For example, an item
            // bought for 155 sells for 77.
            Assert.Equal($"SellAllText \"{store[0] / 2}\"", Regex.Match(screen, "SellAllText \"\\d+\"").Value);   // the bought one: the only one not equipped
            // A new player has 300 coins. Buying for 150 and selling for 75 would leave 300 - 150
            // + 75 = 225.
            Assert.Equal(300 - store[0] + store[0] / 2, SystemManager.Instance.userData.coins);
            // The bag held four after the purchase, and one was sold.
            Assert.Equal(3, InventoryManager.inventory.items.Count);

            Harness.run("wait 3\n", save);                                 // the next launch reads the save
            Assert.Equal(300 - store[0] + store[0] / 2, SystemManager.Instance.userData.coins);
            Assert.Equal(3, InventoryManager.inventory.items.Count);
        }
    
        [Fact]
        public void forgesAWeaponForCoinsAndIronOre()
        {
            // The one iron ore that the forge consumes, added to the new player's save.
            var save = Village.newPlayer(sm => InventoryManager.inventory.addMaterial(Inventory.Material.IronOre, 1));
            var sword = (WeaponData)InventoryManager.inventory.weapons[0];
            float attack = sword.attack;
            var screen = Harness.run(openShop + $"click {shop}/ForgePageButton\nclick {shop}/InventoryWindow/Player/Item(Clone)\n" +
                $"click {shop}/ExecuteButton\nwait 21\nshow {shop}/BuyWindow\nclick {shop}/BuyWindow/ButtonYes\nwait 1\n", save);

            Assert.Contains("BuyText \"110\"", screen);                  // (100 + 10 x level 1) x 1, and one iron ore
            // 300 coins less the forge's 110.
            Assert.Equal(190, SystemManager.Instance.userData.coins);
            Assert.Equal(0, InventoryManager.inventory.getMaterialNum(Inventory.Material.IronOre));
            sword = (WeaponData)InventoryManager.inventory.weapons[0];
            // One forge adds exactly 1 to attack.
            Assert.Equal(attack + 1, sword.attack);
            Assert.Equal(1, sword.forgeCount);
        }

        [Fact]
        public void refusesAPurchaseWithoutEnoughCoins()
        {
            // 10 coins, fewer than the first store item costs.
            var save = Village.newPlayer(sm => sm.userData.setCoin(10));
            // ExecuteButton is clicked while disabled. The harness reports "not clickable", and no
            // coins or items change.
            var screen = Harness.run(openShop + $"click {shop}/StoreWindow/Store/Item(Clone)\nshow {shop}\nclick {shop}/ExecuteButton\n", save);

            Assert.Contains("Message \"お金が足りません\"", screen);
            Assert.Contains("ExecuteButton (disabled)", screen);
            Assert.Contains("not clickable", screen);
            Assert.Equal(10, SystemManager.Instance.userData.coins);
            Assert.Equal(3, InventoryManager.inventory.items.Count);
        }
    }
}

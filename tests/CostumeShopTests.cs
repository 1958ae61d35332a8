// The costume shop (GUICustomizeShop from BaseManager), from the program's start: buy with old coins, wear a skin; saved.
using app;
using Xunit;

namespace Tests
{
    public class CostumeShopTests
    {
        // The shop holds a skin for each price of MasterTable.customizePrice (0-7); the last costs 100 old coins.
        [Fact]
        public void buysTheLastCostumeWithOldCoinsWearsItAndKeepsItInTheSave()
        {
            // 105 coins less the 100-coin price leaves the 5 checked below.
            var save = Village.newPlayer(sm => InventoryManager.inventory.addMaterial(Inventory.Material.OldCoin, 105));
            const string shop = "BaseManager/CustomizeShop";
            // Skin7 is clicked twice: first to buy it, then, after the Yes, to wear it.
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Left", 87) +
                $"click {shop}/Skin7\nshow {shop}/PurchaseButtonText\nclick {shop}/PurchaseButton\nwait 21\nshow {shop}/MessageBox\n" +
                $"click {shop}/MessageBox/ButtonYes\nwait 1\nclick {shop}/Skin7\nshow {shop}/PurchaseButtonText\nclick {shop}/PurchaseButton\nwait 1\n" +
                $"show {shop}/Skin7\nclick {shop}/ExitButton\nwait 2\n", save);

            Assert.Contains("PurchaseButtonText \"買う\"", screen);
            Assert.Contains("PriceText \"100\"", screen);
            Assert.Contains("PurchaseButtonText \"着る\"", screen);         // owned now
            // The last Skin7 block is the one shown after wearing.
            var skin = screen.Substring(screen.LastIndexOf("Skin7\n"));
            Assert.Contains("  Price \"---\"", skin);                    // owned, and worn:
            Assert.Contains("  Equip\n", skin);

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            Assert.Equal(5, InventoryManager.inventory.oldCoin);
            Assert.True(SystemManager.Instance.userData.hasCustomize(7));
            Assert.Equal(7, SystemManager.Instance.userData.skinIndex);
        }
    }
}

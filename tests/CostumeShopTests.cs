// The costume shop (GUICustomizeShop from BaseManager), from the program's start: buy with old coins, wear a skin; saved.
using app;
using Xunit;

namespace Tests
{
    public class CostumeShopTests
    {
        [Fact]
        public void buysACostumeWithOldCoinsWearsItAndKeepsItInTheSave()
        {
            var save = Village.newPlayer(sm => InventoryManager.inventory.addMaterial(Inventory.Material.OldCoin, 25));
            const string shop = "BaseManager/CustomizeShop";
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Left", 87) +
                $"click {shop}/Skin2\nshow {shop}/PurchaseButtonText\nclick {shop}/PurchaseButton\nwait 21\nshow {shop}/MessageBox\n" +
                $"click {shop}/MessageBox/ButtonYes\nwait 1\nclick {shop}/Skin2\nshow {shop}/PurchaseButtonText\nclick {shop}/PurchaseButton\nwait 1\n" +
                $"show {shop}/Skin2\nclick {shop}/ExitButton\nwait 2\n", save);

            Assert.Contains("PurchaseButtonText \"買う\"", screen);
            Assert.Contains("PriceText \"20\"", screen);
            Assert.Contains("PurchaseButtonText \"着る\"", screen);         // owned now
            var skin = screen.Substring(screen.LastIndexOf("Skin2\n"));
            Assert.Contains("  Price \"---\"", skin);                    // owned, and worn:
            Assert.Contains("  Equip\n", skin);

            Harness.run("wait 3\n", save);                                   // the next launch reads the save
            Assert.Equal(5, InventoryManager.inventory.oldCoin);
            Assert.True(SystemManager.Instance.userData.hasCustomize(2));
            Assert.Equal(2, SystemManager.Instance.userData.skinIndex);
        }
    }
}

// The village treasure chest (BaseTreasureBox: once in 10 minutes by the NTP time, after an ad), the mine (Mine: collect,
// an ad doubles) and the miner (Miner: opens the mine after an ad, widens it for coins), from the program's start;
// the dungeon's treasure shrine (Treasure: its item lies behind the price until it is paid).
using System.Linq;
using app;
using app.manager;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TreasureTests
    {
        [Fact]
        public void theChestGivesTreasureAfterAnAdAndOpensAgainTenMinutesLater()
        {
            var save = Village.newPlayer();
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Up", 44) + "wait 19\nclick BaseTreasureBox/MBox/ButtonYes\nwait 2\n" +
                "show GameManager\nshow GUIInteractableManager\n", save);

            Assert.Contains("Coin(Clone)", screen);                           // the treasure lies there (its coins, and more)
            Assert.DoesNotContain("Text \"BaseTreasureBox\"", screen);        // closed now
            long opened = SystemManager.Instance.userData.treasureBoxTime;
            // The opening is stamped from currentTime; the range of 0 to 5 allows for the frames
            // between the opening and this check.
            Assert.InRange(SystemManager.Instance.currentTime - opened, 0, 5);

            screen = Harness.run(Village.enter + Village.walkAndSubmit("Up", 44) + "wait 19\nshow BaseTreasureBox\n", save);
            Assert.Equal(opened, SystemManager.Instance.userData.treasureBoxTime);   // kept in the save
            Assert.DoesNotContain("MBox", screen);                            // still closed on the next launch

            // 601 rather than 600 puts the stamp one past the ten minutes, so reopening does not
            // hang on whether the gate compares with < or <=.
            Village.change(save, sm => sm.userData.treasureBoxTime = sm.currentTime - 601);   // as if opened ten minutes ago
            screen = Harness.run(Village.enter + Village.walkAndSubmit("Up", 44) + "wait 19\nshow BaseTreasureBox\n", save);
            Assert.Contains("MBox", screen);                                  // open again
        }

        [Fact]
        public void theMinerOpensTheMineAfterAnAdAndWidensItForCoinsAndTheMineGivesOresDoubledByAnAd()
        {
            var save = Village.newPlayer(sm => { sm.userData.addCoin(3000); sm.scenario.addSenario(Scenario.ScenarioFlag.MainScenario02_Swamp); });   // the swamp: level 2
            // Uses play, not run, so the mine level the game saves on its worker thread reaches
            // the folder before the next launch reads it.
            Village.play(Village.enter + Village.walkAndSubmit("Up", 131) + "wait 19\nclick Miner/Message/ButtonOK\nwait 2\n", save);
            Assert.Equal(1, SystemManager.Instance.userData.mineLevel);      // the ad opened the mine

            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Up", 131) + "wait 19\nshow Miner/Message/ButtonText\n" +
                "click Miner/Message/ButtonYes\nwait 1\n" + Village.walkAndSubmit("Down", 44) + "wait 19\n" +
                "click BaseManager/Mine/MBox/ButtonYes\nwait 3\nshow BaseManager/Mine/Information\n", save);
            Assert.Contains("ButtonText \"3000コインで鉱山を広げる\"", screen);
            Assert.Equal(2, SystemManager.Instance.userData.mineLevel);
            // 3000 added to a new player's 300 gives 3300; the 3000 paid for the mine leaves 300.
            Assert.Equal(300, SystemManager.Instance.userData.coins);
            Assert.Contains("InformationText \"鉱石を手に入れました\\n鉱石 30\"", screen);   // a full mine of level 2 (15), doubled by the ad
            Assert.Equal(30, InventoryManager.inventory.getMaterialNum(Inventory.Material.Material1));

        }

        // An empty mine (level 0) and a miner whose next level waits for the story (level 1 before the swamp) don't answer: no box, no pause.
        [Fact]
        public void anEmptyMineAndTheMinerBeforeTheStoryDoNotAnswer()
        {
            var save = Village.newPlayer(sm => sm.userData.addCoin(3000));
            var screen = Harness.run(Village.enter + Village.walkAndSubmit("Up", 87) + "wait 19\nshow BaseManager/Mine\nshow GUIInteractableManager\n", save);
            Assert.DoesNotContain("MBox", screen);
            Assert.DoesNotContain("Text \"Mine\"", screen);
            Assert.False(BaseManager.Instance.isPaused);

            Village.change(save, sm => sm.userData.addMineLevel());               // the mine opened (the miner's first, after an ad)
            screen = Harness.run(Village.enter + Village.walkAndSubmit("Up", 131) + "wait 19\nshow Miner\n", save);
            Assert.DoesNotContain("ButtonYes", screen);
            Assert.False(BaseManager.Instance.isPaused);
            Assert.Equal(1, SystemManager.Instance.userData.mineLevel);
        }

        [Fact]
        public void theShrinesItemIsTakenOnlyAfterItsPriceIsPaid()
        {
            var s = new Host.Session(Village.newPlayer());                    // 300 coins
            s.run(Village.enter + Village.walkAndSubmit("Down", 44) + "click BaseManager/StageSelect/Stage0\nwait 1\n" +
                "click BaseManager/StageSelect/Window/Content/Element(Clone)");
            var sm = Singleton<SystemManager>.Instance;
            // Set after the stage is chosen and before the frames that build the floor, so the
            // floor is built from seed 1.
            sm.gameSeed = 1;                                                  // world seed 1: a shrine on the Cave's floor 1
            s.run("wait 5");
            var shrine = Object.FindObjectsOfType<Treasure>().First();
            var bag = GameManager.inventory.items.Count;
            // 24 units below the shrine, so holding Up walks into it.
            GameManager.player.warp(shrine.position + new Vector3(0, -24, 0));
            // The price counts as too high here only if even half of it exceeds 300, which needs a
            // baseLevel of at least 1.
            s.run("key UpArrow down\nwait 30\nkey UpArrow up\nwait 130");      // up against it: too few coins for any price
            Assert.Equal(300, sm.userData.coins);
            Assert.Equal(bag, GameManager.inventory.items.Count);

            // Set while the player still stands at the shrine; the next frames pay without a new
            // key press.
            sm.userData.setCoin(1300);                                        // as if coins were found
            s.run("wait 130");
            var price = 500 + GameManager.Instance.baseLevel * 200;
            // At baseLevel 1 the price is 700, so 350, 700 or 1050 is taken: all above the first
            // 300, all within 1300. A baseLevel of 2 (1.5 times 900 is 1350) would fail this.
            Assert.Contains(1300 - sm.userData.coins, new[] { price, price / 2, price * 3 / 2 });   // by the item's rarity
            Assert.Equal(bag, GameManager.inventory.items.Count);             // paid, not taken yet
            s.run("key UpArrow down\nwait 30\nkey UpArrow up\nwait 5");       // the way in is open
            Assert.Equal(bag + 1, GameManager.inventory.items.Count);
        }
    }
}

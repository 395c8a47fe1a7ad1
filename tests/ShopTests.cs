// Tests of the village shop: supplies and upgrades through the HUD market, and the upgrade cost rules.
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class ShopTests
    {
        [Fact]
        public void BOpensTheShopWhereEachPurchaseTakesItsPriceAndShortCoinsAreRefused()
        {
            using var game = new Game();
            var wallet = Game.Find<FarmerStrength>();
            var supplies = wallet.GetComponent<FarmerSupplies>();
            // Coins trace as 85, then -3 is 82 with five throws, -25 is 57 at level 2, -50 is 7
            // with box level 1, and -5 is 2 carrying a sack.
            wallet.transform.position = new Vector3(6, 0, 0);
            wallet.coins = 85;
            game.Press("b");
            Assert.True(Game.Shows("Village provisions"));
            Assert.True(game.Click("Buy 5 throws · 3 coins"));
            Assert.Equal((82, 5), (wallet.coins, supplies.GrainThrows));
            Assert.True(game.Click("Upgrade · 25 coins"));
            Assert.Equal((57, 2), (wallet.coins, wallet.level));
            Assert.True(game.Click("Upgrade box · 50 coins"));
            Assert.Equal((7, 1), (wallet.coins, wallet.boxLevel));
            // The wait lets the market buttons refresh after the purchases.
            game.Wait(.4f);
            Assert.True(game.Click("Buy sack · 5 coins"));
            Assert.Equal((2, 1, true), (wallet.coins, supplies.FeedSacks, supplies.Carrying));
            // The next strength upgrade costs 25 × 2 = 50, more than the 2 coins held. The box
            // upgrade costs 100, which is 98 more than held.
            Assert.True(Game.Shows("[Upgrade · 50 coins] (disabled)"));
            Assert.True(Game.Shows("Need 98 more coins"));
            Assert.False(game.Click("Upgrade box"));
            // Once the sack is stowed, the sack button shows but is disabled at 2 coins, and
            // clicking it changes nothing.
            supplies.Stow();
            game.Wait(.4f);
            Assert.True(Game.Shows("[Buy sack · 5 coins] (disabled)"));
            Assert.False(game.Click("Buy sack"));
            Assert.Equal((2, 2, 1, 1), (wallet.coins, wallet.level, wallet.boxLevel, supplies.FeedSacks));
        }

        [Fact]
        public void StrengthAndBoxCostsRiseWithLevelStopAtTheMaximumAndNeverComeFree()
        {
            using var game = new Game();
            var wallet = Game.Find<FarmerStrength>();
            wallet.coins = 1000;
            // Both calls with true are refused even with 1000 coins.
            Assert.False(wallet.Upgrade(true));
            Assert.False(wallet.UpgradeBox(true));
            // Strength costs 25 × the current level: 25, 50, 75 and 100 for levels 1 to 4,
            // reaching level 5, after which upgrading is refused.
            for (int level = 1; level < 5; level++) { Assert.Equal(25 * level, wallet.UpgradeCost); Assert.True(wallet.Upgrade()); }
            Assert.False(wallet.Upgrade());
            // Box capacity goes 3, then 5, then 8, costing 50 and then 100; the third box upgrade
            // is refused.
            Assert.Equal((3, 50), (wallet.BoxCapacity, wallet.BoxUpgradeCost));
            Assert.True(wallet.UpgradeBox());
            Assert.Equal((5, 100), (wallet.BoxCapacity, wallet.BoxUpgradeCost));
            Assert.True(wallet.UpgradeBox());
            Assert.False(wallet.UpgradeBox());
            // 1000 - 250 for strength - 150 for the box leaves 600.
            Assert.Equal((5, 8, 600), (wallet.level, wallet.BoxCapacity, wallet.coins));
        }
    }
}

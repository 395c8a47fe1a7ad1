// Tests of the IMGUI panels the game falls back to when the HUD is disabled: care panel, truck panel and strength shop.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class PanelTests
    {
        [Fact]
        public void WithoutTheHudTheCarePanelTruckPanelAndStrengthShopStillWork()
        {
            using var game = new Game();
            var farmer = Game.Find<FarmerChickenCatching>();
            var wallet = farmer.GetComponent<FarmerStrength>();
            var pen = Game.Pen(ChickenEnclosure.Housing.CoveredCage);
            var truck = Game.Find<ChickenTruckSales>();
            // With MeltatixHUD disabled, the H, L and B keys and the clicks below go through the
            // fallback panels.
            farmer.GetComponent<MeltatixHUD>().enabled = false;
            farmer.transform.position = pen.entry.position;
            var bird = Game.FindAll<WildChickenAgent>().First(b => !b.fierce);
            bird.MarkCaught();
            Assert.True(pen.Admit(bird, farmer.transform));
            // The pen is set to 40% so the refills have something to raise, and the farmer carries
            // one feed sack.
            pen.feed = pen.water = .4f;
            farmer.GetComponent<FarmerSupplies>().Restore(new FarmerSupplies.State { feedSacks = 1, carrying = true });
            game.Wait(.3f);
            game.Press("h");
            // The care panel header names the cage and its count of 1 out of a capacity of 8.
            Assert.True(Game.Shows("Covered cage — 1/8"));
            Assert.True(game.Click("Refill feed (free MVP)"));
            Assert.InRange(pen.feed, .99f, 1f);
            // The water refill runs with a carried bucket holding one fill.
            var bucket = farmer.GetComponent<FarmerWaterBucket>();
            bucket.Restore(new FarmerWaterBucket.State { carrying = true, fills = 1 });
            Assert.True(game.Click("Refill water (free MVP)"));
            Assert.InRange(pen.water, .99f, 1f);
            bucket.Restore(null);
            // Collecting moves the bird from the pen into the farmer's hands.
            Assert.True(game.Click("Collect for truck"));
            Assert.Equal(1, farmer.HeldCount);
            Assert.Equal(0, pen.Count);
            // At (-2.5,0,0), L loads the held bird into the truck. The cargo entry carries the
            // bird's care Id, and the panel shows 1 of 6.
            farmer.transform.position = new Vector3(-2.5f, 0, 0);
            game.Press("l");
            Assert.Equal(bird.GetComponent<ChickenCare>().Id, truck.cargo.Single().id);
            Assert.Equal(0, farmer.HeldCount);
            Assert.True(Game.Shows("Cargo 1/6"));
            Assert.True(game.Click("Dispatch delivery"));
            Assert.True(truck.Delivering);
            // With 30 coins at (6,0,0), the 25-coin upgrade takes the level from 1 to 2 and leaves
            // 5 coins.
            wallet.coins = 30;
            farmer.transform.position = new Vector3(6, 0, 0);
            game.Press("b");
            Assert.True(game.Click("Buy upgrade — 25 coins"));
            Assert.Equal((2, 5), (wallet.level, wallet.coins));
            Assert.True(Game.Shows("Strength upgraded!"));
        }
    }
}

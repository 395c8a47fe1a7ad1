// Tests of chicken care: grade and price rise with food and water kept up, and fall in an empty pen.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class CareTests
    {
        /// <summary>
        /// The bird starts at grade 1 with the pen stocked. 150 one-second care steps bring it to
        /// grade 2, and 200 more bring it to grade 3. In the second loop the pen is refilled before
        /// every step, so it stays full for the whole longer run.
        /// </summary>
        [Fact]
        public void HousedChickenWithFullFeedAndWaterReachesHealthyThenPremium()
        {
            using var game = new Game();
            var pen = Game.Pen(ChickenEnclosure.Housing.OpenPen);
            // ChickenCare is added by hand to a meadow bird, so this test drives care only through
            // AdvanceCare, with the pen passed in and the bird never admitted.
            var care = Game.Find<WildChickenAgent>().gameObject.AddComponent<ChickenCare>();
            pen.RefillFeed(); pen.RefillWater();
            Assert.Equal(1, care.Grade);
            int standard = care.Price;
            for (int i = 0; i < 150; i++) care.AdvanceCare(1f, pen);
            Assert.Equal(2, care.Grade);
            for (int i = 0; i < 200; i++) { pen.RefillFeed(); pen.RefillWater(); care.AdvanceCare(1f, pen); }
            Assert.Equal(3, care.Grade);
            Assert.True(care.Price > standard);
        }

        [Fact]
        public void HousedChickenInAnEmptyPenLosesGradeAndPrice()
        {
            using var game = new Game();
            var pen = Game.Pen(ChickenEnclosure.Housing.OpenPen);
            var bird = Game.Find<WildChickenAgent>();
            var farmer = Game.Find<FarmerMovement>().transform;
            farmer.position = pen.entry.position;
            bird.MarkCaught();
            Assert.True(pen.Admit(bird, farmer));
            var care = bird.GetComponent<ChickenCare>();
            // Full condition plus goodCareSeconds equal to premiumAfter puts the bird straight at
            // grade 3 without simulating the care time.
            care.food = care.water = care.comfort = 1f;
            care.goodCareSeconds = care.premiumAfter;
            Assert.Equal(3, care.Grade);
            int premium = care.Price;
            // Emptying the pen and waiting one second of game time checks that the running game
            // drains a housed bird's food and water, not only direct AdvanceCare calls.
            pen.feed = pen.water = 0f;
            game.Wait(1f);
            Assert.True(care.food < 1f && care.water < 1f);
            // After 300 seconds with no feed or water the bird is back at grade 1 at 5 coins. That
            // is below the 10 coins a grade-1 bird in full condition fetches in the next test.
            for (int i = 0; i < 300; i++) care.AdvanceCare(1f, pen);
            Assert.Equal(1, care.Grade);
            Assert.Equal(5, care.Price);
            Assert.True(care.Price < premium);
        }

        [Fact]
        public void GradeNeedsCareTimeAndConditionPriceFollowsConditionAndFreeRangeAndCareStopsInTransit()
        {
            using var game = new Game();
            var cage = Game.Pen(ChickenEnclosure.Housing.CoveredCage);
            var care = Game.Find<WildChickenAgent>().gameObject.AddComponent<ChickenCare>();
            care.food = care.water = care.comfort = 1f;
            // Price table traced below: full condition and no care time gives grade 1 at 10 coins,
            // healthyAfter gives grade 2 at 20, and premiumAfter gives grade 3 at 35. Free-range
            // time then adds 5, for 40.
            Assert.Equal((1, 10), (care.Grade, care.Price));
            care.goodCareSeconds = care.healthyAfter;
            Assert.Equal((2, 20), (care.Grade, care.Price));
            care.goodCareSeconds = care.premiumAfter;
            Assert.Equal((3, 35), (care.Grade, care.Price));
            care.freeRangeSeconds = care.freeRangeAfter;
            Assert.Equal(40, care.Price);
            // With free range kept, comfort 0 drops the bird to grade 2 at 25. Food and water at
            // .2 then drop it to grade 1 at 8, under the plain 10.
            care.comfort = 0f;
            Assert.Equal((2, 25), (care.Grade, care.Price));
            care.food = care.water = .2f;
            Assert.Equal((1, 8), (care.Grade, care.Price));

            care.food = care.water = 1f;
            // With no pen, 60 seconds drain food by 60/480 to .875 and water by 60/360 to about
            // .833. goodCareSeconds stays at premiumAfter and does not grow past it.
            care.AdvanceCare(60f, null);
            Assert.Equal(1f - 60f / 480, care.food, 4);
            Assert.Equal(1f - 60f / 360, care.water, 4);
            Assert.Equal(care.premiumAfter, care.goodCareSeconds);
            // Food at .3 counts as poor care: 10 seconds take 10 off goodCareSeconds.
            care.food = .3f;
            care.AdvanceCare(10f, null);
            Assert.Equal(care.premiumAfter - 10f, care.goodCareSeconds);

            care.food = care.water = 1f;
            // 300 seconds in the covered cage with full food and water should leave comfort at
            // .88.
            for (int i = 0; i < 300; i++) care.AdvanceCare(1f, cage);
            Assert.Equal(.88f, care.comfort, 3);
            // While inTransit, a 300-second step beside an empty cage leaves food at 1, so no care
            // is applied at all.
            care.inTransit = true;
            cage.feed = 0f;
            care.AdvanceCare(300f, cage);
            Assert.Equal(1f, care.food, 3);
        }
    }
}

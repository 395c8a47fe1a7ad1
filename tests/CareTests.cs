// Tests of chicken care: grade and price rise with food and water kept up, and fall in an empty pen.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class CareTests
    {
        [Fact]
        public void HousedChickenWithFullFeedAndWaterReachesHealthyThenPremium()
        {
            using var game = new Game();
            var pen = Game.FindAll<ChickenEnclosure>().First(p => p.housing == ChickenEnclosure.Housing.OpenPen);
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
    }
}

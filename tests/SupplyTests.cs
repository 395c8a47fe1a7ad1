// Tests of farm supplies: the feed sack, scattering grain and the water bucket, used by key as a player does.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class SupplyTests
    {
        /// <summary>
        /// PenEntrance is used for the open pen's entrance; ten units along x from it is the
        /// covered cage's, as in the water test.
        /// </summary>
        static readonly Vector3 PenEntrance = new Vector3(-5, 0, 5.7f), Well = new Vector3(51, 0, 3.5f);

        /// <summary>
        /// The short wait lets proximity prompts and HUD text update after the move.
        /// </summary>
        static void Go(Game game, Vector3 at) { Game.Find<FarmerStrength>().transform.position = at; game.Wait(.3f); }

        [Fact]
        public void TPoursTheCarriedSackIntoThePenAndQStowsIt()
        {
            using var game = new Game();
            var supplies = Game.Find<FarmerSupplies>();
            var pen = Game.Pen(ChickenEnclosure.Housing.OpenPen);
            // Two sacks, none carried. T away from the pen only picks a sack up, and Q puts it
            // back.
            supplies.Restore(new FarmerSupplies.State { feedSacks = 2 });
            game.Press("t");
            Assert.True(supplies.Carrying);
            game.Press("q");
            Assert.False(supplies.Carrying);
            game.Press("t");
            pen.feed = .3f;
            Go(game, PenEntrance);
            // At the pen, T pours the carried sack: feed goes from 0.3 to 1, sacks drop from 2 to
            // 1, and nothing is carried.
            game.Press("t");
            Assert.Equal(1f, pen.feed);
            Assert.Equal((1, false), (supplies.FeedSacks, supplies.Carrying));
            game.Wait(.3f);
            Assert.True(Game.Shows("Fresh food for Open pen!"));
        }

        [Fact]
        public void GScattersGrainThatNearbyChickensWalkToAndStayDistracted()
        {
            using var game = new Game();
            var farmer = Game.Find<FarmerSupplies>();
            farmer.Restore(new FarmerSupplies.State { grainThrows = 3 });
            var bird = Game.FindAll<WildChickenAgent>().First(b => !b.fierce);
            // The farmer stands 4.5 units along +z from a meadow bird, turned 180° to face it.
            // Grain thrown 2.5 units ahead lands about 2 units from the bird.
            farmer.transform.SetPositionAndRotation(bird.transform.position + new Vector3(0, 0, 4.5f), Quaternion.Euler(0, 180, 0));
            Vector3 grain = farmer.transform.position + farmer.transform.forward * 2.5f;
            game.Press("g");
            Assert.Equal(2, farmer.GrainThrows);
            game.Wait(1f);
            // The farmer walks five units further away, so only the grain keeps the birds nearby.
            farmer.transform.position += new Vector3(0, 0, 5);
            var eaters = Game.FindAll<WildChickenAgent>().Where(b => b.Distracted).ToArray();
            Assert.NotEmpty(eaters);
            game.Wait(5f);
            // Every bird that was distracted stays so for five more seconds, and at least one ends
            // within a unit of the grain.
            Assert.All(eaters, b => Assert.True(b.Distracted));
            Assert.True(eaters.Min(b => Vector3.Distance(b.transform.position, grain)) < 1f);
        }

        [Fact]
        public void RAtTheWellTakesAFullBucketRAtThePenPoursItAndQAtTheWellReturnsIt()
        {
            using var game = new Game();
            var bucket = Game.Find<FarmerWaterBucket>();
            var pen = Game.Pen(ChickenEnclosure.Housing.CoveredCage);
            Go(game, Well);
            // R at the well picks up a bucket holding one fill.
            game.Press("r");
            Assert.Equal((true, 1), (bucket.Carrying, bucket.Fills));
            pen.water = .2f;
            Go(game, PenEntrance + new Vector3(10, 0, 0));
            Assert.True(Game.Shows("Water bucket · Full"));
            // At the covered cage, R pours the one fill: water goes from 0.2 to 1, fills drop to
            // 0, and the empty bucket is still carried.
            game.Press("r");
            Assert.Equal(1f, pen.water);
            Assert.Equal((true, 0), (bucket.Carrying, bucket.Fills));
            Go(game, Well);
            // Q at the well returns the bucket.
            game.Press("q");
            Assert.False(bucket.Carrying);
        }
    }
}

// Tests of wild chickens: the meadow population and its cap, catching, escaping, releasing and housing them in pens.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class ChickenTests
    {
        /// <summary>
        /// Looked up on each use, because every test builds a new Game and scene.
        /// </summary>
        static FarmerChickenCatching Farmer => Game.Find<FarmerChickenCatching>();
        /// <summary>
        /// Picks the first population whose forestPopulation flag is off.
        /// </summary>
        static WildChickenPopulation Meadow => Game.FindAll<WildChickenPopulation>().First(p => !p.forestPopulation);

        [Fact]
        public void MeadowFillsToMaxWildOnTheGroundAwayFromPensAndHouseAndACaughtBirdIsReplaced()
        {
            using var game = new Game();
            var meadow = Meadow;
            var birds = meadow.GetComponentsInChildren<WildChickenAgent>();
            // Every spawned bird counts as wild. Each stands at ground height 0, more than 3 units
            // from the house bounds (squared distance above 9), and outside every pen by a .5
            // margin.
            Assert.Equal(meadow.maxWild, birds.Length);
            Assert.Equal(meadow.maxWild, meadow.WildCount);
            var house = Game.Find<CameraFadeTarget>().GetComponent<Renderer>().bounds;
            foreach (var bird in birds)
            {
                var at = bird.transform.position;
                Assert.Equal(0f, at.y, 2);
                Assert.True(house.SqrDistance(at) > 9f);
                Assert.DoesNotContain(Game.FindAll<ChickenEnclosure>(), pen => pen.ContainsXZ(at, .5f));
            }
            // With respawnSeconds at 2, one catch drops WildCount by one. It is still one short at
            // 1.8 seconds and full again by 2.2 seconds.
            meadow.respawnSeconds = 2f;
            Assert.True(game.Catch(Farmer).IsCaught);
            Assert.Equal(meadow.maxWild - 1, meadow.WildCount);
            game.Wait(1.8f);
            Assert.Equal(meadow.maxWild - 1, meadow.WildCount);
            game.Wait(.4f);
            Assert.Equal(meadow.maxWild, meadow.WildCount);
            // The count of free children equals maxWild while the caught bird is still held, so
            // the replacement is a new bird.
            Assert.Equal(meadow.maxWild, meadow.GetComponentsInChildren<WildChickenAgent>().Count(b => !b.IsCaught));
        }

        [Fact]
        public void EHoldsAChickenAThirdIsRefusedQReleasesOneAndTheMeterFreesTheOther()
        {
            using var game = new Game();
            var farmer = Farmer;
            var first = game.Catch(farmer);
            Assert.True(first.IsCaught);
            // The first catch moves FarmQuests to step 1, and its completion text shows within .3
            // seconds.
            Assert.Equal(1, FarmQuests.Instance.Step);
            game.Wait(.3f);
            Assert.True(Game.Shows("Catch your first chicken complete"));
            // Both hands hold at most two birds. The third E press leaves its bird free, and the
            // farmer's message says why.
            var second = game.Catch(farmer);
            var third = game.Catch(farmer);
            Assert.Equal(2, farmer.HeldCount);
            Assert.False(third.IsCaught);
            Assert.Contains("Both hands are full", farmer.CurrentMessage);

            // Q releases the second, most recent catch. It lands on the ground 1.4 to 2 units from
            // the farmer and counts as wild again.
            int wild = Meadow.WildCount;
            game.Press("q");
            Assert.Equal(1, farmer.HeldCount);
            Assert.False(second.IsCaught);
            Assert.Equal(0f, second.transform.position.y, 2);
            Assert.InRange(Vector3.Distance(second.transform.position, farmer.transform.position), 1.4f, 2f);
            Assert.Equal(wild + 1, Meadow.WildCount);

            // With one bird held, the meter rises about 1/45 per second. This matches the 45
            // seconds EscapeSeconds(false, 1) returns in the strength test.
            float meter = farmer.EscapeProgress(0);
            game.Wait(1f);
            Assert.InRange(farmer.EscapeProgress(0) - meter, .9f / 45, 1.1f / 45);
            Assert.True(Game.Shows("1/2 carried"));
            // After roughly 39 seconds of struggle the bird is still held. 20 more take it past
            // 45, and it wriggles free.
            farmer.AdvanceStruggle(38f);
            Assert.Equal(1, farmer.HeldCount);
            farmer.AdvanceStruggle(20f);
            Assert.Equal(0, farmer.HeldCount);
            Assert.False(first.IsCaught);
            Assert.Contains("wriggled free", farmer.CurrentMessage);
        }

        [Fact]
        public void HoldingFThreeSecondsAtTheEntrancePensHeldChickensAndAFullPenRefuses()
        {
            using var game = new Game();
            var farmer = Farmer;
            var pen = Game.Pen(ChickenEnclosure.Housing.OpenPen);
            farmer.transform.position = pen.entry.position;
            game.Catch(farmer);
            game.Catch(farmer);
            // Holding F for 2.5 seconds places nothing. 3.1 seconds pens both held birds at once,
            // and each resident's Home is this pen with the bird standing inside it.
            game.Press("f", 2.5f);
            Assert.Equal(2, farmer.HeldCount);
            game.Press("f", 3.1f);
            Assert.Equal(0, farmer.HeldCount);
            Assert.Equal(2, pen.Count);
            Assert.All(Game.FindAll<FarmChickenResident>(), r => Assert.True(r.Home == pen && pen.ContainsXZ(r.transform.position)));
            Assert.Equal(2, FarmQuests.Instance.Step);

            // Lowering capacity to the current count of 2 makes the pen full. The third bird stays
            // in hand and the full message shows.
            pen.capacity = 2;
            game.Catch(farmer);
            game.Press("f", 3.1f);
            Assert.Equal(1, farmer.HeldCount);
            Assert.Equal(2, pen.Count);
            Assert.True(Game.Shows("Enclosure full"));
        }

        [Fact]
        public void EscapeSecondsGrowWithStrengthAndShrinkWithBothHandsFull()
        {
            using var game = new Game();
            var strength = Game.Find<FarmerStrength>();
            // At the starting strength the four cases give 45, 18, 7 and 5 seconds.
            Assert.Equal(45f, strength.EscapeSeconds(false, 1));
            Assert.Equal(18f, strength.EscapeSeconds(true, 1));
            Assert.Equal(7f, strength.EscapeSeconds(false, 2));
            Assert.Equal(5f, strength.EscapeSeconds(true, 2));
            // Level 2 turns 7 into 9 and 5 into 6.5, and scales 45 by 1.65. Level 3 gives 18 × 2.3
            // / 1.2 for the (true, 2) case.
            strength.level = 2;
            Assert.Equal(9f, strength.EscapeSeconds(false, 2));
            Assert.Equal(6.5f, strength.EscapeSeconds(true, 2));
            Assert.Equal(45f * 1.65f, strength.EscapeSeconds(false, 1), 3);
            strength.level = 3;
            Assert.Equal(18f * 2.3f / 1.2f, strength.EscapeSeconds(true, 2), 3);
        }

        [Fact]
        public void PenAdmitsOnlyCaughtBirdsAtItsEntranceUpToCapacityAndKeepsThemInside()
        {
            using var game = new Game();
            var farmer = Farmer.transform;
            var pen = Game.Pen(ChickenEnclosure.Housing.CoveredCage);
            var birds = Meadow.GetComponentsInChildren<WildChickenAgent>().Take(3).ToArray();
            farmer.position = pen.entry.position;
            // Admit needs both a caught bird and the farmer at the entry. An uncaught bird at the
            // entry is refused, and so is a caught bird while the farmer stands at the origin.
            Assert.False(pen.Admit(birds[0], farmer));
            foreach (var bird in birds) bird.MarkCaught();
            farmer.position = Vector3.zero;
            Assert.False(pen.Admit(birds[0], farmer));
            farmer.position = pen.entry.position;
            // Capacity 2 admits two birds and refuses the third, and admission sets the bird's
            // hasBeenHoused.
            pen.capacity = 2;
            Assert.True(pen.Admit(birds[0], farmer));
            Assert.True(pen.Admit(birds[1], farmer));
            Assert.False(pen.Admit(birds[2], farmer));
            Assert.Equal(2, pen.Count);
            Assert.True(birds[0].GetComponent<ChickenCare>().hasBeenHoused);
            // After 8 seconds both housed birds still pass the pen's InMeadow check. The meadow's
            // Surface rejects the pen position, and a housed bird cannot be caught.
            game.Wait(8f);
            Assert.All(birds.Take(2), b => Assert.True(pen.InMeadow(b.transform.position)));
            Assert.False(Meadow.Surface(pen.transform.position, out _));
            Assert.False(Farmer.TryCatch(birds[0]));
            // Destroying a housed bird drops it from the pen's Count within .1 seconds.
            Object.Destroy(birds[1].gameObject);
            game.Wait(.1f);
            Assert.Equal(1, pen.Count);
        }

        [Fact]
        public void PlacingHoldCancelsWhenFIsReleasedOrTheHeldCountChangesAndWaitsForARelease()
        {
            using var game = new Game();
            var farmer = Farmer;
            var hold = farmer.GetComponent<FarmerFarmInteraction>();
            var pen = Game.Pen(ChickenEnclosure.Housing.OpenPen);
            farmer.transform.position = pen.entry.position;
            // With no bird held, holding F makes no progress.
            hold.AdvanceHold(pen, true, 1f);
            Assert.Equal(0f, hold.HoldProgress);
            game.Catch(farmer);
            // Progress is held time over 3 seconds, so 2 seconds read 2/3. Letting go of F resets
            // it to 0.
            hold.AdvanceHold(pen, true, 2f);
            Assert.Equal(2f / 3, hold.HoldProgress, 3);
            hold.AdvanceHold(pen, false, 0f);
            Assert.Equal(0f, hold.HoldProgress);
            hold.AdvanceHold(pen, true, 2f);
            // Catching another bird changes the held count mid-hold and restarts progress. 1.5
            // seconds later it reads .5, and 1.5 more complete the placing of both birds.
            Assert.True(farmer.TryCatch(Game.Beside(farmer)));
            hold.AdvanceHold(pen, true, 1.5f);
            Assert.Equal(.5f, hold.HoldProgress, 3);
            hold.AdvanceHold(pen, true, 1.5f);
            Assert.Equal(2, pen.Count);
            // After a completed placing, keeping F down does nothing even for 5 seconds. F must be
            // released and pressed again, and then 3 seconds pen the new bird.
            Assert.True(farmer.TryCatch(Game.Beside(farmer)));
            hold.AdvanceHold(pen, true, 5f);
            Assert.Equal(1, farmer.HeldCount);
            hold.AdvanceHold(pen, false, 0f);
            hold.AdvanceHold(pen, true, 3f);
            Assert.Equal(0, farmer.HeldCount);
        }

        [Fact]
        public void WildPopulationsStopSpawningAtTheGlobalCapAndRetryWhenABirdLeaves()
        {
            using var game = new Game();
            var meadow = Meadow;
            var go = new GameObject("More chickens");
            // The extra population is built on an inactive object, so its prefab, ground and
            // meadows are copied from the meadow before SetActive(true) runs its Awake and
            // OnEnable.
            go.SetActive(false);
            var extra = go.AddComponent<WildChickenPopulation>();
            extra.chickenPrefab = meadow.chickenPrefab;
            extra.ground = meadow.ground;
            extra.meadows = meadow.meadows;
            extra.maxWild = 60;
            go.SetActive(true);
            game.Wait(.1f);
            // Spawning stops at the shared cap, and the extra population records the birds it
            // still owes as PendingReplacements.
            Assert.Equal(WildChickenPopulation.GlobalWildCap, WildChickenPopulation.GlobalWildCount);
            Assert.Equal(60 - extra.WildCount, extra.PendingReplacements);
            // Catching one bird frees one slot under the cap.
            meadow.SaveBirds[0].MarkCaught();
            Assert.Equal(WildChickenPopulation.GlobalWildCap - 1, WildChickenPopulation.GlobalWildCount);
            // Only spawning matters here: the fifty birds stand still to keep the test quick.
            foreach (var bird in Game.FindAll<WildChickenAgent>()) bird.enabled = false;
            // Within 5 seconds a pending replacement fills that slot again.
            game.Wait(5f);
            Assert.Equal(WildChickenPopulation.GlobalWildCap, WildChickenPopulation.GlobalWildCount);
        }
    }
}

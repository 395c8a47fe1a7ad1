// Tests of the first-day quests: the five steps done as a player does them, with rewards, tracker and journal, and their order rules.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class QuestTests
    {
        // Stands beside the bird and presses E until it is caught (a bird may flutter off once first).
        static void Catch(Game game, bool forest)
        {
            // The bird is chosen by matching its fierce flag to the forest argument, so passing
            // true picks a forest bird and false picks a meadow bird; caught birds are skipped.
            var farmer = Game.Find<FarmerChickenCatching>();
            var bird = Game.FindAll<WildChickenAgent>().First(b => b.fierce == forest && !b.IsCaught);
            // Up to four tries, one second apart, stopping as soon as the bird is caught. The
            // farmer is moved one unit behind the bird on z before each press, because the bird
            // may have moved since the last try.
            for (int i = 0; i < 4 && !bird.IsCaught; i++)
            {
                game.Wait(1);
                farmer.transform.SetPositionAndRotation(bird.transform.position + new Vector3(0, 0, -1), Quaternion.identity);
                game.Press("e");
            }
            Assert.True(bird.IsCaught);
        }

        [Fact]
        public void TheFiveFirstDayStepsCompleteInOrderPayTheirRewardsAndShowInTrackerAndJournal()
        {
            using var game = new Game();
            var quests = Game.Find<FarmQuests>();
            var wallet = Game.Find<FarmerStrength>();
            var pen = Game.Pen(ChickenEnclosure.Housing.OpenPen);
            // Short waits like this one let the HUD redraw before Shows reads its text.
            game.Wait(.3f);
            Assert.True(Game.Shows("YOUR FIRST DAY  ·  1 / 5"));
            // The guide panel covers the tracker at the start, so it is hidden before the tracker
            // line is checked.
            game.Click("Hide guide");
            game.Wait(.3f);
            Assert.True(Game.Shows("First Day · 0 of 5 complete\nCurrent: Catch your first chicken"));
            Catch(game, false);
            // Coins run 5, 10, 20, 35, 55 across the five steps, so the rewards are 5, 5, 10, 15
            // and 20.
            Assert.Equal((1, 5), (quests.Step, wallet.coins));
            game.Wait(.3f);
            Assert.True(Game.Shows("Catch your first chicken complete! +5 coins"));
            Assert.True(Game.Shows("Current: Give it a home"));
            // FarmerStrength sits on the farmer's object, so moving its transform moves the
            // farmer. Holding F for 3.2 seconds at the pen entry houses the carried bird.
            wallet.transform.position = pen.entry.position;
            game.Press("f", 3.2f);
            Assert.Equal((2, 10), (quests.Step, wallet.coins));
            // The pen is half full of feed and water so that both care tasks have something to do.
            // A carried sack poured with T completes one task, and a one-fill bucket poured with R
            // completes the other, which finishes step three.
            pen.feed = pen.water = .5f;
            Game.Find<FarmerSupplies>().Restore(new FarmerSupplies.State { feedSacks = 1, carrying = true });
            game.Press("t");
            game.Wait(.3f);
            Assert.True(Game.Shows("Care tasks: 1 of 2 done"));
            Game.Find<FarmerWaterBucket>().Restore(new FarmerWaterBucket.State { carrying = true, fills = 1 });
            game.Wait(.3f);
            game.Press("r");
            Assert.Equal((3, 20), (quests.Step, wallet.coins));
            Assert.True(game.Click("Open quest journal"));
            Assert.True(Game.Shows("COMPLETED · +10 coins received"));
            Assert.True(Game.Shows("IN PROGRESS · QUEST 4 OF 5"));
            Assert.True(Game.Shows("REWARD  ·  15 coins"));
            game.Press("escape");
            // Deliveries add up across reports: 2 and then 1 reach the target of three, and 20 +
            // 15 gives 35 coins.
            FarmQuests.Report("delivered", 2);
            game.Wait(.3f);
            Assert.True(Game.Shows("Delivered: 2 of 3 chickens"));
            FarmQuests.Report("delivered", 1);
            Assert.Equal((4, 35), (quests.Step, wallet.coins));
            wallet.transform.position = new Vector3(51, 0, 3.5f);
            game.Wait(.3f);
            game.Press("q");
            // The forest step is a catch of a fierce bird, and its 20 coins bring the total to 55.
            Catch(game, true);
            Assert.Equal((5, 55), (quests.Step, wallet.coins));
            game.Wait(.3f);
            Assert.True(Game.Shows("First Day complete!\n5 of 5 quests completed"));
            Assert.Contains("✓ Complete · Into the forest", quests.Journal);
        }

        [Fact]
        public void OnlyTheActiveStepsActionCountsAndDeliveriesStopAtThree()
        {
            using var game = new Game();
            var quests = Game.Find<FarmQuests>();
            var wallet = Game.Find<FarmerStrength>();
            // Actions that do not belong to the active step are ignored. Housing and deliveries
            // sent before the first catch leave the step at 0, and so does a forest catch.
            quests.Apply("house");
            quests.Apply("delivered", 3);
            Assert.Equal(0, quests.Step);
            quests.Apply("forest");
            quests.Apply("catch");
            Assert.Equal(1, quests.Step);
            quests.Apply("house");
            // A second food report changes nothing. Step two only advances once water is also
            // done.
            quests.Apply("food");
            quests.Apply("food");
            Assert.Equal((2, true, false), (quests.Step, quests.FoodDone, quests.WaterDone));
            quests.Apply("water");
            quests.Apply("delivered", 2);
            Assert.Equal("2 of 3 chickens delivered\nCounts when the truck returns.", quests.ObjectiveProgress);
            // Reporting 5 more on top of 2 ends the step. The captured state still passes
            // Validate, so the stored delivery count stays within the allowed range.
            quests.Apply("delivered", 5);
            FarmQuests.Validate(quests.Capture());
            Assert.Equal(4, quests.Step);
            // A catch at step four is a finished step's action and does not move progress.
            quests.Apply("catch");
            Assert.Equal(4, quests.Step);
            // The second forest report pays nothing more, so the coins equal the 55 earned in the
            // played-through run.
            quests.Apply("forest");
            quests.Apply("forest");
            Assert.Equal((5, 55), (quests.Step, wallet.coins));
        }
    }
}

// Tests of the game's sound: farm ambience and its menu duck, UI and footstep clips, chicken catch/hop, crate, truck engine and horn.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class SoundTests
    {
        /// <summary>
        /// Returns the first playing source whose clip name starts with the prefix, or null.
        /// </summary>
        static AudioSource Playing(string clip) =>
            Game.FindAll<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip && s.clip.name.StartsWith(clip));

        // Boots from the splash (the sound singletons start at boot) and starts a new farm from the silent home screen.
        static Game NewFarm()
        {
            // Game(null) boots from the splash rather than a scene. After 4.5 seconds the home
            // screen is up and forest birds are not playing.
            var game = new Game(null);
            game.Wait(4.5f);
            Assert.Null(Playing("forest_birds"));
            Assert.True(game.Click("New Game"));
            Assert.Equal(.35f, Playing("click_001").volume);
            Assert.True(game.Click("Start new farm"));
            Assert.NotNull(Playing("confirmation_001"));
            // The wait covers the load into the farm scene.
            game.Wait(2.5f);
            Assert.Equal("SampleScene", Game.Scene);
            return game;
        }

        [Fact]
        public void AmbienceFadesInOnTheFarmDucksUnderAMenuAndWalkingPlaysFootsteps()
        {
            using var game = NewFarm();
            var birds = Playing("forest_birds");
            // Volume is sampled at arrival and three seconds later. The early value lying strictly
            // between 0.01 and just under the later one shows a fade-in.
            float early = birds.volume;
            game.Wait(3f);
            float full = birds.volume;
            Assert.InRange(early, .01f, full - .01f);
            Assert.True(Playing("summer_day").volume > 0f);
            // H opens a menu. After two seconds the birds still play, at no less than half their
            // full volume and below full. The second H closes the menu before walking.
            game.Press("h");
            game.Wait(2f);
            Assert.True(birds.isPlaying);
            Assert.InRange(birds.volume, .5f * full, full - .01f);
            game.Press("h");
            game.Press("w", 1.5f);
            Assert.NotNull(Playing("footstep_grass_"));
        }

        [Fact]
        public void ChickenHopAndCatchPlayTheirClipsAndPackingABoxPlaysTheCrate()
        {
            using var game = NewFarm();
            var farmer = Game.Find<FarmerChickenCatching>();
            // Setting escape chance to 1 makes a catch attempt likely to make the bird hop. The
            // loop tries each bird in turn, and if it is not airborne presses Q and waits before
            // the next.
            foreach (var flock in Game.FindAll<WildChickenPopulation>()) flock.escapeFlightChance = 1f;
            game.Wait(1.5f);
            WildChickenAgent hopper = null;
            foreach (var bird in Game.FindAll<WildChickenAgent>())
            {
                farmer.transform.position = bird.transform.position - bird.transform.forward;
                game.Press("e");
                if (bird.IsAirborne) { hopper = bird; break; }
                game.Press("q");
                game.Wait(.6f);
            }
            Assert.NotNull(Playing("chicken_jump_boing"));
            Assert.NotNull(Playing("chicken_wings"));
            game.Wait(1f);
            farmer.transform.position = hopper.transform.position - hopper.transform.forward;
            Assert.True(farmer.TryCatch(hopper)); // by name: another bird may stand nearer than the landed one
            Assert.NotNull(Playing("chicken_catch_surprise"));
            var pen = Game.Pen(ChickenEnclosure.Housing.OpenPen);
            // At the pen entry, F houses the landed bird, and packing from the H menu plays the
            // crate clip at 0.4.
            farmer.transform.position = pen.entry.position;
            game.Press("f", 3.3f);
            game.Press("h");
            Assert.True(game.Click("Pack"));
            Assert.Equal(.4f, Playing("impactWood_light_000").volume);
        }

        [Fact]
        public void TruckEngineRunsWhileDrivingAndHornsWhenTheFarmerBlocksIt()
        {
            using var game = new Game();
            var driver = Game.Find<TruckRouteDriver>();
            var engine = Game.FindAll<AudioSource>().First(s => s.clip && s.clip.name == "truck_soft_engine");
            Assert.False(engine.isPlaying);
            // The engine is silent until a trip begins, then plays with nonzero volume.
            Assert.True(driver.BeginTrip());
            game.Wait(1f);
            Assert.True(engine.isPlaying);
            Assert.True(engine.volume > 0f);
            // The farmer stands five units ahead of the truck. Frames step for at most 180 until
            // the truck waits and the horn plays.
            Game.Find<FarmerMovement>().transform.position = driver.transform.position + driver.transform.forward * 5f;
            for (int i = 0; i < 180 && !(driver.WaitingForFarmer && Playing("truck_cute_horn")); i++) Engine.Frame();
            Assert.True(driver.WaitingForFarmer);
            Assert.Equal(.36f, Playing("truck_cute_horn").volume);
        }
    }
}

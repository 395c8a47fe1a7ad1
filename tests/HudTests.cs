// Tests of the farm HUD: prompts and pins by where the farmer stands, the handbook, and the pause menu.
using System.IO;
using System.Linq;
using Meltatix;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Cluckheaven.Tests
{
    public class HudTests
    {
        static void StandAt(Game game, float x, float z)
        {
            // Moves the object that carries MeltatixHUD, which the panel test shows is the farmer,
            // then waits .3 seconds for prompts to refresh.
            Game.Find<MeltatixHUD>().transform.position = new Vector3(x, 0, z);
            game.Wait(.3f);
        }

        [Fact]
        public void PromptsAndPinsFollowTheFarmerAndHOpensTheHandbook()
        {
            using var game = new Game();
            // At the start the catch prompt and the full food pin show. (-6,3) offers box loading
            // and (7,0) the shop, while at (56,0) the food pin is gone.
            Assert.Contains("Catch chicken", Game.Screen);
            Assert.Contains("[Farm Food 100%]", Game.Screen);
            StandAt(game, -6, 3);
            Assert.Contains("Load chicken box", Game.Screen);
            StandAt(game, 7, 0);
            Assert.Contains("Feed, grain & upgrades", Game.Screen);
            StandAt(game, 56, 0);
            Assert.False(Game.Shows("[Farm Food"));
            // With the open pen's feed at .2, standing at (-5,5) shows chicken care and a 20% pin
            // with a warning mark.
            Game.Pen(ChickenEnclosure.Housing.OpenPen).feed = .2f;
            StandAt(game, -5, 5);
            Assert.Contains("Chicken care", Game.Screen);
            Assert.Contains("[Farm Food 20% !]", Game.Screen);
            // H toggles the handbook open and then closed.
            game.Press("h");
            Assert.True(Game.Shows("A happy home"));
            Assert.True(Game.Shows("Room to roam"));
            game.Press("h");
            Assert.False(Game.Shows("A happy home"));
        }

        [Fact]
        public void EscPausesTimeSetsVolumesAndSaveReturnsHome()
        {
            using var game = new Game();
            // Pausing sets timeScale to 0, and Time.time stays put through a second of waiting.
            game.Press("escape");
            Assert.True(Game.Shows("Take a little breather"));
            float paused = Time.time;
            game.Wait(1f);
            Assert.Equal((0f, paused), (Time.timeScale, Time.time));
            // Each slider drives its own volume: the listener, the bird ambience and the music.
            game.Click("Sound settings");
            UIDriver.Slide("Master volume", .3f);
            UIDriver.Slide("Bird ambience", .5f);
            UIDriver.Slide("Background music", .2f);
            Assert.Equal((.3f, .5f, .2f), (AudioListener.volume, FarmAmbience.BirdVolume, FarmAmbience.MusicVolume));
            game.Click("Back");
            // Escape again resumes, and time advances by about the second waited.
            game.Press("escape");
            game.Wait(1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Time.time > paused + .9f);
            // The fresh data folder holds no save until the save action runs.
            string save = FarmSaveSystem.Instance.SavePath;
            Assert.False(File.Exists(save));
            game.Press("escape");
            // The save file exists after both clicks, and the scene switches to HomeScreen within
            // two seconds.
            game.Click("Save & return home");
            game.Click("Save & return home");
            Assert.True(File.Exists(save));
            game.Wait(2f);
            Assert.Equal("HomeScreen", Game.Scene);
        }
    }
}

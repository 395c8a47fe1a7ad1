// Tests of the studio splash and the home screen menu: continue, new farm, settings, credits and quit.
using System.IO;
using Meltatix;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Cluckheaven.Tests
{
    public class MenuTests
    {
        [Fact]
        public void SplashWaitsItsDurationThenOpensTheHomeScreen()
        {
            // A null scene boots to the splash. It is still showing at 2.5 seconds and replaced by
            // the home screen by 4.5, with the splash object gone.
            using var game = new Game(null);
            game.Wait(2.5f);
            Assert.Equal("StudioSplash", Game.Scene);
            game.Wait(2f);
            Assert.Equal("HomeScreen", Game.Scene);
            Assert.False(Game.Find<StudioSplash>());
            Assert.True(Game.Shows("[New Game]"));
        }

        [Fact]
        public void HomeWithoutSaveDisablesContinueAndRunsSettingsCreditsAndQuit()
        {
            using var game = new Game("HomeScreen");
            // With no save file, Continue is listed as disabled.
            Assert.Contains("[Continue] (disabled)", Game.Screen);
            string url = null;
            // Opened links are caught through Engine.UrlOpened; the credits' music source link is
            // checked.
            Engine.UrlOpened += u => url = u;
            game.Click("Credits");
            game.Click("Music source");
            Assert.Contains("incompetech.com", url);
            game.Click("Back");
            game.Click("Settings");
            // The settings slider sets the master volume after one frame.
            Assert.True(UIDriver.Slide("Master volume", .4f));
            Engine.Frame();
            Assert.Equal(.4f, AudioListener.volume);
            game.Click("Back");
            // Quit only sets QuitRequested. After a reset on the same data folder, the
            // Cluckheaven.Volume pref still reads .4 rather than its default of 1.
            game.Click("Quit");
            Assert.True(Engine.QuitRequested);
            Engine.Reset(game.Data);
            Assert.Equal(.4f, PlayerPrefs.GetFloat("Cluckheaven.Volume", 1f));
        }

        [Fact]
        public void NewGameArchivesTheExistingSaveAndOpensTheFarm()
        {
            // Seeding farm-save-v2.sav makes Continue available.
            using var game = new Game("HomeScreen", data => File.WriteAllText(Path.Combine(data, "farm-save-v2.sav"), "old farm"));
            Assert.Contains("[Continue]", Game.Screen);
            // Starting a new farm moves the old save into SaveArchives as its only file, with its
            // text unchanged, and removes it from the folder root.
            game.Click("New Game");
            game.Click("Start new farm");
            game.Wait(2f);
            Assert.Equal("SampleScene", Game.Scene);
            var archived = Directory.GetFiles(Path.Combine(game.Data, "SaveArchives"), "*", SearchOption.AllDirectories);
            Assert.Equal("old farm", File.ReadAllText(Assert.Single(archived)));
            Assert.False(File.Exists(Path.Combine(game.Data, "farm-save-v2.sav")));
        }
    }
}

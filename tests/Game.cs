// Test helper: a fresh stand-in engine with its own persistent data folder, playing one of the host's real scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cluckheaven.Example;
using Meltatix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cluckheaven.Tests
{
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// Each Game gets its own randomly named folder under the temp path, so one test's saved
        /// files never meet another's.
        /// </summary>
        public readonly string Data = Path.Combine(Path.GetTempPath(), "cluckheaven-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// prepare runs after the folder exists and before Engine.Reset, so a test can seed files
        /// such as a save for the engine to find. A null scene calls Engine.Boot, which the menu
        /// tests expect to start on the splash. LoadScene takes effect on the next frame, and the
        /// last frame runs once inside the loaded scene.
        /// </summary>
        public Game(string scene = "SampleScene", Action<string> prepare = null)
        {
            Directory.CreateDirectory(Data);
            prepare?.Invoke(Data);
            Engine.Reset(Data);
            Scenes.Register();
            if (scene == null) Engine.Boot(); else { SceneManager.LoadScene(scene); Engine.Frame(); }
            Engine.Frame();
        }

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();
        public static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>();
        public static string Scene => SceneManager.GetActiveScene().name;
        public static List<string> Screen => UIDriver.DisplayedText();
        public static bool Shows(string text) => Screen.Any(line => line.Contains(text));
        /// <summary>
        /// Returns the first pen with that housing; First throws if the scene has none.
        /// </summary>
        public static ChickenEnclosure Pen(ChickenEnclosure.Housing housing) => FindAll<ChickenEnclosure>().First(p => p.housing == housing);

        // Brings a free meadow chicken right in front of the farmer, with its panic hop switched off.
        public static WildChickenAgent Beside(Component farmer)
        {
            // The filter wants a grounded, free, non-fierce bird with an Owner, because the
            // owner's escape chance is zeroed below.
            var bird = FindAll<WildChickenAgent>().First(b => b.isActiveAndEnabled && !b.IsCaught && !b.fierce && !b.IsAirborne && b.Owner);
            bird.extraHopChance = 0;
            bird.Owner.escapeFlightChance = 0;
            bird.transform.position = farmer.transform.position + farmer.transform.forward;
            return bird;
        }

        /// <summary>
        /// E is pressed with the bird one unit ahead. Callers check IsCaught, since a catch can be
        /// refused.
        /// </summary>
        public WildChickenAgent Catch(Component farmer) { var bird = Beside(farmer); Press("e"); return bird; }

        public void Wait(float seconds) => Engine.Wait(seconds);

        // Holds the keys ("leftShift+w") for that much game time, or one frame, then lets go.
        public void Press(string keys, float seconds = 0f)
        {
            Engine.SetKeys(keys.Split('+'));
            if (seconds <= 0f) Engine.Frame(); else Engine.Wait(seconds);
            // The keys are cleared and one more frame runs, so the release is seen before the next
            // step.
            Engine.SetKeys();
            Engine.Frame();
        }

        /// <summary>
        /// Two frames after the click let the UI react before the caller asserts. The result is
        /// what UIDriver.Click reported.
        /// </summary>
        public bool Click(string text) { bool clicked = UIDriver.Click(text); Engine.Frame(); Engine.Frame(); return clicked; }

        public void Dispose()
        {
            // Resetting the engine comes before the delete. An IOException from the delete is
            // swallowed, so cleanup never fails a test.
            Engine.Reset(Data);
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}

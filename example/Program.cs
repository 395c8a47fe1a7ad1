// Cluckheaven host: registers the game's scenes, starts the first one and plays frames from commands typed on standard input.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Cluckheaven.Example
{
    /// <summary>
    /// Turns each line of standard input into one command that sets keys, moves the mouse, clicks
    /// or slides a UI control, and then advances frames.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Scenes and both event listeners are set up before Boot, so any scene Boot loads is
        /// already registered and reported.
        /// </summary>
        public static void Main()
        {
            Scenes.Register();
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[scene] " + scene.name);
            Engine.UrlOpened += url => Console.WriteLine("[url] " + url);
            Engine.Boot();
            string line;
            // QuitRequested is tested before ReadLine, so no further line is read once a command
            // has quit.
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                try { Run(line.Trim()); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
                {
                    // Calling SetKeys with no keys, as the press case does after its frame, clears
                    // keys left set by a press whose SECONDS failed to parse.
                    Engine.SetKeys();
                    // An ArgumentOutOfRangeException comes from malformed input, such as slide
                    // with no space, so it gets the usage line; any other argument error shows its
                    // own message.
                    bool known = e is ArgumentException && !(e is ArgumentOutOfRangeException);
                    Console.WriteLine("[?] " + line + ": " + (known ? e.Message : "press KEYS [SECONDS] | mouse DX DY | click TEXT | slide LABEL VALUE | wait SECONDS | screen | quit"));
                }
            }
            // At end of input without a quit command, Quit is still called once.
            if (!Engine.QuitRequested) Engine.Quit();
        }

        /// <summary>
        /// Invariant culture makes 0.5 parse the same under any locale; a bad number throws
        /// FormatException, which Main catches.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        static void Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            // rest keeps everything after the command word, inner spaces included: click Start
            // game gives Start game.
            string rest = line.Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "press":
                    // Keys are joined by plus: press W+Shift 2 sets W and Shift, waits 2 seconds,
                    // then clears them.
                    Engine.SetKeys(words[1].Split('+'));
                    if (words.Length > 2) Engine.Wait(F(words[2])); else Engine.Frame();
                    Engine.SetKeys();
                    break;
                case "mouse":
                    Engine.MoveMouse(new Vector2(F(words[1]), F(words[2])));
                    Engine.Frame();
                    break;
                case "click":
                    if (rest.Length == 0) throw new FormatException();
                    if (!UIDriver.Click(rest)) Console.WriteLine("[click] no displayed, enabled button: " + rest);
                    Engine.Frame();
                    break;
                case "slide":
                    // The value is the last word and the label may hold spaces: slide Music volume
                    // 0.5 gives label Music volume and value 0.5; with no space, cut is -1 and
                    // Substring throws.
                    int cut = rest.LastIndexOf(' ');
                    if (!UIDriver.Slide(rest.Substring(0, cut), F(rest.Substring(cut + 1)))) Console.WriteLine("[slide] no displayed slider: " + rest.Substring(0, cut));
                    Engine.Frame();
                    break;
                case "wait": Engine.Wait(F(words[1])); break;
                case "screen": Show(); break;
                case "quit": Engine.Quit(); break;
                default: throw new FormatException();
            }
        }

        static void Show()
        {
            Console.WriteLine("[screen] " + SceneManager.GetActiveScene().name + " · " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s");
            // Each line of a multi-line text is indented so it stays under its entry.
            foreach (var text in UIDriver.DisplayedText()) Console.WriteLine("  " + text.Replace("\n", "\n  "));
        }
    }
}

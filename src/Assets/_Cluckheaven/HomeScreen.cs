/*
 * Builds the main menu in UI Toolkit at runtime and keeps it disabled until no StudioSplash
 * remains. The buttons open one modal card at a time through Dialog and Close. Continue and New
 * Game both lead to LoadGame, which hands the scene change to FarmSceneTransition and re-enables
 * the menu through a failure callback. A FarmSaveProfile created in Awake decides whether Continue
 * is enabled and is asked to start a new farm before the load. The Settings sliders write the
 * master, bird and music levels as they move.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;
using Cursor = UnityEngine.Cursor;

namespace Meltatix
{
    // Main menu: continue, new farm, settings, credits and quit.
    public sealed class HomeScreen : MonoBehaviour
    {
        public Camera menuCamera;
        public string gameplayScene = "SampleScene";
        public float driftAmount = .35f;
        public float driftSpeed = .12f;
        Vector3 origin;
        Quaternion rotation;
        VisualElement root;
        VisualElement modal;
        Label message;
        PanelSettings panel;
        /// <summary>
        /// Blocks a second load while one is in flight; only the failure callback clears it.
        /// </summary>
        bool loading;
        FarmSaveProfile profile;
        bool HasSave => profile.HasSave;

        /// <summary>
        /// Created in Awake so HasSave is ready when Start builds the buttons.
        /// </summary>
        void Awake() => profile = new FarmSaveProfile();

        IEnumerator Start()
        {
            // Resets state an earlier scene may have left behind: the time scale, the master
            // volume and the cursor.
            Time.timeScale = 1f;
            AudioListener.volume = PlayerPrefs.GetFloat("Cluckheaven.Volume", 1f);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            panel = ScriptableObject.CreateInstance<PanelSettings>();
            panel.scaleMode = PanelScaleMode.ScaleWithScreenSize;
            panel.referenceResolution = new Vector2Int(1600, 900);
            // Weighs width and height equally when scaling from the 1600×900 reference.
            panel.match = .5f;
            panel.themeStyleSheet = Resources.Load<ThemeStyleSheet>("MeltatixTheme");
            var document = gameObject.AddComponent<UIDocument>();
            document.panelSettings = panel;
            // This sorting order is below the transition veil's 10000, so a fade covers the menu.
            document.sortingOrder = 500;
            root = document.rootVisualElement;
            root.style.flexGrow = 1;
            root.AddToClassList("home");
            root.styleSheets.Add(Resources.Load<StyleSheet>("HomeScreen"));
            root.Add(new HomeScreenArt());
            var font = Resources.Load<Font>("Kalam-Regular");
            if (font) root.style.unityFontDefinition = FontDefinition.FromFont(font);
            var title = new Label("Cluckheaven");
            title.AddToClassList("logo");
            root.Add(title);
            var bottom = new VisualElement();
            bottom.AddToClassList("bottom-menu");
            root.Add(bottom);
            var mainMenu = new VisualElement();
            mainMenu.AddToClassList("menu-row");
            bottom.Add(mainMenu);
            var resume = Button(mainMenu, "Continue", LoadGame);
            // Continue is disabled without a save, and focus then goes to New Game, the second
            // button in the row.
            resume.SetEnabled(HasSave);
            Button(mainMenu, "New Game", ConfirmNew);
            Button(mainMenu, "Settings", Settings);
            Button(mainMenu, "Quit", Quit);
            Button(bottom, "Credits", Credits).AddToClassList("quiet");
            var studio = new Label("TALLGRASS STUDIO");
            studio.AddToClassList("studio");
            root.Add(studio);
            message = new Label(HasSave ? "Welcome back to your farm" : "A little island. A new beginning.");
            message.AddToClassList("message");
            bottom.Add(message);
            // Start is a coroutine, so it can poll once per frame while the menu stays disabled.
            root.SetEnabled(false);
            while (FindAnyObjectByType<StudioSplash>())
                yield return null;
            root.SetEnabled(true);
            (HasSave ? resume : mainMenu[1]).Focus();
        }

        void LateUpdate()
        {
            // Some build/editor transitions leave the cursor locked after the
            // main menu's startup restore; this menu must always expose it.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        Button Button(VisualElement parent, string label, Action action)
        {
            var button = new Button(() =>
            {
                // Sounds are chosen by matching label text, so renaming either of these buttons
                // changes which sound it plays.
                FarmSfx.UI(label == "Continue" || label == "Start new farm" ? "confirm" : "click");
                action();
            });
            button.text = label;
            parent.Add(button);
            return button;
        }

        VisualElement Dialog(string title)
        {
            // Opening a new dialog replaces the current one, so only one modal exists at a time.
            if (modal != null) modal.RemoveFromHierarchy();
            modal = new VisualElement();
            modal.AddToClassList("veil");
            root.Add(modal);
            var card = new VisualElement();
            card.AddToClassList("card");
            modal.Add(card);
            var heading = new Label(title);
            heading.AddToClassList("dialog-title");
            card.Add(heading);
            return card;
        }

        void Close() { modal?.RemoveFromHierarchy(); modal = null; }

        void ConfirmNew()
        {
            var card = Dialog("Start a new farm?");
            var prompt = new Label(HasSave
                ? "Your current save will be archived before you start. Continue keeps your current farm."
                : "Start your own little chicken haven.");
            prompt.style.whiteSpace = WhiteSpace.Normal;
            card.Add(prompt);
            Button(card, "Start new farm", NewGame);
            // Focus lands on Go back, so confirming from the keyboard does not start a new farm.
            Button(card, "Go back", Close).Focus();
        }

        void NewGame()
        {
            // Checks the scene before touching the save, so a missing scene leaves the current
            // farm as it was.
            if (!Application.CanStreamedLevelBeLoaded(gameplayScene))
            {
                Close();
                message.text = "Gameplay scene is missing; existing save kept.";
                return;
            }
            try
            {
                // If starting the new farm throws, LoadGame is skipped and the error text is shown
                // instead.
                profile.StartNewFarm();
                LoadGame();
            }
            catch (Exception e)
            {
                Close();
                message.text = "Could not start a new farm: " + e.Message;
                Debug.LogWarning(e);
            }
        }

        void LoadGame()
        {
            System.Action failed = null;
            // Defined before the guards, so one handler covers both a refused Load and a later
            // transition failure. It does nothing if this menu has already been destroyed.
            failed = () =>
            {
                if (!this) return;
                loading = false;
                root.SetEnabled(true);
                message.text = "Could not open the farm. Please try again.";
            };
            if (loading) return;
            if (!Application.CanStreamedLevelBeLoaded(gameplayScene))
            {
                message.text = "Gameplay scene is missing from build settings.";
                return;
            }
            loading = true;
            root.SetEnabled(false);
            message.text = "Opening your farm…";
            // Load returns false when a transition is already running or the scene can't be
            // loaded, and failure is then reported at once. On success the menu stays disabled
            // until the scene is replaced.
            if (!FarmSceneTransition.Load(gameplayScene, failed)) failed();
        }

        void Settings()
        {
            var card = Dialog("Settings");
            var master = new Slider("Master volume", 0f, 1f);
            // Changes apply immediately: the master level goes to AudioListener and PlayerPrefs,
            // and the bird and music levels go through setters that clamp to 0..1.
            master.value = AudioListener.volume;
            master.RegisterValueChangedCallback(evt =>
            {
                AudioListener.volume = evt.newValue;
                PlayerPrefs.SetFloat("Cluckheaven.Volume", evt.newValue);
            });
            card.Add(master);
            var birds = new Slider("Bird ambience", 0f, 1f);
            birds.value = FarmAmbience.BirdVolume;
            birds.RegisterValueChangedCallback(evt => FarmAmbience.SetBirdVolume(evt.newValue));
            card.Add(birds);
            var music = new Slider("Background music", 0f, 1f);
            music.value = FarmAmbience.MusicVolume;
            music.RegisterValueChangedCallback(evt => FarmAmbience.SetMusicVolume(evt.newValue));
            card.Add(music);
            // Back writes PlayerPrefs to storage before closing the card.
            Button(card, "Back", () => { PlayerPrefs.Save(); Close(); }).Focus();
        }

        void Credits()
        {
            var card = Dialog("Tallgrass Studio");
            card.Add(new Label("Cluckheaven\nAn independent farming adventure.\nMade with Unity."));
            var text = new Label("Music: Summer Day — Kevin MacLeod (incompetech.com)\nCC BY 4.0 · playback fades applied.\nBird ambience: Forest birds — Fernwhistle (Freesound), CC0.");
            text.style.whiteSpace = WhiteSpace.Normal;
            text.style.fontSize = 16f;
            card.Add(text);
            Button(card, "Music source & composer", () => Application.OpenURL("https://incompetech.com/music/royalty-free/index.html?isrc=USUAN1200083"));
            Button(card, "Music licence (CC BY 4.0)", () => Application.OpenURL("https://creativecommons.org/licenses/by/4.0/"));
            Button(card, "Back", Close).Focus();
        }

        void Quit()
        {
            // Saves preferences before quitting; Application.Quit has no effect in the editor.
            PlayerPrefs.Save();
            Application.Quit();
        }

        void OnDestroy()
        {
            // Frees the PanelSettings created in Start.
            if (panel) Destroy(panel);
        }
    }
}

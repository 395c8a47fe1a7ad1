/*
 * Runs a five-step first-day quest chain and turns game events into quest progress and coin
 * rewards. Game code calls the static Report with an action name. Report forwards it to Apply only
 * while the save system is active and not loading. Apply advances the current step, pays the
 * reward into the FarmerStrength on the same object and requests a save. Progress is the saved
 * state: Capture hands out a copy, and Restore validates a record and copies it in, so the live
 * record is never shared with save data. Titles, Instructions and Rewards are read by the same
 * step index, and the text properties build HUD and journal strings from them.
 */
using System;
using UnityEngine;

// Sequential first-day objectives.

namespace Meltatix
{
    public sealed class FarmQuests : MonoBehaviour
    {
        public static FarmQuests Instance { get; private set; }
        /// <summary>
        /// Serializable save record. step counts completed quests (0–4 means one is active, 5 means
        /// all are done), delivered counts chickens toward step 3, and fed and watered record the
        /// two step-2 refills.
        /// </summary>
        [Serializable]
        public class Progress
        {
            public int step;
            public int delivered;
            public bool fed;
            public bool watered;
            public bool guidanceHidden;
        }
        /// <summary>
        /// These three arrays are read with the same step index, so each must keep exactly five
        /// entries in quest order.
        /// </summary>
        public static readonly string[] Titles = {
            "Catch your first chicken", "Give it a home",
            "Care for your flock", "First delivery", "Into the forest"
        };
        public static readonly string[] Instructions = {
            "Approach a chicken and press E to catch it.",
            "Hold F for 3 seconds at the farm or cage to place your chicken.",
            "Keep chickens in the farm or cage, then complete both refills:\n\nFood: buy a feed sack at the village shop (5 coins). Carry it on your shoulder to the enclosure entrance and press T to pour. T equips a stored sack; Q stows it.\n\nWater: with empty hands (Q to stow a feed sack), visit the well on the second island. Press R to take a full bucket, carry it to the enclosure entrance, close the book and press R to pour.\n\nAt the well, R refills your bucket and Q returns it. If supplies are full, let the chickens use some first. Only refills made while this quest is active count.",
            "Pack and deliver 3 chickens in total. Progress counts only when the truck returns.",
            "Catch a feisty wild chicken on the second island."
        };
        public static readonly int[] Rewards = { 5, 5, 10, 15, 20 };

        /// <summary>
        /// Unscaled time until which Toast shows the last Notice, so the message still expires
        /// while the time scale is zero.
        /// </summary>
        float noticeUntil;
        public string Notice { get; private set; } = "";

        public int Step { get { return progress.step; } }
        public bool FoodDone { get { return progress.fed; } }
        public bool WaterDone { get { return progress.watered; } }
        public bool GuidanceHidden { get { return progress.guidanceHidden; } }
        public void SetGuidanceHidden(bool hidden)
        {
            progress.guidanceHidden = hidden;
            FarmSaveSystem.RequestSave();
        }
        /// <summary>
        /// Returns the notice only for five seconds after a quest completes (set in Apply), then an
        /// empty string.
        /// </summary>
        public string Toast { get { return Time.unscaledTime < noticeUntil ? Notice : ""; } }

        void Awake() { Instance = this; }
        /// <summary>
        /// The instance is cleared only if it still points here, so destroying an older instance
        /// does not drop a newer one that Report should reach.
        /// </summary>
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>
        /// Returns a fresh copy so the caller cannot change live progress through it.
        /// </summary>
        public Progress Capture()
        {
            return new Progress
            {
                step = progress.step, delivered = progress.delivered, fed = progress.fed,
                watered = progress.watered, guidanceHidden = progress.guidanceHidden
            };
        }

        /// <summary>
        /// Null is accepted because Restore treats it as a fresh start. Otherwise step must be 0–5
        /// and delivered 0–3, and anything outside throws before any state is replaced.
        /// </summary>
        public static void Validate(Progress p)
        {
            if (p == null) return;
            if (p.step < 0 || p.step > 5 || p.delivered < 0 || p.delivered > 3)
                throw new Exception("Invalid quest progress");
        }

        public void Restore(Progress p)
        {
            Validate(p);
            progress = p != null
                ? new Progress { step = p.step, delivered = p.delivered, fed = p.fed, watered = p.watered, guidanceHidden = p.guidanceHidden }
                : new Progress();
            // Clearing Notice also makes Toast empty after a load, whatever noticeUntil holds.
            Notice = "";
        }

        public string CompletionSummary { get { return Step + " of 5 quests completed"; } }
        public string ObjectiveProgress
        {
            get
            {
                if (Step == 2)
                    return "Food refill: " + (progress.fed ? "done" : "not done yet") + "\nWater refill: " + (progress.watered ? "done" : "not done yet");
                if (Step == 3)
                    return progress.delivered + " of 3 chickens delivered\nCounts when the truck returns.";
                return "";
            }
        }
        public string Tracker
        {
            get
            {
                if (Step >= 5) return "First Day complete!\n" + CompletionSummary;
                // Example: at step 2 with only food done, the detail reads "Care tasks: 1 of 2
                // done".
                string detail = Step == 2
                    ? "\nCare tasks: " + ((progress.fed ? 1 : 0) + (progress.watered ? 1 : 0)) + " of 2 done"
                    : Step == 3 ? "\nDelivered: " + progress.delivered + " of 3 chickens" : "";
                // Titles[Step] stays in range because Step 5 returned above and Validate keeps
                // step between 0 and 5.
                return "First Day · " + Step + " of 5 complete\nCurrent: " + Titles[Step] + detail;
            }
        }
        public string Journal
        {
            get
            {
                var lines = "First Day at Cluckheaven\n\n";
                for (int i = 0; i < 5; i++)
                {
                    // Quests before Step show as complete with their reward received, the one at
                    // Step as active, and later ones as locked. At Step 5 all five show complete.
                    lines += (i < Step ? "✓ Complete" : i == Step ? "→ Active" : "Locked") + " · " + Titles[i] + "\n" + Instructions[i]
                        + "\nReward: " + Rewards[i] + " coins" + (i < Step ? " (received)" : "") + "\n\n";
                }
                return lines + "Quests count actions while active. Rewards are automatic and saved with your farm.";
            }
        }

        public static void Report(string action, int amount = 1)
        {
            FarmQuests quests = Instance;
            // Reports are dropped when there is no instance, the save system is inactive, or a
            // save is loading, so events raised during a load do not count.
            if (quests && FarmSaveSystem.Active && !FarmSaveSystem.Loading)
                quests.Apply(action, amount);
        }

        public void Apply(string action, int amount = 1)
        {
            if (Step >= 5) return;
            bool done = false;
            // Only the action matching the current step counts, and actions for later steps are
            // ignored. Step 0 also accepts "forest".
            switch (Step)
            {
                case 0:
                    done = action == "catch" || action == "forest";
                    break;
                case 1:
                    done = action == "house";
                    break;
                case 2:
                    // The flags persist across reports, so food and water may come in either
                    // order. The step finishes on the report that sets the second flag.
                    if (action == "food") progress.fed = true;
                    if (action == "water") progress.watered = true;
                    done = progress.fed && progress.watered;
                    break;
                case 3:
                    if (action == "delivered")
                        progress.delivered += Mathf.Clamp(amount, 0, 3 - progress.delivered);
                    done = progress.delivered >= 3;
                    break;
                case 4:
                    done = action == "forest";
                    break;
            }
            if (done)
            {
                var strength = GetComponent<FarmerStrength>();
                // Without a FarmerStrength on this object, the method returns here: the step does
                // not advance and no save is requested.
                if (!strength) return;
                int reward = Rewards[Step];
                Notice = Titles[Step] + " complete! +" + reward + " coins";
                noticeUntil = Time.unscaledTime + 5f;
                // The reward and notice are read before the increment because both index by the
                // step just finished.
                progress.step++;
                strength.coins += reward;
                FarmSfx.UI("confirm");
            }
            // The save runs after every applied action, so partial progress such as one refill or
            // a delivery count persists even when no step completes.
            FarmSaveSystem.RequestSave();
        }

        Progress progress = new Progress();
    }
}

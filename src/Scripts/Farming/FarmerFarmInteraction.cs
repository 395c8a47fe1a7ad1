/*
 * Lets the farmer put held chickens into the nearest pen by holding F. Update rescans every 0.15 s
 * for the closest pen whose entry is in reach and passes the key state to AdvanceHold. AdvanceHold
 * builds up hold time and restarts it when the pen or the held count changes. Once holdSeconds is
 * reached it deposits up to two birds through TryDeposit. After a completed hold, a focus loss or
 * a disabled catcher, requireRelease makes the player let go of the key before a new hold can
 * begin. OnGUI shows pen status or the last result, plus a progress bar.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    [RequireComponent(typeof(FarmerChickenCatching))]
    public sealed class FarmerFarmInteraction : MonoBehaviour
    {
        FarmerChickenCatching catcher;
        ChickenEnclosure nearby;
        ChickenEnclosure holdTarget;
        /// <summary>
        /// scanAt is the time of the next pen scan, until is when the result message expires, and
        /// elapsed is the current hold time.
        /// </summary>
        float scanAt, until, elapsed;
        [Min(.1f)] public float holdSeconds = 3f;
        string message;
        bool requireRelease;
        int startingCount;
        public float HoldProgress { get { return Mathf.Clamp01(elapsed / Mathf.Max(.1f, holdSeconds)); } }
        void Awake() { catcher = GetComponent<FarmerChickenCatching>(); }
        void Cancel() { elapsed = 0f; holdTarget = null; startingCount = 0; }
        void OnDisable() { Cancel(); requireRelease = false; nearby = null; }
        void OnApplicationFocus(bool focus) { if (!focus) { Cancel(); requireRelease = true; } }
        void Update()
        {
            bool interactionAvailable = catcher && catcher.enabled;
            if (!interactionAvailable) { nearby = null; Cancel(); requireRelease = true; return; }
            if (Time.time >= scanAt)
            {
                scanAt = Time.time + .15f;
                nearby = null; float best = float.MaxValue;
                foreach (ChickenEnclosure pen in FindObjectsByType<ChickenEnclosure>())
                    if (pen.NearEntrance(transform)) { float d = (pen.entry.position - transform.position).sqrMagnitude; if (d < best) { best = d; nearby = pen; } }
            }
            // The key is treated as released while a modal HUD is up or no keyboard exists.
            AdvanceHold(nearby, !MeltatixHUD.Modal && Keyboard.current != null && Keyboard.current.fKey.isPressed, Time.deltaTime);
        }
        public void AdvanceHold(ChickenEnclosure pen, bool pressed, float deltaTime)
        {
            if (!catcher) catcher = GetComponent<FarmerChickenCatching>();
            // Releasing the key is the only thing that clears requireRelease.
            if (!pressed) { Cancel(); requireRelease = false; return; }
            if (requireRelease) return;
            if (!catcher || !catcher.enabled || !pen || !pen.isActiveAndEnabled || !pen.NearEntrance(transform) || catcher.HeldCount == 0 || pen.Count >= pen.capacity)
            {
                Cancel(); return;
            }
            // Switching pens or changing the held count restarts the timer. For example, catching
            // another bird mid-hold resets elapsed to zero.
            if (holdTarget != pen || startingCount != catcher.HeldCount) { Cancel(); holdTarget = pen; startingCount = catcher.HeldCount; }
            elapsed += Mathf.Max(0f, deltaTime);
            // The 0.0001 tolerance lets summed frame times that land right on holdSeconds count as
            // complete.
            if (elapsed + .0001f < Mathf.Max(.1f, holdSeconds)) return;
            int deposited = 0;
            // At most two birds go in per hold, and the loop stops at the first TryDeposit that
            // fails.
            for (int i = 0; i < 2 && catcher.HeldCount > 0; i++)
            { if (!catcher.TryDeposit(pen)) break; deposited++; }
            // For example, with three held and two placed, the message reads "2 chickens placed in
            // Open pen — remaining chicken stays in your hands".
            message = deposited > 0 ? deposited + (deposited == 1 ? " chicken placed in " : " chickens placed in ") + pen.Label + (catcher.HeldCount > 0 ? " — remaining chicken stays in your hands" : "") : "No clear space inside — chicken kept in your hands";
            until = Time.time + 3f;
            Cancel();
            requireRelease = true;
        }
        void OnGUI()
        {
            if (MeltatixHUD.Active || !nearby || !catcher || !catcher.enabled) return;
            // The prompt checks in order: pen full, then empty hands, then the hold instruction.
            string action = nearby.Count >= nearby.capacity ? "Pen full" : catcher.HeldCount == 0 ? "Catch a chicken first (E)" : "Hold F for " + holdSeconds.ToString("0.#") + " seconds — Place chickens";
            string text = Time.time < until ? message : nearby.Label + "  " + nearby.Count + "/" + nearby.capacity + "    " + action;
            GUI.Box(new Rect(Screen.width / 2f - 310f, Screen.height - 125f, 620f, 48f), text);
            if (HoldProgress > 0f)
            {
                Color old = GUI.color; GUI.color = new Color(.35f, .85f, .35f);
                // The bar's width scales with progress, so 1.5 s of a 3 s hold draws 300 px.
                GUI.DrawTexture(new Rect(Screen.width / 2f - 300f, Screen.height - 86f, 600f * HoldProgress, 5f), Texture2D.whiteTexture);
                GUI.color = old;
            }
        }
    }
}

/*
 * Lets the farmer catch wild chickens, hold at most two at once, and hand them off by releasing,
 * depositing into an enclosure or loading a truck. The nearest catchable bird is rescanned every
 * 0.1 s. Each held bird occupies slot 0 (left hand) or 1 (right hand) with its own escape meter,
 * temperament and flap state. While carried, a bird's colliders are turned off and their prior
 * states kept in colliderStates until hand-off. LateUpdate pins held birds to the hands, and OnGUI
 * shows hints, coins and the escape meters.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    /// Free-roaming press-to-catch for two wild chickens held at once.
    [RequireComponent(typeof(FarmerMovement))]
    public sealed class FarmerChickenCatching : MonoBehaviour
    {
        public float catchDistance = 1.8f;
        public Transform leftHand;
        public Transform rightHand;
        public bool showHints = true;
        public RuntimeAnimatorController normalController;
        public RuntimeAnimatorController carryController;

        /// <summary>
        /// Slots fill in order 0 then 1. offsets is the vertical lift for each slot that centres
        /// the bird's visible bounds on the hand point.
        /// </summary>
        readonly WildChickenAgent[] held = new WildChickenAgent[2];
        readonly Vector3[] offsets = new Vector3[2];
        /// <summary>
        /// Enabled state of each carried bird's colliders before the catch, restored when the bird
        /// is released or deposited.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<Collider, bool> colliderStates =
            new System.Collections.Generic.Dictionary<Collider, bool>();
        /// <summary>
        /// Raycast buffer for the line-of-sight check. It grows by doubling whenever a cast fills
        /// it.
        /// </summary>
        RaycastHit[] sightHits = new RaycastHit[16];
        FarmerMovement movement;
        WildChickenAgent candidate;
        /// <summary>
        /// Time of the next periodic candidate scan.
        /// </summary>
        float scanAt;
        float messageUntil;
        string message;
        bool carrying;
        // Per-slot escape state. A chicken that fills its meter wriggles free
        // on its own.
        readonly float[] escapeProgress = new float[2];
        /// <summary>
        /// Per-catch random speed factor between 0.9 and 1.1 for the escape meter.
        /// </summary>
        readonly float[] temperament = new float[2];
        readonly float[] nextEscapeTry = new float[2];
        readonly bool[] flapping = new bool[2];
        FarmerStrength strength;

        public int HeldCount => (held[0] ? 1 : 0) + (held[1] ? 1 : 0);
        public WildChickenAgent Target => candidate;
        public string CurrentMessage => Time.time < messageUntil ? message : "";

        void Awake()
        {
            movement = GetComponent<FarmerMovement>();
            strength = GetComponent<FarmerStrength>();
        }

        void Update()
        {
            if (Time.time >= scanAt)
            {
                scanAt = Time.time + 0.10f;
                FindTarget();
            }
            var keyboard = Keyboard.current;
            // The E and Q keys are ignored while a modal HUD is open. E rescans first so the catch
            // uses a fresh candidate, not one up to 0.1 s old.
            if (!MeltatixHUD.Modal && keyboard != null && keyboard.eKey.wasPressedThisFrame)
            {
                FindTarget();
                if (HeldCount == 2)
                    Say("Both hands are full — Q to release a chicken");
                else if (candidate)
                    TryCatch(candidate);
            }
            if (!MeltatixHUD.Modal && keyboard != null && keyboard.qKey.wasPressedThisFrame) TryDrop();

            // The carry animation also stays on while the farmer holds a shipping box or water
            // bucket.
            SetCarrying(HeldCount > 0 ||
                        (TryGetComponent(out FarmerShippingBox shippingBox) && shippingBox.HasBox) ||
                        (TryGetComponent(out FarmerWaterBucket waterBucket) && waterBucket.Carrying));
            AdvanceStruggle(Time.deltaTime);
        }

        /// Escape progress 0..1 per hand slot 0/1 for the shared warning meter.
        public float EscapeProgress(int slot) =>
            slot >= 0 && slot < 2 && held[slot] ? escapeProgress[slot] : 0f;

        public WildChickenAgent SavedHeld(int slot) => held[slot];

        /// <summary>
        /// Used when reloading: AttachBird puts the bird in the first free slot, then it is moved
        /// to the saved slot along with its offset and temperament, and the saved escape progress
        /// is applied.
        /// </summary>
        public void RestoreHeld(WildChickenAgent bird, int slot, float progress)
        {
            AttachBird(bird);
            int target = held[0] == bird ? 0 : 1;
            if (target != slot)
            {
                held[slot] = held[target];
                held[target] = null;
                offsets[slot] = offsets[target];
                temperament[slot] = temperament[target];
            }
            escapeProgress[slot] = progress;
        }

        public void AdvanceStruggle(float dt)
        {
            for (int slot = 0; slot < 2; slot++)
            {
                if (!held[slot]) continue;
                // Seconds to fill the meter come from strength when present, otherwise 18 s for
                // fierce birds and 45 s for others. Progress rises by temperament/maxTime per
                // second. For example, a calm bird with temperament 1.1 escapes after about 45/1.1
                // ≈ 41 s.
                float maxTime = strength
                    ? strength.EscapeSeconds(held[slot].fierce, HeldCount)
                    : (held[slot].fierce ? 18f : 45f);
                escapeProgress[slot] = Mathf.Clamp01(escapeProgress[slot]
                    + Mathf.Max(0f, dt) * temperament[slot] / maxTime);

                // Flapping starts once the meter passes 20%.
                bool flap = escapeProgress[slot] > 0.2f
                    && Mathf.Sin(Time.time * (held[slot].fierce ? 4.2f : 2.7f) + slot * 2.3f) > -0.1f;
                // SetStruggling is called only when the flap state changes, not every frame.
                if (flap != flapping[slot])
                {
                    flapping[slot] = flap;
                    held[slot].SetStruggling(flap);
                }

                // At the limit the bird breaks free, retrying once a second
                // while there is no room to release it.
                if (escapeProgress[slot] >= 1f && Time.time >= nextEscapeTry[slot])
                {
                    nextEscapeTry[slot] = Time.time + 1f;
                    if (ReleaseSlot(slot, escaped: true))
                        Say("The chicken wriggled free! Upgrade strength at the shop.");
                }
            }
        }

        bool Reachable(WildChickenAgent bird)
        {
            // Birds in the air are never catchable. A resident with a home can only be taken
            // through CollectForSale. Other birds are skipped if already caught or disabled,
            // unless they are an available resident.
            if (!bird || !bird.gameObject.activeInHierarchy || bird.IsAirborne) return false;

            var resident = bird.GetComponent<FarmChickenResident>();
            if (resident && resident.Home) return false;
            if (!resident || !resident.Available)
            {
                if (bird.IsCaught || !bird.isActiveAndEnabled) return false;
            }
            Vector3 delta = bird.transform.position - transform.position;
            // Within 1.2 units vertically and catchDistance horizontally, with the horizontal
            // distance measured on the ground plane.
            if (Mathf.Abs(delta.y) > 1.2f || Vector3.ProjectOnPlane(delta, Vector3.up).sqrMagnitude
                > catchDistance * catchDistance) return false;
            Vector3 from = transform.position + Vector3.up * 0.65f;
            Vector3 to = bird.transform.position + Vector3.up * 0.4f;
            int hitCount;
            // Casts from chest height to the bird's body. If every buffer slot is filled, the cast
            // is repeated with a doubled buffer so that no hit is missed.
            while ((hitCount = Physics.RaycastNonAlloc(from, (to - from).normalized, sightHits,
                       (to - from).magnitude, ~0, QueryTriggerInteraction.Ignore)) == sightHits.Length)
                System.Array.Resize(ref sightHits, sightHits.Length * 2);
            // Any non-trigger hit that belongs to neither the farmer nor the bird blocks the
            // catch.
            for (int i = 0; i < hitCount; i++)
                if (!sightHits[i].transform.IsChildOf(transform) &&
                    !sightHits[i].transform.IsChildOf(bird.transform)) return false;
            return true;
        }

        void FindTarget()
        {
            candidate = null;
            if (HeldCount == 2) return;
            float best = float.MaxValue;
            // Picks the nearest bird by squared distance. The costlier Reachable test runs only
            // for birds closer than the best found so far.
            foreach (var bird in Object.FindObjectsByType<WildChickenAgent>())
            {
                float distance = (bird.transform.position - transform.position).sqrMagnitude;
                if (distance < best && Reachable(bird)) { best = distance; candidate = bird; }
            }
        }

        public bool TryCatch(WildChickenAgent bird)
        {
            // A catch is refused while supplies are busy or a box or bucket is carried.
            if (GetComponent<FarmerSupplies>() && GetComponent<FarmerSupplies>().Busy) return false;
            if (GetComponent<FarmerShippingBox>() && GetComponent<FarmerShippingBox>().HasBox)
                return false;
            if (GetComponent<FarmerWaterBucket>() && GetComponent<FarmerWaterBucket>().Carrying)
                return false;
            if (HeldCount >= 2 || !Reachable(bird)) return false;
            // A wild, non-resident bird may bolt instead of being caught, in which case the catch
            // fails with a hint.
            if (!bird.GetComponent<FarmChickenResident>() && bird.TryPanicFlight(transform.position))
            {
                Say("Whoosh! Follow the chicken where it lands.");
                return false;
            }
            bool caught = AttachBird(bird);
            // Quest progress is reported as "forest" for fierce birds and "catch" otherwise.
            if (caught) { ChickenAudio.Catch(bird.transform.position); FarmQuests.Report(bird.fierce ? "forest"
                : "catch", 1); }
            return caught;
        }

        public bool CollectForSale(FarmChickenResident resident)
        {
            if ((GetComponent<FarmerSupplies>() && GetComponent<FarmerSupplies>().Busy) ||
                (GetComponent<FarmerShippingBox>() && GetComponent<FarmerShippingBox>().HasBox) ||
                (GetComponent<FarmerWaterBucket>() && GetComponent<FarmerWaterBucket>().Carrying) ||
                !resident.Home.NearEntrance(transform)) return false;
            return AttachBird(resident.GetComponent<WildChickenAgent>());
        }

        bool AttachBird(WildChickenAgent bird)
        {
            if (!bird || HeldCount >= 2) return false;
            // Fills slot 0 first, then slot 1. The meter, temperament and escape timer are reset
            // for the new occupant.
            int slot = held[0] ? 1 : 0;
            bird.MarkCaught();
            ChickenFeatherPuff.Emit(bird.transform.position + Vector3.up * 0.4f);
            var resident = bird.GetComponent<FarmChickenResident>();
            if (resident) resident.Detach();
            held[slot] = bird;
            escapeProgress[slot] = 0f;
            temperament[slot] = Random.Range(0.9f, 1.1f);
            flapping[slot] = false;
            nextEscapeTry[slot] = 0f;
            foreach (var c in bird.GetComponentsInChildren<Collider>())
            {
                colliderStates[c] = c.enabled;
                c.enabled = false;
            }

            // Combines all child renderer bounds. With no renderers, the bounds stay at the pivot
            // and the offset is zero.
            Bounds b = new Bounds(bird.transform.position, Vector3.zero); bool first = true;
            foreach (var r in bird.GetComponentsInChildren<Renderer>()) { if (first) { b = r.bounds; first = false; } else b.Encapsulate(r.bounds); }
            // Lifting by the bounds-centre height lets LateUpdate place the bird's visual middle
            // on the hand point rather than its pivot.
            offsets[slot] = Vector3.up * (b.center.y - bird.transform.position.y);
            SetCarrying(true);
            candidate = null;
            string prefix = bird.fierce ? "Feisty forest chicken caught! Deliver it quickly. " : "Chicken caught! ";
            Say(prefix + HeldCount + "/2   •   Q to release");
            FarmSaveSystem.RequestSave();
            return true;
        }

        /// <summary>
        /// Runs after animation, so birds follow the hand positions of the current frame.
        /// </summary>
        void LateUpdate()
        {
            for (int i = 0; i < 2; i++)
                if (held[i])
                {
                    Transform hand = i == 0 ? leftHand : rightHand;
                    // Without a hand transform, a fixed point in the farmer's local space is used:
                    // about 0.55 sideways, 1.1 up and 0.15 forward.
                    Vector3 p = hand
                        ? hand.position
                        : transform.TransformPoint(new Vector3(i == 0 ? -0.55f : 0.55f, 1.1f, .15f));
                    p += transform.right * (i == 0 ? -0.12f : 0.12f) + Vector3.up * 0.16f;
                    held[i].transform.SetPositionAndRotation(p - offsets[i], transform.rotation);
                }
        }

        public bool TryDrop()
        {
            // Releases slot 1 if occupied, otherwise slot 0.
            int slot = held[1] ? 1 : 0;
            return ReleaseSlot(slot);
        }

        bool ReleaseSlot(int slot, bool escaped = false)
        {
            if (!held[slot]) return false;
            var bird = held[slot];
            // The effect point is captured before release because TryReleaseNear moves the bird.
            Vector3 fx = bird.transform.position + Vector3.up * 0.3f;
            for (int i = 0; i < 16; i++)
            {
                // Tries 16 directions, 22.5° apart, starting straight ahead, with radius cycling
                // 1.5, 1.65, 1.8. For example, i = 5 tests 112.5° at 1.8 units. The first spot
                // TryReleaseNear accepts wins.
                Vector3 direction = Quaternion.AngleAxis(i * 22.5f, Vector3.up) * transform.forward;
                if (bird.TryReleaseNear(transform.position + direction * (1.5f + 0.15f * (i % 3)),
                        transform.position.y))
                {
                    foreach (var c in bird.GetComponentsInChildren<Collider>())
                        if (colliderStates.TryGetValue(c, out var on)) { c.enabled = on; colliderStates.Remove(c); }
                    held[slot] = null;
                    if (escaped) { ChickenFeatherPuff.Emit(fx); ChickenAudio.Escape(fx); }
                    SetCarrying(HeldCount > 0);
                    Say("Chicken released");
                    FarmSaveSystem.RequestSave();
                    return true;
                }
            }
            // If all 16 spots fail, the bird stays held.
            Say("No safe space to release here, or the wild population is full");
            return false;
        }

        /// Places a carried bird into an enclosure.
        public bool TryDeposit(ChickenEnclosure enclosure)
        {
            int slot = held[1] ? 1 : 0;
            // The enclosure decides admission. On refusal, nothing changes.
            if (!held[slot] || !enclosure || !enclosure.Admit(held[slot], transform)) return false;
            foreach (var c in held[slot].GetComponentsInChildren<Collider>())
                if (colliderStates.TryGetValue(c, out var on)) { c.enabled = on; colliderStates.Remove(c); }
            held[slot] = null;
            SetCarrying(HeldCount > 0);
            Say("Chicken placed in " + enclosure.Label + " — care for it, then sell by truck");
            FarmSfx.ChickenPlaced();
            FarmQuests.Report("house", 1);
            FarmSaveSystem.RequestSave();
            return true;
        }

        public bool TryLoadTruck(ChickenTruckSales truck)
        {
            int slot = held[1] ? 1 : 0;
            if (!held[slot] || !truck || !truck.Load(held[slot], transform)) return false;
            // Colliders are not re-enabled here; their saved states are only dropped from the
            // dictionary.
            foreach (var c in held[slot].GetComponentsInChildren<Collider>()) colliderStates.Remove(c);
            held[slot] = null;
            SetCarrying(HeldCount > 0);
            Say("Chicken loaded. Payment arrives after truck delivery.");
            FarmSaveSystem.RequestSave();
            return true;
        }

        void SetCarrying(bool value)
        {
            // The animator controller is swapped only when the carrying state actually changes.
            if (carrying == value) return;
            carrying = value;
            if (movement && movement.animator && normalController && carryController)
                movement.animator.runtimeAnimatorController = value ? carryController : normalController;
        }

        void Say(string text)
        {
            message = text;
            // A message stays visible for 2.5 s and takes priority over the other hints in OnGUI.
            messageUntil = Time.time + 2.5f;
        }

        void OnGUI()
        {
            if (!showHints || MeltatixHUD.Active) return;
            // Hint priority: a recent message, then a catch prompt for the candidate, then the
            // carry status, then the default instruction.
            string text = Time.time < messageUntil ? message
                : candidate ? "E — Catch chicken     " + HeldCount + "/2"
                : HeldCount > 0 ? ("Carrying " + HeldCount + "/2 chickens     Q — Release")
                : "Approach a wild chicken and press E to catch";
            GUI.Box(new Rect(Screen.width / 2f - 235f, Screen.height - 66f, 470f, 38f), text);
            if (strength)
                GUI.Box(new Rect(20f, 100f, 265f, 34f), "Coins: " + strength.coins
                    + "    Strength: " + strength.level);

            for (int i = 0; i < 2; i++)
                if (held[i])
                {
                    Rect r = new Rect(Screen.width / 2f - 210f + i * 215f, Screen.height - 104f, 205f, 26f);
                    GUI.Box(r, (held[i].fierce ? "Forest chicken" : "Chicken") + " — escape "
                        + Mathf.RoundToInt(escapeProgress[i] * 100f) + "%");
                    Color c = GUI.color;
                    // Each meter bar shifts from green to red, and its width follows escape
                    // progress.
                    GUI.color = Color.Lerp(Color.green, Color.red, escapeProgress[i]);
                    GUI.DrawTexture(new Rect(r.x, r.y + 24, r.width * escapeProgress[i], 3f),
                        Texture2D.whiteTexture);
                    GUI.color = c;
                }
        }
    }
}

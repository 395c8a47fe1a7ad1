/*
 * Tracks the farmer's bought feed sacks and grain throws, reads the T, Q and G keys to shoulder,
 * stow, pour and scatter, and draws the shoulder sack and the throwing arm pose. BuyFeed and
 * BuyGrain need empty hands, an active shop in range and enough coins on the sibling
 * FarmerStrength. Each change of supplies requests a save and plays a confirm sound. The
 * empty-hands test reads the chicken catcher, shipping box and water bucket on the same object, so
 * these components share one pair of hands. Scatter starts a coroutine that flies seeds to a
 * ground point and then offers grain to up to four of the nearest wild chickens.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    // Finite farm supplies: a shoulder feed sack and scattering grain.
    [DefaultExecutionOrder(200)]
    public sealed class FarmerSupplies : MonoBehaviour
    {
        /// <summary>
        /// Prices are coins taken from the FarmerStrength wallet, and grainPackSize is how many
        /// throws one grain purchase adds.
        /// </summary>
        [Header("Shop prices and portions")]
        [Min(1)] public int feedPrice = 5;
        [Min(1)] public int grainPrice = 3;
        [Min(1)] public int grainPackSize = 5;
        /// <summary>
        /// Saved form of the three counts, checked by Validate before Restore applies it.
        /// </summary>
        [System.Serializable] public class State
        {
            public int feedSacks;
            public int grainThrows;
            public bool carrying;
        }
        FarmerChickenCatching catcher;
        FarmerStrength wallet;
        FarmerShippingBox shipping;
        FarmerWaterBucket bucket;
        FarmerMovement movement;
        /// <summary>
        /// throwUntil ends the 0.85 s arm pose, nextThrow is the 3 s scatter cooldown, and
        /// messageUntil hides a message 4 s after Say.
        /// </summary>
        float throwUntil, nextThrow, messageUntil;
        string message;
        GameObject sack;
        Material cloth, trim, grain;
        Mesh sackMesh;
        /// <summary>
        /// GrainReleaseDelay is how long the coroutine waits before the seeds leave the hand,
        /// inside the ThrowDuration arm pose.
        /// </summary>
        const float ThrowDuration = 0.85f, GrainReleaseDelay = 0.28f;

        public int FeedSacks { get; private set; }
        public int GrainThrows { get; private set; }
        public bool Carrying { get; private set; }
        /// <summary>
        /// True while a sack is shouldered or the throw pose is running; FarmerWaterBucket.Fill
        /// also checks it.
        /// </summary>
        public bool Busy => Carrying || Time.time < throwUntil;
        public string Message => Time.time < messageUntil ? message : "";
        public string Hint => Carrying ? "T · Feed enclosure    Q · Stow sack"
            : FeedSacks > 0 ? "T · Shoulder feed sack    G · Scatter grain" : "G · Scatter grain (buy at shop)";

        public State Capture() => new State { feedSacks = FeedSacks, grainThrows = GrainThrows, carrying = Carrying };

        /// <summary>
        /// A null state passes and later restores as empty; sacks outside 0–99, throws outside
        /// 0–999, or carrying with no sack all throw.
        /// </summary>
        public static void Validate(State s)
        {
            if (s == null)
                return;
            if (s.feedSacks < 0 || s.feedSacks > 99 || s.grainThrows < 0 || s.grainThrows > 999 || (s.carrying && s.feedSacks == 0))
                throw new System.Exception("Invalid farm supplies");
        }

        /// <summary>
        /// Validate runs before any assignment, so an invalid state throws and leaves all three
        /// properties as they were.
        /// </summary>
        public void Restore(State s)
        {
            Validate(s);
            FeedSacks = s == null ? 0 : s.feedSacks;
            GrainThrows = s == null ? 0 : s.grainThrows;
            Carrying = s != null && s.carrying;
        }

        void Awake()
        {
            catcher = GetComponent<FarmerChickenCatching>();
            wallet = GetComponent<FarmerStrength>();
            shipping = GetComponent<FarmerShippingBox>();
            bucket = GetComponent<FarmerWaterBucket>();
            movement = GetComponent<FarmerMovement>();
        }

        /// <summary>
        /// False whenever the catcher is missing or disabled, even if nothing is held; a missing
        /// shipping box or bucket counts as empty.
        /// </summary>
        bool EmptyHands =>
            catcher && catcher.enabled && catcher.HeldCount == 0 &&
            (!shipping || !shipping.HasBox) && (!bucket || !bucket.Carrying);

        public bool CanBuySupplies => EmptyHands && !Busy;

        /// <summary>
        /// Full or busy hands get a message, but a purchase still inside the 0.35 s cooldown fails
        /// with no message.
        /// </summary>
        bool PurchaseHandsReady()
        {
            if (!CanBuySupplies)
            {
                Say("Free your hands first — stow the bucket, sack or box before buying supplies.");
                return false;
            }
            return Time.unscaledTime >= nextPurchase;
        }

        /// <summary>
        /// Kept in unscaled seconds, so the cooldown still runs out while Time.timeScale is zero.
        /// </summary>
        float nextPurchase;

        /// <summary>
        /// Searches every StrengthShop on each call and uses each shop's own useDistance as its
        /// range.
        /// </summary>
        bool NearShop()
        {
            foreach (var shop in Object.FindObjectsByType<StrengthShop>())
                if (shop.isActiveAndEnabled && Vector3.Distance(transform.position, shop.transform.position) < shop.useDistance)
                    return true;
            return false;
        }

        void Say(string value)
        {
            message = value;
            messageUntil = Time.time + 4;
        }

        /// <summary>
        /// Checks run in order, so the free-hands message can appear even far from any shop. The 99
        /// cap matches Validate's limit. A bought sack is shouldered at once, so with 12 coins and
        /// price 5 the farmer ends with 7 coins, one more sack and Carrying set.
        /// </summary>
        public bool BuyFeed()
        {
            if (!PurchaseHandsReady() || !NearShop() || !wallet || wallet.coins < feedPrice || FeedSacks >= 99)
                return false;
            nextPurchase = Time.unscaledTime + .35f;
            wallet.coins -= feedPrice;
            FeedSacks++;
            Carrying = true;
            Say("Feed sack bought — T at a farm or cage to pour.");
            Changed();
            return true;
        }
        /// <summary>
        /// The cap test keeps throws within Validate's 999: with a pack of 5, a purchase at 994
        /// throws reaches 999, while at 995 the test 995 &gt; 994 refuses it.
        /// </summary>
        public bool BuyGrain()
        {
            if (!PurchaseHandsReady() || !NearShop() || !wallet || wallet.coins < grainPrice || GrainThrows > 999 - grainPackSize)
                return false;
            nextPurchase = Time.unscaledTime + .35f;
            wallet.coins -= grainPrice;
            GrainThrows += grainPackSize;
            Say("Grain bought — G to scatter with empty hands.");
            Changed();
            return true;
        }
        void Changed()
        {
            FarmSaveSystem.RequestSave();
            FarmSfx.UI("confirm");
        }

        /// <summary>
        /// Update calls this only when no sack is shouldered; a throw pose still running blocks it.
        /// </summary>
        public bool Equip()
        {
            if (FeedSacks < 1 || !EmptyHands || Time.time < throwUntil)
            {
                Say("You need a feed sack and empty hands.");
                return false;
            }
            Carrying = true;
            Changed();
            return true;
        }
        /// <summary>
        /// Hides the sack without changing the count, so T can shoulder it again.
        /// </summary>
        public void Stow()
        {
            if (!Carrying)
                return;
            Carrying = false;
            Say("Feed sack stored — T to carry it again.");
            Changed();
        }
        /// <summary>
        /// A pen at feed 0.999 or more counts as full. Pouring uses one sack and always
        /// unshoulders, so the next sack needs another T.
        /// </summary>
        public bool Feed(ChickenEnclosure pen)
        {
            if (!Carrying || FeedSacks < 1 || !EmptyHands || !pen || !pen.NearEntrance(transform) || pen.feed >= .999f)
                return false;
            FeedSacks--;
            Carrying = false;
            pen.AddSackFeed();
            Say("Fresh food for " + pen.Label + "!");
            Changed();
            return true;
        }
        /// <summary>
        /// Busy already covers a shouldered sack, and the 3 s cooldown is checked separately.
        /// </summary>
        public bool Scatter()
        {
            if (GrainThrows < 1 || Busy || !EmptyHands || Time.time < nextThrow)
            {
                Say(GrainThrows < 1 ? "Buy scattering grain at the village shop." : "Free your hands before scattering grain.");
                return false;
            }
            // Aims 2.5 units ahead. The first population whose ground under that point lies within
            // 1 unit of the farmer's height, with a clear path from 0.7 units ahead, supplies the
            // landing point.
            Vector3 target = transform.position + transform.forward * 2.5f;
            bool found = false;
            foreach (var patch in Object.FindObjectsByType<WildChickenPopulation>())
                if (patch.Surface(target, out Vector3 ground) && Mathf.Abs(ground.y - transform.position.y) < 1 &&
                    patch.PathClear(transform.position + transform.forward * .7f, ground, null))
                {
                    target = ground;
                    found = true;
                    break;
                }
            if (!found)
            {
                Say("Face a clear patch of ground to scatter grain.");
                return false;
            }
            // Grain is only used once a landing point is found, so a failed aim costs nothing.
            GrainThrows--;
            nextThrow = Time.time + 3;
            throwUntil = Time.time + ThrowDuration;
            StartCoroutine(ScatterVisual(target));
            Say("Grain scattered — approach the distracted chickens.");
            Changed();
            return true;
        }

        /// <summary>
        /// Ignores keys while loading, while the catcher is off, while a HUD modal is open, or
        /// while paused.
        /// </summary>
        void Update()
        {
            if (FarmSaveSystem.Loading || !catcher || !catcher.enabled || MeltatixHUD.Modal || Time.timeScale <= 0)
                return;
            var keyboard = Keyboard.current;
            if (keyboard == null)
                return;
            if (keyboard.qKey.wasPressedThisFrame && Carrying)
                Stow();
            if (keyboard.tKey.wasPressedThisFrame)
            {
                if (!Carrying)
                {
                    Equip();
                }
                else
                {
                    // Takes the first enclosure whose entrance is near. When there is none, pen is
                    // null and Feed returns false, which picks the carry-it-there message.
                    var pen = Object.FindObjectsByType<ChickenEnclosure>().FirstOrDefault(p => p.NearEntrance(transform));
                    if (!Feed(pen))
                        Say(pen ? "This enclosure is already full of food." : "Carry the sack to a farm or cage entrance.");
                }
            }
            if (keyboard.gKey.wasPressedThisFrame)
                Scatter();
        }

        /// <summary>
        /// Execution order 200 runs this after lower-ordered scripts' LateUpdate, so the arm pose
        /// set here is the last one applied this frame. The sack is built the first time it is
        /// carried.
        /// </summary>
        void LateUpdate()
        {
            if (Carrying && !sack)
                BuildSack();
            if (sack)
                sack.SetActive(Carrying);
            if (Carrying)
            {
                // The walk bob is sin(t·7) × min(speed, 0.7) × 0.025, so it never goes above
                // ±0.0175 units.
                float walk = movement ? Mathf.Sin(Time.time * 7) * Mathf.Min(movement.ActualSpeed, .7f) * .025f : 0;
                sack.transform.localScale = Vector3.one * .85f;
                sack.transform.SetPositionAndRotation(transform.TransformPoint(new Vector3(-.52f, 1.73f + walk, -.12f)), transform.rotation * Quaternion.Euler(-8, 0, -8));
                // Pulls the right hand up to steady the sack on the left shoulder, with the elbow
                // bent toward a point low and to the left.
                if (catcher)
                    FarmerWaterBucket.Reach(catcher.rightHand, transform.TransformPoint(new Vector3(-.58f, 1.61f + walk, .35f)), transform.TransformPoint(new Vector3(-.91f, 1.2f, .24f)));
            }
            else if (Time.time < throwUntil && catcher && catcher.rightHand)
            {
                // amount runs from 0 to 1 over ThrowDuration. The hand eases from low to forward
                // over the first 42%.
                float amount = Mathf.Clamp01(1 - (throwUntil - Time.time) / ThrowDuration);
                var hand = catcher.rightHand;
                var forearm = hand.parent;
                var upper = forearm ? forearm.parent : null;
                // Reach needs hand, forearm and upper arm, so a shorter chain skips the pose.
                if (!upper)
                    return;
                var shoulder = upper.localRotation;
                var elbow = forearm.localRotation;
                float reach = Mathf.SmoothStep(0, 1, Mathf.Clamp01(amount / .42f));
                var scoop = Vector3.Lerp(new Vector3(-.56f, 1.03f, .08f), new Vector3(-.62f, 1.21f, .65f), reach);
                // weight rises over the first 16% and falls over the second half. At amount 0.25
                // it is 1, at 0.75 it is 0.5, and at 1 it is 0, so the arm ends the throw in its
                // own pose.
                float weight = Mathf.SmoothStep(0, 1, amount / .16f) * (1 - Mathf.SmoothStep(0, 1, (amount - .5f) / .5f));
                FarmerWaterBucket.Reach(hand, transform.TransformPoint(scoop), transform.TransformPoint(new Vector3(-.95f, 1.05f, .18f)));
                // The rotations saved before Reach are blended back in, so weight decides how far
                // the solved pose shows.
                upper.localRotation = Quaternion.Slerp(shoulder, upper.localRotation, weight);
                forearm.localRotation = Quaternion.Slerp(elbow, forearm.localRotation, weight);
            }
        }

        /// <summary>
        /// Each call makes a new material, so callers keep it in a field for OnDestroy to release.
        /// </summary>
        Material Mat(Color c) => new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = c };
        void BuildSack()
        {
            cloth = Mat(new Color(.72f, .57f, .32f));
            trim = Mat(new Color(.28f, .39f, .22f));
            sack = new GameObject("Shoulder feed sack");
            sack.transform.SetParent(transform, false);

            // Six rings along z with widths small at both ends make a soft bulging sack. Each ring
            // is an ellipse squashed to 84% height.
            float[] offsets = { -.54f, -.43f, -.25f, .14f, .38f, .48f };
            float[] widths = { .07f, .24f, .3f, .29f, .19f, .055f };
            // Twelve vertices per ring plus two cap centres: 6 × 12 + 2 = 74.
            var vertices = new Vector3[offsets.Length * 12 + 2];
            var triangles = new List<int>();
            for (int row = 0; row < offsets.Length; row++)
            for (int around = 0; around < 12; around++)
            {
                float angle = around * Mathf.PI * 2 / 12;
                vertices[row * 12 + around] = new Vector3(Mathf.Cos(angle) * widths[row], Mathf.Sin(angle) * widths[row] * .84f, offsets[row]);
                if (row < offsets.Length - 1)
                {
                    // Joins each ring to the next with two triangles per segment, and the modulo
                    // wraps segment 11 back to vertex 0.
                    int nextAround = row * 12 + (around + 1) % 12, current = row * 12 + around;
                    triangles.AddRange(new[] { current, nextAround, current + 12, nextAround, nextAround + 12, current + 12 });
                }
            }
            // The last two slots hold the centres of the end rings, which fan triangles close.
            vertices[vertices.Length - 2] = new Vector3(0, 0, offsets[0]);
            vertices[vertices.Length - 1] = new Vector3(0, 0, offsets[offsets.Length - 1]);
            for (int around = 0; around < 12; around++)
                triangles.AddRange(new[] { vertices.Length - 2, (around + 1) % 12, around, vertices.Length - 1, (offsets.Length - 1) * 12 + around, (offsets.Length - 1) * 12 + (around + 1) % 12 });
            sackMesh = new Mesh { name = "Soft feed sack" };
            sackMesh.vertices = vertices;
            sackMesh.triangles = triangles.ToArray();
            sackMesh.RecalculateNormals();
            sackMesh.RecalculateBounds();
            sack.AddComponent<MeshFilter>().sharedMesh = sackMesh;
            sack.AddComponent<MeshRenderer>().sharedMaterial = cloth;

            // The trim cylinder sits near the narrow +z end as the tied mouth, and the cube runs
            // along one side as a seam.
            var mouth = Part(sack.transform, PrimitiveType.Cylinder, trim);
            mouth.localPosition = new Vector3(0, 0, .43f);
            mouth.localRotation = Quaternion.Euler(90, 0, 0);
            mouth.localScale = new Vector3(.19f, .025f, .19f);
            var seam = Part(sack.transform, PrimitiveType.Cube, trim);
            seam.localPosition = new Vector3(-.285f, 0, 0);
            seam.localScale = new Vector3(.018f, .22f, .3f);
        }
        Transform Part(Transform parent, PrimitiveType shape, Material mat)
        {
            var part = GameObject.CreatePrimitive(shape);
            part.transform.SetParent(parent, false);
            var collider = part.GetComponent<Collider>();
            collider.enabled = false;
            // Destroy is deferred to the end of the frame, so the collider is disabled first to
            // keep it out of physics until then.
            Destroy(collider);
            part.GetComponent<Renderer>().sharedMaterial = mat;
            return part.transform;
        }
        /// <summary>
        /// The wait for end of frame comes after the release delay, before seeds spawn at the hand.
        /// </summary>
        IEnumerator ScatterVisual(Vector3 point)
        {
            yield return new WaitForSeconds(GrainReleaseDelay);
            yield return new WaitForEndOfFrame();
            if (!grain)
                grain = Mat(new Color(.96f, .74f, .24f));
            var pile = new GameObject("Scattered chicken grain");
            // Parenting to the farmer and then detaching with world position kept leaves the pile
            // at the farmer's position, no longer following him.
            pile.transform.SetParent(transform, false);
            pile.transform.SetParent(null, true);
            // Eighteen seeds each land at a random spot within 0.6 units of the target, lifted
            // 0.035 above the ground.
            var seeds = new Transform[18];
            var destinations = new Vector3[18];
            var start = catcher && catcher.rightHand ? catcher.rightHand.position + transform.forward * .07f
                : transform.TransformPoint(new Vector3(-.6f, 1.2f, .65f));
            for (int i = 0; i < seeds.Length; i++)
            {
                seeds[i] = Part(pile.transform, PrimitiveType.Sphere, grain);
                seeds[i].localScale = new Vector3(.065f, .035f, .045f);
                Vector2 offset = Random.insideUnitCircle * .6f;
                destinations[i] = point + new Vector3(offset.x, .035f, offset.y);
            }
            // Over 0.55 s each seed moves in a straight line plus a sine arc that peaks 0.55 units
            // up at mid-flight.
            float elapsed = 0;
            while (elapsed < .55f)
            {
                elapsed += Time.deltaTime;
                float amount = Mathf.Clamp01(elapsed / .55f);
                for (int i = 0; i < seeds.Length; i++)
                    seeds[i].position = Vector3.Lerp(start, destinations[i], amount) +
                        Vector3.up * Mathf.Sin(amount * Mathf.PI) * .55f;
                yield return null;
            }
            // Chickens are tried nearest first until four accept. Each accepted one gets a spot
            // 0.55 units from the target, turned 90° from the last, for 10 to 13 seconds.
            int distracted = 0;
            foreach (var chicken in Object.FindObjectsByType<WildChickenAgent>().OrderBy(chicken => (chicken.transform.position - point).sqrMagnitude))
            {
                if (distracted >= 4)
                    break;
                Vector3 offset = Quaternion.Euler(0, distracted * 90, 0) * Vector3.forward * .55f;
                if (chicken.OfferGrain(point + offset, 10f + Random.Range(0f, 3f)))
                    distracted++;
            }
            // Only the pile object is removed; the shared grain material stays for later throws.
            yield return new WaitForSeconds(13);
            if (pile)
                Destroy(pile);
        }
        /// <summary>
        /// The sack object is a child and goes with this object, but meshes and materials made in
        /// code must be destroyed here.
        /// </summary>
        void OnDestroy()
        {
            if (sackMesh)
                Destroy(sackMesh);
            if (cloth)
                Destroy(cloth);
            if (trim)
                Destroy(trim);
            if (grain)
                Destroy(grain);
        }
    }
}

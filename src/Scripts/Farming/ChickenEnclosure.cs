/*
 * Runs a chicken pen: it keeps a list of resident birds, drains feed and water at a rate scaled by
 * how many birds live there, swings a gate, and finds free spots to place newly caught birds.
 * Admit samples a clear point, turns the bird into a FarmChickenResident through Settle and
 * records it. Each resident then calls RoamPoint, Separation, ClearOfResidents and InMeadow every
 * frame to wander without crowding. Count prunes stale entries before answering, so capacity
 * checks follow where birds actually live now.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltatix
{
    public sealed class ChickenEnclosure : MonoBehaviour
    {
        public enum Housing { CoveredCage, OpenPen }
        public Housing housing;
        public Vector2 size = new Vector2(6f, 5f);
        public int capacity = 8;
        /// <summary>
        /// Both levels are fractions of a full tray, and Update never lets them drop below 0.
        /// </summary>
        [Range(0f, 1f)] public float feed = 1f, water = 1f;
        /// <summary>
        /// This is how long one bird takes to empty a full tray, so n birds empty it n times
        /// faster. For example, 4 birds with 1800 s drain feed in 450 s.
        /// </summary>
        public float fullFeedSecondsPerBird = 1800f, fullWaterSecondsPerBird = 1200f;
        public Transform gateHinge, entry;
        public float gateAngle = 100f;
        public float gateSeconds = 0.65f;
        public bool gateOpen;
        /// <summary>
        /// Runs from 0 (closed) to 1 (open), and Update moves it toward whichever end gateOpen
        /// selects.
        /// </summary>
        float gateProgress;
        readonly List<FarmChickenResident> residents = new List<FarmChickenResident>();

        public void RefillFeed()
        {
            // Nothing happens if no FarmerSupplies exists in the scene.
            FarmerSupplies supplies = FindAnyObjectByType<FarmerSupplies>();
            if (supplies) supplies.Feed(this);
        }
        public void AddSackFeed()
        {
            // Quest progress only counts when birds are housed and the tray was not already
            // (almost) full.
            if (Count > 0 && feed < 0.999f) FarmQuests.Report("food", 1);
            feed = 1f;
            FarmSaveSystem.RequestSave();
        }
        public void RefillWater()
        {
            FarmerWaterBucket bucket = FindAnyObjectByType<FarmerWaterBucket>();
            if (bucket) bucket.Pour(this);
        }
        public void AddBucketWater()
        {
            if (Count > 0 && water < 0.999f) FarmQuests.Report("water", 1);
            water = 1f;
            FarmSaveSystem.RequestSave();
        }
        public int Count
        {
            get
            {
                // Drops destroyed birds and birds whose Home now points to another enclosure, so
                // reading Count changes the list.
                residents.RemoveAll(x => !x || x.Home != this);
                return residents.Count;
            }
        }
        /// <summary>
        /// Reports open only after the gate has swung more than 98% of the way, not at the moment
        /// it is toggled.
        /// </summary>
        public bool IsOpen { get { return gateOpen && gateProgress > .98f; } }
        public string Label { get { return housing == Housing.OpenPen ? "Open pen" : "Covered cage"; } }
        void Update()
        {
            // Max(1, …) keeps a zero or negative duration from dividing by zero. With 3 birds at
            // 1800 s each, feed falls 3/1800 per second.
            feed = Mathf.Max(0f, feed - Time.deltaTime * Count / Mathf.Max(1f, fullFeedSecondsPerBird));
            water = Mathf.Max(0f, water - Time.deltaTime * Count / Mathf.Max(1f, fullWaterSecondsPerBird));
            // gateSeconds is the time for a full swing and is floored at 0.1 s.
            gateProgress = Mathf.MoveTowards(gateProgress, gateOpen ? 1f : 0f, Time.deltaTime / Mathf.Max(.1f, gateSeconds));
            if (gateHinge) gateHinge.localRotation = Quaternion.Euler(0f, Mathf.SmoothStep(0f, 1f, gateProgress) * gateAngle, 0f);
        }
        /// <summary>
        /// Returns false when no entry is assigned.
        /// </summary>
        public bool NearEntrance(Transform player) { return entry && Vector3.Distance(player.position, entry.position) < 2.4f; }
        public bool ToggleGate()
        {
            // This point sits 0.9 up and 0.55 beyond the pen's front (−z) edge, where the gate
            // frame is.
            Vector3 frame = transform.TransformPoint(new Vector3(0f, .9f, -size.y / 2f - .55f));
            // The gate refuses to move while the farmer or any wild chicken overlaps the frame
            // box, checked on all layers with triggers ignored.
            foreach (Collider c in Physics.OverlapBox(frame, new Vector3(1.15f, 1.2f, 1.15f), transform.rotation, ~0, QueryTriggerInteraction.Ignore))
                if (c.GetComponentInParent<FarmerMovement>() || c.GetComponentInParent<WildChickenAgent>()) return false;
            gateOpen = !gateOpen;
            return true;
        }
        public bool ContainsXZ(Vector3 world, float padding = 0f)
        {
            Vector3 p = transform.InverseTransformPoint(world);
            return Mathf.Abs(p.x) < size.x / 2f + padding && Mathf.Abs(p.z) < size.y / 2f + padding;
        }
        public bool CanDeposit(Transform player) { return isActiveAndEnabled && NearEntrance(player) && Count < capacity; }
        public bool Admit(WildChickenAgent bird, Transform player)
        {
            // Requires a caught bird, an active pen, a player near the entry and room below
            // capacity.
            if (!bird || !bird.IsCaught || !CanDeposit(player)) return false;
            Vector3 point = Vector3.zero; bool found = false;
            // Up to 60 random tries look for a point at least about 0.89 units (√0.8) from every
            // resident, and admission fails if none is found.
            for (int i = 0; i < 60; i++)
            {
                point = RandomPoint(); bool clear = true;
                foreach (FarmChickenResident r in residents) if (r && (r.transform.position - point).sqrMagnitude < .8f) { clear = false; break; }
                if (clear) { found = true; break; }
            }
            if (!found) return false;
            FarmChickenResident resident = bird.GetComponent<FarmChickenResident>();
            if (!resident) resident = bird.gameObject.AddComponent<FarmChickenResident>();
            ChickenCare care = bird.GetComponent<ChickenCare>(); if (!care) care = bird.gameObject.AddComponent<ChickenCare>();
            care.hasBeenHoused = true;
            // Settle first removes the bird from any earlier home, so it is never listed twice.
            resident.Settle(this, point); residents.Add(resident); FarmSaveSystem.RequestSave(); return true;
        }
        public void Remove(FarmChickenResident resident) { residents.Remove(resident); }
        /// <summary>
        /// Unlike Admit, this skips the caught, capacity, distance and spacing checks and requests
        /// no save. The Contains check stops repeat calls from adding duplicates.
        /// </summary>
        public void RestoreResident(WildChickenAgent bird, Vector3 position)
        {
            FarmChickenResident r = bird.GetComponent<FarmChickenResident>(); if (!r) r = bird.gameObject.AddComponent<FarmChickenResident>();
            r.Settle(this, position); if (!residents.Contains(r)) residents.Add(r);
        }
        public bool ClearOfResidents(Vector3 point, FarmChickenResident self)
        {
            // A squared distance of 0.45 means about 0.67 units.
            foreach (FarmChickenResident r in residents) if (r && r != self && (r.transform.position - point).sqrMagnitude < .45f) return false;
            return true;
        }
        /// <summary>
        /// Points lie only in the −z (gate-side) half, inset by margins. For a 6×5 pen, x spans
        /// ±2.35 and z spans −1.75 to −0.35.
        /// </summary>
        public Vector3 RandomPoint() { return transform.TransformPoint(new Vector3(Random.Range(-size.x / 2f + .65f, size.x / 2f - .65f), .025f, Random.Range(-size.y / 2f + .75f, -.35f))); }
        public Vector3 RoamPoint(FarmChickenResident self)
        {
            // Picks the best of 24 samples, scored by squared distance to the nearest other
            // resident (capped at 9, i.e. 3 units) plus up to 0.25 of jitter. With no neighbours,
            // the choice is effectively random.
            Vector3 best = RandomPoint(); float bestScore = -1f;
            for (int i = 0; i < 24; i++)
            {
                Vector3 candidate = RandomPoint(); float clearance = 9f;
                foreach (FarmChickenResident r in residents) if (r && r != self) clearance = Mathf.Min(clearance, (r.transform.position - candidate).sqrMagnitude);
                float score = clearance + Random.value * .25f;
                if (score > bestScore) { bestScore = score; best = candidate; }
            }
            return best;
        }
        public Vector3 Separation(FarmChickenResident self)
        {
            Vector3 avoid = Vector3.zero;
            foreach (FarmChickenResident r in residents) if (r && r != self)
                { Vector3 d = self.transform.position - r.transform.position; d.y = 0f; float m = d.magnitude; if (m < 1.15f && m > .001f) avoid += d / m * (1.15f - m); }
            return avoid;
        }
        public bool InMeadow(Vector3 point)
        { Vector3 p = transform.InverseTransformPoint(point); return Mathf.Abs(p.x) < size.x / 2f - .62f && p.z > -size.y / 2f + .72f && p.z < -.32f; }
        void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(.4f, 1f, .25f, .75f);
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(Vector3.up * .55f, new Vector3(size.x, 1.1f, size.y));
        }
    }
}

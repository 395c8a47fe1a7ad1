/*
 * Saves and restores the farm's state: player, supplies, quests, pens, wild and caught chickens,
 * shipping crates and the delivery truck. Awake locates the scene components and reads any save
 * into pending. Start waits a frame and applies it through Restore, and only then does the system
 * become ready. Once ready, LateUpdate writes a new save whenever RequestSave marked it dirty or
 * the autosave interval ran out, and F5 and F9 save or reload. Validate checks both freshly
 * captured and loaded data against the live scene, so neither side accepts a save that does not
 * fit the current layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Meltatix
{
    /// <summary>
    /// Earlier order runs this Awake before default-order scripts, so Instance and Loading are
    /// already set when those scripts start.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public sealed class FarmSaveSystem : MonoBehaviour
    {
        public static FarmSaveSystem Instance { get; private set; }
        /// <summary>
        /// False until a save has been restored or no save file exists at all, so callers never
        /// trigger saves over unloaded state.
        /// </summary>
        public static bool Active => Instance && Instance.ready && !Instance.suppressed;
        /// <summary>
        /// True from Awake reading a save until Start restores it; pending is cleared only on
        /// success, so it stays true if Restore throws.
        /// </summary>
        public static bool Loading => Instance && Instance.pending != null;

        /// <summary>
        /// place encodes where the bird lives: 0 loose in its population, 1 resident of the pen
        /// named by pen, 2 held in catcher slot slot with escape progress, 3 inside a crate with a
        /// sale price; owner is the population's hierarchy key.
        /// </summary>
        [System.Serializable]
        public class Bird { public string id, owner, pen; public int place, slot, price; public Vector3 position; public Quaternion rotation; public bool fierce, housed; public float food, water, comfort, care, range; public float escape; }
        [System.Serializable]
        public class Pen { public string key; public float feed, water; public bool gate; }
        [System.Serializable]
        public class Population { public string key; public float[] timers; }
        [System.Serializable]
        public class Box { public string source; public bool carried; public List<Bird> birds = new(); }
        [System.Serializable]
        public class Data
        {
            /// <summary>
            /// Validate rejects any version other than 1.
            /// </summary>
            public int version = 1;
            public FarmerSupplies.State supplies;
            public FarmQuests.Progress quests;
            public FarmerWaterBucket.State bucket;
            public string scene;
            public Vector3 player, truckPosition;
            public Quaternion rotation, truckRotation;
            /// <summary>
            /// phase is the truck's Phase cast to int and must stay within 0 to 5.
            /// </summary>
            public int coins, strength, boxLevel, phase;
            public string shipment;
            public string[] payments;
            public float phaseTime, travel, speed;
            public bool prepared, finished, returning;
            public List<Pen> pens = new();
            public List<Population> populations = new();
            public List<Bird> birds = new();
            public List<Box> boxes = new();
        }

        /// <summary>
        /// Legacy save format: the JSON payload plus the Base64 SHA-256 of that payload, read only
        /// as a last fallback.
        /// </summary>
        [System.Serializable]
        private class Envelope { public string payload, hash; }

        public float autosaveSeconds = 30;
        public string Status { get; private set; } = "";

        /// <summary>
        /// Path of the legacy envelope format; it is only read, never written.
        /// </summary>
        private string legacySavePath;
        /// <summary>
        /// dirty is set by RequestSave and cleared after a successful write; ready gates every save
        /// path.
        /// </summary>
        private bool ready, dirty, suppressed;
        /// <summary>
        /// statusUntil of PositiveInfinity keeps an error message on screen for the rest of the
        /// session.
        /// </summary>
        private float nextSave, statusUntil;
        private Data pending;
        private bool shuttingDown;
        private FarmerStrength strength;
        private FarmerChickenCatching catcher;
        private FarmerShippingBox shipping;
        private ChickenTruckSales truck;
        private ChickenEnclosure[] pens;
        private WildChickenPopulation[] populations;

        public string SavePath { get; private set; }
        /// <summary>
        /// Builds a slash-separated hierarchy path, e.g. child "Pen1" under root "Farm" gives
        /// "Farm/Pen1"; saved pens, populations and owners are matched to scene objects by this
        /// string.
        /// </summary>
        public static string Key(Transform t) => t.parent ? Key(t.parent) + "/" + t.name : t.name;

        private void Awake()
        {
            Instance = this;
            var p = new FarmSaveProfile();
            SavePath = p.SavePath;
            legacySavePath = p.LegacySavePath;
            Bind();
            if (suppressed) return;
            // A save that exists but cannot be read leaves ready false, so autosave never replaces
            // it during this session.
            if (p.HasSave && !TryRead(out pending))
            {
                Status = "Save could not be read. Autosaving disabled to protect it.";
                statusUntil = float.PositiveInfinity;
            }
        }

        private void Bind()
        {
            strength = FindAnyObjectByType<FarmerStrength>();
            // Adds the components Capture and Restore later fetch with GetComponent, so those
            // calls find them.
            if (!strength.GetComponent<FarmerWaterBucket>()) strength.gameObject.AddComponent<FarmerWaterBucket>();
            if (!strength.GetComponent<FarmerSupplies>()) strength.gameObject.AddComponent<FarmerSupplies>();
            if (!strength.GetComponent<FarmQuests>()) strength.gameObject.AddComponent<FarmQuests>();
            catcher = strength.GetComponent<FarmerChickenCatching>();
            shipping = strength.GetComponent<FarmerShippingBox>();
            truck = FindAnyObjectByType<ChickenTruckSales>();
            pens = FindObjectsByType<ChickenEnclosure>();
            populations = FindObjectsByType<WildChickenPopulation>();
        }

        private System.Collections.IEnumerator Start()
        {
            // Waiting one frame lets other objects finish their own Start before their state is
            // overwritten by Restore.
            yield return null;
            if (suppressed) yield break;
            // With nothing pending, ready is set only when none of the four save files exist;
            // files that exist but failed to read keep saving off.
            if (pending != null)
            {
                try { Restore(pending); pending = null; ready = true; Notice("Farm loaded"); }
                catch (System.Exception e) { Debug.LogException(e); Status = "Load failed; autosaving disabled to protect your save."; statusUntil = float.PositiveInfinity; yield break; }
            }
            else if (!File.Exists(SavePath) && !File.Exists(SavePath + ".bak") && !File.Exists(legacySavePath) && !File.Exists(legacySavePath + ".bak")) ready = true;
            // The first autosave is a full interval after load rather than immediately.
            nextSave = Time.unscaledTime + autosaveSeconds;
        }

        /// <summary>
        /// Only sets a flag; the write happens in the next LateUpdate, so many requests in one
        /// frame produce one save.
        /// </summary>
        public static void RequestSave() { if (Active) Instance.dirty = true; }

        private void Update()
        {
            if (!ready || suppressed) return;
            var keyboard = Keyboard.current;
            if (keyboard != null)
            {
                // Manual save runs the same path as autosave and resets its timer.
                if (keyboard.f5Key.wasPressedThisFrame) SaveNow();
                // Reload only starts if a readable save exists.
                if (keyboard.f9Key.wasPressedThisFrame) Reload();
            }
        }

        private void LateUpdate()
        {
            // Saving in LateUpdate captures state after this frame's Update changes.
            if (ready && !suppressed && (dirty || Time.unscaledTime >= nextSave)) SaveNow();
        }

        private void Notice(string s) { Status = s; statusUntil = Time.unscaledTime + 4f; }

        private void OnGUI()
        {
            if (suppressed || Time.unscaledTime > statusUntil || string.IsNullOrEmpty(Status)) return;
            // Draws a 360-wide box centered horizontally near the top of the screen.
            GUI.Box(new Rect(Screen.width / 2 - 180, 12, 360, 28), Status);
        }

        /// <summary>
        /// Saving on pause, focus loss and quit covers platforms where the process may be killed
        /// without further frames.
        /// </summary>
        private void OnApplicationPause(bool paused) { if (paused && Active) SaveNow(); }
        private void OnApplicationFocus(bool focused) { if (!focused && Active) SaveNow(); }
        private void OnApplicationQuit() { if (Active && !shuttingDown) SaveNow(); }
        /// <summary>
        /// Clears the static only if it still points here, so a newer instance is not unset.
        /// </summary>
        private void OnDestroy() { if (Instance == this) Instance = null; }

        private static string Hash(string value)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            // Base64 of the SHA-256 over the UTF-8 bytes; compared as a string with the stored
            // legacy hash.
            return System.Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Captures, validates, encodes and writes through a temp file, then swaps it in; returns
        /// false without touching the existing save on any exception.
        /// </summary>
        public bool SaveNow()
        {
            if (!ready || suppressed) return false;
            try
            {
                var d = Capture();
                // Validating before writing means state that would fail on load is never
                // persisted.
                Validate(d);
                var bytes = FarmSaveBinary.Encode(JsonUtility.ToJson(d));
                Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
                var tmp = SavePath + ".tmp";
                // Flush(true) forces the bytes to disk before the temp file replaces the real
                // save.
                using (var fs = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None)) { fs.Write(bytes, 0, bytes.Length); fs.Flush(true); }
                // If the current save is unreadable it is moved aside under a ".corrupt-" name
                // with UTC ticks instead of becoming the backup, so the .bak keeps the last good
                // save; otherwise File.Replace rotates it into .bak.
                if (File.Exists(SavePath))
                {
                    if (ReadFile(SavePath) == null)
                    {
                        File.Move(SavePath, SavePath + ".corrupt-" + System.DateTime.UtcNow.Ticks);
                        File.Move(tmp, SavePath);
                    }
                    else File.Replace(tmp, SavePath, SavePath + ".bak");
                }
                else File.Move(tmp, SavePath);
                // Success clears dirty and pushes the next autosave a full interval away.
                dirty = false; nextSave = Time.unscaledTime + autosaveSeconds; Notice("Farm saved · F5 save / F9 reload"); return true;
            }
            catch (System.Exception e) { Debug.LogWarning("Farm save failed: " + e.Message); Notice("Save failed — previous save kept"); nextSave = Time.unscaledTime + autosaveSeconds; return false; }
        }

        /// <summary>
        /// Returns null on any failure, missing file, oversized file, decode error or failed
        /// validation, so callers only test for null.
        /// </summary>
        private Data ReadFile(string path)
        {
            try
            {
                // Files larger than 8388608 bytes are refused before being read into memory.
                if (!File.Exists(path) || new FileInfo(path).Length > 8388608L) return null;
                var raw = File.ReadAllBytes(path);
                string json;
                try { json = FarmSaveBinary.Decode(raw); }
                catch { return null; }
                var d = JsonUtility.FromJson<Data>(json);
                Validate(d);
                return d;
            }
            catch { return null; }
        }

        /// <summary>
        /// Reads the JSON envelope format; a payload whose hash does not match is treated as
        /// unreadable.
        /// </summary>
        private Data ReadLegacy(string path)
        {
            try
            {
                if (!File.Exists(path) || new FileInfo(path).Length > 8388608L) return null;
                var e = JsonUtility.FromJson<Envelope>(File.ReadAllText(path));
                if (Hash(e.payload) != e.hash) return null;
                var d = JsonUtility.FromJson<Data>(e.payload);
                Validate(d);
                return d;
            }
            catch { return null; }
        }

        /// <summary>
        /// Tries the main save, then its backup, then the legacy pair, and stops at the first that
        /// reads and validates.
        /// </summary>
        private bool TryRead(out Data data)
        {
            data = ReadFile(SavePath);
            if (data != null) return true;
            data = ReadFile(SavePath + ".bak");
            if (data != null) return true;
            // If new-format files exist but both failed, legacy files are ignored so an older save
            // is never loaded over them.
            if (File.Exists(SavePath) || File.Exists(SavePath + ".bak")) return false;
            data = ReadLegacy(legacySavePath) ?? ReadLegacy(legacySavePath + ".bak");
            return data != null;
        }

        /// <summary>
        /// Verifies a readable save first, then reloads the active scene; the scene's Awake and
        /// Start perform the actual load.
        /// </summary>
        public bool Reload()
        {
            if (!TryRead(out _)) { Notice("No valid save available"); return false; }
            // Clearing ready stops autosave and the pause, focus and quit saves from overwriting
            // the save before the scene reloads.
            ready = false;
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            return true;
        }

        /// <summary>
        /// Collects player and truck state, then every bird by location: loose population birds,
        /// pen residents, birds held in the two catcher slots, and birds inside carried or truck
        /// crates.
        /// </summary>
        public Data Capture()
        {
            var routeDriver = truck.GetComponent<TruckRouteDriver>();
            var d = new Data
            {
                supplies = strength.GetComponent<FarmerSupplies>().Capture(), bucket = strength.GetComponent<FarmerWaterBucket>().Capture(), quests = strength.GetComponent<FarmQuests>().Capture(),
                scene = SceneManager.GetActiveScene().name,
                player = strength.transform.position, rotation = strength.transform.rotation,
                coins = strength.coins, strength = strength.level, boxLevel = strength.boxLevel, payments = strength.SavedPayments(),
                phase = (int)truck.Phase, phaseTime = truck.SavedPhaseTime, shipment = truck.SavedShipment,
                truckPosition = truck.transform.position,
                truckRotation = truck.transform.rotation,
                travel = routeDriver.SavedTravel, speed = routeDriver.CurrentSpeed, prepared = routeDriver.SavedPrepared,
                finished = routeDriver.Finished, returning = routeDriver.Returning
            };
            // Pens are keyed by hierarchy path so Restore can find the same scene objects.
            foreach (var pen in pens) d.pens.Add(new Pen { key = Key(pen.transform), feed = pen.feed, water = pen.water, gate = pen.gateOpen });
            foreach (var pop in populations)
            {
                d.populations.Add(new Population { key = Key(pop.transform), timers = pop.SaveTimers() });
                // Caught birds are skipped here because they are captured as residents, held birds
                // or crate cargo.
                foreach (var bird in pop.SaveBirds) if (bird && !bird.IsCaught) d.birds.Add(CaptureBird(bird, 0));
            }
            // Only residents with a Home pen are saved, tagged with that pen's key.
            foreach (var r in FindObjectsByType<FarmChickenResident>())
                if (r.Home)
                {
                    var b = CaptureBird(r.GetComponent<WildChickenAgent>(), 1);
                    b.pen = Key(r.Home.transform);
                    d.birds.Add(b);
                }
            // The catcher has slots 0 and 1; Validate rejects any other slot.
            for (int slot = 0; slot < 2; slot++)
            {
                var bird = catcher.SavedHeld(slot);
                if (bird)
                {
                    var b = CaptureBird(bird, 2);
                    b.slot = slot;
                    b.escape = catcher.EscapeProgress(slot);
                    d.birds.Add(b);
                }
            }
            // A carried crate and crates on the truck share the boxes list, told apart by carried.
            if (shipping.HasBox) d.boxes.Add(CaptureBox(shipping.Carried, true));
            foreach (var crate in truck.SavedBoxes) if (crate) d.boxes.Add(CaptureBox(crate, false));
            return d;
        }

        /// <summary>
        /// Adds a ChickenCare if missing so every saved bird has an id and care values.
        /// </summary>
        private Bird CaptureBird(WildChickenAgent bird, int place)
        {
            var care = bird.GetComponent<ChickenCare>(); if (!care) care = bird.gameObject.AddComponent<ChickenCare>();
            // A bird in the air is saved at the ground point its owner reports below it, if any.
            var pos = bird.transform.position; if (bird.IsAirborne && bird.Owner && bird.Owner.Surface(pos, out var ground)) pos = ground;
            // Birds without an owner are attributed to the first population so owner always names
            // a live population.
            return new Bird { id = care.Id, owner = bird.Owner ? Key(bird.Owner.transform) : Key(populations[0].transform), place = place,
                position = pos, rotation = bird.transform.rotation, fierce = bird.fierce,
                housed = care.hasBeenHoused, food = care.food, water = care.water, comfort = care.comfort, care = care.goodCareSeconds, range = care.freeRangeSeconds };
        }

        private Box CaptureBox(ShippingCrate crate, bool carried)
        {
            // A crate without a source is saved with a null key, which Validate rejects.
            var b = new Box { source = crate.source ? Key(crate.source.transform) : null, carried = carried };
            // Crate cargo is saved as place-3 birds carrying their sale price.
            foreach (var c in crate.cargo) { var v = CaptureBird(c.bird.GetComponent<WildChickenAgent>(), 3); v.price = c.price; b.birds.Add(v); }
            return b;
        }

        /// <summary>
        /// True only for ordinary numbers; NaN and both infinities fail.
        /// </summary>
        internal static bool Finite(float x) => !float.IsNaN(x) && !float.IsInfinity(x);
        /// <summary>
        /// Throws on the first rule broken; SaveNow and ReadFile both rely on the throw to refuse
        /// the data.
        /// </summary>
        public void Validate(Data d)
        {
            if (d != null) { FarmerSupplies.Validate(d.supplies); FarmQuests.Validate(d.quests); FarmerWaterBucket.Validate(d.bucket); }
            // Header ranges: strength 1 to 5, boxLevel 0 to 2, phase 0 to 5, at most 1000 birds
            // and 20 boxes, and the save must belong to the active scene.
            if (d == null || d.version != 1 || d.scene != SceneManager.GetActiveScene().name || d.coins < 0 || d.strength < 1 || d.strength > 5 ||
                d.boxLevel < 0 || d.boxLevel > 2 || d.phase < 0 || d.phase > 5 || d.birds == null || d.boxes == null || d.pens == null || d.populations == null ||
                d.birds.Count > 1000 || d.boxes.Count > 20)
                throw new System.Exception("Invalid save header");
            if (!Finite(d.player.x) || !Finite(d.player.y) || !Finite(d.player.z) || !Finite(d.phaseTime) || d.phaseTime < 0)
                throw new System.Exception("Invalid position/timer");
            var livePens = new HashSet<string>(pens.Select(p => Key(p.transform)));
            var livePops = new HashSet<string>(populations.Select(p => Key(p.transform)));
            // Counts and distinct keys must both match, e.g. three saved pens with keys A, A, B
            // against three scene pens fails because only two keys are distinct.
            if (d.pens.Count != pens.Length || d.populations.Count != populations.Length || d.pens.Select(p => p.key).Distinct().Count() != pens.Length || d.populations.Select(p => p.key).Distinct().Count() != populations.Length)
                throw new System.Exception("Scene layout changed");
            foreach (var p in d.pens) if (!livePens.Contains(p.key) || !Finite(p.feed) || !Finite(p.water) || p.feed < 0 || p.feed > 1 || p.water < 0 || p.water > 1) throw new System.Exception("Invalid enclosure");
            foreach (var p in d.populations) if (!livePops.Contains(p.key) || p.timers == null || p.timers.Length > 1000 || p.timers.Any(t => !Finite(t) || t < 0)) throw new System.Exception("Invalid population");
            var ids = new HashSet<string>();
            // Loose and crated birds share one id set, so an id appearing both on the ground and
            // in a crate is rejected.
            foreach (var b in d.birds.Concat(d.boxes.SelectMany(b => b.birds)))
            {
                if (string.IsNullOrEmpty(b.id) || !ids.Add(b.id) || !livePops.Contains(b.owner) || !Finite(b.position.x) || !Finite(b.position.y) || !Finite(b.position.z) || b.place < 0 || b.place > 3 || b.price < 0 ||
                    !Finite(b.food) || !Finite(b.water) || !Finite(b.comfort) || !Finite(b.care) || !Finite(b.range) || b.care < 0 || b.range < 0) throw new System.Exception("Invalid or duplicate chicken");
                if (b.place == 1 && !livePens.Contains(b.pen)) throw new System.Exception("Missing enclosure");
            }
            // The feed sack, bucket, held birds and carried crate are mutually exclusive; at most
            // two held birds in distinct slots 0 and 1.
            var held = d.birds.Where(b => b.place == 2).ToArray();
            if (d.supplies != null && d.supplies.carrying && (held.Length > 0 || d.boxes.Any(b => b.carried) || (d.bucket != null && d.bucket.carrying))) throw new System.Exception("Feed sack conflicts with cargo");
            if (d.bucket != null && d.bucket.carrying && (held.Length > 0 || d.boxes.Any(b => b.carried))) throw new System.Exception("Bucket conflicts with cargo");
            if (held.Length > 2 || held.Any(b => b.slot < 0 || b.slot > 1) || held.Select(b => b.slot).Distinct().Count() != held.Length || d.boxes.Count(b => b.carried) > 1 || (held.Length > 0 && d.boxes.Any(b => b.carried))) throw new System.Exception("Invalid carried cargo");
            foreach (var b in d.boxes)
            {
                // Each crate needs a live source pen and 1 to 8 birds, all with place 3.
                if (!livePens.Contains(b.source) || b.birds == null || b.birds.Count < 1 || b.birds.Count > 8 || b.birds.Any(v => v.place != 3)) throw new System.Exception("Invalid crate");
            }
            // Birds in crates not being carried must fit the truck's capacity.
            if (d.boxes.Where(b => !b.carried).Sum(b => b.birds.Count) > truck.capacity) throw new System.Exception("Truck overloaded");
            // Any phase other than 0 needs a shipment name and at least one crate on the truck.
            if (d.phase != 0 && (string.IsNullOrEmpty(d.shipment) || !d.boxes.Any(b => !b.carried))) throw new System.Exception("Invalid shipment");
        }

        /// <summary>
        /// Spawns the bird from its owner population's prefab under that population and copies care
        /// values back.
        /// </summary>
        private WildChickenAgent RestoreBird(Bird b)
        {
            var pop = populations.First(p => Key(p.transform) == b.owner);
            var go = Instantiate(pop.chickenPrefab, b.position, b.rotation, pop.transform);
            go.SetActive(true);
            var agent = go.GetComponent<WildChickenAgent>();
            agent.fierce = b.fierce;
            // Fierce birds get the larger alert radius and run speed.
            agent.alertRadius = b.fierce ? 4.2f : 3.2f;
            agent.runSpeed = b.fierce ? 2.65f : 2.1f;
            agent.Initialize(pop, b.position);
            var care = go.GetComponent<ChickenCare>(); if (!care) care = go.AddComponent<ChickenCare>();
            // Restoring the saved id keeps the unique ids that Validate checked.
            care.RestoreIdentity(b.id);
            care.hasBeenHoused = b.housed; care.food = b.food; care.water = b.water; care.comfort = b.comfort;
            care.goodCareSeconds = b.care; care.freeRangeSeconds = b.range;
            // Only loose birds rejoin their population; all others are marked caught for the pen,
            // catcher or crate to take over.
            if (b.place == 0) pop.RegisterRestored(agent); else agent.MarkCaught();
            return agent;
        }

        /// <summary>
        /// Applies validated data; every First lookup relies on Validate having matched all keys to
        /// live objects.
        /// </summary>
        private void Restore(Data d)
        {
            strength.GetComponent<FarmerSupplies>().Restore(d.supplies);
            strength.GetComponent<FarmerWaterBucket>().Restore(d.bucket);
            strength.GetComponent<FarmQuests>().Restore(d.quests);
            strength.coins = d.coins;
            strength.level = d.strength; strength.boxLevel = d.boxLevel; strength.RestorePayments(d.payments);
            var cc = strength.GetComponent<CharacterController>();
            // The CharacterController is disabled around the move so the teleport takes effect,
            // then restored to its previous state.
            bool wasEnabled = cc.enabled; cc.enabled = false;
            strength.transform.SetPositionAndRotation(d.player, d.rotation);
            cc.enabled = wasEnabled;
            foreach (var p in d.pens)
            {
                var pen = pens.First(v => Key(v.transform) == p.key);
                pen.feed = p.feed; pen.water = p.water; pen.gateOpen = p.gate;
            }
            foreach (var b in d.birds)
            {
                var agent = RestoreBird(b);
                // Residents are handed to their pen and held birds to their catcher slot with
                // escape progress.
                if (b.place == 1) pens.First(p => Key(p.transform) == b.pen).RestoreResident(agent, b.position);
                else if (b.place == 2) catcher.RestoreHeld(agent, b.slot, b.escape);
            }
            foreach (var boxData in d.boxes)
            {
                var crate = Instantiate(shipping.cratePrefab).GetComponent<ShippingCrate>();
                crate.source = pens.First(p => Key(p.transform) == boxData.source);
                foreach (var b in boxData.birds)
                {
                    // Crated birds are marked in transit, parented to the crate and deactivated,
                    // then listed as cargo with their price.
                    var agent = RestoreBird(b); var care = agent.GetComponent<ChickenCare>(); care.inTransit = true;
                    agent.transform.SetParent(crate.transform, true); agent.gameObject.SetActive(false);
                    crate.cargo.Add(new ChickenTruckSales.Cargo { bird = care, id = care.Id, price = b.price });
                }
                if (boxData.carried) shipping.RestoreCarried(crate); else truck.RestoreBox(crate);
            }
            foreach (var p in d.populations) populations.First(v => Key(v.transform) == p.key).RestoreTimers(p.timers);
            // Route travel is restored before delivery state, which is applied afterward.
            truck.GetComponent<TruckRouteDriver>().RestoreTravel(d.travel, d.returning, d.prepared, d.finished, d.speed, d.truckPosition, d.truckRotation);
            truck.RestoreDelivery(d.phase, d.phaseTime, d.shipment);
            // Snaps follow cameras to the restored player position.
            foreach (var f in FindObjectsByType<FarmerFollowCamera>()) f.Snap();
        }
    }
}

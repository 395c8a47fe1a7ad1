// Tests of saving: F5/F9 round trip, corrupt and legacy saves, the profile without a farm save, and the save format's rules.
using System;
using System.IO;
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// The pen is looked up again on every access, so after an F9 reload it reads the newly
        /// loaded scene's pen.
        /// </summary>
        static ChickenEnclosure OpenPen => Game.Pen(ChickenEnclosure.Housing.OpenPen);

        /// <summary>
        /// Snapshot compared before saving and after loading: coins, quest step, open-pen feed, pen
        /// count, held birds, truck phase and cargo count. Feed is rounded to two places so tiny
        /// float differences after the round trip do not fail the equality.
        /// </summary>
        static (int, int, double, int, int, ChickenTruckSales.DeliveryPhase, int) Farm()
        {
            var farmer = Game.Find<FarmerStrength>();
            var truck = Game.Find<ChickenTruckSales>();
            return (farmer.coins, FarmQuests.Instance.Step, Math.Round(OpenPen.feed, 2), OpenPen.Count,
                farmer.GetComponent<FarmerChickenCatching>().HeldCount, truck.Phase, truck.cargo.Count);
        }

        [Fact]
        public void F5SavesEncryptedAndF9RestoresTheFarm()
        {
            using var game = new Game();
            var farmer = Game.Find<FarmerStrength>();
            var truck = Game.Find<ChickenTruckSales>();
            // Two birds are caught and housed with F, one is packed and loaded with L, and the
            // truck is dispatched. A third catch is then held. This gives two birds housed then
            // one packed (pen 1), one held, an outbound truck with one crate, and quest step 2.
            farmer.transform.position = new Vector3(-5, 0, 5);
            game.Catch(farmer);
            game.Catch(farmer);
            game.Press("f", 3.2f);
            Assert.True(farmer.GetComponent<FarmerShippingBox>().Pack(OpenPen, 1, truck));
            farmer.transform.position = new Vector3(-6, 0, 3);
            game.Press("l");
            Assert.True(truck.Dispatch());
            game.Catch(farmer);
            OpenPen.feed = .4f;
            farmer.coins = 42;
            game.Press("f5");
            var saved = Farm();
            Assert.Equal((42, 2, .4, 1, 1, ChickenTruckSales.DeliveryPhase.Outbound, 1), saved);
            // The saved bytes, read as UTF-8, do not contain the field name, so the file is not
            // plain JSON.
            Assert.DoesNotContain("coins", System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(FarmSaveSystem.Instance.SavePath)));
            // Values are changed after saving so the reload has to overwrite them.
            farmer.coins = 0;
            OpenPen.feed = 1;
            game.Press("f9");
            game.Wait(.1f);
            // F9 reloads the scene, which creates a new farmer; Farm looks up every object again
            // before comparing.
            Assert.NotSame(farmer, Game.Find<FarmerStrength>());
            Assert.Equal(saved, Farm());
        }

        [Fact]
        public void CorruptSaveIsKeptAsideAndTheBackupLoads()
        {
            using var game = new Game();
            var farmer = Game.Find<FarmerStrength>();
            string path = FarmSaveSystem.Instance.SavePath;
            // Two saves with 12 and then 34 coins. The main file is then overwritten with junk,
            // and loading falls back to a copy holding 12, the earlier save.
            farmer.coins = 12;
            game.Press("f5");
            farmer.coins = 34;
            game.Press("f5");
            File.WriteAllText(path, "scrambled");
            game.Press("f9");
            game.Wait(.1f);
            Assert.Equal(12, Game.Find<FarmerStrength>().coins);
            game.Press("f5");
            // By the next save, the junk file has been set aside as exactly one corrupt-named file
            // with its contents unchanged.
            Assert.Equal("scrambled", File.ReadAllText(Assert.Single(Directory.GetFiles(game.Data, "farm-save-v2.sav.corrupt-*"))));
        }

        [Fact]
        public void LegacyJsonSaveLoads()
        {
            string json;
            // The first game only produces a valid captured JSON with 77 coins. It is disposed
            // before the second game starts.
            using (new Game())
            {
                Game.Find<FarmerStrength>().coins = 77;
                json = JsonUtility.ToJson(FarmSaveSystem.Instance.Capture());
            }
            // The legacy file is a JSON object holding the payload and the base64 SHA-256 of its
            // UTF-8 bytes. The Game setup callback writes it into the data folder before the scene
            // loads.
            string hash = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(json)));
            using var game = new Game("SampleScene", data => File.WriteAllText(Path.Combine(data, "farm-save-v1.json"),
                System.Text.Json.JsonSerializer.Serialize(new { payload = json, hash })));
            Assert.Equal(77, Game.Find<FarmerStrength>().coins);
            Assert.True(FarmSaveSystem.Active);
        }

        [Fact]
        public void WithoutAnActiveFarmSaveTheProfileKeepsCoinsStrengthAndBox()
        {
            // An unreadable v2 save leaves no farm save active, so purchases are kept by the
            // profile instead.
            using var game = new Game("SampleScene", data => File.WriteAllText(Path.Combine(data, "farm-save-v2.sav"), "unreadable"));
            Assert.False(FarmSaveSystem.Active);
            var farmer = Game.Find<FarmerStrength>();
            farmer.coins = 200;
            farmer.transform.position = new Vector3(7, 0, 0);
            // With 200 coins, the strength upgrade (25) and the box upgrade (50) leave 125, as
            // checked after the restart.
            game.Press("b");
            Assert.True(game.Click("Upgrade · 25"));
            Assert.True(game.Click("Upgrade box · 50"));
            // Resetting the engine with the same data folder and loading the scene again acts as a
            // restart of the game.
            Engine.Reset(game.Data);
            Cluckheaven.Example.Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("SampleScene");
            game.Wait(.1f);
            farmer = Game.Find<FarmerStrength>();
            Assert.Equal((125, 2, 1), (farmer.coins, farmer.level, farmer.boxLevel));
        }

        [Fact]
        public void BinarySaveRoundTripsAndRejectsTamperedOrTruncatedBytes()
        {
            var bytes = FarmSaveBinary.Encode("{\"coins\":5}");
            Assert.Equal("{\"coins\":5}", FarmSaveBinary.Decode(bytes));
            // Encoding the same text twice gives different bytes, so Encode output is not fixed
            // for a given input.
            Assert.NotEqual(bytes, FarmSaveBinary.Encode("{\"coins\":5}"));
            var tampered = (byte[])bytes.Clone();
            // Flipping one bit inside the body fails authentication. Dropping the last byte or
            // cutting to 40 bytes is reported as an invalid save instead.
            tampered[30] ^= 1;
            Assert.Equal("Save authentication failed", Assert.Throws<InvalidDataException>(() => FarmSaveBinary.Decode(tampered)).Message);
            Assert.Equal("Invalid protected save", Assert.Throws<InvalidDataException>(() => FarmSaveBinary.Decode(bytes[..^1])).Message);
            Assert.Equal("Invalid protected save", Assert.Throws<InvalidDataException>(() => FarmSaveBinary.Decode(bytes[..40])).Message);
            // Changing the first byte gives its own message, distinct from a failed
            // authentication.
            bytes[0] ^= 1;
            Assert.Equal("Unsupported protected save", Assert.Throws<InvalidDataException>(() => FarmSaveBinary.Decode(bytes)).Message);
        }

        [Fact]
        public void ValidateRejectsEachKindOfBadSave()
        {
            using var game = new Game();
            var save = FarmSaveSystem.Instance;
            // The unspoiled capture must pass, so each rejection below comes from its one change
            // alone.
            save.Validate(save.Capture());
            void Rejects(string message, Action<FarmSaveSystem.Data> spoil)
            {
                // Each check spoils a fresh capture, so changes do not build up from one check to
                // the next.
                var d = save.Capture();
                spoil(d);
                Assert.Equal(message, Assert.ThrowsAny<Exception>(() => save.Validate(d)).Message);
            }
            Assert.Equal("Invalid save header", Assert.ThrowsAny<Exception>(() => save.Validate(null)).Message);
            // Step 6 is beyond the last of the five steps.
            Rejects("Invalid quest progress", d => d.quests.step = 6);
            Rejects("Invalid save header", d => d.scene = "HomeScreen");
            Rejects("Invalid position/timer", d => d.player.x = float.NaN);
            // Removing any pen record makes the saved layout disagree with the scene.
            Rejects("Scene layout changed", d => d.pens.RemoveAt(0));
            // A feed level of 2 is out of range; elsewhere levels are set between 0 and 1.
            Rejects("Invalid enclosure", d => d.pens[0].feed = 2);
            Rejects("Invalid population", d => d.populations[0].timers = new[] { -1f });
            Rejects("Invalid or duplicate chicken", d => d.birds[1].id = d.birds[0].id);
            Rejects("Missing enclosure", d => { d.birds[0].place = 1; d.birds[0].pen = "Nowhere"; });
            // The next three checks show that place 2 cannot coexist with a carried sack or
            // bucket, and that two birds cannot both be at place 2.
            Rejects("Feed sack conflicts with cargo", d => { d.supplies.carrying = true; d.supplies.feedSacks = 1; d.birds[0].place = 2; });
            Rejects("Bucket conflicts with cargo", d => { d.bucket.carrying = true; d.birds[0].place = 2; });
            Rejects("Invalid carried cargo", d => { d.birds[0].place = d.birds[1].place = 2; });
            string pen = FarmSaveSystem.Key(OpenPen.transform);
            // A crate with a source pen but no birds is rejected.
            Rejects("Invalid crate", d => d.boxes.Add(new FarmSaveSystem.Box { source = pen }));
            Rejects("Truck overloaded", d =>
            {
                // Seven crated birds in one box exceed what the truck accepts.
                var birds = Enumerable.Range(0, 7).Select(i => new FarmSaveSystem.Bird { id = "crated" + i, owner = d.birds[0].owner, place = 3 });
                d.boxes.Add(new FarmSaveSystem.Box { source = pen, birds = birds.ToList() });
            });
            // Phase 1 without the rest of a matching shipment is rejected.
            Rejects("Invalid shipment", d => d.phase = 1);
        }
    }
}

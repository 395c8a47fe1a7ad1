/*
 * Holds the farmer's coins, strength level and box level, and derives prices, delivery payouts and
 * grip times from them. It also defines an in-world shop that sells strength upgrades. Purchases
 * and payouts call Save, which requests a farm save when FarmSaveSystem is active and otherwise
 * writes to a FarmSaveProfile. Truck payouts are deduplicated per chicken id in paidDeliveries,
 * which the farm save reads and writes through SavedPayments and RestorePayments. StrengthShop
 * toggles open with B while the farmer is within useDistance and buys upgrades through Upgrade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Meltatix
{
    public sealed class FarmerStrength : MonoBehaviour
    {
        public int coins;
        public int level = 1;
        public int maxLevel = 5;
        public int normalDeliveryCoins = 10;
        public int forestDeliveryCoins = 20;
        public int boxLevel;
        public bool persistProgress = true;
        readonly HashSet<string> paidDeliveries = new HashSet<string>();
        FarmSaveProfile profile;

        /// <summary>
        /// The bird's claimed flag limits this to one payout per bird. Fierce birds pay
        /// forestDeliveryCoins and all others pay normalDeliveryCoins.
        /// </summary>
        public int RewardDelivery(WildChickenAgent bird)
        {
            if (bird.deliveryRewardClaimed) return 0;
            bird.deliveryRewardClaimed = true;
            int amount = bird.fierce ? forestDeliveryCoins : normalDeliveryCoins;
            coins += amount;
            Save();
            return amount;
        }
        /// <summary>
        /// Capacity by box level: 0 or below holds 3, level 1 holds 5, and level 2 or above holds
        /// 8. The first upgrade costs 50 and the next 100.
        /// </summary>
        public int BoxCapacity { get { return boxLevel <= 0 ? 3 : boxLevel == 1 ? 5 : 8; } }
        public int BoxUpgradeCost { get { return boxLevel == 0 ? 50 : 100; } }
        // Free upgrades are refused; purchases always deduct coins.
        public bool UpgradeBox(bool free = false)
        {
            if (free) return false;
            // Box level tops out at 2.
            if (boxLevel >= 2 || (!free && coins < BoxUpgradeCost)) return false;
            if (!free) coins -= BoxUpgradeCost;
            boxLevel++;
            Save();
            return true;
        }

        void Awake()
        {
            profile = new FarmSaveProfile();
            if (persistProgress)
            {
                // Profile values override the inspector values, which serve only as fallbacks.
                // Loaded values are clamped, so a bad profile cannot produce negative coins or
                // out-of-range levels.
                coins = Mathf.Max(0, profile.GetInt("Coins", coins));
                level = Mathf.Clamp(profile.GetInt("Level", level), 1, maxLevel);
                boxLevel = Mathf.Clamp(profile.GetInt("BoxLevel", boxLevel), 0, 2);
            }
        }

        /// <summary>
        /// The price grows with level: 25 at level 1, 100 at level 4.
        /// </summary>
        public int UpgradeCost { get { return 25 * level; } }
        /// <summary>
        /// Seconds before a held chicken escapes. With two or more held at strength 1 or 2, a short
        /// fixed time applies: fierce 5 or 6.5, others 7 or 9. Otherwise a base of 18 for fierce or
        /// 45 for normal grows by 65% per level above 1 and is divided by 1.2 when holding more
        /// than one. A normal chicken held alone at level 3 gets 45 × 2.3 = 103.5 s.
        /// </summary>
        public float EscapeSeconds(bool fierce, int heldCount)
        {
            if (heldCount >= 2 && level <= 2)
                return fierce ? (level > 1 ? 6.5f : 5f) : level > 1 ? 9f : 7f;
            return (fierce ? 18f : 45f) * (1f + .65f * (level - 1)) / (heldCount > 1 ? 1.2f : 1f);
        }
        public bool Upgrade(bool free = false)
        {
            if (free) return false;
            // Strength is capped at maxLevel.
            if (level >= maxLevel || (!free && coins < UpgradeCost)) return false;
            if (!free) coins -= UpgradeCost;
            level++;
            Save();
            return true;
        }
        // Chicken IDs already paid out, mirrored into the save.
        public string[] SavedPayments()
        {
            var result = new string[paidDeliveries.Count];
            paidDeliveries.CopyTo(result);
            return result;
        }
        public void RestorePayments(string[] ids)
        {
            // Replaces the set entirely. A null array leaves it empty.
            paidDeliveries.Clear();
            if (ids != null) foreach (var id in ids) paidDeliveries.Add(id);
        }

        // Pays a truck delivery at most once per chicken id.
        public bool PayTruckDelivery(string id, int amount)
        {
            // Rejects empty ids, non-positive amounts, and ids already paid in memory or marked
            // paid in the profile.
            if (string.IsNullOrEmpty(id) || amount <= 0 || paidDeliveries.Contains(id) ||
                (persistProgress && profile.GetInt("Paid." + id, 0) == 1))
                return false;
            paidDeliveries.Add(id);
            coins += amount;
            // The profile marker is written only when the farm save is not active. Otherwise the
            // id is kept only in paidDeliveries and reaches the save through SavedPayments.
            if (persistProgress && !FarmSaveSystem.Active) profile.SetInt("Paid." + id, 1);
            Save();
            return true;
        }

        void Save()
        {
            // With the save system active, changes go into the farm save;
            // otherwise they are written to the local profile.
            if (FarmSaveSystem.Active) { FarmSaveSystem.RequestSave(); return; }
            if (!persistProgress) return;
            profile.SetInt("Coins", coins);
            profile.SetInt("Level", level);
            profile.SetInt("BoxLevel", boxLevel);
            profile.Flush();
        }
    }

    public sealed class StrengthShop : MonoBehaviour
    {
        public FarmerStrength farmer;
        public bool allowFreeTestUpgrade = true;
        public float useDistance = 3f;
        bool open;
        string message = "";

        void Awake()
        {
            // Awake clears the flag, so the free-upgrade button in OnGUI stays hidden whatever the
            // inspector value.
            allowFreeTestUpgrade = false;
        }

        bool Near
        {
            get { return farmer && Vector3.Distance(farmer.transform.position, transform.position) < useDistance; }
        }

        void Update()
        {
            // The shop reacts only while MeltatixHUD.Active is false. Leaving range closes it, so
            // it is closed again on return.
            if (MeltatixHUD.Active) return;
            if (!Near)
            {
                open = false;
                return;
            }
            if (Keyboard.current != null && Keyboard.current.bKey.wasPressedThisFrame)
                open = !open;
        }

        void OnGUI()
        {
            if (MeltatixHUD.Active) return;
            if (!Near) return;

            GUI.Box(new Rect(20f, 150f, 290f, 34f), "B — Strength shop");
            if (!open) return;

            GUI.Box(new Rect(20f, 190f, 320f, 245f), "Strength upgrades");
            GUI.Label(new Rect(35f, 225f, 290f, 30f), "Coins: " + farmer.coins + "    Strength: " + farmer.level + " / " + farmer.maxLevel);
            GUI.Label(new Rect(35f, 253f, 290f, 35f), "Stronger grip = more time before escape.");

            // The label shows either the maximum or the current price. On failure, one shared
            // message covers both low coins and maximum level.
            if (GUI.Button(new Rect(35f, 290f, 290f, 35f), farmer.level >= farmer.maxLevel ? "Maximum strength" : "Buy upgrade — " + farmer.UpgradeCost + " coins"))
                message = farmer.Upgrade() ? "Strength upgraded!" : "Not enough coins, or maximum level.";
            if (allowFreeTestUpgrade)
            {
                if (GUI.Button(new Rect(35f, 333f, 290f, 35f), "TEST ONLY — free strength upgrade"))
                    message = farmer.Upgrade(true) ? "Free test upgrade applied." : "Already at maximum strength.";
            }
            GUI.Label(new Rect(35f, 383f, 290f, 38f), message);
        }
    }
}

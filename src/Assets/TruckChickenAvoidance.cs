/*
 * Keeps the truck from driving into wild chickens. While the truck drives, Update rescans chickens
 * every 0.2 s. If any chicken is in the box ahead, it honks through TruckAudio and asks each
 * chicken in that box to yield. TruckRouteDriver also calls Clearance each physics step with the
 * cached list to cap its speed.
 */
using UnityEngine;

namespace Meltatix
{
    public sealed class TruckChickenAvoidance : MonoBehaviour
    {
        TruckRouteDriver driver;
        /// <summary>
        /// Empty until the first scan, so Clearance returns infinity before then.
        /// </summary>
        WildChickenAgent[] birds = new WildChickenAgent[0];
        float scanAt;

        void Awake() { driver = GetComponent<TruckRouteDriver>(); }

        /// <summary>
        /// Returns how far the truck can still travel before stopping 1 m short of the nearest
        /// chicken in a box up to 6 m past the front overhang, half-width + 0.5 to each side, and
        /// within 2.5 vertically. Example: overhang 2.6 and a chicken 5 ahead give 1.4. Returns
        /// infinity if no chicken is in the box.
        /// </summary>
        public float Clearance(Vector3 position, Vector3 forward)
        {
            float clearance = float.PositiveInfinity;
            foreach (WildChickenAgent bird in birds)
            {
                if (!bird || bird.IsCaught || !bird.isActiveAndEnabled) continue;
                Vector3 delta = bird.transform.position - position;
                if (Mathf.Abs(delta.y) > 2.5f) continue;
                float ahead = Vector3.Dot(delta, forward);
                float side = Mathf.Abs(Vector3.Dot(delta, Vector3.Cross(Vector3.up, forward)));
                if (ahead < 0f || ahead > driver.frontOverhang + 6f || side > driver.truckHalfWidth + 0.5f) continue;
                clearance = Mathf.Min(clearance, Mathf.Max(0f, ahead - driver.frontOverhang - 1f));
            }
            return clearance;
        }

        void Update()
        {
            if (!driver || !driver.IsDriving || FarmSaveSystem.Loading || Time.timeScale <= 0f) return;
            if (Time.time < scanAt) return;
            scanAt = Time.time + 0.2f;
            birds = FindObjectsByType<WildChickenAgent>();
            // Uses the route heading at the current travel, reversed and mirrored when returning;
            // without a route it uses the transform's forward.
            Vector3 forward = driver.route
                ? (driver.Returning ? -driver.route.Direction(Mathf.Max(0f, driver.route.Length - driver.SavedTravel)) : driver.route.Direction(driver.SavedTravel))
                : transform.forward;
            if (float.IsPositiveInfinity(Clearance(transform.position, forward))) return;
            // Honk's own cooldown stops this from honking every 0.2 s.
            GetComponent<TruckAudio>()?.Honk();
            foreach (WildChickenAgent bird in birds)
            {
                if (!bird || bird.IsCaught || !bird.isActiveAndEnabled) continue;
                Vector3 delta = bird.transform.position - transform.position;
                float ahead = Vector3.Dot(delta, forward);
                float side = Mathf.Abs(Vector3.Dot(delta, Vector3.Cross(Vector3.up, forward)));
                if (Mathf.Abs(delta.y) < 2.5f && ahead >= 0f && ahead < driver.frontOverhang + 6f &&
                    side < driver.truckHalfWidth + 0.5f)
                    bird.YieldToTruck(transform.position, forward, driver.truckHalfWidth);
            }
        }
    }
}

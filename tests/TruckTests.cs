// Tests of packing and truck delivery: the handbook's box, loading, the delivery trip and its payment rules, and the route.
using System;
using System.Collections.Generic;
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class TruckTests
    {
        static ChickenEnclosure Pen => Game.Pen(ChickenEnclosure.Housing.OpenPen);

        // Houses wild meadow birds in the open pen, the farmer standing at its entrance.
        static ChickenCare[] House(int count)
        {
            var farmer = Game.Find<FarmerStrength>().transform;
            farmer.position = Pen.entry.position;
            // The first count meadow birds are marked caught and admitted straight into the pen,
            // skipping the catching step. ToArray forces the lambda, so each admission is asserted
            // here.
            return Game.FindAll<WildChickenAgent>().Where(b => !b.fierce).Take(count).Select(b =>
            {
                b.MarkCaught();
                Assert.True(Pen.Admit(b, farmer));
                return b.GetComponent<ChickenCare>();
            }).ToArray();
        }

        static void Until(Func<bool> done, float seconds)
        {
            // Counts 60 frames as a second and stops early once done is true, then asserts done.
            for (int i = 0; !done() && i < seconds * 60; i++) Engine.Frame();
            Assert.True(done());
        }

        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < .01f, $"{expected} != {actual}");

        [Fact]
        public void HandbookPacksTheBestPricedBirdsQUnpacksThemAndLLoadsTheBoxOnTheTruck()
        {
            using var game = new Game();
            var birds = House(3);
            // Bird 0 is left hungry and thirsty, and bird 2 is fully cared for. Packing two
            // therefore takes birds 2 and 1, the higher-priced ones, best first, and leaves one
            // bird in the pen.
            birds[0].food = birds[0].water = .1f;
            birds[2].goodCareSeconds = 300;
            birds[2].food = birds[2].water = birds[2].comfort = 1;
            var shipping = Game.Find<FarmerShippingBox>();
            game.Press("h");
            Assert.True(Game.Shows("PACK A SHIPMENT"));
            game.Click("+");
            Assert.True(game.Click("Pack 2 · " + (birds[2].Price + birds[1].Price) + " coins"));
            Assert.Equal(new[] { birds[2].Id, birds[1].Id }, shipping.Carried.cargo.Select(c => c.id));
            Assert.Equal(1, Pen.Count);
            // Q unpacks the box, returning both birds to the pen.
            game.Press("q");
            Assert.False(shipping.HasBox);
            Assert.Equal(3, Pen.Count);
            game.Press("h");
            Assert.True(game.Click("Pack 2"));
            // At this spot L loads the box, and the truck's quote is the sum of the two prices.
            shipping.transform.position = new Vector3(-2.5f, 0, 0);
            game.Press("l");
            var truck = Game.Find<ChickenTruckSales>();
            Assert.False(shipping.HasBox);
            Assert.Equal(new[] { birds[2].Id, birds[1].Id }, truck.cargo.Select(c => c.id));
            Assert.Equal(birds[2].Price + birds[1].Price, truck.QuotedTotal);
        }

        [Fact]
        public void SendDeliveryDrivesTheRouteFadesOutWaitsComesBackAndPaysTheQuoteOnce()
        {
            using var game = new Game();
            House(2);
            var shipping = Game.Find<FarmerShippingBox>();
            var wallet = Game.Find<FarmerStrength>();
            var truck = Game.Find<ChickenTruckSales>();
            var body = truck.transform.Find("Body").GetComponent<Renderer>();
            var driver = truck.GetComponent<TruckRouteDriver>();
            (truck.deliveryWaitSeconds, driver.cruiseSpeed, driver.acceleration) = (3, 8, 6);
            Assert.True(shipping.Pack(Pen, 2, truck));
            wallet.transform.position = new Vector3(-2.5f, 0, 0);
            Assert.True(shipping.Load(truck));
            int quote = truck.QuotedTotal;
            game.Wait(.3f);
            Assert.True(game.Click("Send delivery"));
            // The farmer is moved off to z = 8, away from the line the truck first drives at z =
            // 0.
            wallet.transform.position = new Vector3(-2.5f, 0, 8);
            // The shipment id is kept to try paying it a second time later.
            string shipment = truck.SavedShipment;
            game.Wait(1.5f);
            Assert.Equal(ChickenTruckSales.DeliveryPhase.Outbound, truck.Phase);
            Assert.InRange(truck.transform.position.x, -17f, -7f);
            Assert.Equal(0f, truck.transform.position.z, 2);
            // The truck drives to (-28, 0.03, -10), fades out, then hides its body while away; no
            // coins are paid yet.
            Until(() => truck.Phase == ChickenTruckSales.DeliveryPhase.FadingOut, 30);
            Near(new Vector3(-28, .03f, -10), truck.transform.position);
            Until(() => truck.Phase == ChickenTruckSales.DeliveryPhase.Away, 2);
            Assert.False(body.enabled);
            Assert.Equal(0, wallet.coins);
            // On return to (-6, 0.03, 0) the body shows again, the quote is paid and the cargo is
            // empty.
            Until(() => truck.Phase == ChickenTruckSales.DeliveryPhase.Loading, 40);
            Near(new Vector3(-6, .03f, 0), truck.transform.position);
            Assert.True(body.enabled);
            Assert.Equal((quote, 0), (wallet.coins, truck.cargo.Count));
            // Completing again, or paying the same shipment id again, is refused. One more second
            // leaves the coins unchanged.
            Assert.False(truck.CompleteDelivery());
            Assert.False(wallet.PayTruckDelivery(shipment, quote));
            game.Wait(1);
            Assert.Equal(quote, wallet.coins);
        }

        [Fact]
        public void TruckPaysOncePerShipmentAndBirdRewardsOnceAtTheirRate()
        {
            using var game = new Game();
            var wallet = Game.Find<FarmerStrength>();
            // An empty shipment id or a zero amount is refused. Id "a" pays once, and a second
            // attempt fails.
            Assert.False(wallet.PayTruckDelivery("", 10));
            Assert.False(wallet.PayTruckDelivery("a", 0));
            Assert.True(wallet.PayTruckDelivery("a", 30));
            Assert.False(wallet.PayTruckDelivery("a", 30));
            // RestorePayments marks "b" as already paid.
            wallet.RestorePayments(new[] { "b" });
            Assert.False(wallet.PayTruckDelivery("b", 5));
            UnityEngine.Object.DestroyImmediate(Game.Find<FarmSaveSystem>());
            // With the save system destroyed, a new id still pays.
            Assert.True(wallet.PayTruckDelivery("c", 5));
            // After RestorePayments(null), "c" is still treated as paid.
            wallet.RestorePayments(null);
            Assert.False(wallet.PayTruckDelivery("c", 5));
            var birds = Game.FindAll<WildChickenAgent>();
            var meadow = birds.First(b => !b.fierce);
            // A meadow bird rewards 10 once and 0 after that, and a fierce bird rewards 20. This
            // makes 30 + 5 + 10 + 20 = 65.
            Assert.Equal(10, wallet.RewardDelivery(meadow));
            Assert.Equal(0, wallet.RewardDelivery(meadow));
            Assert.Equal(20, wallet.RewardDelivery(birds.First(b => b.fierce)));
            Assert.Equal(65, wallet.coins);
        }

        [Fact]
        public void RoutePositionWalksItsLegsFromTheRouteTransformAndDirectionFollowsThem()
        {
            using var game = new Game();
            var route = Game.Find<TruckRoute>();
            // Route points are offset by the transform, here moved to z = 5.
            route.transform.position = new Vector3(0, 0, 5);
            // The length is one 12-unit leg along -x plus one diagonal of √200, from (-18, 0, 5)
            // to (-28, 0, -5).
            Assert.Equal(12 + Mathf.Sqrt(200), route.Length, 3);
            Near(new Vector3(-6, 0, 5), route.Position(0));
            Near(new Vector3(-12, 0, 5), route.Position(6));
            // Distance 12 + √50 is halfway along the diagonal. A distance past the end, such as
            // 100, clamps to the last point.
            Near(new Vector3(-23, 0, 0), route.Position(12 + Mathf.Sqrt(50)));
            Near(new Vector3(-28, 0, -5), route.Position(100));
            Near(new Vector3(-1, 0, 0), route.Direction(5));
            Near(new Vector3(-1, 0, -1).normalized, route.Direction(route.Length));
            // With a single point, any distance gives that point plus the offset, and the
            // direction falls back to forward.
            route.points = new List<Vector3> { new Vector3(1, 0, 1) };
            Near(new Vector3(1, 0, 6), route.Position(3));
            Near(Vector3.forward, route.Direction(0));
        }
    }
}

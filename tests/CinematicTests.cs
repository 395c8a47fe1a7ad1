// Tests of the environment tour: C plays it over the paused farmer and it returns to the player's view, with a dolly path or detail shots alone; the dolly path's sampling.
using System.Linq;
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class CinematicTests
    {
        [Fact]
        public void PressingCPlaysTheTourWithTheFarmerPausedAndEndsBackAtThePlayersView()
        {
            using var game = new Game();
            var tour = Game.Find<EnvironmentCinematic>();
            var movement = Game.Find<FarmerMovement>();
            var follow = Game.Find<FarmerFollowCamera>();
            tour.duration = 8f; // the shortest tour it allows
            // C switches to the tour camera and its listener, and disables farmer movement and the
            // follow camera.
            game.Press("c");
            game.Wait(1f);
            Assert.True(tour.IsPlaying);
            Assert.True(tour.tourCamera.enabled);
            Assert.False(tour.playerCamera.enabled);
            Assert.True(tour.tourListener.enabled);
            Assert.False(movement.enabled || follow.enabled);
            // The camera moves more than 1 unit in 2 seconds, so the shot really travels.
            var shot = tour.tourCamera.transform.position;
            game.Wait(2f);
            Assert.True(Vector3.Distance(shot, tour.tourCamera.transform.position) > 1f);
            // At 10.5 seconds the 8-second tour is over. Everything it switched is restored, and
            // Camera.main resolves to the player camera again.
            game.Wait(7.5f);
            Assert.False(tour.IsPlaying);
            Assert.False(tour.tourCamera.enabled || tour.tourListener.enabled);
            Assert.True(tour.playerCamera.enabled && movement.enabled && follow.enabled);
            Assert.Same(tour.playerCamera, Camera.main);

            // A tour of detail shots alone, with no dolly path, plays too.
            var points = Game.Find<CinematicDollyPath>().points;
            tour.dollyPath = null;
            tour.detailShots = new[] { new EnvironmentCinematic.DetailShot { start = points[0], end = points[1], lookStart = points[2], lookEnd = points[3] } };
            game.Press("c");
            game.Wait(1f);
            Assert.True(tour.IsPlaying && tour.tourCamera.enabled);
            Assert.True(Vector3.Distance(points[0].position, tour.tourCamera.transform.position) < 1f);
        }

        [Fact]
        public void DollyPathStartsAndEndsOnItsPointsEasesInClampsAndFallsBackWhenInvalid()
        {
            using var game = new Game();
            var dolly = Game.Find<CinematicDollyPath>();
            // Samples at t 0 and 1 sit on the first and last points, and t outside 0 to 1 clamps
            // to those ends.
            dolly.Evaluate(0f, out var first, out var look);
            dolly.Evaluate(1f, out var last, out _);
            dolly.Evaluate(-1f, out var under, out _);
            dolly.Evaluate(2f, out var over, out _);
            dolly.Evaluate(.04f, out var early, out _);
            dolly.Evaluate(.96f, out var late, out _);
            Vector3 start = dolly.points[0].position, end = dolly.points[3].position;
            Assert.True(Vector3.Distance(start, first) < .01f && Vector3.Distance(end, last) < .01f);
            Assert.True(Vector3.Distance(first, under) < .01f && Vector3.Distance(last, over) < .01f);
            // The rotation at t 0 faces the first lookAt target to within 1 degree.
            Assert.True(Vector3.Angle(look * Vector3.forward, dolly.lookAt[0].position - start) < 1f);
            // Easing check: at t .04 the camera has covered only .5% to 2% of the path length. The
            // distance from the start at .04 matches the distance from the end at .96, so the
            // easing is symmetric.
            Assert.InRange(Vector3.Distance(start, early) / dolly.Length, .005f, .02f);
            Assert.Equal(Vector3.Distance(start, early), Vector3.Distance(end, late), 1);

            // A closed path, once rebuilt, ends on its start point at t 1.
            dolly.closed = true;
            dolly.Rebuild();
            dolly.Evaluate(1f, out var looped, out _);
            Assert.True(Vector3.Distance(start, looped) < .01f);
            // With lookAt trimmed to three entries, Evaluate returns the path object's own
            // position and rotation.
            dolly.lookAt = dolly.lookAt.Take(3).ToArray();
            dolly.Evaluate(.5f, out var fallback, out var still);
            Assert.Equal(dolly.transform.position, fallback);
            Assert.Equal(dolly.transform.rotation, still);
        }
    }
}

// Tests of the farmer: walking, running and respawning, and the follow camera's orbit, cursor, wall pull-in and fading.
using Meltatix;
using UnityEngine;
using Xunit;

namespace Cluckheaven.Tests
{
    public class FarmerTests
    {
        [Fact]
        public void WWalksForwardShiftWRunsFasterAndAFallBelowTheIslandRespawns()
        {
            using var game = new Game();
            var farmer = Game.Find<FarmerMovement>().transform;
            // One second of W moves 1.8 to 2.6 units along +z, while x stays at 0 and height at
            // ground level.
            game.Press("w", 1f);
            float walked = farmer.position.z;
            Assert.InRange(walked, 1.8f, 2.6f);
            Assert.Equal(0f, farmer.position.x, 2);
            Assert.Equal(0f, farmer.position.y, 2);
            // Running covers 3.8 to 5 units in a second, roughly twice the walking distance.
            game.Press("leftShift+w", 1f);
            Assert.InRange(farmer.position.z - walked, 3.8f, 5f);
            // At x -40 the farmer is off the island. Within half a second it has fallen below -1,
            // and by two seconds it is back at the origin.
            farmer.position = new Vector3(-40, 0, 0);
            game.Wait(.5f);
            Assert.True(farmer.position.y < -1f);
            game.Wait(1.5f);
            Assert.True(farmer.position.magnitude < .05f);
        }

        [Fact]
        public void MouseOrbitsTheCapturedCameraTabReleasesAWallPullsItInAndAFadeTargetFades()
        {
            using var game = new Game();
            var view = Game.Find<FarmerFollowCamera>().transform;
            // The orbit focus is 1.1 units above the origin. A horizontal mouse move of 200 swings
            // the camera more than 3 units but keeps its distance to the focus.
            var focus = Vector3.up * 1.1f;
            float far = Vector3.Distance(view.position, focus);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            var before = view.position;
            Engine.MoveMouse(new Vector2(200, 0));
            game.Wait(.1f);
            Assert.True(Vector3.Distance(before, view.position) > 3f);
            Assert.Equal(far, Vector3.Distance(view.position, focus), 2);

            // Tab unlocks and shows the cursor, and mouse motion then leaves the camera still.
            game.Press("tab");
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);
            before = view.position;
            Engine.MoveMouse(new Vector2(200, 0));
            game.Wait(.1f);
            Assert.Equal(before, view.position);

            // A flat cube halfway along the sight line pulls the camera in to under half its
            // distance.
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.transform.position = Vector3.Lerp(focus, before, .5f);
            wall.transform.localScale = new Vector3(4, .5f, 4);
            game.Wait(.1f);
            Assert.True(Vector3.Distance(view.position, focus) < far / 2);

            // A fade target on the sight line does not pull the camera in. Within 1.5 seconds its
            // material alpha drops to between .2 and .3.
            Object.Destroy(wall);
            var house = Game.Find<CameraFadeTarget>();
            house.transform.position = Vector3.Lerp(focus, before, .5f);
            game.Wait(1.5f);
            Assert.Equal(far, Vector3.Distance(view.position, focus), 1);
            Assert.InRange(house.GetComponent<Renderer>().sharedMaterial.color.a, .2f, .3f);

            // An enlarged, turned house just beyond the sight line's end: its bounds box reaches the line, the house does not.
            house.transform.SetPositionAndRotation(new Vector3(2, 1, 11), Quaternion.Euler(0, 45, 0));
            house.transform.localScale = Vector3.one * 4;
            // Both sight lines start at (0,1,0) with radius .45: the one ending at z 10 misses the
            // turned house, and the one ending at z 12 reaches it.
            Assert.False(house.Intersects(Vector3.up, new Vector3(0, 1, 10), .45f));
            Assert.True(house.Intersects(Vector3.up, new Vector3(0, 1, 12), .45f));
        }
    }
}

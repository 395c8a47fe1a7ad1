// Tests of the farm's scenery components: light, sky and backdrop; wind, grass, culling and feathers; the pond.
using System.Linq;
using Meltatix;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Cluckheaven.Tests
{
    public class SceneryTests
    {
        /// <summary>
        /// Compares vectors within a small distance, 0.01 by default, to absorb float rounding.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual, float within = .01f) => Assert.True(Vector3.Distance(expected, actual) < within, $"{expected} vs {actual}");

        [Fact]
        public void LightSkyGradeCloudsAndBackdropAreAppliedOnceTheFarmRuns()
        {
            using var game = new Game();
            var lighting = Game.Find<WarmAnimeLighting>();
            var sun = lighting.sun;
            // The sun's forward direction must equal Vector3.forward rotated by sunHeight as pitch
            // and sunDirection as yaw.
            Near(Quaternion.Euler(lighting.sunHeight, lighting.sunDirection, 0) * Vector3.forward, sun.transform.forward);
            Assert.Equal(lighting.sunStrength, sun.intensity);
            Assert.Equal(LightShadows.Soft, sun.shadows);
            Assert.Same(sun, RenderSettings.sun);
            Assert.Equal(AmbientMode.Trilight, RenderSettings.ambientMode);
            Assert.Equal(lighting.skyFill, RenderSettings.ambientSkyColor);
            // The active skybox is a separate material from skyMaterial, and its zenith colour is
            // set from upperSky.
            Assert.NotSame(lighting.skyMaterial, RenderSettings.skybox);
            Assert.Equal(lighting.upperSky, RenderSettings.skybox.GetColor("_Zenith"));
            // The grade profile must contain ColorAdjustments with contrast overridden, and Bloom
            // whose intensity equals glow.
            Assert.True(lighting.grade.profile.TryGet(out ColorAdjustments color) && color.contrast.overrideState);
            Assert.Equal(lighting.contrast, color.contrast.value);
            Assert.True(lighting.grade.profile.TryGet(out Bloom bloom) && bloom.intensity.value == lighting.glow);

            var cookie = Assert.IsType<Texture2D>(sun.cookie);
            // One row of the 256-pixel-wide cookie must hold both dark values (below 0.75) and
            // bright ones (above 0.95) in red, which makes the sun's light patchy.
            var shades = Enumerable.Range(0, 256).Select(x => cookie.GetPixel(x, 40).r).ToArray();
            Assert.True(shades.Min() < .75f && shades.Max() > .95f);
            // The cookie offset, ground-shade motion and sail rotation are recorded before waiting
            // one second, to show that each of them moves over time.
            var data = sun.GetUniversalAdditionalLightData();
            var offset = data.lightCookieOffset;
            var shade = Shader.GetGlobalVector("_GroundShadeMotion");
            var vista = Game.Find<BackgroundVista>();
            var sails = vista.windmillSails.rotation;
            game.Wait(1f);
            Assert.NotEqual(offset, data.lightCookieOffset);
            Assert.Equal(Vector2.one * 48f, data.lightCookieSize);
            // The z component grows by about 1 over one second of waiting.
            Assert.InRange(Shader.GetGlobalVector("_GroundShadeMotion").z - shade.z, .9f, 1.1f);
            Assert.Equal(new Vector4(.32f, 12f, .5f, .13f), Shader.GetGlobalVector("_GroundShade"));
            Assert.True(Quaternion.Angle(sails, vista.windmillSails.rotation) > 5f);

            foreach (var cloud in Game.Find<IslandCloudScatter>().firstClouds)
            {
                var at = cloud.position;
                // Each first cloud is active, lies beyond 37 units on x or z, and sits below y =
                // -2, so it is placed around and under the farm.
                Assert.True(cloud.gameObject.activeSelf && Mathf.Max(Mathf.Abs(at.x), Mathf.Abs(at.z)) > 37f && at.y < -2f, $"{at}");
                Assert.InRange(cloud.localScale.x, 6f, 12f);
            }
            Assert.Equal(new Vector3(0, -35, 0), vista.cloudLayer.localPosition);
            Near(new Vector3(77.43f, -4f, 110.59f), vista.skyVillage.localPosition);
            Assert.Equal(new Vector4(1f, -.12f, .22f, 0f), Shader.GetGlobalVector("_MountainSettings"));
        }

        [Fact]
        public void WindLeavesGrassCullingAndFeathersFollowTheFarmer()
        {
            using var game = new Game();
            var wind = Game.Find<DecorativeWind>();
            var ribbons = wind.GetComponentsInChildren<LineRenderer>();
            var leaf = wind.transform.Find("Drifting leaf");
            // There is one LineRenderer per wind streak.
            Assert.Equal(wind.streakCount, ribbons.Length);
            var stroke = ribbons[0].GetPosition(0);
            var drift = leaf.position;
            var farmer = Game.Find<FarmerMovement>().transform;
            // Tufts are sorted by x so that the culling result can be checked in order.
            var tufts = Game.FindAll<Renderer>().Where(r => r.name == "Grass tuft").OrderBy(r => r.transform.position.x).ToArray();
            Assert.DoesNotContain(tufts, t => t.forceRenderingOff);
            // With the farmer at x = 60, after two seconds the two lowest-x tufts are culled and
            // the highest-x tuft still renders.
            farmer.position = new Vector3(60, 0, 0);
            game.Wait(2f);
            Assert.NotEqual(stroke, ribbons[0].GetPosition(0));
            Assert.True(Vector3.Distance(drift, leaf.position) > .1f);
            Assert.Equal(new[] { true, true, false }, tufts.Select(t => t.forceRenderingOff));
            // Grass interactors are the farmer plus one per animated chicken. Slot 0 holds the
            // farmer's position with 0.8 in w.
            Assert.Equal(1 + Game.FindAll<ChickenAnimation>().Length, Shader.GetGlobalInt("_GrassInteractorCount"));
            Assert.Equal(new Vector4(60, 0, 0, .8f), Shader.GetGlobalVectorArray("_GrassInteractors")[0]);

            var bird = Game.FindAll<WildChickenAgent>().OrderBy(b => Vector3.Distance(b.transform.position, farmer.position)).First();
            // Standing one unit behind the nearest bird and pressing E spawns a feather puff. Its
            // first child moves within 0.3 seconds, and the puff object is destroyed by 1.5
            // seconds.
            farmer.position = bird.transform.position - bird.transform.forward;
            game.Press("e");
            var puff = Game.Find<ChickenFeatherPuff>();
            var feather = puff.transform.GetChild(0).localPosition;
            game.Wait(.3f);
            Assert.NotEqual(feather, puff.transform.GetChild(0).localPosition);
            game.Wait(1.2f);
            Assert.True(!puff);
            Assert.Equal(new Vector4(farmer.position.x, farmer.position.y, farmer.position.z, .8f), Shader.GetGlobalVectorArray("_GrassInteractors")[0]);
            // Back at the origin, every tuft renders again after a second.
            farmer.position = Vector3.zero;
            game.Wait(1f);
            Assert.DoesNotContain(tufts, t => t.forceRenderingOff);
        }

        [Fact]
        public void PondRipplesWhereTheFarmerWadesSwimmersMoveAndTheSignShowsItsFont()
        {
            using var game = new Game();
            var block = new MaterialPropertyBlock();
            var sign = Game.Find<PondSignFontBinding>();
            sign.GetComponent<Renderer>().GetPropertyBlock(block);
            // The sign's property block carries the font material's texture, so the text is drawn
            // with its own font.
            Assert.Same(sign.GetComponent<TextMesh>().font.material.mainTexture, block.GetTexture("_MainTex"));

            var swimmers = Game.FindAll<PondSwimmer>();
            var start = swimmers.Select(s => s.transform.position).ToArray();
            var farmer = Game.Find<FarmerMovement>().transform;
            // Walking forward for one second from this spot leaves at least three ripples with w
            // of 0.8, one of them within 0.5 of the farmer on x/z.
            farmer.position = new Vector3(16, 0, 13);
            game.Press("w", 1f);
            var water = Game.Find<PondWaterInteraction>();
            water.GetComponent<Renderer>().GetPropertyBlock(block);
            var ripples = block.GetVectorArray("_PondRipples");
            Assert.True(ripples.Count(r => r.w == .8f) >= 3);
            Assert.Contains(ripples, r => r.w == .8f && Vector2.Distance(new Vector2(r.x, r.y), new Vector2(farmer.position.x, farmer.position.z)) < .5f);
            game.Wait(3f);
            water.GetComponent<Renderer>().GetPropertyBlock(block);
            // Three seconds later some ripple has w of 0.18.
            Assert.Contains(block.GetVectorArray("_PondRipples"), r => r.w == .18f);
            for (int i = 0; i < swimmers.Length; i++)
            {
                var at = swimmers[i].transform.position;
                // Each swimmer moved more than half a unit and is still inside its habitat. Ducks
                // float at y 0.02 and the others at -0.16, to three decimals.
                Assert.True(Vector3.Distance(start[i], at) > .5f && swimmers[i].habitat.Safe(at), $"{start[i]} {at}");
                Assert.Equal(swimmers[i].isDuck ? .02f : -.16f, at.y, 3);
            }
        }
    }
}

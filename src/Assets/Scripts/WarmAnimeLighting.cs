/*
 * Sets the sun, trilight ambient, skybox colours, linear fog and post-processing overrides from
 * one set of inspector values. Any enable or inspector change raises a flag, and the next
 * LateUpdate applies everything once through ApplyLighting, which can also be run from the context
 * menu. In play mode the sky material and the volume profile are edited through copies, so the
 * assets keep their values, and the sky copy is removed on disable.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Meltatix
{
    /// Warm afternoon sun, cool trilight ambient, sky colours, optional distance
    /// haze and a soft colour grade, all applied from one place.
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class WarmAnimeLighting : MonoBehaviour
    {
        [Header("Sun — warm afternoon")]
        public Light sun;
        [Range(10, 85)] public float sunHeight = 48f;
        [Range(-180, 180)] public float sunDirection = -35f;
        public Color sunlight = new Color(1.00f, .96f, .86f);
        [Range(0, 3)] public float sunStrength = 1.25f;
        [Range(0, 1)] public float shadowStrength = .82f;

        [Header("Ambient — cool shadows, warm ground bounce")]
        public Color skyFill = new Color(.53f, .70f, .84f);
        public Color horizonFill = new Color(.43f, .53f, .59f);
        public Color groundBounce = new Color(.36f, .32f, .26f);
        [Range(0, 2)] public float ambientStrength = 1f;

        [Header("Sky")]
        public Material skyMaterial;
        public Color upperSky = new Color(.12f, .55f, .78f);
        public Color horizonSky = new Color(.65f, .84f, .91f);
        public Color belowIsland = new Color(.40f, .69f, .83f);

        [Header("Colour and soft glow")]
        public Volume grade;
        [Range(-2, 2)] public float exposure = .1f;
        [Range(-30, 30)] public float contrast = 10f;
        [Range(-30, 30)] public float saturation = -2f;
        [Range(-30, 30)] public float warmth = 2f;
        public Color shadowTint = new Color(.46f, .49f, .54f);
        public Color highlightTint = new Color(.54f, .51f, .46f);
        [Range(0, 1)] public float glow = .13f;
        [Range(.5f, 3)] public float glowThreshold = 1.15f;
        [Range(0, 1)] public float glowSpread = .62f;
        [Range(0, .3f)] public float edgeShade = .12f;

        [Header("Distance haze — optional")]
        public bool haze;
        public Color hazeColour = new Color(.63f, .79f, .85f);
        [Min(0)] public float hazeStart = 70f;
        [Min(1)] public float hazeEnd = 200f;

        /// <summary>
        /// runtimeSky is the play-mode copy of skyMaterial, owned here and destroyed in OnDisable.
        /// </summary>
        bool pending = true; Material runtimeSky;

        void OnEnable() => pending = true;
        void OnValidate() => pending = true;
        void LateUpdate() { if (pending) { pending = false; ApplyLighting(); } }

        void OnDisable()
        {
            if (!runtimeSky) return;
            // The skybox is put back only while it is still this copy.
            if (RenderSettings.skybox == runtimeSky) RenderSettings.skybox = skyMaterial;
            if (Application.isPlaying) Destroy(runtimeSky); else DestroyImmediate(runtimeSky);
            runtimeSky = null;
        }

        [ContextMenu("Apply lighting now")]
        public void ApplyLighting()
        {
            if (sun)
            {
                // Pitch sets the sun's height above the horizon and yaw sets its compass
                // direction.
                sun.transform.rotation = Quaternion.Euler(sunHeight, sunDirection, 0);
                sun.color = sunlight; sun.intensity = sunStrength;
                sun.shadows = LightShadows.Soft; sun.shadowStrength = shadowStrength;
                RenderSettings.sun = sun;
            }
            RenderSettings.ambientMode = AmbientMode.Trilight;
            // All three ambient colours scale by ambientStrength, while ambientIntensity stays at
            // 1.
            RenderSettings.ambientSkyColor = skyFill * ambientStrength;
            RenderSettings.ambientEquatorColor = horizonFill * ambientStrength;
            RenderSettings.ambientGroundColor = groundBounce * ambientStrength;
            RenderSettings.ambientIntensity = 1;
            if (skyMaterial)
            {
                // The copy is made once and reused until OnDisable destroys it.
                if (Application.isPlaying && !runtimeSky) runtimeSky = new Material(skyMaterial);
                var sky = Application.isPlaying ? runtimeSky : skyMaterial;
                sky.SetColor("_Zenith", upperSky); sky.SetColor("_Horizon", horizonSky); sky.SetColor("_Below", belowIsland);
                RenderSettings.skybox = sky;
            }
            RenderSettings.fog = haze;
            RenderSettings.fogMode = FogMode.Linear; RenderSettings.fogColor = hazeColour;
            // Fog values are written even when haze is off. The end is kept at least 1 past the
            // start, so a start of 70 with an end of 50 gives 71.
            RenderSettings.fogStartDistance = hazeStart; RenderSettings.fogEndDistance = Mathf.Max(hazeStart + 1, hazeEnd);
            if (!grade || !grade.sharedProfile) return;
            // In play mode the volume's profile, which Unity instantiates, is changed instead of
            // the shared asset.
            var profile = Application.isPlaying ? grade.profile : grade.sharedProfile;
            // Each override applies only if the profile already holds that effect; missing effects
            // are skipped.
            if (profile.TryGet(out ColorAdjustments color))
            {
                color.postExposure.Override(exposure); color.contrast.Override(contrast); color.saturation.Override(saturation);
            }
            if (profile.TryGet(out WhiteBalance white)) white.temperature.Override(warmth);
            if (profile.TryGet(out SplitToning toning)) { toning.shadows.Override(shadowTint); toning.highlights.Override(highlightTint); }
            if (profile.TryGet(out Bloom bloom))
            {
                bloom.intensity.Override(glow); bloom.threshold.Override(glowThreshold); bloom.scatter.Override(glowSpread);
            }
            if (profile.TryGet(out Vignette vignette))
            {
                // Vignette smoothness is fixed at .65 and has no inspector value.
                vignette.intensity.Override(edgeShade); vignette.smoothness.Override(.65f);
            }
        }
    }
}

/*
 * Adds a coloured glowing lock to a personal chest: a flattened sphere gem, a flare particle
 * effect and a point light, all under a child named "LockRoot" placed at an offset chosen by
 * prefab name. A material and a flare object are taken once from the mist ground torch prefab and
 * shared by every instance through static fields. On its first enable each controller builds or
 * reuses these child objects, then ApplyCurrentSettings pushes colour, position, scale and the
 * mod's glow settings into them. Later enables and Configure calls only reapply those settings,
 * and RefreshAll reapplies them to every enabled controller.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using PersonalChestHeeler.Configuration;
using UnityEngine;

namespace PersonalChestHeeler.Pieces
{
    public class ChestGlowController : MonoBehaviour
    {
        /// <summary>
        /// Registry of enabled controllers, filled in OnEnable and emptied in OnDisable and
        /// OnDestroy. As a set it holds each controller once however often OnEnable runs.
        /// </summary>
        private static readonly HashSet<ChestGlowController> _activeControllers = new();
        private static Material? _demisterBallMaterialTemplate;
        private static GameObject? _flareTemplate;
        /// <summary>
        /// Set after the first lookup even if it found nothing. The early return also needs both
        /// templates, so a failed lookup is tried again on the next call.
        /// </summary>
        private static bool _templatesResolved;

        /// <summary>
        /// Picks the lock offset and colour. While it is empty, OnEnable keeps the serialized
        /// GlowColor and ApplyCurrentSettings skips repositioning.
        /// </summary>
        [SerializeField] public string TierPrefabName = string.Empty;
        [SerializeField] public Color GlowColor = Color.white;

        private Light? _pointLight;
        private ParticleSystem? _flareParticles;
        private Material? _gemMaterial;
        private GameObject? _gemObject;
        private Transform? _lockRoot;
        /// <summary>
        /// Set at the start of InitializeGlow so the child objects are built only once per
        /// component. Later enables only reapply settings.
        /// </summary>
        private bool _initialized;

        public static IReadOnlyCollection<ChestGlowController> ActiveControllers => _activeControllers;

        public static void EnsureVisualTemplates()
        {
            // Unity's bool conversion also treats destroyed objects as missing, so a template that
            // was destroyed triggers a new lookup.
            if (_templatesResolved && _demisterBallMaterialTemplate && _flareTemplate)
            {
                return;
            }

            var mistTorch = PrefabManager.Instance.GetPrefab("piece_groundtorch_mist");
            if (mistTorch)
            {
                // If this path or its renderer is missing, the material template stays null. The
                // gem then keeps the primitive's default material and gets no per-instance copy.
                var demisterBall = mistTorch.transform.Find("_enabled/demister_ball (1)");
                if (demisterBall && demisterBall.TryGetComponent<Renderer>(out var ballRenderer) && ballRenderer.sharedMaterial)
                {
                    _demisterBallMaterialTemplate = ballRenderer.sharedMaterial;
                }

                var flare = mistTorch.transform.Find("_enabled/flare");
                if (flare)
                {
                    _flareTemplate = flare.gameObject;
                }
            }

            _templatesResolved = true;
        }

        private void OnEnable()
        {
            _activeControllers.Add(this);
            // A colour derived from the prefab name overrides whatever GlowColor was serialized.
            if (!string.IsNullOrEmpty(TierPrefabName))
            {
                GlowColor = GetLockColor(TierPrefabName);
            }

            if (!_initialized)
            {
                InitializeGlow();
            }
            else
            {
                ApplyCurrentSettings();
            }
        }

        private void OnDisable()
        {
            _activeControllers.Remove(this);
        }

        /// <summary>
        /// Only the gem material is destroyed here, because InitializeGlow creates it per
        /// controller with new Material. The template it was copied from is shared and left alone.
        /// </summary>
        private void OnDestroy()
        {
            _activeControllers.Remove(this);
            if (_gemMaterial)
            {
                Destroy(_gemMaterial);
                _gemMaterial = null;
            }
        }

        /// <summary>
        /// Stores the tier and takes the colour from GetLockColor(prefabName). Before the first
        /// enable only the fields change, and InitializeGlow uses them later.
        /// </summary>
        public void Configure(string prefabName, Color color)
        {
            TierPrefabName = prefabName;
            GlowColor = GetLockColor(prefabName);
            if (_initialized)
            {
                ApplyCurrentSettings();
            }
        }

        /// <summary>
        /// Positions relative to the chest's transform, so the chest's own scale affects them. Any
        /// name not listed gets (0, 0.5, 0.5).
        /// </summary>
        public static Vector3 GetLockLocalOffset(string prefabName)
        {
            switch (prefabName)
            {
                case "piece_chest_chained_personal":
                    return new Vector3(0f, 0.743f, 0.596f);
                case "piece_chest_finewood_personal":
                    return new Vector3(0f, 0.38f, 0.25f);
                case "piece_chest_reinforced_personal":
                    return new Vector3(0f, 0.746f, 0.476f);
                case "piece_chest_dvergr_sm_personal":
                    return new Vector3(0f, 0.59f, 0.36f);
                case "piece_chest_dvergr_lg_personal":
                    return new Vector3(0f, 0.6f, 0.36f);
                case "piece_chest_charred_personal":
                    return new Vector3(0f, 1.35f, 0.63f);
                case "piece_chest_ancient_personal":
                    return new Vector3(0f, 1.3f, 0.92f);
                default:
                    return new Vector3(0f, 0.5f, 0.5f);
            }
        }

        /// <summary>
        /// Any prefab name not listed falls back to white.
        /// </summary>
        public static Color GetLockColor(string prefabName)
        {
            switch (prefabName)
            {
                case "piece_chest_chained_personal":
                    return ChestPieceManager.ColorChained;
                case "piece_chest_finewood_personal":
                    return ChestPieceManager.ColorBronze;
                case "piece_chest_reinforced_personal":
                    return ChestPieceManager.ColorIronbound;
                case "piece_chest_dvergr_sm_personal":
                    return ChestPieceManager.ColorSilver;
                case "piece_chest_dvergr_lg_personal":
                    return ChestPieceManager.ColorClockwork;
                case "piece_chest_charred_personal":
                    return ChestPieceManager.ColorFlametal;
                case "piece_chest_ancient_personal":
                    return ChestPieceManager.ColorReliquary;
                default:
                    return Color.white;
            }
        }

        private void InitializeGlow()
        {
            _initialized = true;
            EnsureVisualTemplates();

            var lockRootTransform = FindLockRoot();
            GameObject lockRoot;
            // Reuses an existing child named LockRoot, or one named LockGlowLight renamed to
            // LockRoot, so an object that already has one gets no second copy.
            if (!lockRootTransform)
            {
                lockRoot = new GameObject("LockRoot");
                lockRoot.transform.SetParent(transform, false);
            }
            else
            {
                lockRoot = lockRootTransform.gameObject;
                lockRoot.name = "LockRoot";
            }
            _lockRoot = lockRoot.transform;

            _lockRoot.localPosition = GetLockLocalOffset(TierPrefabName);
            _lockRoot.localRotation = Quaternion.identity;
            // Counter-scales LockRoot against the chest's scale, so the gem and light keep their
            // own sizes.
            UpdateLockRootScale();

            var gemTransform = lockRoot.transform.Find("LockGem");
            if (!gemTransform)
            {
                _gemObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                _gemObject.name = "LockGem";
                _gemObject.transform.SetParent(lockRoot.transform, false);
                _gemObject.transform.localPosition = Vector3.zero;
                _gemObject.transform.localRotation = Quaternion.identity;
                // Flattened on z, giving a lens-like disc 0.065 by 0.065 by 0.035 in LockRoot
                // space.
                _gemObject.transform.localScale = new Vector3(0.065f, 0.065f, 0.035f);

                var collider = _gemObject.GetComponent<Collider>();
                if (collider)
                {
                    // The primitive comes with a collider, which is removed so the gem adds no
                    // collision to the chest.
                    Destroy(collider);
                }
            }
            else
            {
                _gemObject = gemTransform.gameObject;
            }

            var gemRenderer = _gemObject.GetComponent<MeshRenderer>();
            if (gemRenderer && _demisterBallMaterialTemplate)
            {
                // The gem gets its own copy of the material, so the SetColor calls in
                // ApplyCurrentSettings do not change the torch's shared material.
                if (!_gemMaterial)
                {
                    _gemMaterial = new Material(_demisterBallMaterialTemplate);
                    _gemMaterial.name = "LockGemMat_" + TierPrefabName;
                }
                gemRenderer.sharedMaterial = _gemMaterial;
            }

            var flareTransform = lockRoot.transform.Find("LockFlare");
            GameObject? createdFlare = null;
            if (!flareTransform && _flareTemplate)
            {
                createdFlare = Object.Instantiate(_flareTemplate, lockRoot.transform, false);
                createdFlare.name = "LockFlare";
                createdFlare.transform.localPosition = Vector3.zero;
                createdFlare.transform.localRotation = Quaternion.identity;

                // The copied flare's own lights and audio are stripped. This leaves its particles
                // plus the single point light this controller adds to LockRoot.
                foreach (var light in createdFlare.GetComponentsInChildren<Light>(true))
                {
                    Destroy(light);
                }
                foreach (var audioSource in createdFlare.GetComponentsInChildren<AudioSource>(true))
                {
                    Destroy(audioSource);
                }
            }
            else if (flareTransform)
            {
                createdFlare = flareTransform.gameObject;
            }

            if (createdFlare)
            {
                _flareParticles = createdFlare.GetComponent<ParticleSystem>();
                if (_flareParticles)
                {
                    // Local simulation keeps the emitted particles attached to the lock when the
                    // chest moves.
                    ParticleSystem.MainModule flareMain = _flareParticles.main;
                    flareMain.simulationSpace = ParticleSystemSimulationSpace.Local;
                    flareMain.startSize = 0.22f;
                    flareMain.loop = true;
                    flareMain.playOnAwake = true;
                }
            }

            _pointLight = lockRoot.GetComponent<Light>();
            if (!_pointLight)
            {
                _pointLight = lockRoot.AddComponent<Light>();
            }

            // These are the baseline light values. ApplyCurrentSettings overwrites the colour and
            // multiplies the intensity by the config value.
            _pointLight.type = LightType.Point;
            _pointLight.renderMode = LightRenderMode.ForcePixel;
            _pointLight.shadows = LightShadows.None;
            _pointLight.range = 2.4f;
            _pointLight.intensity = 1.6f;
            _pointLight.color = GlowColor;

            ApplyCurrentSettings();
        }

        private Transform? FindLockRoot()
        {
            var root = transform.Find("LockRoot");
            return root ? root : transform.Find("LockGlowLight");
        }

        /// <summary>
        /// Inverts the chest's local scale. For example, a chest scale of (2, 2, 0.5) gives
        /// LockRoot a scale of (0.5, 0.5, 2). If any axis is within 0.0001 of zero, the previous
        /// scale is kept so nothing is divided by zero.
        /// </summary>
        private void UpdateLockRootScale()
        {
            if (!_lockRoot)
            {
                return;
            }

            var myScale = transform.localScale;
            if (Mathf.Abs(myScale.x) > 0.0001f && Mathf.Abs(myScale.y) > 0.0001f && Mathf.Abs(myScale.z) > 0.0001f)
            {
                _lockRoot.localScale = new Vector3(1f / myScale.x, 1f / myScale.y, 1f / myScale.z);
            }
        }

        /// <summary>
        /// Each part is checked before use, so the method works when some children are missing. If
        /// LockRoot is not cached, the method tries to find it again.
        /// </summary>
        public void ApplyCurrentSettings()
        {
            if (!_lockRoot)
            {
                var root = FindLockRoot();
                if (root)
                {
                    _lockRoot = root;
                }
            }

            if (_lockRoot && !string.IsNullOrEmpty(TierPrefabName))
            {
                GlowColor = GetLockColor(TierPrefabName);
                _lockRoot.localPosition = GetLockLocalOffset(TierPrefabName);
                UpdateLockRootScale();
            }

            var enabled = ModConfig.EnableMod.Value && ModConfig.EnableChestGlow.Value;
            var intensity = ModConfig.ChestGlowIntensity.Value;
            // The glow is off when the mod or the glow option is disabled, or when intensity is
            // 0.01 or below. For example, an intensity of 0.005 turns it off even with both
            // options on.
            var visualEnabled = enabled && intensity > 0.01f;

            if (_pointLight)
            {
                _pointLight.color = GlowColor;
                _pointLight.range = 2.4f;
                // With an intensity setting of 0.5 the light's intensity is 1.6 × 0.5 = 0.8.
                _pointLight.intensity = 1.6f * intensity;
                _pointLight.enabled = visualEnabled;
            }

            if (_gemMaterial)
            {
                _gemMaterial.SetColor("_Color", GlowColor);
                if (visualEnabled)
                {
                    _gemMaterial.EnableKeyword("_EMISSION");
                    // At an intensity of 1 the emission is GlowColor × 2.2, so channels can go
                    // above 1 and read as a bright glow.
                    _gemMaterial.SetColor("_EmissionColor", GlowColor * (2.2f * intensity));
                }
                else
                {
                    _gemMaterial.DisableKeyword("_EMISSION");
                    _gemMaterial.SetColor("_EmissionColor", Color.black);
                }
            }

            if (_gemObject)
            {
                _gemObject.SetActive(visualEnabled);
            }

            if (_flareParticles)
            {
                if (visualEnabled)
                {
                    var flareMain = _flareParticles.main;
                    // An opaque colour gives an alpha of 1 × 0.8 = 0.8, and with intensity 0.5 the
                    // particles get 0.4. A colour whose alpha is 0.01 or below uses 0.8 instead.
                    var alpha = GlowColor.a > 0.01f ? GlowColor.a * 0.8f : 0.8f;
                    flareMain.startColor = new ParticleSystem.MinMaxGradient(
                        new Color(GlowColor.r, GlowColor.g, GlowColor.b, alpha * intensity));

                    // The flare is stopped, cleared and restarted so the new start colour shows at
                    // once, instead of old particles finishing with the previous colour.
                    _flareParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                    _flareParticles.Play();
                }
                else if (_flareParticles.isPlaying)
                {
                    _flareParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }

        /// <summary>
        /// Reapplies the current config to every enabled controller. The truth check skips entries
        /// whose objects were destroyed without being removed from the set.
        /// </summary>
        public static void RefreshAll()
        {
            foreach (var controller in _activeControllers)
            {
                if (controller)
                {
                    controller.ApplyCurrentSettings();
                }
            }
        }
    }
}

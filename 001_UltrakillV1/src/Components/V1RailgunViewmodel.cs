using System;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    /// <summary>
    /// First-person railgun viewmodel. Two setups:
    ///  - ANIMATED: the part carries a "Rig" with a "Hip" (and optionally "AdsPose") child. The rig's
    ///    Animator gets Fire / Reload / Boost triggers, and Hip is blended toward AdsPose by the ADS weight.
    ///  - PROCEDURAL: the gun template is instantiated under a "Pose" node, which is posed by script
    ///    (hold, ADS, draw settle, fire kick, reload dip and roll, boost snap), and the rail sliders
    ///    are pushed by the kick.
    /// </summary>
    public class V1RailgunViewmodel : MonoBehaviour
    {
        public const string PartName = "Weapon_11";
        public const float GunScale = 0.45f;

        // Recoil — procedural path only.
        public const float KickBack = 0.07f;
        public const float KickUp = 0.015f;
        public const float KickPitch = -9f;
        public const float KickRise = 0.035f;
        public const float KickDecay = 9f;

        // Kick strength at full ADS.
        public const float AdsKickScale = 0.5f;

        // Rail slide distance at full kick.
        public const float RailKick = 0.12f;

        // Reload beat: a roll about the barrel plus a small dip.
        public const float ReloadRoll = 28f;
        public const float ReloadDip = 0.045f;

        // Length of the reload clip, used to scale its playback to the weapon's reload time.
        public const float ReloadClipLength = 1.5f;

        // Boost snap: a short pitch pulse after a boost.
        public const float BoostSnapTime = 0.2f;
        public const float BoostSnapPitch = -6f;

        // The gun is hidden once the ADS weight reaches this.
        public const float HiddenAtWeight = 0.985f;

        // Cached parts (build path).
        private Transform _pose;
        private Transform _gunRoot;
        private Renderer _renderer;
        private Renderer[] _renderers = Array.Empty<Renderer>();
        private Transform _topRail;
        private Transform _bottomRail;
        private Vector3 _topRailRest;
        private Vector3 _bottomRailRest;
        private float _seenFire = -10f;
        private float _seenBoost = -10f;
        // Animated path internals.
        private V1Railgun _railgun;
        private Animator _animator;
        private Transform _hip;
        private Vector3 _hipPosition;
        private Quaternion _hipRotation;
        private Vector3 _adsPosition;
        private Quaternion _adsRotation;
        private bool _seenReloading;
        private float _drawnAt;

        /// <summary>Procedural pose, camera-child space — the gun in the right hand.</summary>
        public static readonly Vector3 HipPosition = new Vector3(0.2f, -0.21f, 0.3f);
        public static readonly Vector3 HipEuler = new Vector3(-2f, -5f, -10f);
        /// <summary>Procedural ADS pose.</summary>
        public static readonly Vector3 AdsPosition = new Vector3(0f, -0.06f, 0.17f);
        public static readonly Vector3 AdsEuler = Vector3.zero;
        /// <summary>Offset added right after drawing, fading out over the draw time.</summary>
        public static readonly Vector3 EquipOffset = new Vector3(0.05f, -0.25f, -0.05f);
        public const float EquipPitch = 35f;

        /// <summary>Attaches to an existing part of the given name under the viewmodel root, or builds
        /// a new one from the gun template.</summary>
        public static void Setup(Transform viewmodel, GameObject body)
        {
            if (!viewmodel) return;
            Transform part = viewmodel.Find(PartName);
            if (part) { Attach(part.gameObject, body); return; }
            Build(viewmodel, body);
        }

        private static void Attach(GameObject part, GameObject body)
        {
            Transform rig = part.transform.Find("Rig");
            Transform hip = rig ? rig.Find("Hip") : null;
            Transform adsPose = rig ? rig.Find("AdsPose") : null;
            // Without a Hip node the existing part is destroyed and no procedural build replaces
            // it.
            if (!hip)
            {
                // No animated rig: drop the part.
                UnityEngine.Object.Destroy(part);
                return;
            }
            // Supply the mesh and material from the loaded assets when present.
            foreach (var smr in part.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (smr.name != "mdlRailgunProto") continue;
                if (RailgunAssets.GunMesh) smr.sharedMesh = RailgunAssets.GunMesh;
                if (RailgunAssets.GunMaterial) smr.sharedMaterial = RailgunAssets.GunMaterial;
                // Keep bounds and skinning updating while off screen.
                smr.updateWhenOffscreen = true;
                if (!RailgunAssets.GunMesh) smr.enabled = false; // no mesh: keep it hidden
            }
            V1RailgunViewmodel gunViewmodel = part.AddComponent<V1RailgunViewmodel>();
            gunViewmodel._railgun = body ? body.GetComponent<V1Railgun>() : null;
            gunViewmodel._animator = rig.GetComponent<Animator>();
            gunViewmodel._hip = hip;
            gunViewmodel._hipPosition = hip.localPosition;
            gunViewmodel._hipRotation = hip.localRotation;
            // No ADS pose -> ADS keeps the hip position and rotation.
            gunViewmodel._adsPosition = adsPose ? adsPose.localPosition : hip.localPosition;
            gunViewmodel._adsRotation = adsPose ? adsPose.localRotation : hip.localRotation;
            gunViewmodel._renderers = part.GetComponentsInChildren<Renderer>(true);
            // Starts inactive; OnEnable then restarts the draw settle each time it is shown.
            part.SetActive(false);
        }

        private static void Build(Transform viewmodel, GameObject body)
        {
            if (!viewmodel || !RailgunAssets.GunTemplate) return;

            // Wrapper under the viewmodel root, with a Pose node that the procedural path moves.
            var wrapGo = new GameObject(PartName);
            wrapGo.layer = viewmodel.gameObject.layer;
            wrapGo.transform.SetParent(viewmodel, false);
            var poseGo = new GameObject("Pose");
            Transform pose = poseGo.transform;
            pose.SetParent(wrapGo.transform, false);
            GameObject model = UnityEngine.Object.Instantiate(RailgunAssets.GunTemplate, pose);
            model.name = "Railgun";
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            // Layers are per GameObject: put every child on the viewmodel's layer.
            foreach (Transform tf in model.GetComponentsInChildren<Transform>(true))
                tf.gameObject.layer = wrapGo.layer;
            Transform align = model.transform.Find("Align");
            if (align) align.localScale = Vector3.one * GunScale;
            model.SetActive(true);

            var gunViewmodel = wrapGo.AddComponent<V1RailgunViewmodel>();
            gunViewmodel._railgun = body ? body.GetComponent<V1Railgun>() : null;
            gunViewmodel._pose = pose;
            gunViewmodel._gunRoot = RailgunAssets.FindDeep(model.transform, "GunRoot");
            gunViewmodel._renderer = model.GetComponentInChildren<SkinnedMeshRenderer>(true);
            gunViewmodel._topRail = RailgunAssets.FindDeep(model.transform, "TopRailSlider");
            gunViewmodel._bottomRail = RailgunAssets.FindDeep(model.transform, "BottomRailSlider");
            if (gunViewmodel._topRail) gunViewmodel._topRailRest = gunViewmodel._topRail.localPosition;
            if (gunViewmodel._bottomRail) gunViewmodel._bottomRailRest = gunViewmodel._bottomRail.localPosition;
            gunViewmodel.ApplyPose();
            // The pose is applied once before hiding so the first shown frame is not at the
            // template's origin.
            wrapGo.SetActive(false);
        }

        private void OnEnable()
        {
            // Restart the draw settle and ignore events that happened while hidden.
            _drawnAt = Time.time;
            if (_railgun)
            {
                _seenFire = _railgun.LastFireTime;
                _seenBoost = _railgun.LastBoostTime;
                _seenReloading = _railgun.Reloading;
            }
        }

        private void LateUpdate()
        {
            // Hip path: the animator drives the rig.
            if (_hip)
            {
                UpdateAnimated();
                return;
            }
            // Procedural path.
            ApplyPose();
        }

        /// <summary>Hip path: blends Hip toward the ADS pose and fires the animator's Fire, Reload and
        /// Boost triggers on new events.</summary>
        private void UpdateAnimated()
        {
            float aw = _railgun ? _railgun.AdsWeight : 0f;
            _hip.localPosition = Vector3.Lerp(_hipPosition, _adsPosition, aw);
            _hip.localRotation = Quaternion.Slerp(_hipRotation, _adsRotation, aw);
            // Hidden near full ADS.
            bool show = aw < HiddenAtWeight;
            foreach (Renderer r in _renderers)
                if (r && r.enabled != show
                    && !(r is SkinnedMeshRenderer smr && !smr.sharedMesh)) // missing-mesh builds
                    r.enabled = show;                                      // never render
            // The rig blend and visibility above still run without an animator; only the triggers
            // need an active one.
            if (!_railgun || !_animator || !_animator.isActiveAndEnabled) return;
            if (_railgun.LastFireTime > _seenFire) { _seenFire = _railgun.LastFireTime; _animator.SetTrigger("Fire"); }
            if (_railgun.Reloading && !_seenReloading)
            {
                // Scales playback so the 1.5 s clip spans the weapon's reload, e.g. a 3 s reload
                // plays at 0.5; the 0.05 s floor keeps a zero or tiny reload time from dividing by
                // zero or exploding the speed.
                _animator.SetFloat("ReloadSpeed", ReloadClipLength / Mathf.Max(0.05f, _railgun.ReloadTime));
                _animator.SetTrigger("Reload");
            }
            // Tracked every frame so only the rising edge of Reloading sets the trigger, not every
            // frame of the reload.
            _seenReloading = _railgun.Reloading;
            if (_railgun.LastBoostTime > _seenBoost)
            {
                _seenBoost = _railgun.LastBoostTime;
                // A boost clears any pending Reload trigger so the animator does not play a stale
                // reload after the boost.
                _animator.ResetTrigger("Reload");
                _animator.SetTrigger("Boost");
            }
        }

        /// <summary>Procedural path only: hold, ADS, draw settle, kick, reload and boost layered on
        /// the Pose node, then the rails.</summary>
        private void ApplyPose()
        {
            if (!_pose) return;
            float aw = _railgun ? _railgun.AdsWeight : 0f;
            Vector3 p = Vector3.Lerp(HipPosition, AdsPosition, aw);
            Quaternion q = Quaternion.Slerp(Quaternion.Euler(HipEuler), Quaternion.Euler(AdsEuler), aw);
            // The draw settle fades over 0.4379 s.
            float drawProgress = Mathf.Clamp01((Time.time - _drawnAt) / 0.4379f);
            // Cubic ease-out of the draw: half way through the settle (drawProgress 0.5) the offset is
            // still 0.125 of full, and it is exactly zero from 0.4379 s on.
            float f = Mathf.Pow(1f - drawProgress, 3f); // fades to zero once drawn
            p += EquipOffset * f;
            // The equip pitch is applied before the hold rotation, so it tilts in the parent's
            // frame rather than about the tilted gun.
            q = Quaternion.Euler(EquipPitch * f, 0f, 0f) * q;
            // Fire kick: linear rise over KickRise, then exponential decay; muted in ADS.
            float kick = 0f;
            if (_railgun)
            {
                float e = Time.time - _railgun.LastFireTime;
                // The kick window reuses ReloadClipLength (1.5 s) as its cutoff; past KickRise the
                // curve has already decayed, e.g. at e = 0.5 s it is exp(-0.465 * 9) ≈ 0.015, so
                // the cutoff only ends a near-zero tail.
                if (e >= 0f && e < ReloadClipLength)
                    kick = e < KickRise ? e / KickRise : Mathf.Exp(-(e - KickRise) * KickDecay);
            }
            // Kick scales from full at hip to AdsKickScale at full ADS, e.g. aw 0.5 gives 0.75;
            // totalKick keeps the unscaled value so the rails always slide the full distance.
            float kMute = Mathf.Lerp(1f, AdsKickScale, aw);
            p += new Vector3(0f, KickUp, -KickBack) * (kick * kMute);
            q *= Quaternion.Euler(KickPitch * kick * kMute, 0f, 0f);
            float totalKick = kick;
            // Reload beat: a dip and a roll about the barrel, peaking mid-reload.
            if (_railgun && _railgun.Reloading)
            {
                float t = _railgun.ReloadProgress;
                // Sin over 0..1 progress gives 0 at both ends and 1 at t = 0.5, so the dip and
                // roll start and finish at the plain hold pose.
                float dip = Mathf.Sin(t * Mathf.PI);
                p += Vector3.down * (ReloadDip * dip);
                q *= Quaternion.Euler(0f, 0f, ReloadRoll * dip);
                // Rails start fully pushed when a reload begins (t = 0 gives 1) and slide back to
                // rest as progress reaches 1; the larger of this and the fire kick wins, so a
                // fresh shot during a reload is not cut short.
                totalKick = Mathf.Max(totalKick, 1f - t); // rails return as the reload completes
            }
            // Boost snap: a short pitch pulse.
            if (_railgun)
            {
                float be = Time.time - _railgun.LastBoostTime;
                if (be >= 0f && be < BoostSnapTime)
                    q *= Quaternion.Euler(BoostSnapPitch * Mathf.Sin(be / BoostSnapTime * Mathf.PI), 0f, 0f);
            }
            _pose.localPosition = p;
            _pose.localRotation = q;
            SetRails(totalKick);
            // Hidden near full ADS.
            if (_renderer)
                _renderer.enabled = aw < HiddenAtWeight;
        }

        private void SetRails(float amount)
        {
            if (!_gunRoot) return;
            // Offset along the gun root's up axis, converted into each rail's parent space.
            Vector3 worldPlus = _gunRoot.TransformVector(Vector3.up * (RailKick * amount));
            if (_topRail)
                _topRail.localPosition = _topRailRest + _topRail.parent.InverseTransformVector(worldPlus);
            if (_bottomRail)
                _bottomRail.localPosition = _bottomRailRest + _bottomRail.parent.InverseTransformVector(worldPlus);
        }
    }
}

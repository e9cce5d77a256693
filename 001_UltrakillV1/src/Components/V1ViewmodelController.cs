using System.Collections.Generic;
using HG.BlendableTypes;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Rendering;

namespace UltrakillV1.Components
{
    /// <summary>
    /// Attached to the player's <see cref="CharacterBody"/>. Spawns the weapon-viewmodel
    /// prefab as a child of the camera and drives its animator from the local state
    /// machines through <see cref="V1ViewmodelEvents"/>.
    /// </summary>
    public class V1ViewmodelController : MonoBehaviour
    {
        /// <summary>
        /// Parameter names used on the viewmodel's animators.
        /// </summary>
        public static class Params
        {
            public const string Weapon      = "Weapon";
            public const string Fire        = "Fire";
            public const string FireCharged = "FireCharged";
            public const string CoinToss    = "CoinToss";
            public const string AltFire     = "AltFire";
            public const string Punch       = "Punch";
            public const string Parry       = "Parry";
            public const string Swap        = "Swap";
            public const string IsSliding   = "IsSliding"; // animator bool
        }

        /// <summary>
        /// Trigger name to the animator trigger names accepted for it; the first one an
        /// animator has is fired.
        /// </summary>
        private static readonly Dictionary<string, string[]> TriggerAliases
            = new Dictionary<string, string[]>
              {
                  { Params.Fire,        new[] { "Fire", "Shoot" } },
                  { Params.FireCharged, new[] { "FireCharged", "ChargeShoot" } },
                  { Params.AltFire,     new[] { "AltFire", "Pump", "Shoot" } },
                  { Params.CoinToss,    new[] { "CoinToss", "CoinFlip" } },
                  { Params.Parry,       new[] { "Parry", "Punch" } }
              };

        private readonly List<(Animator animator, HashSet<string> parameters)> _animators
            = new List<(Animator animator, HashSet<string> parameters)>();
        private readonly Dictionary<int, GameObject> _weaponParts = new Dictionary<int, GameObject>();

        private CharacterBody _body;
        private V1WeaponManager _weaponManager;
        private V1MovementController _movement;

        /// <summary>
        /// Children of the spawned prefab named Weapon_&lt;index&gt; are weapon geometry;
        /// only the active weapon's is enabled.
        /// </summary>
        public const string WeaponChildPrefix = "Weapon_";
        /// <summary>
        /// Empty at the tip of the active weapon's geometry; projectiles spawn here.
        /// Searched within the active weapon, so one name serves every prefab shape.
        /// </summary>
        public const string MuzzleAnchor = "ShootPoint";
        /// <summary>
        /// Empty whose world position the revolver screens follow.
        /// </summary>
        public const string MonitorAnchor = "Monitor";

        // ---- Muzzle flash -------------------------------------------------

        /// <summary>
        /// Muzzle of the local viewmodel, or null without one.
        /// </summary>
        public static Transform LocalMuzzle
        {
            get { return _local ? _local.Muzzle : null; }
        }

        /// <summary>
        /// Body owning the local viewmodel, or null without one.
        /// </summary>
        public static GameObject LocalBody
        {
            get { return _local ? _local.gameObject : null; }
        }

        private static V1ViewmodelController _local;
        private GameObject _instance;

        public Transform Muzzle { get; private set; }
        /// <summary>
        /// Monitor empty within the active weapon's geometry.
        /// </summary>
        public Transform Monitor { get; private set; }
        /// <summary>
        /// Screens component added to the spawned viewmodel.
        /// </summary>
        public V1WeaponScreens Screens { get; private set; }
        public Camera ViewCamera { get; private set; }

        // ---- Death camera ---------------------------------------------

        /// <summary>
        /// Where the camera sits once the body has died, so it keeps the body in frame.
        /// </summary>
        public static readonly Vector3 DeathCameraOffset = new Vector3(0f, 1.5f, -8f);
        public const string HookState = "Hook";
        public const float HookStart = 0.065f;
        private bool _deathCamera;

        /// <summary>
        /// Fire an animator trigger on this body's viewmodel, if it has one.
        /// </summary>
        public static void TryTrigger(GameObject bodyObject, string trigger)
        {
            V1ViewmodelController viewmodel = bodyObject ? bodyObject.GetComponent<V1ViewmodelController>() : null;
            if (viewmodel)
            {
                viewmodel.Trigger(trigger);
            }
        }

        /// <summary>
        /// Play a state directly on this body's viewmodel, if it has one.
        /// </summary>
        public static void TryPlay(GameObject bodyObject, string state, float normalizedTime)
        {
            V1ViewmodelController viewmodel = bodyObject ? bodyObject.GetComponent<V1ViewmodelController>() : null;
            if (viewmodel)
            {
                viewmodel.Play(state, normalizedTime);
            }
        }

        /// <summary>
        /// <see cref="TryPlay"/> on this instance: clears pending triggers and plays the
        /// state on the base layer of every animator that has it.
        /// </summary>
        public void Play(string state, float normalizedTime)
        {
            int hash = Animator.StringToHash(state);
            foreach (var (animator, _) in _animators)
            {
                // Only animators with the state on layer 0 are played; clearing their triggers
                // first keeps a queued trigger from pulling them straight out of the played state.
                if (!animator || !animator.isActiveAndEnabled || !animator.HasState(0, hash))
                {
                    continue;
                }

                foreach (AnimatorControllerParameter parameter in animator.parameters)
                {
                    if (parameter.type == AnimatorControllerParameterType.Trigger)
                    {
                        // Every trigger is reset, not only aliases, so nothing fired earlier this
                        // frame outlives the jump.
                        animator.ResetTrigger(parameter.nameHash);
                    }
                }
                animator.Play(hash, 0, normalizedTime);
            }
        }

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
            _weaponManager = GetComponent<V1WeaponManager>();
            _movement = GetComponent<V1MovementController>();
            if (_weaponManager)
            {
                // Unsubscribed in OnDestroy; the event can fire before a spawn, and ShowWeapon
                // then finds no parts.
                _weaponManager.OnWeaponChanged += OnWeaponChanged;
            }
        }

        private void OnDestroy()
        {
            // The near clip and fading are restored first, while ViewCamera and the rig list are
            // still valid.
            RestoreNearClip();
            RestoreCameraFading(null);
            if (_weaponManager)
            {
                _weaponManager.OnWeaponChanged -= OnWeaponChanged;
            }
            if (_instance)
            {
                Destroy(_instance);
            }
            // Cleared only when this is the registered instance, so a newer local viewmodel isn't
            // unregistered.
            if (_local == this)
            {
                _local = null;
            }
        }

        private void LateUpdate()
        {
            // Runs before the spawn checks so rigs are handled even while no viewmodel exists.
            UpdateCameraFading();
            if (!_instance)
            {
                TrySpawn();
                return;
            }

            // No local camera watching this body any more.
            if (!ViewingRig())
            {
                Despawn();
                return;
            }

            // Dead: hide the viewmodel and pull the camera back.
            if (_body && _body.healthComponent && !_body.healthComponent.alive)
            {
                // The death branch returns before the vehicle check, so that check can't show the
                // viewmodel again while dead.
                if (_instance.activeSelf)
                {
                    _instance.SetActive(false);
                }
                EnterDeathCamera();
                return;
            }

            // Hidden while riding a vehicle.
            bool vehicled = _body && _body.currentVehicle;
            // SetActive is called only when the state differs, leaving an active instance
            // untouched.
            if (_instance.activeSelf == vehicled)
            {
                _instance.SetActive(!vehicled);
            }
            if (vehicled)
            {
                return;
            }

            if (_movement)
            {
                SetBool(Params.IsSliding, _movement.IsSliding);
            }
            UpdateShopLayer(Time.deltaTime);
            UpdateBob(Time.deltaTime);
            UpdateCharge(Time.deltaTime);
        }

        /// <summary>
        /// Third person, up and back so the body stays framed, with little wall cushion.
        /// </summary>
        private void EnterDeathCamera()
        {
            if (_deathCamera)
            {
                // Sent only once per viewmodel life; Despawn clears the flag.
                return;
            }
            // Set before the rig lookup, so a body without camera params doesn't retry every
            // frame.
            _deathCamera = true;

            CameraTargetParams target = GetComponent<CameraTargetParams>();
            if (!target || !target.cameraParams)
            {
                return;
            }

            CharacterCameraParamsData death = target.cameraParams.data;
            death.isFirstPerson = new BlendableBool { value = false, alpha = 1f };
            death.idealLocalCameraPos = new BlendableVector3 { value = DeathCameraOffset, alpha = 1f };
            // Only the copied data is edited; each value's alpha of 1 makes it replace the base
            // value completely.
            death.pivotVerticalOffset = new BlendableFloat { value = 0.5f, alpha = 1f };
            death.wallCushion = new BlendableFloat { value = 0.1f, alpha = 1f };

            // Blended in softly.
            target.AddParamsOverride(
                new CameraTargetParams.CameraParamsOverrideRequest { cameraParamsData = death, priority = 10f },
                0.6f);
        }

        // ---- Motion ----------------------------------------------------
        //
        // While walking on the ground the viewmodel moves out to one side and back,
        // then to the other side, faster the faster the body moves. Airborne it rises
        // while falling and sinks while rising; on landing a spring dips it down.

        public const float BobSide = 0.08f;
        public const float BobDown = 0.025f;
        public const float BobFullSpeed = 15f;
        public const float AirSwayPerSpeed = 0.002f;
        public const float MaxAirSway = 0.05f;
        public const float AirSwaySharpness = 10f;
        public const float LandingKick = 0.03f;
        public const float LandingSpring = 150f;

        private Vector3 _bobTarget = new Vector3(BobSide, -BobDown, 0f);

        /// <summary>
        /// Resting local position captured from the spawned prefab.
        /// </summary>
        private Vector3 _restPosition;
        private bool _restCaptured;
        private Vector3 _bob;
        private bool _bobBackToStart;

        /// <summary>
        /// Smoothed airborne rise/sink, signed.
        /// </summary>
        private float _airSway;

        // ---- Landing dip ----

        /// <summary>
        /// Landing spring's displacement, kicked down on touchdown in proportion to the
        /// fall speed.
        /// </summary>
        private float _landDip;
        private float _landDipVelocity;
        private bool _wasGrounded = true;
        private float _lastVerticalSpeed;

        /// <summary>
        /// Camera rigs whose fading was switched off, restored when they stop targeting
        /// this body.
        /// </summary>
        private readonly List<CameraRigController> _unfadedRigs = new List<CameraRigController>();

        private void UpdateBob(float dt)
        {
            // Captured on the first frame after spawn, before any offset is written; Despawn
            // clears the flag so a respawned prefab is measured again.
            if (!_restCaptured)
            {
                _restPosition = _instance.transform.localPosition;
                _restCaptured = true;
            }

            CharacterMotor motor = _movement ? _movement.Motor : null;
            // A zero dt would leave the spring and smoothing unchanged anyway; returning early
            // also keeps _wasGrounded from moving on a paused frame.
            if (!motor || dt <= 0f)
            {
                return;
            }

            bool grounded = motor.isGrounded;
            bool walking = _body.inputBank && _body.inputBank.moveVector.sqrMagnitude > Mathf.Epsilon
                           && grounded && !_movement.IsSliding;
            Vector3 rightSide = new Vector3(BobSide, -BobDown, 0f);
            Vector3 leftSide = new Vector3(-BobSide, -BobDown, 0f);
            if (walking)
            {
                // Step rate per second: up to 2 near rest, falling to about 1.76 at the 0.08-side
                // peak (2 - 0.083*3), scaled by the speed in V1 units and capped at
                // BobFullSpeed; e.g. velocity 3.9 gives 3.9/0.52 = 7.5, so half rate.
                float speed = dt * (2f - _bob.magnitude * 3f)
                    * (Mathf.Min(motor.velocity.magnitude / V1MovementController.UkUnit, BobFullSpeed) / BobFullSpeed);
                // Alternates rest, one side, rest, the other side: _bobBackToStart sends it home
                // after each side before the next side becomes the target.
                _bob = Vector3.MoveTowards(_bob, _bobBackToStart ? Vector3.zero : _bobTarget, speed * 0.25f);

                // Exact equality works because MoveTowards lands exactly on its target once within
                // one step, so each leg ends on zero, rightSide or leftSide.
                if (_bob == Vector3.zero)
                {
                    _bobBackToStart = false;
                }
                else if (_bob == rightSide)
                {
                    _bobBackToStart = true;
                    _bobTarget = leftSide;
                }
                else if (_bob == leftSide)
                {
                    _bobBackToStart = true;
                    _bobTarget = rightSide;
                }
            }
            else
            {
                // Not walking: drifts back to rest at one unit per second, without touching the
                // side target, so the next walk resumes toward the same side.
                _bob = Vector3.MoveTowards(_bob, Vector3.zero, dt);
            }
            // Airborne rise/sink: up falling (negative y), down rising, smoothed.
            float verticalSpeed = motor.velocity.y / V1MovementController.UkUnit;
            // The sign flip makes a fall (negative y) raise the viewmodel; e.g. falling at 26
            // scaled units gives +0.052, clamped to 0.05.
            float targetAirSway = grounded
                ? 0f
                : Mathf.Clamp(-verticalSpeed * AirSwayPerSpeed, -MaxAirSway, MaxAirSway);
            // Frame-rate independent smoothing: about 63% of the gap closes in each 0.1 s whatever
            // dt is.
            _airSway = Mathf.Lerp(_airSway, targetAirSway, 1f - Mathf.Exp(-AirSwaySharpness * dt));

            if (grounded && !_wasGrounded && _lastVerticalSpeed < 0f)
            {
                // The kick uses the speed from the last airborne frame, since this frame's
                // grounded velocity has already lost the fall; e.g. a fall of -20 units/s becomes
                // -38.5 scaled, giving a downward kick of 1.15 to the dip velocity.
                _landDipVelocity -= -_lastVerticalSpeed * LandingKick;
            }
            _wasGrounded = grounded;
            _lastVerticalSpeed = verticalSpeed;

            // Critical damping (2*sqrt(k) for unit mass): the dip returns to zero without
            // overshooting above rest.
            float damping = 2f * Mathf.Sqrt(LandingSpring);
            _landDipVelocity += (-LandingSpring * _landDip - damping * _landDipVelocity) * dt;
            _landDip += _landDipVelocity * dt;

            // Multiplied by _viewScale so bob, sway and dip shrink along with the viewmodel in the
            // shop or while zoomed.
            _instance.transform.localPosition =
                (_restPosition + _bob + Vector3.up * (_airSway + _landDip)) * _viewScale;
        }

        /// <summary>
        /// Turns off fading on the camera rigs targeting this body.
        /// </summary>
        private void UpdateCameraFading()
        {
            // A rig that already has fading off is skipped, so only rigs this component changed
            // are tracked and restored.
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
            {
                if (!rig || rig.target != gameObject || !rig.enableFading)
                {
                    continue;
                }

                rig.enableFading = false;
                if (!_unfadedRigs.Contains(rig))
                {
                    _unfadedRigs.Add(rig);
                }
            }

            // Restores rigs that used to target this body and no longer do; ones still on it stay
            // unfaded.
            RestoreCameraFading(gameObject);
        }

        /// <summary>
        /// Restores fading on every rig that no longer targets <paramref name="keepTarget"/>.
        /// </summary>
        private void RestoreCameraFading(GameObject keepTarget)
        {
            for (int i = _unfadedRigs.Count - 1; i >= 0; i--)
            {
                CameraRigController rig = _unfadedRigs[i];
                // A null keepTarget, as sent from OnDestroy, restores every rig in the list.
                if (rig && keepTarget && rig.target == keepTarget)
                {
                    continue;
                }
                if (rig)
                {
                    rig.enableFading = true;
                }
                _unfadedRigs.RemoveAt(i);
            }
        }

        /// <summary>
        /// The local camera rig targeting this body, if any.
        /// </summary>
        private CameraRigController ViewingRig()
        {
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
            {
                if (rig && rig.target == gameObject && rig.sceneCam && rig.localUserViewer != null)
                {
                    return rig;
                }
            }
            return null;
        }

        private void TrySpawn()
        {
            // Retried each frame from LateUpdate until the prefab, body and local rig are all
            // present.
            if (!ModAssets.ViewmodelPrefab || !_body || !_body.isPlayerControlled)
            {
                return;
            }

            CameraRigController rig = ViewingRig();
            if (!rig)
            {
                return;
            }

            ViewCamera = rig.sceneCam;
            Spawn(rig.sceneCam.transform);
        }

        private void Despawn()
        {
            RestoreNearClip();
            _viewScale = 1f;
            if (_instance)
            {
                Destroy(_instance);
            }
            _instance = null;
            Screens = null;
            Muzzle = null;
            Monitor = null;
            _animators.Clear();
            _weaponParts.Clear();
            _restCaptured = false;
            _deathCamera = false;

            if (_local == this)
            {
                _local = null;
            }
        }

        private void Spawn(Transform cameraTransform)
        {
            // worldPositionStays false keeps the prefab's local pose under the camera; UpdateBob
            // reads it as the rest position.
            _instance = Instantiate(ModAssets.ViewmodelPrefab, cameraTransform, false);
            V1RailgunViewmodel.Setup(_instance.transform, gameObject);

            foreach (Renderer renderer in _instance.GetComponentsInChildren<Renderer>(true))
            {
                // The viewmodel sits inside the camera near the lens, so it neither casts nor
                // receives shadows in the world.
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }

            // Every animator in the prefab, children included; each gets the event
            // script so any of their states can fire events.
            _animators.Clear();
            foreach (Animator animator in _instance.GetComponentsInChildren<Animator>(true))
            {
                // A prefab that already has the event script keeps its own, and that one's Body is
                // not set here.
                if (!animator.GetComponent<V1ViewmodelEvents>())
                {
                    animator.gameObject.AddComponent<V1ViewmodelEvents>().Body = gameObject;
                }

                // Parameter names are cached once so Trigger, SetInteger and SetBool don't warn on
                // animators without the parameter.
                var parameters = new HashSet<string>();
                foreach (AnimatorControllerParameter parameter in animator.parameters)
                {
                    parameters.Add(parameter.name);
                }
                _animators.Add((animator, parameters));
            }

            _weaponParts.Clear();
            foreach (Transform child in _instance.transform)
            {
                // Only direct children count; a non-numeric suffix is skipped, and a repeated
                // index keeps the last child.
                if (child.name.StartsWith(WeaponChildPrefix)
                    && int.TryParse(child.name.Substring(WeaponChildPrefix.Length), out int index))
                {
                    _weaponParts[index] = child.gameObject;
                }
            }

            Screens = _instance.AddComponent<V1WeaponScreens>();
            Screens.Init(gameObject, _weaponParts);

            // The most recent spawn becomes _local, the one LocalMuzzle and LocalBody read.
            _local = this;

            if (_weaponManager)
            {
                ShowWeapon(_weaponManager.CurrentWeapon);
            }
        }

        private void OnWeaponChanged(V1WeaponManager.WeaponType weapon)
        {
            ShowWeapon(weapon);
            Trigger(Params.Swap);
        }

        private void ShowWeapon(V1WeaponManager.WeaponType weapon)
        {
            foreach (KeyValuePair<int, GameObject> entry in _weaponParts)
            {
                if (entry.Value)
                {
                    // Shop mode hides every weapon, the active one too.
                    entry.Value.SetActive(!ShopMode && entry.Key == (int)weapon);
                }
            }
            SetInteger(Params.Weapon, (int)weapon);

            // With no part for this weapon, Muzzle, Monitor and the charge parts all end up null.
            _weaponParts.TryGetValue((int)weapon, out GameObject part);
            Transform root = part ? part.transform : null;
            Muzzle = FindDeep(root, MuzzleAnchor, true);
            Monitor = FindDeep(root, MonitorAnchor, false);
            FindChargeParts(part, weapon == V1WeaponManager.WeaponType.RevolverPiercer);
        }

        /// <summary>
        /// Exact name, or name plus trailing characters when <paramref name="prefix"/>.
        /// </summary>
        /// <remarks>
        /// Transform.Find only searches direct children; these rigs nest.
        /// </remarks>
        private static Transform FindDeep(Transform root, string name, bool prefix)
        {
            if (!root)
            {
                return null;
            }
            foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
            {
                // Prefix matching ignores case, so numbered muzzle names also match; the first in
                // depth-first order wins.
                if (prefix ? transform.name.StartsWith(name, System.StringComparison.OrdinalIgnoreCase) : transform.name == name)
                {
                    return transform;
                }
            }
            return null;
        }

        /// <summary>
        /// Play an effect prefab at this body's viewmodel muzzle, scaled and faded as
        /// asked; without a template a plain white flash is spawned instead. Does nothing
        /// for bodies without a viewmodel muzzle.
        /// </summary>
        public static void TryUltrakillMuzzleFlash(GameObject bodyObject, GameObject template,
            float scale = 1f, float alpha = 1f, bool withLight = true, float duration = 0.08f)
        {
            V1ViewmodelController viewmodel = bodyObject ? bodyObject.GetComponent<V1ViewmodelController>() : null;
            if (!viewmodel || !viewmodel.Muzzle)
            {
                return;
            }
            if (template)
            {
                GameObject effect = ModAssets.SpawnLocalEffect(template, viewmodel.Muzzle.position,
                    viewmodel.Muzzle.rotation, viewmodel.Muzzle, duration);
                if (!effect)
                {
                    return;
                }
                // Multiplies the prefab's own scale, so a scale of 1 leaves it unchanged.
                effect.transform.localScale *= scale;
                if (!withLight)
                {
                    foreach (Light light in effect.GetComponentsInChildren<Light>(true))
                    {
                        light.enabled = false;
                    }
                }
                // Alpha scales each sprite's existing alpha rather than replacing it.
                if (alpha < 1f)
                {
                    foreach (SpriteRenderer sprite in effect.GetComponentsInChildren<SpriteRenderer>(true))
                    {
                        Color color = sprite.color;
                        color.a *= alpha;
                        sprite.color = color;
                    }
                }
            }
            else
            {
                V1Vfx.SpawnFlash(viewmodel.Muzzle.position, Color.white, 0.2f, 0.07f, viewmodel.Muzzle);
            }
        }

        /// <summary>
        /// A flash of the given color and size at this body's viewmodel muzzle.
        /// </summary>
        public static void TryMuzzleFlash(GameObject bodyObject, Color color, float size)
        {
            V1ViewmodelController viewmodel = bodyObject ? bodyObject.GetComponent<V1ViewmodelController>() : null;
            if (viewmodel && viewmodel.Muzzle)
            {
                V1Vfx.SpawnFlash(viewmodel.Muzzle.position, color, size, 0.07f, viewmodel.Muzzle);
            }
        }

        /// <summary>
        /// Nailgun flash at this body's viewmodel muzzle; its light fades slower when
        /// <paramref name="burnOut"/>.
        /// </summary>
        public static void TryNailgunMuzzleFlash(GameObject bodyObject, GameObject template, bool burnOut)
        {
            V1ViewmodelController viewmodel = bodyObject ? bodyObject.GetComponent<V1ViewmodelController>() : null;
            if (!viewmodel || !viewmodel.Muzzle || !template)
            {
                return;
            }
            GameObject flash = Instantiate(template, viewmodel.Muzzle.position, viewmodel.Muzzle.rotation);
            // With burnOut the light fade rate is 200 * 0.375 = 75, so it lasts longer than at
            // 200.
            flash.AddComponent<V1NailgunFlash>().LightFade = V1NailgunFlash.LightFadeSpeed * (burnOut ? 0.375f : 1f);
        }

        // ---- Revolver charge -------------------------------------------

        /// <summary>
        /// How fast the shown charge drains toward its target, per second.
        /// </summary>
        public const float ChargeDrainPerSecond = 1.75f;
        public const float CylinderStepSpeed = 240f;
        public const float CylinderStep = 120f;

        private float _chargeTarget;
        private float _chargeLevel;
        private Transform _chargeEffect;
        private Light _chargeLight;
        private ParticleSystem[] _chargeParticles;
        private Transform _cylinder;
        private Quaternion _cylinderRest;
        private float _cylinderAngle;
        private Transform _chargePart;
        private Vector3 _chargePartRest;

        /// <summary>
        /// Sets the revolver charge to show; rises at once, drains over time.
        /// </summary>
        public void SetCharge(float level)
        {
            // Negative levels count as zero. A higher target is shown at once; a lower one is
            // drained by UpdateCharge at ChargeDrainPerSecond.
            _chargeTarget = Mathf.Max(0f, level);
            if (_chargeTarget > _chargeLevel)
            {
                _chargeLevel = _chargeTarget;
            }
        }

        /// <summary>
        /// Drops the shown charge to zero at once.
        /// </summary>
        public void ClearCharge()
        {
            _chargeTarget = 0f;
            _chargeLevel = 0f;
            ApplyCharge(0f);
        }

        private void FindChargeParts(GameObject part, bool piercer)
        {
            if (_chargePart)
            {
                // Returns the previous part to its rest position before the references drop, so a
                // shaken weapon isn't left offset after a swap.
                _chargePart.localPosition = _chargePartRest;
            }
            _chargeEffect = null;
            _cylinder = null;
            _chargePart = null;
            _chargeLevel = _chargeTarget = 0f;
            // Only the piercer revolver gets the charge effect; every other weapon leaves the
            // charge fields empty, and UpdateCharge then returns at once.
            if (!piercer || !part)
            {
                return;
            }

            _chargePart = part.transform;
            _chargePartRest = _chargePart.localPosition;
            _chargeEffect = FindDeep(part.transform, "ChargeEffect", false);
            if (_chargeEffect)
            {
                _chargeLight = _chargeEffect.GetComponentInChildren<Light>(true);
                _chargeParticles = _chargeEffect.GetComponentsInChildren<ParticleSystem>(true);
            }
            _cylinder = FindDeep(part.transform, "Cylinder_Bone", false);
            if (_cylinder)
            {
                _cylinderRest = _cylinder.localRotation;
            }
            _cylinderAngle = 0f;
            ApplyCharge(0f);
        }

        private void UpdateCharge(float dt)
        {
            if (!_chargePart)
            {
                return;
            }
            if (_chargeLevel > _chargeTarget)
            {
                _chargeLevel = Mathf.MoveTowards(_chargeLevel, _chargeTarget, ChargeDrainPerSecond * dt);
            }
            ApplyCharge(dt);
        }

        private void ApplyCharge(float dt)
        {
            // Charge runs 0..1 here, so level runs 0..100; at full charge the effect is scale 2,
            // the light range 1, and the shake up to 0.02 on each axis.
            float level = _chargeLevel * 100f;
            if (_chargeEffect)
            {
                bool on = level > 0f;
                if (_chargeEffect.gameObject.activeSelf != on)
                {
                    _chargeEffect.gameObject.SetActive(on);
                }
                _chargeEffect.localScale = Vector3.one * (level * 0.02f);
                if (_chargeLight)
                {
                    _chargeLight.range = level * 0.01f;
                }
            }

            if (_chargePart)
            {
                float magnitude = level / 250f * 0.05f;
                _chargePart.localPosition = _chargePartRest + new Vector3(
                    Random.Range(-magnitude, magnitude),
                    Random.Range(-magnitude, magnitude),
                    Random.Range(-magnitude, magnitude));
            }

            // Skipped when dt is zero, so ClearCharge and FindChargeParts reset the effect without
            // turning the cylinder.
            if (_cylinder && dt > 0f)
            {
                // Spins freely when fast enough, otherwise settles on the nearest chamber.
                float speed = level * 10f;
                // At the multiplier of 10 the cylinder spins freely only above level 24 (charge
                // 0.24); below that it eases to the nearest 120-degree chamber at 240 degrees per
                // second.
                if (speed > CylinderStepSpeed)
                {
                    _cylinderAngle = Mathf.Repeat(_cylinderAngle + speed * dt, 360f);
                }
                else
                {
                    float target = Mathf.Round(_cylinderAngle / CylinderStep) * CylinderStep;
                    _cylinderAngle = Mathf.MoveTowards(_cylinderAngle, target, CylinderStepSpeed * dt);
                }
                _cylinder.localRotation = _cylinderRest * Quaternion.Euler(0f, -_cylinderAngle, 0f);
            }
        }

        // ---- Shop view ----

        /// <summary>
        /// Name of the animators' shop layer; animators without it are left alone.
        /// </summary>
        public const string ShopLayer = "Shop Layer";
        public const string ShopTapTrigger = "ShopTap";
        /// <summary>
        /// Scale of the whole viewmodel while in the shop.
        /// </summary>
        public const float ShopViewScale = 0.25f;
        public const float ShopNearClip = 0.02f;
        public bool ShopMode { get; private set; }

        private float _viewScale = 1f;
        private float _savedNearClip = -1f;

        /// <summary>
        /// Enter or leave the shop view; bodies without a viewmodel ignore it.
        /// </summary>
        public static void TrySetShopMode(GameObject bodyObject, bool shopping)
        {
            V1ViewmodelController viewmodel = bodyObject ? bodyObject.GetComponent<V1ViewmodelController>() : null;
            if (viewmodel)
            {
                viewmodel.SetShopMode(shopping);
            }
        }

        public void SetShopMode(bool shopping)
        {
            if (ShopMode == shopping)
            {
                return;
            }
            ShopMode = shopping;
            // Weapon geometry is hidden while shopping.
            if (_instance && _weaponManager)
            {
                ShowWeapon(_weaponManager.CurrentWeapon);
            }
        }

        /// <summary>
        /// Fire the shop tap trigger; does nothing outside the shop.
        /// </summary>
        public static void TryShopTap(GameObject bodyObject)
        {
            V1ViewmodelController viewmodel = bodyObject ? bodyObject.GetComponent<V1ViewmodelController>() : null;
            if (viewmodel && viewmodel.ShopMode)
            {
                viewmodel.Trigger(ShopTapTrigger);
            }
        }

        /// <summary>
        /// Eases the weight of <see cref="ShopLayer"/> toward <see cref="ShopMode"/> and
        /// shrinks the viewmodel while the layer shows.
        /// </summary>
        private void UpdateShopLayer(float dt)
        {
            float weight = 0f;
            foreach ((Animator animator, _) in _animators)
            {
                if (!animator || !animator.isActiveAndEnabled)
                {
                    continue;
                }
                int layer = animator.GetLayerIndex(ShopLayer);
                if (layer >= 0)
                {
                    float current = animator.GetLayerWeight(layer);
                    if (ShopMode && current < 1f)
                    {
                        // The step is a floor of dt/10 plus a part that shrinks as the weight
                        // nears its goal, so the blend starts fast and still finishes in bounded
                        // time.
                        current = Mathf.MoveTowards(current, 1f,
                            dt / 10f + 5f * dt * (1f - current));
                    }
                    else if (!ShopMode && current > 0f)
                    {
                        current = Mathf.MoveTowards(current, 0f,
                            dt / 10f + 5f * dt * current);
                    }
                    animator.SetLayerWeight(layer, current);
                    weight = Mathf.Max(weight, current);
                }
            }
            // The shrink stays while any shop layer still shows above 0.01, so the gun doesn't
            // grow back before the exit blend is done.
            UpdateViewScale(ShopMode || weight > 0.01f);
        }

        /// <summary>
        /// The local body's railgun zoom as a viewmodel scale (tan ratio of the zoom to
        /// the base FOV); 1 with no railgun or no zoom.
        /// </summary>
        private float RailgunZoomScale()
        {
            V1Railgun railgun = _body ? _body.GetComponent<V1Railgun>() : null;
            if (!railgun || railgun.AdsProgress <= 0f)
            {
                return 1f;
            }
            // The FOV is interpolated between 90 and the configured zoom FOV, then compared as
            // tan(fov/2) against the 90-degree base; e.g. 45 degrees gives tan 22.5 / tan 45,
            // about 0.41.
            float zoomed = Mathf.Tan(Mathf.Lerp(90f, ModConfig.RailgunAdsFov.Value,
                railgun.AdsWeight) * 0.5f * Mathf.Deg2Rad);
            return zoomed / Mathf.Tan(90f * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>
        /// The shop view's shrink and, inside it, the near plane pulled in so the
        /// shrunken gun isn't clipped.
        /// </summary>
        private void UpdateViewScale(bool shrink)
        {
            float target = (shrink ? ShopViewScale : 1f) * RailgunZoomScale();
            // Only writes when the target changes, so the transform isn't reset every frame;
            // _restPosition is scaled here as UpdateBob does.
            if (target == _viewScale || !_instance)
            {
                return;
            }
            _viewScale = target;

            _instance.transform.localScale = Vector3.one * target;
            _instance.transform.localPosition = _restPosition * target;

            bool small = target < 1f;
            // The saved value of -1 means nothing is saved; it is recorded only once, so a later
            // shrink doesn't overwrite the original near plane with the shrunken one.
            if (small && ViewCamera && _savedNearClip < 0f)
            {
                _savedNearClip = ViewCamera.nearClipPlane;
                // Min keeps a camera that already has a closer near plane untouched.
                ViewCamera.nearClipPlane = Mathf.Min(_savedNearClip, ShopNearClip);
            }
            else if (!small)
            {
                RestoreNearClip();
            }
        }

        private void RestoreNearClip()
        {
            if (_savedNearClip >= 0f && ViewCamera)
            {
                ViewCamera.nearClipPlane = _savedNearClip;
            }
            _savedNearClip = -1f;
        }

        /// <summary>
        /// Freeze or resume the viewmodel's animators.
        /// </summary>
        public void SetFrozen(bool frozen)
        {
            foreach ((Animator animator, _) in _animators)
            {
                if (animator)
                {
                    // Speed 0 holds each animator at its current frame; unfreezing always returns
                    // to 1, whatever speed it had before.
                    animator.speed = frozen ? 0f : 1f;
                }
            }
        }

        /// <summary>
        /// Fire a trigger on every animator that has it.
        /// </summary>
        public void Trigger(string trigger)
        {
            // Names without aliases are tried as given; on each animator only the first alias it
            // has fires, so an animator with both Fire and Shoot gets one trigger.
            string[] accepted = TriggerAliases.TryGetValue(trigger, out string[] aliases)
                ? aliases
                : new[] { trigger };

            foreach ((Animator animator, HashSet<string> parameters) in _animators)
            {
                if (!animator || !animator.isActiveAndEnabled)
                {
                    continue;
                }

                foreach (string name in accepted)
                {
                    if (parameters.Contains(name))
                    {
                        animator.SetTrigger(name);
                        break;
                    }
                }
            }
        }

        private void SetInteger(string parameter, int value)
        {
            foreach ((Animator animator, HashSet<string> parameters) in _animators)
            {
                if (animator && parameters.Contains(parameter))
                {
                    animator.SetInteger(parameter, value);
                }
            }
        }

        private void SetBool(string parameter, bool value)
        {
            foreach ((Animator animator, HashSet<string> parameters) in _animators)
            {
                if (animator && animator.isActiveAndEnabled && parameters.Contains(parameter))
                {
                    animator.SetBool(parameter, value);
                }
            }
        }
    }

    // ====================================================================
    // ============================================= Animation event hook
    // ====================================================================
    //
    // Receives the animation events fired by the viewmodel's animators.

    public class V1ViewmodelEvents : MonoBehaviour
    {
        public GameObject Body;

        public void Clunk(float pitch) { if (!Body) { return; } ModSounds.Play(ModSounds.RocketClunk, Body, Random.Range(pitch - 0.1f, pitch + 0.1f), 1f); V1CameraShake.Shake(Body, 0.25f); }

        // Events with no handling, present so Unity finds a receiver for them.
        public void ReadyGun() { }
        public void CanShoot() { }
        public void Pump1Sound() { }
        public void Pump2Sound() { }
        public void ClickSound() { }
        public void ReleaseHeat() { }
        public void Smack() { }
        public void Whoosh() { }
        public void ReadyToPunch() { }
        public void PunchEnd() { }
        public void ActiveStart() { }
        public void ActiveEnd() { }
        public void SnapSound() { }
    }
}

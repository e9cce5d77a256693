using RoR2;
using RoR2.Networking;
using RoR2.Projectile;
using System;
using System.Collections.Generic;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace UltrakillV1.Components
{
    /// <summary>
    /// The shop terminal, delivered like the vending machine drop: the ghost falls from the sky and the
    /// terminal model follows it down, landing in its place.
    ///
    /// Standing in the console's zone puts a local player into shop mode and shows the buy screen.
    /// Primary buys, secondary zooms in on the screen.
    /// </summary>
    public class V1WeaponTerminal : MonoBehaviour
    {
        // The console is drawn at a uniform 1.3x, and the buy zone and collider are scaled the same way.
        public const float Scale = 1.3f;

        // Time from the throw until landing; replaced by the stock projectile's lifetime when it is longer than FallStartTime.
        public static float LandingTime = 5f;

        // How long before landing the pre-impact sound starts.
        public static float PreImpactSoundOffset = 2f;
        /// <summary>
        /// Replaced by the stock projectile's lifetime-expired sound event when it names one.
        /// </summary>
        private static string _preImpactSound = "Play_captain_utility_variant_preImpact";

        private static GameObject _ghostPrefab;
        private static GameObject _impactEffect;
        private static bool _caffeinatorLoaded;

        /// <summary>Seconds into the drop before the model is shown and follows the ghost down.</summary>
        public const float FallStartTime = 2f;

        /// <summary>How often, in seconds, the use claim is refreshed while a customer is at the screen.</summary>
        public const float HeartbeatInterval = 1f;

        // The drawer's rotation keys about local X, as (time in seconds, angle in degrees).
        private static readonly (float At, float Angle)[] DrawerKeys = new[]
        {
            (0f, -90f), (0.167f, -50f), (0.25f, -55f), (0.333f, -50f), (0.667f, -50f), (1f, -90f)
        };

        // The buy zone in front of the console, and the console's own collider.
        public static readonly Vector3 ZoneCenter = new Vector3(0f, 1.2f, 1.05f) * Scale;
        public static readonly Vector3 ZoneHalfExtents = new Vector3(0.9f, 1.6f, 1.2f) * Scale;
        public static readonly Vector3 BodySize = new Vector3(1.8f, 3f, 1f) * Scale;

        /// <summary>
        /// Keyed by terminal id; Create returns the live entry for an id instead of building a
        /// second terminal, and OnDestroy only removes the entry when it still points at itself.
        /// </summary>
        public static readonly Dictionary<int, V1WeaponTerminal> Instances = new Dictionary<int, V1WeaponTerminal>();

        public static bool IsShopping(CharacterBody body)
        {
            // A destroyed body converts to false, so a stale entry in Shopping never reports
            // shopping.
            return (bool)body && Shopping.Contains(body);
        }

        /// <summary>
        /// The body of the current customer, kept separately so its Shopping entry can still be
        /// dropped after the customer itself is gone.
        /// </summary>
        private CharacterBody _customerBody;
        private LocalUser _localUserAccount;

        private Transform _model;
        private Transform _drawer;
        private V1TerminalScreen _screen;
        private BoxCollider _collider;
        private GameObject _ghost;
        private Transform _ghostAnchor;
        private Transform _falling;
        private float _drawerTime = -1f;
        private bool _primaryWasDown = true;
        private bool _preImpactPlayed;
        private float _nextHeartbeat;

        // The zoom override on the customer's camera parameters, and the component it was added to.
        private CameraTargetParams.CameraParamsOverrideHandle _zoom;
        private CameraTargetParams _zoomTarget;

        public int Id { get; private set; }

        /// <summary>The shared run time when the terminal was thrown, so every client computes the landing moment independently.</summary>
        public float SpawnTime { get; private set; }

        public float PriceMultiplier { get; private set; }

        public bool Landed { get; private set; }

        /// <summary>The local player currently standing at the screen.</summary>
        public V1WeaponManager Customer { get; private set; }

        /// <summary>Whoever holds the terminal - invalid while free, matched against the Customer's net id.</summary>
        public NetworkInstanceId Occupant { get; set; } = NetworkInstanceId.Invalid;

        private bool _shopMode;
        /// <summary>
        /// Static, so one body can shop at only one terminal: UpdateLocalUser skips a body already
        /// in this set unless it is this terminal's own customer.
        /// </summary>
        private static readonly HashSet<CharacterBody> Shopping = new HashSet<CharacterBody>();

        // ------------------------------------------------------------------ creation

        public static V1WeaponTerminal Create(int id, Vector3 position, Quaternion rotation, float spawnTime, float priceMultiplier)
        {
            // A repeated create for the same id, such as a second network message, reuses the
            // terminal; a destroyed one is rebuilt.
            if (Instances.TryGetValue(id, out V1WeaponTerminal existing) && existing)
            {
                return existing;
            }

            LoadCaffeinator();

            GameObject root = new GameObject("V1WeaponTerminal " + id);
            root.transform.SetPositionAndRotation(position, rotation);

            V1WeaponTerminal terminal = root.AddComponent<V1WeaponTerminal>();
            terminal.Id = id;
            terminal.SpawnTime = spawnTime;
            terminal.PriceMultiplier = priceMultiplier;
            Instances[id] = terminal;
            terminal.BuildModel();
            terminal.Log($"created at {position}, {Elapsed(spawnTime):F1} s into its drop");

            // Elapsed is measured on the shared clock, so a client joining 7 s after the throw
            // with LandingTime 5 lands the terminal at once without impact effects.
            if (Elapsed(spawnTime) >= LandingTime)
            {
                // arrived late (or rejoined mid-game) - no drop to play out
                terminal.Land(withEffects: false);
            }
            else
            {
                terminal.BeginDrop();
            }

            return terminal;
        }

        /// <summary>The shared landing clock: the run's fixed time, or Time.time outside a run.</summary>
        private static float Now => Run.instance ? Run.FixedTimeStamp.now.t : Time.time;

        private static float Elapsed(float spawnTime)
        {
            return Now - spawnTime;
        }

        /// <summary>
        /// Reads the ghost, impact effect, lifetime and pre-impact sound from the stock vending machine
        /// projectile, once.
        /// </summary>
        private static void LoadCaffeinator()
        {
            // The flag is set before the load, so a failed or partial load is never retried and
            // the defaults stay in place for what was not read.
            if (_caffeinatorLoaded)
            {
                return;
            }
            _caffeinatorLoaded = true;

            try
            {
                GameObject prefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/VendingMachineProjectile");
                if (!prefab)
                {
                    return;
                }

                ProjectileController controller = prefab.GetComponent<ProjectileController>();
                if (controller)
                {
                    _ghostPrefab = controller.ghostPrefab;
                    // fall back to the addressable ghost reference
                    if (!_ghostPrefab && controller.ghostPrefabAddress != null && controller.ghostPrefabAddress.RuntimeKeyIsValid())
                    {
                        // WaitForCompletion blocks until the asset is loaded, so this first
                        // creation can stall a frame.
                        _ghostPrefab = Addressables.LoadAssetAsync<GameObject>(controller.ghostPrefabAddress.RuntimeKey).WaitForCompletion();
                    }
                }

                ProjectileImpactExplosion impact = prefab.GetComponent<ProjectileImpactExplosion>();
                if (impact)
                {
                    _impactEffect = impact.impactEffect;
                    // A lifetime no longer than FallStartTime would leave no time for the fall, so
                    // the default is kept.
                    if (impact.lifetime > FallStartTime)
                    {
                        LandingTime = impact.lifetime;
                    }

                    if (impact.offsetForLifetimeExpiredSound > 0f)
                    {
                        PreImpactSoundOffset = impact.offsetForLifetimeExpiredSound;
                    }
                    if (impact.lifetimeExpiredSound && !string.IsNullOrEmpty(impact.lifetimeExpiredSound.eventName))
                    {
                        _preImpactSound = impact.lifetimeExpiredSound.eventName;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[UltrakillV1] Remote Caffeinator delivery unavailable, the terminal uses a plain drop: " + e.Message);
            }
        }

        private void BuildModel()
        {
            GameObject prefab = ModAssets.TerminalPrefab;
            if (prefab)
            {
                // Instantiated with worldPositionStays false so the model sits at the terminal's
                // origin.
                _model = Instantiate(prefab, transform, false).transform;
                // the drawer that opens on a purchase
                _drawer = _model.Find("Shop/ShopTerminal/ShopTerminal_Drawer");
            }
            else
            {
                _model = BuildFallbackModel();
            }

            Transform screenAnchor = _model.Find("Shop/ScreenAnchor");
            if (!screenAnchor)
            {
                // no anchor in the model - place the screen on the console's front
                screenAnchor = new GameObject("ScreenAnchor").transform;
                screenAnchor.SetParent(_model, false);
                screenAnchor.localPosition = new Vector3(0f, 1.47f, 0.52f);
                screenAnchor.localRotation = Quaternion.Euler(0f, 180f, 0f);
                // Only the fallback anchor gets this scale; a model-provided anchor keeps its own.
                screenAnchor.localScale = Vector3.one * 0.00239655172413793f;
            }
            // Applied after the screen anchor is attached, so the screen scales with the model.
            _model.localScale *= Scale;

            _screen = gameObject.AddComponent<V1TerminalScreen>();
            _screen.Build(this, screenAnchor);

            _collider = gameObject.AddComponent<BoxCollider>();
            _collider.size = BodySize;
            // BoxCollider center is at the box middle; raising it by half the height puts its base
            // on the terminal origin.
            _collider.center = new Vector3(0f, BodySize.y / 2f, 0f);
            _collider.enabled = false; // no buyers until it has landed

            // The world layer lets the terminal be stood on and hit like level geometry.
            gameObject.layer = LayerIndex.world.intVal;
        }

        /// <summary>
        /// Without the terminal prefab, a plain console out of three boxes, so the shop still works.
        /// </summary>
        private Transform BuildFallbackModel()
        {
            Transform model = new GameObject("mdlV1TerminalFallback").transform;
            model.SetParent(transform, false);

            static void Box(Transform parent, Vector3 center, Vector3 size, Color color)
            {
                GameObject piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
                // Removed so the fallback pieces do not add colliders; the terminal's own
                // BoxCollider stands in for them.
                Object.Destroy(piece.GetComponent<Collider>());
                piece.transform.SetParent(parent, false);
                piece.transform.localPosition = center;
                piece.transform.localScale = size;
                piece.GetComponent<Renderer>().material.color = color;
            }

            Box(model, new Vector3(0f, 0.45f, 0f), new Vector3(1.4f, 0.9f, 0.9f), new Color(0.85f, 0.65f, 0.1f));
            // The screen box reuses Scale, 1.3, as its height.
            Box(model, new Vector3(0f, 1.5f, -0.1f), new Vector3(1.4f, Scale, 0.7f), new Color(0.05f, 0.05f, 0.05f));
            Box(model, new Vector3(0f, 2.5f, 0f), new Vector3(1.6f, 0.8f, 0.9f), new Color(0.85f, 0.65f, 0.1f));

            return model;
        }

        /// <summary>
        /// Spawns the stock ghost locally, driven by an anchor at the landing point, so the fall plays
        /// on every client without network traffic.
        /// </summary>
        private void BeginDrop()
        {
            // The model stays hidden for the first FallStartTime seconds, while only the ghost is
            // seen falling.
            _model.gameObject.SetActive(false);

            if (_ghostPrefab)
            {
                _ghostAnchor = new GameObject("CaffeinatorDropAnchor").transform;
                _ghostAnchor.SetParent(transform, false);
                // The anchor is at the landing point with world identity rotation; the ghost takes
                // its position from it.
                _ghostAnchor.rotation = Quaternion.identity;

                _ghost = Instantiate(_ghostPrefab, transform.position, Quaternion.identity);
                ProjectileGhostController ghostController = _ghost.GetComponent<ProjectileGhostController>();
                if (ghostController)
                {
                    ghostController.authorityTransform = _ghostAnchor;
                }
            }
        }

        private void UpdateDrop()
        {
            float elapsed = Elapsed(SpawnTime);

            // With LandingTime 5 and offset 2, the sound starts 3 s after the throw; it plays
            // once.
            if (!_preImpactPlayed && elapsed >= LandingTime - PreImpactSoundOffset)
            {
                _preImpactPlayed = true;
                Util.PlaySound(_preImpactSound, gameObject);
            }

            if (elapsed >= LandingTime)
            {
                Land(withEffects: true);
                return;
            }

            if (elapsed < FallStartTime)
            {
                return;
            }

            // follow the ghost's active transform curve
            Vector3 position;
            // The curve is looked up only until one is found; an inactive curve is skipped.
            if (!_falling && _ghost)
            {
                foreach (ObjectTransformCurve curve in _ghost.GetComponentsInChildren<ObjectTransformCurve>())
                {
                    if (curve.isActiveAndEnabled)
                    {
                        _falling = curve.transform;
                        break;
                    }
                }
            }
            if (!_model.gameObject.activeSelf)
            {
                _model.gameObject.SetActive(true);
            }

            if (_falling)
            {
                position = _falling.position;
            }
            else
            {
                // no ghost: drop it from 80 m
                float t = Mathf.InverseLerp(FallStartTime, LandingTime, elapsed);
                // With no ghost the height eases from 80 m at FallStartTime to 0 at LandingTime:
                // halfway through, t = 0.5 gives 80 * 0.75 = 60 m.
                position = transform.position + Vector3.up * (80f * (1f - t * t));
            }
            // The model is never drawn below the landing point, even when the curve overshoots.
            if (position.y < transform.position.y)
            {
                position.y = transform.position.y; // held at the ground past the end
            }
            _model.position = position;
        }

        private void Land(bool withEffects)
        {
            Landed = true;

            _model.gameObject.SetActive(true);
            // Resets the model to the root's origin, whatever position the fall left it at.
            _model.localPosition = Vector3.zero;
            _model.localRotation = Quaternion.identity;

            // Enabled only now, so nobody bumps into or stands on the console mid-drop.
            _collider.enabled = true;

            if (_ghostAnchor)
            {
                Destroy(_ghostAnchor.gameObject);
            }

            if (withEffects)
            {
                // the stock impact effect, or a generic landing impact without it
                GameObject impact = _impactEffect ? _impactEffect : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact");
                if (impact)
                {
                    EffectManager.SpawnEffect(impact, new EffectData { origin = transform.position, scale = 3f }, false);
                }
            }

            Log("landed");
        }

        // ------------------------------------------------------------------ shop behaviour

        /// <summary>
        /// Starts the drawer animation along DrawerKeys and plays its sound.
        /// </summary>
        public void OpenDrawer()
        {
            _drawerTime = 0f;
            ModSounds.Play(ModSounds.TerminalDrawer, gameObject, UnityEngine.Random.Range(0.9f, 1.1f));
        }

        private void UpdateDrawer(float dt)
        {
            // A negative time means the drawer is idle; a terminal without a drawer transform
            // never animates.
            if (_drawerTime < 0f || !_drawer)
            {
                return;
            }

            _drawerTime += dt;

            // Defaults to the closed angle for any time past the last key.
            float angle = DrawerKeys[DrawerKeys.Length - 1].Angle;
            for (int i = 1; i < DrawerKeys.Length; i++)
            {
                if (_drawerTime <= DrawerKeys[i].At)
                {
                    (float at0, float angle0) = DrawerKeys[i - 1];
                    (float at1, float angle1) = DrawerKeys[i];
                    // SmoothStep eases each pair of keys: at 0.083 s, halfway between the first
                    // two keys, the angle is -70 degrees.
                    angle = Mathf.Lerp(angle0, angle1, Mathf.SmoothStep(0f, 1f, (_drawerTime - at0) / (at1 - at0)));
                    break;
                }
            }

            _drawer.localRotation = Quaternion.Euler(angle, 0f, 0f);
            if (_drawerTime >= DrawerKeys[DrawerKeys.Length - 1].At)
            {
                // Ends the animation after the final key so the drawer stays at -90 degrees.
                _drawerTime = -1f;
            }
        }

        private void Update()
        {
            if (!Landed)
            {
                UpdateDrop();
                return;
            }

            UpdateDrawer(Time.deltaTime);
            UpdateLocalUser();
        }

        /// <summary>
        /// Picks the first living local player in the zone who is not shopping at another terminal,
        /// then drives the screen, purchases and zoom for that customer.
        /// </summary>
        private void UpdateLocalUser()
        {
            // The reference still exists but the Unity object was destroyed, so the leave sequence
            // cannot run on it.
            if ((object)Customer != null && !Customer)
            {
                ResetCustomer();
            }

            V1WeaponManager user = null;
            LocalUser userAccount = null;
            foreach (LocalUser localUser in LocalUserManager.readOnlyLocalUsersList)
            {
                CharacterBody body = localUser.cachedBody;
                // Only bodies this client controls and that are alive can shop here.
                if (!body || !body.hasEffectiveAuthority || !body.healthComponent || !body.healthComponent.alive)
                {
                    continue;
                }

                V1WeaponManager candidate = body.GetComponent<V1WeaponManager>();
                // A body shopping at another terminal is skipped so it cannot hold two screens.
                if (!candidate || !InZone(body.corePosition) || (IsShopping(body) && Customer != candidate))
                {
                    continue;
                }

                user = candidate;
                userAccount = localUser;
                break;
            }

            if (user != Customer)
            {
                if (Customer)
                {
                    Leave();
                }
                if (user)
                {
                    Enter(user, userAccount);
                }
            }

            if (!Customer)
            {
                return;
            }

            // Free, or held by this customer; any other occupant makes the screen read-only here.
            bool owner = Occupant == NetworkInstanceId.Invalid || Occupant == Customer.Body.netId;

            // The use claim is renewed every HeartbeatInterval of unscaled time so it keeps going
            // while paused; _nextHeartbeat 0 sends the first claim at once.
            if (Time.unscaledTime >= _nextHeartbeat)
            {
                _nextHeartbeat = Time.unscaledTime + HeartbeatInterval;
                V1TerminalNetwork.RequestUse(this, Customer.Body, true);
            }

            SetShopMode(owner);

            if (!owner)
            {
                _screen.ClearPointer();
                SetZoom(false);
                return;
            }

            // the pointer is the centre of the customer's own scene camera
            Camera seenBy = _localUserAccount != null && _localUserAccount.cameraRigController ? _localUserAccount.cameraRigController.sceneCam : null;
            if (seenBy)
            {
                _screen.UpdatePointer(seenBy, seenBy.pixelRect.center);
            }

            InputBankTest inputBank = Customer.Body.inputBank;
            // Edge detection: only the frame the primary goes down counts as a click.
            bool primaryDown = inputBank && inputBank.skill1.down;
            bool click = primaryDown && !_primaryWasDown;
            _primaryWasDown = primaryDown;

            // no clicks or scrolling while the game is paused
            if (click && !PauseManager.isPaused)
            {
                if (ModConfig.TerminalAnimations.Value)
                {
                    V1ViewmodelController.TryShopTap(Customer.gameObject);
                }
                _screen.Click();
            }
            if (!PauseManager.isPaused)
            {
                _screen.ScrollWheel(Input.mouseScrollDelta.y);
            }

            SetZoom(ModConfig.TerminalZoom.Value && inputBank && inputBank.skill2.down);
        }

        /// <summary>
        /// Box test in the console's own frame against ZoneCenter and ZoneHalfExtents.
        /// </summary>
        public bool InZone(Vector3 position)
        {
            // Rotated into the console's frame so the zone stays in front of the screen at any
            // facing.
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position) - ZoneCenter;
            return Mathf.Abs(local.x) <= ZoneHalfExtents.x && Mathf.Abs(local.y) <= ZoneHalfExtents.y && Mathf.Abs(local.z) <= ZoneHalfExtents.z;
        }

        private void Enter(V1WeaponManager user, LocalUser account)
        {
            Customer = user;
            _customerBody = user.Body;
            _localUserAccount = account;
            _nextHeartbeat = 0f;
            // _primaryWasDown true means a held button needs releasing before the first click
            // counts.
            _primaryWasDown = true; // a press already held as you walk up is not a click on the screen

            _screen.TurnOn();
            Log(user.Body.GetUserName() + " at the screen");
        }

        private void Leave()
        {
            if (Customer && Customer.Body)
            {
                // Releases the claim on the server; a destroyed body cannot send it, so
                // ResetCustomer covers that case.
                V1TerminalNetwork.RequestUse(this, Customer.Body, false);
            }

            SetShopMode(false);
            SetZoom(false);
            _screen.ClearPointer();
            _screen.TurnOff();

            Customer = null;
            _customerBody = null;
            _localUserAccount = null;
        }

        /// <summary>
        /// The customer was destroyed while at the screen: drops its Shopping entry, the zoom and the
        /// screen state without the regular leave sequence.
        /// </summary>
        private void ResetCustomer()
        {
            // drop every destroyed body, then this terminal's own customer
            Shopping.RemoveWhere((CharacterBody body) => !body);
            if (_customerBody)
            {
                Shopping.Remove(_customerBody);
            }

            // Set directly rather than through SetShopMode, which would try to reach the gone
            // body's viewmodel.
            _shopMode = false;
            SetZoom(false);
            _screen.ClearPointer();
            _screen.TurnOff();
            Customer = null;
            _customerBody = null;
            _localUserAccount = null;
        }

        /// <summary>
        /// Registers the customer as shopping and switches its viewmodel into or out of shop mode.
        /// </summary>
        private void SetShopMode(bool on)
        {
            // Read before the early return so a change of mode always acts on the current
            // customer.
            CharacterBody body = Customer ? Customer.Body : null;
            if (on == _shopMode)
            {
                return;
            }

            _shopMode = on;
            if (body)
            {
                if (on)
                {
                    Shopping.Add(body);
                }
                else
                {
                    Shopping.Remove(body);
                }

                // Leaving shop mode always restores the viewmodel, even when animations are
                // switched off.
                if (ModConfig.TerminalAnimations.Value || !on)
                {
                    V1ViewmodelController.TrySetShopMode(body.gameObject, on);
                }
            }

            if (!on)
            {
                Shopping.RemoveWhere((CharacterBody candidate) => !candidate);
            }
        }

        /// <summary>
        /// Adds or removes a camera override narrowing the customer's field of view to 45 degrees.
        /// </summary>
        private void SetZoom(bool on)
        {
            // The handle's validity tracks whether an override is active, so repeated calls do
            // nothing.
            if (on == _zoom.isValid)
            {
                return;
            }

            if (on)
            {
                // without camera parameters there is nothing to zoom
                CameraTargetParams cameraTargets = Customer ? Customer.GetComponent<CameraTargetParams>() : null;
                if (!cameraTargets || !cameraTargets.cameraParams)
                {
                    return;
                }

                CharacterCameraParamsData data = cameraTargets.cameraParams.data;
                // A copy of the current camera data with only the field of view overridden, fully
                // weighted.
                data.fov = new HG.BlendableTypes.BlendableFloat { value = 45f, alpha = 1f };

                _zoomTarget = cameraTargets;
                _zoom = cameraTargets.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                {
                    cameraParamsData = data,
                    priority = 1f
                }, 0.15f);
            }
            else
            {
                if (_zoomTarget)
                {
                    // Removed from the component it was added to, even if the customer changed
                    // since; the same 0.15 s blend is used both ways.
                    _zoomTarget.RemoveParamsOverride(_zoom, 0.15f);
                }
                _zoom = default;
                _zoomTarget = null;
            }
        }

        /// <summary>The name the screen shows when somebody else is using it, null when nobody is.</summary>
        public string OccupantNameIfOther()
        {
            if (Occupant == NetworkInstanceId.Invalid || (Customer && Customer.Body && Occupant == Customer.Body.netId))
            {
                return null;
            }

            GameObject other = Util.FindNetworkObject(Occupant);
            CharacterBody body = other ? other.GetComponent<CharacterBody>() : null;
            // "?" is shown when the occupant's object or body cannot be found locally.
            return body ? body.GetUserName() : "?";
        }

        // ------------------------------------------------------------------ purchase

        public void RequestPurchase(V1WeaponManager.WeaponType weapon)
        {
            // Nobody at the screen means no buyer to send to the server.
            if (!Customer || !Customer.Body)
            {
                return;
            }

            V1TerminalNetwork.RequestPurchase(this, Customer.Body, weapon);
        }

        /// <summary>Opens the drawer on success and, for the buyer at this screen, plays the result and refreshes.</summary>
        public void OnPurchaseResult(GameObject buyer, V1WeaponManager.WeaponType weapon, bool success)
        {
            if (success)
            {
                // Every client opens the drawer, not only the buyer's.
                OpenDrawer();
            }

            // only the buyer standing at this screen hears the result
            if (buyer && Customer && buyer == Customer.gameObject)
            {
                PlaySound(success ? ModSounds.TerminalOk : ModSounds.TerminalError);
                _screen.Refresh();
            }
        }

        public void PlaySound(ModSounds.Cue cue)
        {
            ModSounds.Play(cue, gameObject);
        }

        public void Log(string message)
        {
            if (ModConfig.TerminalDebugLog.Value)
            {
                Debug.Log($"[UltrakillV1] Terminal {Id}: {message}");
            }
        }

        private void OnDestroy()
        {
            // Leave releases the claim and shop mode; without a live customer only the Shopping
            // entry remains to drop.
            if (Customer)
            {
                Leave(); // restores the customer's viewmodel
            }
            else if (_customerBody)
            {
                Shopping.Remove(_customerBody);
            }

            if (_ghost)
            {
                Destroy(_ghost);
            }

            // Another terminal may have taken this id, so only its own entry is removed.
            if (Instances.TryGetValue(Id, out V1WeaponTerminal self) && self == this)
            {
                Instances.Remove(Id);
            }
        }
    }
}

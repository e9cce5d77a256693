using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace UltrakillV1.Components
{
    // V1's movement state machine. Speeds are worked out in V1 units and converted into
    // Risk of Rain 2's metric world (1 V1 unit = 0.52 m vertically, horizontal speeds scaled
    // by the body's walk speed). The motor's own air control is switched off and the air
    // accelerator is written straight onto the velocity instead (AirMove).
    public class V1MovementController : MonoBehaviour
    {
        // ------------------------------------------------------------------
        // Unit-conversion constants.
        // ------------------------------------------------------------------
        public const float UkUnit = 0.52f; // metres per V1 unit
        public const float UkGravity = 40f; // V1 gravity
        public const float UkTerminalFall = 100f;
        public const float UkWalk = 16.5f; // walk speed
        public const float UkAirAcceleration = 60f;
        public const float UkSlide = 24f; // slide speed
        public const float UkSlideSteer = 5f; // sideways slide steering
        public const float UkSlideSafetySpeed = 10f;
        public const float MaxPreSlideSpeed = 3f;
        public const float UkDash = 49.5f; // dash speed
        public const float UkJump = 28.08f; // normal jump velocity.y
        public const float UkSlideJump = 21.6f; // slide-jump velocity.y
        public const float UkDashJump = 16.2f; // dash-jump velocity.y
        public const float UkSuperJumpStep = 10.8f;
        public const float UkWallJump = 24f; // wall-jump velocity along the normal and up
        public const float UkWallJumpMinUp = 15f; // wall-jump vertical floor
        public const float UkSlam = 100f; // slam fall speed
        public const float SlamForceRate = 5f; // slam force gained per second
        public const float UkExplosionLaunchPerSize = 16f; // see ExplosionLaunch
        public const float UkMaxSsjSpeed = 100f;
        public const float SsjFrame = 0.008f; // one timing-window frame
        public const int SsjMaxFrames = 4;
        public const float SuperJumpWindow = 0.1f;
        public const float ExtraJumpWindow = 0.306f;
        public const float CoyoteTime = 0.2f;
        public const float SlideCoyoteTime = 0.06f;
        public const float JumpCooldown = 0.2f;
        public const float JumpingTime = 0.25f;
        public const float LaunchJumpingTime = 0.5f;
        public const float SlamMinAirTime = 0.1f;
        public const float SlamMinGroundDistance = 1.04f;
        public const float SlideMaxGroundDistance = 0.52f;

        public RoR2.CharacterBody Body;
        public RoR2.CharacterMotor Motor;
        public RoR2.InputBankTest InputBank;

        // Rocket rides per airborne arc, reset on landing.
        public int RocketRides;
        int _rocketJumps;
        // Rocket-jump explosions launch at most once per 0.5 s.
        float _safeExplosionLaunchCooldown;

        // V1's stamina meter: 3 bars of 100, more with Hardlight Afterburners.
        public const float StaminaPerBar = 100f;
        public const int BaseStaminaBars = 3;
        public const float DashCost = 100f;
        public int StaminaBars
        {
            get
            {
                var afterburners = Body && Body.inventory ? Body.inventory.GetItemCountEffective(RoR2.RoR2Content.Items.UtilitySkillMagazine) : 0;
                // Any Hardlight Afterburner stack adds two bars on top of the per-stack count: 0 stacks gives
                // 3 bars, 1 stack gives 6, 2 stacks give 7.
                return BaseStaminaBars + (afterburners > 0 ? afterburners + 2 : 0);
            }
        }
        /// <summary>
        /// Starts at three full bars; UpdateStamina clamps it to MaxStamina, so a larger value
        /// settles there.
        /// </summary>
        public float Stamina = 300f;
        public float MaxStamina => StaminaBars * StaminaPerBar;

        // Dash state.
        public bool IsDashing;
        public float DashTimer;
        public const float DashDuration = 0.2f;
        Vector3 _dashDirection;
        bool _iFramesApplied;

        // Slide state.
        public bool IsSliding;
        public Vector3 SlideDirection;
        float _preSlideSpeed = 1f;
        float _preSlideDelay;
        float _slideSafety;
        Vector3 _velocityAfterSlide;
        float _slideEndSnapTimer;
        Vector3 _preDashVelocity;
        bool _slideHeld;
        bool _slidePressed;
        bool _previousSlideInput;
        float _slideReleaseTime = -10f;
        float _nextSlideSpark;
        GameObject _slideFx;
        GameObject _fallFx;

        // Jump state.
        float _nextSlamLog;
        float _superJumpChance;
        float _extraJumpChance;
        public const int MaxWallJumps = 3;
        public int WallJumpsRemaining = MaxWallJumps;
        public const float WallCheckDistance = 1.6f;
        float _jumpCooldown;
        float _jumpingTimer;
        float _airTime;
        bool _jumpedSinceGrounded;
        bool _previousJumpInput;
        float _jumpPressTime = -10f;
        float _groundJumpTime = -10f;
        float _windState;

        RoR2.HurtBoxGroup _hurtBoxGroup;
        V1Hitstop _hitstop;

        // ----- Debug logging -------------------------------------------------
        // Logs what the ground under V1's feet is (name, layer, class, distance) together
        // with the slam gate values. Rate-limited so held keys cannot flood the log.
        void LogSlam(string what, bool force = false)
        {
            if (!force && Time.time < _nextSlamLog) return;
            _nextSlamLog = Time.time + 0.5f;

            const float footOffset = UkUnit;
            const float probeDistance = 20f;
            var origin = Body.footPosition + Vector3.up * footOffset;
            var ground = "nothing";
            if (Physics.Raycast(origin, Vector3.down, out var hit, probeDistance,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                ground = $"'{hit.collider.name}' ({LayerMask.LayerToName(hit.collider.gameObject.layer)}, " +
                    $"{hit.collider.GetType().Name}) {hit.distance - footOffset:F2} m below the feet, normal {hit.normal}";
            }

            Debug.Log($"[UltrakillV1] Slam check: {what}: ground under the feet: {ground}; slam needs > {SlamMinGroundDistance:F2} m and " +
                $"{SlamMinAirTime:F2}s in the air; airTime={_airTime:F3} grounded={Motor.isGrounded} velocity={Motor.velocity} " +
                $"feet={Body.footPosition} body={transform.position} scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
        }

        const float MinScaleSpeed = 0.5f;

        // World metres per V1 unit for the horizontal speeds.
        float HScale => Mathf.Max(WalkSpeed, MinScaleSpeed) / UkWalk;

        // A zero movement speed roots V1: no walking, dashing, sliding or jumping; the fall
        // is left alone.
        public bool IsRooted => Body && Body.moveSpeed <= 0f;

        float WalkSpeed
        {
            get
            {
                // Without a body the speed falls back to 8.5, which makes HScale about 0.515.
                if (!Body) return 8.5f;
                // moveSpeed already includes sprintingSpeedMultiplier whenever V1 is sprinting;
                // dividing it out gives the walking speed.
                return Body.isSprinting && Body.sprintingSpeedMultiplier > 0f
                    ? Body.moveSpeed / Body.sprintingSpeedMultiplier
                    : Body.moveSpeed;
            }
        }

        // Dash power rides the player's sprint multiplier relative to the vanilla one.
        public const float VanillaSprintMultiplier = 1.45f;
        float DashSpeedUk => UkDash * SprintSpeedFactor;
        float SprintSpeedFactor
        {
            get
            {
                if (!Body) return 1f;
                // Never below 1, so a sprint multiplier under the vanilla 1.45 cannot weaken
                // dashes or slides. Example: a multiplier of 2.9 doubles the dash to 99 units/s.
                return Mathf.Max(1f, Body.sprintingSpeedMultiplier / VanillaSprintMultiplier);
            }
        }

        void Awake()
        {
            Body = GetComponent<RoR2.CharacterBody>();
            Motor = GetComponent<RoR2.CharacterMotor>();
            InputBank = GetComponent<RoR2.InputBankTest>();
            _hitstop = GetComponent<V1Hitstop>();
        }

        void Start()
        {
            var modelLocator = GetComponent<RoR2.ModelLocator>();
            if (modelLocator && modelLocator.modelTransform)
            {
                _hurtBoxGroup = modelLocator.modelTransform.GetComponent<RoR2.HurtBoxGroup>();
            }
            if (Motor)
            {
                // Movement is integrated in V1 units by hand; the motor must not apply its own
                // air control on top of it.
                Motor.airControl = 0f;
                // Scale the engine gravity to V1's 40 units/s^2.
                if (UnityEngine.Physics.gravity.y < -0.01f)
                {
                    // Ratio of V1 gravity in metres (40 × 0.52 = 20.8 m/s²) to the engine gravity;
                    // with Physics.gravity.y = -30 the scale is 0.693. Skipped when gravity is
                    // zero or points up, so the division never hits zero.
                    Motor.gravityScale = (UkGravity * UkUnit) / -UnityEngine.Physics.gravity.y;
                }
            }
            if (Body) Body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // The walk-controller capsule is stretched 30% in height.
            if (Motor && Motor.Motor)
            {
                var m = Motor.Motor;
                // Radius stays; height and offset both grow by 1.3 so the capsule keeps its base
                // at the same place relative to the offset. Start runs once per component, so the
                // stretch is applied once.
                m.SetCapsuleDimensions(m.CurrentCapsuleRadius,
                    m.CurrentCapsuleHeight * 1.3f,
                    m.CurrentCapsuleYOffset * 1.3f);
            }
        }

        void OnDisable()
        {
            // Releases any dash i-frames held so the hurtbox deactivator counter is not left
            // raised after the component is turned off.
            SetInvulnerable(false);
            if (IsSliding) StopSlide(false);
        }

        void Update()
        {
            // Input is only read on the authoritative client; remote copies are driven by
            // ApplyRemoteState.
            if (!Body || !Body.hasEffectiveAuthority)
                return;

            // Sprint or the slam key is the slide and slam key.
            bool slideHeld = (InputBank && InputBank.rawSprintInput.down) || Input.GetKey(Modules.ModConfig.SlamKey.Value);
            // Rising edge only: holding the key does not keep queuing slams or slides.
            if (slideHeld && !_previousSlideInput)
            {
                // While a rocket carries V1, the press ends the ride instead.
                if (RidingRocket) RidingRocket.EndRide();
                else
                {
                    _slidePressed = true;
                    // A press in the air queues a slam for the next FixedUpdate; the same press
                    // may also start a slide near the ground.
                    if (Motor && !Motor.isGrounded) _slamQueued = true;
                }
            }
            if (!slideHeld && _previousSlideInput && IsSliding)
            {
                // Remember when the slide key went up for the slide super jump window.
                _slideReleaseTime = Time.time;
            }
            _previousSlideInput = slideHeld;
            _slideHeld = slideHeld;

            bool jumpHeld = InputBank && InputBank.jump.down;
            // The press time is taken in Update so the slide super jump timing works at frame
            // resolution, finer than the physics step.
            if (jumpHeld && !_previousJumpInput) _jumpPressTime = Time.time;
            _previousJumpInput = jumpHeld;

            UpdateStamina();
            UpdateEyeHeight();
            UpdateSlideSparks();
        }

        void FixedUpdate()
        {
            if (!Body || !Body.hasEffectiveAuthority || !Motor)
                return;
            // A frozen body (hitstop) must not move.
            if (_hitstop && _hitstop.IsFrozen)
                return;

            float dt = Time.fixedDeltaTime;
            // Must run before DetectExternalLaunch so a NaN vertical speed is never compared
            // against the last one.
            GuardInvalidVelocity();
            // Runs before any step that sets velocity this frame, so only changes made since the
            // last step by other code are seen.
            DetectExternalLaunch();
            if (_safeExplosionLaunchCooldown > 0f) _safeExplosionLaunchCooldown -= dt;
            // The rocket ride overrides everything below (see UpdateRide).
            if (RidingRocket)
            {
                UpdateRide(dt);
                // Stored after the ride sets velocity so the next launch check compares against
                // the ride speed.
                _lastVelocityY = Motor.velocity.y;
                SyncState();
                return;
            }
            if (_jumpCooldown > 0f) _jumpCooldown -= dt;
            if (_jumpingTimer > 0f) _jumpingTimer -= dt;
            _windState -= dt;

            if (Motor.isGrounded)
            {
                _airTime = 0f;
                RocketRides = 0;
                _rocketJumps = 0;
                // Once the launch timer has settled, the next jump is a fresh ground jump again.
                if (_jumpingTimer <= 0f)
                {
                    _jumpedSinceGrounded = false;
                    WallJumpsRemaining = MaxWallJumps;
                }
            }
            else
            {
                _airTime += dt;
            }

            // Windows tick before the slam update so a landing this step opens a full window.
            UpdateSlamWindows(dt);
            // Slam runs before the slide so a slam started this step makes UpdateSlide return
            // early.
            UpdateSlam(dt);
            TrackPreSlideSpeed(dt);
            UpdateSlide(dt);
            UpdateDash(dt);
            UpdateSlideEndSnap(dt);

            bool rooted = IsRooted;
            if (rooted) HoldRooted();

            // An active slam suppresses air movement, except during slam storage.
            bool slamming = IsSlamming && !_slamStorage;
            // On the ground the motor and the PreMove hook steer; air control also runs during the
            // jumping timer because the motor may still report grounded.
            if (!rooted && !IsDashing && !IsSliding && !slamming && (!Motor.isGrounded || _jumpingTimer > 0f))
            {
                AirMove(dt);
            }

            ClampFallSpeed();
            SetInvulnerable(IsDashing);
            UpdateGroundStuckGuard(dt);

            // Only plain movement is stored, so StopSlide measures the speed before the slide or
            // dash began.
            if (!IsDashing && !IsSliding)
            {
                // Kept in V1 units, so StopSlide can compare it with UkSlide directly.
                _preDashVelocity = ToUk(Flat(Motor.velocity));
            }
            _lastVelocityY = Motor.velocity.y;
            SyncState();
        }

        // ------------------------------------------------------------------
        // Rocket riding: while a rocket carries V1, the motor is driven so V1's feet sit on
        // the rocket.
        // ------------------------------------------------------------------
        public V1Rocket RidingRocket { get; private set; }
        public void BeginRide(V1Rocket rocket)
        {
            RidingRocket = rocket;
            // Slams, dashes and slides end on the spot.
            if (IsSlamming) CancelSlam();
            if (IsSliding) StopSlide(false);
            IsDashing = false;
            _slamQueued = false;
            _slidePressed = false;
        }
        public void RideEnded(V1Rocket rocket)
        {
            if (RidingRocket == rocket) RidingRocket = null;
        }
        void UpdateRide(float dt)
        {
            if (!RidingRocket)
            {
                RidingRocket = null;
                return;
            }
            // Move the body so the feet land on the rocket (displacement per step divided by dt).
            var target = RidingRocket.RiderFeetPosition() + Vector3.up * (transform.position.y - Body.footPosition.y);
            // Without the unground the motor would snap back to the ground and ignore the ride
            // velocity.
            Motor.Motor.ForceUnground(0.1f);
            // Velocity equal to displacement over one step lands the motor on the target this
            // step.
            Motor.velocity = (target - Motor.Motor.TransientPosition) / dt;
            // Marks the change as V1's own so a rising rocket is not taken for an external launch.
            _verticalSetByV1 = true;
            _airTime = 0f;
            _jumpedSinceGrounded = false;
        }

        void HoldRooted()
        {
            if (IsSliding) StopSlide(false);
            if (IsDashing)
            {
                IsDashing = false;
                DashTimer = 0f;
            }
            // Horizontal motion stops, the fall continues.
            Motor.velocity = new UnityEngine.Vector3(0f, Motor.velocity.y, 0f);
        }

        // A NaN/Infinity velocity would leave V1 stuck; it is zeroed instead.
        void GuardInvalidVelocity()
        {
            var v = Motor.velocity;
            // A sum of components turns NaN if any component is NaN or infinite (inf - inf), so
            // one test covers all three.
            if (!(float.IsNaN(v.x + v.y + v.z) || float.IsInfinity(v.x + v.y + v.z))) return;
            Motor.velocity = UnityEngine.Vector3.zero;
            if (_invalidVelocityLogged) return;
            _invalidVelocityLogged = true;
            UnityEngine.Debug.LogWarning($"[UltrakillV1] V1 had an invalid velocity ({v}), reset: " +
                $"moveSpeed={(Body ? Body.moveSpeed : 0f):F2} " +
                $"sliding={IsSliding} dashing={IsDashing} slamming={IsSlamming}");
        }

        // Syncs movement state and the held weapon to other clients.
        V1WeaponManager.WeaponType _sentWeapon;
        /// <summary>
        /// 255 matches no combination of the three flag bits, so the first SyncState call always
        /// sends.
        /// </summary>
        byte _sentFlags = 255;
        V1WeaponManager _weapons;

        // Keep-alive resend for the movement state, so a dropped packet does not leave
        // clients with a stale state.
        public const float StateResendInterval = 2f;
        float _nextStateResend;
        void SyncState()
        {
            if (!_weapons) _weapons = GetComponent<V1WeaponManager>();
            // Bit 1 = sliding, 2 = slamming, 4 = dashing.
            byte flags = (byte)((IsSliding ? 1 : 0) | (IsSlamming ? 2 : 0) | (IsDashing ? 4 : 0));
            var weapon = _weapons ? _weapons.CurrentWeapon : V1WeaponManager.WeaponType.RevolverMarksman;
            // Sends only on a change of state or weapon, or when the resend interval has passed.
            if (flags == _sentFlags && weapon == _sentWeapon && Time.time < _nextStateResend) return;
            _sentFlags = flags;
            _sentWeapon = weapon;
            _nextStateResend = Time.time + StateResendInterval;
            Modules.V1Network.SendMovementState(gameObject, IsSliding, IsSlamming, IsDashing, weapon, SlideDirection);
        }

        public void ApplyRemoteState(bool sliding, bool slamming, bool dashing, UnityEngine.Vector3 slideDirection)
        {
            // The owner ignores echoes of its own state.
            if (Body && Body.hasEffectiveAuthority) return;
            IsDashing = dashing;
            SetInvulnerable(dashing);

            if (sliding != IsSliding)
            {
                IsSliding = sliding;
                if (sliding)
                {
                    // A near-zero received direction falls back to the facing, since LookRotation
                    // needs a non-zero vector.
                    SlideDirection = slideDirection.sqrMagnitude > 0.01f ? slideDirection.normalized : transform.forward;
                    Modules.ModSounds.StartLoop(Modules.ModSounds.SlideLoop, gameObject);
                    // Placed 5.2 m ahead along the slide (10 V1 units) and turned to face back
                    // toward the body.
                    if (Body) _slideFx = AttachEffect(Modules.ModAssets.UkSlideTemplate, Body.footPosition + SlideDirection * 5.2f, UnityEngine.Quaternion.LookRotation(-SlideDirection));
                }
                else
                {
                    Modules.ModSounds.StopLoop(Modules.ModSounds.SlideLoop, gameObject);
                    DetachEffect(ref _slideFx);
                }
            }
            if (slamming != IsSlamming)
            {
                IsSlamming = slamming;
                if (slamming) _fallFx = AttachLocalEffect(Modules.ModAssets.UkFallTemplate);
                else DetachEffect(ref _fallFx);
            }
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        // World metres/s <-> V1 units/s, horizontal.
        Vector3 ToUk(Vector3 horizontal) => horizontal / HScale;
        Vector3 FromUk(Vector3 horizontalUk) => horizontalUk * HScale;

        Vector3 VelocityUk()
        {
            var v = Motor.velocity;
            var flatUk = ToUk(Flat(v));
            return new Vector3(flatUk.x, v.y / UkUnit, flatUk.z);
        }

        void SetVelocityUk(Vector3 velocityUk)
        {
            var flat = FromUk(Flat(velocityUk));
            Motor.velocity = new Vector3(flat.x, velocityUk.y * UkUnit, flat.z);
            _verticalSetByV1 = true;
        }

        // A vertical velocity jump above LaunchDetectSpeed that V1's own code did not set
        // counts as an external launch.
        public static readonly Color SlideSparkColor = new(1f, 0.6f, 0.2f);

        public const float LaunchDetectSpeed = 3f;
        float _lastVelocityY;
        bool _verticalSetByV1;
        float _externalLaunchTime = -10f;
        string _lastLaunchCause = "";

        /// <summary>
        /// A launch counts as recent for 0.06 s plus one physics step, so at least one FixedUpdate
        /// after it sees it.
        /// </summary>
        bool LaunchedRecently => Time.time - _externalLaunchTime < 0.06f + Time.fixedDeltaTime;

        void DetectExternalLaunch()
        {
            var v = Motor.velocity.y;
            // Only an upward result counts: a jump of more than 3 m/s from a fall that stays
            // negative is not a launch.
            if (!_verticalSetByV1 && v - _lastVelocityY > LaunchDetectSpeed && v > 0f)
            {
                _externalLaunchTime = Time.time;
                _lastLaunchCause = $"vy {_lastVelocityY:F1} -> {v:F1} grounded={Motor.isGrounded}";
            }
            // The flag covers one step: every V1 write since the last check is consumed here.
            _verticalSetByV1 = false;
        }

        // The horizontal part of the aim direction.
        Vector3 FlatAimDirection()
        {
            var aim = InputBank ? (Vector3)InputBank.aimDirection : Vector3.forward;
            aim.y = 0f;
            // Looking straight up or down leaves no horizontal part; forward is used so callers
            // never normalise a zero vector.
            return aim.sqrMagnitude > 0.001f ? aim.normalized : Vector3.forward;
        }

        // Horizontal move input, clamped to 1.
        Vector3 InputDirection()
        {
            var move = InputBank ? (Vector3)InputBank.moveVector : Vector3.zero;
            move.y = 0f;
            return Vector3.ClampMagnitude(move, 1f);
        }

        // Falls back to the facing when no key is held.
        Vector3 InputOrForward()
        {
            var input = InputDirection();
            // Below a length of 0.1 the input is treated as released.
            return input.sqrMagnitude > 0.01f ? input.normalized : FlatAimDirection();
        }

        // ------------------------------------------------------------------
        // Stamina: regenerates at the configured rate, scaled by attack speed; pauses while
        // sliding.
        // ------------------------------------------------------------------
        void UpdateStamina()
        {
            // Recharge waits until the slide ends.
            if (IsSliding) return; // pauses while sliding
            float rate = Modules.ModConfig.StaminaRechargeRate.Value;
            if (Body.attackSpeed > 0f && Body.baseAttackSpeed > 0f)
                rate *= Body.attackSpeed / Body.baseAttackSpeed;
            // Uses frame time because this runs from Update.
            Stamina = Mathf.Min(MaxStamina, Stamina + rate * Time.deltaTime);
        }

        public void RefillStamina() => Stamina = MaxStamina;

        // Crouch height: the eyes drop while sliding.
        public const float SlideEyeHeightAboveCentre = 0.05f;
        public const float EyeHeightLerpSpeed = 12f;

        void UpdateEyeHeight()
        {
            var aim = Body.aimOriginTransform;
            if (!aim) return;
            // 0.845 is the standing eye height the eyes return to after a slide.
            float target = IsSliding ? SlideEyeHeightAboveCentre : 0.8449999f;
            var p = aim.localPosition;
            p.y = Mathf.MoveTowards(p.y, target, EyeHeightLerpSpeed * Time.deltaTime);
            aim.localPosition = p;
        }

        // Slide sparks trail a grounded slide every 0.06 seconds while no slide effect exists.
        public const float SlideSparkInterval = 0.06f;
        void UpdateSlideSparks()
        {
            // Sparks only fill in when no slide effect asset was spawned.
            if (!IsSliding || _slideFx || !Motor || !Motor.isGrounded || Time.time < _nextSlideSpark) return;
            _nextSlideSpark = Time.time + SlideSparkInterval;
            var offset = -SlideDirection * 0.3f + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f),
                0.05f, UnityEngine.Random.Range(-0.2f, 0.2f));
            Modules.V1Vfx.SpawnFlash(Body.footPosition + offset, SlideSparkColor, 0.15f, 0.12f);
        }

        // ------------------------------------------------------------------
        // Air control in V1 units: per-axis accelerators along the camera right and forward,
        // each capped so the velocity along it cannot exceed the walk speed, plus a steering
        // term that turns the current velocity toward the input. The wind state strengthens
        // both for a short while after a wall jump or rocket jump.
        // ------------------------------------------------------------------
        void AirMove(float dt)
        {
            var inputDirection = InputDirection();
            if (inputDirection.sqrMagnitude < 0.0001f) return;
            // wind is 1 while _windState is positive, then fades to 0 over the next 0.25 s as it
            // goes negative. Example: _windState = -0.1 gives wind 0.6.
            float wind = _windState > 0f ? 1f : Mathf.Clamp01(1f + _windState / 0.25f);
            var velocityUk = ToUk(Flat(Motor.velocity));
            var forward = FlatAimDirection();
            var right = Vector3.Cross(Vector3.up, forward);
            // The accelerator is up to four times stronger at full wind: 60 × 4 × 0.02 = 4.8 units
            // per 20 ms step.
            float acceleration = UkAirAcceleration * Mathf.Lerp(1f, 4f, wind) * dt;

            var rightWish = Vector3.Project(inputDirection, right);
            float rightAdd = acceleration;
            float rightSpeed = Vector3.Dot(velocityUk, rightWish.normalized);
            // Pushing along an axis only tops up to walk speed; it never adds beyond 16.5 units/s
            // there and never slows an overspeed.
            if (rightSpeed + rightAdd > UkWalk) rightAdd = Mathf.Max(UkWalk - rightSpeed, 0f);

            var forwardWish = Vector3.Project(inputDirection, forward);
            float forwardAdd = acceleration;
            float forwardSpeed = Vector3.Dot(velocityUk, forwardWish.normalized);
            if (forwardSpeed + forwardAdd > UkWalk) forwardAdd = Mathf.Max(UkWalk - forwardSpeed, 0f);

            var added = rightWish * rightAdd + forwardWish * forwardAdd;
            // With no horizontal speed, the input stands in as the travel direction so Project and
            // ProjectOnPlane get a usable axis.
            var travel = velocityUk.magnitude > 0.001f ? velocityUk.normalized : inputDirection;
            var sideways = Vector3.ProjectOnPlane(added, travel);
            var along = Vector3.Project(added, travel);
            // Above walk speed, a push forward along the travel gains only 10–40% of its amount,
            // so air acceleration cannot build speed without limit.
            bool overspeedAlong = Vector3.Dot(along, travel) > 0f && velocityUk.magnitude > UkWalk;
            var change = sideways + along * (overspeedAlong ? Mathf.Lerp(0.1f, 0.4f, 1f - wind) : 1f);

            // Steering toward the input with whatever budget the accelerators left unused.
            float unused = Mathf.Pow(1f - change.magnitude / (acceleration + 0.0001f), 3f);
            float steerBudget = UkAirAcceleration * dt * Mathf.Lerp(1f, 2f, wind) * unused;
            // Same speed pointed at the input minus the current velocity: the turn needed while
            // keeping the speed.
            var steer = inputDirection * velocityUk.magnitude - velocityUk;
            var steerAlong = Vector3.Project(steer, travel);
            // Parts of the steer that would brake along the travel are kept at 40–100%, less with
            // more wind.
            steer = Vector3.ProjectOnPlane(steer, travel) + steerAlong * (Vector3.Dot(steerAlong, velocityUk) < 0f ? Mathf.Lerp(0.4f, 1f, 1f - wind) : 1f);
            change += Vector3.ClampMagnitude(steer, steerBudget);

            var result = FromUk(velocityUk + change);
            // Vertical velocity is left to gravity and jumps.
            Motor.velocity = new Vector3(result.x, Motor.velocity.y, result.z);
        }

        // ------------------------------------------------------------------
        // Ground walk: after the motor's own move, the horizontal velocity is eased toward
        // the walk wish velocity.
        // ------------------------------------------------------------------
        public const float UkGroundLerp = 0.25f;
        Vector3 HorizontalAfterPreMove(Vector3 before, float dt)
        {
            var motorVelocity = Flat(before);
            // Airborne, slide, dash, slam and just-jumped states keep the motor's own horizontal
            // result.
            if (!Motor.isGrounded || IsSliding || IsDashing || IsSlamming || _jumpingTimer > 0f)
                return motorVelocity;
            if (_hitstop && _hitstop.IsFrozen)
                return motorVelocity;
            var wish = FromUk(InputDirection() * UkWalk);
            // 25% of the gap closes per 0.008 s frame whatever the step. Example: a 0.02 s step
            // gives 1 - 0.75^2.5 ≈ 0.51.
            return Vector3.Lerp(motorVelocity, wish, 1f - Mathf.Pow(1f - UkGroundLerp, dt / SsjFrame));
        }

        public static void InitHooks()
        {
            // Must be registered once; each registration would run the hook again on every
            // PreMove.
            On.RoR2.CharacterMotor.PreMove += CharacterMotor_PreMove;
        }

        static void CharacterMotor_PreMove(On.RoR2.CharacterMotor.orig_PreMove orig, RoR2.CharacterMotor self, float deltaTime)
        {
            // Non-authority copies skip the component lookup and keep the motor's own behaviour.
            var controller = self.hasEffectiveAuthority ? self.GetComponent<V1MovementController>() : null;
            if (!controller || !controller.Motor)
            {
                orig(self, deltaTime);
                return;
            }
            var pre = self.velocity;
            // The motor runs first; only the horizontal part is then replaced, keeping its
            // vertical result.
            orig(self, deltaTime);
            var flat = controller.HorizontalAfterPreMove(pre, deltaTime);
            self.velocity = new Vector3(flat.x, self.velocity.y, flat.z);
        }

        // Logged once per controller.
        bool _invalidVelocityLogged;

        // ------------------------------------------------------------------
        // Ground stuck guard: walking on the ground with almost no travel for 0.25 s while
        // nothing blocks the way ahead ungrounds V1 and writes the walk velocity directly.
        // ------------------------------------------------------------------
        public const float StuckGuardTime = 0.25f;
        float _stuckTime;
        Vector3 _stuckLastPosition;
        public const float StuckLogInterval = 5f;
        float _nextStuckLog;
        RoR2.EntityStateMachine _bodyStateMachine;

        void UpdateGroundStuckGuard(float dt)
        {
            var travel = Flat(transform.position - _stuckLastPosition);
            _stuckLastPosition = transform.position;
            var inputDirection = InputDirection();
            bool wantsMove = Motor.isGrounded && !IsDashing && !IsSliding && !IsSlamming && _jumpingTimer <= 0f
                && inputDirection.sqrMagnitude > 0.25f && WalkSpeed > 1f && InMainState();
            // Progress above 20% of the walk speed, or a wall ahead, means V1 is moving or really
            // blocked, and the timer resets.
            if (!wantsMove || travel.magnitude > 0.2f * WalkSpeed * dt || Blocked(inputDirection.normalized))
            {
                _stuckTime = 0f;
                return;
            }
            _stuckTime += dt;
            if (_stuckTime < StuckGuardTime)
                return;

            _stuckTime = 0f;
            if (Time.time >= _nextStuckLog)
            {
                _nextStuckLog = Time.time + StuckLogInterval;
                UnityEngine.Debug.LogWarning($"[UltrakillV1] V1 stuck on the ground: velocity={Motor.velocity} input={inputDirection} walkSpeed={WalkSpeed:F2} " +
                    $"slippery={Motor.isAirControlForced} stableGround={Motor.Motor.GroundingStatus.IsStableOnGround} " +
                    $"ground={(Motor.Motor.GroundingStatus.GroundCollider ? Motor.Motor.GroundingStatus.GroundCollider.name : "none")} " +
                    $"slamForce={SlamForce:F2} superJump={_superJumpChance:F2}/{_extraJumpChance:F2} slideEndSnap={_slideEndSnapTimer:F2} " +
                    $"gravity={Motor.useGravity} anti-gravity={Motor.gravityParameters.channeledAntiGravityGranterCount}");
            }
            // A short unground lets the walk velocity lift V1 over whatever holds it; the vertical
            // speed is kept if already rising.
            Motor.Motor.ForceUnground(0.05f);
            var walk = FromUk(inputDirection * UkWalk);
            Motor.velocity = new Vector3(walk.x, Mathf.Max(Motor.velocity.y, 0f), walk.z);
            _verticalSetByV1 = true;
        }

        // Only the main body state can be stuck this way.
        bool InMainState()
        {
            if (!_bodyStateMachine)
                _bodyStateMachine = RoR2.EntityStateMachine.FindByCustomName(gameObject, "Body");
            // The lookup is cached; it is retried each call while the machine is not found.
            return _bodyStateMachine && _bodyStateMachine.state is SkillStates.V1MainState;
        }

        // Forward probes at two heights above the feet.
        bool Blocked(Vector3 direction)
        {
            float radius = Body.radius + 0.3f;
            // Two heights so a low step or a higher ledge both count as blocking.
            return WallAhead(Body.footPosition + Vector3.up * 0.35f, direction, radius)
                || WallAhead(Body.footPosition + Vector3.up * 1f, direction, radius);
        }

        static bool WallAhead(Vector3 origin, Vector3 direction, float distance)
        {
            const float UkWallMinGroundNormal = 0.7f; // normal.y below this is a wall
            // Character bodies block too, so pushing against another player does not trigger the
            // guard.
            return Physics.Raycast(origin, direction, out var hit, distance,
                LayerIndex.world.mask | LayerIndex.CommonMasks.characterBodiesOrDefault,
                QueryTriggerInteraction.Ignore) && hit.normal.y < UkWallMinGroundNormal;
        }

        // Terminal fall speed in metres per second.
        void ClampFallSpeed()
        {
            // 52 m/s is 100 V1 units × 0.52, the V1 terminal fall.
            const float FallCap = 52f;
            if (Motor.velocity.y < -FallCap)
                Motor.velocity = new Vector3(Motor.velocity.x, -FallCap, Motor.velocity.z);
        }

        // ------------------------------------------------------------------
        // Dash: costs one stamina bar, 0.2 s at the dash speed along the held direction
        // (or the facing when no key is held), invulnerable while it lasts, and ends at
        // walk speed.
        public bool TryDash()
        {
            // A ride, a root or an active dash refuses the dash before any stamina is spent.
            if (Stamina < DashCost || IsDashing || IsRooted || RidingRocket) return false;

            Stamina -= DashCost;
            if (IsSliding) StopSlide(false);
            if (IsSlamming) CancelSlam();
            IsDashing = true;
            DashTimer = DashDuration;
            _dashDirection = InputOrForward();
            // Sets the vertical speed to zero as well, so the dash flies flat.
            SetVelocityUk(_dashDirection * DashSpeedUk);
            Modules.ModSounds.Play(Modules.ModSounds.Dash, gameObject, 1f, 1f);
            RoR2.EffectManager.SpawnEffect(Modules.ModAssets.UkDodgeEffect ? Modules.ModAssets.UkDodgeEffect : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/BlinkVFX"),
                new RoR2.EffectData { origin = transform.position, rotation = UnityEngine.Quaternion.LookRotation(_dashDirection) }, true);
            return true;
        }

        void UpdateDash(float dt)
        {
            if (!IsDashing)
                return;
            DashTimer -= dt;
            if (DashTimer > 0f)
            {
                // Rewritten every step so gravity and collisions do not bend the dash.
                SetVelocityUk(_dashDirection * DashSpeedUk);
                return;
            }
            IsDashing = false;
            // Ends at walk speed in the dash direction, vertical zeroed as well.
            SetVelocityUk(_dashDirection * UkWalk);
        }

        void SetInvulnerable(bool invulnerable)
        {
            // The counter is raised and lowered at most once per change, so repeated calls stay
            // balanced.
            if (invulnerable == _iFramesApplied || !_hurtBoxGroup) return;
            _hurtBoxGroup.hurtBoxesDeactivatorCounter += invulnerable ? 1 : -1;
            _iFramesApplied = invulnerable;
        }

        // Pre-slide speed memory, in multiples of the slide speed: slams and dashes set it,
        // airborne gains replace it immediately, otherwise it is sampled every 0.2 s.
        void TrackPreSlideSpeed(float dt)
        {
            if (IsSliding) return;
            if (IsSlamming)
            {
                _preSlideDelay = 0.2f;
                // The slam force in multiples of the slide speed carries into the next slide.
                // Example: a 1 s slam gives force 6, clamped later to 3× slide speed.
                _preSlideSpeed = SlamForce;
                return;
            }
            // Ratio to the slide speed: 48 units/s is 2.
            float speedUk = VelocityUk().magnitude / UkSlide;
            if (IsDashing)
            {
                _preSlideSpeed = Mathf.Max(_preSlideSpeed, speedUk);
                _preSlideDelay = 0.2f;
            }
            else if (!Motor.isGrounded && speedUk > _preSlideSpeed)
            {
                _preSlideSpeed = speedUk;
                _preSlideDelay = 0.2f;
            }
            else
            {
                _preSlideDelay -= dt;
                if (_preSlideDelay <= 0f)
                {
                    _preSlideDelay = 0.2f;
                    _preSlideSpeed = speedUk;
                }
            }
        }

        void UpdateSlide(float dt)
        {
            bool pressed = _slidePressed;
            // The press is consumed every step, even when a slam makes the method return.
            _slidePressed = false;
            if (IsSlamming) return;

            bool launchedAirborne = LaunchedRecently && !Motor.isGrounded;
            // No slide while launched; a slide in progress ends the same way.
            if (IsSliding && launchedAirborne)
            {
                LogAirSlide("launched while sliding: slide ended");
                StopSlide(false);
                return;
            }
            // Within 0.06 s of leaving the ground or of a ground jump still counts as grounded for
            // starting a slide.
            bool justAirborne = !launchedAirborne && (_airTime < SlideCoyoteTime || Time.time - _groundJumpTime < SlideCoyoteTime);
            bool nearGround = GroundWithin(SlideMaxGroundDistance);
            bool slideEligible = pressed && !IsRooted && (Motor.isGrounded || justAirborne || nearGround);
            if (pressed && !slideEligible && !IsSliding && !IsSlamming)
                LogSlam($"press did nothing (launched={launchedAirborne} justAirborne={justAirborne} nearGround={nearGround} rooted={IsRooted})", force: true);
            if (!IsSliding && _slideHeld && slideEligible)
            {
                if (!Motor.isGrounded) LogAirSlide("slide started off the ground");
                StartSlide();
            }
            else if (IsSliding && !_slideHeld)
            {
                StopSlide(true);
                return;
            }

            if (!IsSliding) return;

            // The remembered pre-slide speed boosts the slide and fades on the ground.
            float speedMultiplier = 1f;
            if (_preSlideSpeed > 1f)
            {
                _preSlideSpeed = Mathf.Min(_preSlideSpeed, MaxPreSlideSpeed);
                speedMultiplier = _preSlideSpeed;
                // Decays on the ground by its own fraction per second. Example: 3 → about 2.94
                // after one 0.02 s step.
                if (Motor.isGrounded) _preSlideSpeed -= dt * _preSlideSpeed;
            }

            // The slide ends after 0.1 s below the safety speed.
            if (_slideSafety > 0f)
            {
                // A new slide gets 0.2 s (1 / 5) of grace before the speed check starts.
                _slideSafety -= dt * 5f;
            }
            else if (ToUk(Flat(Motor.velocity)).magnitude < UkSlideSafetySpeed)
            {
                // After the grace, 0.1 s in total below 10 units/s ends the slide.
                _slideSafety = Mathf.MoveTowards(_slideSafety, -0.1f, dt);
                if (_slideSafety <= -0.1f)
                {
                    StopSlide(true);
                    return;
                }
            }
            else
            {
                _slideSafety = 0f;
            }

            // Sideways steering toward input.
            var inputDirection = InputDirection();
            var sideways = Vector3.Cross(Vector3.up, FlatAimDirection());
            float steer = Vector3.Dot(inputDirection, sideways);
            // Vertical velocity is not touched, so the slide follows slopes and falls under
            // gravity.
            var velocityUk = SlideDirection * (UkSlide * speedMultiplier * SprintSpeedFactor) + sideways * (steer * UkSlideSteer);
            var velocity = FromUk(velocityUk);
            Motor.velocity = new Vector3(velocity.x, Motor.velocity.y, velocity.z);
        }

        // Logs slide decisions off the ground (rate-limited).
        float _nextAirSlideLog;
        void LogAirSlide(string what)
        {
            if (Time.time < _nextAirSlideLog)
                return;
            _nextAirSlideLog = Time.time + 1f;
            UnityEngine.Debug.Log($"[UltrakillV1] Air slide check: {what}: grounded={Motor.isGrounded} airTime={_airTime:F3} " +
                $"sinceGroundJump={Time.time - _groundJumpTime:F3} groundWithin={GroundWithin(SlideMaxGroundDistance)} " +
                $"velocity={Motor.velocity} lastLaunch={Time.time - _externalLaunchTime:F2}s ago ({_lastLaunchCause}) " +
                $"ground={(Motor.Motor.GroundingStatus.GroundCollider ? Motor.Motor.GroundingStatus.GroundCollider.name : "none")}");
        }

        void StartSlide()
        {
            if (IsDashing) IsDashing = false;
            _slideEndSnapTimer = 0f;
            IsSliding = true;
            _slideSafety = 1f;
            SlideDirection = InputOrForward();
            Modules.ModSounds.StartLoop(Modules.ModSounds.SlideLoop, gameObject);
            _slideFx = AttachEffect(Modules.ModAssets.UkSlideTemplate, Body.footPosition + SlideDirection * 5.2f, Quaternion.LookRotation(-SlideDirection));
        }

        void StopSlide(bool snapToWalk)
        {
            IsSliding = false;
            Modules.ModSounds.StopLoop(Modules.ModSounds.SlideLoop, gameObject);
            DetachEffect(ref _slideFx);
            // Stored in V1 units; a faster run-up than the slide speed is kept for the slide super
            // jump.
            _velocityAfterSlide = SlideDirection * Mathf.Max(UkSlide, _preDashVelocity.magnitude);
            // A slide that ends by itself drops to walk speed shortly afterwards.
            _slideEndSnapTimer = snapToWalk ? 0.032f : 0f;
        }

        void UpdateSlideEndSnap(float dt)
        {
            if (_slideEndSnapTimer <= 0f)
                return;
            _slideEndSnapTimer -= dt;
            // A new slide or dash since the stop cancels the snap.
            if (_slideEndSnapTimer > 0f || IsSliding || IsDashing)
                return;
            var walk = FromUk(SlideDirection * UkWalk);
            Motor.velocity = new Vector3(walk.x, Motor.velocity.y, walk.z);
        }

        // ------------------------------------------------------------------
        // Jump.
        // ------------------------------------------------------------------
        float JumpPowerScale
        {
            get
            {
                if (!Body || !(Body.baseJumpPower > 0f)) return 1f;
                // Jump Boost items raise jumpPower.
                return Mathf.Max(0.1f, Body.jumpPower / Body.baseJumpPower);
            }
        }

        public bool TryJump()
        {
            // A rocket ride counts as grounded: the press ends the ride and remembers its
            // speed as the pre-slide speed.
            bool bounced = false;
            if (RidingRocket)
            {
                var rideSpeed = RidingRocket.SpeedUk;
                RidingRocket.EndRide();
                Motor.velocity = Vector3.zero;
                _jumpCooldown = 0f;
                _preSlideSpeed = rideSpeed / UkSlide;
                _preSlideDelay = 0.2f;
                bounced = true;
            }
            // Coyote jump: within 0.2 s of leaving the ground, but only if V1 has not already
            // jumped.
            if (!(bounced || Motor.isGrounded || (_airTime < CoyoteTime && !_jumpedSinceGrounded)))
                return false;
            // Returns true so the caller sees the press handled and does not try a wall jump with
            // it.
            if (_jumpCooldown > 0f)
                return true; // still in the cooldown: the key press is swallowed

            var velocityUk = VelocityUk();
            velocityUk.y = 0f;
            // True when the jump came within four frames after releasing the slide; then a dash
            // does not consume a dash jump.
            bool midJump = _jumpPressTime - _slideReleaseTime < SsjFrame * SsjMaxFrames && _jumpPressTime >= _slideReleaseTime;

            if (IsSliding) // slide jump
            {
                velocityUk.y = UkSlideJump;
                velocityUk += WaxQuailBoostUk();
                StopSlide(false);
            }
            else if (IsDashing && !midJump) // dash jump
            {
                if (Stamina >= DashCost)
                {
                    Stamina -= DashCost;
                    Modules.ModSounds.Play(Modules.ModSounds.Dash, gameObject, 1f, 1f);
                }
                else
                {
                    // Without stamina the jump keeps only walk speed along the input.
                    velocityUk = InputDirection() * UkWalk;
                }
                velocityUk.y = UkDashJump;
            }
            else if (_superJumpChance > 0f || _extraJumpChance > 0f) // super jump after a slam
            {
                // Force 1 gives 3 steps (32.4 units/s); each extra force adds a step; from 5.5 on
                // a flat 12.5 steps (135).
                velocityUk.y = UkSuperJumpStep * (SlamForce < 5.5f ? 3f + (SlamForce - 1f) : 12.5f);
                RoR2.EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact"),
                    new RoR2.EffectData { origin = transform.position, scale = 2f }, true);
            }
            else
            {
                velocityUk.y = UkJump;
            }

            IsDashing = false;
            _slideEndSnapTimer = 0f;

            _superJumpChance = 0f;
            _extraJumpChance = 0f;
            // Spent on any jump, so the next super jump needs a new slam.
            SlamForce = 0f;

            // Bonus halves with each frame: frame 1 gives 1 × 0.5 × 16.5 × 3 = 24.75 units/s,
            // frame 2 gives 12.4.
            velocityUk = TrySsj(velocityUk, SlideDirection, 0.5f, k => 1f / Mathf.Pow(2f, k - 1));
            // Scaled after the super jump so Jump Boost only affects the vertical part.
            velocityUk.y *= JumpPowerScale;

            LaunchUk(velocityUk);
            _jumpCooldown = JumpCooldown;
            _jumpingTimer = JumpingTime;
            _jumpedSinceGrounded = true;
            _groundJumpTime = Time.time;
            _airTime = 0f;
            Motor.jumpCount++;
            RoR2.Util.PlaySound("Play_char_jump", gameObject);
            Body.TriggerJumpEventGlobally();
            return true;
        }

        // Wax Quail adds a horizontal boost along the slide direction to slide jumps.
        Vector3 WaxQuailBoostUk()
        {
            int stacks = Body.inventory ? Body.inventory.GetItemCountEffective(RoR2.RoR2Content.Items.JumpBoost) : 0;
            if (stacks <= 0) return Vector3.zero;
            // Grows with the square root of the stacks: 4 stacks give twice the boost of 1.
            float speed = UnityEngine.Mathf.Sqrt(10f * stacks * Body.acceleration * 0.25f);
            return SlideDirection.normalized * (speed / HScale);
        }

        // Slide super jump: a jump pressed within 0.032 s of releasing the slide key carries
        // the slide speed plus a bonus that falls off with each timing frame.
        Vector3 TrySsj(Vector3 velocityUk, Vector3 direction, float speedMultiplier, System.Func<int, float> falloff)
        {
            float elapsed = _jumpPressTime - _slideReleaseTime;
            if (elapsed < 0f || elapsed >= SsjFrame * SsjMaxFrames)
                return velocityUk;
            // Cleared so one release can never feed a second super jump.
            _slideReleaseTime = -10f; // one release, one super jump
            // Frames count from 1; a press in the first 8 ms counts as frame 1.
            int frame = (int)(elapsed / SsjFrame) + 1;
            float bonus = falloff(frame) * speedMultiplier * UkWalk * 3f;
            var target = direction.normalized * (_velocityAfterSlide.magnitude + bonus);
            // Horizontal speed is capped at 100 units/s unless the vertical speed is larger.
            float cap = Mathf.Max(UkMaxSsjSpeed, Mathf.Abs(velocityUk.y));
            return Vector3.ClampMagnitude(new Vector3(target.x, velocityUk.y, target.z), cap);
        }

        // ------------------------------------------------------------------
        // Wall jump.
        // ------------------------------------------------------------------
        public bool TryWallJump()
        {
            if (Motor.isGrounded || WallJumpsRemaining <= 0 || _jumpCooldown > 0f) return false;
            if (!CheckWallContact(out var wallNormal)) return false;

            WallJumpsRemaining--;
            _jumpingTimer = JumpingTime;
            // Shorter than the ground cooldown so wall jumps can follow each other quickly.
            _jumpCooldown = 0.1f;
            Modules.ModSounds.Play(Modules.ModSounds.WallJump, gameObject, 1f, 1f);
            // A wall jump during a slam stores the slam energy.
            if (IsSlamming) _slamStorage = true;

            Vector3 velocityUk;
            Vector3 dir;
            var flat = Flat(wallNormal);
            dir = flat.normalized;
            if (IsSliding || Time.time - _slideReleaseTime < SsjFrame * SsjMaxFrames)
            {
                // While sliding, the slide mirrors off the wall (blended with the wall normal)
                // and keeps its speed, and the slide super jump is re-triggered.
                var currentUk = VelocityUk();
                var mirrored = Vector3.Reflect(SlideDirection, dir);
                flat = Flat(mirrored);
                // Leaning 0.35 of the wall normal into the mirror keeps V1 moving away from the
                // wall.
                dir = (flat.normalized + dir * 0.35f).normalized;
                SlideDirection = dir;
                var horizontalAfter = dir * currentUk.magnitude;
                // Pretends a press now so TrySsj measures from the last slide release.
                _jumpPressTime = Time.time;
                // Falloff (5 - k) / 4: frame 1 gives 1, frame 4 gives 0.25 of 0.75 × 16.5 × 3.
                horizontalAfter = TrySsj(horizontalAfter, dir, 0.75f, k => (4 - k + 1f) / 4f);
                // Never lower than 15 units/s upward, but a faster rise is kept.
                horizontalAfter.y = Mathf.Max(currentUk.y, UkWallJumpMinUp);
                _windState = 0.5f;
                velocityUk = horizontalAfter;
            }
            else
            {
                IsDashing = false;
                // Along the wall normal plus a flat push up, replacing the vertical velocity.
                velocityUk = dir * UkWallJump + Vector3.up * UkWallJump;
            }
            velocityUk.y *= JumpPowerScale;

            LaunchUk(velocityUk);
            RoR2.EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact"),
                new RoR2.EffectData { origin = transform.position, rotation = Quaternion.LookRotation(wallNormal) }, true);
            Body.TriggerJumpEventGlobally();
            return true;
        }

        bool CheckWallContact(out Vector3 wallNormal)
        {
            wallNormal = Vector3.zero;
            var aim = FlatAimDirection();
            // Eight rays 45° apart, starting at the aim; the first wall found wins.
            for (int i = 0; i < 8; i++)
            {
                var direction = Quaternion.AngleAxis(i * 45f, Vector3.up) * aim;
                if (Physics.Raycast(transform.position, direction, out var hit, WallCheckDistance, LayerIndex.world.mask) &&
                    Mathf.Abs(hit.normal.y) < 0.5f)
                {
                    wallNormal = hit.normal;
                    return true;
                }
            }
            return false;
        }

        // ------------------------------------------------------------------
        // Slam: a fast dive that gains force while falling; landing fires a shockwave and
        // opens the super jump windows. Going up without slam storage cancels it.
        // ------------------------------------------------------------------
        public bool IsSlamming;
        public float SlamForce;
        bool _slamStorage;
        bool _slamQueued;
        string _slamRefusal = "";

        void UpdateSlam(float dt)
        {
            if (_slamQueued)
            {
                _slamQueued = false;
                TryStartSlam();
                if (!IsSlamming) LogSlam($"slam pressed: refused ({_slamRefusal})", force: true);
            }
            if (!IsSlamming) return;

            // Being pushed up ends the slam unless its energy is stored by a wall jump.
            if (!_slamStorage && Motor.velocity.y > 0f)
            {
                CancelSlam();
                SlamForce = 0f;
                // Keeps the follow-up air control on as for a launch.
                _jumpingTimer = LaunchJumpingTime;
                return;
            }

            SlamForce += SlamForceRate * dt;
            if (!_slamStorage)
            {
                // While stored the dive is not forced, letting the wall jump carry V1 up.
                SetVelocityUk(Vector3.down * UkSlam);
            }
            if (Motor.isGrounded)
            {
                EndSlam();
            }
        }

        void TryStartSlam()
        {
            // Needs some air time and no ground within reach.
            if (Motor.isGrounded || IsSlamming || _airTime < SlamMinAirTime)
            {
                _slamRefusal = $"grounded={Motor.isGrounded} slamming={IsSlamming} airTime={_airTime:F3}";
                return;
            }
            // Within 1.04 m of the ground (2 V1 units) the press slides instead of slamming.
            if (GroundWithin(SlamMinGroundDistance))
            {
                _slamRefusal = $"ground within {SlamMinGroundDistance:F2} m";
                return;
            }
            _slamRefusal = "";
            IsDashing = false;
            if (IsSliding) StopSlide(false);
            IsSlamming = true;
            _slamStorage = false;
            SlamForce = 1f;
            _fallFx = AttachLocalEffect(Modules.ModAssets.UkFallTemplate);
            SetVelocityUk(Vector3.down * UkSlam);
        }

        bool GroundWithin(float distance)
        {
            const float footOffset = UkUnit; // the ray starts this far above the feet
            var origin = Body.footPosition + Vector3.up * footOffset;
            // The ray starts 0.52 m above the feet so ground the feet already touch is not missed.
            float length = distance + footOffset;
            return Physics.Raycast(origin, Vector3.down, out _, length,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        void CancelSlam()
        {
            IsSlamming = false;
            _slamStorage = false;
            DetachEffect(ref _fallFx);
        }

        // Landing: opens the super jump window, hands the slam force to the pre-slide speed
        // and fires the shockwave.
        void EndSlam()
        {
            IsSlamming = false;
            _slamStorage = false;
            DetachEffect(ref _fallFx);
            _superJumpChance = SuperJumpWindow;
            // Landing hands the slam force to the next slide as its speed multiplier.
            _preSlideSpeed = SlamForce;
            _preSlideDelay = 0.2f;
            CreateSlamShockwave();
        }

        void UpdateSlamWindows(float dt)
        {
            if (_superJumpChance > 0f)
            {
                _superJumpChance -= dt;
                // The extra window opens only after the super jump window has run out.
                if (_superJumpChance <= 0f) _extraJumpChance = ExtraJumpWindow;
            }
            else if (_extraJumpChance > 0f)
            {
                _extraJumpChance -= dt;
                // The slam force is dropped once the extra window runs out, unless slamming again.
                if (_extraJumpChance <= 0f && !IsSlamming) SlamForce = 0f;
            }
        }

        void CreateSlamShockwave()
        {
            // Radius and damage grow with the slam force above its starting value.
            float forceAboveBase = Mathf.Max(0f, SlamForce - 1f) / 5f;
            // Radius 10 m, plus 8 m per step, up to 22 m. Example: force 3.5 gives 0.5 → 14 m.
            float radius = Mathf.Clamp(10f + forceAboveBase * 8f, 10f, 22f);
            // Damage 2× to 6× the body's damage; the same force 3.5 gives 3×.
            float scale = Mathf.Clamp(2f + forceAboveBase * 2f, 2f, 6f);
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = TeamComponent.GetObjectTeam(gameObject),
                position = transform.position,
                radius = radius,
                baseDamage = Body.damage * scale,
                baseForce = 0f,
                crit = Body.RollCrit(),
                damageType = DamageType.Stun1s,
                falloffModel = BlastAttack.FalloffModel.SweetSpot,
                procCoefficient = 0.8f,
            }.Fire();
            Modules.V1SlamLaunch.Request(gameObject, Body.footPosition, radius, SlamForce);
            Modules.ModSounds.Play(Modules.ModSounds.SlamImpact, gameObject, 1f, 1f);
            var footPosition = Body.footPosition;
            if (Modules.ModAssets.UkDustEffect)
            {
                RoR2.EffectManager.SpawnEffect(Modules.ModAssets.UkDustEffect,
                    new RoR2.EffectData { origin = footPosition }, true);
            }
            else
            {
                RoR2.EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/ParentSlamEffect"),
                    new RoR2.EffectData { origin = footPosition, scale = radius }, true);
            }
            var wave = Modules.ModAssets.UkShockwaveEffect ? Modules.ModAssets.UkShockwaveEffect : Modules.ModAssets.SlamShockwaveEffect;
            if (wave)
            {
                RoR2.EffectManager.SpawnEffect(wave, new RoR2.EffectData { origin = footPosition, scale = radius }, true);
            }
        }

        public void ExplosionLaunch(Vector3 center, float radius, float ukSize, bool rocketJump = false)
        {
            if (!Motor || radius <= 0f) return;
            if (RidingRocket) return; // ride lock
            // Rocket jumps launch at most once per 0.5 s and weaken with each rocket jump
            // of the arc.
            float multiplier = 1f;
            if (rocketJump)
            {
                if (_safeExplosionLaunchCooldown > 0f) return;
                // Each rocket jump in one arc is weaker: 0.5, 0.375, 0.3 and so on.
                multiplier = 1.5f / (_rocketJumps + 3f);
                _rocketJumps++; // resets on the next landing
                _safeExplosionLaunchCooldown = 0.5f;
                _windState = 0.75f;
            }
            var direction = transform.position - center;
            var flat = Flat(direction);
            // Less than 0.13 m off centre horizontally pushes straight up, so a blast at the feet
            // launches vertically.
            var normal = flat.sqrMagnitude < 0.0169f ? Vector3.up : direction.normalized;
            // During the jumping timer any blast in range gives the full push.
            float proximity = _jumpingTimer > 0f ? 1f
                : Mathf.Clamp01(1f - direction.magnitude / radius);
            float forceUk = UkExplosionLaunchPerSize * ukSize * proximity * multiplier;
            if (forceUk <= 0f) return;

            if (IsSlamming) CancelSlam();
            IsDashing = false;
            if (IsSliding) StopSlide(false);

            var velocity = Flat(normal) * forceUk;
            // Never less than half the push upward, and a faster rise is kept.
            velocity.y = Mathf.Max(VelocityUk().y, 0.5f * forceUk);
            LaunchUk(velocity);
            _jumpingTimer = LaunchJumpingTime;
            _jumpCooldown = JumpCooldown;
        }

        void LaunchUk(Vector3 velocityUk)
        {
            Motor.Motor.ForceUnground(0.1f);
            SetVelocityUk(velocityUk);
        }

        GameObject AttachEffect(GameObject template, Vector3 position, Quaternion rotation)
        {
            if (!template) return null;
            var effect = Instantiate(template, position, rotation, transform);
            // Attached effects loop until they are detached.
            foreach (var particle in effect.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = particle.main;
                main.loop = true;
                particle.Play(true);
            }
            return effect;
        }

        // Places the template at its local offset (in V1 units) relative to the facing.
        GameObject AttachLocalEffect(GameObject template)
        {
            if (!template) return null;
            var local = template.transform.localPosition * UkUnit;
            var aim = FlatAimDirection();
            var position = transform.position + Vector3.up * local.y + aim * local.z
                + Vector3.Cross(Vector3.up, aim) * local.x;
            return AttachEffect(template, position, Quaternion.LookRotation(aim) * template.transform.localRotation);
        }

        static void DetachEffect(ref GameObject instance)
        {
            if (instance)
            {
                // Stopping emission lets live particles age out before the instance goes.
                foreach (var ps in instance.GetComponentsInChildren<ParticleSystem>(true))
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // Destroyed after 1.5 s so particles already emitted can fade.
                Destroy(instance, 1.5f);
            }
            // The reference is always cleared, so a second detach does nothing.
            instance = null;
        }
    }
}

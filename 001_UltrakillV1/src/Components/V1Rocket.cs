/*
 * A player-fired rocket that flies at a fixed speed, can be frozen by its launcher, steered toward
 * magnets, ridden by its owner, and blown up by contact, by chained explosions or by age. Spawn
 * builds the object and opens a network mirror. OnEnable registers the rocket in All, which the
 * static helpers and launcher-wide freezes scan. FixedUpdate is the authoritative simulation: it
 * syncs freeze state, turns toward magnets, picks a velocity, checks for a ride, sweeps for hits
 * and advances the position. Update and LateUpdate only draw and steer. Riding is shared with
 * V1MovementController through BeginRide, RideEnded and RiderFeetPosition.
 */
using System.Collections.Generic;
using RoR2;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    public class V1Rocket : V1Explosive
    {
        public const float UkSpeed = 100f;
        public const float Lifetime = 30f;
        /// <summary>
        /// Passed to RequestExplosion as a separate radius argument; harmless blasts pass 0
        /// instead.
        /// </summary>
        public const float UkRadius = 0.35f;
        /// <summary>
        /// Seconds of accumulated frozen time before the rocket levels up.
        /// </summary>
        public const float LevelUpTime = 1f;
        public const float MagnetTurnSpeed = 180f;
        public const float RideSpeedFactor = 0.65f;
        /// <summary>
        /// Ride distances are in Uk units and get multiplied by UkUnit. Entering needs feet within
        /// 2.25, but the check only re-arms beyond 3, so the player does not flicker in and out at
        /// the edge.
        /// </summary>
        public const float UkRideRange = 2.25f;
        public const float UkRideLeaveRange = 3f;
        public const float UkRideBreakDistance = 5f;
        public const float SteerSpeed = 165f;
        public const float UkRideDownSpeed = 100f;
        /// <summary>
        /// Blast-size multipliers used by Explode: 1.5 for big or frozen rockets, 2.5 for super
        /// explosions that are also big.
        /// </summary>
        public const float BigMultiplier = 1.5f;
        public const float SuperBigMultiplier = 2.5f;
        /// <summary>
        /// Blast size of a super explosion, compared with 6 for a normal one and 8 for a harmless
        /// one.
        /// </summary>
        public const float UkSuperSize = 12f;
        public const float VisualBlendTime = 0.12f;

        /// <summary>
        /// Static registry kept by OnEnable/OnDisable. An exploded rocket stays listed until
        /// Destroy takes effect, so readers check _exploded as well as null.
        /// </summary>
        public static readonly List<V1Rocket> All = new List<V1Rocket>();

        public GameObject Owner;
        public int MirrorId;     // the rocket's handle in the V1Network mirrors -- set at spawn

        private V1RocketLauncher _launcher;
        private V1MovementController _rider;
        private TeamIndex _team;
        private bool _crit;
        private Vector3 _position;     // authority: advanced in FixedUpdate
        private Vector3 _previousPosition;
        private Vector3 _velocity;     // u/s

        // The rocket moves in FixedUpdate; the transform is blended between the last two steps
        // each rendered frame, and the offset from the viewmodel muzzle fades out shortly after spawn.
        private Transform _model;
        private Vector3 _modelPosition;
        /// <summary>
        /// Radius of the random jitter added to the model each frame while ridden.
        /// </summary>
        public const float RideTremble = 0.03f;
        /// <summary>
        /// World offset from the spawn origin to the viewmodel muzzle. Update fades it to zero over
        /// VisualBlendTime.
        /// </summary>
        private Vector3 _visualOffset;
        private float _age;

        public bool Riding { get; private set; }
        public bool LevelledUp { get; private set; }

        private bool _frozen;
        private bool _rideable;        // set by the first freeze
        private float _timeFrozen;
        private bool _hasBeenRidden;   // the +gravity-per-ride ramp counts each rocket's first ride
        private bool _exploded;

        private Quaternion _sentRotation; // the mirror only learns of redirects past an angle gate
        /// <summary>
        /// Earliest Time.time at which another redirect may be sent, so redirects go out at most
        /// every 0.1 s.
        /// </summary>
        private float _nextRedirect;

        private GameObject _freezeEffect;
        private GameObject _levelUpEffect;
        /// <summary>
        /// Starts negative because the ride blend uses Max(0, _downpull). At the minimum rate of
        /// 1/4.5 per second, a level ride holds its course about 2.25 s before it starts sinking.
        /// </summary>
        private float _downpull = -0.5f;
        /// <summary>
        /// Starts true, so an owner already near the tip has to leave the range, land or rise
        /// before a ride can begin.
        /// </summary>
        private bool _playerInRidingRange = true;

        public float DamageMultiplier = 1f; // applied to base damage at explosion time

        /// <summary>
        /// Speed in Uk units per second, e.g. 52 u/s divided by UkUnit.
        /// </summary>
        public float SpeedUk => _velocity.magnitude / V1MovementController.UkUnit;
        public static int CountOwnedBy(GameObject owner)
        {
            int count = 0;
            foreach (var rocket in All)
                if (rocket && rocket.Owner == owner && !rocket._exploded) count++;
            return count;
        }

        /// <summary>
        /// Flies along direction at 52 u/s, the flight speed also used in FixedUpdate and
        /// SendRedirect. Without a template it falls back to a bare GameObject.
        /// </summary>
        public static V1Rocket Spawn(GameObject owner, Vector3 origin, Vector3 direction, bool crit)
        {
            var rotation = Util.QuaternionSafeLookRotation(direction);
            var template = ModAssets.UkRocketTemplate;
            var go = template ? Object.Instantiate(template, origin, rotation) : new GameObject("V1Rocket");
            // Needed for the bare-GameObject path, which does not get the position and rotation
            // from Instantiate.
            go.transform.SetPositionAndRotation(origin, rotation);
            go.SetActive(true);
            // Clear whatever the template's trails still carry.
            foreach (var trail in go.GetComponentsInChildren<TrailRenderer>(true)) trail.Clear();

            var rocket = go.AddComponent<V1Rocket>();
            rocket.Owner = owner;
            rocket._launcher = owner ? owner.GetComponent<V1RocketLauncher>() : null;
            rocket._team = TeamComponent.GetObjectTeam(owner);
            rocket._crit = crit;
            rocket._position = origin;
            rocket._previousPosition = origin;
            rocket._velocity = rotation * Vector3.forward * 52f;

            var marker = V1ViewmodelController.LocalMuzzle;
            if (marker && owner && owner.GetComponent<V1ViewmodelController>())
                rocket._visualOffset = marker.position - origin;
            // The id is taken before SpawnMirror so every later Stop, Redirect and Remove event
            // addresses the same mirror.
            rocket.MirrorId = V1Network.NextId();
            rocket._sentRotation = rotation;
            V1Network.SpawnMirror(owner, rocket.MirrorId, V1Network.MirrorKind.Rocket, origin, rocket._velocity);

            ModSounds.StartLoop(ModSounds.RocketLoop, go);
            ModSounds.SetLoop(ModSounds.RocketLoop, go, 1f, 0.5f);

            return rocket;
        }

        /// <summary>
        /// Runs inside AddComponent, before Spawn fills in owner data, so it only looks up child
        /// objects by name.
        /// </summary>
        private void Awake()
        {
            var effect = transform.Find("FreezeEffect");
            _freezeEffect = effect ? effect.gameObject : null;
            var levelUp = transform.Find("LevelUpEffect");
            _levelUpEffect = levelUp ? levelUp.gameObject : null;
            _model = transform.Find("Model");
            // Rest position that Update jitters around while riding.
            if (_model) _modelPosition = _model.localPosition;
        }

        protected override void OnEnable() { base.OnEnable(); All.Add(this); }
        protected override void OnDisable() { base.OnDisable(); All.Remove(this); }

        /// <summary>
        /// Ending the ride here keeps a rider from staying attached to a destroyed rocket.
        /// </summary>
        private void OnDestroy()
        {
            ModSounds.StopLoop(ModSounds.RocketLoop, gameObject);

            if (Riding) EndRide();
            if (_launcher) _launcher.RocketGone();
        }

        /// <summary>
        /// Ridden rockets cannot be targeted, so another blast cannot detonate the rocket the
        /// player stands on.
        /// </summary>
        public override bool Targetable => !_exploded && !Riding;

        public override Vector3 Center => _position;

        /// <summary>
        /// big=true and not super, so a chained blast has size 6 × 1.5 = 9.
        /// </summary>
        public override void Detonate(GameObject attacker, Hit hit)
        {
            // Chained explosions blow the rocket up big.
            Explode(false, false, true);
        }

        // Called across all of an owner's rockets when its launcher freezes or thaws.
        public static void SetFrozen(GameObject owner, bool frozen)
        {
            foreach (var rocket in All)
                if (rocket && rocket.Owner == owner) rocket.ApplyFrozen(frozen);
        }

        /// <summary>
        /// Does nothing when the state is unchanged or the rocket has exploded. The first freeze
        /// makes the rocket rideable for good and tells the mirror to stop. Thawing sends a
        /// Redirect so the mirror resumes along the current heading.
        /// </summary>
        private void ApplyFrozen(bool frozen)
        {
            if (frozen == _frozen || _exploded) return;
            _frozen = frozen;
            if (_freezeEffect) _freezeEffect.SetActive(frozen);

            if (frozen)
            {
                _rideable = true;
                V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Stop, _position, default);
            }
            else
            {
                SendRedirect();
            }
        }

        private void FixedUpdate()
        {
            if (_exploded) return;
            float dt = Time.fixedDeltaTime;
            _age += dt;
            // A rocket that outlives Lifetime is removed without a blast, but the mirror is still
            // told to remove it.
            if (_age > Lifetime)
            {
                V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Remove, _position, default);
                Destroy(gameObject);
                return;
            }

            // The freeze state is read from the launcher every step; a missing launcher counts as
            // thawed.
            bool frozenNow = _launcher && _launcher.Frozen;
            ApplyFrozen(frozenNow);

            // Magnets turn the rocket before the velocity is taken from transform.forward, so the
            // turn applies this step.
            FollowMagnets();

            float speed = 52f;
            if (_frozen)
            {
                _velocity = Vector3.zero;
                _timeFrozen += dt;
                // _timeFrozen is never reset, so separate short freezes add up toward the
                // one-second level-up.
                if (_timeFrozen >= LevelUpTime && !LevelledUp) LevelUp();
            }
            else if (Riding)
            {
                var rideVelocity = transform.forward * (speed * RideSpeedFactor);
                // Riding flies forward at 52 × 0.65 = 33.8 u/s, blended toward straight down at 52
                // u/s by _downpull, which Lerp clamps to 1.
                _velocity = Vector3.Lerp(rideVelocity, Vector3.down * 52f, Mathf.Max(0f, _downpull));
                // Pointing upward raises the factor above 1. Heading straight up (y = 1) doubles
                // the growth to 2/4.5 per second.
                _downpull += dt / 4.5f * Mathf.Max(1f, 1f + _velocity.normalized.y);
            }
            else
            {
                _velocity = transform.forward * speed;
            }

            if (!Riding) CheckRideStart();

            _previousPosition = _position;
            Vector3 move = _velocity * dt;
            float distance = move.magnitude;
            // A frozen rocket has zero velocity, so the distance guard skips the sweep and the
            // normalisation by zero.
            if (distance > 1e-4f && Sweep(_position, move / distance, distance, out var hit, out var hurtBox))
            {
                // Pull back by the rocket's radius so the blast sphere reaches what it hit.
                _position = hit.point - move / distance * 0.182f;
                transform.position = _position;

                if (hurtBox) HitEnemy(hurtBox);
                else Explode(true, false, false);
                return;
            }

            // Runs after the sweep. If the rider's capsule would hit world geometry next step, the
            // rocket blows up harmlessly instead of pushing the rider into it.
            if (Riding && RiderBlocked()) { Explode(true, false, false); return; }

            // Only the simulated position moves here; Update places the transform.
            _position += move;

            // A redirect is sent only when the heading has drifted over 2° from the last one sent
            // and the 0.1 s gap has passed.
            if (!_frozen && Time.time >= _nextRedirect && Quaternion.Angle(_sentRotation, transform.rotation) > 2f) SendRedirect();
        }

        private void Update()
        {
            if (_exploded) return;
            // Fraction of the current fixed step already elapsed, e.g. 0.01 s into a 0.02 s step
            // gives 0.5, halfway between the last two positions.
            float blend = Mathf.Clamp01((Time.time - Time.fixedTime) / Time.fixedDeltaTime);
            // 1 at spawn and 0 from 0.12 s on; at 0.06 s half the muzzle offset remains.
            float offsetWeight = 1f - Mathf.Clamp01(_age / VisualBlendTime);
            transform.position = Vector3.Lerp(_previousPosition, _position, blend) + _visualOffset * offsetWeight;
            if (_model)
                _model.localPosition = Riding
                    ? _modelPosition + _model.parent.InverseTransformVector(Random.insideUnitSphere * RideTremble)
                    : _modelPosition;
        }

        private void LateUpdate()
        {
            // Steering happens per rendered frame: forward/back input pitches and left/right yaws,
            // at 165° per second at full input.
            if (!Riding || _exploded || !_rider) return;
            var inputBank = _rider.InputBank;
            var move = inputBank ? inputBank.rawMoveData : Vector2.zero;
            transform.Rotate(move.y * Time.deltaTime * SteerSpeed, move.x * Time.deltaTime * SteerSpeed, 0f, Space.Self);
            // Don't permit the player to fly too far away from the rocket (otherwise they could waveland to blow themselves up)
            if (Vector3.Distance(_position, _rider.transform.position) > 2.6f + _velocity.magnitude * Time.deltaTime + 2f)
                EndRide();
        }

        /// <summary>
        /// The mirror gets the nominal speed along forward (52, or 33.8 when riding), not the
        /// downpull-blended _velocity.
        /// </summary>
        private void SendRedirect()
        {
            _sentRotation = transform.rotation;
            _nextRedirect = Time.time + 0.1f;
            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Redirect, _position,
                transform.forward * (52f * (Riding ? RideSpeedFactor : 1f)));
        }

        private void LevelUp()
        {
            LevelledUp = true;
            if (_levelUpEffect) _levelUpEffect.SetActive(true);
            ModSounds.Play(ModSounds.RocketLevelUp, gameObject, 3f, 1f);
        }

        // Turn toward a magnet of the owner's that contains the rocket, preferring one on an enemy
        // in line of sight: at 180 deg/s while flying, instantly while frozen.
        private void FollowMagnets()
        {
            // first is the first owned magnet in Active order that contains the rocket. hostile is
            // overwritten, so the last enemy-bound magnet with a clear world line wins.
            V1Magnet first = null, hostile = null;
            foreach (var magnet in V1Magnet.Active)
            {
                if (!magnet || magnet.Owner != Owner || !magnet.Contains(_position)) continue;
                if (!first) first = magnet;
                if (magnet.OnEnemy && !Physics.Linecast(_position, magnet.Center, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) hostile = magnet;
            }
            var target = hostile ? hostile : first;
            if (!target) return;
            var want = target.Center - _position;
            // Skips a near-zero direction, which LookRotation cannot turn into a rotation.
            if (want.sqrMagnitude < 1e-4f) return;
            var goal = Quaternion.LookRotation(want);
            // In flight the turn is capped at 180° × fixedDeltaTime per step, e.g. 3.6° at 0.02 s.
            transform.rotation = _frozen ? goal : Quaternion.RotateTowards(transform.rotation, goal, Time.fixedDeltaTime * MagnetTurnSpeed);
        }

        // Sweeps the rocket along this step's path; the nearest living enemy or world surface wins.
        private bool Sweep(Vector3 origin, Vector3 direction, float distance, out RaycastHit result, out HurtBox hurtBox)
        {
            // SphereCastAll gives no order, so hits are sorted nearest-first. Skipped hurtboxes
            // (dead, the owner, or the owner's team) do not end the search, and neither do world
            // triggers.
            result = default;
            hurtBox = null;
            float radius = 0.182f;
            var hits = Physics.SphereCastAll(origin, radius, direction, distance,
                LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var hit in hits)
            {
                var box = hit.collider.GetComponent<HurtBox>();
                if (box)
                {
                    var health = box.healthComponent;
                    if (health && health.alive && health.gameObject != Owner && box.teamIndex != _team)
                    {
                        result = hit;
                        // Unity reports a zero point for shapes already overlapping at the cast
                        // start, so the origin is used instead.
                        if (result.point == Vector3.zero) result.point = origin;
                        hurtBox = box;
                        return true;
                    }
                    continue;
                }
                // Tests the collider's layer bit against the world mask, so hits on other layers
                // are passed over.
                if ((LayerIndex.world.mask & (1 << hit.collider.gameObject.layer)) != 0 && !hit.collider.isTrigger)
                {
                    result = hit;
                    if (result.point == Vector3.zero) result.point = origin;
                    return true;
                }
            }
            return false;
        }

        // A levelled-up, ridden or airborne-target hit is empowered: it hurts magnets on the enemy
        // more and explodes as a super explosion.
        private void HitEnemy(HurtBox hurtBox)
        {
            var health = hurtBox.healthComponent;
            var body = health ? health.body : null;
            var motor = body ? body.characterMotor : null;
            // Targets without a motor never count as airborne.
            bool airborne = motor && !motor.isGrounded && !motor.isFlying;
            bool empowered = LevelledUp || Riding || airborne;

            foreach (var magnet in V1Magnet.Active)
            {
                // Magnets on this enemy lose 2 when the hit is empowered, otherwise 1.
                if (magnet && magnet.OnEnemy == health) magnet.DamageMagnet(empowered ? 2f : 1f);
            }

            Explode(false, empowered, false);
        }

        public void Explode(bool harmless, bool super, bool big)
        {
            // The guard makes repeated calls from sweeps, chains or rider checks blow up only
            // once.
            if (_exploded) return;
            _exploded = true;
            if (Riding) EndRide();

            // Size table: harmless 8, super 12, otherwise 6. Super plus big gives 12 × 2.5 = 30.
            // Otherwise big or frozen gives ×1.5, e.g. a frozen super blast is 18 and a frozen
            // harmless one is 12.
            float blast = harmless ? 8f : super ? UkSuperSize : 6f;
            if (super && big) blast *= SuperBigMultiplier;
            else if (big || _frozen) blast *= BigMultiplier;
            float radius = V1Explosions.RadiusForUkSize(blast);

            var body = Owner ? Owner.GetComponent<CharacterBody>() : null;
            // E.g. an owner with 12 damage firing a super hit at multiplier 1 deals 12 × 6 × 2 =
            // 144.
            float damage = (body ? body.damage : 12f) * 6f * (super ? 2f : 1f) * DamageMultiplier;
            V1Explosions.RequestExplosion(Owner, _position, radius, damage, _crit, super,
                harmless ? 0f : UkRadius, DamageSource.Primary,
                harmless ? V1Explosions.Flags.Harmless : V1Explosions.Flags.None);

            V1Network.MirrorEventFor(Owner, MirrorId, V1Network.MirrorEventType.Remove, _position, default);
            Destroy(gameObject);
        }

        // The ride: a falling owner whose feet come near the tip of a rocket that has been frozen
        // starts riding it; leaving the range, landing or rising re-arms the check.

        private void CheckRideStart()
        {
            var movement = Owner ? Owner.GetComponent<V1MovementController>() : null;
            var body = movement ? movement.Body : null;
            // Only the side with authority over the owner decides the ride.
            if (!movement || !body || !body.hasEffectiveAuthority || !body.healthComponent || !body.healthComponent.alive) return;
            var motor = movement.Motor;
            if (!motor) return;

            float unit = V1MovementController.UkUnit;
            // Distance is measured to a point one Uk unit ahead of the centre along forward,
            // standing for the tip.
            float distance = Vector3.Distance(body.footPosition, _position + transform.forward * unit);
            bool falling = motor.velocity.y < 0f;

            // A ride starts only when everything here holds and the check is re-armed.
            if (distance < UkRideRange * unit && falling && !motor.isGrounded && _rideable && !movement.RidingRocket)
            {
                if (!_playerInRidingRange) StartRide(movement);
            }
            else if (_playerInRidingRange && (distance > UkRideLeaveRange * unit || motor.isGrounded || !falling))
            {
                _playerInRidingRange = false;
            }
        }

        /// <summary>
        /// Each rocket adds to the rider's count once. From the fourth counted ride, the downward
        /// blend gets a head start: +0.25 on the 4th, +0.5 on the 5th, so those rides sink sooner.
        /// </summary>
        private void StartRide(V1MovementController movement)
        {
            _playerInRidingRange = true;
            Riding = true;
            _rider = movement;
            movement.BeginRide(this);
            ModSounds.Play(ModSounds.RocketRide, gameObject, 0.5f, 1f);

            if (!_hasBeenRidden)
            {
                _hasBeenRidden = true;
                movement.RocketRides++;
                if (movement.RocketRides > 3) _downpull += 0.25f * (movement.RocketRides - 3);
            }
            SendRedirect(); // let the mirror follow the ride
        }

        /// <summary>
        /// Riding is cleared before RideEnded runs, so a re-entrant EndRide returns at the guard.
        /// </summary>
        public void EndRide()
        {
            if (!Riding) return;
            Riding = false;
            var movement = _rider;
            _rider = null;
            if (movement) movement.RideEnded(this);
        }

        // The point where a ridden rocket carries the rider's feet: above the rocket, or just
        // ahead of the tip when something is overhead.
        public Vector3 RiderFeetPosition()
        {
            // The probe is the tip, one Uk unit ahead. If world geometry lies within 4 units along
            // the rocket's up, the feet go to the tip, lowered by the distance to any hit within 2
            // units straight up. Otherwise they sit 2 units above the rocket and 1 ahead.
            float unit = V1MovementController.UkUnit;
            Vector3 probe = _position + transform.forward * unit;
            if (Physics.Raycast(probe, transform.up, 4f * unit, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                if (!Physics.Raycast(probe, Vector3.up, out var floor, 2f * unit, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    return probe;
                return probe + Vector3.down * floor.distance;
            }
            return _position + transform.up * (2f * unit) + transform.forward * unit;
        }

        // Checks a capsule at the rider's next feet position for world geometry.
        private bool RiderBlocked()
        {
            if (!_rider || !_rider.Body) return false;
            var body = _rider.Body;
            // E.g. body radius 0.5 gives r = 0.4 and a bottom sphere 0.5 above the feet. With
            // bestFitRadius 1 the top is at 2 − 0.4 = 1.6, never below the bottom.
            float r = body.radius * 0.8f;
            // Tested where the feet will be after the next fixed step, so the blast comes before
            // contact.
            Vector3 feet = RiderFeetPosition() + _velocity * Time.fixedDeltaTime;
            Vector3 bottom = feet + Vector3.up * (r + 0.1f);
            Vector3 top = feet + Vector3.up * Mathf.Max(r + 0.1f, body.bestFitRadius * 2f - r);
            return Physics.CheckCapsule(bottom, top, r, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        // Shows or hides the frozen look on any rocket visual, including mirrored copies.
        public static void SetFrozenLook(GameObject visual, bool frozen)
        {
            var lookAddOn = visual ? visual.transform.Find("FreezeEffect") : null;
            if (lookAddOn) lookAddOn.gameObject.SetActive(frozen);
        }
    }
}

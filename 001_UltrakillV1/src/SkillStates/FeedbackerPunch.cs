/*
 * Runs a melee punch that opens a parry window, can redirect a nearby shotgun pellet toward the
 * aim point, and then deals one melee hit. OnEnter scales the duration by attack speed and records
 * the punch time. It also finds or creates a ParryZone child and arms it, and on authority tries
 * the pellet boost. FixedUpdate runs parry checks during the first 60% of the duration and fires
 * the melee hit once at the FistCooldown fraction. Authority then returns to the main state at the
 * end, and OnExit disarms the zone. Only the server applies damage; a client with authority just
 * plays the hit sound when a target is in reach.
 */
using EntityStates;
using UltrakillV1.Components;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;

namespace UltrakillV1.SkillStates
{
    /// <summary>
    /// Feedbacker punch: opens a parry window, can boost shotgun pellets, then lands a melee hit.
    /// </summary>
    public class FeedbackerPunch : BaseSkillState
    {
        public const int MaxStamina = 2;
        public const float StaminaPerSecond = 1.25f;
        /// <summary>
        /// Fraction of _duration at which the melee hit fires: with BaseDuration 0.4 and attack
        /// speed 1 the hit lands at fixedAge 0.1.
        /// </summary>
        public const float FistCooldown = 0.25f;

        public static float BaseDuration = 0.4f;
        /// <summary>
        /// Multiplier on damageStat for the melee hit.
        /// </summary>
        public static float DamageCoefficient = 3.5f;
        /// <summary>
        /// Maximum distance of the target search, used alike by the server hit and the client sound
        /// check.
        /// </summary>
        public static float PunchRange = 4.5f;

        private float _duration;
        private bool _hasAttacked;
        /// <summary>
        /// A child object that persists between punches, so each entry reuses it rather than
        /// creating a new one.
        /// </summary>
        private ParryZone _parryZone;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, attack speed 2 gives 0.4 / 2 = 0.2 s, which also shortens the parry
            // window and the hit delay.
            _duration = BaseDuration / attackSpeedStat;

            V1WeaponManager wm = GetComponent<V1WeaponManager>();
            if (wm) wm.LastPunchTime = Time.time;

            // The zone is created only on the first punch and parented to this body, so later
            // punches find it here.
            _parryZone = gameObject.GetComponentInChildren<ParryZone>();
            if (_parryZone == null)
            {
                GameObject parryObj = new GameObject("ParryZone");
                parryObj.transform.SetParent(transform, false);
                _parryZone = parryObj.AddComponent<ParryZone>();
                _parryZone.Owner = gameObject;
            }
            _parryZone.IsActive = true;
            // The zone is armed and reset on every entry because the same object carries over from
            // the previous punch.
            _parryZone.ResetParried();

            ModSounds.Play(ModSounds.PunchSwing, gameObject, 1f, 1f);
            V1ViewmodelController.TryTrigger(gameObject, "Punch");
            PlayAnimation("Gesture, Override", "Punch", "Punch.playbackRate", _duration, 0f);

            // Only the authority attempts the boost, since it depends on the local aim ray.
            if (isAuthority)
                TryBoostShotgunPellet(GetAimRay());
        }

        private void TryBoostShotgunPellet(Ray aimRay)
        {
            // The search sphere sits ParryReach units along the aim and has radius ParryRadius.
            Vector3 center = aimRay.origin + aimRay.direction * _parryZone.ParryReach;
            V1ShotgunPellet pellet = V1ShotgunPellet.FindPunchable(gameObject, center, _parryZone.ParryRadius, aimRay.origin);
            if (!pellet) return;

            // Falls back to a point 1000 units along the aim when the ray hits neither world
            // geometry nor precise entity hurtboxes; triggers are ignored.
            Vector3 target = aimRay.GetPoint(1000f);
            if (Physics.Raycast(aimRay, out RaycastHit hit, 1000f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                target = hit.point;

            Vector3 dir = target - pellet.Position;
            // If the pellet is within 0.1 units of the target (squared length below 0.01), the aim
            // direction replaces the near-zero vector.
            if (dir.sqrMagnitude < 0.01f) dir = aimRay.direction;

            // A boosted pellet carries six times damageStat and its own crit roll.
            pellet.Boost(dir, damageStat * 6f, RollCrit());
            V1Hitstop hs = GetComponent<V1Hitstop>();
            if (hs) hs.ParryFlash(V1Hitstop.ParryDuration);
            ModSounds.Play(ModSounds.PunchHit, gameObject, 1f, 1f);
            V1ViewmodelController.TryPlay(gameObject, "Hook", 0.065f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            Ray aimRay = GetAimRay();
            // Both the authority and the server run parry checks, and each flag is passed through
            // so the zone knows which role it has.
            if (isAuthority || NetworkServer.active)
            {
                // The parry window covers the first 60% of the state, e.g. 0.24 s at base
                // duration.
                if (_parryZone != null && fixedAge <= _duration * 0.6f)
                {
                    _parryZone.CheckAndPerformParry(aimRay, NetworkServer.active, isAuthority);
                }
            }

            // _hasAttacked latches so the hit fires exactly once per punch.
            if (!_hasAttacked && fixedAge >= _duration * FistCooldown)
            {
                _hasAttacked = true;
                FireMeleeHit(aimRay);
            }

            if (fixedAge >= _duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        private void FireMeleeHit(Ray aimRay)
        {
            // Off the server no damage is dealt; the owning client only plays the hit sound when
            // FindPunchTarget finds something.
            if (!NetworkServer.active)
            {
                if (isAuthority && FindPunchTarget(aimRay))
                    ModSounds.Play(ModSounds.PunchHit, gameObject, 1f, 1f);
                return;
            }

            if (NetworkServer.active)
            {
                // Finds hurtboxes of teams this body can damage within PunchRange of the aim
                // origin, nearest first.
                BullseyeSearch search = new BullseyeSearch
                {
                    searchOrigin = aimRay.origin,
                    searchDirection = aimRay.direction,
                    minDistanceFilter = 0f,
                    maxDistanceFilter = PunchRange,
                    teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex),
                    sortMode = BullseyeSearch.SortMode.Distance
                };
                search.RefreshCandidates();
                search.FilterOutGameObject(gameObject);

                // Only the first valid hurtbox is hit; the break makes the punch single-target.
                foreach (HurtBox hurtBox in search.GetResults())
                {
                    if (hurtBox && hurtBox.healthComponent)
                    {
                        DamageInfo info = new DamageInfo
                        {
                            attacker = gameObject,
                            inflictor = gameObject,
                            damage = damageStat * DamageCoefficient,
                            crit = RollCrit(),
                            damageType = DamageSource.Special,
                            position = hurtBox.transform.position,
                            force = aimRay.direction * 3000f,
                            procCoefficient = 1f
                        };
                        hurtBox.healthComponent.TakeDamage(info);
                        GlobalEventManager.instance.OnHitEnemy(info, hurtBox.healthComponent.gameObject);
                        ModSounds.Play(ModSounds.PunchHit, gameObject, 1f, 1f);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same search as the server path and returns the nearest valid hurtbox, or null
        /// when none is in range.
        /// </summary>
        private HurtBox FindPunchTarget(Ray aimRay)
        {
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                minDistanceFilter = 0f,
                maxDistanceFilter = PunchRange,
                teamMaskFilter = TeamMask.GetUnprotectedTeams(teamComponent.teamIndex),
                sortMode = BullseyeSearch.SortMode.Distance
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            foreach (HurtBox hurtBox in search.GetResults())
            {
                if (hurtBox && hurtBox.healthComponent) return hurtBox;
            }
            return null;
        }

        public override void OnExit()
        {
            // Disarms the zone so it stays inert until the next punch arms it again.
            if (_parryZone) _parryZone.IsActive = false;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}

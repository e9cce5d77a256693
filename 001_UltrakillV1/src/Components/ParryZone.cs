using System.Collections.Generic;
using HG;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.Projectile;
using UltrakillV1.Modules;
using UnityEngine;

namespace UltrakillV1.Components
{
    // Checks the sphere in front of the owner for anything a melee swing can
    // parry or punch.
    public class ParryZone : MonoBehaviour
    {
        public GameObject Owner;
        public bool IsActive;
        public float ParryRadius = 3.5f;
        public float ParryReach = 1.5f;
        // Hit stop of a boosted (non-parry) punch.
        public const float BoostHitstop = 0.1f;
        // Projectiles, sawblades, cannonballs and coins already handled by the
        // current swing; nothing can be hit twice by one swing.
        private readonly HashSet<Object> _handled = new HashSet<Object>();

        /// <summary>
        /// Call this at the start of each swing so the same targets can be hit again.
        /// </summary>
        public void ResetParried()
        {
            _handled.Clear();
        }

        /// <summary>
        /// Returns true if anything was parried, boosted or punched. The server applies projectile
        /// effects, and the authority handles sawblades, cannonballs and coins.
        /// </summary>
        public bool CheckAndPerformParry(Ray aimRay, bool isServer, bool isAuthority)
        {
            if (!IsActive || !Owner)
                return false;

            // The sphere is centred ParryReach ahead along the aim, so with the defaults it covers
            // from 2 units behind the origin to 5 units in front.
            Vector3 hookPos = aimRay.origin + aimRay.direction * ParryReach;
            TeamIndex myTeam = TeamComponent.GetObjectTeam(Owner);
            bool parriedSomething = false;
            bool hookedSomething = false;

            // A layer mask of -1 checks every layer, and trigger colliders are included because
            // many projectiles only carry triggers.
            foreach (Collider col in Physics.OverlapSphere(hookPos, ParryRadius, -1,
                         QueryTriggerInteraction.Collide))
            {
                ProjectileController projectile = col.GetComponentInParent<ProjectileController>();
                // HashSet.Add returns false for a projectile already seen, so a projectile with
                // several colliders, or one met again later in the same swing, is only handled
                // once.
                if (!projectile || !_handled.Add(projectile))
                    continue;
                TeamFilter team = projectile.GetComponent<TeamFilter>();
                // Projectiles without a TeamFilter fall back to ownership: anything not fired by
                // the owner counts as enemy, so it is parried rather than boosted.
                bool isEnemy = team ? team.teamIndex != myTeam : projectile.owner != Owner;
                if (isEnemy)
                    parriedSomething = true;
                else
                    hookedSomething = true;

                if (isServer)
                {
                    // With V1TimeStop available, no hit stop is passed here. Otherwise an enemy
                    // parry gets 0.25 s and a friendly boost gets BoostHitstop.
                    float hitstop = V1TimeStop.Available ? 0f : (isEnemy ? 0.25f : BoostHitstop);
                    V1ParriedProjectile.Parry(projectile, Owner, aimRay.direction, hitstop, isEnemy);
                }
            }

            // A host-side hit on a remote player's swing is reported to that client, because the
            // owner feedback below only runs with authority.
            if (isServer && !isAuthority && (parriedSomething || hookedSomething))
                V1Network.SendParryFeedback(Owner, parriedSomething);

            // Only a host that also owns the swing counts projectile hits as timed; a pure client
            // never sees projectile results here.
            bool timedHit = isServer && isAuthority && (parriedSomething || hookedSomething);
            bool hitAnything = false;
            bool hitCannonball = false;
            bool playHook = timedHit;

            // Sawblades that bounced off a wall, or are orbiting a magnet, can be
            // punched back out.
            if (isAuthority)
            {
                // Iterates over a copy, since Punch may change the Active collection during the
                // loop.
                var blades = V1Sawblade.Active.ToArray();
                foreach (V1Sawblade blade in blades)
                {
                    if (!blade || !blade.Punchable || blade.Owner != Owner)
                        continue;
                    // Reach is tested before _handled.Add, so a blade out of reach stays eligible
                    // for a later check in the same swing.
                    if ((blade.transform.position - hookPos).sqrMagnitude > ParryRadius * ParryRadius || !_handled.Add(blade))
                        continue;
                    blade.Punch(aimRay.direction);
                    hitAnything = true;
                    playHook = true;
                }

                // Iterates over a copy for the same reason as the sawblades.
                var cannonballs = V1Cannonball.Owned.ToArray();
                foreach (V1Cannonball cannonball in cannonballs)
                {
                    if (!cannonball || cannonball.Owner != Owner)
                        continue;
                    // Reach is tested before _handled.Add, so a cannonball out of reach stays
                    // eligible for a later check in the same swing.
                    if (!cannonball.InPunchReach(hookPos, ParryRadius) || !_handled.Add(cannonball))
                        continue;
                    cannonball.Punch(aimRay);
                    hitCannonball = true;
                }

                // A copy as well: a punched coin spawns its replacement into ActiveCoins.
                foreach (CoinController coin in CoinController.ActiveCoins.ToArray())
                {
                    if (!coin || !coin.CanBeHit)
                        continue;
                    // Reach is tested first here too, so a coin entering reach later in the swing
                    // is still punched.
                    if ((coin.transform.position - hookPos).sqrMagnitude > ParryRadius * ParryRadius || !_handled.Add(coin))
                        continue;
                    // A charged coin counts as a boosted hit.
                    if (coin.Charged)
                        playHook = true;
                    coin.Punch(Owner, aimRay);
                    hitAnything = true;
                }
            }

            if (hitCannonball)
            {
                V1ViewmodelController.TryPlay(Owner, "Hook", 0.065f);
                V1Hitstop vfxHitstop = Owner.GetComponent<V1Hitstop>();
                // One flash per punch, not one per cannonball.
                if (vfxHitstop)
                    vfxHitstop.ParryFlash(0.25f);
            }

            // Returns false only when nothing at all was touched, so the caller can tell a whiff
            // from a hit.
            if (!parriedSomething && !hookedSomething && !hitAnything && !hitCannonball)
                return false;

            // A parry fully heals the owner on the server.
            if (isServer && parriedSomething)
            {
                CharacterBody body = Owner.GetComponent<CharacterBody>();
                if (body && body.healthComponent)
                    body.healthComponent.Heal(body.maxHealth, default(ProcChainMask), true);
                // Spark at the hook point.
                EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CritSpark"), new EffectData
                {
                    origin = hookPos,
                    scale = 3f
                }, true);
            }

            // A cannonball-only punch skips this feedback; its flash was already played above.
            if (isAuthority && (timedHit || hitAnything))
                PlayOwnerFeedback(Owner, parriedSomething && timedHit, playHook);

            return true;
        }

        // The owner-side result: parry flash, stamina refill and message, or a
        // boost hit stop with the punch sound.
        public static void PlayOwnerFeedback(GameObject owner, bool parried, bool hook)
        {
            if (!owner)
                return;
            // Here the flag hook only plays the punch animation; it is separate from the parried
            // branch.
            if (hook)
                V1ViewmodelController.TryPlay(owner, "Hook", 0.065f);
            V1Hitstop vfxHitstop = owner.GetComponent<V1Hitstop>();
            if (parried)
            {
                V1MovementController movement = owner.GetComponent<V1MovementController>();
                if (movement)
                    movement.RefillStamina();
                if (vfxHitstop)
                    vfxHitstop.ParryFlash(0.25f);
                Chat.AddMessage("<color=#00FF00>+ PARRY</color>");
            }
            else
            {
                if (vfxHitstop)
                    vfxHitstop.Begin(BoostHitstop);
                ModSounds.Play(ModSounds.PunchHit, owner, 1f, 1f);
            }
        }
    }
}

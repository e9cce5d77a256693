/*
 * Creates the mod's explosions on the server, plus the self-hit each one can apply to the V1 that
 * caused it. Callers on either machine use RequestExplosion or RequestCoreDetonation. On a client,
 * these become ExplosionRequest or CoreDetonateRequest messages, which the server turns back into
 * ExplodeServer or a core Detonate call. ExplodeServer fires the blast and effect, then HitSelf
 * deals a share of full health through DealSelfDamage and launches the body. The launch runs
 * directly where the body has authority, or through an ExplosionLaunch broadcast that only the
 * owner acts on. Init must run first so the four message types are registered with R2API.
 */
using System;
using UltrakillV1.Components;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Modules
{
    // Central place for the mod's explosions and the self-hit each one applies to its attacker.
    public static class V1Explosions
    {
        /// <summary>
        /// The share of the attacker's full combined health that a self-hit takes. With 1000
        /// combined health, 0.35 deals 350 in DealSelfDamage.
        /// </summary>
        public const float CoreSelfDamageFraction = 0.35f;
        /// <summary>
        /// Same unit as CoreSelfDamageFraction: half of full combined health.
        /// </summary>
        public const float OverpumpSelfDamageFraction = 0.5f;

        // UK explosion size values. Scale 1 is ~6.
        public const float UkCoreExplosionSize = 6f;
        public const float UkRocketHarmlessSize = 8f;
        public const float UkBigExplosionSize = 13.5f;

        /// <summary>
        /// Evaluates to about 1.43.
        /// </summary>
        public const float UkBigExplosionDamage = 20f / 14f;

        /// <summary>
        /// Converts a UK size to a world radius at 7 units per 6 size. The core size 6 gives 7, 8
        /// gives about 9.33, and 13.5 gives 15.75. HitSelf applies the inverse, 6 × radius / 7.
        /// </summary>
        public static float RadiusForUkSize(float ukSize) => 7f * ukSize / 6f;

        /// <summary>
        /// Backed by a byte so ExplosionRequest can write it in one byte; only bit 0 is defined.
        /// </summary>
        [Flags]
        public enum Flags : byte
        {
            None = 0,

            Harmless = 1 << 0,
        }

        /// <summary>
        /// Registers the messages this file uses, plus V1Magnet's pull message. R2API can only send
        /// or dispatch a message type after it is registered, so this has to run before any request
        /// is made.
        /// </summary>
        public static void Init()
        {
            NetworkingAPI.RegisterMessageType<ExplosionRequest>();
            NetworkingAPI.RegisterMessageType<CoreDetonateRequest>();
            NetworkingAPI.RegisterMessageType<ExplosionLaunch>();
            NetworkingAPI.RegisterMessageType<V1Magnet.MagnetPull>();
        }

        // Server-side explosion + self-hit. Harmless deals no damage: it requests a slam launch, spawns the
        // common explosion effect and applies a self-hit launch without damage. No flags fires a damaging
        // blast attack with the normal or super effect. Does nothing off the server.
        public static void ExplodeServer(GameObject attacker, Vector3 position, float radius, float damage,
            bool crit, TeamIndex team, bool super, float selfDamageFraction, DamageSource source,
            Flags flags = Flags.None)
        {
            // Clients never reach the code below; they have to go through RequestExplosion.
            if (!NetworkServer.active) return;

            if ((flags & Flags.Harmless) != 0)
            {
                // The harmless path ignores damage, crit, team, super, source and
                // selfDamageFraction.
                V1SlamLaunch.Request(attacker, position, radius, 1f);

                // Falls back to a stock grenade effect when the mod's asset is missing. If both
                // are missing, no effect spawns but the launch still happens.
                GameObject harmlessEffect = ModAssets.UkExplosionEffect
                    ? ModAssets.UkExplosionEffect
                    : LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFXCommandoGrenade");
                if (harmlessEffect)
                    EffectManager.SpawnEffect(harmlessEffect, new EffectData { origin = position, scale = radius }, true);

                var ownerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
                // A zero health fraction skips DealSelfDamage, so this only launches, with
                // rocketJump set.
                HitSelf(ownerBody, position, radius, 0f, rocketJump: true);
                return;
            }

            // UK-style hitbox damage.
            new BlastAttack
            {
                // The attacker is also the inflictor, and the team decides who the blast treats as
                // an enemy. FalloffModel.None means every target inside the radius takes the full
                // base damage.
                attacker = attacker,
                inflictor = attacker,
                teamIndex = team,
                position = position,
                radius = radius,
                baseDamage = damage,
                damageType = source,
                crit = crit,
                baseForce = 2000f,
                bonusForce = Vector3.up * 600f,
                falloffModel = BlastAttack.FalloffModel.None,
                procCoefficient = 1f,
                damageColorIndex = DamageColorIndex.Default,
            }.WithDamageType(ModDamageTypes.ShotgunBloodDamageType).Fire();

            // The super flag only chooses the effect; damage and radius are the same either way. A
            // missing super asset falls back to the stock effect, not to the normal UK one.
            GameObject effect = super ? ModAssets.UkExplosionSuperEffect : ModAssets.UkExplosionEffect;
            if (!effect)
                effect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFXCommandoGrenade");
            if (effect)
                EffectManager.SpawnEffect(effect, new EffectData { origin = position, scale = radius }, true);

            // Attacker's own explosion can hurt them (rocket jump / core self-fire).
            var body = attacker ? attacker.GetComponent<CharacterBody>() : null;
            // A zero or negative fraction skips HitSelf entirely, so such a damaging blast gives
            // no self-launch either.
            if (selfDamageFraction > 0f)
                HitSelf(body, position, radius, selfDamageFraction, rocketJump: false);
        }

        // Client or server entry. The server explodes directly; a client sends the request to the server.
        public static void RequestExplosion(GameObject attacker, Vector3 position, float radius, float damage,
            bool crit, bool super, float selfDamageFraction, DamageSource source,
            Flags flags = Flags.None)
        {
            // The team is only used on the server path. The client message carries no team; the
            // server looks it up again from the attacker.
            TeamIndex team = TeamComponent.GetObjectTeam(attacker);
            if (NetworkServer.active)
            {
                ExplodeServer(attacker, position, radius, damage, crit, team, super, selfDamageFraction, source, flags);
                return;
            }
            var identity = attacker ? attacker.GetComponent<NetworkIdentity>() : null;
            // A client attacker without a NetworkIdentity cannot be named to the server, so the
            // explosion is dropped.
            if (!identity) return;

            new ExplosionRequest
            {
                Attacker = identity.netId,
                Position = position,
                Radius = radius,
                Damage = damage,
                Crit = crit,
                Super = super,
                SelfDamageFraction = selfDamageFraction,
                Source = source,
                ExplosionFlags = flags
            }.Send(NetworkDestination.Server);
        }

        /// <summary>
        /// Detonates an ejected core, directly on the server or by asking the server from a client.
        /// </summary>
        public static void RequestCoreDetonation(V1CoreEject core, GameObject attacker)
        {
            if (!core) return;
            if (NetworkServer.active)
            {
                core.Detonate(true, attacker);
                return;
            }

            var coreIdentity = core.GetComponent<NetworkIdentity>();
            var attackerIdentity = attacker ? attacker.GetComponent<NetworkIdentity>() : null;
            // Both objects must be networked to be named in the message; otherwise nothing is
            // sent.
            if (!coreIdentity || !attackerIdentity) return;
            new CoreDetonateRequest { Core = coreIdentity.netId, Attacker = attackerIdentity.netId }
                .Send(NetworkDestination.Server);
        }

        // Client-owned exact-center launch. Server broadcasts; only owner applies.
        public class ExplosionLaunch : INetMessage
        {
            public NetworkInstanceId Body;
            public Vector3 Center;
            public float Radius;
            public float UkSize;
            public bool RocketJump;

            /// <summary>
            /// Serialize and Deserialize must keep the same field order, because the reader has no
            /// field tags.
            /// </summary>
            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Body);
                writer.Write(Center);
                writer.Write(Radius);
                writer.Write(UkSize);
                writer.Write(RocketJump);
            }

            public void Deserialize(NetworkReader reader)
            {
                Body = reader.ReadNetworkId();
                Center = reader.ReadVector3();
                Radius = reader.ReadSingle();
                UkSize = reader.ReadSingle();
                RocketJump = reader.ReadBoolean();
            }

            public void OnReceived()
            {
                // Runs on every client the server sends to. Only the machine with effective
                // authority over the body launches it, since that machine moves it.
                var bodyObject = ClientScene.FindLocalObject(Body);
                var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
                if (!body || !body.hasEffectiveAuthority) return;

                var controller = body.GetComponent<V1MovementController>();
                if (controller) controller.ExplosionLaunch(Center, Radius, UkSize, RocketJump);
            }
        }

        public class ExplosionRequest : INetMessage
        {
            public NetworkInstanceId Attacker;
            public Vector3 Position;
            public float Radius;
            public float Damage;
            public bool Crit;
            public bool Super;
            public float SelfDamageFraction;
            public DamageSource Source;
            public Flags ExplosionFlags;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Attacker);
                writer.Write(Position);
                writer.Write(Radius);
                writer.Write(Damage);
                writer.Write(Crit);
                writer.Write(Super);
                writer.Write(SelfDamageFraction);
                // DamageSource and Flags travel as single bytes, so their values must fit in 0 to
                // 255.
                writer.Write((byte)Source);
                writer.Write((byte)ExplosionFlags);
            }

            public void Deserialize(NetworkReader reader)
            {
                Attacker = reader.ReadNetworkId();
                Position = reader.ReadVector3();
                Radius = reader.ReadSingle();
                Damage = reader.ReadSingle();
                Crit = reader.ReadBoolean();
                Super = reader.ReadBoolean();
                SelfDamageFraction = reader.ReadSingle();
                Source = (DamageSource)reader.ReadByte();
                ExplosionFlags = (Flags)reader.ReadByte();
            }

            public void OnReceived()
            {
                // Ignored off the server. The attacker is looked up by netId on the server and its
                // team is read there, so the message never carries a team.
                if (!NetworkServer.active) return;
                var attacker = NetworkServer.FindLocalObject(Attacker);
                if (!attacker) return;
                ExplodeServer(attacker, Position, Radius, Damage, Crit, TeamComponent.GetObjectTeam(attacker),
                    Super, SelfDamageFraction, Source, ExplosionFlags);
            }
        }

        public class CoreDetonateRequest : INetMessage
        {
            public NetworkInstanceId Core;
            public NetworkInstanceId Attacker;

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Core);
                writer.Write(Attacker);
            }

            public void Deserialize(NetworkReader reader)
            {
                Core = reader.ReadNetworkId();
                Attacker = reader.ReadNetworkId();
            }

            public void OnReceived()
            {
                if (!NetworkServer.active) return;
                var core = NetworkServer.FindLocalObject(Core);
                var component = core ? core.GetComponent<V1CoreEject>() : null;
                // A missing attacker is passed on as null instead of cancelling the detonation. A
                // missing core, or one without V1CoreEject, does nothing.
                if (component) component.Detonate(true, NetworkServer.FindLocalObject(Attacker));
            }
        }

        // Self-hit uses the explosion hitbox (distance from corePosition within radius). The launch runs
        // where the body has authority: locally, or on its owner through ExplosionLaunch.
        private static void HitSelf(CharacterBody body, Vector3 center, float radius, float healthFraction, bool rocketJump)
        {
            // The gates run in order: the config switch, a living body with a health component, a
            // V1 body (one with V1MovementController), and the body's core within the radius. A
            // distance exactly equal to the radius still counts.
            if (!ModConfig.ExplosionSelfDamage.Value) return;
            if (!body || !body.healthComponent || !body.healthComponent.alive) return;
            if (!body.GetComponent<V1MovementController>()) return;
            if ((body.corePosition - center).magnitude > radius) return;

            // Damage is dealt here on the server, even when the launch itself has to run on the
            // owner's client.
            if (healthFraction > 0f) DealSelfDamage(body, center, healthFraction);

            // Example: radius 7 gives ukSize 6, and radius 15.75 gives 13.5.
            float ukSize = UkCoreExplosionSize * radius / 7f; // inverse of RadiusForUkSize
            NetworkIdentity identity = body.GetComponent<NetworkIdentity>();
            // A body without a NetworkIdentity cannot be named in a message, so it is launched
            // here.
            if (body.hasEffectiveAuthority || !identity)
            {
                body.GetComponent<V1MovementController>().ExplosionLaunch(center, radius, ukSize, rocketJump);
                return;
            }

            // Sent to all clients; ExplosionLaunch.OnReceived keeps it only on the owner.
            new ExplosionLaunch { Body = identity.netId, Center = center, Radius = radius, UkSize = ukSize, RocketJump = rocketJump }
                .Send(NetworkDestination.Clients);
        }

        private static void DealSelfDamage(CharacterBody body, Vector3 center, float healthFraction)
        {
            // No attacker or inflictor, a zero proc coefficient and zero force: the hit credits
            // nobody, triggers no procs and leaves knockback to the launch.
            DamageInfo info = new DamageInfo
            {
                attacker = null,
                inflictor = null,
                damage = body.healthComponent.fullCombinedHealth * healthFraction,
                crit = false,
                position = center,
                force = Vector3.zero,
                procCoefficient = 0f,
                damageType = DamageType.Generic
            };
            DamageAPI.AddModdedDamageType(info, ModDamageTypes.NoHardDamageType);
            body.healthComponent.TakeDamage(info);
        }
    }
}

/*
 * Throws grounded enemies upward when a slam lands; the launch itself runs only on the server.
 * Init registers the network message. Request turns a slam force into a launch speed, and
 * RequestSpeed either runs LaunchServer directly on the host or sends a LaunchRequest that the
 * server runs when it arrives. LaunchServer turns the speed into a jump height and gives each
 * eligible body the upward impulse needed to reach it.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Modules
{
    // On slam impact every grounded enemy in the shockwave radius is thrown upward.
    public static class V1SlamLaunch
    {
        public const float UkShockwaveForce = 5000f;
        public const float SlamForceMultiplier = 2.25f;
        /// <summary>
        /// Launch speed per unit of slam force; forces below 1 count as 1, so a force of 2 gives
        /// 45.
        /// </summary>
        public const float UkLaunchPerSlamForce = 22.5f;
        public const float MaxHeightOffset = 3f;

        public static void Init()
        {
            NetworkingAPI.RegisterMessageType<LaunchRequest>();
        }

        // The launch speed scales with the slam's force.
        public static void Request(GameObject attacker, Vector3 ground, float radius, float slamForce)
        {
            RequestSpeed(attacker, ground, radius, UkLaunchPerSlamForce * Mathf.Max(1f, slamForce));
        }

        public static void RequestSpeed(GameObject attacker, Vector3 ground, float radius, float ukSpeed)
        {
            if (NetworkServer.active)
            {
                LaunchServer(attacker, ground, radius, ukSpeed);
                return;
            }

            // A client needs the attacker's NetworkIdentity so the server can find the attacker;
            // without one, nothing is sent.
            var identity = attacker ? attacker.GetComponent<NetworkIdentity>() : null;
            if (!identity) return;
            new LaunchRequest
            {
                Attacker = identity.netId,
                Ground = ground,
                Radius = radius,
                UkSpeed = ukSpeed
            }.Send(NetworkDestination.Server);
        }

        // Server side: launches every eligible enemy standing near the impact point. Champions
        // and bosses are skipped.
        private static void LaunchServer(GameObject attacker, Vector3 ground, float radius, float ukSpeed)
        {
            if (!NetworkServer.active || !attacker) return;

            var team = TeamComponent.GetObjectTeam(attacker);
            // The target height is speed² / 80 × 0.52; a speed of 22.5 gives 506.25 / 80 × 0.52 ≈
            // 3.29 units.
            var height = ukSpeed * ukSpeed / 80f * 0.52f;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body || ReferenceEquals(body.gameObject, attacker)) continue;
                var health = body.healthComponent;
                if (!health || !health.alive) continue;
                if (!FriendlyFireManager.ShouldSplashHitProceed(health, team)) continue;
                if (body.isChampion || body.isBoss) continue;

                var motor = body.characterMotor;
                if (!motor || motor.isFlying || !motor.useGravity) continue;

                var feet = body.footPosition;
                // Only bodies with their feet within 3 units of the impact height and inside the
                // horizontal radius are launched.
                if (Mathf.Abs(feet.y - ground.y) > MaxHeightOffset) continue;
                var horizontal = new Vector3(feet.x, ground.y, feet.z) - ground;
                if (horizontal.sqrMagnitude > radius * radius) continue;

                var gravity = -Physics.gravity.y * motor.gravityScale;
                // Zero or upward gravity is skipped, because the speed and airtime formulas below
                // need positive gravity.
                if (gravity <= 0f) continue;
                // The upward speed that reaches the height is √(2gh), and subtracting the current
                // vertical velocity makes it the final speed. With g = 30 and h = 3.29, that is
                // about 14.05.
                var apex = Mathf.Sqrt(2f * gravity * height);
                var delta = apex - motor.velocity.y;
                motor.ApplyForce(Vector3.up * (delta * motor.mass), true, true);

                // No fall damage for the duration of the throw.
                body.AddTimedBuff(JunkContent.Buffs.IgnoreFallDamage, 2f * apex / gravity + 1f);
            }
        }

        public class LaunchRequest : INetMessage
        {
            public NetworkInstanceId Attacker;
            public Vector3 Ground;
            public float Radius;
            public float UkSpeed;

            /// <summary>
            /// The fields must be written in the same order that Deserialize reads them.
            /// </summary>
            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Attacker);
                writer.Write(Ground);
                writer.Write(Radius);
                writer.Write(UkSpeed);
            }

            public void Deserialize(NetworkReader reader)
            {
                Attacker = reader.ReadNetworkId();
                Ground = reader.ReadVector3();
                Radius = reader.ReadSingle();
                UkSpeed = reader.ReadSingle();
            }

            public void OnReceived()
            {
                if (!NetworkServer.active) return;
                // The attacker is looked up by network id on the server; if it is not found,
                // LaunchServer returns on the null object.
                LaunchServer(NetworkServer.FindLocalObject(Attacker), Ground, Radius, UkSpeed);
            }
        }
    }
}

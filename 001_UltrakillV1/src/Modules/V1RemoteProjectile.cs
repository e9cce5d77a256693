/*
 * Keeps visual-only mirrors of other players' projectiles, each keyed by the owner's network id
 * and a per-owner projectile id. Spawn builds the visual, attaches this component, and sets
 * gravity, lifetime and bounce behavior for the kind; it also plays the launch sound at the owner.
 * HandleEvent applies later network events to the mirror with the matching key, and FixedUpdate
 * moves each mirror between events with world raycasts. The static Mirrors, Coins and Magnets
 * registries are shared by all instances and are trimmed in OnDestroy. Magnets bend the flight of
 * nails and saws from the same owner, and FindCoinOnRay lets a shot pick a live coin that belongs
 * to another team.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Modules
{
    // Clientside mirror of a living projectile shot by another player. Everything here is visual
    // only: no hitboxes. Motion is redriven from the network events; between events the mirror
    // flies on with its last known velocity and gravity.
    public class V1RemoteProjectile : MonoBehaviour
    {
        /// <summary>
        /// Holds one mirror per (owner, id) pair. A destroyed mirror is removed in OnDestroy, and
        /// only if the entry still points to that instance.
        /// </summary>
        private static readonly Dictionary<(NetworkInstanceId, int), V1RemoteProjectile> Mirrors =
            new Dictionary<(NetworkInstanceId, int), V1RemoteProjectile>();
        /// <summary>
        /// Only coin mirrors are added here; FindCoinOnRay scans this list.
        /// </summary>
        public static readonly List<V1RemoteProjectile> Coins = new List<V1RemoteProjectile>();
        /// <summary>
        /// Only magnet mirrors are added here; every nail and saw scans this list on each physics
        /// step.
        /// </summary>
        private static readonly List<V1RemoteProjectile> Magnets = new List<V1RemoteProjectile>();

        public NetworkInstanceId Owner;
        public int Id;
        public V1Network.MirrorKind Kind;

        private Vector3 _velocity;
        private bool _stopped;
        /// <summary>
        /// The mirror's age in seconds, advanced by fixed steps; it is compared with _lifetime,
        /// which is an absolute age and not a remaining time.
        /// </summary>
        private float _age;
        private float _lifetime;
        private bool _gravity;
        private bool _bounces;
        private bool _bounceToNormal;
        /// <summary>
        /// Counts the ricochets a nail makes while under a magnet, capped at V1Nail.MaxBounces.
        /// </summary>
        private int _magnetBounces;
        /// <summary>
        /// Set for a cannonball redirected at 70.2 or faster; it switches gravity off.
        /// </summary>
        private bool _launchedStraight;
        /// <summary>
        /// Sign of the 85° yaw that makes saws circle a magnet; it flips on each wall bounce made
        /// under a magnet's influence.
        /// </summary>
        private int _orbitDirection = 1;

        private bool IsNail => Kind == V1Network.MirrorKind.Nail || Kind == V1Network.MirrorKind.NailHeated;
        private bool IsPellet => Kind == V1Network.MirrorKind.Pellet || Kind == V1Network.MirrorKind.PelletBoosted;
        private bool IsSaw => Kind == V1Network.MirrorKind.Saw
            || Kind == V1Network.MirrorKind.SawOverheat
            || Kind == V1Network.MirrorKind.SawHeated;
        private bool IsRocket => Kind == V1Network.MirrorKind.Rocket;
        private bool IsCannonball => Kind == V1Network.MirrorKind.Cannonball;
        public bool IsCoin => Kind == V1Network.MirrorKind.Coin;

        public void MarkShot()
        {
            _stopped = true;
        }

        /// <summary>
        /// A coin can be hit only while it is flying and at least 0.1 s old; MarkShot, a Stop event
        /// or a landing disables this.
        /// </summary>
        public bool CanBeHit => IsCoin && !_stopped && _age >= 0.1f;

        public static void Spawn(NetworkInstanceId owner, int id, V1Network.MirrorKind kind,
            Vector3 position, Vector3 velocity)
        {
            // A repeated spawn for a live mirror is ignored; if the stored mirror has been
            // destroyed, a new one replaces it under the same key.
            if (Mirrors.TryGetValue((owner, id), out var existing) && existing)
                return;

            var visual = kind == V1Network.MirrorKind.Pellet || kind == V1Network.MirrorKind.PelletBoosted
                ? UltrakillV1.Components.V1ShotgunPellet.CreateVisual(
                    position, velocity, kind == V1Network.MirrorKind.PelletBoosted)
                : CreateVisual(kind, position, velocity);
            if (!visual)
                return;

            var mirror = visual.AddComponent<V1RemoteProjectile>();
            mirror.Owner = owner;
            mirror.Id = id;
            mirror.Kind = kind;
            mirror._velocity = velocity;
            // The default branch covers every kind not listed, including the three saw kinds. A
            // heated saw leaves a wall straight along the surface normal instead of reflecting off
            // it.
            switch (kind)
            {
                case V1Network.MirrorKind.Coin:
                    mirror._gravity = true;
                    mirror._lifetime = 5f;
                    break;
                case V1Network.MirrorKind.Nail:
                case V1Network.MirrorKind.NailHeated:
                    mirror._gravity = true;
                    mirror._lifetime = 5f;
                    break;
                case V1Network.MirrorKind.Magnet:
                    mirror._gravity = true;
                    mirror._lifetime = 13f;
                    break;
                case V1Network.MirrorKind.Pellet:
                case V1Network.MirrorKind.PelletBoosted:
                    mirror._lifetime = 5f;
                    break;
                case V1Network.MirrorKind.Rocket:
                    mirror._lifetime = 30f;
                    break;
                case V1Network.MirrorKind.Cannonball:
                    mirror._gravity = true;
                    mirror._lifetime = 20f;
                    break;
                default:
                    mirror._bounces = true;
                    mirror._bounceToNormal = kind == V1Network.MirrorKind.SawHeated;
                    mirror._lifetime = 15f;
                    break;
            }

            Mirrors[(owner, id)] = mirror;
            if (mirror.IsCoin)
                Coins.Add(mirror);
            if (kind == V1Network.MirrorKind.Magnet)
                Magnets.Add(mirror);

            // Launch sounds play only if the owner's object exists locally; pellets make no sound
            // here.
            var ownerObject = Util.FindNetworkObject(owner);
            if (ownerObject)
            {
                switch (kind)
                {
                    case V1Network.MirrorKind.Pellet:
                    case V1Network.MirrorKind.PelletBoosted:
                        break;
                    case V1Network.MirrorKind.Coin:
                        ModSounds.Play(ModSounds.CoinToss, ownerObject, 1.0f, 1.0f);
                        break;
                    case V1Network.MirrorKind.Nail:
                        ModSounds.Play(ModSounds.NailgunFire, ownerObject, UnityEngine.Random.Range(0.95f, 1.05f), 1.0f);
                        break;
                    case V1Network.MirrorKind.NailHeated:
                        ModSounds.Play(ModSounds.NailgunFire, ownerObject, 2.0f, 1.0f);
                        break;
                    case V1Network.MirrorKind.Magnet:
                        ModSounds.Play(ModSounds.MagnetThrow, ownerObject, 1.0f, 1.0f);
                        break;
                    case V1Network.MirrorKind.Rocket:
                        // Pitch-randomized launch plus the steady propulsive loop, which the
                        // mirror carries and stops when it is destroyed.
                        ModSounds.Play(ModSounds.RocketFire, ownerObject,
                            UnityEngine.Random.Range(0.9f, 1.1f), 1.0f);
                        ModSounds.StartLoop(ModSounds.RocketLoop, visual);
                        ModSounds.SetLoop(ModSounds.RocketLoop, visual, 1.0f, 0.5f);
                        break;
                    case V1Network.MirrorKind.Cannonball:
                        // The ball's launch sound, pitched lower than a rocket's.
                        ModSounds.Play(ModSounds.RocketFire, ownerObject,
                            UnityEngine.Random.Range(0.6f, 0.8f), 1.0f);
                        break;
                    case V1Network.MirrorKind.SawHeated:
                        ModSounds.Play(ModSounds.SawFire, ownerObject, 0.8f, 1.3f);
                        break;
                    default:
                        ModSounds.Play(ModSounds.SawFire, ownerObject, UnityEngine.Random.Range(0.95f, 1.05f), 1.0f);
                        break;
                }
            }
        }

        private static GameObject CreateVisual(V1Network.MirrorKind kind, Vector3 position, Vector3 velocity)
        {
            GameObject template;
            switch (kind)
            {
                // A coin uses only the child named "Visual" of the coin prefab, so none of the
                // prefab's other parts are copied.
                case V1Network.MirrorKind.Coin:
                    var coinVisual = ModAssets.CoinPrefab
                        ? ModAssets.CoinPrefab.transform.Find("Visual") : null;
                    template = coinVisual ? coinVisual.gameObject : null;
                    break;
                case V1Network.MirrorKind.Nail:
                    template = ModAssets.UkNailTemplate;
                    break;
                case V1Network.MirrorKind.NailHeated:
                    // A heated nail falls back to the plain nail template when no heated template
                    // is loaded.
                    template = ModAssets.UkNailHeatedTemplate ? ModAssets.UkNailHeatedTemplate : ModAssets.UkNailTemplate;
                    break;
                case V1Network.MirrorKind.Magnet:
                    template = ModAssets.UkMagnetTemplate;
                    break;
                case V1Network.MirrorKind.Saw:
                    template = ModAssets.UkSawTemplate;
                    break;
                case V1Network.MirrorKind.SawOverheat:
                    template = ModAssets.UkSawOverheatTemplate;
                    break;
                case V1Network.MirrorKind.Rocket:
                    template = ModAssets.UkRocketTemplate;
                    break;
                case V1Network.MirrorKind.Cannonball:
                    template = ModAssets.UkCannonballTemplate;
                    break;
                default:
                    template = ModAssets.UkSawHeatedTemplate;
                    break;
            }

            var nail = kind == V1Network.MirrorKind.Nail || kind == V1Network.MirrorKind.NailHeated;
            // Nails face against their flight direction; a velocity of about zero gives no
            // direction, so the rotation stays identity.
            var rotation = velocity.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(nail ? -velocity : velocity) : Quaternion.identity;
            var visual = template
                ? UnityEngine.Object.Instantiate(template, position, rotation)
                : new GameObject("V1RemoteProjectile");
            visual.transform.position = position;
            visual.SetActive(true);
            // Clears any trail points the copy carried over.
            foreach (var trail in visual.GetComponentsInChildren<TrailRenderer>(true))
                trail.Clear();
            return visual;
        }

        public static void HandleEvent(NetworkInstanceId owner, int id, V1Network.MirrorEventType type,
            Vector3 position, Vector3 velocity)
        {
            // Events for unknown or already destroyed mirrors are dropped.
            if (!Mirrors.TryGetValue((owner, id), out var mirror) || !mirror)
                return;

            switch (type)
            {
                case V1Network.MirrorEventType.Remove:
                    UnityEngine.Object.Destroy(mirror.gameObject);
                    break;
                case V1Network.MirrorEventType.Stop:
                    mirror._stopped = true;
                    mirror.transform.position = position;
                    if (mirror.IsRocket)
                        UltrakillV1.Components.V1Rocket.SetFrozenLook(mirror.gameObject, true);
                    break;
                case V1Network.MirrorEventType.Stick:
                    mirror._stopped = true;
                    mirror.transform.position = position;
                    // A stuck projectile lives 13 s past the event; stuck at age 2, it is
                    // destroyed after age 15.
                    mirror._lifetime = mirror._age + 12f + 1.0f;
                    break;
                case V1Network.MirrorEventType.Break:
                    var flashColor = mirror.Kind == V1Network.MirrorKind.Magnet ? Color.red : Color.white;
                    V1Vfx.SpawnFlash(mirror.transform.position, flashColor, 0.8f, 0.15f, null);
                    UnityEngine.Object.Destroy(mirror.gameObject);
                    break;
                case V1Network.MirrorEventType.Redirect:
                    mirror._stopped = false;
                    mirror.transform.position = position;
                    mirror._velocity = velocity;
                    if (mirror.IsRocket)
                        UltrakillV1.Components.V1Rocket.SetFrozenLook(mirror.gameObject, false);
                    if (mirror.IsCannonball)
                        mirror._launchedStraight = velocity.magnitude >= 70.2f;
                    break;
            }
        }

        private void OnDestroy()
        {
            if (IsRocket)
                ModSounds.StopLoop(ModSounds.RocketLoop, gameObject);

            // A newer mirror registered under the same key keeps its entry.
            if (Mirrors.TryGetValue((Owner, Id), out var mirror) && mirror == this)
                Mirrors.Remove((Owner, Id));
            Coins.Remove(this);
            Magnets.Remove(this);
        }

        private void FixedUpdate()
        {
            var dt = Time.fixedDeltaTime;
            _age += dt;
            // The lifetime is checked before the stop flag, so stopped mirrors still expire.
            if (_age > _lifetime)
            {
                Destroy(gameObject);
                return;
            }

            if (_stopped)
                return;

            // A thrown magnet reels nearby nails and sawblades in and pulls their flight toward
            // it. Only magnets of the same owner influence a projectile.
            var magnetInfluenced = false;
            if (IsNail || IsSaw)
            {
                V1RemoteProjectile nearestMagnet = null;
                var nearestDistance = float.MaxValue;
                var magnetPull = Vector3.zero;
                foreach (var magnet in Magnets)
                {
                    if (!magnet || magnet.Owner != Owner)
                        continue;

                    // The field center lies FieldOffset ahead of the magnet along its forward
                    // axis.
                    var offset = (magnet.transform.position + magnet.transform.forward
                        * UltrakillV1.Components.V1Magnet.FieldOffset) - transform.position;
                    var distance = offset.magnitude;
                    if (distance >= UltrakillV1.Components.V1Magnet.Radius)
                        continue;

                    magnetInfluenced = true;
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestMagnet = magnet;
                    }
                    // A nail is pulled only when its velocity is nearly perpendicular to the
                    // magnet, that is, when the absolute dot product is below MaxDotForPull. The
                    // pull falls off linearly from full at the center to zero at Radius; at half
                    // the radius the factor is 0.5.
                    if (IsNail && Mathf.Abs(Vector3.Dot(_velocity, offset)) < UltrakillV1.Components.V1Magnet.MaxDotForPull)
                        magnetPull += offset * (UltrakillV1.Components.V1Magnet.SpringStrength
                            * Mathf.Clamp01((UltrakillV1.Components.V1Magnet.Radius - distance) / UltrakillV1.Components.V1Magnet.Radius));
                }

                if (IsNail)
                    _velocity += magnetPull * dt;
                else if (nearestMagnet)
                {
                    var speed = _velocity.magnitude;
                    var toMagnet = (nearestMagnet.transform.position + nearestMagnet.transform.forward
                        * UltrakillV1.Components.V1Magnet.FieldOffset) - transform.position;
                    // The saw turns at once toward a direction 85° around the vertical axis from
                    // the line to the nearest magnet. It keeps its speed, so it circles the magnet
                    // instead of flying into it.
                    _velocity = Vector3.RotateTowards(_velocity,
                        Quaternion.Euler(0, 85f * _orbitDirection, 0)
                        * toMagnet.normalized * speed, float.PositiveInfinity, speed);
                }

                // Keep a nail alive while the magnet can still reel it in.
                if (magnetInfluenced && _age < _lifetime)
                    _lifetime = Mathf.Max(_lifetime, _age + 1f);
            }

            // A cannonball redirected at full speed flies straight, without gravity.
            if (_gravity && !_launchedStraight)
                _velocity += Vector3.down * (20.8f * dt);

            var from = transform.position;
            var step = _velocity * dt;
            var length = step.magnitude;
            if (length > 0.0001f)
            {
                // Only this step's path is tested against world geometry, with triggers ignored,
                // so a fast mirror cannot pass through a wall between two steps.
                if (Physics.Raycast(from, step / length, out var hit, length,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    if (_bounces)
                    {
                        var speed = _velocity.magnitude;
                        _velocity = _bounceToNormal
                            ? hit.normal * speed
                            : Vector3.Reflect(_velocity, hit.normal);
                        // The mirror is moved 0.05 off the surface so that the next step's ray
                        // does not start inside it.
                        transform.position = hit.point + hit.normal * 0.05f;
                        if (magnetInfluenced) _orbitDirection = -_orbitDirection;
                        return;
                    }
                    if (IsNail && magnetInfluenced && _magnetBounces < UltrakillV1.Components.V1Nail.MaxBounces)
                    {
                        _magnetBounces++;
                        // Each ricochet is damped by V1Nail.BounceDamping.
                        _velocity = Vector3.Reflect(_velocity, hit.normal) * UltrakillV1.Components.V1Nail.BounceDamping;
                        transform.position = hit.point + hit.normal * 0.05f;
                        return;
                    }

                    transform.position = hit.point;
                    if (IsRocket || IsCannonball)
                    {
                        // Held in place briefly until the owner's Stop or Remove event arrives.
                        _stopped = true;
                        _lifetime = _age + 1f;
                    }
                    else if (IsPellet)
                        Destroy(gameObject);
                    else
                    {
                        // A coin that lands is destroyed 1 s later. Nails and pellets-free kinds
                        // other than magnets get 5 s more. A magnet keeps its 13 s lifetime or
                        // waits for an event.
                        _stopped = true;
                        if (IsCoin)
                            Destroy(gameObject, 1.0f);
                        else if (Kind != V1Network.MirrorKind.Magnet)
                            _lifetime = _age + 5f;
                    }
                    return;
                }
            }

            transform.position = from + step;
            // Coins keep their spawn orientation; other mirrors turn to follow their flight, with
            // nails facing backward.
            if (_velocity.sqrMagnitude > 0.01f && !IsCoin)
                transform.rotation = Quaternion.LookRotation(IsNail ? -_velocity : _velocity);
        }

        /// <summary>
        /// Returns the coin nearest the ray origin that lies in front of the origin within
        /// maxDistance, within 1.5 units of the ray (2.25 is 1.5 squared), and in clear line of
        /// sight. Because best shrinks to each match, later coins must be nearer to win; a coin 10
        /// along and 1.2 off the ray gives 1.44, which passes.
        /// </summary>
        public static V1RemoteProjectile FindCoinOnRay(Ray ray, float maxDistance, TeamIndex shooterTeam)
        {
            V1RemoteProjectile result = null;
            var best = maxDistance;
            var direction = ray.direction.normalized;
            foreach (var coin in Coins)
            {
                if (!coin || !coin.CanBeHit)
                    continue;

                var owner = Util.FindNetworkObject(coin.Owner);
                // Coins whose owner cannot be found locally are skipped, as are coins from the
                // shooter's own team.
                if (!owner || TeamComponent.GetObjectTeam(owner) == shooterTeam)
                    continue;

                var offset = coin.transform.position - ray.origin;
                var along = Vector3.Dot(offset, direction);
                if (along < 0f || along > best)
                    continue;
                if ((offset - direction * along).sqrMagnitude > 2.25f)
                    continue;
                if (Physics.Linecast(ray.origin, coin.transform.position,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    continue;

                result = coin;
                best = along;
            }

            return result;
        }
    }
}

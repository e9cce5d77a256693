using System.Linq;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Audio;
using RoR2.Orbs;
using RoR2.Projectile;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Networking;

namespace UltrakillV1.Components {
	/// <summary>The railgun's piercing hitscan shot. Coins, magnets and explosives in
	/// the beam's path react to it; a coin stops the beam and takes the shot on.</summary>
	public static class V1RailgunShot {
		public const float BulletRadius = 0.2f;

		public const float MaxDistance = 9999f;

		public const float Force = 2000f;

		// Each target pierced scales the damage left for the ones behind it.
		public const float PiercingDamageCoefficientPerTarget = 0.5f;

		public static void Fire(GameObject attacker, Vector3 origin, Vector3 direction,
				float maxDistance, float damage, bool crit, bool fromGun,
				CoinController.CoinShot chain = null) {
			if (!attacker) return;
			Ray ray = new Ray(origin, direction.normalized);
			// The world bounds the beam; a coin sitting in a wall is in nobody's reach.
			float beamEnd = Physics.Raycast(ray, out RaycastHit wall, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
				? wall.distance : maxDistance;
			// Coins only up to the wall count, and the nearest one found cuts the reach for
			// everything after it.
			CoinController coin = CoinController.FindOnRay(ray, beamEnd, out float coinDistance);
			// A coin on the beam stops it.
			float reach = coin ? coinDistance : beamEnd;
			// Magnets along the beam burst.
			foreach (var hit in V1Magnet.FindOnRay(ray, reach)) hit.Item1.Shoot();
			// Explosives along the beam detonate.
			bool detonatedSomething = false;
			foreach (var explosive in V1Explosive.AllOnRay(ray, reach)) {
				explosive.Detonate(attacker, V1Explosive.Hit.Railcannon);
				detonatedSomething = true;
			}
			// A detonation gives the shooter a brief hitstop.
			if (detonatedSomething) {
				var hitstop = attacker.GetComponent<V1Hitstop>();
				if (hitstop) hitstop.ParryFlash(0.25f);
			}
			// A negative setting is clamped to 0, so a weak-point hit can never heal.
			float weakPointMultiplier = Mathf.Max(0f, ModConfig.RailgunWeakPointMultiplier.Value);
			var attack = new BulletAttack {
				owner = attacker,
				weapon = attacker,
				origin = origin,
				aimVector = ray.direction,
				minSpread = 0f,
				maxSpread = 0f,
				bulletCount = 1,
				damage = damage,
				damageType = DamageSource.Primary,
				isCrit = crit,
				force = Force,
				procCoefficient = 1f,
				radius = BulletRadius,
				maxDistance = reach,
				smartCollision = true,
				sniper = true,
				falloffModel = BulletAttack.FalloffModel.None,
				trajectoryAimAssistMultiplier = 0f,
				hitCallback = (BulletAttack bulletAttack, ref BulletAttack.BulletHit hit) => {
					if (hit.isSniperHit) PlayHeadshotSound(hit.point);
					if (chain != null && hit.hitHurtBox && hit.hitHurtBox.healthComponent)
						chain.BeenHit.Add(hit.hitHurtBox.healthComponent);
					return BulletAttack.defaultHitCallback(bulletAttack, ref hit);
				},
				modifyOutgoingDamageCallback = (BulletAttack bulletAttack, ref BulletAttack.BulletHit hit, DamageInfo damageInfo) => {
					// This halves the damage for the targets behind, not this one: 100 goes to 50,
					// then 25. The weak-point multiplier changes only this hit's damageInfo, so it
					// is not carried on.
					bulletAttack.damage *= PiercingDamageCoefficientPerTarget;
					if (hit.isSniperHit) damageInfo.damage *= weakPointMultiplier;
				},
			};
			// Only world geometry stops the bullet.
			attack.stopperMask = (LayerIndex.world).mask;
			attack.muzzleName = fromGun ? "MuzzleRight" : null;
			attack.tracerEffectPrefab = RailgunAssets.Tracer;
			attack.hitEffectPrefab = RailgunAssets.ImpactEffect;
			attack.Fire();
			// The coin that stopped the beam takes the shot on.
			if (coin) coin.HitByShot(chain ?? new CoinController.CoinShot {
				Attacker = attacker,
				Kind = CoinController.ShotKind.Railgun,
				Source = DamageSource.Primary,
				BeamDamage = damage,
				Crit = crit,
			});
		}

		private static NetworkSoundEventIndex _headshotSound = NetworkSoundEventIndex.Invalid;

		private static void PlayHeadshotSound(Vector3 position) {
			// The index is looked up once and cached; without a server or a known index, the sound
			// plays only locally.
			if (_headshotSound == NetworkSoundEventIndex.Invalid)
				_headshotSound = RailgunAssets.HeadshotEvent
					? RailgunAssets.HeadshotEvent.index
					: NetworkSoundEventCatalog.FindNetworkSoundEventIndex("Play_railgunner_m2_headshot");
			if (NetworkServer.active && _headshotSound != NetworkSoundEventIndex.Invalid)
				PointSoundManager.EmitSoundServer(_headshotSound, position);
			else
				PointSoundManager.EmitSoundLocal("Play_railgunner_m2_headshot", position);
		}

	}
}

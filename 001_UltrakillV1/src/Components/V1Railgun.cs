/*
 * Tracks a railgun's charges and reload for the body that has effective authority, and drives its
 * aim-down-sights zoom. Each frame Update syncs the stock to the capacity, then runs aiming,
 * reloading and the boost overlay in that order. A shot spends a charge through TryConsumeShot and
 * queues a reload. That reload starts only once aiming has fully eased out and any boost
 * confirmation is over. A press inside the bar's window boosts it through Boost and EndReload. The
 * static _local instance feeds LookSensitivity.
 */
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Audio;
using RoR2.HudOverlay;
using RoR2.Projectile;
using RoR2.UI;
using HG.BlendableTypes;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;

namespace UltrakillV1.Components {
	// A railgun weapon with a stock of charges. An emptied or spent stock reloads
	// on a timed bar; a press inside the bar's window ends the reload at once and
	// boosts the next shot. Holding secondary zooms in, with a scope overlay,
	// crosshair and looping sound.
	public class V1Railgun : MonoBehaviour {
		/// <summary>
		/// Minimum seconds between shots at attack speed 1; TryConsumeShot divides it by attack
		/// speed, so speed 2 gives 0.5 s.
		/// </summary>
		public const float FireInterval = 1f;
		/// <summary>
		/// Base reload length that the window constants are tuned to; StartReload scales them by
		/// the configured reload time over this value.
		/// </summary>
		public const float ReloadDuration = 1.5f;

		/// <summary>
		/// At the base reload the boost window runs from 0.5 s to 0.75 s of reload age, before
		/// haste is applied.
		/// </summary>
		public const float BoostWindowDelay = 0.5f;
		public const float BoostWindowDuration = 0.25f;
		/// <summary>
		/// Slack of 0.0125 s added to each edge of the window by InBoostWindow.
		/// </summary>
		public const float BoostGracePeriod = 0.025f / 2f;

		// Bonus damage added on top of the shot's, as a multiple of the body's damage.
		public const float BoostBonusDamageCoefficient = 5f;
		/// <summary>
		/// After a boost, firing and a new reload both wait this long, and the reload bar stays
		/// visible for the same time.
		/// </summary>
		public const float BoostConfirmDuration = 0.2f;

		public const float ScopeFov = 18f;
		public const float AdsOutSpeedMultiplier = 1.5f;

		/// <summary>
		/// Set each frame by the player-controlled authoritative instance and cleared when it is
		/// disabled; read only by LookSensitivity.
		/// </summary>
		private static V1Railgun _local;

		private RoR2.CharacterBody _body;
		private V1WeaponManager _weapons;
		private CameraTargetParams _cameraTargetParams;
		private CameraTargetParams.CameraParamsOverrideHandle _zoom;
		private OverlayController _scopeOverlay;
		private OverlayController _reloadOverlay;
		private OverlayController _boostOverlay;

		private ActiveReloadBarController _reloadBar;
		private CrosshairUtils.OverrideRequest _crosshair;
		private GameObject _crosshairPrefab;
		private LoopSoundManager.SoundLoopPtr _scopeLoop;

		public int Stock { get; private set; } = 1;
		public int Capacity => 1 + BonusCharges;
		public int BonusCharges {
			get {
				// Any missing link in the body, skill locator or secondary skill counts as zero
				// bonus charges.
				if (!_body || !_body.skillLocator || !_body.skillLocator.secondary) return 0;
				return _body.skillLocator.secondary.bonusStockFromBody;
			}
		}
		public bool Reloading { get; private set; }
		/// <summary>
		/// Set by every shot; the reload it asks for waits in UpdateReload until aiming is fully
		/// released.
		/// </summary>
		private bool _reloadQueued;
		private float _reloadAge;
		private float _reloadDuration;
		/// <summary>
		/// Window edges in seconds of reload age, computed in StartReload.
		/// </summary>
		private float _windowStart, _windowEnd;
		/// <summary>
		/// Only the first press of a reload is judged, so a miss cannot be retried.
		/// </summary>
		private bool _attempted;
		public float ReloadProgress => (Reloading && _reloadDuration > 0f)
			? Mathf.Clamp01(_reloadAge / _reloadDuration) : 0f;

		public float ReloadTime => _reloadDuration;

		// A boosted shot, waiting for the next trigger pull.
		public bool Boosted { get; private set; }
		public float LastBoostTime { get; private set; } = -10f;

		public bool CanFire =>
			Stock > 0 && !Reloading && Time.time >= _confirmEnd && Time.time >= _nextShotTime;

		public float LastFireTime { get; private set; } = -10f;
		public float AdsProgress { get; private set; }

		private float _removeReloadOverlayAt = -1f;
		/// <summary>
		/// Smoothstep curve: Ease(0.25) = 0.0625 * 2.5 = 0.15625, and Ease(0.5) = 0.5.
		/// </summary>
		public static float Ease(float t) => t * t * (3f - 2f * t);

		// The eased aim: 0 from the hip, 1 fully zoomed.
		public float AdsWeight => Ease(AdsProgress);

		// Scales look sensitivity for the local body while it aims.
		public static float LookSensitivity(GameObject target) {
			if (!_local || _local.gameObject != target) return 1f;
			if (_local.AdsProgress <= 0f) return 1f;
			// Blends toward the configured sensitivity by the eased weight, so a weight of 0.5
			// gives the midpoint between 1 and the configured value.
			return Mathf.Lerp(1f, ModConfig.RailgunAdsSensitivity.Value, _local.AdsWeight);
		}

		public bool Aiming { get; private set; }
		public bool InHand => _weapons && _weapons.CurrentWeapon == V1WeaponManager.WeaponType.Railgun;

		private void Awake() {
			_body = GetComponent<CharacterBody>();
			_weapons = GetComponent<V1WeaponManager>();
			_cameraTargetParams = GetComponent<CameraTargetParams>();
		}

		private void Start() {
			RailgunAssets.EnsureSoundBank();
			Stock = Capacity;
		}

		/// <summary>
		/// Zeroing progress before ApplyAds makes the weight 0, which drops the zoom, the scope
		/// overlay and the crosshair override.
		/// </summary>
		private void OnDisable() {
			AdsProgress = 0f;
			Aiming = false;
			ApplyAds();
			SetScopeLoop(false);
			RemoveOverlay(ref _reloadOverlay);
			RemoveOverlay(ref _boostOverlay);
			_reloadBar = null;
			if (_local == this) _local = null;
		}

		private void Update() {
			if (!_body || !_body.hasEffectiveAuthority) return;
			if (_body.isPlayerControlled) _local = this;

			float dt = Time.deltaTime;
			// A raised capacity grants its new charges; a lowered one clamps the stock.
			int capacity = Capacity;
			// _lastCapacity starts at 0, so the first frame only records it; a rise from 1 to 3
			// with stock 1 then gives stock 3.
			if (capacity > _lastCapacity && _lastCapacity > 0) Stock += capacity - _lastCapacity;
			_lastCapacity = capacity;
			if (Stock > capacity) Stock = capacity;
			UpdateAds(dt);
			UpdateReload(dt);
			UpdateBoostOverlay();
		}

		private int _lastCapacity;

		/// <summary>Spends a charge if a shot can be fired; a boosted shot hands back its
		/// bonus damage.</summary>
		public bool TryConsumeShot(out float bonusDamage) {
			bonusDamage = 0f;
			if (!CanFire) return false;
			Stock--;
			_reloadQueued = true;
			// Attack speed is floored at 0.1 so the interval stays finite.
			float attackSpeed = _body ? Mathf.Max(0.1f, _body.attackSpeed) : 1f;
			_nextShotTime = Time.time + FireInterval / attackSpeed;
			if (Boosted) {
				// With body damage 12 the bonus is 5 * 12 = 60; without a body the fallback of 12
				// is used.
				bonusDamage = BoostBonusDamageCoefficient * (_body ? _body.damage : 12f);
				Boosted = false;
			}
			return true;
		}

		/// <summary>Called after this shot has left.</summary>
		public void NotifyFired() => LastFireTime = Time.time;

		private void Boost() {
			Util.PlaySound("Play_railgunner_m2_reload_pass", gameObject);
			if (_reloadBar) _reloadBar.SetWasWindowHit(true);
			Boosted = true;
			LastBoostTime = Time.time;
			_confirmEnd = Time.time + BoostConfirmDuration;
			// Passing the confirm duration keeps the bar on screen for that long;
			// UpdateBoostOverlay removes it later.
			EndReload(BoostConfirmDuration);
		}

		private void EndReload(float keepOverlayFor = 0f) {
			Reloading = false;
			// Any end of a reload refills to full capacity, not by one charge.
			Stock = Capacity;
			if (keepOverlayFor > 0f) { _removeReloadOverlayAt = Time.time + keepOverlayFor; return; }
			RemoveOverlay(ref _reloadOverlay);
		}

		private void UpdateReloadOverlay(bool show) {
			if (show && _reloadOverlay == null && RailgunAssets.ReloadUI) {
				_reloadOverlay = HudOverlayManager.AddOverlay(gameObject, new OverlayCreationParams {
					prefab = RailgunAssets.ReloadUI,
					childLocatorEntry = "CrosshairExtras",
				});
				// The bar instance arrives through this callback, so the window range is set here
				// as fractions of the duration, e.g. 0.375 / 1.125 ≈ 0.33.
				_reloadOverlay.onInstanceAdded += (controller, instance) => {
					_reloadBar = instance.GetComponent<ActiveReloadBarController>();
					if (_reloadBar && _reloadDuration > 0f)
						_reloadBar.SetWindowRange(_windowStart / _reloadDuration, _windowEnd / _reloadDuration);
				};
				_reloadOverlay.onInstanceRemove += (controller, instance) => { _reloadBar = null; };
			} else if (!show) {
				RemoveOverlay(ref _reloadOverlay);
			}

			if (_reloadBar && _reloadDuration > 0f) {
				_reloadBar.SetTValue(_reloadAge / _reloadDuration);
				_reloadBar.SetIsWindowActive(InBoostWindow());
			}
		}

		private void UpdateBoostOverlay() {
			// The reload bar lingers briefly past a boosted reload.
			if (_removeReloadOverlayAt >= 0f && Time.time >= _removeReloadOverlayAt) {
				_removeReloadOverlayAt = -1f;
				// A reload that began during the delay keeps its overlay.
				if (!Reloading) RemoveOverlay(ref _reloadOverlay);
			}

			bool show = Boosted && InHand && !V1WeaponTerminal.IsShopping(_body);
			if (show && _boostOverlay == null && RailgunAssets.BoostUI) {
				_boostOverlay = HudOverlayManager.AddOverlay(gameObject, new OverlayCreationParams {
					prefab = RailgunAssets.BoostUI,
					childLocatorEntry = "CrosshairExtras",
				});
			} else if (!show) {
				RemoveOverlay(ref _boostOverlay);
			}
		}

		private static void RemoveOverlay(ref OverlayController overlay) {
			if (overlay == null) return;
			HudOverlayManager.RemoveOverlay(overlay);
			overlay = null;
		}

		private void UpdateReload(float dt) {
			if (!Reloading) {
				if (Stock <= 0) _reloadQueued = true;
				// Reloading waits until aim is released and fully eased out, and past any boost
				// confirmation.
				if (_reloadQueued && !Aiming && AdsProgress <= 0f && Time.time >= _confirmEnd)
					StartReload();
				return;
			}

			_reloadAge += dt;
			bool show = InHand && !V1WeaponTerminal.IsShopping(_body);
			UpdateReloadOverlay(show);

			bool down = _body.inputBank && _body.inputBank.skill1.down;
			// Edge detection: only the frame the primary button goes down counts as a press.
			bool pressed = down && !_primaryWasDown;
			_primaryWasDown = down;

			// Presses only count while the bar is visible and this reload has not been tried yet;
			// a miss lets the reload run its full length.
			if (pressed && show && !_attempted) {
				_attempted = true;
				Util.PlaySound("Play_bandit_M1_pump", gameObject);
				if (InBoostWindow()) {
					Boost();
					return;
				} else {
					Util.PlaySound("Play_railgunner_m2_reload_basic", gameObject);
					if (_reloadBar) _reloadBar.SetWasFailure(true);
				}
			}

			// Reaching the full duration without a boost ends the reload normally.
			if (_reloadAge >= _reloadDuration) {
				Util.PlaySound("Play_railgunner_m2_reload_fail", gameObject);
				EndReload();
			}
		}

		private bool _primaryWasDown;

		// Haste speeds up only the part of the reload after the boost window's end.
		private void StartReload() {
			_reloadQueued = false;
			Reloading = true;
			_attempted = false;
			_reloadAge = 0f;
			// Priming with the current button state keeps a button held from the last shot from
			// counting as a press.
			_primaryWasDown = _body.inputBank && _body.inputBank.skill1.down;
			float attackSpeed = Mathf.Max(0.1f, _body.attackSpeed);
			float reloadTime = ModConfig.RailgunReloadTime.Value;
			float windowScale = reloadTime / ReloadDuration;
			float hold = (BoostWindowDelay + BoostWindowDuration) * windowScale;
			// With a reload time of 1.5 and attack speed 2: windowScale 1, hold 0.75, duration
			// 0.75 + 0.75 / 2 = 1.125.
			_reloadDuration = hold + (reloadTime - hold) / attackSpeed;
			// Taking the earlier start and later end keeps the wider of the scaled and unscaled
			// windows: speed 2 gives 0.375 to 0.75, and speed 0.5 (duration 2.25) gives 0.5 to
			// 1.125.
			_windowStart = Mathf.Min(BoostWindowDelay * windowScale / reloadTime * _reloadDuration, BoostWindowDelay * windowScale);
			_windowEnd = Mathf.Max(hold / reloadTime * _reloadDuration, hold);
		}

		private bool InBoostWindow() {
			// True while the age is inside the window widened by the grace period on both sides.
			return _windowStart - _reloadAge < BoostGracePeriod
				&& _reloadAge - _windowEnd < BoostGracePeriod;
		}

		private float _confirmEnd;
		private float _nextShotTime;

		private void UpdateAds(float dt) {
			HealthComponent health = _body.healthComponent;
			Aiming = InHand && _body.inputBank && _body.inputBank.skill2.down
				&& (!health || health.alive)
				&& !_body.currentVehicle && !V1WeaponTerminal.IsShopping(_body)
				&& !PauseManager.isPaused;
			float adsTime = Mathf.Max(0.01f, ModConfig.RailgunAdsTime.Value);
			float target = Aiming ? 1f : 0f;
			// With an aim time of 0.2 s, zooming in takes 0.2 s and zooming out about 0.133 s.
			float speed = Aiming ? 1f / adsTime : AdsOutSpeedMultiplier / adsTime;
			AdsProgress = Mathf.MoveTowards(AdsProgress, target, speed * dt);
			if (Aiming && !_wasAiming) {
				Util.PlaySound("Play_railgunner_m2_scope_in", gameObject);
			} else if (!Aiming && _wasAiming && AdsProgress > 0f) {
				Util.PlaySound("Play_railgunner_m2_scope_out", gameObject);
			}
			_wasAiming = Aiming;
			// The looping scope sound plays only at full zoom.
			SetScopeLoop(AdsProgress >= 1f);
			ApplyAds();
		}

		private void ApplyAds() {
			float weight = AdsWeight;
			SetZoom(weight);

			if (weight > 0f && _scopeOverlay == null && RailgunAssets.ScopeOverlay) {
				_scopeOverlay = HudOverlayManager.AddOverlay(gameObject, new OverlayCreationParams {
					prefab = RailgunAssets.ScopeOverlay,
					childLocatorEntry = "ScopeContainer",
				});
			} else if (weight <= 0f) {
				RemoveOverlay(ref _scopeOverlay);
			}
			// The overlay fades with linear progress, while the zoom uses the eased weight.
			if (_scopeOverlay != null) _scopeOverlay.alpha = AdsProgress;

			// No crosshair override from the hip, the scope crosshair at full zoom, a dot while
			// zooming in, and a blank one while zooming out.
			GameObject wanted = weight <= 0f ? null
				: AdsProgress >= 1f ? RailgunAssets.ScopeCrosshair
				: Aiming ? RailgunAssets.DotCrosshair
				: RailgunAssets.BlankCrosshair;
			// The override is swapped only when the wanted prefab changes, so it is not
			// re-requested every frame.
			if (wanted != _crosshairPrefab) {
				_crosshair?.Dispose();
				_crosshair = null;
				_crosshairPrefab = wanted;
				if (wanted && _body) {
					_crosshair = CrosshairUtils.RequestOverrideForBody(
						_body, wanted, CrosshairUtils.OverridePriority.PrioritySkill);
				}
			}
		}

		private void SetZoom(float weight) {
			if (!_cameraTargetParams) return;
			if (weight > 0f) {
				// The override is added once at priority 2 with no transition time; afterwards
				// only its FOV alpha is updated each frame.
				if (!_zoom.isValid) {
					var camParams = new CharacterCameraParamsData();
					camParams.fov = new BlendableFloat { value = ModConfig.RailgunAdsFov.Value, alpha = weight };
					_zoom = _cameraTargetParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest {
						cameraParamsData = camParams,
						priority = 2f,
					}, 0f);
				}
				if (_zoom.target != null)
					_zoom.target.cameraParamsData.fov = new BlendableFloat { value = ModConfig.RailgunAdsFov.Value, alpha = weight };
			} else if (_zoom.isValid) {
				// The handle returned by the removal replaces the old one.
				_zoom = _cameraTargetParams.RemoveParamsOverride(_zoom, 0f);
			}
		}

		private bool _wasAiming;

		private void SetScopeLoop(bool on) {
			if (on && !_scopeLoop.isValid && RailgunAssets.ScopeLoop) {
				_scopeLoop = LoopSoundManager.PlaySoundLoopLocal(gameObject, RailgunAssets.ScopeLoop);
			} else if (!on && _scopeLoop.isValid) {
				LoopSoundManager.StopSoundLoopLocal(_scopeLoop);
				// Resetting the handle lets the next full zoom start a new loop.
				_scopeLoop = default;
			}
		}

		/// <summary>
		/// Releases the crosshair override and scope overlay.
		/// </summary>
		private void OnDestroy() {
			_crosshair?.Dispose();
			_crosshair = null;
			RemoveOverlay(ref _scopeOverlay);
		}
	}
}

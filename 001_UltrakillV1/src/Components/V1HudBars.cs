using System;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using TMPro;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace UltrakillV1.Components
{
    // The extra bars under the health bar — the stamina meter and the railcannon charge —
    // drawn as copies of the health bar itself, so they get the same art, border, size
    // and placement as the host's own bar rather than a hand-drawn approximation.
    public class V1HudBars : MonoBehaviour
    {
        // How tall each extra bar is relative to the host's bar. Deliberately thinner
        // than the health bar so they read as secondary meters under it.
        private const float StaminaHeight = 0.6f;
        private const float RailHeight = 0.4f;
        // Gap between two bars, as a fraction of the health bar's height.
        private const float Gap = 0.2f;
        // Gap between two stamina segments, as a fraction of the bar's width.
        private const float SegmentGap = 0.012f;
        private static readonly Color StaminaFull = new Color(0.1f, 0.8f, 1f, 1f);
        private static readonly Color StaminaCharging = new Color(0.06f, 0.42f, 0.6f, 1f);
        private static readonly Color StaminaEmpty = new Color(0.04f, 0.12f, 0.18f, 0.85f);
        private static readonly Color RailCharging = new Color(0.1f, 0.35f, 0.55f, 1f);
        private static readonly Color RailFull = new Color(0.25f, 0.906f, 1f, 1f);
        private static readonly Color RailEmpty = new Color(0.04f, 0.1f, 0.15f, 0.85f);

        private sealed class Bar
        {
            public RectTransform Root; // instance of the healthbar prefab, trimmed to its art
            public RectTransform Container; // the copied style's bar container
        }

        private CharacterBody _body;
        private V1MovementController _movement;
        private V1WeaponManager _weapons;
        private V1Railcannon _railcannon;
        private HUD _hud;
        private HealthBar _template;
        private Bar _stamina;
        private Bar _rail;
        private Image[] _segmentBacks;
        private Image[] _segmentFills;
        private Image _railBack;
        private Image _railFill;
        private float _railFlash;
        private bool _railFlashed;
        private bool _failed;

        private void Awake()
        {
            _body = GetComponent<CharacterBody>();
            _movement = GetComponent<V1MovementController>();
            _weapons = GetComponent<V1WeaponManager>();
            _railcannon = GetComponent<V1Railcannon>();
        }

        private void LateUpdate()
        {
            // After any failure _failed stays set, so the bars are never retried and errors aren't
            // logged every frame. Only the local player's own body gets bars.
            if (_failed || !_body || !_body.hasEffectiveAuthority || !_body.isPlayerControlled)
                return;
            // The HUD may not exist yet on early frames, so the search repeats each frame until it
            // succeeds.
            if (!_hud && !FindHud())
                return;
            // A null stamina bar means nothing has been built yet. Clear also resets it, but after
            // a failure the _failed check above stops a rebuild.
            if (_stamina == null && !Build())
                return;
            try
            {
                Place();
                UpdateStamina();
                UpdateRail();
            }
            catch (Exception e)
            {
                _failed = true;
                Debug.LogError("[UltrakillV1] HUD bars failed: " + e);
                Clear();
            }
        }

        private bool FindHud()
        {
            foreach (HUD hud in HUD.readOnlyInstanceList)
            {
                // Picks the HUD that follows this body's master; HUDs for other players are
                // skipped.
                if (!hud || !hud.targetMaster || hud.targetMaster != _body.master || !hud.healthBar)
                    continue;
                _hud = hud;
                _template = hud.healthBar;
                return true;
            }
            return false;
        }

        private bool Build()
        {
            try
            {
                HealthBarStyle style = _template.style;
                if (!style || !style.barPrefab || !_template.barContainer)
                    throw new Exception("health bar without style or bar container");
                _stamina = CloneBar("V1StaminaBar", StaminaHeight);
                _rail = CloneBar("V1RailcannonBar", RailHeight);
                // Without a movement controller the stamina meter defaults to three segments, the
                // same as in UpdateStamina.
                int bars = _movement ? _movement.StaminaBars : V1MovementController.BaseStaminaBars;
                BuildSegments(bars);
                return true;
            }
            catch (Exception e)
            {
                _failed = true;
                Debug.LogError("[UltrakillV1] HUD bars could not be built: " + e);
                Clear();
                return false;
            }
        }

        // Instances the health bar and trims the copy to just its bar art under an
        // emptied container — no text, number sprites, backdrop or status overlays.
        // The copy is made under an inactive holder so its components don't wake up.
        private Bar CloneBar(string name, float heightFactor)
        {
            RectTransform healthRect = (RectTransform)_template.transform;
            GameObject holder = new GameObject("V1HudBarHolder");
            // Children of an inactive holder are instantiated inactive, so the copied health bar's
            // scripts don't start running before they are stripped.
            holder.SetActive(false); // keep Awake/OnEnable off the trimmed copy
            try
            {
                GameObject copy = UnityEngine.Object.Instantiate(healthRect.gameObject, holder.transform, false);
                copy.name = name;
                Transform copiedContainer = Counterpart(healthRect, _template.barContainer, copy.transform);
                if (!copiedContainer)
                    throw new Exception("bar container not found in the copy");
                // Drop the copied bar segments; the fills are added separately.
                for (int i = copiedContainer.childCount - 1; i >= 0; i--)
                    UnityEngine.Object.DestroyImmediate(copiedContainer.GetChild(i).gameObject);
                // Strip the pieces outside the container: backdrop, status images,
                // number sprites and the texts. All are looked up before any is stripped, since
                // a strip shifts the sibling indexes that Counterpart follows.
                Transform[] pieces =
                {
                    Counterpart(healthRect, _template.eliteBackdropRectTransform, copy.transform),
                    Counterpart(healthRect, _template.criticallyHurtImage
                        ? _template.criticallyHurtImage.transform : null, copy.transform),
                    // No death face / skull — the railcannon bar is a charge meter, not a HP bar.
                    Counterpart(healthRect, _template.deadImage
                        ? _template.deadImage.transform : null, copy.transform),
                    Counterpart(healthRect, _template.sharedSufferingRoot, copy.transform),
                    Counterpart(healthRect, _template.spriteAsNumberManager
                        ? _template.spriteAsNumberManager.transform : null, copy.transform),
                };
                foreach (Transform piece in pieces)
                    Strip(copy.transform, copiedContainer, piece);
                foreach (TMP_Text text in copy.GetComponentsInChildren<TMP_Text>(true))
                {
                    if (text)
                        Strip(copy.transform, copiedContainer, text.transform);
                }
                foreach (SpriteAsNumberManager number in copy.GetComponentsInChildren<SpriteAsNumberManager>(true))
                {
                    if (number)
                        Strip(copy.transform, copiedContainer, number.transform);
                }
                // Without its HealthBar component the copy is no longer driven as a health bar and
                // keeps only the art it was left with.
                UnityEngine.Object.DestroyImmediate(copy.GetComponent<HealthBar>());
                // Keep the copy out of the parent's layout and hang it beside the health bar.
                LayoutElement layout = copy.GetComponent<LayoutElement>();
                if (!layout)
                    layout = copy.AddComponent<LayoutElement>();
                layout.ignoreLayout = true;
                RectTransform rect = (RectTransform)copy.transform;
                // The copy is reparented out of the holder before the holder is destroyed below,
                // so it survives that destroy.
                rect.SetParent(healthRect.parent, false);
                // Taking the health bar's sibling index places the copy just before it in draw
                // order.
                rect.SetSiblingIndex(healthRect.GetSiblingIndex());
                // Height is only scaled when the vertical anchors coincide. With stretched
                // anchors, sizeDelta.y is an offset, not a height.
                if (Mathf.Approximately(rect.anchorMin.y, rect.anchorMax.y))
                    rect.sizeDelta = new Vector2(rect.sizeDelta.x, rect.sizeDelta.y * heightFactor);
                // Enabled only after trimming, so the stripped pieces never wake up.
                copy.SetActive(true);
                return new Bar { Root = rect, Container = (RectTransform)copiedContainer };
            }
            finally
            {
                // Runs on success and on a throw alike, so the holder never lingers. If cloning
                // threw, any copy still under it is destroyed with it.
                UnityEngine.Object.Destroy(holder);
            }
        }

        // Maps a node inside the original hierarchy onto its twin inside the copy by
        // the child-index path down from the original root.
        private static Transform Counterpart(Transform original, Transform target, Transform copy)
        {
            if (!target)
                return null;
            List<int> path = new List<int>();
            // Records the sibling index at each level up to the original root. Reaching a null
            // parent means the target is not under the original, so there is no counterpart.
            for (Transform t = target; t != original; t = t.parent)
            {
                if (!t)
                    return null;
                path.Add(t.GetSiblingIndex());
            }
            Transform current = copy;
            for (int i = path.Count - 1; i >= 0; i--)
            {
                // The copy's hierarchy may differ in shape; an index past the end means there is
                // no twin.
                if (path[i] >= current.childCount)
                    return null;
                current = current.GetChild(path[i]);
            }
            return current;
        }

        // Removes a copied piece unless it is the root or the container sits under it.
        private static void Strip(Transform root, Transform container, Transform piece)
        {
            if (!piece || piece == root)
                return;
            // A piece that contains the container is kept, because removing it would take the bar
            // art with it.
            for (Transform t = container; t; t = t.parent)
            {
                if (t == piece)
                    return;
            }
            UnityEngine.Object.DestroyImmediate(piece.gameObject);
        }

        // Adds one bar image from the style's bar prefab, spanning xMin..xMax of the
        // container width, in the style's instant health bar look.
        private Image AddFill(Bar bar, string name, float xMin, float xMax)
        {
            HealthBarStyle style = _template.style;
            HealthBarStyle.BarStyle barStyle = style.instantHealthBarStyle;
            GameObject fill = UnityEngine.Object.Instantiate(style.barPrefab, bar.Container, false);
            fill.name = name;
            Image image = fill.GetComponent<Image>();
            if (barStyle.sprite)
                image.sprite = barStyle.sprite;
            image.type = barStyle.imageType;
            // Filled images would otherwise show only part of the bar; widths are set through
            // anchors instead.
            if (image.type == Image.Type.Filled)
                image.fillAmount = 1f;
            RectTransform rect = (RectTransform)fill.transform;
            rect.anchorMin = new Vector2(xMin, 0f);
            rect.anchorMax = new Vector2(xMax, 1f);
            rect.anchoredPosition = Vector2.zero;
            // Padding from the style's size delta, matching the host bar's fill inset.
            rect.sizeDelta = new Vector2(barStyle.sizeDelta * 0.5f + 1f, barStyle.sizeDelta + 1f);
            return image;
        }

        // (Re)builds the stamina segments — a backer and a fill per segment, each in an
        // equal slice of the width — and the railcannon backer and fill once.
        private void BuildSegments(int count)
        {
            // When the segment count changes, the old images are destroyed before new ones are
            // made, so stale segments don't pile up.
            if (_segmentBacks != null)
            {
                foreach (Image back in _segmentBacks)
                {
                    if (back)
                        UnityEngine.Object.Destroy(back.gameObject);
                }
                foreach (Image fill in _segmentFills)
                {
                    if (fill)
                        UnityEngine.Object.Destroy(fill.gameObject);
                }
            }
            _segmentBacks = new Image[count];
            _segmentFills = new Image[count];
            // The gaps come out of the width first, then the rest is split evenly. For 3 segments:
            // (1 - 0.024) / 3 ≈ 0.325 each, starting at 0, 0.337 and 0.675.
            float width = (1f - SegmentGap * (count - 1)) / count;
            for (int i = 0; i < count; i++)
            {
                float xMin = i * (width + SegmentGap);
                _segmentBacks[i] = AddFill(_stamina, "StaminaSegment" + i, xMin, xMin + width);
                _segmentBacks[i].color = StaminaEmpty;
                // The fill is a second image over the backer in the same slice; only its width
                // changes later.
                _segmentFills[i] = AddFill(_stamina, "StaminaFill" + i, xMin, xMin + width);
            }
            // The rail images are made only once, so a rebuild of the stamina segments leaves them
            // alone.
            if (_railBack == null)
            {
                _railBack = AddFill(_rail, "RailcannonBack", 0f, 1f);
                _railBack.color = RailEmpty;
                _railFill = AddFill(_rail, "RailcannonFill", 0f, 1f);
            }
        }

        // Stacks the stamina bar under the health bar and the railcannon bar under it.
        private void Place()
        {
            Transform original = _template.transform;
            RectTransform row = (RectTransform)original;
            // The gap is 20% of the health bar's scaled height and is placed between each pair of
            // bars.
            float margin = row.rect.height * original.localScale.y * Gap;
            float top = original.localPosition.y + row.rect.yMin * original.localScale.y - margin;
            // The rail bar hangs below the stamina bar's bottom edge. When the rail bar is hidden,
            // it is not moved.
            top = Hang(_stamina, original, top) - margin;
            if (_rail.Root.gameObject.activeSelf)
                Hang(_rail, original, top);
        }

        // Puts the bar's top edge at the given height and returns its bottom edge.
        private static float Hang(Bar bar, Transform original, float top)
        {
            Rect rect = bar.Root.rect;
            float scale = bar.Root.localScale.y;
            Vector3 position = original.localPosition;
            // Converts the desired top edge into a pivot position; rect.yMax is the top relative
            // to the pivot.
            position.y = top - rect.yMax * scale;
            bar.Root.localPosition = position;
            return top - rect.height * scale;
        }

        private void UpdateStamina()
        {
            int bars = _movement ? _movement.StaminaBars : V1MovementController.BaseStaminaBars;
            if (bars != _segmentFills.Length)
                BuildSegments(bars);
            // Without a movement controller every segment shows full.
            float stamina = _movement ? _movement.Stamina : bars * V1MovementController.StaminaPerBar;
            float width = (1f - SegmentGap * (bars - 1)) / bars;
            for (int i = 0; i < bars; i++)
            {
                // Each segment holds 100 stamina. For example, 150 stamina fills segment 0 fully,
                // segment 1 half, and leaves segment 2 empty.
                float level = Mathf.Clamp01((stamina - i * V1MovementController.StaminaPerBar) / V1MovementController.StaminaPerBar);
                Image fill = _segmentFills[i];
                // An empty segment's fill is hidden so only the dark backer shows.
                fill.enabled = level > 0f;
                fill.color = level >= 1f ? StaminaFull : StaminaCharging;
                SetSlice(fill, i * (width + SegmentGap), width * level);
            }
        }

        private void UpdateRail()
        {
            bool unlocked = _railcannon && _weapons
                && _weapons.IsWeaponUnlocked(V1WeaponManager.WeaponType.RailcannonElectric);
            if (_rail.Root.gameObject.activeSelf != unlocked)
                _rail.Root.gameObject.SetActive(unlocked);
            if (!unlocked)
                return;
            Color color;
            if (_railcannon.IsReady)
            {
                // The white flash starts once, on the frame the cannon becomes ready, then fades
                // back to the full colour over one second.
                if (!_railFlashed)
                    _railFlash = 1f;
                _railFlashed = true;
                color = Color.Lerp(RailFull, Color.white, _railFlash);
                _railFlash = Mathf.MoveTowards(_railFlash, 0f, Time.deltaTime);
            }
            else
            {
                // Resetting here lets the next time it becomes ready flash again.
                _railFlashed = false;
                _railFlash = 0f;
                color = RailCharging;
            }
            _railFill.color = color;
            _railFill.enabled = _railcannon.Fill > 0f;
            SetSlice(_railFill, 0f, _railcannon.Fill);
        }

        private static void SetSlice(Image image, float xMin, float width)
        {
            RectTransform rect = (RectTransform)image.transform;
            Vector2 min = rect.anchorMin;
            Vector2 max = rect.anchorMax;
            // Skips writing anchors that haven't changed, so the layout isn't dirtied every frame.
            if (min.x == xMin && max.x == xMin + width)
                return;
            rect.anchorMin = new Vector2(xMin, min.y);
            rect.anchorMax = new Vector2(xMin + width, max.y);
        }

        private void Clear()
        {
            if (_stamina != null && _stamina.Root)
                UnityEngine.Object.Destroy(_stamina.Root.gameObject);
            if (_rail != null && _rail.Root)
                UnityEngine.Object.Destroy(_rail.Root.gameObject);
            // Clearing the references lets later null checks tell that the bars are gone.
            _stamina = _rail = null;
        }

        private void OnDestroy()
        {
            Clear();
        }
    }
}

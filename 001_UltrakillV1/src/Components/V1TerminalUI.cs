/*
 * Builds the weapon terminal's UI in code. A static factory creates RectTransforms, images,
 * TextMeshPro labels and window headers, and two MonoBehaviours handle button tint feedback and
 * the opening animation. Sprites are fetched by name through a cache that also remembers misses.
 * The font is built at most once from a bundled TTF and otherwise falls back to RoR2's default
 * language font. Images whose sprite is missing get a tint chosen from the sprite name.
 * TerminalButton only colors its graphic from Hovered and Press and reads no input itself.
 */
using System.Collections.Generic;
using RoR2.UI;
using TMPro;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace UltrakillV1.Components
{
    /// <summary>
    /// UI factory and widgets for the weapon terminal. Everything in here is presentation.
    /// </summary>
    public static class V1TerminalUI
    {
        /// <summary>
        /// Used both as the asset name to load and as the prefix of the generated font's name.
        /// </summary>
        public const string FontName = "fs-tahoma-8px";
        /// <summary>
        /// The tint's lerp time constant, in seconds of unscaled time.
        /// </summary>
        public const float ButtonFade = 0.1f;

        public static readonly Color TextRed = new Color(1f, 0.263f, 0.263f);
        public static readonly Color ButtonHighlight = new Color(1f, 0f, 0f);
        public static readonly Color ButtonPressed = new Color(0.78f, 0.78f, 0.78f);

        /// <summary>
        /// Values may be null, so a failed load stays cached and is never retried.
        /// </summary>
        static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
        static TMP_FontAsset _font;
        /// <summary>
        /// Set on the first font read so a failed load or build is attempted only once.
        /// </summary>
        static bool _fontTried;

        #region Sprites

        public static void RegisterSprite(string name, Sprite sprite)
        {
            // Overwrites any existing entry, including a cached miss; empty names and null sprites
            // are ignored.
            if (!string.IsNullOrEmpty(name) && sprite) Sprites[name] = sprite;
        }

        public static Sprite GetSprite(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // TryGetValue succeeds for a stored null too, which is what stops repeated loads.
            if (!Sprites.TryGetValue(name, out Sprite sprite))
            {
                // Load once and cache the result, including a miss.
                sprite = ModAssets.LoadAsset<Sprite>(name);
                Sprites[name] = sprite;
            }
            return sprite;
        }

        #endregion

        #region Font

        public static TMP_FontAsset TerminalFont
        {
            get
            {
                // After the first attempt, whether it worked or not, this returns at once; a
                // failed build leaves _font null, so every later read gets the default font.
                if (_font || _fontTried) return _font ? _font : HGTextMeshProUGUI.defaultLanguageFont;
                _fontTried = true;
                var ttf = ModAssets.LoadAsset<Font>(FontName);
                if (ttf)
                {
                    try
                    {
                        // SDF atlas at 64px with 6px padding.
                        _font = TMP_FontAsset.CreateFontAsset(ttf, 64, 6,
                            UnityEngine.TextCore.LowLevel.GlyphRenderMode.SDFAA, 1024, 1024,
                            AtlasPopulationMode.Dynamic, true);
                        if (_font) _font.name = FontName + " (V1 terminal)";
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning("[UltrakillV1] Terminal font unavailable, using RoR2's: " + e.Message);
                    }
                }
                return _font ? _font : HGTextMeshProUGUI.defaultLanguageFont;
            }
        }

        #endregion

        #region Factory

        public static RectTransform Rect(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 position, Vector2 size, Vector2 pivot)
        {
            // Copying the parent's layer keeps the new object on the same layer as its canvas.
            var go = new GameObject(name) { layer = parent.gameObject.layer };
            var rt = go.AddComponent<RectTransform>();
            // SetParent with false keeps local values, so the anchors and position set next are
            // relative to this parent.
            rt.SetParent(parent, false);
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.sizeDelta = size;
            rt.anchoredPosition = position;
            return rt;
        }

        /// <summary>
        /// Anchors span the whole parent, so size is a delta: the default zero matches the parent
        /// exactly, and positive values grow past it.
        /// </summary>
        public static RectTransform Fill(Transform parent, string name, Vector2 position = default,
            Vector2 size = default)
        {
            return Rect(parent, name, Vector2.zero, Vector2.one, position, size, new Vector2(0.5f, 0.5f));
        }

        public static Image AddImage(RectTransform rt, string sprite, bool sliced, Color color,
            float pixelsPerUnitMultiplier = 1f)
        {
            var image = rt.gameObject.AddComponent<Image>();
            image.sprite = GetSprite(sprite);
            // Slicing needs a sprite, so a missing sprite falls back to Simple.
            image.type = sliced && image.sprite ? Image.Type.Sliced : Image.Type.Simple;
            image.pixelsPerUnitMultiplier = pixelsPerUnitMultiplier;
            image.fillCenter = true;
            // Images without art get a tint from their name instead of an invisible hole.
            image.color = image.sprite ? color : FallbackColor(sprite, color);
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Checks run in order. A name containing "base" or "inset" gets a dark panel tint, white
        /// becoming (0.08, 0.08, 0.1, 0.95). A "button" name gets mid-gray. Any other name keeps
        /// its color at 60% alpha, white becoming alpha 0.6. A name with both "base" and "button"
        /// takes the dark tint.
        /// </summary>
        static Color FallbackColor(string sprite, Color color)
        {
            if (string.IsNullOrEmpty(sprite)) return color;
            if (sprite.Contains("base") || sprite.Contains("inset")) return new Color(0.08f, 0.08f, 0.1f, 0.95f) * color;
            if (sprite.Contains("button")) return new Color(0.25f, 0.25f, 0.28f, 1f) * color;
            return new Color(color.r, color.g, color.b, color.a * 0.6f);
        }

        public static TextMeshProUGUI AddText(RectTransform rt, string text, float size,
            HorizontalAlignmentOptions horizontal, VerticalAlignmentOptions vertical,
            FontStyles style = FontStyles.Normal, Vector4 margin = default)
        {
            var label = rt.gameObject.AddComponent<TextMeshProUGUI>();
            label.font = TerminalFont;
            label.text = text;
            label.fontSize = size;
            label.fontStyle = style;
            label.color = Color.white;
            label.horizontalAlignment = horizontal;
            label.verticalAlignment = vertical;
            label.enableWordWrapping = true;
            label.richText = true;
            label.margin = margin;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>A full-rect label, centered, in the given parent.</summary>
        public static TextMeshProUGUI AddLabel(RectTransform parent, string text, float size,
            HorizontalAlignmentOptions horizontal = HorizontalAlignmentOptions.Center,
            VerticalAlignmentOptions vertical = VerticalAlignmentOptions.Middle, FontStyles style = FontStyles.Normal)
        {
            // Creates a child named "Text" that fills the parent, with no margin.
            return AddText(Fill(parent, "Text"), text, size, horizontal, vertical, style);
        }

        /// <summary>Makes an image clickable with the terminal's hover/press feedback.</summary>
        public static TerminalButton MakeButton(Image image, System.Action onClick, bool highlightRed = true)
        {
            var button = image.gameObject.AddComponent<TerminalButton>();
            button.Graphic = image;
            button.OnClick = onClick;
            // A false flag gives a near-white hover instead of red.
            button.Highlight = highlightRed ? ButtonHighlight : new Color(0.96f, 0.96f, 0.96f);
            return button;
        }

        /// <summary>The terminal's open effect: the window grows out of itself.</summary>
        public static TerminalOpenEffect OpenEffect(RectTransform rt)
        {
            // Adding the component to an active object runs OnEnable at once, so the window snaps
            // to 0.05 scale and grows from there. Re-enabling it replays the effect.
            return rt.gameObject.AddComponent<TerminalOpenEffect>();
        }

        #endregion

        #region Chrome

        /// <summary>The window header: icon top-left, title beside it, three small buttons in the
        /// top-right. Returns the title label.</summary>
        public static TextMeshProUGUI WindowFrame(RectTransform window, string icon, string title,
            float titleWidth = 200f)
        {
            // A 40×40 icon pinned to the top-left corner; the title starts 45 in, leaving a 5-unit
            // gap.
            AddImage(Rect(window, "Icon", new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero,
                    new Vector2(40f, 40f), new Vector2(0f, 1f)),
                icon, false, Color.white);
            var label = AddText(Rect(window, "Title", new Vector2(0f, 1f), new Vector2(0f, 1f),
                    new Vector2(45f, 0f), new Vector2(titleWidth, 40f), new Vector2(0f, 1f)),
                title, 20f, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Middle, FontStyles.Bold);
            // Buttons are pinned top-right and stepped 35 left each, so the 40-wide boxes overlap
            // by 5. Sprites run from number 3 (rightmost) to 5.
            for (int i = 0; i < 3; i++)
            {
                AddImage(Rect(window, "Button " + (i + 1), Vector2.one, Vector2.one,
                        new Vector2(-35f * i, 0f), new Vector2(40f, 40f), Vector2.one),
                    "smileOS 2 top button " + (3 + i), false, Color.white);
            }
            return label;
        }

        #endregion
    }

    /// <summary>
    /// Terminal button feedback: while hovered the graphic tints to the highlight color, after a press
    /// it tints to gray for 0.12s, otherwise it returns to white. OnDisable restores the base color.
    /// </summary>
    public class TerminalButton : MonoBehaviour
    {
        public Graphic Graphic;
        public Color Highlight = V1TerminalUI.ButtonHighlight;
        /// <summary>
        /// Multiplies every tint, so a non-white base also darkens the highlight and the pressed
        /// gray.
        /// </summary>
        public Color BaseColor = Color.white;
        public System.Action OnClick;
        public bool Hovered { get; set; }

        /// <summary>True while the button and its graphic are active and enabled.</summary>
        public bool Usable => isActiveAndEnabled && Graphic && Graphic.isActiveAndEnabled;

        public bool Failure;
        public bool Silent;

        Color _current = Color.white;
        float _pressedUntil;

        /// <summary>
        /// Uses unscaled time, so a paused or slowed game does not stretch the 0.12 s flash.
        /// </summary>
        public void Press() => _pressedUntil = Time.unscaledTime + 0.12f;

        void LateUpdate()
        {
            if (!Graphic) return;
            // Pressed takes priority over hovered, and hovered over plain white.
            Color target = Time.unscaledTime < _pressedUntil ? V1TerminalUI.ButtonPressed
                : Hovered ? Highlight : Color.white;
            // Each frame closes dt/0.1 of the gap: at 60 fps, about 17%. Any frame of 0.1 s or
            // longer snaps straight to the target.
            _current = Color.Lerp(_current, target, Mathf.Clamp01(Time.unscaledDeltaTime / V1TerminalUI.ButtonFade));
            // The CanvasRenderer color multiplies the Graphic's own color, so an image's fallback
            // tint is kept underneath the feedback.
            Graphic.canvasRenderer.SetColor(_current * BaseColor);
        }

        /// <summary>
        /// Resets hover and tint so a re-enabled button starts white rather than mid-fade.
        /// </summary>
        void OnDisable()
        {
            Hovered = false;
            _current = Color.white;
            if (Graphic) Graphic.canvasRenderer.SetColor(BaseColor);
        }
    }

    /// <summary>
    /// The terminal's open effect: RectTransform scale 0.05 → 1, x first, then y.
    /// </summary>
    public class TerminalOpenEffect : MonoBehaviour
    {
        public float Speed = 30f;
        RectTransform _rt;
        bool _animating;

        /// <summary>
        /// The component requires a RectTransform; the cast fails on any other transform.
        /// </summary>
        void Awake() => _rt = (RectTransform)transform;

        void OnEnable()
        {
            if (!_rt) _rt = (RectTransform)transform;
            // Only x and y shrink, and z is left as it was.
            _rt.localScale = new Vector3(0.05f, 0.05f, _rt.localScale.z);
            _animating = true;
        }

        void Update()
        {
            if (!_animating) return;
            float dt = Time.unscaledDeltaTime;
            float x = _rt.localScale.x;
            float y = _rt.localScale.y;
            // Sequential step grow: x opens first, then y.
            if (x != 1f) x = Mathf.MoveTowards(x, 1f, dt * ((Mathf.Abs(1f - x) + 0.1f) * Speed));
            else if (y != 1f) y = Mathf.MoveTowards(y, 1f, dt * ((Mathf.Abs(1f - y) + 0.1f) * Speed));
            _rt.localScale = new Vector3(x, y, _rt.localScale.z);
            // MoveTowards lands exactly on 1, so the equality checks do end the animation.
            if (x == 1f && y == 1f) _animating = false;
        }
    }
}

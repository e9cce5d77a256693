// Stand-in for the game (RoR2.UI): the HUD and its health bar parts, as the plug-in copies them; no HUD exists until the game makes one.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        private static readonly List<HUD> Instances = new List<HUD>();
        public static readonly ReadOnlyCollection<HUD> readOnlyInstanceList = new ReadOnlyCollection<HUD>(Instances);

        public CharacterMaster targetMaster;
        public HealthBar healthBar;

        private void OnEnable() => Instances.Add(this);
        private void OnDisable() => Instances.Remove(this);
    }

    public class HealthBarStyle : ScriptableObject
    {
        public struct BarStyle
        {
            public Sprite sprite;
            public Image.Type imageType;
            public float sizeDelta;
        }

        public GameObject barPrefab;
        public BarStyle instantHealthBarStyle;
    }

    public class HealthBar : MonoBehaviour
    {
        public HealthBarStyle style;
        public RectTransform barContainer;
        public RectTransform eliteBackdropRectTransform;
        public Image criticallyHurtImage;
        public Image deadImage;
        public Transform sharedSufferingRoot;
        public SpriteAsNumberManager spriteAsNumberManager;
    }

    public class SpriteAsNumberManager : MonoBehaviour { }

    public class HGTextMeshProUGUI : TextMeshProUGUI
    {
        /// <summary>
        /// Nothing sets this, so it is always null here, while the game supplies the font of the
        /// current language.
        /// </summary>
        public static TMP_FontAsset defaultLanguageFont { get; }
    }

    public class ActiveReloadBarController : MonoBehaviour
    {
        public void SetWindowRange(float start, float end) { }
        public void SetTValue(float t) { }
        public void SetIsWindowActive(bool active) { }
        public void SetWasWindowHit(bool hit) { }
        public void SetWasFailure(bool failure) { }
    }

    public static class CrosshairUtils
    {
        public enum OverridePriority { Sprint, Skill, PrioritySkill }

        public class OverrideRequest : System.IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>
        /// The returned request changes nothing and its Dispose is empty, while the game swaps the
        /// body's crosshair until the request is disposed.
        /// </summary>
        public static OverrideRequest RequestOverrideForBody(CharacterBody body, GameObject crosshairPrefab, OverridePriority priority) => new OverrideRequest();
    }
}

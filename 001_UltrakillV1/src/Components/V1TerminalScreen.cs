/*
 * Builds and runs a world-space menu panel on an anchor transform. Through it the terminal's
 * current customer browses weapon categories, buys variants and cycles their equipment state.
 * Build creates the whole hierarchy once and leaves it inactive; TurnOn and TurnOff toggle the
 * canvas, and the Show methods switch which sections and sub-screens are active. Every clickable
 * image is registered through AddButton into _buttons, which UpdatePointer hit-tests to choose a
 * hovered button that Click then presses. Refresh runs on opening, on navigation, after equipment
 * changes and every 0.25 s from Update while on, and rewrites money, title, prices and equipment
 * labels from the customer's state.
 */
using System;
using System.Collections.Generic;
using RoR2;
using TMPro;
using UltrakillV1.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace UltrakillV1.Components
{
    // The terminal's world-space panel: main menu beside the tip-of-the-day
    // window, then the Weapons menu with one window per category.
    public class V1TerminalScreen : MonoBehaviour
    {
        // Panel size in canvas units.
        public const float Width = 580f;
        public const float Height = 435f;

        // The panel sits below and in front of its anchor and is slightly shrunk.
        public const float ScreenDrop = 6f;
        public const float ScreenLift = 3f;
        public const float ScreenShrink = 0.97f;
        /// <summary>
        /// BuildTip picks one entry at random each time Build runs, so a built panel keeps the same
        /// tip for its whole lifetime.
        /// </summary>
        static readonly string[] Tips = {
            "<color=#FF4343>Blood is fuel.</color>\n\nHitting enemies up close heals V1. Crits spill the most blood.",
            "Hard damage can't be healed back right away.\n\nIt drains away after a short delay: <color=#FF4343>stay aggressive</color>.",
            "A <color=#FF4343>parry</color> refills V1's health up to its hard damage line and all of its stamina.",
            "Weapons bought here stay with V1 for the <color=#FF4343>whole run</color>.\n\nEquip only the variants you want to cycle through.",
            "Swapping weapons right after a shotgun blast <color=#FF4343>skips the reload</color>.",
            "Slam into the ground right after a wall jump to <color=#FF4343>store the slam</color>, then jump on landing.",
        };

        /// <summary>
        /// Handles for one category. Root parents the variant list screen, the info screen and
        /// every variant's page, so deactivating Root hides all of them at once.
        /// </summary>
        sealed class CategoryWindow
        {
            public V1TerminalCatalog.Category Category;
            public RectTransform Root;
            public RectTransform VariationScreen;
            public RectTransform InfoScreen;
            public readonly List<VariantPanel> Panels = new List<VariantPanel>();
        }

        /// <summary>
        /// Handles for one variant: its row in the list (icon, status, equipment controls) and its
        /// full-size page (page icon, purchase label and button), all rewritten by RefreshPanel.
        /// </summary>
        sealed class VariantPanel
        {
            public V1TerminalCatalog.Variant Variant;
            public Image Icon;
            public TextMeshProUGUI Status;
            public RectTransform Equipment;
            public TextMeshProUGUI EquipText;
            public TerminalButton PanelButton;
            public RectTransform Page;
            public Image PageIcon;
            public TextMeshProUGUI PurchaseText;
            public TerminalButton PurchaseButton;
        }

        /// <summary>
        /// Set in Build. It supplies the customer, the price multiplier, the occupant check, the
        /// sounds and purchase requests.
        /// </summary>
        V1WeaponTerminal _terminal;
        Canvas _canvas;
        /// <summary>
        /// Every button created through AddButton, in creation order. UpdatePointer hit-tests only
        /// these, and Refresh enables or disables all of them together.
        /// </summary>
        readonly List<TerminalButton> _buttons = new List<TerminalButton>();
        readonly List<CategoryWindow> _windows = new List<CategoryWindow>();

        /// <summary>
        /// Top-level sections that navigation toggles: the main menu and tip are shown together,
        /// and the Weapons section replaces both.
        /// </summary>
        RectTransform _background, _mainMenu, _tip, _weapons;
        /// <summary>
        /// Both start as placeholders and are rewritten by Refresh: the title switches to an in-use
        /// message while someone else occupies the terminal.
        /// </summary>
        TextMeshProUGUI _title, _money;
        /// <summary>
        /// Unscaled time before which Update skips Refresh; each Refresh pushes it 0.25 s ahead.
        /// </summary>
        float _nextRefresh;

        /// <summary>
        /// False before Build, when no canvas exists, and after TurnOff. Because it reads
        /// activeSelf, it ignores whether the anchor itself is active.
        /// </summary>
        public bool IsOn => _canvas && _canvas.gameObject.activeSelf;

        // ---------------------------------------------------------------- build

        public void Build(V1WeaponTerminal terminal, Transform anchor)
        {
            // Must run before TurnOn and the other public methods, which rely on _canvas and the
            // section fields created below.
            _terminal = terminal;
            var canvasObject = new GameObject("Canvas", typeof(RectTransform));
            // The canvas joins the anchor's layer instead of the default layer.
            canvasObject.layer = anchor.gameObject.layer;
            var canvasRect = (RectTransform)canvasObject.transform;
            // SetParent with worldPositionStays false makes the position, size and scale set below
            // local to the anchor.
            canvasRect.SetParent(anchor, false);
            canvasRect.sizeDelta = new Vector2(Width, Height);
            // Offset ScreenDrop units down and ScreenLift units along negative local Z from the
            // anchor, then scaled to 0.97 on every axis.
            canvasRect.localPosition = new Vector3(0f, -ScreenDrop, -ScreenLift);
            canvasRect.localScale = Vector3.one * ScreenShrink;
            _canvas = canvasObject.AddComponent<Canvas>();
            // In world-space mode, sizeDelta (580 by 435) sets the canvas size in its own units,
            // before the 0.97 scale.
            _canvas.renderMode = RenderMode.WorldSpace;
            canvasObject.AddComponent<CanvasScaler>();

            _background = V1TerminalUI.Fill(canvasRect, "Background", Vector2.zero, Vector2.zero);
            V1TerminalUI.AddImage(_background, "smileOS 2 base", true, Color.white, 1f);
            V1TerminalUI.OpenEffect(_background);
            // The frame's title text is kept so Refresh can replace it with an in-use message.
            _title = V1TerminalUI.WindowFrame(_background, "smileOS 2 icon smile", "SmileOS 2.0", 200f);

            var moneyDisplay = V1TerminalUI.Rect(_background, "Money Display", new Vector2(0f, 1f), Vector2.one,
                new Vector2(28.75f, -7.5f), new Vector2(-277.5f, 27.5f), new Vector2(0.5f, 1f));
            V1TerminalUI.AddImage(moneyDisplay, "smileOS 2 top inset", true, Color.white, 1f);
            // Starts empty; Refresh fills it with the formatted money followed by a red dollar
            // sign.
            _money = V1TerminalUI.AddText(V1TerminalUI.Fill(moneyDisplay, "Text", Vector2.zero, Vector2.zero),
                "", 20f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal, new Vector4(5f, 2.5f, 5f, 5f));

            var mainPanel = V1TerminalUI.Fill(_background, "Main Panel", new Vector2(0f, -17.5f), new Vector2(-20f, -55f));
            // The main menu and tip stay active after Build, while BuildWeapons hides its own
            // section. The first screen shown is therefore the main menu beside the tip.
            BuildMainMenu(mainPanel);
            BuildTip(mainPanel);
            BuildWeapons(mainPanel);
            // The whole canvas is built inactive; TurnOn is the only method here that activates
            // it.
            canvasObject.SetActive(false);
        }

        /// <summary>
        /// Left column of the start screen: a logo and a single Weapons button that swaps in the
        /// Weapons section through ShowWeaponsMenu(true).
        /// </summary>
        void BuildMainMenu(RectTransform mainPanel)
        {
            _mainMenu = V1TerminalUI.Rect(mainPanel, "Main Menu", Vector2.zero, new Vector2(0f, 1f),
                Vector2.zero, new Vector2(207.5f, 0f), new Vector2(0f, 0.5f));
            var logo = V1TerminalUI.Rect(_mainMenu, "Logo", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                new Vector2(0f, -20f), new Vector2(180f, 75f), new Vector2(0.5f, 1f));
            V1TerminalUI.AddImage(logo, "smileOS 2 logo", false, Color.white, 1f);

            var buttons = V1TerminalUI.Fill(_mainMenu, "Buttons", new Vector2(0f, -35f), new Vector2(0f, -130f));
            var weaponsButton = V1TerminalUI.Rect(buttons, "WeaponsButton", new Vector2(0f, 1f), Vector2.one,
                Vector2.zero, new Vector2(0f, 50f), new Vector2(0.5f, 1f));
            // AddImage returns the Image that becomes the clickable surface. The label and open
            // effect are then added to the same rect.
            AddButton(V1TerminalUI.AddImage(weaponsButton, "smileOS 2 wide button", true, Color.white, 1f),
                () => ShowWeaponsMenu(true));
            V1TerminalUI.AddLabel(weaponsButton, "Weapons", 18f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);
            V1TerminalUI.OpenEffect(weaponsButton);
        }

        /// <summary>
        /// Right-hand window of the start screen that shows one entry of Tips.
        /// </summary>
        void BuildTip(RectTransform mainPanel)
        {
            _tip = V1TerminalUI.Fill(mainPanel, "Tip of the Day", new Vector2(106.25f, 0f), new Vector2(-212.5f, 0f));
            V1TerminalUI.AddImage(_tip, "smileOS 2 base", true, Color.white, 1f);
            V1TerminalUI.OpenEffect(_tip);
            V1TerminalUI.WindowFrame(_tip, "smileOS 2 icon tip", "Tip of the Day", 200f);

            var panel = V1TerminalUI.Fill(_tip, "Panel", new Vector2(0f, -17.5f), new Vector2(-20f, -55f));
            var inset = V1TerminalUI.Fill(panel, "Text Inset", Vector2.zero, new Vector2(-25f, -25f));
            V1TerminalUI.AddImage(inset, "smileOS 2 inset panel", true, Color.white, 1f);
            // Random.Range with integer bounds excludes the upper bound, so the index runs from 0
            // to Tips.Length - 1, which is 0 to 5 for six tips.
            V1TerminalUI.AddText(V1TerminalUI.Fill(inset, "TipText", Vector2.zero, new Vector2(-5f, -5f)),
                Tips[UnityEngine.Random.Range(0, Tips.Length)], 20f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal, new Vector4(10f, 5f, 10f, 5f));
        }

        /// <summary>
        /// Builds the Weapons section. It has a left column with the title, one button per catalog
        /// category, scroll arrows and Back, and one hidden CategoryWindow per category beside it.
        /// </summary>
        void BuildWeapons(RectTransform mainPanel)
        {
            _weapons = V1TerminalUI.Fill(mainPanel, "Weapons", Vector2.zero, Vector2.zero);
            var weaponsPanel = V1TerminalUI.Rect(_weapons, "Weapons Panel", Vector2.zero, new Vector2(0f, 1f),
                Vector2.zero, new Vector2(207.5f, 0f), new Vector2(0f, 0.5f));
            V1TerminalUI.AddImage(weaponsPanel, "smileOS 2 base", true, Color.white, 1f);
            V1TerminalUI.OpenEffect(weaponsPanel);

            // Three decorative images, each placed 35 units further left than the one before. They
            // never go through AddButton, so they can't be hovered or clicked.
            for (int i = 0; i < 3; i++)
            {
                var topButton = V1TerminalUI.Rect(weaponsPanel, "Top Button " + (i + 1), Vector2.one, Vector2.one,
                    new Vector2(-35f * i, 0f), new Vector2(40f, 40f), Vector2.one);
                V1TerminalUI.AddImage(topButton, "smileOS 2 top button " + (3 + i), false, Color.white, 1f);
            }

            var menuTitle = V1TerminalUI.Rect(weaponsPanel, "Menu Title", new Vector2(0f, 1f), Vector2.one,
                new Vector2(0f, -45f), new Vector2(-20f, 55f), new Vector2(0.5f, 1f));
            V1TerminalUI.AddText(menuTitle, "Weapons", 32f, HorizontalAlignmentOptions.Geometry, VerticalAlignmentOptions.Middle, FontStyles.Bold, Vector4.zero);

            var buttons = V1TerminalUI.Fill(weaponsPanel, "Buttons", new Vector2(0f, -47.5f), new Vector2(-20f, -115f));
            // Windows and buttons are created in catalog order, so _windows and _categoryButtons
            // line up by index. Each button's lambda captures the window created in its own
            // iteration.
            foreach (var category in V1TerminalCatalog.Categories)
            {
                var window = BuildWindow(category);
                _windows.Add(window);
                var categoryButton = V1TerminalUI.Rect(buttons, category.Name.Replace(" ", "") + "Button",
                    new Vector2(0f, 1f), Vector2.one, Vector2.zero, new Vector2(0f, ListRowHeight), new Vector2(0.5f, 1f));
                AddButton(V1TerminalUI.AddImage(categoryButton, "smileOS 2 wide button", true, Color.white, 1f),
                    () => ShowWindow(window));
                // Only the category named Arms gets an 18-point label; every other category name
                // uses 16.
                V1TerminalUI.AddLabel(categoryButton, category.Name, category.Name == "Arms" ? 18f : 16f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);
                V1TerminalUI.OpenEffect(categoryButton);
                // The zero position given here is a placeholder; LayoutList overwrites
                // anchoredPosition for each visible button.
                _categoryButtons.Add(categoryButton);
            }

            // Up scrolls by -1, toward the start of the list, with its arrow sprite rotated 90
            // degrees. Down scrolls by +1, rotated -90, and sits 38.75 units to the right.
            _scrollUp = AddScrollButton(buttons, "Up Button", 0f, 90f, -1);
            _scrollDown = AddScrollButton(buttons, "Down Button", 38.75f, -90f, 1);

            var backButton = V1TerminalUI.Rect(buttons, "BackButton", Vector2.zero, new Vector2(1f, 0f),
                new Vector2(38.75f, 0f), new Vector2(-77.5f, ListRowHeight), new Vector2(0.5f, 0f));
            AddButton(V1TerminalUI.AddImage(backButton, "smileOS 2 wide button", true, Color.white, 1f),
                () => ShowWeaponsMenu(false));
            V1TerminalUI.AddLabel(backButton, "Back", 18f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);

            // Runs after both scroll buttons exist, so their disabled look is applied immediately.
            // With the offset at 0, Up starts greyed out.
            LayoutList();
            _weapons.gameObject.SetActive(false);
        }

        /// <summary>
        /// Creates one category's Root containing the variant list, the Info and Color buttons, a
        /// page per variant and the info screen, and returns it inactive.
        /// </summary>
        CategoryWindow BuildWindow(V1TerminalCatalog.Category category)
        {
            var window = new CategoryWindow { Category = category };
            window.Root = V1TerminalUI.Fill(_weapons, category.Name + " Window", Vector2.zero, Vector2.zero);
            window.VariationScreen = V1TerminalUI.Fill(window.Root, "Variation Screen", new Vector2(106.25f, 0f), new Vector2(-212.5f, 0f));
            V1TerminalUI.AddImage(window.VariationScreen, "smileOS 2 base", true, Color.white, 1f);
            V1TerminalUI.WindowFrame(window.VariationScreen, "smileOS 2 icon gun", category.Name, 200f);

            var variations = V1TerminalUI.Fill(window.VariationScreen, "Variations", new Vector2(0f, -17.5f), new Vector2(-20f, -55f));
            // Panels keep catalog order, and each panel's index decides its vertical slot in the
            // list.
            for (int i = 0; i < category.Variants.Length; i++)
                window.Panels.Add(BuildVariantPanel(window, variations, category.Variants[i], i));

            var infoAndColor = V1TerminalUI.Rect(variations, "Info and Color Panel", new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(327.5f, -284.38f), new Vector2(327.5f, 81.25f), new Vector2(1f, 0.5f));

            var infoButton = V1TerminalUI.Rect(infoAndColor, "InfoButton", new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(0f, -40.63f), new Vector2(162.5f, 81.25f), new Vector2(0f, 0.5f));
            AddButton(V1TerminalUI.AddImage(infoButton, "smileOS 2 wide button", true, Color.white, 1f),
                () => ShowInfo(window, true));
            V1TerminalUI.AddLabel(infoButton, "Info", 18f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);
            V1TerminalUI.OpenEffect(infoButton);

            var colorButton = V1TerminalUI.Rect(infoAndColor, "ColorButton", new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(327.5f, -40.63f), new Vector2(162.5f, 81.25f), new Vector2(1f, 0.5f));
            // Color has no action and is marked Failure. Clicking it therefore plays only the
            // error sound, and nothing runs.
            AddButton(V1TerminalUI.AddImage(colorButton, "smileOS 2 wide button", true, Color.white, 1f), null).Failure = true;
            V1TerminalUI.AddLabel(colorButton, "Color", 18f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);
            V1TerminalUI.OpenEffect(colorButton);

            // Built after the panels, so the info screen is a later sibling under Root than the
            // variant pages.
            BuildInfoScreen(window);
            window.Root.gameObject.SetActive(false);
            return window;
        }

        /// <summary>
        /// Builds one variant's row in the list, wires its buttons, and builds its detail page.
        /// </summary>
        VariantPanel BuildVariantPanel(CategoryWindow window, RectTransform variations, V1TerminalCatalog.Variant variant, int index)
        {
            var panel = new VariantPanel { Variant = variant };
            // Rows shrink once a category has more than three variants, because scale = min(1, 3 /
            // count). For example, 4 variants give 0.75, a row height of about 57.19 and a stride
            // of about 60.94. The Max(1, ...) guards against a zero count.
            float scale = Mathf.Min(1f, 3f / Mathf.Max(1, window.Category.Variants.Length));
            float height = 76.25f * scale;

            // Row i is centred half a row height plus i strides below the top. With three or fewer
            // variants, row 1 sits at y = -(38.125 + 81.25) = -119.375.
            var root = V1TerminalUI.Rect(variations, string.Format("Variation Panel ({0})", index), new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(327.5f, -height * 0.5f - 81.25f * scale * index), new Vector2(327.5f, height), new Vector2(1f, 0.5f));
            var background = V1TerminalUI.AddImage(root, "smileOS 2 inset panel", true, Color.white, 1f);
            V1TerminalUI.OpenEffect(root);
            // Clicking the row opens its page. RefreshPanel marks the row Failure for
            // unimplemented variants, so Click then plays the error sound and the page stays
            // closed.
            panel.PanelButton = AddButton(background, () => ShowVariantPage(window, panel, true));

            var icon = V1TerminalUI.Rect(root, "Weapon Icon", new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                Vector2.zero, new Vector2(100f, 100f) * scale, new Vector2(0f, 0.5f));
            // The icon is tinted with the variant's colour. RefreshPanel may later swap its sprite
            // for the alternate one.
            panel.Icon = V1TerminalUI.AddImage(icon, variant.Sprite, false, variant.Color, 1f);
            panel.Icon.preserveAspect = true;

            var name = V1TerminalUI.Rect(root, "Variation Name", new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                new Vector2(105f, 12.5f), new Vector2(150f, 25f), new Vector2(0f, 0.5f));
            V1TerminalUI.AddText(name, variant.Name, 14f, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Bottom, FontStyles.Bold, Vector4.zero);

            var status = V1TerminalUI.Rect(root, "Purchase Status", new Vector2(0f, 0.5f), new Vector2(0f, 0.5f),
                new Vector2(105f, -12.5f), new Vector2(150f, 25f), new Vector2(0f, 0.5f));
            // Left empty here; RefreshPanel writes the price or ownership status.
            panel.Status = V1TerminalUI.AddText(status, "", 12f, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Top, FontStyles.Normal, Vector4.zero);

            // This equipment group is shown or hidden by RefreshPanel depending on ownership.
            panel.Equipment = V1TerminalUI.Rect(root, "Equipment", new Vector2(1f, 0f), Vector2.one,
                new Vector2(-5f, 0f), new Vector2(75f, -10f), new Vector2(1f, 0.5f));
            var equipmentStatus = V1TerminalUI.Fill(panel.Equipment, "Equipment Status", new Vector2(0f, 12.5f), new Vector2(0f, -25f));
            // Clicking the status label steps forward, like Next. It is Silent because
            // ChangeEquipment plays its own click or error sound.
            AddButton(V1TerminalUI.AddImage(equipmentStatus, "smileOS 2 small button", true, Color.white, 1.5f),
                () => ChangeEquipment(panel, 1)).Silent = true;
            panel.EquipText = V1TerminalUI.AddLabel(equipmentStatus, "Unequipped", 12f, HorizontalAlignmentOptions.Geometry, VerticalAlignmentOptions.Geometry, FontStyles.Normal);

            var buttons = V1TerminalUI.Rect(panel.Equipment, "Buttons", Vector2.zero, new Vector2(1f, 0f),
                Vector2.zero, new Vector2(0f, 22.5f), new Vector2(0.5f, 0f));
            AddEquipmentArrow(panel, buttons, "Previous Button", 18.13f, -1);
            AddEquipmentArrow(panel, buttons, "Next Button", 56.88f, 1);

            BuildVariantPage(window, panel);
            return panel;
        }

        /// <summary>
        /// Adds one arrow button that cycles the equipment state by direction. The left arrow
        /// reuses the right-arrow sprite, mirrored on X.
        /// </summary>
        void AddEquipmentArrow(VariantPanel panel, RectTransform parent, string name, float x, int direction)
        {
            var button = V1TerminalUI.Rect(parent, name, new Vector2(0f, 1f), new Vector2(0f, 1f),
                new Vector2(x, -11.25f), new Vector2(ListArrowWidth, 22.5f), new Vector2(0.5f, 0.5f));
            AddButton(V1TerminalUI.AddImage(button, "smileOS 2 small button", true, Color.white, 1.5f),
                () => ChangeEquipment(panel, direction)).Silent = true;
            var arrows = V1TerminalUI.Rect(button, "Arrows", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, new Vector2(10f, 10f), new Vector2(0.5f, 0.5f));
            if (direction < 0)
                arrows.localScale = new Vector3(-1f, 1f, 1f);
            V1TerminalUI.AddImage(arrows, "smileOS 2 arrows right", false, Color.white, 1f);
        }

        /// <summary>
        /// Builds a variant's detail page as a sibling of the variation screen under Root. It holds
        /// a large icon, the name, the description, Back and Purchase, and stays hidden until
        /// ShowVariantPage opens it.
        /// </summary>
        void BuildVariantPage(CategoryWindow window, VariantPanel panel)
        {
            var variant = panel.Variant;
            panel.Page = V1TerminalUI.Fill(window.Root, "Variation Info (" + variant.Name + ")", Vector2.zero, Vector2.zero);
            V1TerminalUI.AddImage(panel.Page, "smileOS 2 base", true, Color.white, 1f);
            V1TerminalUI.OpenEffect(panel.Page);
            // The frame title is title-cased, while the heading below keeps the variant name
            // exactly as written.
            V1TerminalUI.WindowFrame(panel.Page, "smileOS 2 icon gun", TitleCase(variant.Name), 200f);

            var content = V1TerminalUI.Fill(panel.Page, "Panel", new Vector2(0f, -17.5f), new Vector2(-20f, -55f));
            var iconInset = V1TerminalUI.Rect(content, "Icon Inset", Vector2.zero, new Vector2(0f, 1f),
                new Vector2(10f, 27.5f), new Vector2(250f, -75f), new Vector2(0f, 0.5f));
            V1TerminalUI.AddImage(iconInset, "smileOS 2 inset panel", true, Color.white, 1f);
            // Unlike the row icon, this page icon keeps the base sprite; RefreshPanel never swaps
            // it.
            panel.PageIcon = V1TerminalUI.AddImage(V1TerminalUI.Fill(iconInset, "Icon", Vector2.zero, new Vector2(-16f, -16f)),
                variant.Sprite, false, variant.Color, 1f);
            panel.PageIcon.preserveAspect = true;

            var name = V1TerminalUI.Rect(content, "Name", new Vector2(0f, 1f), Vector2.one,
                new Vector2(130f, -10f), new Vector2(-280f, 30f), new Vector2(0.5f, 1f));
            V1TerminalUI.AddText(name, variant.Name, 30f, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Geometry, FontStyles.Bold, Vector4.zero);
            V1TerminalUI.AddText(V1TerminalUI.Fill(content, "Description", new Vector2(130f, 7.5f), new Vector2(-280f, -115f)),
                variant.Description, 20f, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Top, FontStyles.Normal, Vector4.zero);

            var backButton = V1TerminalUI.Rect(content, "Back Button", Vector2.zero, Vector2.zero,
                new Vector2(10f, 10f), new Vector2(250f, 45f), Vector2.zero);
            AddButton(V1TerminalUI.AddImage(backButton, "smileOS 2 wide button", true, Color.white, 1f),
                () => ShowVariantPage(window, panel, false));
            V1TerminalUI.AddLabel(backButton, "Back", 18f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);

            var purchaseButton = V1TerminalUI.Rect(content, "Purchase Button", Vector2.zero, new Vector2(1f, 0f),
                new Vector2(130f, 10f), new Vector2(-280f, 45f), new Vector2(0.5f, 0f));
            // A Failure state set by RefreshPanel makes Click play the error sound without calling
            // Purchase. Otherwise Silent leaves all sound to Purchase and the terminal.
            panel.PurchaseButton = AddButton(V1TerminalUI.AddImage(purchaseButton, "smileOS 2 wide button", true, Color.white, 1f),
                () => Purchase(panel));
            panel.PurchaseButton.Silent = true;
            // Left empty here; RefreshPanel writes the price or ownership label.
            panel.PurchaseText = V1TerminalUI.AddLabel(purchaseButton, "", 18f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);

            panel.Page.gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the category's info screen, reached through Info and left with Back, showing a
        /// preview, the category name and its info text.
        /// </summary>
        void BuildInfoScreen(CategoryWindow window)
        {
            window.InfoScreen = V1TerminalUI.Fill(window.Root, "Info Screen", Vector2.zero, Vector2.zero);
            V1TerminalUI.AddImage(window.InfoScreen, "smileOS 2 base", true, Color.white, 1f);
            V1TerminalUI.OpenEffect(window.InfoScreen);
            V1TerminalUI.WindowFrame(window.InfoScreen, "smileOS 2 logo info", window.Category.Name + " Info", 300f);

            var mainWindow = V1TerminalUI.Fill(window.InfoScreen, "Main Window", new Vector2(0f, -17.5f), new Vector2(-20f, -55f));
            var previewWindow = V1TerminalUI.Rect(mainWindow, "Preview Window", Vector2.zero, new Vector2(0f, 1f),
                new Vector2(0f, 23.75f), new Vector2(175f, -47.5f), new Vector2(0f, 0.5f));
            V1TerminalUI.AddImage(previewWindow, "smileOS 2 inset panel", true, Color.white, 1f);
            // Variants[0] is read without a length check, so a category needs at least one
            // variant. The preview always shows that first variant with its base sprite and tint.
            var first = window.Category.Variants[0];
            V1TerminalUI.AddImage(V1TerminalUI.Fill(previewWindow, "Preview", Vector2.zero, new Vector2(-20f, -20f)),
                first.Sprite, false, first.Color, 1f).preserveAspect = true;

            var backButton = V1TerminalUI.Rect(mainWindow, "Back Button", Vector2.zero, Vector2.zero,
                Vector2.zero, new Vector2(175f, 45f), Vector2.zero);
            // This is the only button created with highlightRed set to false; every other call
            // uses the default.
            AddButton(V1TerminalUI.AddImage(backButton, "smileOS 2 wide button", true, Color.white, 1f),
                () => ShowInfo(window, false), false);
            V1TerminalUI.AddLabel(backButton, "Back", 18f, HorizontalAlignmentOptions.Center, VerticalAlignmentOptions.Middle, FontStyles.Normal);

            var name = V1TerminalUI.Rect(mainWindow, "Name", new Vector2(0f, 1f), Vector2.one,
                new Vector2(88.75f, 0f), new Vector2(-177.5f, 30f), new Vector2(0.5f, 1f));
            // The name is upper-cased twice over: by ToUpperInvariant and by the UpperCase font
            // style.
            V1TerminalUI.AddText(name, window.Category.Name.ToUpperInvariant(), 24f, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Bottom,
                FontStyles.Bold | FontStyles.UpperCase, new Vector4(5f, 0f, 0f, 0f));

            var scrollView = V1TerminalUI.Fill(mainWindow, "Scroll View", new Vector2(88.75f, -16.25f), new Vector2(-177.5f, -32.5f));
            V1TerminalUI.AddImage(scrollView, "smileOS 2 inset panel", true, Color.white, 1f);
            V1TerminalUI.AddText(V1TerminalUI.Fill(scrollView, "Text", Vector2.zero, new Vector2(-10f, -10f)),
                window.Category.Info, 18f, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Top, FontStyles.Normal, new Vector4(5f, 5f, 5f, 5f));

            window.InfoScreen.gameObject.SetActive(false);
        }

        // --- Weapons menu category list (scrollable once it outgrows the panel) ---
        public const float ListRowHeight = 30f;
        /// <summary>
        /// Row pitch is ListRowHeight plus this spacing, so 35 units.
        /// </summary>
        public const float ListRowSpacing = 5f;
        public const float ListArrowWidth = 36.25f;
        public const float ListAreaHeight = 265f;

        /// <summary>
        /// Category buttons in catalog order. Button i shows in slot i - _listOffset when that slot
        /// is visible.
        /// </summary>
        readonly List<RectTransform> _categoryButtons = new List<RectTransform>();
        /// <summary>
        /// Null until BuildWeapons creates them, which is why LayoutList checks them before use.
        /// </summary>
        TerminalButton _scrollUp, _scrollDown;
        /// <summary>
        /// Index of the first visible category. Scroll keeps it between 0 and Count - VisibleRows.
        /// </summary>
        int _listOffset;

        /// <summary>
        /// Rows that fit above the bottom row, which is reserved for the arrows and Back:
        /// floor((265 - 30) / 35) = floor(6.71) = 6, and never fewer than 1.
        /// </summary>
        int VisibleRows => Mathf.Max(1, Mathf.FloorToInt((ListAreaHeight - ListRowHeight) / (ListRowHeight + ListRowSpacing)));

        /// <summary>
        /// Bottom-left arrow button that calls Scroll with its direction. Its arrow sprite is
        /// rotated by angle degrees about Z.
        /// </summary>
        TerminalButton AddScrollButton(RectTransform parent, string name, float x, float angle, int direction)
        {
            var button = V1TerminalUI.Rect(parent, name, Vector2.zero, Vector2.zero,
                new Vector2(x, 0f), new Vector2(ListArrowWidth, ListRowHeight), Vector2.zero);
            var result = AddButton(V1TerminalUI.AddImage(button, "smileOS 2 small button", true, Color.white, 1.5f),
                () => Scroll(direction));
            var arrows = V1TerminalUI.Rect(button, "Arrows", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, new Vector2(10f, 10f), new Vector2(0.5f, 0.5f));
            arrows.localRotation = Quaternion.Euler(0f, 0f, angle);
            V1TerminalUI.AddImage(arrows, "smileOS 2 arrows right", false, Color.white, 1f);
            return result;
        }

        // Returns false when already at the end of the list.
        public bool Scroll(int direction)
        {
            // max is the furthest offset. For example, 8 categories with 6 visible rows allow
            // offsets 0 to 2; with 6 or fewer categories max is 0, and every scroll returns false.
            int max = Mathf.Max(0, _categoryButtons.Count - VisibleRows);
            int offset = Mathf.Clamp(_listOffset + direction, 0, max);
            // An unchanged offset means the list is already at that end, so nothing is laid out
            // again and the caller can skip its sound.
            if (offset == _listOffset) return false;
            _listOffset = offset;
            LayoutList();
            return true;
        }

        // The mouse wheel scrolls the category list while the Weapons menu is open.
        public void ScrollWheel(float delta)
        {
            // The wheel is ignored unless the canvas is on and the Weapons section is actually
            // shown, and deltas smaller than 0.01 are ignored too.
            if (!IsOn || !_weapons.gameObject.activeInHierarchy || Mathf.Abs(delta) < 0.01f) return;
            // A positive wheel delta moves toward the top (direction -1). The click plays only
            // when the list really moved.
            if (Scroll(delta > 0f ? -1 : 1)) _terminal.PlaySound(ModSounds.TerminalClick);
        }

        /// <summary>
        /// Places the visible category buttons in their slots and deactivates the rest, then greys
        /// out any arrow that can't move further.
        /// </summary>
        void LayoutList()
        {
            int visible = VisibleRows;
            for (int i = 0; i < _categoryButtons.Count; i++)
            {
                // For example, with offset 2 and 6 visible rows, button 2 takes slot 0 at y 0 and
                // button 3 takes slot 1 at y -35. Buttons 0, 1 and 8 onward are hidden.
                int slot = i - _listOffset;
                bool onScreen = slot >= 0 && slot < visible;
                var button = _categoryButtons[i];
                if (onScreen)
                    button.anchoredPosition = new Vector2(0f, -(ListRowHeight + ListRowSpacing) * slot);
                // SetActive is called only when the state actually changes.
                if (button.gameObject.activeSelf != onScreen)
                    button.gameObject.SetActive(onScreen);
            }

            bool canUp = _listOffset > 0;
            // canDown is false whenever everything fits, since Count - visible is then zero or
            // below.
            bool canDown = _listOffset < _categoryButtons.Count - visible;
            if (_scrollUp)
            {
                // Failure makes Click play the error sound for an arrow at its end, and the grey
                // tint shows that state.
                _scrollUp.Failure = !canUp;
                _scrollUp.BaseColor = canUp ? Color.white : new Color(0.4f, 0.4f, 0.4f);
            }
            if (_scrollDown)
            {
                _scrollDown.Failure = !canDown;
                _scrollDown.BaseColor = canDown ? Color.white : new Color(0.4f, 0.4f, 0.4f);
            }
        }

        /// <summary>
        /// The only place buttons are created and registered, which makes them visible to
        /// UpdatePointer, Click and Refresh.
        /// </summary>
        TerminalButton AddButton(Image image, Action onClick, bool highlightRed = true)
        {
            var button = V1TerminalUI.MakeButton(image, onClick, highlightRed);
            _buttons.Add(button);
            return button;
        }

        /// <summary>
        /// Keeps the first character unchanged and lower-cases the rest, so "HEAVY GUN" becomes
        /// "Heavy gun". An empty string is returned unchanged.
        /// </summary>
        static string TitleCase(string name)
        {
            return name.Length == 0 ? name : name.Substring(0, 1) + name.Substring(1).ToLowerInvariant();
        }

        // ------------------------------------------------------------ navigation

        void ShowWeaponsMenu(bool show)
        {
            // The main menu and tip are always the inverse of the Weapons section.
            _mainMenu.gameObject.SetActive(!show);
            _tip.gameObject.SetActive(!show);
            _weapons.gameObject.SetActive(show);
            // Leaving the Weapons menu also closes every category window. Reopening it then shows
            // only the category list until a category is picked.
            if (!show)
                foreach (var window in _windows)
                    window.Root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens one category exclusively, always at its variant list with the info screen and
        /// pages closed. The Root is activated before Refresh, because Refresh skips inactive
        /// windows and would otherwise leave stale prices.
        /// </summary>
        void ShowWindow(CategoryWindow window)
        {
            foreach (var other in _windows)
                other.Root.gameObject.SetActive(other == window);
            window.VariationScreen.gameObject.SetActive(true);
            window.InfoScreen.gameObject.SetActive(false);
            foreach (var panel in window.Panels)
                panel.Page.gameObject.SetActive(false);
            Refresh();
        }

        /// <summary>
        /// Swaps the variant list and the info screen of the same window; variant pages are left
        /// untouched.
        /// </summary>
        void ShowInfo(CategoryWindow window, bool show)
        {
            window.InfoScreen.gameObject.SetActive(show);
            window.VariationScreen.gameObject.SetActive(!show);
        }

        /// <summary>
        /// Swaps the variant list and one variant's page, then refreshes so the page's purchase
        /// label is current.
        /// </summary>
        void ShowVariantPage(CategoryWindow window, VariantPanel panel, bool show)
        {
            panel.Page.gameObject.SetActive(show);
            window.VariationScreen.gameObject.SetActive(!show);
            Refresh();
        }

        // -------------------------------------------------------- open / close

        public void TurnOn()
        {
            // Does nothing before Build or when already on, so repeated calls don't reset
            // navigation.
            if (!_canvas || IsOn) return;
            _canvas.gameObject.SetActive(true);
            // Each opening starts at the main menu with category windows hidden. The category list
            // keeps its scroll offset.
            ShowWeaponsMenu(false);
            Refresh();
        }

        /// <summary>
        /// Only hides the canvas. Hover state is cleared separately by ClearPointer, and navigation
        /// resets on the next TurnOn.
        /// </summary>
        public void TurnOff()
        {
            if (!_canvas || !IsOn) return;
            _canvas.gameObject.SetActive(false);
        }

        // ----------------------------------------------------------- pointer UI

        TerminalButton _hovered;

        /// <summary>
        /// Finds the usable button under screenPoint as seen from camera and moves the Hovered flag
        /// onto it. With no camera, or with the screen off, nothing is hovered.
        /// </summary>
        public void UpdatePointer(Camera camera, Vector2 screenPoint)
        {
            TerminalButton next = null;
            if (camera && IsOn)
            {
                // Walks the list backward, so among overlapping usable buttons the one registered
                // last wins.
                for (int i = _buttons.Count - 1; i >= 0; i--)
                {
                    var button = _buttons[i];
                    if (button && button.Usable &&
                        RectTransformUtility.RectangleContainsScreenPoint(button.transform as RectTransform, screenPoint, camera))
                    {
                        next = button;
                        break;
                    }
                }
            }
            // Flags are touched only when the target changes, so an unchanged hover sets nothing.
            if (next == _hovered) return;
            if (_hovered) _hovered.Hovered = false;
            _hovered = next;
            if (_hovered) _hovered.Hovered = true;
        }

        public void ClearPointer()
        {
            if (_hovered) _hovered.Hovered = false;
            _hovered = null;
        }

        /// <summary>
        /// Acts only on the hovered button. Returns true whenever a usable button was pressed,
        /// including when it only played the error sound.
        /// </summary>
        public bool Click()
        {
            var target = _hovered;
            if (!target || !target.Usable) return false;
            target.Press();
            // A Failure button still shows press feedback and plays the error sound, but its
            // action never runs.
            if (target.Failure) _terminal.PlaySound(ModSounds.TerminalError);
            else
            {
                // Silent buttons skip the click sound here, but their action still runs and
                // chooses its own sound.
                if (!target.Silent) _terminal.PlaySound(ModSounds.TerminalClick);
                target.OnClick?.Invoke();
            }
            return true;
        }

        // -------------------------------------------------------------- content

        void Update()
        {
            // Throttles background refreshes to one per 0.25 s of unscaled time, so the display
            // keeps updating even when game time is paused or scaled.
            if (!IsOn || Time.unscaledTime < _nextRefresh) return;
            Refresh();
        }

        /// <summary>
        /// Callable at any time after Build. It reads everything from the terminal's current
        /// customer, and only the open category window's panels are rewritten.
        /// </summary>
        public void Refresh()
        {
            _nextRefresh = Time.unscaledTime + 0.25f;
            // With no terminal, customer, body or master, money shows 0 and panels are priced as
            // if only starting weapons were owned.
            var weapons = _terminal ? _terminal.Customer : null;
            var master = weapons && weapons.Body ? weapons.Body.master : null;
            uint money = master ? master.money : 0;
            _money.text = V1TerminalCatalog.FormatMoney(money) + " <color=#FF4343>$</color>";

            // While another occupant is using the terminal, the title names them and every
            // registered button is disabled until a later Refresh finds the terminal free.
            string other = _terminal ? _terminal.OccupantNameIfOther() : null;
            _title.text = other != null ? "In use: " + other : "SmileOS 2.0";
            foreach (var button in _buttons)
                button.enabled = other == null;

            foreach (var window in _windows)
            {
                // Closed windows are skipped; they catch up when ShowWindow refreshes on opening.
                if (!window.Root.gameObject.activeInHierarchy) continue;
                foreach (var panel in window.Panels)
                    RefreshPanel(panel, weapons, money);
            }
        }

        /// <summary>
        /// Decides what a variant's row and page show for the given customer and money: status
        /// text, purchase label, error states, tint and the equipment widget.
        /// </summary>
        void RefreshPanel(VariantPanel panel, V1WeaponManager weapons, uint money)
        {
            var variant = panel.Variant;
            // Owned means either an implemented variant at the starting base price, or a primary
            // weapon this customer has unlocked. Since && binds tighter than ||, each pair is
            // tested as a unit.
            bool primaryOwned = variant.BasePrice == V1TerminalCatalog.Starting && variant.Implemented ||
                                variant.Weapon.HasValue && weapons && weapons.IsWeaponUnlocked(variant.Weapon.Value);
            bool altOwned = variant.Alternate.HasValue && weapons && weapons.IsWeaponUnlocked(variant.Alternate.Value);
            // Once the primary is owned, the alternate is the next thing for sale.
            var next = primaryOwned
                ? (variant.Alternate.HasValue && !altOwned ? variant.Alternate : null)
                : variant.Weapon;

            // Without a terminal, prices use a multiplier of 1.
            float multiplier = _terminal ? _terminal.PriceMultiplier : 1f;
            // The price is 0 when nothing is left for sale, and the Already Owned branch never
            // shows it.
            uint price = next.HasValue ? V1TerminalCatalog.Price(next.Value, multiplier) : 0;

            string status, full;
            bool failure;
            // The checks run in order: unimplemented wins, then nothing left to buy, then too
            // expensive, then affordable. For example, with the primary owned, the alternate
            // priced at 300 and 200 money, the row reads "Owned - Alt: " plus the price in red,
            // and the purchase button turns red.
            if (!variant.Implemented)
            {
                status = full = "<color=red>Unavailable</color>";
                failure = true;
            }
            else if (next is null)
            {
                status = full = "Already Owned";
                failure = true;
            }
            else if (price > money)
            {
                string tag = "<color=red>" + V1TerminalCatalog.FormatMoney(price) + " $</color>";
                status = primaryOwned ? "Owned - Alt: " + tag : tag;
                full = primaryOwned ? "Alternate: " + tag : tag;
                failure = true;
            }
            else
            {
                string tag = V1TerminalCatalog.FormatMoney(price) + " <color=#FF4343>$</color>";
                status = primaryOwned ? "Owned - Alt: " + tag : tag;
                full = primaryOwned ? "Alternate: " + tag : tag;
                failure = false;
            }

            panel.Status.text = status;
            panel.PurchaseText.text = full;
            panel.PurchaseButton.Failure = failure;
            // Red only for unimplemented or unaffordable variants. Already Owned stays white but
            // is still Failure.
            panel.PurchaseButton.BaseColor = !variant.Implemented || (next.HasValue && price > money) ? Color.red : Color.white;
            // Row clicks fail only for unimplemented variants, so owned and unaffordable variants
            // can still open their page.
            panel.PanelButton.Failure = !variant.Implemented;

            // Owned primary weapons expose their equipment state; arms and locked panels don't.
            bool showEquipment = primaryOwned && !variant.IsArm && variant.Weapon.HasValue;
            // SetActive is called only when visibility actually changes.
            if (panel.Equipment.gameObject.activeSelf != showEquipment)
                panel.Equipment.gameObject.SetActive(showEquipment);
            if (showEquipment)
            {
                // Any status other than the three named ones is shown as Both.
                var equipStatus = V1Loadout.GetStatus(weapons, variant);
                switch (equipStatus)
                {
                    case V1Loadout.Status.Unequipped:
                        panel.EquipText.text = "Unequipped";
                        panel.EquipText.color = Color.gray;
                        break;
                    case V1Loadout.Status.Equipped:
                        panel.EquipText.text = "Equipped";
                        panel.EquipText.color = Color.white;
                        break;
                    case V1Loadout.Status.Alternate:
                        panel.EquipText.text = "Alternate";
                        panel.EquipText.color = new Color(1f, 0.3f, 0.3f);
                        break;
                    default:
                        panel.EquipText.text = "Both";
                        panel.EquipText.color = new Color(1f, 0.65f, 0.3f);
                        break;
                }
                // The row icon shows the alternate sprite only in the Alternate state. It is
                // assigned only when the lookup succeeds and differs from the current sprite.
                var sprite = V1TerminalUI.GetSprite(equipStatus == V1Loadout.Status.Alternate ? variant.AlternateSprite : variant.Sprite);
                if (sprite && panel.Icon.sprite != sprite) panel.Icon.sprite = sprite;
            }
        }

        /// <summary>
        /// Works out which weapon this variant still sells to the current customer and asks the
        /// terminal to buy it, or plays the error sound when nothing is buyable.
        /// </summary>
        void Purchase(VariantPanel panel)
        {
            var weapons = _terminal ? _terminal.Customer : null;
            var variant = panel.Variant;
            // With no customer, or a variant without a primary weapon, this returns with no sound
            // at all, because the purchase button is Silent.
            if (!weapons || !variant.Weapon.HasValue) return;
            // The weapon to buy is the primary if it is locked, otherwise the alternate if that is
            // locked. A primary with a base price of 0 counts as owned, as in RefreshPanel. If
            // neither is for sale it falls back to the primary, which the checks below then
            // reject with the error sound.
            var toBuy = variant.BasePrice != V1TerminalCatalog.Starting && !weapons.IsWeaponUnlocked(variant.Weapon.Value)
                ? variant.Weapon.Value
                : variant.Alternate.HasValue && !weapons.IsWeaponUnlocked(variant.Alternate.Value)
                    ? variant.Alternate.Value
                    : variant.Weapon.Value;
            // IsForSale is a separate catalog check, so even a locked weapon can be rejected here
            // with the error sound.
            if (!V1TerminalCatalog.IsForSale(toBuy) || weapons.IsWeaponUnlocked(toBuy))
            {
                _terminal.PlaySound(ModSounds.TerminalError);
                return;
            }
            // No Refresh here; the panel's labels change on a later Refresh once the customer's
            // unlocks change.
            _terminal.RequestPurchase(toBuy);
        }

        /// <summary>
        /// Asks V1Loadout to step the variant's equipment state by direction for the current
        /// customer. With no customer, or when Cycle returns false, it plays the error sound.
        /// </summary>
        void ChangeEquipment(VariantPanel panel, int direction)
        {
            var weapons = _terminal ? _terminal.Customer : null;
            if (!weapons || !V1Loadout.Cycle(weapons, panel.Variant, direction))
            {
                _terminal.PlaySound(ModSounds.TerminalError);
                return;
            }
            _terminal.PlaySound(ModSounds.TerminalClick);
            // On success it clicks, calls the terminal's OpenDrawer, and refreshes at once so the
            // label changes without waiting for the 0.25 s timer.
            _terminal.OpenDrawer();
            Refresh();
        }
    }
}

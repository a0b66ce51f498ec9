/*
 * Adds a phone app, registered through S1API's PhoneApp base, for changing the boost and the
 * dealers switch at runtime. OnCreated stores the instance so the static Open can show it, and
 * OnCreatedUI builds a panel with a big value label, a slider with minus and plus buttons, an
 * example line, preset buttons and a dealers toggle. Every control goes through Set or flips
 * Core.Dealers directly; both save the preferences at once and call Refresh, which rewrites the
 * labels from Core's entries and moves the slider to match. The _setting flag stops that slider
 * move from feeding back into Set. The icon is drawn in code once and cached.
 */
using System;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.UI.Phone;
using MelonLoader;
using S1API.PhoneApp;
using S1API.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Il2CppInterop.Runtime;

namespace DealPayoutBoost
{
    // Phone app to set the payout boost between 0% and 200%.
    public sealed class PayoutApp : PhoneApp
    {
        protected override string AppName => "DealPayoutBoost_Payout";
        protected override string AppTitle => "Payout";
        protected override string IconLabel => "Payout";
        /// <summary>
        /// The icon file name follows the app name, giving "DealPayoutBoost_Payout.png".
        /// </summary>
        protected override string IconFileName => AppName + ".png";

        static Sprite _icon;
        /// <summary>
        /// Drawn on first request and kept in a static field, so every instance shares one texture.
        /// </summary>
        protected override Sprite IconSprite => _icon != null ? _icon : (_icon = MakeIcon());

        Slider _slider;
        Text _value;
        Text _example;
        Text _dealers;
        /// <summary>
        /// True only while Refresh moves the slider itself, so the slider's change listener skips
        /// calling Set.
        /// </summary>
        bool _setting;
        /// <summary>
        /// Last instance created; Open returns "no app" until OnCreated has run.
        /// </summary>
        static PayoutApp _inst;

        protected override void OnCreated()
        {
            base.OnCreated();
            _inst = this;
        }

        /// <summary>
        /// Returns a short status string instead of throwing. A failure to open the phone is
        /// ignored, and OpenApp is still tried.
        /// </summary>
        public static string Open()
        {
            try
            {
                if (_inst == null)
                {
                    return "no app";
                }
                try { PlayerSingleton<Phone>.Instance.SetIsOpen(true); } catch { }
                _inst.OpenApp();
                return "opened";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// An exception while building is logged as a warning, and whatever was built before it
        /// stays on the panel.
        /// </summary>
        protected override void OnCreatedUI(GameObject container)
        {
            try
            {
                Build(container);
            }
            catch (Exception e)
            {
                Core.Log?.Warning("Payout app: " + e.Message);
            }
        }

        /// <summary>
        /// Stretches the element across the parent's width and pins its top edge: a negative
        /// sizeDelta.x of margin makes it margin narrower, half on each side, and a negative y
        /// moves it down. For example, the slider with margin 90 sits 45 px in from each edge and
        /// 186 px below the top.
        /// </summary>
        static void Top(RectTransform rt, float y, float h, float margin)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(-margin, h);
            rt.anchoredPosition = new Vector2(0f, y);
        }

        void Build(GameObject container)
        {
            GameObject panel = UIFactory.Panel("PayoutPanel", container.transform,
                new Color(0.07f, 0.08f, 0.07f), sizeDelta: null, anchoredPosition: null, underlineTitle: true);

            Top(UIFactory.Text("Title", "DEAL PAYOUT BOOST", panel.transform, 26,
                TextAnchor.UpperCenter, FontStyle.Bold).rectTransform, -14f, 40f, 20f);

            Text sub = UIFactory.Text("Sub", "Every completed deal pays this much more.", panel.transform,
                16, TextAnchor.UpperCenter, FontStyle.Normal);
            sub.color = new Color(0.72f, 0.85f, 0.7f);
            sub.horizontalOverflow = HorizontalWrapMode.Wrap;
            Top(sub.rectTransform, -56f, 30f, 40f);

            _value = UIFactory.Text("Value", "", panel.transform, 54, TextAnchor.MiddleCenter, FontStyle.Bold);
            _value.color = new Color(0.55f, 0.95f, 0.5f);
            Top(_value.rectTransform, -100f, 70f, 20f);

            _slider = MakeSlider(panel.transform);
            // The wide margin leaves room at the sides for the minus and plus buttons placed next.
            Top(_slider.GetComponent<RectTransform>(), -186f, 34f, 90f);
            var minus = UIFactory.ButtonWithLabel("Minus", "-", panel.transform,
                new Color(0.25f, 0.28f, 0.25f), 40f, 40f);
            RectTransform mrt = minus.Item1.GetComponent<RectTransform>();
            mrt.anchorMin = mrt.anchorMax = new Vector2(0f, 1f);
            mrt.pivot = new Vector2(0f, 1f);
            mrt.anchoredPosition = new Vector2(10f, -183f);
            var plus = UIFactory.ButtonWithLabel("Plus", "+", panel.transform,
                new Color(0.25f, 0.28f, 0.25f), 40f, 40f);
            RectTransform prt = plus.Item1.GetComponent<RectTransform>();
            prt.anchorMin = prt.anchorMax = new Vector2(1f, 1f);
            prt.pivot = new Vector2(1f, 1f);
            prt.anchoredPosition = new Vector2(-10f, -183f);

            // The buttons step from the saved value, not from the slider; Set clamps, so minus at
            // 0 stays at 0. ConvertDelegate wraps the managed Action so the Il2Cpp onClick event
            // can take it.
            minus.Item2.onClick.AddListener(DelegateSupport.ConvertDelegate<UnityAction>(
                new Action(() => Set(Core.Percent.Value - 1))));
            plus.Item2.onClick.AddListener(DelegateSupport.ConvertDelegate<UnityAction>(
                new Action(() => Set(Core.Percent.Value + 1))));

            Text scale = UIFactory.Text("Scale", "0%                    100%                    200%",
                panel.transform, 13, TextAnchor.UpperCenter, FontStyle.Normal);
            scale.color = new Color(0.6f, 0.65f, 0.6f);
            Top(scale.rectTransform, -228f, 22f, 90f);

            _example = UIFactory.Text("Example", "", panel.transform, 18, TextAnchor.UpperCenter, FontStyle.Normal);
            _example.supportRichText = true;
            _example.horizontalOverflow = HorizontalWrapMode.Wrap;
            Top(_example.rectTransform, -262f, 70f, 40f);

            // Preset buttons are 56 px wide on a 60 px stride, with their centres at x + 30: -120,
            // -60, 0, 60, 120 and 180 from the panel's centre.
            float x = -150f;
            foreach (int preset in new[] { 0, 10, 15, 20, 25, 50 })
            {
                // Each click handler captures its own copy of the preset value.
                int p = preset;
                var b = UIFactory.ButtonWithLabel("P" + preset, preset + "%", panel.transform,
                    new Color(0.18f, 0.32f, 0.2f), 56f, 36f);
                RectTransform brt = b.Item1.GetComponent<RectTransform>();
                brt.anchorMin = brt.anchorMax = new Vector2(0.5f, 1f);
                brt.pivot = new Vector2(0.5f, 1f);
                brt.anchoredPosition = new Vector2(x + 30f, -342f);
                x += 60f;
                b.Item2.onClick.AddListener(DelegateSupport.ConvertDelegate<UnityAction>(
                    new Action(() => Set(p))));
            }

            var dealers = UIFactory.ButtonWithLabel("Dealers", "", panel.transform,
                new Color(0.22f, 0.26f, 0.32f), 300f, 42f);
            // The third item is the button's label text, kept so Refresh can show the dealers
            // state on it.
            _dealers = dealers.Item3;
            RectTransform drt = dealers.Item1.GetComponent<RectTransform>();
            drt.anchorMin = drt.anchorMax = new Vector2(0.5f, 1f);
            drt.pivot = new Vector2(0.5f, 1f);
            drt.anchoredPosition = new Vector2(0f, -398f);
            dealers.Item2.onClick.AddListener(DelegateSupport.ConvertDelegate<UnityAction>(
                new Action(() =>
                {
                    // Flipping the entry takes effect from the next handover, because Pre reads
                    // Dealers.Value each time.
                    Core.Dealers.Value = !Core.Dealers.Value;
                    MelonPreferences.Save();
                    Refresh();
                })));

            // No Save button: the %, the presets and the dealers button all save right away, so
            // this only explains what the boost applies to.
            Text note = UIFactory.Text("Note",
                "Saved right away. Your own deals and (if on) your dealers' deals. The customer's offer still shows the normal price; you're paid the boosted amount when the deal completes.",
                panel.transform, 13, TextAnchor.UpperCenter, FontStyle.Italic);
            note.color = new Color(0.6f, 0.65f, 0.6f);
            note.horizontalOverflow = HorizontalWrapMode.Wrap;
            Top(note.rectTransform, -456f, 70f, 40f);

            // Fills the value, example and dealers labels, which were created empty.
            Refresh();
        }

        // A plain 0 to 200 slider (whole numbers) that saves as it moves.
        Slider MakeSlider(Transform parent)
        {
            // Builds the child layout that Unity's Slider drives: a background strip, a fill area
            // holding the fill image, and a handle slide area holding the handle.
            GameObject go = new GameObject("BoostSlider", Il2CppType.Of<RectTransform>());
            go.transform.SetParent(parent, false);
            GameObject bg = new GameObject("Background", Il2CppType.Of<RectTransform>(), Il2CppType.Of<Image>());
            bg.transform.SetParent(go.transform, false);
            RectTransform brt = bg.GetComponent<RectTransform>();
            brt.anchorMin = new Vector2(0f, 0.35f); brt.anchorMax = new Vector2(1f, 0.65f);
            brt.offsetMin = brt.offsetMax = Vector2.zero;
            bg.GetComponent<Image>().color = new Color(0.2f, 0.22f, 0.2f);
            GameObject fillArea = new GameObject("Fill Area", Il2CppType.Of<RectTransform>());
            fillArea.transform.SetParent(go.transform, false);
            RectTransform frt = fillArea.GetComponent<RectTransform>();
            frt.anchorMin = new Vector2(0f, 0.35f); frt.anchorMax = new Vector2(1f, 0.65f);
            // Fill and handle areas are inset by 5 and 10 px so the fill's end and the handle stay
            // inside the strip.
            frt.offsetMin = new Vector2(5f, 0f); frt.offsetMax = new Vector2(-5f, 0f);
            GameObject fill = new GameObject("Fill", Il2CppType.Of<RectTransform>(), Il2CppType.Of<Image>());
            fill.transform.SetParent(fillArea.transform, false);
            RectTransform fillRt = fill.GetComponent<RectTransform>();
            fillRt.offsetMin = fillRt.offsetMax = Vector2.zero;
            fillRt.sizeDelta = new Vector2(10f, 0f);
            fill.GetComponent<Image>().color = new Color(0.4f, 0.8f, 0.35f);
            GameObject handleArea = new GameObject("Handle Slide Area", Il2CppType.Of<RectTransform>());
            handleArea.transform.SetParent(go.transform, false);
            RectTransform harea = handleArea.GetComponent<RectTransform>();
            harea.anchorMin = Vector2.zero; harea.anchorMax = Vector2.one;
            harea.offsetMin = new Vector2(10f, 0f); harea.offsetMax = new Vector2(-10f, 0f);
            GameObject handle = new GameObject("Handle", Il2CppType.Of<RectTransform>(), Il2CppType.Of<Image>());
            handle.transform.SetParent(handleArea.transform, false);
            RectTransform hrt = handle.GetComponent<RectTransform>();
            hrt.sizeDelta = new Vector2(22f, 0f);
            handle.GetComponent<Image>().color = new Color(0.92f, 0.95f, 0.9f);
            Slider s = go.AddComponent<Slider>();
            s.fillRect = fillRt;
            s.handleRect = hrt;
            s.targetGraphic = handle.GetComponent<Image>();
            s.direction = Slider.Direction.LeftToRight;
            s.minValue = 0f;
            s.maxValue = 200f;
            s.wholeNumbers = true;
            // The start value is set before the listener is attached, so it doesn't call Set.
            s.value = Core.Percent.Value;
            s.onValueChanged.AddListener(DelegateSupport.ConvertDelegate<UnityAction<float>>(
                new Action<float>(v => { if (!_setting) { Set(Mathf.RoundToInt(v)); } })));
            return s;
        }

        /// <summary>
        /// Single path for every percent change from the app: it clamps to 0–200, writes and saves
        /// only when the value really changed, and always refreshes.
        /// </summary>
        void Set(int p)
        {
            p = Mathf.Clamp(p, 0, 200);
            if (Core.Percent.Value != p)
            {
                Core.Percent.Value = p;
                MelonPreferences.Save();
            }
            Refresh();
        }

        void Refresh()
        {
            int p = Core.Percent.Value;
            if (_value != null)
            {
                _value.text = "+" + p + "%";
            }
            // Moves the slider only when it disagrees with the saved value, for example after a
            // button or preset click, and holds _setting so the resulting change event is ignored.
            if (_slider != null && Mathf.RoundToInt(_slider.value) != p)
            {
                _setting = true;
                _slider.value = p;
                _setting = false;
            }
            if (_example != null)
            {
                // Uses the same formula and rounding as Core.Pre: at 15% the $200 line shows $230.
                _example.text = "A $50 deal pays <b>$" + Mathf.Round(50f * (1f + p / 100f)) + "</b>" +
                    "\nA $200 deal pays <b>$" + Mathf.Round(200f * (1f + p / 100f)) + "</b>";
            }
            if (_dealers != null)
            {
                _dealers.text = "Dealers' deals too: " + (Core.Dealers.Value ? "ON" : "OFF");
            }
        }

        /// <summary>
        /// Draws a 128×128 icon pixel by pixel. Pixels are stored row by row, and Unity's texture
        /// row 0 is the bottom, so a larger y is higher in the image.
        /// </summary>
        static Sprite MakeIcon()
        {
            const int n = 128;
            Texture2D t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            Color32[] px = new Color32[n * n];
            Color32 bag = new Color32(28, 110, 50, 255);
            Color32 bagL = new Color32(150, 215, 120, 255);
            Color32 bagD = new Color32(20, 70, 30, 255);
            Color32 clear = new Color32(0, 0, 0, 0);
            Color32 white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // r and u are how far the pixel lies beyond a 14 px inset from the left/right
                    // and bottom/top edges; both are 0 in the inner area.
                    float r = Mathf.Max(0f, Mathf.Max(14f - x, x - (n - 15f)));
                    float u = Mathf.Max(0f, Mathf.Max(14f - y, y - (n - 15f)));
                    // r² + u² ≤ 196 (14²) keeps everything except the corner pixels farther than
                    // 14 px from the inset corner, which gives a square with rounded corners and
                    // clear pixels outside.
                    Color32 col = (r * r + u * u) <= 196f ? bag : clear;
                    if (x >= 22 && x <= n - 22 && y >= 34 && y <= n - 46) { col = bagL; }
                    if (x >= 26 && x <= n - 26 && y >= 38 && y <= n - 50 &&
                        (x - 64) * (x - 64) + (y - 58) * (y - 58) < 150) { col = bagD; }
                    // For rows 96–112 the allowed half-width is (112 − y) × 0.9, which is 14.4 at
                    // row 96 and 0 at row 112, so the white shape narrows toward the top.
                    if (y >= 96 && y <= 112 && Mathf.Abs(x - 64) <= (112 - y) * 0.9f) { col = white; }
                    // A white bar 11 px wide fills rows 86–97 below that shape.
                    if (y >= 86 && y < 98 && Mathf.Abs(x - 64) <= 5) { col = white; }
                    px[y * n + x] = col;
                }
            }
            t.SetPixels32(px);
            // Apply uploads the pixel array to the texture; without it the sprite would not show
            // the drawn pixels.
            t.Apply();
            return Sprite.Create(t, new Rect(0f, 0f, n, n), new Vector2(0.5f, 0.5f));
        }
    }
}

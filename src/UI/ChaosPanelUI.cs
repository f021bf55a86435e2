/*
 * Shows a persistent on-screen overlay: a small top-right icon and a status panel that is visible
 * only while the configured key is held. EnsureCreated makes a single GameObject that survives
 * scene loads. Its Awake builds the canvas, icon and hidden panel, and Update shows or hides the
 * panel and rebuilds its text every frame while the key is down. The text lists active events
 * coloured by tier, a countdown when one is running, and the three valuable multipliers from
 * EventState.
 */
using System.Text;
using BrutalREPO.Core;
using BrutalREPO.Patches;
using UnityEngine;
using UnityEngine.UI;

namespace BrutalREPO.UI
{
    internal class ChaosPanelUI : MonoBehaviour
    {
        /// <summary>
        /// Holds the single instance so repeated EnsureCreated calls do not build a second overlay.
        /// </summary>
        private static ChaosPanelUI _instance;

        private GameObject _panelGO;
        private Text _panelText;

        private const float PanelWidth = 360f;
        private const float PanelHeight = 400f;

        public static void EnsureCreated()
        {
            // Unity's overloaded null check also treats a destroyed instance as null, so a
            // destroyed overlay is created again.
            if (_instance != null) return;
            var go = new GameObject("ChaosDirector_Panel");
            Object.DontDestroyOnLoad(go);
            _instance = go.AddComponent<ChaosPanelUI>();
        }

        private static Font GetFont()
        {
            // Falls back to the operating system's Arial at size 14 if the built-in font cannot be
            // loaded.
            var f = Resources.GetBuiltinResource<Font>("Arial.ttf");
            if (f == null) f = Font.CreateDynamicFontFromOSFont("Arial", 14);
            return f;
        }

        /// <summary>
        /// Returns a hex colour without the leading #, which the caller adds; any tier not listed
        /// shows white.
        /// </summary>
        private static string TierHex(EventTier tier)
        {
            switch (tier)
            {
                case EventTier.ShopOnly: return "4CC8F2";
                case EventTier.VeryGood: return "4CF259";
                case EventTier.Good: return "8CD966";
                case EventTier.Pleasant: return "BFE68C";
                case EventTier.Neutral: return "BFBFBF";
                case EventTier.Unfortunate: return "F2C94C";
                case EventTier.Bad: return "F28C26";
                case EventTier.ReallyBad: return "E62626";
                case EventTier.TooMuchBad: return "8C0DBF";
                default: return "FFFFFF";
            }
        }

        private void Awake()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The highest 16-bit sorting order keeps this canvas drawn above other overlay
            // canvases.
            canvas.sortingOrder = short.MaxValue;
            canvas.sortingLayerID = 0;
            canvas.overrideSorting = true;

            var scaler = gameObject.AddComponent<CanvasScaler>();
            // All pixel sizes below are measured at the 1920×1080 reference and scale with the
            // real screen.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            gameObject.AddComponent<GraphicRaycaster>();

            var font = GetFont();

            var iconGO = new GameObject("Icon");
            iconGO.transform.SetParent(transform, false);
            var iconRT = iconGO.AddComponent<RectTransform>();
            // Anchored to the top-right corner with a 16-pixel inset and a 40×40 size.
            iconRT.anchorMin = new Vector2(1f, 1f);
            iconRT.anchorMax = new Vector2(1f, 1f);
            iconRT.pivot = new Vector2(1f, 1f);
            iconRT.anchoredPosition = new Vector2(-16f, -16f);
            iconRT.sizeDelta = new Vector2(40f, 40f);

            var iconBg = iconGO.AddComponent<Image>();
            iconBg.color = new Color(0.1f, 0.1f, 0.12f, 0.9f);

            var iconTextGO = new GameObject("IconText");
            iconTextGO.transform.SetParent(iconGO.transform, false);
            var iconTextRT = iconTextGO.AddComponent<RectTransform>();
            // Zero offsets on full anchors make the text fill the whole icon square.
            iconTextRT.anchorMin = Vector2.zero;
            iconTextRT.anchorMax = Vector2.one;
            iconTextRT.offsetMin = Vector2.zero;
            iconTextRT.offsetMax = Vector2.zero;
            var iconText = iconTextGO.AddComponent<Text>();
            iconText.font = font;
            iconText.fontSize = 20;
            iconText.fontStyle = FontStyle.Bold;
            iconText.alignment = TextAnchor.MiddleCenter;
            iconText.color = Color.white;
            iconText.text = "K";

            _panelGO = new GameObject("Panel");
            _panelGO.transform.SetParent(transform, false);
            var panelRT = _panelGO.AddComponent<RectTransform>();
            panelRT.anchorMin = new Vector2(1f, 1f);
            panelRT.anchorMax = new Vector2(1f, 1f);
            panelRT.pivot = new Vector2(1f, 1f);
            // The icon spans y -16 to -56, so starting the panel at -60 leaves a 4-pixel gap below
            // it.
            panelRT.anchoredPosition = new Vector2(-16f, -60f);
            panelRT.sizeDelta = new Vector2(PanelWidth, PanelHeight);
            var panelBg = _panelGO.AddComponent<Image>();
            panelBg.color = new Color(0.08f, 0.08f, 0.1f, 0.95f);

            var textGO = new GameObject("Text");
            textGO.transform.SetParent(_panelGO.transform, false);
            var textRT = textGO.AddComponent<RectTransform>();
            textRT.anchorMin = new Vector2(0f, 1f);
            textRT.anchorMax = new Vector2(1f, 1f);
            textRT.pivot = new Vector2(0f, 1f);
            textRT.anchoredPosition = new Vector2(10f, -8f);
            // Anchors stretch across the panel, so -20 width with the 10-pixel x offset leaves
            // 10-pixel margins on both sides; the 380 height fits inside the 400 panel.
            textRT.sizeDelta = new Vector2(-20f, 380f);

            _panelText = textGO.AddComponent<Text>();
            _panelText.font = font;
            _panelText.fontSize = 15;
            _panelText.alignment = TextAnchor.UpperLeft;
            _panelText.color = Color.white;
            _panelText.supportRichText = true;
            _panelText.horizontalOverflow = HorizontalWrapMode.Wrap;
            // Lines that do not fit the 380-pixel height are cut off rather than overflowing the
            // panel.
            _panelText.verticalOverflow = VerticalWrapMode.Truncate;
            _panelText.text = "";

            // The panel starts hidden; Update shows it only while the key is held.
            _panelGO.SetActive(false);
        }

        private bool IsHeld()
        {
            return Input.GetKey(Plugin.PanelKey.Value);
        }

        private void Update()
        {
            bool held = IsHeld();
            // SetActive is called only when visibility actually changes, not every frame.
            if (_panelGO != null && _panelGO.activeSelf != held)
                _panelGO.SetActive(held);

            // The text is rebuilt every frame while held, so the values stay current.
            if (held) RefreshText();
        }

        private void RefreshText()
        {
            var active = EventState.Active;
            var sb = new StringBuilder();

            if (active.Count == 0)
            {
                sb.Append("<color=#BFBFBF>Нет активных событий</color>\n");
            }
            else
            {
                for (int i = 0; i < active.Count; i++)
                {
                    sb.Append("<color=#").Append(TierHex(active[i].Tier)).Append(">• ")
                      .Append(active[i].PickDisplayName(EventState.NameSeed))
                      .Append("</color>\n");
                }
            }

            float remaining = TimedEffects.RemainingSeconds();
            // A negative remaining time leaves the countdown line out.
            if (remaining >= 0f)
            {
                // Rounding up keeps a partial second visible. Example: 125.3 seconds becomes 126,
                // shown as 02:06.
                int seconds = Mathf.CeilToInt(remaining);
                int minutes = seconds / 60;
                sb.Append("\n<color=#E62626><b>Time left: ")
                  .Append(minutes.ToString("00")).Append(":")
                  .Append((seconds % 60).ToString("00"))
                  .Append("</b></color>\n");
            }

            sb.Append("\n");

            sb.Append("<b>Durablity Valuables: ")
              .Append(EventState.ValuableDurabilityDisplay.ToString("0.00"))
              .Append("</b>\n");
            sb.Append("<b>Count Valuables: ")
              .Append(EventState.ValuableCountMultiplier.ToString("0.00"))
              .Append("</b>\n");
            sb.Append("<b>Price Valuables: ")
              .Append(EventState.ValuablePriceMultiplier.ToString("0.00"))
              .Append("</b>");
            _panelText.text = sb.ToString();
        }
    }
}

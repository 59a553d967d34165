/*
 * Shows a short popup that either pairs a reward sprite with a "+N" label or shows a plain text
 * line, then rises and fades out on its own. Show resets the timer and opacity, hides every child
 * element, reparents and places the popup, and switches on only the elements the chosen EffectType
 * needs. Update then stays fully opaque for a wait period, lowers a shared alpha each frame and
 * deactivates the object when the alpha would reach zero. Meanwhile it drifts the popup toward a
 * point 35 units higher. SetTransparencyColor pushes that one alpha to all nine text and sprite
 * components so they fade together.
 */
using UnityEngine;
using TMPro;
using Dig.Common;

namespace Dig
{
    public class TextEffectScript : MonoBehaviour
    {

        public TextMeshPro GeneralText;
        public TextMeshPro GeneralTextOutline;

        public TextMeshPro EffectText;
        public TextMeshPro EffectTextOutline;

        public TextMeshPro SubText;
        public TextMeshPro SubTextOutline;

        public tk2dSprite LargeSprite;
        public tk2dSprite EffectSprite;
        public tk2dSprite CrystalSprite;

        /// <summary>
        /// Target the popup drifts toward in Update; Show sets it 35 units above the start point on
        /// the parent's local y axis, with the same x and z.
        /// </summary>
        private Vector3 endPosition;

        /// <summary>
        /// Shared tint for all nine text and sprite components; only its alpha changes, from 1 in
        /// Show down toward 0 in Update.
        /// </summary>
        private Color transparencyColor = new Color(1, 1, 1, 1);

        /// <summary>
        /// Seconds the popup stays fully opaque before fading; Show resets it to 1, or to 2 for
        /// Relic.
        /// </summary>
        private float fadeEffectWaitTime = 1f;
        /// <summary>
        /// Seconds for alpha to fall from 1 to 0 once the wait ends: each frame subtracts deltaTime
        /// / 1.5, about 0.011 per frame at 60 fps.
        /// </summary>
        private float fadeEffectTime = 1.5f;
		
		public enum EffectType
		{
			Gold,
			Crystal,
			Relic,
			Map,
            PowerCyrstal1,
            Diamonds,
            Diamondsx2,
			GoldAndCrystal,
            Text
		};

        /// <summary>
        /// Starts inactive so nothing appears until Show is called.
        /// </summary>
        void Awake() 
        {
            Hide();
        }

        void Start()
        {
        }

        void Update()
        {
            // While paused, the wait, the fade and the drift all stop, so the popup freezes in
            // place.
            if (Utils.gameState.Paused) return;

            if (this.gameObject.activeSelf)
            {
                if (fadeEffectWaitTime > 0) fadeEffectWaitTime -= Time.deltaTime;
                else
                {
                    float newAlpha = transparencyColor.a - Time.deltaTime / fadeEffectTime;
                    // When the next alpha would be 0 or below, the popup is hidden at once instead
                    // of applying it, and the return also skips this frame's drift.
                    if (newAlpha > 0)
                        transparencyColor.a = newAlpha;
                    else
                    {
                        Hide();
                        return;
                    }
                    SetTransparencyColor();
                }

                // Moves a fraction deltaTime * 1.5 of the remaining distance each frame, e.g.
                // 0.025 at 60 fps, so the rise eases out and slows as it nears endPosition.
                this.gameObject.transform.localPosition = Vector3.Lerp(this.gameObject.transform.localPosition, endPosition, Time.deltaTime * 1.5f);
            }
        }


        /// <summary>
        /// Shortcut overloads pass value2 = 0, an empty text and useZIndex = false, which puts the
        /// popup at z = 0 in the parent's space.
        /// </summary>
        public void Show(EffectType type, int value1, Transform parent, Vector3 position)
        {
            Show(type, value1, 0, string.Empty, parent, position, false);
        }

        public void Show(EffectType type, int value1, Transform parent, Vector3 position, bool useZIndex)
        {
            Show(type, value1, 0, string.Empty, parent, position, useZIndex);
        }

        public void Show(EffectType type, int value1, int value2, Transform parent, Vector3 position)
        {
            Show(type, value1, value2, string.Empty, parent, position, false);
        }

        public void Show(EffectType type, int value1, int value2, string effectText, Transform parent, Vector3 position)
        {
            Show(type, value1, value2, effectText, parent, position, false);
        }

        public void Show(EffectType type, int value1, int value2, string effectText, Transform parent, Vector3 position, bool useZIndex)
        {
            // Wait time and full opacity are reset first so a popup shown again while still fading
            // starts over.
            fadeEffectWaitTime = 1;
            transparencyColor = new Color(1, 1, 1, 1);
            SetTransparencyColor();

            // Every child element is switched off so only those the chosen case turns back on are
            // visible.
            HideAll();

            // Reparenting comes before localPosition so the position is read in the new parent's
            // space.
            this.gameObject.transform.parent = parent;
            this.gameObject.transform.localPosition = new Vector3(position.x, position.y, (useZIndex ? position.z : 0));
            endPosition = new Vector3(position.x, position.y + 35, (useZIndex ? position.z : 0));

            switch (type)
            {
                case EffectType.Crystal:
                    SetEffectSprite("Interface_Resources_Crystal");
                    SetEffectText("+" + value1.ToString());
                    break;
                case EffectType.Gold:
                    SetEffectSprite("Interface_Resources_Gold");
                    SetEffectText("+" + value1.ToString());
                    break;
                case EffectType.Map:
                    SetLargeSprite("Interface_Resources_Map");
                    break;
                case EffectType.PowerCyrstal1:
                    SetEffectSprite("Interface_Resources_PowerOrb");
                    SetEffectText("+" + value1.ToString());
                    break;
                case EffectType.Diamonds:
                    SetEffectSprite("Interface_Resources_Diamond");
                    // Sign is added only for positive values: 5 shows "+5", -5 shows "-5" from
                    // ToString, and 0 shows "0".
                    SetEffectText((value1 > 0 ? "+" : "") + value1.ToString());
                    break;
                case EffectType.Diamondsx2:
                    SetEffectSprite("Interface_Resources_Diamond_2x");
                    SetEffectText((value1 > 0 ? "+" : "") + value1.ToString());
                    break;
                case EffectType.Relic:
                    // Sprite name is built from both values, e.g. value1 = 2 and value2 = 3 give
                    // "Interface_Resources-Relic-2of3"; the label shows the game state's
                    // Relics/RelicCount, not the passed values.
                    SetEffectSprite("Interface_Resources-Relic-" + value1.ToString() + "of" + value2.ToString());
                    SetEffectText(Utils.gameState.Relics.ToString() + "/" + Utils.gameState.RelicCount.ToString());
                    fadeEffectWaitTime = 2;
                    break;
                case EffectType.GoldAndCrystal:
                    SetEffectSprite("Interface_Resources_Gold");
                    SetEffectText("+" + value1.ToString());
                    // The crystal sprite and the "+value2" sub label appear only when value2 is
                    // above 0.
                    SetCrystalLabel(value2);
                    break;
                case EffectType.Text:
                    // An empty effectText leaves every element hidden, though the popup still
                    // activates and runs its timer.
                    SetGeneralText(effectText);
                    break;
            }

            // Activating last means Update only starts moving and fading the popup once everything
            // is set.
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        private void HideAll()
        {
            GeneralText.gameObject.SetActive(false);
            EffectText.gameObject.SetActive(false);
            SubText.gameObject.SetActive(false);
            LargeSprite.gameObject.SetActive(false);
            EffectSprite.gameObject.SetActive(false);
            CrystalSprite.gameObject.SetActive(false);
        }

        private void SetTransparencyColor()
        {
            GeneralText.color = transparencyColor;
            GeneralTextOutline.color = transparencyColor;
            EffectText.color = transparencyColor;
            EffectTextOutline.color = transparencyColor;
            SubText.color = transparencyColor;
            SubTextOutline.color = transparencyColor;
            LargeSprite.color = transparencyColor;
            EffectSprite.color = transparencyColor;
            CrystalSprite.color = transparencyColor;
        }

        /// <summary>
        /// Each Set helper ignores null or empty input, leaving its element hidden as HideAll left
        /// it.
        /// </summary>
        private void SetEffectSprite(string spriteName)
        {
            if (spriteName != null && spriteName != string.Empty)
            {
                EffectSprite.SetSprite(spriteName);
                EffectSprite.gameObject.SetActive(true);
            }
        }

        private void SetLargeSprite(string spriteName)
        {
            if (spriteName != null && spriteName != string.Empty)
            {
                LargeSprite.SetSprite(spriteName);
                LargeSprite.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Writes the same label to the text and its outline copy so they match; only EffectText's
        /// object is activated here.
        /// </summary>
        private void SetEffectText(string label)
        {
            if (label != null && label != string.Empty)
            {
                EffectText.text = label;
                EffectTextOutline.text = label;
                EffectText.gameObject.SetActive(true);
            }
        }

        private void SetGeneralText(string label)
        {
            if (label != null && label != string.Empty)
            {
                GeneralText.text = label;
                GeneralTextOutline.text = label;
                GeneralText.gameObject.SetActive(true);
            }
        }

        private void SetCrystalLabel(int crystal)
        {
            if (crystal > 0)
            {
                SubText.text = "+" + crystal.ToString();
                SubTextOutline.text = SubText.text;
                SubText.gameObject.SetActive(true);
                CrystalSprite.gameObject.SetActive(true);
            }
        }
    }
}

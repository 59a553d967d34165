/*
 * Drives the in-game HUD from Utils.gameState: a resource bar with gold and crystal counts, map
 * and relic icons, and pause and speed button sprites. The resource bar starts hidden above view,
 * and ShowResourceBar can slide it down over one second with a Hermite ease run in Update.
 * SetupResourcesBar sizes the bar for the mode and SetupRelicUI assigns relic-piece sprites by
 * count. UpdateLabels then refreshes the numbers and shows or hides the icons.
 */
using UnityEngine;
using Dig.Common;
using I2.Loc;

namespace Dig
{
    public class GameUIScript : MonoBehaviour
    {
        public TMPro.TextMeshPro GoldLabel;
        public TMPro.TextMeshPro GoldLabelOutline;
        public TMPro.TextMeshPro CrystalLabel;
        public TMPro.TextMeshPro CrystalLabelOutline;
        public tk2dSlicedSprite Background;
        public tk2dSprite Background_Right;
        public tk2dSprite Background_Map;
        public tk2dSprite Map;
        public tk2dSprite Background_Relic;
        public tk2dSprite Relic1;
        public tk2dSprite Relic2;
        public tk2dSprite Relic3;
        public tk2dSprite Relic4;
        public tk2dSprite GameMenu_PauseButton;
        public tk2dSprite GameMenu_SpeedButton;
        public GameObject ResourcesBackground;
        public GameObject MenuButtonsParent;
        public ParticleSystem GetMapEffect;
        public ParticleSystem GetRelicEffect;

        /// <summary>
        /// While hidden, the bar sits 250 units above its shown position. Both positions share x
        /// -170.
        /// </summary>
        Vector3 hidePosition = new Vector3(-170f, 250f, 0);
        Vector3 showPosition = new Vector3(-170f, 0, 0);

        bool animating;
        float animationCounter;

        void Awake()
        {
        }

        void Start()
        {
            UpdateSpeedButtonSprite();

            HideResourceBar();
        }

        void Update()
        {
            if (animating)
            {
                // Eases with Mathfx.Vector3Hermite for one second, then snaps exactly to
                // showPosition and stops.
                animationCounter += Time.deltaTime;
                if (animationCounter < 1f)
                {
                    ResourcesBackground.transform.localPosition = Mathfx.Vector3Hermite(hidePosition, showPosition, animationCounter);
                }
                else
                {
                    ResourcesBackground.transform.localPosition = showPosition;
                    animating = false;
                }
            }
        }

        public void ShowResourceBar(bool animate)
        {
            // An animated show restarts from hidePosition, so the slide always covers the full 250
            // units. A non-animated show places the bar at showPosition at once.
            if (animate)
            {
                ResourcesBackground.transform.localPosition = hidePosition;
                animationCounter = 0;
                animating = true;
            }
            else
            {
                ResourcesBackground.transform.localPosition = showPosition;
            }
        }

        public void HideResourceBar()
        {
            ResourcesBackground.transform.localPosition = hidePosition;
        }

        public void SetupResourcesBar()
        {
            // Bar width grows by 51 units per slot: 239 in survival with neither slot, 290 with
            // the map slot, and 341 with map and relic. Background_Right moves to the same x so it
            // stays at the bar's right edge.
            if (Utils.gameState.SurvivalMode)
            {
                Background.dimensions = new Vector2(239, 58);
                Background_Right.gameObject.transform.localPosition = new Vector3(239, 0, Background_Right.gameObject.transform.localPosition.z);
                Background_Map.gameObject.SetActive(false);
                Background_Relic.gameObject.SetActive(false);
            }
            else
            {
                if (Utils.gameState.MapAlreadyCollected)
                {
                    Background.dimensions = new Vector2(341, 58);
                    Background_Right.gameObject.transform.localPosition = new Vector3(341, 0, Background_Right.gameObject.transform.localPosition.z);
                    Background_Map.gameObject.SetActive(true);
                    Background_Relic.gameObject.SetActive(true);
                }
                else
                {
                    Background.dimensions = new Vector2(290, 58);
                    Background_Right.gameObject.transform.localPosition = new Vector3(290, 0, Background_Right.gameObject.transform.localPosition.z);
                    Background_Map.gameObject.SetActive(true);
                    Background_Relic.gameObject.SetActive(false);
                }
            }
        }

        public void UpdateLabels()
        {
            // Gold is floored before display, so 12.7 shows as 12. Each outline label copies its
            // main label's text so the pair match.
            GoldLabel.text = System.Math.Floor(Utils.gameState.Gold).ToString();
            GoldLabelOutline.text = GoldLabel.text;
            CrystalLabel.text = Utils.gameState.Crystal.ToString();
            CrystalLabelOutline.text = CrystalLabel.text;

            // The map icon shows when either MapAlreadyCollected or MapCollected is true.
            Map.gameObject.SetActive(Utils.gameState.MapAlreadyCollected || Utils.gameState.MapCollected);

            // When the relic is complete, either already collected or with every piece collected,
            // the piece icons collapse into Relic1 showing the active sprite. Otherwise each piece
            // icon follows its own flag. With neither RelicAlreadyCollected nor RelicMode, the
            // relic icons are left as they are.
            if (Utils.gameState.RelicAlreadyCollected)
            {
                Relic1.SetSprite("Interface_Status_Relic_Active");
                Relic1.gameObject.SetActive(true);
                Relic2.gameObject.SetActive(false);
                Relic3.gameObject.SetActive(false);
                Relic4.gameObject.SetActive(false);
            }
            else if (Utils.gameState.RelicMode)
            {
                if (Utils.gameState.RelicCount == Utils.gameState.RelicsCollected)
                {
                    Relic1.SetSprite("Interface_Status_Relic_Active");
                    Relic1.gameObject.SetActive(true);
                    Relic2.gameObject.SetActive(false);
                    Relic3.gameObject.SetActive(false);
                    Relic4.gameObject.SetActive(false);
                }
                else
                {
                    Relic1.gameObject.SetActive(Utils.gameState.Relic1);
                    Relic2.gameObject.SetActive(Utils.gameState.Relic2);
                    Relic3.gameObject.SetActive(Utils.gameState.Relic3);
                    Relic4.gameObject.SetActive(Utils.gameState.Relic4);
                }
            }
        }

        public void ShowRelicEffect()
        {
            GetRelicEffect.gameObject.SetActive(true);
            GetRelicEffect.Play();
        }

        public void ShowMapEffect()
        {
            GetMapEffect.gameObject.SetActive(true);
            GetMapEffect.Play();
        }

        public void UpdateSpeedButtonSprite()
        {
            GameMenu_SpeedButton.SetSprite((Utils.gameState.speedMode == true) ? "Interface_Button_FF_Active" : "Interface_Button_FF");
        }

        public void UpdatePauseButtonSprite()
        {
            GameMenu_PauseButton.SetSprite(Utils.gameState.Paused ? "Interface_Button_Pause_Active" : "Interface_Button_Pause");
        }

        /// <summary>
        /// Assigns "n of N" piece sprites for 2, 3 or 4 relics, and other counts change nothing.
        /// With 2, Relic3 and Relic4 keep their sprites. UpdateLabels can swap Relic1 to the active
        /// sprite, which only this method sets back.
        /// </summary>
        public void SetupRelicUI()
        {
            if (Utils.gameState.RelicMode)
            {
                if (Utils.gameState.RelicCount == 2)
                {
                    Relic1.SetSprite("Interface_Status_Relic-1of2");
                    Relic2.SetSprite("Interface_Status_Relic-2of2");
                }
                else if (Utils.gameState.RelicCount == 3)
                {
                    Relic1.SetSprite("Interface_Status_Relic-1of3");
                    Relic2.SetSprite("Interface_Status_Relic-2of3");
                    Relic3.SetSprite("Interface_Status_Relic-3of3");
                }
                else if (Utils.gameState.RelicCount == 4)
                {
                    Relic1.SetSprite("Interface_Status_Relic-1of4");
                    Relic2.SetSprite("Interface_Status_Relic-2of4");
                    Relic3.SetSprite("Interface_Status_Relic-3of4");
                    Relic4.SetSprite("Interface_Status_Relic-4of4");
                }
            }
        }

        /// <summary>
        /// Deactivates both UI groups. Nothing in this class turns them back on.
        /// </summary>
        public void HideAllUI()
        {
            ResourcesBackground.SetActive(false);
            MenuButtonsParent.SetActive(false);
        }
    }
}

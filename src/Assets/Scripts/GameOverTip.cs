/*
 * Chooses and shows one tip on the game-over screen. ShowTip asks GetNextTipType for a type,
 * appends it to Utils.LastGameOverTipsShown and shows either a plain text tip or a tip with a
 * button whose GameObject is renamed per type. Selection tries star-rating tips first, then a
 * jeweller offer on a lengthening countdown, a video ad, the survival tip, Star3 in beta mode, and
 * finally Diamonds. ShowDiamondBonus swaps the button tip for a growing "+N" diamonds label that
 * Update animates. A subscription to Utils.HasJewellerChanged hides the jeweller button once
 * HasJeweller becomes true.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
    public class GameOverTip : MonoBehaviour
    {
        public enum GameOverTipType
        {
            None,
            Star1,
            Star2,
            Star3,
            Jeweller,
            Survival,
            VideoAd,
            Diamonds
        }

        public enum TipTypes
        {
            Defeat = 0
        }

        public I2.Loc.Localize TipBody;
        public I2.Loc.Localize TipAdBody;
        public GameObject TipButton;
        public I2.Loc.Localize TipButtonLabel;

        public GameObject VideoDiamondsParent;
        public TMPro.TextMeshPro VideoDiamondsLabel;
        public TMPro.TextMeshPro VideoDiamondsLabelOutline;
        public ParticleSystem Diamonds_PE;

        /// <summary>
        /// The last chosen tip, checked by HandleHasJewellerChanged to decide whether to hide the
        /// button.
        /// </summary>
        GameOverTipType currentTip;

        float growCounter;
        bool animateVideoDiamonds;

        /// <summary>
        /// Subscribed here and removed in OnDestroy, so the shared event stops calling this
        /// component once it is destroyed.
        /// </summary>
        void Awake()
        {
            Utils.HasJewellerChanged += HandleHasJewellerChanged;
            VideoDiamondsParent.SetActive(false);
        }

        void OnDestroy()
        {
            Utils.HasJewellerChanged -= HandleHasJewellerChanged;
        }

        void Start()
        {

        }

        void Update()
        {
            if (animateVideoDiamonds)
            {
                // Grows at 3 per second, so the bonus label reaches full size in about a third of
                // a second.
                growCounter += Time.deltaTime * 3;
                if (growCounter >= 1)
                {
                    VideoDiamondsParent.transform.localScale = new Vector3(1, 1, 1);
                    animateVideoDiamonds = false;
                }
                else
                {
                    VideoDiamondsParent.transform.localScale = new Vector3(growCounter, growCounter, 1);
                }
            }
        }

        /// <summary>
        /// Hides the button tip and shows a label such as "+5 " followed by the translated
        /// Shop/Diamonds term. It starts at zero scale so Update can grow it.
        /// </summary>
        public void ShowDiamondBonus(int diamonds)
        {
            TipAdBody.gameObject.SetActive(false);
            TipButton.SetActive(false);

            VideoDiamondsParent.transform.localScale = new Vector3(0, 0, 1);
            VideoDiamondsParent.SetActive(true);
            VideoDiamondsLabel.text = "+" + diamonds.ToString() + " " + I2.Loc.LocalizationManager.GetTermTranslation("Shop/Diamonds");
            VideoDiamondsLabelOutline.text = VideoDiamondsLabel.text;
            Diamonds_PE.gameObject.SetActive(true);
            Diamonds_PE.Play();

            growCounter = 0;
            animateVideoDiamonds = true;
        }

        public void HideButton()
        {
            TipButton.SetActive(false);
        }

        public void ShowTip(int starRating, bool allowSurvivalTip)
        {
            // WatchedLastVideoAd is cleared only after the choice, so GetNextTipType still sees
            // whether the previous ad was watched.
            currentTip = GetNextTipType(starRating, allowSurvivalTip);
            Utils.LastGameOverTipsShown.Add(currentTip);
            Utils.WatchedLastVideoAd = false;

            switch (currentTip)
            {
                case GameOverTipType.Star1:
                    ShowNormalTip("GameOverTip/Star1");
                    // Marking the tip as seen lets later games move past it once SeenDiamond is
                    // also true.
                    Utils.playerSave.SeenStar1Tip = true;
                    break;

                case GameOverTipType.Star2:
                    ShowNormalTip("GameOverTip/Star2");
                    Utils.playerSave.SeenStar2Tip = true;
                    break;

                case GameOverTipType.Star3:
                    ShowNormalTip("GameOverTip/Star3");
                    Utils.playerSave.SeenStar3Tip = true;
                    break;

                case GameOverTipType.Diamonds:
                    ShowNormalTip("GameOverTip/Diamonds");
                    break;

                case GameOverTipType.Jeweller:
                    Utils.LogEvent("Game Over Tip - Jeweller Offered", true, true);
                    ShowButtonTip("GameOverTip/Jeweller", "Tip_Jeweller", "GameOverTip/Jeweller_Button");
                    break;

                case GameOverTipType.Survival:
                    Utils.LogEvent("Game Over Tip - Survival Offered", true, true);
                    ShowButtonTip("GameOverTip/Survival", "Tip_Survival", "GameOverTip/Survival_Button");
                    break;

                case GameOverTipType.VideoAd:
                    Utils.gameState.OfferingVideoAd = true;
                    ShowButtonTip("GameOverTip/VideoAd", "Tip_VideoAd", "GameOverTip/VideoAd_Button");
                    break;
            }
        }

        /// <summary>
        /// Returns the first rule that matches, in the order checked below.
        /// </summary>
        GameOverTipType GetNextTipType(int starRating, bool allowSurvivalTip)
        {
            // A star tip repeats while its own seen flag or SeenDiamond is false. A rating of 3
            // shows Star3 only while SeenDiamond is false, and ratings outside 0 to 3 skip these
            // checks.
            if (starRating == 0)
            {
                if (!Utils.playerSave.SeenStar1Tip || !Utils.playerSave.SeenDiamond)
                {
                    return GameOverTipType.Star1;
                }
            }

            if (starRating == 1)
            {
                if (!Utils.playerSave.SeenStar2Tip || !Utils.playerSave.SeenDiamond)
                {
                    return GameOverTipType.Star2;
                }
            }

            if (starRating == 2)
            {
                if (!Utils.playerSave.SeenStar3Tip || !Utils.playerSave.SeenDiamond)
                {
                    return GameOverTipType.Star3;
                }
            }

            if (starRating == 3)
            {
                if (!Utils.playerSave.SeenDiamond)
                {
                    return GameOverTipType.Star3;
                }
            }

            // The jeweller countdown lengthens by one after each offer. Starting from wait 0, the
            // offer shows and the wait becomes 1, so the next game only decrements. The following
            // game offers again with wait 2, then two quiet games pass, and so on. The decrement
            // also happens in games that end with another tip.
            if (!Utils.HasJeweller && !Utils.BetaMode)
            {
                if (Utils.playerSave.JewellerAdWaitTimeCounter <= 0)
                {
                    Utils.playerSave.JewellerAdWaitTime++;
                    Utils.playerSave.JewellerAdWaitTimeCounter = Utils.playerSave.JewellerAdWaitTime;
                    return GameOverTipType.Jeweller;
                }
                else
                {
                    Utils.playerSave.JewellerAdWaitTimeCounter--;
                }
            }

            // The three most recent tips, with None filling in when the history is shorter.
            GameOverTipType lastTip = Utils.LastGameOverTipsShown.Count >= 1 ? Utils.LastGameOverTipsShown[Utils.LastGameOverTipsShown.Count-1] : GameOverTipType.None;
            GameOverTipType previousTip = Utils.LastGameOverTipsShown.Count >= 2 ? Utils.LastGameOverTipsShown[Utils.LastGameOverTipsShown.Count-2] : GameOverTipType.None;
            GameOverTipType previousTip2 = Utils.LastGameOverTipsShown.Count >= 3 ? Utils.LastGameOverTipsShown[Utils.LastGameOverTipsShown.Count-3] : GameOverTipType.None;

            // A video ad needs OfferVideoAds, at least 45 real seconds since the last ad finished
            // and a ready ad. It is then withheld only when the last three tips were all VideoAd
            // and the last ad was not watched.
            if (Utils.playerData.OfferVideoAds && Time.realtimeSinceStartup >= (Utils.TimeLastVideoAdFinished + 45f) && Utils.IsIncentivisedVideoAdReady())
            {
                if (lastTip != GameOverTipType.VideoAd || previousTip != GameOverTipType.VideoAd || previousTip2 != GameOverTipType.VideoAd || (lastTip == GameOverTipType.VideoAd && Utils.WatchedLastVideoAd))
                {
                    return GameOverTipType.VideoAd;
                }
            }
            if (allowSurvivalTip && Utils.playerSave.Unlocked_Survival)
            {
                return GameOverTipType.Survival;
            }
            if (Utils.BetaMode)
            {
                return GameOverTipType.Star3;
            }

            return GameOverTipType.Diamonds;
        }

        void ShowNormalTip(string localiseKey)
        {
            // Shifts the tip 14 units down from its current local position before showing the
            // plain body text.
            transform.localPosition += new Vector3(0, -14f, 0);
            TipBody.gameObject.SetActive(true);
            TipAdBody.gameObject.SetActive(false);
            TipButton.gameObject.SetActive(false);
            TipBody.SetTerm(localiseKey);
        }

        void ShowButtonTip(string localiseKey, string buttonName, string buttonLocaliseKey)
        {
            TipBody.gameObject.SetActive(false);
            TipAdBody.gameObject.SetActive(true);
            TipButton.gameObject.SetActive(true);
            TipAdBody.SetTerm(localiseKey);
            TipButtonLabel.SetTerm(buttonLocaliseKey);
            // The button's GameObject name is set per tip type, for example Tip_VideoAd, so it
            // differs for each action.
            TipButton.name = buttonName;
        }

        /// <summary>
        /// Hides the button only while the current tip is the jeweller offer.
        /// </summary>
        void HandleHasJewellerChanged(object sender, System.EventArgs e)
        {
            if (Utils.HasJeweller && currentTip == GameOverTipType.Jeweller)
            {
                TipButton.SetActive(false);
            }
        }
    }
}

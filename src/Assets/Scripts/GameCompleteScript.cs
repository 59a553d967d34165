/*
 * Plays an end-of-game sequence once StartAnimation supplies a scroll duration and camera. Update
 * walks a chain of boolean phases in a fixed order: background fade-in, first text, second text,
 * credits fade-in with the credits music and scroll, then a fade-out. Each phase clears its own
 * flag and sets the next, and waitTimer pauses the chain between phases. The scroll runs beside
 * the chain and starts the fade-out when the text passes a set height. The button, a background
 * tap and the back button all lead to Hide, which raises StartingScroll(true) only if the scroll
 * never began, then Finished, then deactivates the object.
 */
using UnityEngine;
using Dig.Common;
using I2.Loc;

namespace Dig
{
    public class GameCompleteScript : MonoBehaviour
    {
        [SerializeField]
        tk2dSlicedSprite Background;
        [SerializeField]
        tk2dButton BackgroundButton;
        [SerializeField]
        tk2dButton ContinueButton;
        [SerializeField]
        Localize ContinueButtonLabel;
        [SerializeField]
        tk2dCameraAnchor ContinueButtonAnchor;
        [SerializeField]
        GameObject TextScrollParent;
        [SerializeField]
        TMPro.TextMeshPro FadeText1Label;
        [SerializeField]
        TMPro.TextMeshPro FadeText2Label;
        [SerializeField]
        TMPro.TextMeshPro[] CreditsLabels;

        /// <summary>
        /// Update reads these in order: fadeInFull, fadeText1, fadeText2, fadeCredits, then
        /// fadeOutFull. Because the checks form an else-if chain, at most one phase advances per
        /// frame.
        /// </summary>
        bool fadeText1;
        bool fadeText2;
        bool fadeCredits;
        bool fadeInFull;
        bool fadeOutFull;
        bool fadeOutHalf;
        bool textScroll;
        /// <summary>
        /// Seconds left before the phase chain resumes: 0.5 after the first text and 4 after the
        /// second. The scroll keeps running during the wait.
        /// </summary>
        float waitTimer = 0f;
        float fadeCounter = 0f;
        float textCounter1 = 0f;
        float textCounter2 = 0f;
        float textCounter3 = 0f;
        /// <summary>
        /// Fraction of textScrollTime elapsed. Mathf.Lerp clamps it, so values past 1 hold the text
        /// at textEndY.
        /// </summary>
        float textScrollCounter = 0f;
        float textScrollTime;
        /// <summary>
        /// textStartY is never assigned, so the scroll runs from local y 0 up to textEndY 1880.
        /// </summary>
        float textStartY;
        float textEndY = 1880f;

        public delegate void FinishedEventHandler();
        public event FinishedEventHandler Finished;
        public delegate void StartingScrollEventHandler(bool skipped);
        public event StartingScrollEventHandler StartingScroll;
        /// <summary>
        /// Records that StartingScroll(false) was raised when the scroll began, so Hide raises
        /// StartingScroll(true) only when the screen closes before the credits started.
        /// </summary>
        bool StartingScrollEventFired = false;

        void Awake()
        {
            BackgroundButton.ButtonPressedEvent += BackgroundButton_ButtonPressedEvent;
            ContinueButton.ButtonPressedEvent += ContinueButton_ButtonPressedEvent;
        }

        void Start()
        {
            // Everything starts hidden: the button is off and the background, texts and credits
            // are at alpha 0, so the Update phases fade them in from zero. The label reads Skip
            // until the fade-out switches it to Continue.
            ContinueButton.gameObject.SetActive(false);
            ContinueButtonLabel.SetTerm("Label/Skip");
            Background.color = new Color(0f, 0f, 0f, 0f);
            FadeText1Label.color = new Color(1f, 1f, 1f, 0f);
            FadeText2Label.color = new Color(1f, 1f, 1f, 0f);
            SetCreditLabelsColour(new Color(1f, 1f, 1f, 0f));
        }

        void Update()
        {
            if (waitTimer > 0f)
            {
                waitTimer -= Time.deltaTime;
            }
            else
            {
                if (fadeInFull)
                {
                    // All fades move 0.3 per second, so each one takes about 3.3 seconds.
                    fadeCounter += Time.deltaTime * 0.3f;
                    if (fadeCounter >= 1f)
                    {
                        fadeCounter = 1f;
                        fadeInFull = false;
                        fadeText1 = true;
                    }
                    Background.color = new Color(0f, 0f, 0f, fadeCounter);
                }
                else if (fadeText1)
                {
                    textCounter1 += Time.deltaTime * 0.3f;
                    if (textCounter1 >= 1f)
                    {
                        textCounter1 = 1f;
                        fadeText1 = false;
                        fadeText2 = true;
                        waitTimer = 0.5f;
                    }
                    FadeText1Label.color = new Color(1f, 1f, 1f, textCounter1);
                }
                else if (fadeText2)
                {
                    textCounter2 += Time.deltaTime * 0.3f;
                    if (textCounter2 >= 1f)
                    {
                        fadeText2 = false;
                        fadeCredits = true;
                        textCounter2 = 1f;
                        waitTimer = 4f;
                    }
                    FadeText2Label.color = new Color(1f, 1f, 1f, textCounter2);
                }
                else if (fadeCredits)
                {
                    // textCounter3 is 0 only on the first credits frame, so the scroll, the
                    // credits music and StartingScroll(false) each start once.
                    if (textCounter3 == 0f)
                    {
                        textScroll = true;
                        Utils.gameAudioManager.PlayMusic(GameAudioManager.MusicTrack.Credits);
                        if (StartingScroll != null)
                        {
                            StartingScrollEventFired = true;
                            StartingScroll(false);
                        }
                    }
                    textCounter3 += Time.deltaTime * 0.3f;
                    if (textCounter3 >= 1f)
                    {
                        fadeCredits = false;
                        textCounter3 = 1f;
                    }
                    SetCreditLabelsColour(new Color(1f, 1f, 1f, textCounter3));
                    // Background alpha falls from 1 to 0.5 as the credits appear, leaving the
                    // scene half dimmed behind them.
                    Background.color = new Color(0f, 0f, 0f, 1f - textCounter3 * 0.5f);
                }
                else if (fadeOutFull)
                {
                    // Counts down from the 1 set when the scroll passed 1650. The credits fade
                    // from 1 to 0 and the background from 0.5 to 0, then the scroll stops and the
                    // text parent is deactivated.
                    fadeCounter -= Time.deltaTime * 0.3f;
                    if (fadeCounter <= 0f)
                    {
                        fadeOutFull = false;
                        textScroll = false;
                        fadeCounter = 0f;
                        TextScrollParent.SetActive(false);
                    }

                    SetCreditLabelsColour(new Color(1f, 1f, 1f, fadeCounter));
                    Background.color = new Color(0f, 0f, 0f, fadeCounter * 0.5f);
                }
            }

            if (textScroll)
            {
                // Advances by 1/textScrollTime per second, so the full scroll takes textScrollTime
                // seconds. For example, with 60 the text reaches 1650 at about 1650/1880 ≈ 0.88 of
                // the run, near 52.7 seconds after the scroll starts.
                textScrollCounter += Time.deltaTime / textScrollTime;
                TextScrollParent.transform.localPosition = new Vector3(0f, Mathf.Lerp(textStartY, textEndY, textScrollCounter), TextScrollParent.transform.localPosition.z);

                // The guard makes the trigger fire once: crossing 1650 starts the fade-out, shows
                // the button relabelled Continue and fades the music.
                if (!fadeOutFull)
                {
                    if (TextScrollParent.transform.localPosition.y >= 1650f)
                    {
                        fadeOutFull = true;
                        fadeCounter = 1f;
                        ContinueButton.gameObject.SetActive(true);
                        ContinueButtonLabel.SetTerm("Label/Continue");
                        ContinueButton.GetComponent<tk2dSlicedSprite>().color = Color.white;

                        Utils.gameAudioManager.FadeOutMusic(0.25f);
                    }
                }
            }
        }

        void ContinueButton_ButtonPressedEvent(tk2dButton source)
        {
            Hide();
        }

        /// <summary>
        /// A background tap only reveals the hidden button. It never closes the screen itself.
        /// </summary>
        void BackgroundButton_ButtonPressedEvent(tk2dButton source)
        {
            if (!ContinueButton.gameObject.activeSelf)
            {
                ContinueButton.gameObject.SetActive(true);
            }
        }

        void SetCreditLabelsColour(Color newColor)
        {
            for (int i = 0; i < CreditsLabels.Length; i++)
            {
                CreditsLabels[i].color = newColor;
            }
        }

        /// <summary>
        /// Starts the chain by storing the scroll duration and setting fadeInFull. The button
        /// anchor is raised by Utils.AdHeight pixels when Utils.ShowAds is true. scrollTime must be
        /// positive: 0 makes the scroll step infinite, and the text jumps straight to textEndY.
        /// </summary>
        public void StartAnimation(float scrollTime, Camera camera)
        {
            ContinueButtonAnchor.AnchorCamera = camera;
            ContinueButtonAnchor.AnchorOffsetPixels = new Vector2(0f, Utils.ShowAds ? Utils.AdHeight : 0f);

            this.textScrollTime = scrollTime;
            fadeInFull = true;
            Utils.gameAudioManager.FadeOutMusic(0.33f);
        }

        /// <summary>
        /// Shared exit for the continue button and the back button. Deactivating the object also
        /// stops Update, so no phase advances afterwards.
        /// </summary>
        void Hide()
        {
            if (!StartingScrollEventFired && StartingScroll != null)
            {
                StartingScroll(true);
            }

            if (Finished != null)
            {
                Finished();
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns false while this screen is inactive, leaving the press to the caller. Otherwise
        /// a first press reveals the button and a second press closes the screen, and both return
        /// true.
        /// </summary>
        public bool HandleBackButton()
        {
            if (gameObject.activeSelf)
            {
                if (!ContinueButton.gameObject.activeSelf)
                {
                    ContinueButton.gameObject.SetActive(true);
                }
                else
                {
                    Hide();
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

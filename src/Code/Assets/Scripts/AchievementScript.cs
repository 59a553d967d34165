/*
 * Shows a pop-up banner for each achievement the player unlocks, one at a time. Start subscribes
 * to Utils.playerData.AchievementUnlocked, and every event is queued. ShowNextAchievement takes
 * the oldest entry, resets the timers and shows it, or hides the object when the queue is empty.
 * Update runs three consecutive phases (slide in for 0.75 s, hold for 3 s, fade for 2 s) and calls
 * ShowNextAchievement when the fade ends. Timing uses Time.realtimeSinceStartup rather than frame
 * delta time, so it is unaffected by Unity's time scale.
 */
using UnityEngine;
using System.Collections.Generic;
using Dig.Common;
using TMPro;

namespace Dig {
    public class AchievementScript : MonoBehaviour {

        public TextMeshPro AchievementHeading;
        public TextMeshPro AchievementName;
        public I2.Loc.Localize AchievementNameLocalise;
        public tk2dSprite AchievementIcon;
        public tk2dSlicedSprite AchievementBackground;

        private bool showing;

        private float moveTime = 0.75f;
        private float moveTimeCounter;

        private float showTime = 3.0f;
        private float showTimeCounter;

        private float fadeTime = 2.0f;
        private float fadeTimeCounter;

        private float lastUpdateTime;

        private Color fadeHeadingColor = Color.white;
        private Color fadeWhiteColor = Color.white;
        private Color fadeBlackColor = Color.black;

        private Vector3 startPosition = new Vector3(0, 0, 0);
        private Vector3 endPosition = new Vector3(0, -160, 0);

        /// <summary>
        /// First in, first out: entries are appended and always taken from index 0.
        /// </summary>
        private List<AchievementUnlockedEventArgs> achievementQueue = new List<AchievementUnlockedEventArgs>();

    	void Awake() {
        }

        void Start() {

            fadeHeadingColor = AchievementHeading.color;

            // Once inactive, Update stops running until ShowNextAchievement reactivates the
            // object, but the event handler still receives unlocks because the subscription lives
            // on the player data.
            gameObject.SetActive(false);
            gameObject.transform.localPosition = new Vector3(0, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);

            // lastUpdateTime is refreshed at the end of every Update and whenever a banner starts,
            // so each step counts only the time since the previous frame.
            lastUpdateTime = Time.realtimeSinceStartup;

            Utils.playerData.AchievementUnlocked += HandleAchievementUnlocked;
        }

        void OnDestroy() {
            // Unsubscribing stops the player data from calling into a destroyed component.
            Utils.playerData.AchievementUnlocked -= HandleAchievementUnlocked;
        }

        void Update() {

            if (showing) {
                if (moveTimeCounter < moveTime) {
                    moveTimeCounter += (Time.realtimeSinceStartup - lastUpdateTime);
                    transform.localPosition = Mathfx.Vector3Hermite(startPosition, endPosition, moveTimeCounter/moveTime);

                } else if (showTimeCounter < showTime) {
                    showTimeCounter += (Time.realtimeSinceStartup - lastUpdateTime);

                } else if (fadeTimeCounter < fadeTime) {
                    fadeTimeCounter += (Time.realtimeSinceStartup - lastUpdateTime);
                    // Clamping keeps the counter at exactly fadeTime on the last fade frame, so
                    // the completion check below fires.
                    if (fadeTimeCounter > fadeTime) {
                        fadeTimeCounter = fadeTime;
                    }

                    fadeHeadingColor.a = Mathfx.Sinerp(1, 0, fadeTime - fadeTimeCounter / fadeTime);
                    // All parts share the heading's alpha, so the whole banner fades together
                    // while the heading keeps the base colour read in Start.
                    fadeWhiteColor.a = fadeHeadingColor.a;
                    fadeBlackColor.a = fadeHeadingColor.a;
                    this.UpdateTransparencies();

                    if (fadeTimeCounter >= fadeTime) {
                        this.ShowNextAchievement();
                    }

                }
            }

            lastUpdateTime = Time.realtimeSinceStartup;

        }

        private void HandleAchievementUnlocked(object sender, AchievementUnlockedEventArgs e) {

            achievementQueue.Add(e);
            // If a banner is already running, the new entry waits in the queue and is picked up
            // when the current fade completes.
            if (!showing) {
                this.ShowNextAchievement();
            }

        }

        private void ShowNextAchievement() {

            if (achievementQueue.Count > 0) {

                AchievementUnlockedEventArgs achievement = achievementQueue[0];
                achievementQueue.RemoveAt(0);

                // The banner is reset to opaque and to its start position before activation, so it
                // does not appear in the previous banner's faded end state.
                fadeWhiteColor.a = 1;
                fadeBlackColor.a = 1;
                fadeHeadingColor.a = 1;

                moveTimeCounter = 0;
                showTimeCounter = 0;
                fadeTimeCounter = 0;

                this.transform.localPosition = startPosition;

                this.UpdateTransparencies();

                this.showing = true;
                this.gameObject.SetActive(true);

                this.AchievementIcon.SetSprite("Achievements_"+achievement.Definition.Key);
                this.AchievementNameLocalise.SetTerm("Achievement/"+achievement.AchivementKey+"_Name");

                // Resetting the clock keeps the first Update step from including time that passed
                // while the object was hidden.
                lastUpdateTime = Time.realtimeSinceStartup;

            } else {
                this.showing = false;
                this.gameObject.SetActive(false);
            }

        }

        private void UpdateTransparencies() {
            AchievementHeading.color = fadeHeadingColor;

            AchievementName.color = fadeWhiteColor;

            AchievementIcon.color = fadeWhiteColor;

            AchievementBackground.color = fadeBlackColor;
        }

    }

}

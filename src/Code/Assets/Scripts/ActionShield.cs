/*
 * Plays a banner that slides wave text and a bar graphic across the screen in mirrored directions
 * through three phases, and can chain to a second banner. SetupReadyForPlay stages the text, and
 * Play copies the staged text, endpoints and speed into the live state. Update advances a counter
 * from 0 to 1 in each phase, scaled by that phase's speed. When the middle phase ends, this banner
 * is marked as not playing, and a linked banner that has been staged is started, so the next
 * banner enters as this one leaves. Nothing advances while the game is paused.
 */
using UnityEngine;
using Dig.Common;
using TMPro;

namespace Dig {
    public class ActionShield : MonoBehaviour {
        public Transform BarsTransform;
        public Transform WaveTranform;
        public TextMeshPro WaveText;
        public TextMeshPro WaveTextOutline;
        public ActionShield LinkedActionShield;

        /// <summary>
        /// ReadyToPlay is true from SetupReadyForPlay until Play. Playing covers the Start and
        /// Middle phases but not the exit.
        /// </summary>
        public bool ReadyToPlay;
        public bool Playing;

        private float counter = 0.0f;
        private ActionState CurrentState = ActionState.None;

        private Vector3 startPosition = Vector3.zero;
        private Vector3 endPosition = Vector3.zero;
        private float z;
        private float speed = 1.0f;

        private string nextText;
        private bool nextTextIsLocaliseKey;
        private Vector3 nextStartPosition = Vector3.zero;
        private Vector3 nextEndPosition = Vector3.zero;
        private float nextSpeed = 1.0f;

        private enum ActionState {
            None = 0,
            Start = 1,
            Middle = 2,
            End = 3
        }
    	void Awake() {
		}

        void Start() {
            transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);

            // Every position this script sets uses this z.
            z = -0.001f;
            startPosition = new Vector3(-640, 0, z);
            // Parks the text off-screen to the left and the bars off-screen to the right until the
            // first Play.
            WaveTranform.localPosition = startPosition;
            BarsTransform.localPosition = -startPosition;
        }

        void Update() {

            // Don't update when the game is paused
            if (Utils.gameState.Paused) { return; }

            if (CurrentState == ActionState.None) { return; }

            counter += Time.deltaTime * speed;

            if (CurrentState == ActionState.Start) {
                if (counter >= 1.0f) {
                    CurrentState = ActionState.Middle;

                    // The entry phase runs at speed 1.75, about 0.57 s. The middle phase drifts 30
                    // units at speed 0.9, about 1.1 s.
                    startPosition = new Vector3(-15, 0, z);
                    endPosition = new Vector3(15, 0, z);
                    speed = 0.9f;
                    counter = 0;
                }

                WaveTranform.localPosition = Mathfx.Vector3Hermite(startPosition, endPosition, counter);
                BarsTransform.localPosition = Mathfx.Vector3Hermite(-startPosition, -endPosition, counter);

            } else if (CurrentState == ActionState.Middle) {
                if (counter >= 1.0f) {

                    CurrentState = ActionState.End;

                    startPosition = new Vector3(15, 0, z);
                    endPosition = new Vector3(640, 0, z);
                    speed = 1.75f;
                    counter = 0;

                    // The linked banner starts without its whoosh sound. If it was not staged by
                    // this moment, it waits for its own Play call.
                    if (LinkedActionShield != null && LinkedActionShield.ReadyToPlay) {
                        LinkedActionShield.Play(false);
                    }
                    this.Playing = false;

                }

                WaveTranform.localPosition = Mathfx.Vector3Sinerp(startPosition, endPosition, counter);
                BarsTransform.localPosition = Mathfx.Vector3Sinerp(-startPosition, -endPosition, counter);

            } else if (CurrentState == ActionState.End) {
                if (counter >= 1.0f) {

                    CurrentState = ActionState.None;
                    // Holding the counter at 1 makes the last frame evaluate the curve at its end,
                    // rather than past it.
                    counter = 1.0f;

                }

                WaveTranform.localPosition = Mathfx.Vector3Hermite(startPosition, endPosition, counter);
                BarsTransform.localPosition = Mathfx.Vector3Hermite(-startPosition, -endPosition, counter);

            }

        }

        public void SetupReadyForPlay(string text, bool textIsLocaliseKey) {

            this.nextText = text;
            this.nextTextIsLocaliseKey = textIsLocaliseKey;
            this.nextStartPosition = new Vector3(-640, 0, z);
            this.nextEndPosition = new Vector3(-15, 0, z);
            this.nextSpeed = 1.75f;
            this.ReadyToPlay = true;

        }

        public void Play(bool playStartSound) {

            // Without staged text Play does nothing, so a second call for the same staging has no
            // effect.
            if (ReadyToPlay) {

                if (nextTextIsLocaliseKey) {
                    WaveText.GetComponent<I2.Loc.Localize>().SetTerm(nextText);
                    WaveTextOutline.GetComponent<I2.Loc.Localize>().SetTerm(nextText);
                } else {
                    WaveText.text = this.nextText;
                    WaveTextOutline.text = this.nextText;
                }

                CurrentState = ActionState.Start;

                ReadyToPlay = false;
                Playing = true;

                startPosition = this.nextStartPosition;
                endPosition = this.nextEndPosition;
                speed = this.nextSpeed;

                WaveTranform.localPosition = startPosition;
                BarsTransform.localPosition = -startPosition;
                counter = 0;

                if (playStartSound) {
                    Utils.gameAudioManager.PlayGameSound(GameAudioManager.GameSoundEffect.WaveTextWhoosh);
                }

            }

        }

    }
}

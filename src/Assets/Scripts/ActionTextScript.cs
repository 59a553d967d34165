/*
 * Slides a text label and a bar graphic across the screen in opposite directions as a three-phase
 * banner. Play sets the text, either as a localisation term or as raw text, and enters the Start
 * phase. Update then advances a shared counter from 0 to 1 in each phase, scaled by a per-phase
 * speed, and loads the next phase's endpoints when the counter reaches 1. The bars always sit at
 * the negated label position, mirroring it about the origin, and nothing advances while the game
 * is paused.
 */
using UnityEngine;
using Dig.Common;
using TMPro;

namespace Dig {
    public class ActionTextScript : MonoBehaviour {
        public TextMeshPro WaveText;
        public TextMeshPro WaveTextShadow;

        public GameObject ActionLabel;
        public GameObject ActionBars;

        private float counter = 0.0f;
        /// <summary>
        /// None means idle: Update does nothing until Play sets Start.
        /// </summary>
        private ActionState CurrentState = ActionState.None;

        private Vector3 startPosition = Vector3.zero;
        private Vector3 endPosition = Vector3.zero;
        private float speed = 1.0f;

        private enum ActionState {
            None = 0,
            Start = 1,
            Middle = 2,
            End = 3
        }
    	void Awake() {
		}

        void Start() {
            // Centres the banner horizontally while keeping the y and z set in the scene.
            transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
        }

        void Update() {

            // Don't update when the game is paused
            if (Utils.gameState.Paused) { return; }

            if (CurrentState == ActionState.None) { return; }

            // At speed 2 a phase lasts about half a second of unpaused time; at speed 1 it lasts
            // about one second.
            counter += Time.deltaTime * speed;

            if (CurrentState == ActionState.Start) {
                // On the frame a phase ends, counter is reset to 0 before positions are applied,
                // so that frame shows the next phase's start point rather than overshooting.
                if (counter >= 1.0f) {

                    startPosition = new Vector3(-30, 0, 0);
                    endPosition = new Vector3(30, 0, 0);
                    speed = 1.0f;
                    counter = 0;
                    CurrentState = ActionState.Middle;

                }

                ActionLabel.transform.localPosition = Mathfx.Vector3Sinerp(startPosition, endPosition, counter);
                ActionBars.transform.localPosition = Mathfx.Vector3Sinerp(-startPosition, -endPosition, counter);

            } else if (CurrentState == ActionState.Middle) {
                if (counter >= 1.0f) {

                    // The final phase carries the label from 30 to 640, off to the right, in about
                    // half a second.
                    startPosition = new Vector3(30, 0, 0);
                    endPosition = new Vector3(640, 0, 0);
                    speed = 2.0f;
                    counter = 0;
                    CurrentState = ActionState.End;

                }

                ActionLabel.transform.localPosition = Vector3.Lerp(startPosition, endPosition, counter);
                ActionBars.transform.localPosition = Vector3.Lerp(-startPosition, -endPosition, counter);

            } else if (CurrentState == ActionState.End) {
                if (counter >= 1.0f) {

                    // Returning before positioning leaves both parts where the last End frame put
                    // them, near but not exactly at 640.
                    CurrentState = ActionState.None;
                    return;

                }

                ActionLabel.transform.localPosition = Mathfx.Vector3Sinerp(startPosition, endPosition, counter);
                ActionBars.transform.localPosition = Mathfx.Vector3Sinerp(-startPosition, -endPosition, counter);

            }

        }

        public void Play(string text, bool textIsLocaliseKey) {

            if (textIsLocaliseKey) {
                WaveText.GetComponent<I2.Loc.Localize>().SetTerm(text);
                if (WaveTextShadow != null) {
                    WaveTextShadow.GetComponent<I2.Loc.Localize>().SetTerm(text);
                }
            } else {
                WaveText.text = text;
                if (WaveTextShadow != null) {
                    WaveTextShadow.text = text;
                }
            }

            // The label enters from -640 and eases to -30, while the bars start at +640 on the
            // opposite side.
            startPosition = new Vector3(-640, 0, 0);
            endPosition = new Vector3(-30, 0, 0);
            speed = 2.0f;
            counter = 0;
            CurrentState = ActionState.Start;

            ActionLabel.transform.localPosition = startPosition;
            ActionBars.transform.localPosition = -startPosition;

        }
    }
}

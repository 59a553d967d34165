/*
 * Shows a diamond reward on the game-over screen. PlayDiamondAnimation is a coroutine that fills
 * the count labels, waits, then starts the particle effect, the sound and the Update animation.
 * Update grows two sprites from zero to full size, holds them, then fades out the collected label
 * and stops.
 */
using UnityEngine;
using System.Collections;
using Dig.Common;

namespace Dig
{
    public class GameOverDiamonds : MonoBehaviour
    {
        [SerializeField]
        Transform Grow1;
        [SerializeField]
        Transform Grow2;
        [SerializeField]
        TMPro.TextMeshPro DiamondsLabel;
        [SerializeField]
        TMPro.TextMeshPro DiamondsLabelOutline;
        [SerializeField]
        TMPro.TextMeshPro DiamondsCollectedLabel;
        [SerializeField]
        TMPro.TextMeshPro DiamondsCollectedLabelOutline;
        [SerializeField]
        ParticleSystem DiamondEffect;

        bool animate;
        float animateCounter;

        void Start()
        {
            Grow1.transform.localScale = Vector3.zero;
            Grow2.transform.localScale = Vector3.zero;
        }

        void Update()
        {
            if (animate)
            {
                // The counter runs at double speed below 1, so the grow takes 0.5 seconds. After
                // that it runs at normal speed and reaches 3.5 three seconds after the start and
                // 4.5 at four seconds.
                animateCounter += Time.deltaTime * (animateCounter < 1f ? 2f : 1f);

                // The scale check lets one more frame run after the counter passes 1, so both
                // sprites snap to exactly 1. Between 1 and 3.5 nothing changes.
                if (animateCounter < 1f || Grow1.transform.localScale.x < 1f)
                {
                    Grow1.transform.localScale = new Vector3(animateCounter, animateCounter, 1f);
                    Grow2.transform.localScale = new Vector3(animateCounter, animateCounter, 1f);

                    if (animateCounter >= 1f)
                    {
                        Grow1.transform.localScale = new Vector3(1f, 1f, 1f);
                        Grow2.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                }
                else if (animateCounter >= 3.5f)
                {
                    if (animateCounter < 4.5f)
                    {
                        // Alpha 4.5 - counter falls from 1 to 0 over the final second. The outline
                        // keeps its own RGB and only fades.
                        DiamondsCollectedLabel.color = new Color(1f, 1f, 1f, 4.5f - animateCounter);
                        DiamondsCollectedLabelOutline.color = new Color(DiamondsCollectedLabelOutline.color.r, DiamondsCollectedLabelOutline.color.g, DiamondsCollectedLabelOutline.color.b, 4.5f - animateCounter);
                    }
                    else
                    {
                        DiamondsCollectedLabel.gameObject.SetActive(false);
                        animate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Must be run with StartCoroutine. The labels change at once, and the animation, effect
        /// and sound begin after waitTime seconds.
        /// </summary>
        public IEnumerator PlayDiamondAnimation(float waitTime, int diamonds)
        {
            DiamondsLabel.text = diamonds.ToString();
            DiamondsLabelOutline.text = DiamondsLabel.text;

            yield return new WaitForSeconds(waitTime);

            animateCounter = 0f;
            animate = true;
            DiamondEffect.gameObject.SetActive(true);
            DiamondEffect.Play();

            Utils.gameAudioManager.PlayMenuSound(GameAudioManager.MenuSoundEffect.GetDiamonds);
        }
    }
}

/*
 * Drives a repeating sparkle on one sprite: after StartDelay seconds it grows and fades in, holds
 * for half a second, shrinks and fades out, then rests for RepeatDelay seconds before the next
 * cycle. A single counter from 0 to 1 feeds both the scale, eased by Sinerp up to maxScaleX and
 * maxScaleY, and the alpha, while the sprite spins at 120 degrees per second whenever the cycle is
 * not resting.
 */
using UnityEngine;

namespace Dig
{
    public class MenuSparkle : MonoBehaviour
    {
        [SerializeField]
        private tk2dSprite SparkleSprite;

        /// <summary>
        /// Progress of the current cycle from 0 to 1; alpha is set straight from it, so 0 means
        /// invisible and 1 means fully opaque.
        /// </summary>
        private float counter = 0.0f;
        private float pauseCounter = 5.0f;
        private float waitCounter = 0.0f;
        private bool directionIn = true;

        [SerializeField]
        private float maxScaleX = 1.0f;

        [SerializeField]
        private float maxScaleY = 1.0f;

        [SerializeField]
        private float StartDelay = 5.0f;

        [SerializeField]
        private float RepeatDelay = 5.0f;

        private Color alphaColor = Color.white;

        // Use this for initialization
        void Start()
        {
            // Starting fully transparent keeps the sprite hidden through the first StartDelay,
            // since Update changes nothing on the sprite while resting.
            alphaColor.a = 0.0f;
            SparkleSprite.color = alphaColor;
            pauseCounter = StartDelay;
        }

        // Update is called once per frame
        void Update()
        {

            if (pauseCounter > 0.0f)
            {
                pauseCounter -= Time.deltaTime;
            }
            else
            {
                if (waitCounter > 0.0f)
                {
                    waitCounter -= Time.deltaTime;
                }
                else
                {
                    if (directionIn)
                    {
                        // At 0.6 per second the grow phase takes about 1.67 seconds, and the
                        // shrink phase below takes the same.
                        counter += Time.deltaTime * 0.6f;

                        if (counter >= 1.0f)
                        {
                            counter = 1.0f;
                            directionIn = false;
                            waitCounter = 0.5f;
                        }
                    }
                    else
                    {
                        counter -= Time.deltaTime * 0.6f;
                        if (counter <= 0.0f)
                        {
                            counter = 0.0f;
                            pauseCounter = RepeatDelay;
                            directionIn = true;
                        }
                    }
                }

                SparkleSprite.transform.localScale = new Vector3(Mathfx.Sinerp(0.0f, maxScaleX, counter), Mathfx.Sinerp(0.0f, maxScaleY, counter), 1.0f);
                SparkleSprite.transform.localEulerAngles += new Vector3(0, 0, Time.deltaTime * 120.0f);

                alphaColor.a = counter;
                SparkleSprite.color = alphaColor;
            }
        }

    }
}

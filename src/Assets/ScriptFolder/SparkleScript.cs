/*
 * Shows a sparkle that flashes at two alternating spots on a resource tile: a coroutine waits six
 * seconds, picks the next position and peak scale, and activates the sprite, then Update grows it
 * in, holds, shrinks it out, hides it and restarts the coroutine. SetupPositions chooses the spot
 * pair for the tile's resource type, and Start launches the first wait, so the coroutine and
 * Update form a loop that runs for the object's life.
 */
using UnityEngine;
using System.Collections;
using Dig.Common;

namespace Dig
{
    public class SparkleScript : MonoBehaviour
    {

        [SerializeField]
        private tk2dSprite SparkleSprite;

        /// <summary>
        /// True only while a flash plays; between flashes Update does nothing and the sprite stays
        /// hidden.
        /// </summary>
        private bool animate = false;
        private float counter = 0.0f;
        private float waitCounter = 0.0f;
        private bool directionIn = true;
        /// <summary>
        /// Toggled on every flash, so the first uses Position1 and Scale1, the next Position2 and
        /// Scale2, and so on.
        /// </summary>
        private bool usePosition1 = true;
        private Color alphaColor = Color.white;

        /// <summary>
        /// These defaults equal the Gold case, so a sparkle never given SetupPositions behaves as
        /// on a gold tile.
        /// </summary>
        private Vector3 Position1 = new Vector3(8.0f, 12.0f, 0.0f);
        private float Scale1 = 1.0f;
        private Vector3 Position2 = new Vector3(12.0f, -25.0f, 0.0f);
        private float Scale2 = 0.8f;
        private float maxScale = 1.0f;

        void Start()
        {
            alphaColor.a = 0.0f;
            SparkleSprite.color = alphaColor;
            StartCoroutine(Sparkle());
        }

        // Update is called once per frame
        void Update()
        {
            if (animate)
            {
                if (waitCounter > 0.0f)
                {
                    waitCounter -= Time.deltaTime;
                }
                else
                {
                    if (directionIn)
                    {
                        // At 1.33 per second growing takes about 0.75 seconds, followed by a 0.33
                        // second hold and a 0.75 second shrink.
                        counter += Time.deltaTime * 1.33f;

                        if (counter >= 1.0f)
                        {
                            counter = 1.0f;
                            directionIn = false;
                            waitCounter = 0.33f;
                        }
                    }
                    else
                    {
                        counter -= Time.deltaTime * 1.33f;
                        if (counter <= 0.0f)
                        {
                            counter = 0.0f;
                            animate = false;
                            // Hiding the sprite before restarting the coroutine keeps it out of
                            // view for the whole six second wait.
                            SparkleSprite.gameObject.SetActive(false);
                            StartCoroutine(Sparkle());
                        }
                    }
                }

                // Both axes use the same peak, so the sparkle keeps its proportions as it grows;
                // the 160 degree per second spin runs only during a flash.
                SparkleSprite.transform.localScale = new Vector3(Mathfx.Sinerp(0.0f, maxScale, counter), Mathfx.Sinerp(0.0f, maxScale, counter), 1.0f);
                SparkleSprite.transform.localEulerAngles += new Vector3(0, 0, Time.deltaTime * 160.0f);

                alphaColor.a = counter;
                SparkleSprite.color = alphaColor;
            }
        }

        public void SetupPositions(Utils.TileType resourceType)
        {
            switch(resourceType)
            {
                case Utils.TileType.Gold:
                    Position1 = new Vector3(8.0f, 12.0f, 0.0f);
                    Scale1 = 1.0f;
                    Position2 = new Vector3(12.0f, -25.0f, 0.0f);
                    Scale2 = 0.8f;
                    break;
                case Utils.TileType.GoldSmall:
                    Position1 = new Vector3(19.0f, 22.0f, 0.0f);
                    Scale1 = 0.7f;
                    Position2 = new Vector3(13.0f, -14.0f, 0.0f);
                    Scale2 = 0.6f;
                    break;
                case Utils.TileType.Crystal:
                    Position1 = new Vector3(24.0f, 17.0f, 0.0f);
                    Scale1 = 0.8f;
                    Position2 = new Vector3(-9.0f, -4.0f, 0.0f);
                    Scale2 = 1.0f;
                    break;
                case Utils.TileType.CrystalSmall:
                    Position1 = new Vector3(18.0f, 19.0f, 0.0f);
                    Scale1 = 0.7f;
                    Position2 = new Vector3(-13.0f, 11.0f, 0.0f);
                    Scale2 = 0.65f;
                    break;
                case Utils.TileType.Diamond:
                    Position1 = new Vector3(2.0f, 7.0f, 0.0f);
                    Scale1 = 1.0f;
                    Position2 = new Vector3(-22.0f, 24.0f, 0.0f);
                    Scale2 = 0.7f;
                    break;
                case Utils.TileType.DiamondSmall:
                    Position1 = new Vector3(-12.0f, 22.0f, 0.0f);
                    Scale1 = 0.7f;
                    Position2 = new Vector3(5.0f, -9.0f, 0.0f);
                    Scale2 = 0.75f;
                    break;
                // Any other tile type removes the whole sparkle object.
                default:
                    Destroy(this.gameObject);
                    break;
            }
        }

        IEnumerator Sparkle()
        {
            // Each run is a single delayed start; the repeat comes from Update starting a new run
            // after every flash.
            yield return new WaitForSeconds(6.0f);
            animate = true;
            directionIn = true;
            alphaColor.a = 0.0f;
            waitCounter = 0.0f;
            SparkleSprite.transform.localPosition = (usePosition1 ? Position1 : Position2);
            maxScale = (usePosition1 ? Scale1 : Scale2);
            usePosition1 = !usePosition1;
            SparkleSprite.color = alphaColor;
            SparkleSprite.gameObject.SetActive(true);
        }
    }
}

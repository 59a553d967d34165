/*
 * Gives a sprite a continuous squash and stretch: a counter bounces between 0 and 1, and as it
 * rises the x scale eases from 1 toward ScaleX while the y scale eases from ScaleY toward 1.
 */
using UnityEngine;
using Dig;
using Dig.Common;

namespace Dig
{
    public class SquashScript : MonoBehaviour
    {

        public float ScaleX = 1.0f;
        public float ScaleY = 1.0f;
        public float ScaleMulitplier = 3.0f;

        private float counter = 0.0f;
        private tk2dSprite sprite;
        private bool counterPositive = true;

        void Awake()
        {
            sprite = GetComponent<tk2dSprite>();
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (counterPositive)
            {
                // With ScaleMulitplier 3 and a speed modifier of 1, each half cycle lasts about a
                // third of a second; a larger game speed modifier shortens it.
                counter += Time.deltaTime * ScaleMulitplier * Utils.gameState.SpeedModifier;

                if (counter >= 1.0f)
                {
                    counter = 1.0f;
                    counterPositive = false;
                }
            }
            else
            {
                counter -= Time.deltaTime * ScaleMulitplier * Utils.gameState.SpeedModifier;

                if (counter <= 0.0f)
                {
                    counter = 0.0f;
                    counterPositive = true;
                }
            }

            sprite.scale = new Vector3(Mathfx.Sinerp(1.0f, ScaleX, counter), Mathfx.Sinerp(ScaleY, 1.0f, counter), 1.0f);

        }
    }
}

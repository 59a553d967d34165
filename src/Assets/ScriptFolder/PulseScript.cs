/*
 * Pulses a sprite's transparency on a sine wave of Time.time and, when pulseScale is set, grows
 * and shrinks its scale between 1 and scaleSize; both freeze while the game is paused.
 */
using UnityEngine;
using Dig;
using Dig.Common;

public class PulseScript : MonoBehaviour
{

    public float speed = 2.0f;
    public bool pulseScale;
    public float scaleSize = 1.1f;
    public bool halfPulse = true;
    public bool transparencyColorIsWhite = true;

    private tk2dSprite sprite;
    private Vector3 scale;
    private Color transparencyColor;
    private bool scaleUp = true;

	// Use this for initialization
	void Start ()
    {
        sprite = GetComponent<tk2dSprite>();
        scale = new Vector3(1.0f, 1.0f, 1.0f);

        if (transparencyColorIsWhite)
        {
            // Only alpha is animated afterwards, so this choice fixes the sprite's tint to white
            // or black.
            transparencyColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        else
        {
            transparencyColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (Utils.gameState.Paused)
        {
            return;
        }

        if (halfPulse)
        {
            // Alpha swings between 0.5 and 1 with a period of 2π times speed, about 12.6 seconds
            // at the default of 2; because Time.time keeps running while paused, the phase jumps
            // on resume.
            transparencyColor.a = (Mathf.Sin(Time.time / speed) / 4.0f) + 0.75f;
            sprite.color = transparencyColor;
        }
        else
        {
            transparencyColor.a = (Mathf.Sin(Time.time / speed) / 2.0f) + 0.5f;
            sprite.color = transparencyColor;
        }

        if (pulseScale)
        {
            if (scaleUp)
            {
                // Scale changes by 1/6 per second, so going from 1 to the default 1.1 takes 0.6
                // seconds.
                scale.x += Time.deltaTime / 6.0f;
                scale.y += Time.deltaTime / 6.0f;

                if (scale.x >= scaleSize)
                {
                    scale.x = scaleSize;
                    scale.y = scaleSize;
                    scaleUp = false;
                }

                transform.localScale = scale;
            }
            else
            {
                scale.x -= Time.deltaTime / 6.0f;
                scale.y -= Time.deltaTime / 6.0f;

                if (scale.x <= 1.0f)
                {
                    scale.x = 1.0f;
                    scale.y = 1.0f;
                    scaleUp = true;
                }

                transform.localScale = scale;
            }
        }


    }
}

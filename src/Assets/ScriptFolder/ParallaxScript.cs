/*
 * Shifts this object against the device tilt, using a rolling average of the last ten
 * accelerometer readings to smooth the motion, and resizes a clipped sprite's visible area to
 * follow the vertical shift. It removes itself when high quality effects are off.
 */
using System;
using UnityEngine;
using Dig;
using Dig.Common;

public class ParallaxScript : MonoBehaviour
{
    public GameObject ClipSprite;
    private tk2dClippedSprite clippedSprite;

    private Vector3 NeutralPosition = Vector3.zero;
    Vector3 Adjustment = Vector3.zero;
    float maximumOffset = 9 * 2;

    private int arrayIndex = 0;
    float arrayLength = 10;
    private float[] x;
    private float[] y;

    void Awake()
    {
        if (!Utils.playerData.HighQualityEffects)
        {
            Destroy(this);
        }
        else
        {
            x = new float[Convert.ToInt32(arrayLength)];
            y = new float[Convert.ToInt32(arrayLength)];
            NeutralPosition = transform.position + new Vector3(0.0f, -9.0f, 0.0f);
        }
    }

	// Use this for initialization
	void Start ()
    {
        if (ClipSprite != null)
        {
            clippedSprite = ClipSprite.GetComponent<tk2dClippedSprite>();
        }

	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void FixedUpdate()
    {
        if (arrayIndex >= x.Length)
        {
            arrayIndex = 0;
        }

        x[arrayIndex] = Input.acceleration.x;

        // Clamping y so taht we don't go too far in the other direction when we are tilting backwards.
        y[arrayIndex] = (Input.acceleration.y > 0.5f ? 0.5f : Input.acceleration.y);

        arrayIndex++;

        // An average x reading of 0.5 moves the object 9 units left of neutral; until ten samples
        // are stored, the unfilled zero slots pull the average toward zero.
        Adjustment.x = (-GetAverage(x) * maximumOffset);
        Adjustment.y = (-GetAverage(y) * maximumOffset);

        transform.position = NeutralPosition + Adjustment;

        if (clippedSprite != null)
        {
            // A negative Adjustment.y, in tile-sized units, raises the clipped height above 0.49,
            // and a positive one lowers it.
            clippedSprite.ClipRect = new Rect(0.0f, 0.0f, 1.0f, 0.49f - (Adjustment.y / Utils.GroundTileSize));
        }
    }

    private float GetAverage(float[] array)
    {
        float total = 0.0f;

        for (int i = 0; i < array.Length; i++)
        {
            total += array[i];
        }

        return (total / arrayLength);
    }
}

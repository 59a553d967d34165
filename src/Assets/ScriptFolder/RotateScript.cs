using UnityEngine;
using Dig;
using Dig.Common;

public class RotateScript : MonoBehaviour
{

    public float RotateSpeed = 10.0f;
    public bool RotateClockwise = true;

	// Use this for initialization
	void Start ()
    {
        if (RotateClockwise)
        {
            // Positive z rotation turns counter-clockwise. The sign is set only here, so later
            // changes to RotateClockwise have no effect.
            RotateSpeed *= -1;
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (Utils.gameState.Paused)
        {
            return;
        }

        transform.Rotate(0, 0, (Time.deltaTime * RotateSpeed));
	}
}

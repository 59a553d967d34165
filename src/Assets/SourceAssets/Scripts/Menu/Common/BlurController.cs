/*
 * Animates the image-effect blur size between 3 and BlurSize over one second of frames. ShowBlur
 * and HideBlur either set the start and end sizes and begin the animation, or jump straight to the
 * final size. Update advances a counter by the frame time and stops once it reaches 1. SetEnabled
 * turns the effect on or off and moves the parent object.
 */
using UnityEngine;
using I2.Loc;
using Dig.Common;

namespace Dig
{
	public class BlurController : MonoBehaviour {
	
		public UnityStandardAssets.ImageEffects.BlurOptimized Blur;
	    public float BlurSize;

	    public GameObject ParentGameObject;
	    private float ParentGameObjectY;

	    private bool animating;
	    
	    private float effectCounter;
	    
	    private float startSize;
	    private float endSize;

	    void Awake ()
		{
	        // The parent's Y at Awake is the base that SetEnabled offsets from.
	        ParentGameObjectY = ParentGameObject.transform.position.y;
	    }
	    
		void Start () {
		}
	
		void Update()
		{
	        if (animating)
	        {
	            effectCounter += Time.deltaTime;
	            // On the last frame the counter can pass 1 (for example, 1.02), and that value is
	            // passed to Mathfx.Lerp as is.
	            Blur.blurSize = Mathfx.Lerp(startSize, endSize, effectCounter);

	            if (effectCounter >= 1f)
	            {
	                animating = false;
	            }
	        }
		}
	    
	    public void ShowBlur(bool animate)
	    {
	        if (animate)
	        {
	            // 3 is the resting size that every hide returns to and every animated show starts
	            // from.
	            startSize = 3f;
	            endSize = BlurSize;
	            effectCounter = 0f;
	            animating = true;
	        }
	        else
	        {
	            animating = false;
	            Blur.blurSize = BlurSize;
	        }
	    }

	    public void HideBlur(bool animate)
	    {
	        if (animate)
	        {
	            startSize = BlurSize;
	            endSize = 3f;
	            effectCounter = 0f;
	            animating = true;
	        }
	        else
	        {
	            animating = false;
	            Blur.blurSize = 3f;
	        }
	    }

	    void SetEnabled (bool enable)
	    {
	        // Enabling lowers the parent by 1 unit from its Awake height, and disabling puts it
	        // back at that height.
	        ParentGameObject.transform.position = new Vector3(ParentGameObject.transform.position.x, ParentGameObjectY + (enable ? -1f : 0f), ParentGameObject.transform.position.z);
		    Blur.enabled = enable;
	    }
	}
}

// Stand-in for Unity Standard Assets' BlurOptimized image effect: the blur size as plain state; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public float blurSize = 3f;
	}
}

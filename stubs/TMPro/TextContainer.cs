// Stand-in for TextMeshPro's legacy TextContainer component: the size of a label's text box.
using UnityEngine;

namespace TMPro
{
	public class TextContainer : MonoBehaviour
	{
		[SerializeField]
		private Vector2 sizeValue;

		public Vector2 size
		{
			get { return sizeValue; }
			set { sizeValue = value; }
		}
	}
}

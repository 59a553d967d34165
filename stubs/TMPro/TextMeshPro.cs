// Stand-in for TextMeshPro's TextMeshPro component: a label's text and colour, with bounds measured from its lines.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
	public class TextMeshPro : MonoBehaviour
	{
		[SerializeField]
		private string textValue = "";
		[SerializeField]
		private Color colorValue = Color.white;
		[SerializeField]
		private float fontSizeValue = 36f;

		public string text
		{
			get { return textValue; }
			set { textValue = value; }
		}

		public Color color
		{
			get { return colorValue; }
			set { colorValue = value; }
		}

		// Centred on the object: a character is half the font size wide, a line 1.2 font sizes high; rich-text tags take no room.
		public Bounds bounds
		{
			get
			{
				string plain = Regex.Replace(textValue, "<[^>]*>", string.Empty);
				string[] lines = plain.Length == 0 ? new string[0] : plain.Split('\n');
				int longest = 0;
				foreach (string line in lines)
				{
					if (line.Length > longest)
					{
						longest = line.Length;
					}
				}
				return new Bounds(Vector3.zero, new Vector3(longest * fontSizeValue * 0.5f, lines.Length * fontSizeValue * 1.2f, 0f));
			}
		}
	}
}

/*
 * Pairs a resource value label with its icon and shifts both sideways depending on whether the
 * resource is a diamond.
 */
using UnityEngine;
using TMPro;

namespace Dig
{
	public class HelpCardResourceValue : MonoBehaviour {
		public TextMeshPro Value;
		public tk2dSprite Icon;
		
		/// <summary>
		/// Only x changes and y and z are kept; the diamond layout puts the icon at -80 instead of
		/// -77 and the value at -62 instead of -55.
		/// </summary>
		public void PositionLabel(bool forDiamond)
		{
			if (forDiamond)
			{
				Icon.transform.localPosition = new Vector3(-80, Icon.transform.localPosition.y, Icon.transform.localPosition.z);
				Value.transform.localPosition = new Vector3(-62f, Value.transform.localPosition.y, Value.transform.localPosition.z);
			}
			else
			{
				Icon.transform.localPosition = new Vector3(-77, Icon.transform.localPosition.y, Icon.transform.localPosition.z);
				Value.transform.localPosition = new Vector3(-55f, Value.transform.localPosition.y, Value.transform.localPosition.z);
			}
		}
	}
}

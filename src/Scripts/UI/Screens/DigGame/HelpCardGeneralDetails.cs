/*
 * Holds the single localized description field of a general help card.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

namespace Dig
{
	public class HelpCardGeneralDetails : MonoBehaviour {
		public Localize Description;
	}
}

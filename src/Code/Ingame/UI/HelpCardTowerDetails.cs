/*
 * Exposes a localized description and three text fields each for damage, range, fire rate and
 * cost.
 */
using UnityEngine;
using TMPro;

namespace Dig
{
	public class HelpCardTowerDetails : MonoBehaviour
	{
		public I2.Loc.Localize Description;
		public TextMeshPro Damage1,Damage2,Damage3,Range1,Range2,Range3,FireRate1,FireRate2,FireRate3,Cost1,Cost2,Cost3;
	}
}

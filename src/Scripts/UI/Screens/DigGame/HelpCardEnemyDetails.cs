/*
 * Holds the inspector-set fields of an enemy help card: localized description and speed, plain
 * health, gold and strength text.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

namespace Dig
{
	public class HelpCardEnemyDetails : MonoBehaviour {
		public Localize Description;
		public TextMeshPro Health;
		public TextMeshPro Gold;
		public Localize Speed;
		public TextMeshPro Strength;
	}
}

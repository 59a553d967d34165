/*
 * Forwards this collider's trigger contacts to the owning missile.
 */
using UnityEngine;

namespace Dig
{
	public class MissileTriggerScript : MonoBehaviour 
	{
		public MissileScript Missile;

		void OnTriggerEnter2D(Collider2D other)
		{
			Missile.HandleOnTriggerEnter2D(other);
		}
	}
}

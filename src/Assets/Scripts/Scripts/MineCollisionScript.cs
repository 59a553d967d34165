/*
 * Forwards trigger contacts from a rotatable child collider to its mine, and lets the mine aim and
 * offset that collider.
 */
using UnityEngine;

namespace Dig
{
	public class MineCollisionScript : MonoBehaviour 
	{
		public BoxCollider2D TriggerCollider;
		public MineScript MineScript;

		public void SetColliderAngle(float angle)
		{
			transform.localEulerAngles = new Vector3(0,0,angle);

		}

		public void SetColliderCenterPoint(float x, float y)
		{
			TriggerCollider.offset = new Vector2(x, y);
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			// Only enemies set off a mine, and only while it is still in an armed state.
			if (MineScript.IsActive() && other.gameObject.tag == "Enemy")
			{
				MineScript.TriggerTrap();
			}
		}
	}
}

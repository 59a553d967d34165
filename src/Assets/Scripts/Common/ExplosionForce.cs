/*
 * Holds an explosion's origin, force and radius as public fields for code that applies the push.
 */
using UnityEngine;

namespace Dig.Common
{
	public class ExplosionForce
    {
		public Vector2 Origin = Vector2.zero;
		public float Force;
        public float Radius;
        public ExplosionForce(Vector2 origin, float force, float radius)
        {
            Origin = origin;
            Force = force;
            Radius = radius;
        }
    }
}

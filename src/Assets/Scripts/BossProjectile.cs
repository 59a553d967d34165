/*
 * Flies a boss projectile onto a target tile from a point 650 units above it and 650 to one side,
 * then asks the Game to destroy the tower there. Activate must run first to set the target,
 * endpoints and callback. Update then lerps the position with a counter scaled by the game's speed
 * modifier, so the flight lasts one second at modifier 1.
 */
using UnityEngine;
using Dig.Common;


namespace Dig
{
    public class BossProjectile : MonoBehaviour {
        public tk2dSprite ProjectileSprite;
        public ParticleSystem Effect1;
        public ParticleSystem Effect2;

        private GroundTileScript Target;
        private Vector3 StartLocation;
        private Vector3 EndLocation;
        private bool LeavePowerOrb;

        private float counter = 0;

        private Game Callback;

        void Start() {

        }

        void Update() {

            counter += Time.deltaTime * Utils.gameState.SpeedModifier;

            if (counter < 1) {
                transform.localPosition = Vector3.Lerp(StartLocation, EndLocation, counter);
            } else {
                this.transform.localPosition = EndLocation;
                Callback.DestoryTower(Target, LeavePowerOrb);
                Effect1.Stop();
                Effect2.Stop();
                ProjectileSprite.color = new Color(1,1,1,0);

                // The sprite is made invisible and the particles are stopped, but the object
                // lingers half a second. Removing this component at once stops Update, so
                // DestoryTower is called only once.
                Destroy(this.gameObject, 0.5f);
                Destroy(this);
            }
        }

        public void Activate(GroundTileScript target, Transform parent, Game game, bool leavePowerOrb) {

            this.Target = target;
            this.LeavePowerOrb = leavePowerOrb;
            this.Callback = game;

            EndLocation = target.transform.localPosition;

            // Targets at x <= 0 are hit from the upper right; others are hit from the upper left,
            // with the sprite rotated 90 degrees.
            if (target.transform.localPosition.x <= 0) {
                StartLocation = target.transform.localPosition + new Vector3(650, 650, -1);
                ProjectileSprite.transform.localEulerAngles = Vector3.zero;
            } else {
                StartLocation = target.transform.localPosition + new Vector3(-650, 650, -1);
                ProjectileSprite.transform.localEulerAngles = new Vector3(0, 0, 90);
            }

            transform.parent = parent;
            transform.localPosition = StartLocation;

            ProjectileSprite.SetSprite(LeavePowerOrb ? "Effects_Boss_Destroyer_Powerorb" : "Effects_Boss_Destroyer_Projectile");

            counter = 0.0f;

            gameObject.SetActive(true);

        }
    }

}

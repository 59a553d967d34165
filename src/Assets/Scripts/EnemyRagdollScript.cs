/*
 * Handles a dead enemy's physics body. FixedUpdate waits 3 seconds, then checks once a second.
 * Off-screen bodies are destroyed, and bodies still moving are kept. A resting body that meets a
 * delete condition on two checks in a row is frozen: its rigidbody, one of its two colliders
 * chosen at random, and this script are removed, leaving the sprite in place. ApplyExplosiveForce
 * pushes the body away from an explosion origin.
 */
using UnityEngine;
using Dig;
using Dig.Common;

namespace Dig{
	public class EnemyRagdollScript : MonoBehaviour {
		public Rigidbody2D PhysicsBody;
		[SerializeField] 
		private tk2dSprite RagdollSprite;
		[SerializeField] 
		private BoxCollider2D Collider1;
		[SerializeField] 
		private BoxCollider2D Collider2;
		private bool destroyNextCheck = false;
		/// <summary>
		/// The first check comes 3 seconds after start, and later ones every second.
		/// </summary>
		private float activeCheckCounter = 3f;
		private Vector3 lastPosition = Vector3.zero;
		
		void Start (){
			lastPosition = this.transform.localPosition;
			activeCheckCounter = 3f;
		}
		
		void Update (){}
		
		void FixedUpdate(){
			activeCheckCounter -= Time.fixedDeltaTime;
			if (activeCheckCounter <= 0){
				activeCheckCounter = 1f;
				CheckIfStillActive();
			}
		}
		
		private void CheckIfStillActive(){			
			//delete b/c off screen
			if (this.transform.position.x > 500f || this.transform.position.x < -500f || this.transform.position.y < -5000f){
				GameObject.Destroy(this.gameObject);
			}
			//keep while still moving
			else if (lastPosition != this.transform.localPosition && Vector3.Distance(lastPosition, this.transform.localPosition) > 0.05f){
				lastPosition = this.transform.localPosition;
			}
			//delete conditions
			else if (Utils.gameState.BossTileDug || (Utils.gameState.Path.Count > 0 && this.transform.position.y > Utils.gameState.Path[Utils.gameState.Path.Count-1].transform.position.y+50)){	
				// Freezing needs two qualifying checks in a row; a check that reaches the final
				// else clears the flag.
				if(destroyNextCheck){
					PhysicsBody.isKinematic = true;
					GameObject.Destroy(PhysicsBody);
					
					
					if (Utils.gameState.random.NextDouble() < 0.5){
						GameObject.Destroy(Collider1);	
					}else{
						GameObject.Destroy(Collider2);						
					}
					// Removes only this component; the GameObject and its sprite stay in the
					// scene.
					GameObject.Destroy(this);
				}else{
					destroyNextCheck = true;
				}
			}else{
				destroyNextCheck = false;
			}
		}	
		
		/// <summary>
		/// Affects only bodies within Radius. Direction is the unit vector from origin to body,
		/// plus up to about ±0.05 random jitter per axis. Magnitude is 4000 + Force*100*(share of
		/// radius left). For example, with Force 10 a body at the origin gets 5000, and one at the
		/// edge gets 4000.
		/// </summary>
		public void ApplyExplosiveForce(ExplosionForce explosionFoce){
			if (Vector2.Distance(new Vector2(this.transform.position.x, this.transform.position.y), explosionFoce.Origin) <= explosionFoce.Radius){
				PhysicsBody.AddForce((new Vector2(-(explosionFoce.Origin.x - this.transform.position.x), -(explosionFoce.Origin.y - this.transform.position.y)).normalized + new Vector2(Utils.gameState.random.Next(-50,50)/1000f,Utils.gameState.random.Next(-50,50)/1000f)) * (4000 + (explosionFoce.Force * 100 * ((explosionFoce.Radius-Vector2.Distance(new Vector2(this.transform.position.x, this.transform.position.y), explosionFoce.Origin))/explosionFoce.Radius))));
			}
		}
		
		public void SetSpriteName(string spriteName){
			RagdollSprite.SetSprite(spriteName);	
		}
	}
}

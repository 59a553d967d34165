/*
 * Animates two armour halves flying off a destroyed boss. As a counter runs from 0 to 1, the
 * halves spread from x = ±6 to ±15, tilt up to 30 degrees in mirrored directions and fade from
 * opaque to clear. The object then destroys itself. SetArmourSprites chooses both sprites by level
 * number.
 */
using UnityEngine;
using Dig;
using Dig.Common;

namespace Dig{
	public class EnemyArmourDropScript : MonoBehaviour {
		[SerializeField]
		private tk2dSprite LeftArmour;
		[SerializeField]
		private tk2dSprite RightArmour;
		private float animationCounter = 0;
		private Vector3 armourPosition = new Vector3(6, 0, 0);
		private Vector3 armourRotation = new Vector3(0, 0, 0);
		/// <summary>
		/// The RGB tint stays black; only alpha is animated.
		/// </summary>
		private Color armourColor = Color.black;		
		
		void Start (){
			LeftArmour.transform.localPosition = -armourPosition;
			RightArmour.transform.localPosition = armourPosition;
		}
		
		void Update (){
			// While paused the counter is frozen, so the animation holds its pose.
			if (Utils.gameState.Paused){ return; }
			
				// The 0.5 factor means the animation lasts about 2 seconds at SpeedModifier 1.
				animationCounter += Time.deltaTime * Utils.gameState.SpeedModifier * 0.5f;
			if (animationCounter <= 1.0f){
				
				armourPosition.x = Mathfx.Sinerp(6, 15, animationCounter);
				LeftArmour.transform.localPosition = -armourPosition;
				RightArmour.transform.localPosition = armourPosition;
				
				armourRotation.z = Mathfx.Sinerp(0, -30, animationCounter);
				// Negated so the two halves rotate as mirror images.
				LeftArmour.transform.localEulerAngles = -armourRotation;
				RightArmour.transform.localEulerAngles = armourRotation;
				
				armourColor.a = Mathfx.Sinerp(1, 0, animationCounter);
				LeftArmour.color = armourColor;
				RightArmour.color = armourColor;
			}else{
				GameObject.Destroy(gameObject);
			}
		}
		
		public void SetArmourSprites(int destoryerLevel){
			LeftArmour.SetSprite("Enemies_Boss-Destroyer-" + destoryerLevel.ToString() + "-Armour_A");
			RightArmour.SetSprite("Enemies_Boss-Destroyer-" + destoryerLevel.ToString() + "-Armour_B");			
		}
	}
}

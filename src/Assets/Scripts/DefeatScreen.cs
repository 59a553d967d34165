/*
 * Runs the defeat popup, which Start hides. Show opens it and plays the diamond count animation if
 * any diamonds were mined. It then records the defeat for the level with its relic counts, shows
 * the defeat tip and saves.
 */
using UnityEngine;
using Dig;
using Dig.Common;

namespace Dig{
	public class DefeatScreen : MonoBehaviour {
		
		public PopupDialog PopupScript;	
		public GameOverTip GameOverTip;
		public GameOverDiamonds GameOverDiamonds;
		
		void Awake(){}

		void Start () {
			Hide(false);			
		}
		
		void Update (){}
		
		public void Show(bool animate){
			PopupScript.Show(animate);	
			// With zero diamonds mined, no counting animation runs.
			if (Utils.gameState.DiamondsMined > 0){
				StartCoroutine(GameOverDiamonds.PlayDiamondAnimation(1.25f, Utils.gameState.DiamondsMined));			
			}
			Utils.playerSave.SaveNormalModeDefeat(Utils.gameState.LevelDefinition.LevelNumber, Utils.gameState.RelicsCollected, Utils.gameState.RelicCount);
			GameOverTip.ShowTip((int)GameOverTip.TipTypes.Defeat, true);
			// Saves after the defeat record so it is stored.
			Utils.Save();
		}
		
		public void Hide(bool animate){
			PopupScript.Hide(animate);
		}
		
		public bool IsActive(){
			return PopupScript.IsActive();
		}
	}
}

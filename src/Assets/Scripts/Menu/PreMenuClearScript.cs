/*
 * On awake, clears shared game state, unloads unused assets, then additively loads MenuScene.
 */
using UnityEngine;

namespace Dig{
	public class PreMenuClearScript : MonoBehaviour {
		
		void Awake() {
			Common.Utils.gameState = null;
			Resources.UnloadUnusedAssets();

			Application.LoadLevelAdditive("MenuScene");
		}
		
		void Start () {}
		
		void Update () {}
	}
}

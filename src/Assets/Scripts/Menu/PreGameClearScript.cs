/*
 * On awake, clears shared game state, unloads unused assets, then additively loads GameScene.
 */
using UnityEngine;

namespace Dig{
	public class PreGameClearScript : MonoBehaviour {
		
		void Awake() {
			Common.Utils.gameState = null;
			Resources.UnloadUnusedAssets();

			Application.LoadLevelAdditive("GameScene");
		}
		
		void Start () {}
		
		void Update () {}
	}
}

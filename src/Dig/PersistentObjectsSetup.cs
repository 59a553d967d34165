/*
 * Creates one shared set of persistent objects on the first load and keeps it across scene loads.
 * Each scene's instance then attaches that set to its own camera. Awake instantiates the prefab
 * only while Utils.persistentObjectsParent is null, caches its child components in Utils and keeps
 * it alive. Start then moves the loading, help, achievements and shop screens under this scene's
 * placeholders, so it relies on Awake having filled those Utils fields.
 */
using UnityEngine;
using Dig.Common;

namespace Dig
{
	public class PersistentObjectsSetup : MonoBehaviour
	{
		public Camera MainCamera;
		
		public GameObject Prefab_PersistentObjects;
		
		public Transform Placeholder_LoadingScreen;
		public Transform Placeholder_AchievementsScreen;
		public Transform Placeholder_ShopScreen;
		public Transform Placeholder_HelpScreen;


		void Awake ()
		{	
			// Later scenes find the static field already set and reuse the existing objects rather
			// than creating duplicates.
			if (Utils.persistentObjectsParent == null) {
				Utils.persistentObjectsParent = GameObject.Instantiate(Prefab_PersistentObjects);
				
				Utils.gameAudioManager = Utils.persistentObjectsParent.GetComponentInChildren<GameAudioManager>();
				
				Utils.socialUtils = Utils.persistentObjectsParent.GetComponentInChildren<SocialUtils>();
				
				Utils.adDefault = Utils.persistentObjectsParent.GetComponentInChildren<AdDefault>();
				
				Utils.helpScreen = Utils.persistentObjectsParent.GetComponentInChildren<HelpMenu>();
				Utils.achievementsScreen = Utils.persistentObjectsParent.GetComponentInChildren<AchievementsScreen>();
				Utils.shopScreen = Utils.persistentObjectsParent.GetComponentInChildren<ShopScreen>();
				Utils.loadingScreen = Utils.persistentObjectsParent.GetComponentInChildren<LoadingScreen>();
				
				DontDestroyOnLoad(Utils.persistentObjectsParent);
			}
			
			// Runs on every scene load, since each scene brings its own camera; the set sits 2
			// units in front of it.
			Utils.persistentObjectsParent.transform.parent = MainCamera.transform;
			Utils.persistentObjectsParent.transform.localPosition = new Vector3(0, 0, 2);

			Utils.adDefault.SetCamera(MainCamera);

			Utils.mainCamera = MainCamera;
		
			//TEST
			if (Utils.TestMode && Utils.TestMode_HideAd) {
				Utils.SetShowAds(false);
				Utils.adDefault.Hide(false);
			}
		}
		
		void Start ()
		{
			// Runs in Start, after all Awake calls have set Utils references such as mainCamera.
			Utils.SetPersistentObjectsButtonCamera(MainCamera);
		
			Utils.loadingScreen.transform.parent = Placeholder_LoadingScreen;
			Utils.loadingScreen.transform.localPosition = Vector3.zero;
			
			Utils.helpScreen.transform.parent = Placeholder_HelpScreen;
			Utils.helpScreen.transform.localPosition = Vector3.zero;
			// Help, achievements and shop screens start hidden; the loading screen is only
			// re-parented.
			Utils.helpScreen.Hide(false);
			
			Utils.achievementsScreen.transform.parent = Placeholder_AchievementsScreen;
			Utils.achievementsScreen.transform.localPosition = Vector3.zero;
			Utils.achievementsScreen.Hide(false);
			
			Utils.shopScreen.transform.parent = Placeholder_ShopScreen;
			Utils.shopScreen.transform.localPosition = Vector3.zero;
			Utils.shopScreen.Hide(false);
		}
		
		// Update is called once per frame
		void Update ()
		{
			
		}
	}
}

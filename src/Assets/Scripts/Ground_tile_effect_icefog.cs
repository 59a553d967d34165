/*
 * Keeps a permanent slowing aura. When its object is first enabled, Start builds zero-damage
 * ProjectileData with a strong slow, and every half second of speed-scaled time each enemy tracked
 * by the trigger callbacks is hit with it.
 */
using UnityEngine;
using System.Collections.Generic;
using Dig.Common;
namespace Dig{
public class GroundTileEffectScript_IceFog : MonoBehaviour {


	[SerializeField] 
	private CircleCollider2D triggerCollider;
	
	private float effectTime = 0.5f;
	private float effectCounter;
	private List<EnemyScript> EnemiesInRange = new List<EnemyScript>();
	private ProjectileData projectileData;

    // Use this for initialization
    void Awake ()
	{
		// The object starts hidden, and Unity defers Start until the object is first activated, so
		// enemies are ignored until then because projectileData is still null.
		Deactivate();
	
	}

    void Start()
    {
        // The counter starts full so the first slow is applied on the first unpaused Update.
        effectCounter = effectTime;

        projectileData = new ProjectileData();
        projectileData.Setup(0, Common.Utils.ProjectileType.None);
        projectileData.SetSlowDownStrong(0.65f, 0.55f);
    }

    // Update is called once per frame
    void Update ()
	{
        if (Common.Utils.gameState.Paused) return;

        SlowEnemies();
    }

	private void SlowEnemies(){
		effectCounter += Time.deltaTime * Common.Utils.gameState.SpeedModifier;
		
		if(effectCounter >= effectTime){
			// The loop runs in reverse so that removing null or inactive enemies keeps the indices
			// valid. Subtracting effectTime below carries any leftover time into the next
			// interval.
			for(int t = EnemiesInRange.Count - 1; t >= 0; t--){
				if(EnemiesInRange[t] != null && EnemiesInRange[t].IsActive())
					EnemiesInRange[t].Hit(projectileData);
				else
					EnemiesInRange.RemoveAt(t);
			}
			effectCounter -= effectTime;
		}
	}


	public void Deactivate(){
		EnemiesInRange.Clear();
		gameObject.SetActive(false);
	}
	
	public bool IsActive(){
		return gameObject.activeSelf;
	}
	
	void OnTriggerEnter2D(Collider2D other){
        if (other != null)
		{
			if(other.gameObject.tag == "Enemy" && projectileData != null)
            {
                EnemyScript enemy = other.gameObject.GetComponent<EnemyScript>();
				
				if(enemy.IsActive() && !EnemiesInRange.Contains(enemy))
                {
                    EnemiesInRange.Add(enemy);

                    if (projectileData != null && projectileData.StickyDuration > 0)
                    {
                        enemy.Hit(projectileData);
                    }
                }
            }

        }
	    
	}
	
	void OnTriggerExit2D(Collider2D other){
	    if(IsActive())
		{
			if(other.gameObject.tag == "Enemy")
			{
                EnemyScript enemy = other.gameObject.GetComponent<EnemyScript>();
                EnemiesInRange.Remove(enemy);
            }
		}
	}
}
}

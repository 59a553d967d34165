/*
 * Runs a pooled ground area that hits the enemies standing in it at fixed intervals, set up as
 * either a fire bomb burn or a sticky trap. Each of the two Activate methods fills every timer and
 * the ProjectileData before it enables the object. The trigger callbacks keep EnemiesInRange
 * current. Update then moves through three phases in order: a hold phase and a sprite fade phase,
 * which both call BurnEnemies, and then a short linger that ends in Deactivate. Call an Activate
 * method each time the object is reused, because Deactivate clears only the enemy list.
 */
using UnityEngine;
using System.Collections.Generic;
using Dig.Common;
namespace Dig{
public class GroundTileEffectScript : MonoBehaviour
{

    public CircleCollider2D triggerCollider;
    public ParticleSystem BurnEffect;
    public ParticleSystem StickyEffect;
    public tk2dSprite EffectSprite;

    /// <summary>
    /// Phase timers: fadeWaitCounter counts the hold phase down, fadeCounter counts up to fadeTime
    /// during the fade, and fadeAwayCounter counts the final linger down.
    /// </summary>
    private float fadeCounter;
    private float fadeTime;
    private float fadeWaitCounter;
    private float effectCounter;
    /// <summary>
    /// Hits left to deal; once this reaches zero, BurnEnemies stops hitting even though the phases
    /// keep running.
    /// </summary>
    private int effectTickCounter;
    private float radius = 50;
    private float scale = 0.5f;
    private Color fadeColour = Color.white;
    private float fadeAwayCounter = 1.0f;
    private float effectTime = 0.4f;
    private List<EnemyScript> EnemiesInRange = new List<EnemyScript>();
    private ProjectileData projectileData;

    // Use this for initialization
    void Awake()
    {

        Deactivate();

    }

    void Start()
    {

    }

    void Update()
    {
        if (Common.Utils.gameState.Paused) return;


        if (fadeWaitCounter > 0)
        {
            // Hold time is scaled by the game speed, so a faster game shortens the effect.
            fadeWaitCounter -= Time.deltaTime * Common.Utils.gameState.SpeedModifier;

            BurnEnemies();

            if (fadeWaitCounter <= 0)
            {
                
                // The particles stop when the hold ends, but the sprite stays fully visible until
                // the fade phase lowers its alpha.
                BurnEffect.Stop();
                StickyEffect.Stop();
            }
        }

        else if (fadeCounter < fadeTime)
        {
            BurnEnemies();

            fadeCounter += Time.deltaTime * Common.Utils.gameState.SpeedModifier;

            if (fadeCounter >= fadeTime)
            {
                fadeColour.a = 0;
                EffectSprite.color = fadeColour;
            }
            else
            {

                // Eased alpha from 1 down to 0 across the fade, driven by the fraction of fadeTime
                // that has passed.
                fadeColour.a = Mathfx.Coserp(1, 0, fadeCounter / fadeTime);
                EffectSprite.color = fadeColour;



            }


        }

        else if (fadeAwayCounter > 0)
        {
            // The linger uses unscaled deltaTime, so it lasts 3 seconds whatever SpeedModifier is.
            fadeAwayCounter -= Time.deltaTime;

            if (fadeAwayCounter <= 0)
            {
                Deactivate();
            }
        }
    }

    private void BurnEnemies()
    {
        // Each call deals at most one tick. Subtracting effectTime instead of zeroing the counter
        // carries the leftover time, so a long frame delays a tick rather than dropping it.
        effectCounter += Time.deltaTime * Common.Utils.gameState.SpeedModifier;

        if (effectCounter >= effectTime && effectTickCounter > 0)
        {
            // The loop walks backwards so that RemoveAt on null or inactive enemies does not shift
            // entries not yet visited.
            for (int t = EnemiesInRange.Count - 1; t >= 0; t--)
            {
                if (EnemiesInRange[t] != null && EnemiesInRange[t].IsActive())
                {
                    EnemiesInRange[t].Hit(projectileData);
                }
                else
                {
                    EnemiesInRange.RemoveAt(t);
                }
            }
            effectCounter -= effectTime;
            effectTickCounter--;
        }
    }

    public void ActivateAsSplashTowerBurn(double damage, Vector3 position, TowerScript sourceTower, bool goldSupport)
    {
        if (Common.Utils.playerSave.HasAdvancedUpgrade(Common.Utils.TowerType.FireBomb))
        {
            fadeTime = 1.0f;
            fadeWaitCounter = 2.6f;
            effectTickCounter = 9;
            // The total damage is split across the ticks; for example, 90 damage with the upgrade
            // gives 9 hits of 10.
            damage /= effectTickCounter;
        }
        else
        {
            fadeTime = 1.0f;
            fadeWaitCounter = 2.2f;
            effectTickCounter = 8;
            damage /= effectTickCounter;
        }

        radius = 50;
        scale = 1.0f;

        fadeCounter = 0;
        fadeAwayCounter = 3.0f;

        effectTime = 0.4f;
        fadeColour = Color.white;
        // Starting the counter at effectTime makes the first tick land on the first unpaused
        // Update after activation.
        effectCounter = effectTime;

        EffectSprite.color = fadeColour;

        projectileData = new ProjectileData();
        projectileData.Setup(damage, Common.Utils.ProjectileType.FireBomb, sourceTower, goldSupport);


        triggerCollider.radius = radius;
        EffectSprite.scale = new Vector3(scale, scale, 1);
        // Places the effect by local position and keeps its current z; the sticky setup uses world
        // position instead.
        gameObject.transform.localPosition = new Vector3(position.x, position.y, gameObject.transform.localPosition.z);

        EffectSprite.SetSprite("Effects_Fire_Firebomb_AOE");

        gameObject.SetActive(true);
        BurnEffect.gameObject.SetActive(true);
        BurnEffect.Play();

        // Only one particle system runs per mode, so the other is hidden in case this pooled
        // object last ran in the other mode.
        StickyEffect.gameObject.SetActive(false);
        StickyEffect.Stop();
    }


    public void ActivateAsSticky(Vector3 position)
    {

        if (Common.Utils.playerSave.StickyTrapUpgrade)
        {
            radius = 75;
            scale = 1.0f;
            fadeWaitCounter = 42f;
            fadeTime = 3.0f;
            effectTickCounter = 88;

        }
        else
        {
            radius = 58;
            scale = 0.77f;
            fadeWaitCounter = 32f;
            fadeTime = 3.0f;
            effectTickCounter = 68;
        }
        fadeCounter = 0;
        fadeAwayCounter = 3.0f;

        effectTime = 0.5f;
        fadeColour = Color.white;
        effectCounter = effectTime;

        EffectSprite.color = fadeColour;

        projectileData = new ProjectileData();
        projectileData.Setup(0, Common.Utils.ProjectileType.None);
        // A positive sticky duration makes OnTriggerEnter2D hit each enemy as it enters, on top of
        // the timed ticks.
        projectileData.StickyDuration = 0.55;

        triggerCollider.radius = radius;
        EffectSprite.scale = new Vector3(scale, scale, 1);
        gameObject.transform.position = new Vector3(position.x, position.y, gameObject.transform.position.z);

        EffectSprite.SetSprite("Effects_Trap_Sticky_AOE");

        gameObject.SetActive(true);
        StickyEffect.gameObject.SetActive(true);
        StickyEffect.Play();

        BurnEffect.gameObject.SetActive(false);
        BurnEffect.Stop();

    }

    public void Deactivate()
    {
        // Empties the tracked enemies so a reused instance starts with no targets.
        EnemiesInRange.Clear();
        gameObject.SetActive(false);
    }

    public bool IsActive()
    {
        return gameObject.activeSelf;
    }

    void OnTriggerEnter2D(Collider2D other)
    {

        if (other != null)
        {
            // projectileData stays null until the first Activate call, so enemies are not tracked
            // before then.
            if (other.gameObject.tag == "Enemy" && projectileData != null)
            {
                EnemyScript enemy = other.gameObject.GetComponent<EnemyScript>();

                // The Contains check stops a repeated enter from adding an enemy twice or giving
                // it a second immediate hit.
                if (enemy.IsActive() && !EnemiesInRange.Contains(enemy))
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

    void OnTriggerExit2D(Collider2D other)
    {
        if (IsActive())
        {
            if (other.gameObject.tag == "Enemy")
            {
                EnemyScript enemy = other.gameObject.GetComponent<EnemyScript>();
                EnemiesInRange.Remove(enemy);
            }
        }
    }
}
}

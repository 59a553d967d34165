/*
 * Switches a menu castle between four looks by swapping the sprites of its wall, arch, gate and
 * ten towers, each look taken from the sprite collection of one reference sprite. When
 * AttachToUtilEvents is set, Awake subscribes to Utils.SelectedCastleChanged and Start draws the
 * currently selected castle without animation. Each later change redraws it with animation, which
 * also starts a particle system. SetupCastle first moves the tower layers vertically, then gives
 * each used tower a sprite, a parent layer and an x position, places and plays its flag, and hides
 * the towers that look leaves unused.
 */
using Dig.Common;
using UnityEngine;

public class MenuCastle : MonoBehaviour
{
   
    /// <summary>
    /// When false, the component neither subscribes nor draws itself in Start, so SetupCastle must
    /// be called from outside for anything to change.
    /// </summary>
    [SerializeField]
    private bool AttachToUtilEvents; //should this script attach itself to the Utils.SelectedCastleChanged event

    /// <summary>
    /// Only the Collection of each reference sprite is read. Castle1 serves the default case (id 0
    /// and any unmatched id), Castle2 id 1, Castle3 id 2 and Castle4 id 3.
    /// </summary>
    [SerializeField]
    private tk2dSprite ReferenceSprite_Castle1; //sprites to get tk2dSpriteCollectionData from to update our castle

    [SerializeField]
    private tk2dSprite ReferenceSprite_Castle2; //sprites to get tk2dSpriteCollectionData from to update our castle
    
    [SerializeField]
    private tk2dSprite ReferenceSprite_Castle3; //sprites to get tk2dSpriteCollectionData from to update our castle
    
    [SerializeField]
    private tk2dSprite ReferenceSprite_Castle4; //sprites to get tk2dSpriteCollectionData from to update our castle

    /// <summary>
    /// Show and Hide toggle this one object, so everything meant to appear with the castle has to
    /// sit beneath it.
    /// </summary>
    [SerializeField]
    private GameObject CastleParent; //parent of all castle objects - used for show hide

    [SerializeField]
    private tk2dSprite CastleWall; //wall below gate

    [SerializeField]
    private tk2dSprite CastleArch; //arch container

    [SerializeField]
    private tk2dSprite CastleGate; //gate under arch

    /// <summary>
    /// May be left null, since SetupCastle checks each system before playing it. Castle0_PS plays
    /// for the default look, Castle1_PS for id 1, and Castle2_PS for both id 2 and id 3.
    /// </summary>
    [SerializeField]
    private ParticleSystem Castle0_PS; //grind particles when we unlock a new castle - castle01

    [SerializeField]
    private ParticleSystem Castle1_PS; //grind particles when we unlock a new castle - castle02
    
    [SerializeField]
    private ParticleSystem Castle2_PS; //grind particles when we unlock a new castle - castle03

    /// <summary>
    /// Index 0 is never moved or used as a parent here. Indexes 1 to 4 are repositioned by
    /// SetupTowerLayerY and become tower parents, so the array needs at least five assigned
    /// entries.
    /// </summary>
    [SerializeField]
    private GameObject[] TowerLayers = new GameObject[5]; //layers the towers are parented to

    /// <summary>
    /// Towers and Flags are paired by index. The default look uses all ten slots, so every entry
    /// must be assigned or that case throws.
    /// </summary>
    [SerializeField]
    private tk2dSprite[] Towers = new tk2dSprite[10];

    [SerializeField]
    private tk2dSpriteAnimator[] Flags = new tk2dSpriteAnimator[10];


    void Awake()
    {
              
        if (AttachToUtilEvents)
        {
            // Subscribing here, before Start runs, means a selection change made during startup is
            // already caught and drawn with animation.
            Utils.SelectedCastleChanged += Utils_SelectedCastleChanged;

        }

    }

    void OnDestroy()
    {
        // Runs whether or not Awake subscribed. Removing a handler that was never added does
        // nothing, and Utils.SelectedCastleChanged is reached through the type, so skipping this
        // removal would leave a destroyed component in the event's list.
        Utils.SelectedCastleChanged -= Utils_SelectedCastleChanged;
    }

	// Use this for initialization
	void Start () 
    {
        if(AttachToUtilEvents)
        {
            // The first draw passes false so that no unlock particles play when the menu opens.
            SetupCastle(Utils.GetSelectedCastle(), false);
        }

	}


    /// <summary>
    /// Shows the castle and all castle content
    /// </summary>
    public void Show()
    {
        CastleParent.SetActive(true);
    }

    /// <summary>
    /// Hides the castle and all castle content
    /// </summary>
    public void Hide()
    {
        CastleParent.SetActive(false);
    }


    /// <summary>
    /// Sets the castle up based off the requested castle id
    /// </summary>
    /// <param name="castleID">castle id being used</param>
    /// <param name="animate">should the castle animate when updating</param>
    public void SetupCastle(int castleID, bool animate)
    {

        // Ids 1 to 3 have their own looks, while 0, negative and larger ids all fall through to
        // the default first-castle look.
        switch (castleID)
        {
            //castle 4
            case (3):
                {
                    // This look places towers on layers 1 and 2 only, so layers 3 and 4 are parked
                    // at y 0.
                    SetupTowerLayerY(230, 228, 0, 0);
                    
                    CastleWall.SetSprite(ReferenceSprite_Castle4.Collection, "Castle_04_Wall-01");
                    CastleArch.SetSprite(ReferenceSprite_Castle4.Collection, "Castle_04_Arch-01");
                    CastleGate.SetSprite(ReferenceSprite_Castle4.Collection, "Castle_04_Gate-01-Portcullis");

                    // Four identical towers go on layer 1 with flag A at y 245, then three on
                    // layer 2 with flag B higher at y 354.
                    SetupTower(ReferenceSprite_Castle4.Collection, Towers[0], TowerLayers[1].transform, "Castle_04_Tower-01", -153, Flags[0], "Castle_04_Flag_A", 32, 245);
                    SetupTower(ReferenceSprite_Castle4.Collection, Towers[1], TowerLayers[1].transform, "Castle_04_Tower-01", -48, Flags[1], "Castle_04_Flag_A", 32, 245);
                    SetupTower(ReferenceSprite_Castle4.Collection, Towers[2], TowerLayers[1].transform, "Castle_04_Tower-01", 50, Flags[2], "Castle_04_Flag_A", 32, 245);
                    SetupTower(ReferenceSprite_Castle4.Collection, Towers[3], TowerLayers[1].transform, "Castle_04_Tower-01", 154, Flags[3], "Castle_04_Flag_A", 32, 245);
                    SetupTower(ReferenceSprite_Castle4.Collection, Towers[4], TowerLayers[2].transform, "Castle_04_Tower-07", -100, Flags[4], "Castle_04_Flag_B", 32, 354);
                    SetupTower(ReferenceSprite_Castle4.Collection, Towers[5], TowerLayers[2].transform, "Castle_04_Tower-07", 0, Flags[5], "Castle_04_Flag_B", 32, 354);
                    SetupTower(ReferenceSprite_Castle4.Collection, Towers[6], TowerLayers[2].transform, "Castle_04_Tower-07", 100, Flags[6], "Castle_04_Flag_B", 32, 354);

                    // This look has seven towers, and slots 7 to 9 may still be visible from a
                    // previous look, so they are switched off. Their flags are not stopped here.
                    Towers[7].gameObject.SetActive(false);
                    Towers[8].gameObject.SetActive(false);
                    Towers[9].gameObject.SetActive(false);

                    // The fourth castle reuses the third castle's particle system.
                    if (animate && Castle2_PS != null)
                    {
                        Castle2_PS.gameObject.SetActive(true);
                        Castle2_PS.Play();
                    }
                }
                break;
            //castle 3
            case (2):
                {
                    // Three layers are used here: four towers on layer 1, two on layer 2 and one
                    // centred tower (x 0) on layer 3 at y 259.
                    SetupTowerLayerY(367, 278, 259, 0);
                    
                    CastleWall.SetSprite(ReferenceSprite_Castle3.Collection, "Castle_03_Wall-01");
                    CastleArch.SetSprite(ReferenceSprite_Castle3.Collection, "Castle_03_Arch-01");
                    CastleGate.SetSprite(ReferenceSprite_Castle3.Collection, "Castle_03_Gate-01-Portcullis");

                    SetupTower(ReferenceSprite_Castle3.Collection, Towers[0], TowerLayers[1].transform, "Castle_03_Tower-01", -169, Flags[0], "Castle_03_Flag_A", 33, 92);
                    SetupTower(ReferenceSprite_Castle3.Collection, Towers[1], TowerLayers[1].transform, "Castle_03_Tower-02", -56, Flags[1], "Castle_03_Flag_A", 33, 92);
                    SetupTower(ReferenceSprite_Castle3.Collection, Towers[2], TowerLayers[1].transform, "Castle_03_Tower-03", 56, Flags[2], "Castle_03_Flag_A", 33, 92);
                    SetupTower(ReferenceSprite_Castle3.Collection, Towers[3], TowerLayers[1].transform, "Castle_03_Tower-04", 169, Flags[3], "Castle_03_Flag_A", 33, 92);
                    SetupTower(ReferenceSprite_Castle3.Collection, Towers[4], TowerLayers[2].transform, "Castle_03_Tower-05", -99, Flags[4], "Castle_03_Flag_B", 33, 275);
                    SetupTower(ReferenceSprite_Castle3.Collection, Towers[5], TowerLayers[2].transform, "Castle_03_Tower-06", 99, Flags[5], "Castle_03_Flag_B", 33, 275);
                    SetupTower(ReferenceSprite_Castle3.Collection, Towers[6], TowerLayers[3].transform, "Castle_03_Tower-07", 0, Flags[6], "Castle_03_Flag_C", 33, 355);

                    Towers[7].gameObject.SetActive(false);
                    Towers[8].gameObject.SetActive(false);
                    Towers[9].gameObject.SetActive(false);

                    if (animate && Castle2_PS != null)
                    {
                        Castle2_PS.gameObject.SetActive(true);
                        Castle2_PS.Play();
                    }
                }
                break;
            //castle 2
            case (1):
                {
                    // Only layers 1 and 2 hold towers in this look, four on each.
                    SetupTowerLayerY(230, 263, 0, 0);
                    
                    CastleWall.SetSprite(ReferenceSprite_Castle2.Collection, "Castle_02_Wall-01");
                    CastleArch.SetSprite(ReferenceSprite_Castle2.Collection, "Castle_02_Arch-01");
                    CastleGate.SetSprite(ReferenceSprite_Castle2.Collection, "Castle_02_Gate-01-Closed");

                    // Flag heights differ per tower here: the outer towers on layer 1 use y 180
                    // and the inner ones y 160, while layer 2 uses 200 at the ends and 180 in the
                    // middle.
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[0], TowerLayers[1].transform, "Castle_02_Tower-01", -136, Flags[0], "Castle_02_Flag_A", 33, 180);
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[1], TowerLayers[1].transform, "Castle_02_Tower-02", -45, Flags[1], "Castle_02_Flag_A", 33, 160);
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[2], TowerLayers[1].transform, "Castle_02_Tower-03", 44, Flags[2], "Castle_02_Flag_A", 33, 160);
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[3], TowerLayers[1].transform, "Castle_02_Tower-04", 135, Flags[3], "Castle_02_Flag_A", 33, 180);
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[4], TowerLayers[2].transform, "Castle_02_Tower-05", -118, Flags[4], "Castle_02_Flag_B", 33, 200);
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[5], TowerLayers[2].transform, "Castle_02_Tower-06", -38, Flags[5], "Castle_02_Flag_B", 33, 180);
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[6], TowerLayers[2].transform, "Castle_02_Tower-07", 37, Flags[6], "Castle_02_Flag_B", 33, 180);
                    SetupTower(ReferenceSprite_Castle2.Collection, Towers[7], TowerLayers[2].transform, "Castle_02_Tower-08", 117, Flags[7], "Castle_02_Flag_B", 33, 200);

                   // With eight towers in use, only slots 8 and 9 are hidden.
                   Towers[8].gameObject.SetActive(false);
                   Towers[9].gameObject.SetActive(false);
                   
                   if (animate && Castle1_PS != null)
                   {
                       Castle1_PS.gameObject.SetActive(true);
                       Castle1_PS.Play();
                   }


                }
                break;
            default:
                    {
                        // This is the only look that uses all four layers and all ten slots, so
                        // nothing needs hiding. The layout is 4 towers on layer 1, 3 on layer 2, 2
                        // on layer 3 and 1 on layer 4. For example, tower 9 ends up on layer 4 at
                        // y 468 and local x 3.
                        SetupTowerLayerY(245, 301, 357, 468);

                      
                        
                        
                        CastleWall.SetSprite(ReferenceSprite_Castle1.Collection, "Castle_01_Wall-01");
                        CastleArch.SetSprite(ReferenceSprite_Castle1.Collection, "Castle_01_Arch-01");
                        CastleGate.SetSprite(ReferenceSprite_Castle1.Collection, "Castle_01_Gate-01-Closed");
                        
                        // Every tower in this look shares one flag clip and the same flag offset
                        // (30, 143).
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[0], TowerLayers[1].transform, "Castle_01_Tower-01", -157, Flags[0], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[1], TowerLayers[1].transform, "Castle_01_Tower-02", -51, Flags[1], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[2], TowerLayers[1].transform, "Castle_01_Tower-03", 56, Flags[2], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[3], TowerLayers[1].transform, "Castle_01_Tower-04", 163, Flags[3], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[4], TowerLayers[2].transform, "Castle_01_Tower-05", -102, Flags[4], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[5], TowerLayers[2].transform, "Castle_01_Tower-06", 3, Flags[5], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[6], TowerLayers[2].transform, "Castle_01_Tower-07", 110, Flags[6], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[7], TowerLayers[3].transform, "Castle_01_Tower-08", -48, Flags[7], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[8], TowerLayers[3].transform, "Castle_01_Tower-09", 57, Flags[8], "Castle_01_Flag", 30, 143);
                        SetupTower(ReferenceSprite_Castle1.Collection, Towers[9], TowerLayers[4].transform, "Castle_01_Tower-10", 3, Flags[9], "Castle_01_Flag", 30, 143);

                        if (animate && Castle0_PS != null)
                        {
                            Castle0_PS.gameObject.SetActive(true);
                            Castle0_PS.Play();
                        }

                    }
                break;
        }
        
    }

    /// <summary>
    /// Sets up a single tower for the castle
    /// </summary>
    /// <param name="collection">sprite collection to take the tower sprite from</param>
    /// <param name="tower">tower to update</param>
    /// <param name="parent">new parent of the tower</param>
    /// <param name="spriteName">sprite name in the collection to select</param>
    /// <param name="towerX">local x position of the tower</param>
    /// <param name="flag">flag tied to the tower</param>
    /// <param name="flagClip">animation clip to play on the flag</param>
    /// <param name="flagX">local x position of the flag</param>
    /// <param name="flagY">local y position of the flag</param>
    private void SetupTower(tk2dSpriteCollectionData collection, tk2dSprite tower, Transform parent, string spriteName, float towerX, tk2dSpriteAnimator flag, string flagClip, float flagX, float flagY)
    {
        // The sprite is looked up by name in the given collection, so the name must exist in that
        // reference sprite's collection.
        tower.SetSprite(collection, spriteName);
        // Unity keeps the world position when the parent changes, so the local position has to be
        // set after reparenting. Setting it before would measure it from the old layer.
        tower.transform.parent = parent;
        tower.transform.localPosition = new Vector3(towerX, 0, 0);
        // Reactivation is needed because an earlier look may have hidden this slot.
        tower.gameObject.SetActive(true);
        
        // Only x and y are replaced and z is kept, so the flag's depth stays as set in the scene.
        // The flag is not reparented, so these values are relative to its current parent.
        flag.transform.localPosition = new Vector3(flagX, flagY, flag.transform.localPosition.z);
        // The clip is chosen by name on the flag's animator, replacing whatever clip it was
        // playing.
        flag.Play(flagClip);

    }

    /// <summary>
    /// Sets the vertical position of all tower layers
    /// </summary>
    /// <param name="y1">vertical pos - layer 2</param>
    /// <param name="y2">vertical pos - layer 3</param>
    /// <param name="y3">vertical pos - layer 4</param>
    /// <param name="y4">vertical pos - layer 5</param>
    private void SetupTowerLayerY(float y1, float y2, float y3, float y4)
    {
        // Each layer keeps its x and z and only its y changes. y1 maps to index 1 and so on, and
        // index 0 is left alone.
        TowerLayers[1].transform.localPosition = new Vector3(TowerLayers[1].transform.localPosition.x, y1, TowerLayers[1].transform.localPosition.z);
        TowerLayers[2].transform.localPosition = new Vector3(TowerLayers[2].transform.localPosition.x, y2, TowerLayers[2].transform.localPosition.z);
        TowerLayers[3].transform.localPosition = new Vector3(TowerLayers[3].transform.localPosition.x, y3, TowerLayers[3].transform.localPosition.z);
        TowerLayers[4].transform.localPosition = new Vector3(TowerLayers[4].transform.localPosition.x, y4, TowerLayers[4].transform.localPosition.z);
    }

    /// <summary>
    /// Selected Castle has changed
    /// </summary>
    void Utils_SelectedCastleChanged(object sender, System.EventArgs e)
    {
        // The sender and args are ignored. The selection is re-read from Utils and drawn with
        // animation, so unlock particles play whenever the choice changes after startup.
        SetupCastle(Utils.GetSelectedCastle(), true);
    }
}

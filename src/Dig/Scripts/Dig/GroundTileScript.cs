/*
 * Manages one cell of the dig grid. It holds the cell's tile type, coordinates, dug state and
 * per-side tunnel and blocked flags, and turns them into layered tk2d sprites, sparkles,
 * animations, particle effects and physics walls. Setup places a tile and hides it. SetActive or
 * SetTileType then gives it a type from a short text code, and the tile becomes visible only when
 * DisplayTileType runs, which rebuilds every visual layer from the current fields. Most mutators
 * (SetDug, the four side setters, AddCrater, UsePowerOrb, ClearResourcesFromTile and others)
 * change fields and then call DisplayTileType, so the picture follows the state. Child sprites are
 * created lazily and then reused, and sprite choice also reads the shared gameState (relic count,
 * map and relic collection, spawn ground level, random).
 */
using UnityEngine;

using static Dig.Common.Utils;

namespace Dig
{
    public class GroundTileScript : MonoBehaviour
    {
        // Prefabs
        public GameObject Prefab_DirtSprite;
        /// <summary>
        /// Instantiated once per tile, the first time a crystal, gold or diamond tile is drawn, and
        /// parented to DirtTexture.
        /// </summary>
        public GameObject Prefab_Sparkle;

        // Tile sprite
        public tk2dSprite GroundSprite;

        // Tile Background Prefab
        public GameObject BackgroundPrefab;

        // Tunnel Ends Prefab
        public GameObject TunnelEndSpritePrefab;

        // Building or Resource Animation
        public GameObject DirtAnimationPrefab;
        /// <summary>
        /// Power orb particle prefab, placed in front of the orb animation; the two relic prefabs
        /// are placed behind relic textures, chosen by relic count and relic number.
        /// </summary>
        public GameObject Effect_PowerOrb;
        public GameObject Effect_Relic;
        public GameObject Effect_RelicSmall;

        // Any Building currently attached to the tile
        public MineScript CurrentMine;
        /// <summary>
        /// Set through SetCurrentTower and SetCurrentSupport, which first strip resources from the
        /// tile; ClearCurrentBuilding nulls all three references.
        /// </summary>
        public TowerScript CurrentTower;
        public SupportScript CurrentSupport;

        // Tile type
        public TileType TileType = TileType.None;

        // Coordinates
        public int X;
        /// <summary>
        /// X selects the 01/02 dirt and background variant (columns 1 and 3 use 02); Y selects the
        /// row parity letter and the ice suffixes.
        /// </summary>
        public int Y;

        // Is tile dug?
        public bool Dug = false;

        // Tunnel connection
        public bool DugNorth = false;
        /// <summary>
        /// Each open side picks the dug or tunnel sprite shape and, once a background exists, turns
        /// off that side's physics wall.
        /// </summary>
        public bool DugEast = false;
        public bool DugSouth = false;
        public bool DugWest = false;

        // Tunnel blocked connection
        public bool BlockedNorth = false;
        /// <summary>
        /// Written only by SetTileType for tunnel and relic codes, where a side is open only if its
        /// marker is present; any other code leaves the previous values in place.
        /// </summary>
        public bool BlockedEast = false;
        public bool BlockedSouth = false;
        public bool BlockedWest = false;

        // Relic Type
        public RelicType RelicType;
        /// <summary>
        /// Parsed as 1 to 4 from a relic code and combined with gameState.RelicCount to pick the
        /// relic sprite and its offset. It keeps its old value if the code carries no digit.
        /// </summary>
        public int RelicNumber;

        // Tile extra properties
        public bool hasSpecialPowerOrb = false;
        /// <summary>
        /// Set by AddCrater and AddSpecialPowerOrb. No method of this class resets it, so once set
        /// the scorch sprite is drawn on every redraw.
        /// </summary>
        public bool hasCrater = false;

        // Child tiles
        private tk2dSprite DirtTexture;
        /// <summary>
        /// Lazily created child layers, ordered along z: DirtTexture -0.001, StoneOverlayMask
        /// -0.004, StoneOverlay -0.01 plus StoneAdjustedZIndex, tunnel blends -0.011, RelicTexture
        /// -0.012, CraterTexture -0.013, resource animation -0.0131.
        /// </summary>
        private tk2dSprite StoneOverlay;
        private tk2dSprite StoneOverlayMask;
        private tk2dSprite RelicTexture;
        private tk2dSprite CraterTexture;
        /// <summary>
        /// Per-tile z offset given to Setup, which shifts this tile's stone overlay in depth.
        /// </summary>
        private float StoneAdjustedZIndex;
        private SparkleScript resourceSparkle;
        /// <summary>
        /// Holds at most one particle effect from AddParticleEffect; every DisplayTileType destroys
        /// it.
        /// </summary>
        private GameObject activeParticleEffect;
        private tk2dSprite TunnelBlendNorth;
        private tk2dSprite TunnelBlendSouth;
        private tk2dSprite TunnelBlendEast;
        private tk2dSprite TunnelBlendWest;
        private tk2dSpriteAnimator resourceAnimation;
        /// <summary>
        /// A single effect slot shared by the power orb glow and the relic glow. It is created once
        /// and afterwards only reactivated, until ClearResourcesFromTile destroys it.
        /// </summary>
        private GameObject resourceEffect;

        // Background
        GroundTileBackgroundScript background;

        /// <summary>
        /// Local position relative to the parent grid transform, the same value Setup writes.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return transform.localPosition;
            }
            set
            {
                transform.localPosition = value;
            }
        }

        // Use this for initialization
        void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Places the tile under its parent grid and leaves it inactive; it becomes visible only
        /// when DisplayTileType activates it. The stone z is stored so that a stone overlay created
        /// later includes it.
        /// </summary>
        public void Setup(Transform parent, Vector3 position, int x, int y, float stoneZ)
        {
            this.X = x;
            this.Y = y;
            this.transform.parent = parent;
            this.transform.localPosition = position;
            this.StoneAdjustedZIndex = stoneZ;

            // Only an overlay that already exists, such as on a reused tile, is shifted here. The
            // offset is added to its current z, so each call moves it by stoneZ again.
            if (StoneOverlay != null)
            {
                StoneOverlay.transform.localPosition += new Vector3(0, 0, this.StoneAdjustedZIndex);
            }

            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike GameObject.SetActive, this only loads state (type from the code, dug flag and the
        /// four connections) and refreshes the walls. It neither shows nor redraws the tile, so
        /// DisplayTileType must follow. The walls change only if SetDug has already built the
        /// background.
        /// </summary>
        public void SetActive(string type, bool dug, bool dugNorth, bool dugEast, bool dugSouth, bool dugWest)
        {
            // Set tile type
            SetTileType(type);
            this.Dug = dug;

            // Set connections
            this.DugNorth = dugNorth;
            this.DugEast = dugEast;
            this.DugSouth = dugSouth;
            this.DugWest = dugWest;

            // Update physics
            UpdatePhysicsWalls();
        }

        /// <summary>
        /// Convenience overload with every side closed.
        /// </summary>
        public void SetActive(string type, bool dug)
        {
            SetActive(type, dug, false, false, false, false);
        }

        public bool IsActive()
        {
            // Reads the object's own active flag, which is false after Setup until the first
            // DisplayTileType.
            return this.gameObject.activeSelf;
        }

        public bool IsSelectable()
        {
            // True for active tiles whose type is neither None nor Lava; stone, tunnels and
            // resources all count.
            return IsActive() && TileType != TileType.None && TileType != TileType.Lava;
        }

        /// <summary>
        /// Rebuilds every visual layer from the current fields. It shows the tile and hides all
        /// optional layers, creates stone layers for stone, tunnel, relic and lava tiles, and draws
        /// the crater and base dirt. It then takes exactly one branch: None hides the ground
        /// sprite, tunnel or relic draws stone edging, a plain dug tile picks a tunnel sprite, lava
        /// and stone draw stone, and everything else draws a resource texture. It ends with the
        /// special orb, sparkle and walls.
        /// </summary>
        public void DisplayTileType()
        {
            this.gameObject.SetActive(true);
            // Only the gold, crystal and diamond cases set this; a sparkle is created or re-shown
            // at the end only when it is true.
            bool showSparkle = false;

            // Remove resource textures
            bool hasResourceTexture = false;

            // Hide stone overlay
            if (StoneOverlay != null)
            {
                // Hiding every optional layer first lets each branch below turn on only what it
                // needs, so a type change leaves no earlier layer showing.
                StoneOverlay.gameObject.SetActive(false);
            }

            // Hide stone overlay mask
            if (StoneOverlayMask != null)
            {
                StoneOverlayMask.gameObject.SetActive(false);
            }

            // Remove any relic resource display.
            if (RelicTexture != null)
            {
                RelicTexture.gameObject.SetActive(false);
            }

            // Remove any crater texture.
            if (CraterTexture != null)
            {
                CraterTexture.gameObject.SetActive(false);
            }

            // Remove any animation
            if (resourceAnimation != null)
            {
                resourceAnimation.gameObject.SetActive(false);
            }

            // Remove any other resource effects
            if (resourceEffect != null)
            {
                resourceEffect.SetActive(false);
            }

            // Turn on stone if it's a stone or tunnel, or both depending on the situation because tunnels have stone edging.
            if (IsStoneOrTunnelOrLava())
            {
                // Create stone overlay if it doesn't already exist
                if (StoneOverlay == null)
                {
                    // Created once. Its z includes StoneAdjustedZIndex because Setup only shifts
                    // an overlay that already existed.
                    StoneOverlay = CreateSprite("Stone", string.Empty, Prefab_DirtSprite, new Vector3(0, 0, -0.01f + StoneAdjustedZIndex));
                }

                // Create stone overlay mask if it doesn't already exist
                if (StoneOverlayMask == null)
                {
                    // The mask sits 40 units lower and uses the opposite row letter, e.g. Y=4
                    // gives Dirt_Mask-Stone-D. Each stone branch below assigns its sprite again.
                    StoneOverlayMask = CreateSprite("StoneMask", "Dirt_Mask-Stone-" + LorDOpposite(), Prefab_DirtSprite, new Vector3(0, -40, -0.004f));
                }
            }

            // Show scorch crater, if there is one.
            if (hasCrater)
            {
                // Create crater overlay if it doesn't already exist
                if (CraterTexture == null)
                {
                    // The sprite is chosen only at creation: stone, tunnel and relic tiles get the
                    // stone scorch, and other tiles (lava included) get the row-parity dirt
                    // scorch. A later type change keeps the first choice.
                    CraterTexture = CreateSprite("Crater", IsStoneOrTunnel() ? "Effects_Scorched_Stone" : "Effects_Scorched_Dirt-" + LorD(), Prefab_DirtSprite, new Vector3(0, 0, -0.013f));
                }

                CraterTexture.gameObject.SetActive(true);
            }

            // The base ground sprite alternates by row, e.g. Y=3 gives Dirt_Dirt-D; the branches
            // below may replace or hide it.
            GroundSprite.SetSprite("Dirt_Dirt-" + LorD());

            // Remove any particles
            DestroyParticleEffect();

            // Hide Tile if it's not set.
            if (TileType == TileType.None)
            {
                // A None tile keeps its game object active but hides its ground sprite; the other
                // layers were already hidden above.
                this.GroundSprite.gameObject.SetActive(false);
            }

            // Displays any Tunnel type tiles, or Special Relic Tiles
            else if (TileType == TileType.Tunnel || IsRelicTileType())
            {
                // Stays empty if no pair of sides below is unblocked, for example when three or
                // four sides are blocked.
                string newSpriteName = string.Empty;

                // Alpha out the sprite
                if (Dug)
                {
                    // Dug tunnel and relic tiles make the ground sprite fully transparent rather
                    // than inactive.
                    this.GroundSprite.color = new Color(1f, 1f, 1f, 0f);
                }

                // Display Relic texture, unless it's already dug.
                if (IsRelicTileType() && !Dug && gameState.RelicCount > 0)
                {
                    // Instantiate relic texture
                    if (RelicTexture == null)
                    {
                        // The name combines relic number and total, e.g. relic 2 with RelicCount 3
                        // gives Dirt_Resources-Relic-2of3. The sprite is created once, so the name
                        // keeps the count from creation time.
                        RelicTexture = CreateSprite("RelicTest", "Dirt_Resources-Relic-" + RelicNumber.ToString() + "of" + gameState.RelicCount.ToString(), Prefab_DirtSprite, new Vector3(0, 0, -0.012f));
                    }

                    // Offsets depend on how many relics exist. With RelicCount 3 and RelicNumber
                    // 3, the texture moves to (1, 5) and the small glow sits at (0, -12) relative
                    // to it. Counts other than 2, 3 or 4 leave the texture at the origin with no
                    // glow.
                    if (gameState.RelicCount == 2)
                    {
                        if (RelicNumber == 1)
                        {
                            RelicTexture.transform.localPosition = new Vector3(7, 0, RelicTexture.transform.localPosition.z);
                            // The effect is parented to the relic texture and placed just behind
                            // it (infront false). Because resourceEffect is created once, later
                            // redraws only reactivate it at its first position.
                            ShowResourceEffect(RelicTexture.transform, false, Effect_Relic, -7, -8);
                        }
                        else
                        {
                            RelicTexture.transform.localPosition = new Vector3(-3, 0, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_Relic, 7, -8);
                        }
                    }
                    else if (gameState.RelicCount == 3)
                    {
                        if (RelicNumber == 1)
                        {
                            RelicTexture.transform.localPosition = new Vector3(9, 0, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_Relic, -8, -1);
                        }
                        else if (RelicNumber == 2)
                        {
                            RelicTexture.transform.localPosition = new Vector3(-4, 0, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_Relic, 8, 0);
                        }
                        else
                        {
                            RelicTexture.transform.localPosition = new Vector3(1, 5, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_RelicSmall, 0, -12);
                        }
                    }
                    else if (gameState.RelicCount == 4)
                    {
                        if (RelicNumber == 1)
                        {
                            RelicTexture.transform.localPosition = new Vector3(10, -5, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_RelicSmall, -8, 3);
                        }
                        else if (RelicNumber == 2)
                        {
                            RelicTexture.transform.localPosition = new Vector3(-1, -5, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_RelicSmall, 8, 3);
                        }
                        else if (RelicNumber == 3)
                        {
                            RelicTexture.transform.localPosition = new Vector3(10, 5, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_RelicSmall, -8, -10);
                        }
                        else
                        {
                            RelicTexture.transform.localPosition = new Vector3(-3, 5, RelicTexture.transform.localPosition.z);
                            ShowResourceEffect(RelicTexture.transform, false, Effect_RelicSmall, 8, -10);
                        }
                    }

                    RelicTexture.gameObject.SetActive(true);
                }

                // Always use opposite mask for Stone
                StoneOverlayMask.SetSprite("Dirt_Mask-Stone-" + LorDOpposite());
                // Axis pairs are tried in a fixed order (N/S, N/E, N/W, E/W, S/E, S/W), and the
                // first pair with both sides unblocked chooses the sprite family. The dug flags
                // then pick the fully open, one-end-open or closed (Full) variant. Example: with
                // BlockedNorth set, east and west unblocked and only DugEast, the result is
                // Dirt_Stone-Tunnel-EW-E.
                StoneOverlayMask.gameObject.SetActive(true);

                // North/South Vertical 
                if (!BlockedNorth && !BlockedSouth)
                {
                    if (DugNorth && DugSouth)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NS";
                        // For NS, SE and SW, when both ends are dug the mask switches to the
                        // tunnel mask variant; every other shape keeps the plain stone mask set
                        // above.
                        StoneOverlayMask.SetSprite("Dirt_Mask-Stone-Tunnel-" + LorDOpposite());
                    }
                    else if (DugNorth)
                    {
                        // Only the north end of N/S has a one-sided variant, so a tile dug only to
                        // the south falls through to Full.
                        newSpriteName = "Dirt_Stone-Tunnel-NS-N";
                    }
                    else
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NS-Full";
                    }
                }
                // North/East Corner
                else if (!BlockedNorth && !BlockedEast)
                {
                    if (DugNorth && DugEast)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NE";
                    }
                    else if (DugNorth)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NE-N";
                    }
                    else
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NE-Full";
                    }
                }
                // North/West Corner
                else if (!BlockedNorth && !BlockedWest)
                {
                    if (DugNorth && DugWest)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NW";
                    }
                    else if (DugNorth)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NW-N";
                    }
                    else
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-NW-Full";
                    }
                }
                // East/West Horizontal
                else if (!BlockedEast && !BlockedWest)
                {
                    if (DugEast && DugWest)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-EW";
                    }
                    else if (DugEast)
                    {
                        // E/W is the only pair with a one-sided sprite for each end.
                        newSpriteName = "Dirt_Stone-Tunnel-EW-E";
                    }
                    else if (DugWest)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-EW-W";
                    }
                    else
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-EW-Full";
                    }
                }
                // East/South Corner
                else if (!BlockedSouth && !BlockedEast)
                {
                    if (DugEast && DugSouth)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-SE";
                        StoneOverlayMask.SetSprite("Dirt_Mask-Stone-Tunnel-" + LorDOpposite());
                    }
                    else if (DugEast)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-SE-E";
                    }
                    else
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-SE-Full";
                    }
                }
                // South/West Corner
                else if (!BlockedSouth && !BlockedWest)
                {
                    if (DugWest && DugSouth)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-SW";
                        StoneOverlayMask.SetSprite("Dirt_Mask-Stone-Tunnel-" + LorDOpposite());
                    }
                    else if (DugWest)
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-SW-W";
                    }
                    else
                    {
                        newSpriteName = "Dirt_Stone-Tunnel-SW-Full";
                    }
                }

                // Show blend sprites if they exist
                if (this.TunnelBlendNorth != null)
                {
                    // End pieces exist only after the matching SetTunnelBlend call. A dug side
                    // uses the open end (suffix O). A closed side uses a row-letter end plus the
                    // ice suffix: north and south take the opposite letter, east and west the row
                    // letter.
                    this.TunnelBlendNorth.SetSprite(DugNorth ? "Dirt_Stone-Tunnel-End-N-O" : "Dirt_Stone-Tunnel-End-N-" + LorDOpposite() + IceSuffix());
                }
                if (this.TunnelBlendEast != null)
                {
                    this.TunnelBlendEast.SetSprite(DugEast ? "Dirt_Stone-Tunnel-End-E-O" : "Dirt_Stone-Tunnel-End-E-" + LorD() + IceSuffix());
                }
                if (this.TunnelBlendWest != null)
                {
                    this.TunnelBlendWest.SetSprite(DugWest ? "Dirt_Stone-Tunnel-End-W-O" : "Dirt_Stone-Tunnel-End-W-" + LorD() + IceSuffix());
                }
                if (this.TunnelBlendSouth != null)
                {
                    this.TunnelBlendSouth.SetSprite(DugSouth ? "Dirt_Stone-Tunnel-End-S-O" : "Dirt_Stone-Tunnel-End-S-" + LorDOpposite() + IceSuffix());
                }

                // Apply Graphics to stone overlay.
                StoneOverlay.SetSprite(newSpriteName + IceTopSuffix());
                StoneOverlay.gameObject.SetActive(true);
            }

            // Display sprite for basic dug tile
            else if (Dug)
            {
                // The suffix names at most two dug sides in a fixed precedence, so N+E+S gives NE
                // and E+S+W gives EW. With no side dug it stays empty, giving Dirt_Tunnel--L or
                // Dirt_Tunnel--D.
                string tunnelSuffix = string.Empty;

                // Determine correct Dug texture to display
                if (DugNorth)
                {
                    if (DugEast) tunnelSuffix = "NE";
                    else if (DugWest) tunnelSuffix = "NW";
                    else if (DugSouth) tunnelSuffix = "NS";
                    else tunnelSuffix = "N";
                }
                else if (DugEast)
                {
                    if (DugWest) tunnelSuffix = "EW";
                    else if (DugSouth) tunnelSuffix = "SE";
                    else tunnelSuffix = "E";
                }
                else if (DugSouth)
                {
                    if (DugWest) tunnelSuffix = "SW";
                    else tunnelSuffix = "S";
                }
                else if (DugWest) tunnelSuffix = "W";


                // The dug sprite replaces the base dirt on the ground sprite itself; no overlay is
                // used.
                GroundSprite.SetSprite("Dirt_Tunnel-" + tunnelSuffix + "-" + LorD());

            }

            // Stones
            else if (TileType == TileType.Lava)
            {
                // StoneOverlay and its mask exist here because lava passes the
                // stone-or-tunnel-or-lava check earlier in this method.
                StoneOverlay.SetSprite("Dirt_Stone-Lava-01" + IceTopSuffix());
                StoneOverlay.gameObject.SetActive(true);
                StoneOverlayMask.SetSprite("Dirt_Mask-Stone-" + LorDOpposite());
                StoneOverlayMask.gameObject.SetActive(true);
            }
            else if (TileType == TileType.Stone)
            {
                StoneOverlay.SetSprite("Dirt_Stone-01" + IceTopSuffix());
                StoneOverlay.gameObject.SetActive(true);
                StoneOverlayMask.SetSprite("Dirt_Mask-Stone-" + LorDOpposite());
                StoneOverlayMask.gameObject.SetActive(true);
            }

            // Resources
            else
            {
                // Instantiate texture
                if (DirtTexture == null)
                {
                    // Created the first time an undug tile that is not stone, tunnel, relic, lava
                    // or None is drawn, and reused after that.
                    DirtTexture = CreateSprite("Texture", string.Empty, Prefab_DirtSprite, new Vector3(0, 0, -0.001f));
                }

                hasResourceTexture = true;

                DirtTexture.gameObject.SetActive(true);

                switch (TileType)
                {
                    // Dirt
                    case TileType.Dirt:
                        // The dirt variant comes from the column and the row letter, e.g. X=3, Y=2
                        // gives Dirt_Texture-02-L.
                        DirtTexture.SetSprite("Dirt_Texture-" + BinaryVary() + "-" + LorD());
                        break;

                    // Crystal
                    case TileType.Crystal:
                        DirtTexture.SetSprite("Dirt_Resources-Crystal-LGE");
                        // When this flag is set, CreateResourceSparkle parents the sparkle to
                        // DirtTexture, which exists by this point.
                        showSparkle = true;
                        break;

                    // Small Crystal
                    case TileType.CrystalSmall:
                        DirtTexture.SetSprite("Dirt_Resources-Crystal-SML");
                        showSparkle = true;
                        break;

                    // Gold
                    case TileType.Gold:
                        DirtTexture.SetSprite("Dirt_Resources-Gold-LGE");
                        showSparkle = true;
                        break;

                    // Small Gold
                    case TileType.GoldSmall:
                        DirtTexture.SetSprite("Dirt_Resources-Gold-SML");
                        showSparkle = true;
                        break;

                    // Diamond
                    case TileType.Diamond:
                        DirtTexture.SetSprite("Dirt_Resources-Diamond-LGE");
                        showSparkle = true;
                        break;

                    // Small Diamond
                    case TileType.DiamondSmall:
                        DirtTexture.SetSprite("Dirt_Resources-Diamond-SML");
                        showSparkle = true;
                        break;

                    // Power
                    case TileType.Power:

                        // Power tiles show the animated orb with its effect in front.
                        // ShowResourceAnimation creates resourceAnimation, so the transform used
                        // next is non-null.
                        ShowResourceAnimation("PowerOrb");

                        ShowResourceEffect(this.resourceAnimation.transform, true, Effect_PowerOrb, 0, 0);

                        // No texture
                        DirtTexture.gameObject.SetActive(false);

                        break;

                    // Map
                    case TileType.Map:
                        DirtTexture.SetSprite("Dirt_Resources-Map");
                        break;

                    default:
                        // Any other tile type hides the whole tile object.
                        this.gameObject.SetActive(false);
                        break;

                }
            }

            // Special Power Orb
            if (hasSpecialPowerOrb && TileType != TileType.Power)
            {
                // A special orb can sit on any type except Power. It reuses the same animation and
                // the shared effect slot and hides the dirt texture; an effect already in that
                // slot is reactivated rather than replaced.
                ShowResourceAnimation("PowerOrb");
                ShowResourceEffect(this.resourceAnimation.transform, true, Effect_PowerOrb, 0, 0);

                // No dirt texture
                if (DirtTexture != null)
                {
                    DirtTexture.gameObject.SetActive(false);
                }
            }

            // Show sparkle
            if (showSparkle)
            {
                // Created on first use and re-shown afterwards.
                CreateResourceSparkle();
            }

            // Remove sparkle if it exists and isn't being used.
            else if (this.resourceSparkle != null)
            {
                this.resourceSparkle.gameObject.SetActive(false);
            }

            // Remove dirt texture from showing if it's not needed.
            if (!hasResourceTexture && DirtTexture != null)
            {
                // Covers stone, tunnel and dug tiles, which skip the resource branch, after the
                // tile has changed away from a resource type.
                DirtTexture.gameObject.SetActive(false);
            }

            // The walls follow the dug flags after every redraw, but only once a background
            // exists.
            UpdatePhysicsWalls();
        }

        // Particles
        public void AddParticleEffect(GameObject prefab)
        {
            // Only one particle effect is kept, and the old one is destroyed first. The effect
            // sits 50 units toward negative z under GroundSprite. Any later DisplayTileType
            // removes it too, so it must be added again after a redraw.
            DestroyParticleEffect();
            activeParticleEffect = GameObject.Instantiate(prefab);
            activeParticleEffect.transform.parent = GroundSprite.transform;
            activeParticleEffect.transform.localPosition = new Vector3(0, 0, -50);
        }

        public void DestroyParticleEffect()
        {
            if (activeParticleEffect != null)
            {
                // Unity defers Destroy to the end of the frame. Clearing the reference now lets
                // AddParticleEffect install a new effect at once.
                GameObject.Destroy(activeParticleEffect);
                activeParticleEffect = null;
            }
        }

        // Shows the Orange sparkle on the resources
        private void CreateResourceSparkle()
        {
            // SetupPositions runs with the tile type only at creation; reactivating the sparkle
            // does not reposition it for a changed type.
            if (this.resourceSparkle == null)
            {
                GameObject sparkle = GameObject.Instantiate(Prefab_Sparkle);
                this.resourceSparkle = sparkle.GetComponent<SparkleScript>();
                // Because DirtTexture is the parent, hiding DirtTexture also hides the sparkle.
                this.resourceSparkle.transform.parent = this.DirtTexture.transform;
                this.resourceSparkle.transform.localPosition = new Vector3(0, 0, -0.0001f);
                this.resourceSparkle.SetupPositions(TileType);
            }

            // Reactivate
            else
            {
                this.resourceSparkle.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Special power orb
        /// </summary>
        public bool HasPowerOrb()
        {
            // True for a Power tile or for any tile carrying the special orb flag.
            return (TileType == TileType.Power || hasSpecialPowerOrb);
        }

        /// <summary>
        /// Order matters: ClearResourcesFromTile resets hasSpecialPowerOrb, so the flags are set
        /// afterwards. The tile is redrawn twice, first cleared and then with orb and crater.
        /// </summary>
        public void AddSpecialPowerOrb()
        {
            // Clear any resources
            this.ClearResourcesFromTile();

            hasSpecialPowerOrb = true;
            hasCrater = true;
            DisplayTileType();
        }

        // Add's a crater to the tile
        public void AddCrater()
        {
            // Clear any resources
            this.ClearResourcesFromTile();

            // Resources are removed first, turning gold and the like into dirt and a relic into a
            // tunnel, and then the scorch is drawn.
            hasCrater = true;
            DisplayTileType();
        }

        /// <summary>
        /// Called when the player collects a power orb, or with a special power orb effect
        /// </summary>
        public void UsePowerOrb()
        {
            // Only a Power tile changes type; a special orb on another type just loses its flag.
            // The redraw hides the animation and effect but does not destroy them.
            if (TileType == TileType.Power)
            {
                TileType = TileType.Dirt;
            }

            hasSpecialPowerOrb = false;
            DisplayTileType();
        }

        // Resources
        public void SetCurrentSupport(SupportScript newSupport)
        {
            // If we're attaching a support to a tile, make sure
            // any resources are removed first.
            ClearResourcesFromTile();
            // Attaching a support redraws the tile without resources before the reference is
            // stored; SetCurrentTower does the same.
            CurrentSupport = newSupport;
        }

        public void SetCurrentTower(TowerScript newTower)
        {
            // If we're attaching a tower to a tile, make sure
            // any resources are removed first.
            ClearResourcesFromTile();
            CurrentTower = newTower;
        }

        public void ClearResourcesFromTile()
        {
            // Resource types become Dirt and a relic becomes Tunnel; stone, lava, tunnel, dirt and
            // None keep their type.
            if (TileType == TileType.Gold || TileType == TileType.GoldSmall || TileType == TileType.Crystal || TileType == TileType.CrystalSmall || TileType == TileType.Diamond || TileType == TileType.DiamondSmall || TileType == TileType.Map || TileType == TileType.Power)
            {
                TileType = TileType.Dirt;
            }
            else if (TileType == TileType.Relic)
            {
                TileType = TileType.Tunnel;
            }

            // Remove special power orb
            hasSpecialPowerOrb = false;

            if (resourceEffect != null)
            {
                // Destroying the shared effect means the next relic or orb effect is created fresh
                // at its own parent and offset.
                Destroy(resourceEffect);
                resourceEffect = null;
            }

            DisplayTileType();
        }

        public void ClearCurrentBuilding()
        {
            // Drops all building references without touching visuals or resources.
            this.CurrentTower = null;
            this.CurrentSupport = null;
            this.CurrentMine = null;
        }

        public void SetDug(bool dug)
        {
            // Stores the flag and then, on the first call whether dug or not, builds the
            // background behind the tile before redrawing.
            this.Dug = dug;

            // Add the background after tile is dug.
            if (this.background == null)
            {
                // Instantiate background
                this.background = Instantiate(BackgroundPrefab).GetComponent<GroundTileBackgroundScript>();

                this.background.transform.parent = this.transform;
                // A z of 9.8 puts the background far behind the tile's own layers, which use small
                // negative offsets.
                this.background.transform.localPosition = new Vector3(0, 0, 9.8f);

                // The name puts the row first, e.g. X=2, Y=5 gives Background_5_2.
                this.background.name = "Background_" + Y.ToString() + "_" + X.ToString();

                // Create Background
                string bgTunnelStatus = this.X == 1 || this.X == 3 ? "02" : "01";
                // Uses the same column rule as BinaryVary, e.g. X=1, Y=6 gives
                // Dirt_Tunnel-BG-02-L.
                this.background.BackgroundSprite.SetSprite("Dirt_Tunnel-BG-" + bgTunnelStatus + "-" + LorD());

                // Create stone background behind tunnels and relics.
                if (this.TileType == TileType.Tunnel || this.TileType == TileType.Relic)
                {
                    // Decided from the type at the first call only; a tile that becomes a tunnel
                    // later keeps the plain background.
                    this.background.CreateStoneBackground(Y);
                }
            }

            DisplayTileType();
        }

        public void SetDugNorth(bool dug)
        {
            this.DugNorth = dug;
            // Each side setter stores one flag and redraws; the walls update through
            // DisplayTileType.
            DisplayTileType();
        }

        public void SetDugEast(bool dug)
        {
            this.DugEast = dug;
            DisplayTileType();
        }

        public void SetDugSouth(bool dug)
        {
            this.DugSouth = dug;
            DisplayTileType();
        }

        public void SetDugWest(bool dug)
        {
            this.DugWest = dug;
            DisplayTileType();
        }

        /// <summary>
        /// A wall is active on each side that is not dug; e.g. DugNorth and DugSouth open the
        /// vertical passage and leave the east and west walls up. Does nothing before SetDug has
        /// built the background.
        /// </summary>
        private void UpdatePhysicsWalls()
        {
            if (background != null)
            {
                this.background.WallNorth.gameObject.SetActive(!DugNorth);
                this.background.WallEast.gameObject.SetActive(!DugEast);
                this.background.WallSouth.gameObject.SetActive(!DugSouth);
                this.background.WallWest.gameObject.SetActive(!DugWest);
            }
        }

        /// <summary>
        /// Parses a level code into a type and blocked sides, applying progression rules first.
        /// Before the map is collected, R2H^_ becomes X (Stone). After the map, R2H^_ opens north
        /// and south, blocks east and west, and gives a Relic with number 2 and type Health. Once a
        /// relic has been collected, it reduces to T^_, a Tunnel with the same openings.
        /// </summary>
        public void SetTileType(string code)
        {
            // Convert to uppercase.
            code = code.ToUpper();

            // Override any tunnels or map tiles if we've already activated the map.
            if (gameState.MapAlreadyCollected && code.Contains("M"))
            {
                // Once the map is collected, any code containing M becomes D (Dirt).
                code = "D";
            }

            // Override tunnels until the map is collected.
            if (!gameState.MapAlreadyCollected)
            {
                // Until the map is collected, every tunnel or relic code turns into Stone whatever
                // its markers, and the blocked flags are left as they were.
                if (code.Contains("T") || code.Contains("R"))
                {
                    code = "X";
                }
            }

            // Replace relics with just Tunnel tiles once a relic has been collected.
            else if (gameState.RelicAlreadyCollected && code.Contains("R"))
            {
                // Replaces R with T and strips every relic digit and letter, leaving T plus side
                // markers. S, G and N are removed wherever they appear in the code.
                code = code.Replace("R", "T");
                code = code.Replace("1", string.Empty);
                code = code.Replace("2", string.Empty);
                code = code.Replace("3", string.Empty);
                code = code.Replace("4", string.Empty);
                code = code.Replace("H", string.Empty);
                code = code.Replace("S", string.Empty);
                code = code.Replace("G", string.Empty);
                code = code.Replace("N", string.Empty);
            }

            // Determine blocked tunnels
            if (code.Contains("T") || code.Contains("R"))
            {
                // A side is open only when its marker is present: ^ north, ) east, ( west, _
                // south.
                BlockedNorth = !code.Contains("^");
                BlockedEast = !code.Contains(")");
                BlockedWest = !code.Contains("(");
                BlockedSouth = !code.Contains("_");
            }

            // Markers are removed from every code so they never reach the exact-match switch in
            // GetTileTypeFromCode.
            code = code.Replace("^", string.Empty);
            code = code.Replace("(", string.Empty);
            code = code.Replace(")", string.Empty);
            code = code.Replace("_", string.Empty);

            // Passing true means a relic code also writes RelicNumber and RelicType on this tile.
            TileType = GetTileTypeFromCode(code, true);
        }

        /// <summary>
        /// Returns the tile type from the tile code [i.e., "S2" will return Relic as the type, extracts relic type and number]
        /// </summary>
        /// <returns>The tile type from code.</returns>
        public TileType GetTileTypeFromCode(string code, bool setRelicDetails)
        {
            // Any code containing R is a relic, and this is checked before the exact switch. With
            // setRelicDetails false, only the type is returned and the tile's relic fields are
            // untouched.
            if (code.Contains("R"))
            {
                // Set relic details [type and number]
                if (setRelicDetails)
                {
                    // The first digit found in the order 1 to 4 wins, and with no digit
                    // RelicNumber keeps its old value. Letters are tested in the order H, S, N, G,
                    // so R1HG gives Health.
                    if (code.Contains("1"))
                    {
                        RelicNumber = 1;
                    }
                    else if (code.Contains("2"))
                    {
                        RelicNumber = 2;
                    }
                    else if (code.Contains("3"))
                    {
                        RelicNumber = 3;
                    }
                    else if (code.Contains("4"))
                    {
                        RelicNumber = 4;
                    }

                    if (code.Contains("H"))
                    {
                        RelicType = RelicType.Health;
                    }
                    else if (code.Contains("S"))
                    {
                        RelicType = RelicType.Speed;
                    }
                    else if (code.Contains("N"))
                    {
                        RelicType = RelicType.Number;
                    }
                    else if (code.Contains("G"))
                    {
                        RelicType = RelicType.Gold;
                    }
                }

                return TileType.Relic;
            }

            // Remaining codes must match exactly after upper-casing and marker removal: GS gives
            // GoldSmall, while SG or any unknown code gives None.
            switch (code)
            {
                // Dirt
                case "D":
                    return TileType.Dirt;

                // Gold
                case "G":
                    return TileType.Gold;

                // Small Gold
                case "GS":
                    return TileType.GoldSmall;

                // Crystal
                case "C":
                    return TileType.Crystal;

                // Small Crystal
                case "CS":
                    return TileType.CrystalSmall;

                // Power
                case "P":
                    return TileType.Power;

                // Diamond
                case "J":
                    return TileType.Diamond;

                // Small Diamond
                case "JS":
                    return TileType.DiamondSmall;

                // Map
                case "M":
                    return TileType.Map;

                // Lava
                case "L":
                    return TileType.Lava;

                // Stone
                case "X":
                    return TileType.Stone;

                // Tunnel
                case "T":
                    return TileType.Tunnel;

                default:
                    return TileType.None;
            }
        }

        // Sets a tunnel blend object to display.
        public void SetTunnelBlendNorth()
        {
            // Each call instantiates a new end piece at the tile centre. Its sprite is assigned by
            // DisplayTileType on the next redraw.
            this.TunnelBlendNorth = Instantiate(TunnelEndSpritePrefab).GetComponent<tk2dSprite>();
            this.TunnelBlendNorth.transform.parent = this.gameObject.transform;
            this.TunnelBlendNorth.transform.localPosition = new Vector3(0, 0, -0.011f);
            this.TunnelBlendNorth.name = "Blend_North";
        }

        // Sets a tunnel blend object to display.
        public void SetTunnelBlendEast()
        {
            this.TunnelBlendEast = Instantiate(TunnelEndSpritePrefab).GetComponent<tk2dSprite>();
            this.TunnelBlendEast.transform.parent = this.gameObject.transform;
            this.TunnelBlendEast.transform.localPosition = new Vector3(0, 0, -0.011f);
            this.TunnelBlendEast.name = "Blend_East";
        }

        // Sets a tunnel blend object to display.
        public void SetTunnelBlendWest()
        {
            this.TunnelBlendWest = Instantiate(TunnelEndSpritePrefab).GetComponent<tk2dSprite>();
            this.TunnelBlendWest.transform.parent = this.gameObject.transform;
            this.TunnelBlendWest.transform.localPosition = new Vector3(-0, 0, -0.011f);
            this.TunnelBlendWest.name = "Blend_West";
        }

        // Sets a tunnel blend object to display.
        public void SetTunnelBlendSouth()
        {
            this.TunnelBlendSouth = Instantiate(TunnelEndSpritePrefab).GetComponent<tk2dSprite>();
            this.TunnelBlendSouth.transform.parent = this.gameObject.transform;
            this.TunnelBlendSouth.transform.localPosition = new Vector3(0, -0, -0.011f);
            this.TunnelBlendSouth.name = "Blend_South";
        }

        // Surface
        private string IceTopSuffix()
        {
            // Rows with Y greater than gameState.NextEnemySpawnGroundLevel get ice. With a level
            // of 5, row 6 returns -Ice-Top, rows 7 and beyond return -Ice, and rows up to 5 return
            // nothing.
            return (this.Y > gameState.NextEnemySpawnGroundLevel ? (this.Y == gameState.NextEnemySpawnGroundLevel + 1 ? "-Ice-Top" : "-Ice") : string.Empty);
        }

        private string IceSuffix()
        {
            // Same threshold without the top-row variant; used for tunnel end pieces.
            return (this.Y > gameState.NextEnemySpawnGroundLevel ? "-Ice" : string.Empty);
        }

        // Row Track [alternates between L and D]
        public string LorD()
        {
            // Even Y gives L and odd Y gives D; a negative odd Y also gives D, since its remainder
            // is -1.
            return this.Y % 2 == 0 ? "L" : "D";
        }

        private string LorDOpposite()
        {
            // Inverse of LorD, used by stone masks and north/south ends; e.g. Y=4 gives D.
            return this.Y % 2 == 0 ? "D" : "L";
        }

        private string Vary(int variations)
        {
            // Draws from 0 to variations-1 from the shared random, shifts the result to the range
            // 1..variations, and passes it to ZeroPadInt with width 2.
            int vary = gameState.random.Next(0, variations);
            vary++;
            return Dig.Common.Utils.ZeroPadInt(vary, 2);
        }

        // Either "01" or "02"
        private string BinaryVary()
        {
            // Depends only on the column: columns 1 and 3 give 02, every other column 01.
            return (this.X == 1 || this.X == 3 ? "02" : "01");
        }

        // Gets a variation on sprite to display on the edge
        private string EdgeVary()
        {
            // Depends only on row parity: even Y gives 02, odd Y gives 01.
            return (this.Y % 2 == 0 ? "02" : "01");
        }

        public bool IsLava()
        {
            return TileType == TileType.Lava;
        }

        public bool IsStoneOrLava()
        {
            return TileType == TileType.Stone || TileType == TileType.Lava;
        }

        public bool IsStoneOrTunnel()
        {
            // Relic tiles count as tunnels here but lava does not, which is why a crater on lava
            // uses the dirt scorch.
            return TileType == TileType.Stone || TileType == TileType.Tunnel || IsRelicTileType();
        }

        public bool IsStoneOrTunnelOrLava()
        {
            return TileType == TileType.Stone || TileType == TileType.Lava || TileType == TileType.Tunnel || IsRelicTileType();
        }

        public bool IsRelicTileType()
        {
            return TileType == TileType.Relic;
        }

        public bool IsRelicOrTunnelTileType()
        {
            return TileType == TileType.Tunnel || TileType == TileType.Relic;
        }

        private void ShowResourceAnimation(string animationName)
        {
            // A null or empty name does nothing. The animation is created and started only once;
            // later calls only reactivate it and never call Play, so animationName is ignored
            // after the first call.
            if (animationName != null && animationName != string.Empty)
            {
                if (this.resourceAnimation == null)
                {
                    this.resourceAnimation = GameObject.Instantiate(DirtAnimationPrefab).GetComponent<tk2dSpriteAnimator>();
                    this.resourceAnimation.transform.parent = this.gameObject.transform;
                    this.resourceAnimation.transform.localPosition = new Vector3(0, 0, -0.0131f);
                    this.resourceAnimation.Play(animationName);

                    // Remove dirt texture
                    if (this.DirtTexture != null)
                    {
                        this.DirtTexture.gameObject.SetActive(false);
                    }
                }
                else
                {
                    this.resourceAnimation.gameObject.SetActive(true);

                    // Remove dirt texture
                    if (this.DirtTexture != null)
                    {
                        this.DirtTexture.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// A null prefab does nothing. The first call creates the effect under parentTransform at
        /// (x, y) with z just in front of or behind the parent. Later calls only reactivate the
        /// existing effect and ignore the new parent, prefab and offsets.
        /// </summary>
        private void ShowResourceEffect(Transform parentTransform, bool infront, GameObject particleEffect, float x, float y)
        {
            if (particleEffect != null)
            {
                if (this.resourceEffect == null)
                {
                    this.resourceEffect = Instantiate(particleEffect);
                    this.resourceEffect.transform.parent = parentTransform;
                    this.resourceEffect.transform.localPosition = new Vector3(x, y, infront ? -0.001f : 0.001f);
                }
                else
                {
                    this.resourceEffect.gameObject.SetActive(true);
                }
            }
        }

        // Create a sprite for the ground.
        private tk2dSprite CreateSprite(string name, string spriteName, GameObject spritePrefab, Vector3 localPosition)
        {
            // Instantiate sprite
            tk2dSprite newSprite = Instantiate(spritePrefab).GetComponent<tk2dSprite>();
            // Every created sprite is a child of the tile, so it moves and deactivates with the
            // tile.
            newSprite.transform.parent = this.transform;

            // Set name and position
            newSprite.transform.localPosition = localPosition;
            newSprite.gameObject.name = name;

            // An empty name leaves the prefab's default sprite; the stone overlay and dirt texture
            // are created this way and assigned a sprite later.
            if (spriteName != null && spriteName != string.Empty)
            {
                newSprite.SetSprite(spriteName);
            }

            return newSprite;
        }
    }
}

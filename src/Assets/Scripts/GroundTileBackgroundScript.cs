/*
 * Holds a ground tile's background sprite and its four wall colliders. CreateStoneBackground adds
 * a stone underlay sprite as a child of the tile.
 */
using UnityEngine;

namespace Dig
{
    public class GroundTileBackgroundScript : MonoBehaviour
    {
        public GameObject Prefab_DirtUnderlaySprite;
        public tk2dSprite BackgroundSprite;
        public BoxCollider2D WallNorth;
        public BoxCollider2D WallEast;
        public BoxCollider2D WallSouth;
        public BoxCollider2D WallWest;
        
        void Start()
        {
        }

        void Update()
        {
        }

        public void CreateStoneBackground(int y)
        { 
            tk2dSprite spr = Instantiate(Prefab_DirtUnderlaySprite).GetComponent<tk2dSprite>();
            spr.transform.parent = transform;

            // Depth comes from the row: y 10 gives local z -0.001, so each row sits at a slightly
            // different z.
            spr.transform.localPosition = new Vector3(0, 0, y * -0.0001f);

            spr.SetSprite("Dirt_Stone-BG-01");
        }
    }
}

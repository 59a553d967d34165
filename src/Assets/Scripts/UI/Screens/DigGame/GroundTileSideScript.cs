/*
 * Builds the art for one side of a ground tile. Setup moves the boundary sprite to the left or
 * right edge, then adds child sprites for the edge shadow, the dirt, stone or lava fill, and a
 * stone mask and side shadow. Each child comes from CreateSprite, which instantiates
 * Prefab_DirtSprite under this object, so calling Setup again adds a second set on top.
 */
using UnityEngine;
using Dig.Common;

namespace Dig 
{	
	public class GroundTileSideScript : MonoBehaviour {
		public tk2dSprite boundary;
		public GameObject Prefab_DirtSprite;
		
		void Start () {
		
		}
		
		void Update () {
		}


		/// <summary>
		/// isLight picks the 02 or L art over 01 or D for the boundary, shadow and dirt, but the
		/// stone mask takes the opposite letter. Stone and lava tiles get no edge shadow.
		/// </summary>
		public void Setup( bool isLeft, bool showDirt, bool isLight, bool isStone, bool isLava, bool isStoneOrLavaUnderneath, int y ) {
			if( isLeft ) {
				boundary.SetSprite("Dirt_Boundary-LHS-"+(isLight ? "02" : "01") );
				boundary.transform.localPosition = new Vector3(-Utils.GroundTileSize / 2, boundary.transform.localPosition.y, boundary.transform.localPosition.z);
				if (!isStone && !isLava)
				{
					CreateSprite("BoundaryShadowTest", "Dirt_Boundary-Shadow-LHS-"+(isLight ? "02" : "01"), Prefab_DirtSprite, new Vector3(-Utils.GroundTileSize / 2, 0f, -0.005f));
				}
			} else {
				boundary.SetSprite("Dirt_Boundary-RHS-"+(isLight ? "02" : "01") );
				boundary.transform.localPosition = new Vector3(Utils.GroundTileSize / 2, boundary.transform.localPosition.y, boundary.transform.localPosition.z);
				if (!isStone && !isLava)
				{
					CreateSprite("BoundaryShadow", "Dirt_Boundary-Shadow-RHS-"+(isLight ? "02" : "01"), Prefab_DirtSprite, new Vector3(Utils.GroundTileSize / 2, 0f, -0.005f));
				}
			}

			if (showDirt)
			{
				if(!isStone && !isLava)
				{
					CreateSprite("Dirt", "Dirt_Dirt-"+(isLight ? "L" : "D"), Prefab_DirtSprite, new Vector3(0f, 0f, 0f));
				}
				else
				{
					if(isStone)
					{
						// The depth depends on the row: y = 10 gives z = -0.009 and y = 20 gives
						// -0.008, so stone in different rows sits at different depths.
						CreateSprite("Stone", "Dirt_Stone-01", Prefab_DirtSprite, new Vector3(0f, 0f, -0.01f + (y * 0.0001f)));
					}
					else if(isLava)
					{
						CreateSprite("Stone", "Dirt_Stone-Lava-01", Prefab_DirtSprite, new Vector3(0f, 0f, -0.01f + (y * 0.0001f)));
					}
					// The mask and side shadow below are added only when isStoneOrLavaUnderneath
					// is false.
					if(!isStoneOrLavaUnderneath)
					{
						CreateSprite("StoneMask", "Dirt_Mask-Stone-"+(isLight ? "D" : "L" ), Prefab_DirtSprite, new Vector3(0f, -40f, -0.004f) );
					}
					if(!isStoneOrLavaUnderneath)
					{
						CreateSprite("StoneShadow", "Dirt_Stone-Side-Shadow-"+(isLight ? "02" : "01"), Prefab_DirtSprite, new Vector3(0f, 0f, -0.011f));
					}
				}
			}
		}
		

		/// <summary>
		/// The sprite is parented before localPosition is set, so the position is relative to this
		/// tile side.
		/// </summary>
		private void CreateSprite(string name, string spriteName, GameObject spritePrefab, Vector3 localPosition)
		{
			tk2dSprite newSprite = Instantiate(spritePrefab).GetComponent<tk2dSprite>();
				
			newSprite.transform.parent = transform;
			newSprite.transform.localPosition = localPosition;
			newSprite.gameObject.name = name;
			newSprite.SetSprite(spriteName);
		}
	}
}

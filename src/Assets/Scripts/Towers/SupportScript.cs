using UnityEngine;
using Dig.Common;

namespace Dig
{
	/// <summary>
	/// A support tower: it gives its bonus to the towers beside it, joined to each by a bridge with a pulsing beam
	/// </summary>
	public class SupportScript : MonoBehaviour
	{
		[SerializeField]
		private tk2dSprite BaseSprite;

		// One bridge a side, turned so that its local y points from the support to the tile beside it;
		// its two beam pulses are its children and travel along that y
		[SerializeField]
		private tk2dSprite NorthBridge;

		[SerializeField]
		private tk2dSprite NorthBeam1;

		[SerializeField]
		private tk2dSprite NorthBeam2;

		[SerializeField]
		private tk2dSprite EastBridge;

		[SerializeField]
		private tk2dSprite EastBeam1;

		[SerializeField]
		private tk2dSprite EastBeam2;

		[SerializeField]
		private tk2dSprite SouthBridge;

		[SerializeField]
		private tk2dSprite SouthBeam1;

		[SerializeField]
		private tk2dSprite SouthBeam2;

		[SerializeField]
		private tk2dSprite WestBridge;

		[SerializeField]
		private tk2dSprite WestBeam1;

		[SerializeField]
		private tk2dSprite WestBeam2;

		public Utils.SupportType Type;

		/// <summary>
		/// Stands the support on the tile, in the tiles' frame under parent, and marks the tile as holding it
		/// </summary>
		public void Activate(Utils.SupportType type, GroundTileScript gts, Transform parent)
		{
			Type = type;

			transform.parent = parent;
			transform.localPosition = new Vector3(gts.Position.x, gts.Position.y, 0f);

			gts.SetCurrentSupport(this);

			BaseSprite.SetSprite("Towers_Support-" + Type.ToString());

			SetupBridge(NorthBridge, NorthBeam1, NorthBeam2);
			SetupBridge(EastBridge, EastBeam1, EastBeam2);
			SetupBridge(SouthBridge, SouthBeam1, SouthBeam2);
			SetupBridge(WestBridge, WestBeam1, WestBeam2);
		}

		public bool IsActive()
		{
			return gameObject.activeSelf;
		}

		public void SetNorthAttached(bool attached, bool largeTower)
		{
			SetAttached(NorthBridge, attached, largeTower);
		}

		public void SetEastAttached(bool attached, bool largeTower)
		{
			SetAttached(EastBridge, attached, largeTower);
		}

		public void SetSouthAttached(bool attached, bool largeTower)
		{
			SetAttached(SouthBridge, attached, largeTower);
		}

		public void SetWestAttached(bool attached, bool largeTower)
		{
			SetAttached(WestBridge, attached, largeTower);
		}

		public void UpdateNorthBridgeSize(bool largeTower)
		{
			SetBridgeSize(NorthBridge, largeTower);
		}

		public void UpdateEastBridgeSize(bool largeTower)
		{
			SetBridgeSize(EastBridge, largeTower);
		}

		public void UpdateSouthBridgeSize(bool largeTower)
		{
			SetBridgeSize(SouthBridge, largeTower);
		}

		public void UpdateWestBridgeSize(bool largeTower)
		{
			SetBridgeSize(WestBridge, largeTower);
		}

		/// <summary>
		/// Moves the two pulses along every bridge; the positions are along a bridge, out from the support
		/// </summary>
		public void UpdateBeamPulse(Vector3 position1, Vector3 position2)
		{
			NorthBeam1.transform.localPosition = position1;
			NorthBeam2.transform.localPosition = position2;
			EastBeam1.transform.localPosition = position1;
			EastBeam2.transform.localPosition = position2;
			SouthBeam1.transform.localPosition = position1;
			SouthBeam2.transform.localPosition = position2;
			WestBeam1.transform.localPosition = position1;
			WestBeam2.transform.localPosition = position2;
		}

		private void SetupBridge(tk2dSprite bridge, tk2dSprite beam1, tk2dSprite beam2)
		{
			beam1.SetSprite("Towers_Support-" + Type.ToString() + "-Beam");
			beam2.SetSprite("Towers_Support-" + Type.ToString() + "-Beam");
			bridge.gameObject.SetActive(false);
		}

		private void SetAttached(tk2dSprite bridge, bool attached, bool largeTower)
		{
			if (attached)
			{
				SetBridgeSize(bridge, largeTower);
			}

			bridge.gameObject.SetActive(attached);
		}

		// A large tower's base reaches further, so its bridge is shorter
		private void SetBridgeSize(tk2dSprite bridge, bool largeTower)
		{
			bridge.SetSprite("Towers_Support-" + Type.ToString() + "-Bridge-" + (largeTower ? "Large" : "Small"));
		}
	}
}

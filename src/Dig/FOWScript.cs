/*
 * Moves an overlay down the play field one row at a time and fades its two sprite layers. MoveDown
 * snaps the object to the height of a given row and can play a small dust burst; MoveDownBoss
 * shifts it three tiles further and plays the large burst. EnterDigMode and ExitDigMode only set a
 * target alpha for Overlay_Mid, and Update then steps the colour toward that target each frame.
 * Update also applies a timed slide and an ice fade while their flags are set. All of Update's
 * work is skipped while the game is paused.
 */
using Dig.Common;

namespace Dig {
	public class FOWScript : UnityEngine.MonoBehaviour {	
		public UnityEngine.ParticleSystem IceDustEffectSmall;
		public UnityEngine.ParticleSystem IceDustEffectLarge;
		public UnityEngine.ParticleSystem IceFogPortal;
	
		public tk2dSlicedSprite Overlay_Ice;
		public tk2dSlicedSprite Overlay_Mid;
	
		/// <summary>
		/// Row index the overlay sits at. MoveDown compares against it, so asking for the current
		/// row again does nothing.
		/// </summary>
		public int Y;
		private UnityEngine.Vector3 startPosition = UnityEngine.Vector3.zero;
		private UnityEngine.Vector3 currentPosition = UnityEngine.Vector3.zero;
		private UnityEngine.Vector3 destinationPosition = UnityEngine.Vector3.zero;
		private bool movingDown = false;
		private bool fadeOut = false;
		private float distance = 0;
		private float fadeAlpha = 1f;
		private UnityEngine.Color fadeColor = new UnityEngine.Color(1f, 1f, 1f, 1f);
		/// <summary>
		/// Extra height added by MoveDown for the row just above BossY, and subtracted again by
		/// MoveDownBoss so the boss move lands three whole tiles lower.
		/// </summary>
		private float lastRowYOffset = 0;
		
		/// <summary>
		/// Target alpha for Overlay_Mid. While updateMid is set, Update steps midColor.a toward
		/// this value.
		/// </summary>
		private float midAlpha = 0.8f;
		private UnityEngine.Color midColor;
		private bool updateMid = false;

		void Awake() {
			
		}

		// Use this for initialization
		void Start() {
			// The current colour and the target both start at 0.8, so no mid fade runs until a dig
			// mode call changes the target.
			midAlpha = 0.8f;
			midColor = new UnityEngine.Color(1f, 1f, 1f, midAlpha);
			Overlay_Mid.color = midColor;
		}

		// Update is called once per frame
		void Update() {
			if (Utils.gameState.Paused) {
				return;
			}
			
			//game movement
			if (movingDown) {
				// With SpeedModifier 1, distance rises by deltaTime/2.5, so it reaches 1 after 2.5
				// seconds.
				this.distance += (UnityEngine.Time.deltaTime / 2.5f) * Utils.gameState.SpeedModifier;
				this.currentPosition.y = Mathfx.Hermite(this.currentPosition.y, this.destinationPosition.y, this.distance);
				this.transform.localPosition = this.currentPosition;
				
				// Unity's Vector3 equality allows a tiny tolerance, so the slide can end without
				// an exact float match.
				if (this.currentPosition == this.destinationPosition) {
					this.movingDown = false;
				}
			}
			
			//fade out ice
			if (this.fadeOut) {
				// Starting from 1, the fade lasts 3 seconds at SpeedModifier 1. Once fadeAlpha is
				// at or below 0, the object is deactivated, which also stops Update.
				this.fadeAlpha -= (UnityEngine.Time.deltaTime / 3.0f) * Utils.gameState.SpeedModifier;
				if (this.fadeAlpha > 0f) {
					this.fadeColor.a = Mathfx.Hermite(0f, 1.0f, this.fadeAlpha);
					this.Overlay_Ice.color = this.fadeColor;
				} else {
					this.gameObject.SetActive(false);
				}
			}

			// The step is deltaTime/2 and is not scaled by SpeedModifier. For example, 0.8 down to
			// 0.5 takes 0.6 seconds. On reaching the target, alpha is clamped to it and the flag
			// is cleared.
			if (this.updateMid) {
				if (this.midColor.a < this.midAlpha) {
					this.midColor.a += UnityEngine.Time.deltaTime / 2f;
					if (this.midColor.a >= this.midAlpha) {
						this.midColor.a = this.midAlpha;
						this.updateMid = false;
					}
				} else if (this.midColor.a > this.midAlpha) {
					this.midColor.a -= UnityEngine.Time.deltaTime / 2f;
					if (this.midColor.a <= this.midAlpha) {
						this.midColor.a = this.midAlpha;
						this.updateMid = false;
					}
				} else {
					this.updateMid = false;
				}
				this.Overlay_Mid.color = this.midColor;
			}
		}
		
		public void EnterDigMode() {
			// The dig-mode fade is skipped only when test mode and screenshot mode are both on.
			if (!Utils.TestMode || !Utils.TestMode_ScreenshotMode) {
				this.midAlpha = 0.5f;
				this.updateMid = true;
			}
		}

		public void ExitDigMode() {
			//higher darkness on return to norm
			this.midAlpha = 0.85f;
			this.updateMid = true;
		}

		public void ShowPortalFog(float x, bool isBoss) {
			// Fog is placed at y 10 for a boss and at -20 otherwise. Its x comes from the caller
			// and its z is kept.
			this.IceFogPortal.transform.localPosition = new UnityEngine.Vector3(x, (isBoss ? 10 : -20), this.IceFogPortal.transform.localPosition.z);
			this.IceFogPortal.Play();
		}

		public void HidePortalFog() {
			this.IceFogPortal.Stop();
		}

		public void MoveDown(int newY, int newX, bool animate) {
			if (this.Y != newY) {
				this.Y = newY;
				// Row Y's top edge is measured down from 262. For example, with a tile size of 64
				// and Y = 2, this gives 262 - 3*64 = 70.
				float adjustY = 262 - ((float)this.Y + 1) * Utils.GroundTileSize;
				if (this.Y == Utils.gameState.BossY - 1) {
					//final boss tile, needs added height
					adjustY += this.lastRowYOffset;
				}

				this.transform.localPosition = new UnityEngine.Vector3(this.transform.localPosition.x, 
					adjustY, 
					this.transform.localPosition.z);

				if (animate) {
					this.ShowIceBreakEffect(newX, false);
				}
			}
		}

		public void ShowIceBreakEffect(int x, bool bossBreak) {
			if (bossBreak) {
				this.IceDustEffectLarge.Play();
			} else {
				this.IceDustEffectSmall.Play();
			}
		}

		public void MoveDownBoss(int newX) {
			// A relative move, so it must follow MoveDown. It drops three tiles and removes the
			// lastRowYOffset that MoveDown added.
			this.transform.localPosition += new UnityEngine.Vector3(0f, (Utils.GroundTileSize * -3f) - this.lastRowYOffset, 0f);
			this.ShowIceBreakEffect(newX, true);
		}
	}
}

/*
 * Dresses one row of a boss cavern. SetY picks light or dark dirt sprites from the row's parity
 * for the roof pieces and the dug opening, and shifts the background rows on light rows. SetDug
 * shows the opening at a given x, hides the roof piece in that column, and stops and hides the two
 * fog particle systems.
 */
using UnityEngine;


namespace Dig
{
    public class BossTileScript : MonoBehaviour {
        public int Y;
        public tk2dSprite DugSprite;

        public GameObject[] Roof;

        public GameObject BackgroundRow0_Dark;
        public GameObject BackgroundRow1_Light;
        public GameObject BackgroundRow2_Dark;
        public GameObject BackgroundRow3_Light;

        public Vector3 Position
        {
            get { 
                return transform.localPosition; 
            }
            set { 
                transform.localPosition = value; 
            }
        }

    	void Awake() {

        }

        void Start() {
            DugSprite.gameObject.SetActive(false);
        }

        void Update() {
        
        }

        public void SetY(int y) {
            this.Y = y;

            SetRoofSprite("Roof00", this.Y);
            SetRoofSprite("Roof01", this.Y);
            SetRoofSprite("Roof02", this.Y);
            SetRoofSprite("Roof03", this.Y);
            SetRoofSprite("Roof04", this.Y);
            SetRoofSprite("RoofLeft", this.Y);
            SetRoofSprite("RoofRight", this.Y);

            DugSprite.SetSprite("Dirt_Cavern-Opening-" + LorD(y));

            // Light rows move the dark background rows down 100 and the light ones up 100. The
            // shift is relative to the current position, so a repeated call on a light row moves
            // them another 100.
            if(LorD(y)== "L")
            {
                this.BackgroundRow0_Dark.transform.localPosition -= new Vector3(0,100,0);
                this.BackgroundRow1_Light.transform.localPosition += new Vector3(0,100,0);
                this.BackgroundRow2_Dark.transform.localPosition -= new Vector3(0,100,0);
                this.BackgroundRow3_Light.transform.localPosition += new Vector3(0,100,0);
            }
        }

        private void SetRoofSprite(string name, int y) {
            // Each named child must exist under this tile, or FindChild returns null and the
            // GetComponent call fails.
            transform.FindChild(name).GetComponent<tk2dSprite>().SetSprite("Dirt_Cavern-Dirt-Top-" + LorD(y));
        }

        private string LorD(int y) {
            // Even rows are light and odd rows dark; for example, y = 3 gives
            // "Dirt_Cavern-Opening-D". A negative odd y has remainder -1 and also maps to "D".
            return y % 2 == 0 ? "L" : "D";
        }

        public void SetDug(bool dug, int xColumn, float xPosition) {

            if (dug) {
                this.DugSprite.transform.localPosition = new Vector3(xPosition, this.DugSprite.transform.localPosition.y, this.DugSprite.transform.localPosition.z);
                this.DugSprite.gameObject.SetActive(true);
                // xColumn must be a valid index into Roof.
                this.Roof[xColumn].SetActive(false);

                transform.FindChild("BossFogLeft").GetComponent<ParticleSystem>().Stop();
                transform.FindChild("BossFogRight").GetComponent<ParticleSystem>().Stop();
                transform.FindChild("BossFogLeft").gameObject.SetActive(false);
                transform.FindChild("BossFogRight").gameObject.SetActive(false);
            } else {
                // Un-digging only hides the opening; roof pieces and fog are left as they were.
                this.DugSprite.gameObject.SetActive(false);
            }
        }
    }
}

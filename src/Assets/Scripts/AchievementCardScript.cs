/*
 * Displays one achievement as a card in a scrolling list. SetupAchievement binds the card to an
 * entry of Utils.AchievementList by index, points its title and description at localisation terms
 * built from that entry's key, and then calls RefreshAchievement. RefreshAchievement picks a
 * coloured or grey icon and a border tint from the player's unlock table. HideIfOffScreen
 * deactivates the card when it falls outside a vertical band around its parent, and SetAsLastItem
 * creates a bottom border on first use.
 */
using UnityEngine;
using Dig.Common;

namespace Dig {
    public class AchievementCardScript : MonoBehaviour {
        public float Height = 110;
        public int Index = -1;
        public GameObject Prefab_BottomBorder;

        public I2.Loc.Localize CardTitle;
        public tk2dSprite CardIcon;
        public tk2dSprite IconBorder;
        public I2.Loc.Localize AchievementDescription;

        private GameObject bottomBorder;
        private AchievementDefinition achievementDefinition;
        
    	void Awake() {
        }

        void Start() {
        }

        void Update() {
        }

        public void SetupAchievement(int index) {
            this.Index = index;

            this.achievementDefinition = Utils.AchievementList[index];

            CardTitle.SetTerm("Achievement/"+achievementDefinition.Key+"_Name");
            AchievementDescription.SetTerm("Achievement/"+achievementDefinition.Key+"_Desc");

            this.RefreshAchievement();
        }

        public void RefreshAchievement() {
            if (this.achievementDefinition != null) {

                // A key missing from AchievementUnlocks counts as locked, and checking ContainsKey
                // first avoids a failed dictionary lookup for achievements never recorded.
                bool unlocked = Utils.playerData.AchievementUnlocks.ContainsKey(achievementDefinition.Key) && Utils.playerData.AchievementUnlocks[achievementDefinition.Key];

                this.CardIcon.SetSprite("Achievements_"+achievementDefinition.Key+(unlocked ? "" : "_Grey"));

                this.IconBorder.color = unlocked ? new Color(0.95f, 0.8f, 0.45f) : new Color(0.71f, 0.67f, 0.63f);

            }
        }

        public void Hide() {
            this.gameObject.SetActive(false);
        }
        public void HideIfOffScreen() {
            // The card spans from its top y down to y minus Height in its parent's space. For
            // example, a card at 560 with Height 110 has its bottom at 450 and stays shown, while
            // one whose top is at -550 is hidden.
            if (transform.parent.localPosition.y + transform.localPosition.y < -500 || transform.parent.localPosition.y + (transform.localPosition.y - Height) > 500) {
                Hide();
            } else {
                Show();
            }
        }
        public void Show() {
            this.gameObject.SetActive(true);
        }

        public void SetAsLastItem(bool lastItem) {

            if (bottomBorder == null) {
                // The border is created only on the first call and reused afterwards; the line
                // after the block places it at the card's bottom edge, offset slightly on z.
                bottomBorder = GameObject.Instantiate(Prefab_BottomBorder);
                bottomBorder.gameObject.transform.parent = this.transform;
                bottomBorder.gameObject.transform.localPosition = Vector3.zero;
            }
            bottomBorder.transform.localPosition = new Vector3(0, -Height, -0.0001f);
        }
    }

}

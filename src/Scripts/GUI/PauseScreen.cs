/*
 * Runs the pause popup: showing and hiding go through a PopupDialog, and a cycling tip display
 * reads and writes the tip index kept in the shared player save. UpdateSettingSprites swaps the
 * sound, music and vibration icons to match the flags in player data.
 */
using UnityEngine;
using Dig.Common;
using TMPro;
using I2.Loc;

namespace Dig
{
    public class PauseScreen : MonoBehaviour
    {
        public PopupDialog PopupScript;

        public tk2dSprite SoundSprite;
        public tk2dSprite MusicSprite;
        public tk2dSprite VibrateSprite;

        public TextMeshPro TipTitle;
        public Localize TipText;

        void Awake()
        {

        }

        void Start()
        {
            // Hidden without animation at startup, so the screen appears only through Show.
            Hide(false);
        }

        void Update()
        {

        }

        public void Show(bool animate)
        {
            PopupScript.Show(animate);
            UpdateTipText();
        }

        public void Hide(bool animate)
        {
            PopupScript.Hide(animate);
        }

        public void ShowNextTip()
        {
            // Tips wrap around: with 10 tips, next from 10 goes to 1 and previous from 1 goes to
            // 10.
            Utils.playerSave.LastTipMessage++;
            if (Utils.playerSave.LastTipMessage > Utils.NumberOfTipMessages) { Utils.playerSave.LastTipMessage = 1; }
            UpdateTipText();
        }

        public void ShowPreviousTip()
        {
            Utils.playerSave.LastTipMessage--;
            if (Utils.playerSave.LastTipMessage < 1) { Utils.playerSave.LastTipMessage = Utils.NumberOfTipMessages; }
            UpdateTipText();
        }

        public void UpdateSettingSprites()
        {
            SoundSprite.SetSprite((Utils.playerData.PlaySounds ? "Menu_Icon_Sound_On" : "Menu_Icon_Sound_Off"));
            MusicSprite.SetSprite((Utils.playerData.PlayMusic ? "Menu_Icon_Music_On" : "Menu_Icon_Music_Off"));
            VibrateSprite.SetSprite((Utils.playerData.PlayVibrations ? "Menu_Icon_Vibrate_On" : "Menu_Icon_Vibrate_Off"));            
        }

        private void UpdateTipText()
        {
            // An index of zero or below is clamped to the first tip before any text is built.
            if (Utils.playerSave.LastTipMessage < 1) { Utils.playerSave.LastTipMessage = 1; }
            // Example: title is the localized Tip label plus "3/10"; the body term is "Tip/Tip_"
            // followed by the index padded by ZeroPadInt to width 2.
            TipTitle.text = LocalizationManager.GetTermTranslation("Label/Tip") + " " + Utils.playerSave.LastTipMessage.ToString() + "/" + Utils.NumberOfTipMessages.ToString();
            TipText.SetTerm("Tip/Tip_" + Utils.ZeroPadInt(Utils.playerSave.LastTipMessage, 2));
        }
    }
}

/*
 * Plays the game's music, ambient environment loop and one-shot sound effects from a single
 * component, with every AudioSource and filter assigned through serialized fields. Music changes
 * are deferred: when a track is already playing, the request is stored in nextTrack and Update
 * fades the current clip out frame by frame before loading the next clip from Resources. The
 * ambient loop is chosen by level number, and AdjustEnvironmentEffect then muffles and quietens it
 * from a vertical position, remembering that position so unpausing can restore it. Effects that
 * can overlap rotate through arrays of sources using per-array index fields and get randomized
 * pitch and volume. Every play path checks the player's sound or music settings, and gameplay
 * sounds also need a game state that is not muted.
 */
using UnityEngine;
using System.Collections;

namespace Dig.Common
{
    /// <summary>
    /// Play requests arrive through the public methods and Update performs only the two fades, so a
    /// queued music change completes only while this component keeps updating.
    /// </summary>
    public class GameAudioManager : MonoBehaviour
    {
        /// <summary>
        /// LoadAndPlayMusicTrack builds the resource path from the member name, so renaming a
        /// member changes which clip is loaded; None means no track is queued.
        /// </summary>
        public enum MusicTrack
        {
            None,
            Menu,
            Game,
            FinalWave,
            Victory,
            Defeat,
            Credits
        }
        /// <summary>
        /// Every member has a case in PlayMenuSound, and some members share one source there.
        /// </summary>
        public enum MenuSoundEffect
        {
            LoadingWoosh,
            LoadingClang,
            GetDiamonds,
            LevelButtonShield,
            Upgrade,
            Button,
            ButtonSmall,
            ButtonTab,
            ButtonLink,
            ButtonPage,
            WindowOpen,
            WindowClose,
            SurvivalScore,
            Notification,
        }
        /// <summary>
        /// PlayGameSound maps these to single sources, pooled sources, or random-pitch plays;
        /// several members share one sound.
        /// </summary>
        public enum GameSoundEffect
        {
            Dig,
            Dig_Ice,
            Dig_Tunnel,
            GateExplosion,
            CastleExplosion,
            DefenseTowerExplosion,
            Sell,
            PlaceTower,
            Upgrade,
            Splash,
            Burn,
            Trap_Click,
            IceShatter,
            WaveTextWhoosh,
            PortalOpen,
            PortalClose,
            ArmourDrop,
            Trap_Damage,
            Trap_Freeze,
            Trap_Acid,
            Trap_Sticky,
            Item_Repair,
            Item_Treasure,
            Item_Freeze,
            Enemy_SpeedUp,
            Enemy_SpawnIceBolt,
            Enemy_DestoryTower,
            Sheep,
        }

        // General Music and Sounds
        [SerializeField] AudioSource MUSIC;
        /// <summary>
        /// Turned off on every track load and switched on or off by EnabledMusicLowPassFilter,
        /// which also lowers the music volume.
        /// </summary>
        [SerializeField] AudioLowPassFilter MUSIC_Filter;
        [SerializeField] AudioSource ENVIRONEMENT;
        /// <summary>
        /// The cutoff frequency is driven by AdjustEnvironmentEffect from depth and reset to 22000
        /// when a new ambient loop starts.
        /// </summary>
        [SerializeField] AudioLowPassFilter ENVIRONEMENT_Filter;

        // Menu Sounds
        [SerializeField] AudioSource MENU_LoadingWhoosh;
        [SerializeField] AudioSource MENU_LoadingClang;
        [SerializeField] AudioSource MENU_GetDiamonds;
        [SerializeField] AudioSource SE_UI_Button;
        [SerializeField] AudioSource SE_UI_Button_Light;
        [SerializeField] AudioSource SE_UI_Click;
        [SerializeField] AudioSource SE_UI_Page;
        [SerializeField] AudioSource SE_UI_Window_Open;
        [SerializeField] AudioSource SE_UI_Window_Close;
        [SerializeField] AudioSource SE_Dig;
        [SerializeField] AudioSource SE_Dig_Ice;
        [SerializeField] AudioSource SE_Dig_Tunnel;
        [SerializeField] AudioSource SE_Sell;
        [SerializeField] AudioSource SE_PlaceTower;
        [SerializeField] AudioSource SE_Upgrade;
        [SerializeField] AudioSource SE_IceShatter;
        [SerializeField] AudioSource SE_WaveTextWhoosh;

        // Gameplay Sounds
        [SerializeField] AudioSource[] SE_EnemyKilledEffects;
        /// <summary>
        /// Each pooled array has an index of the next source to use; the play helpers wrap it to 0
        /// once it reaches the array length, so sources are used in turn, e.g. 0, 1, 2, 0 for
        /// three.
        /// </summary>
        int SE_EnemyKilled_Index;
        [SerializeField] AudioSource[] SE_EnemyBigKilledEffects;
        int SE_EnemyBigKilled_Index;
        [SerializeField] AudioSource[] SE_CastleExplosionEffects;
        int SE_StoneExplosion_Index;
        [SerializeField] AudioSource[] SE_SplashEffects;
        int SE_Splash_Index;
        [SerializeField] AudioSource[] SE_BurnEffects;
        int SE_Burn_Index;

        [SerializeField] AudioSource[] TOWER_Ice;
        int TOWER_Ice_Index;
        [SerializeField] AudioSource[] TOWER_Fire;
        int TOWER_Fire_Index;
        [SerializeField] AudioSource[] TOWER_Lightning;
        int TOWER_Lightning_Index;
        [SerializeField] AudioSource[] TOWER_Earth;
        int TOWER_Earth_Index;
        [SerializeField] AudioSource[] TOWER_Shock;
        int TOWER_Shock_Index;
        [SerializeField] AudioSource[] TOWER_Rapid;
        int TOWER_Rapid_Index;

        [SerializeField] AudioSource ENEMY_Armour;
        [SerializeField] AudioSource ENEMY_DestroyTower;
        [SerializeField] AudioSource ENEMY_SpawnIceBolt;
        [SerializeField] AudioSource ENEMY_SpeedUp;

        [SerializeField] AudioSource TRAP_Click;
        [SerializeField] AudioSource[] TRAP_Damage;
        int TRAP_Damage_Index;
        [SerializeField] AudioSource[] TRAP_Freeze;
        int TRAP_Freeze_Index;
        [SerializeField] AudioSource TRAP_Acid;
        [SerializeField] AudioSource TRAP_Sticky;

        [SerializeField] AudioSource ITEM_Freeze;
        [SerializeField] AudioSource ITEM_MissileTravelling;
        /// <summary>
        /// Number of missiles currently in flight; it keeps counting even with sounds off so the
        /// loop can be resumed later.
        /// </summary>
        int activeMissileCount;
        [SerializeField] AudioSource ITEM_FireballTravelling;
        /// <summary>
        /// Fireball counterpart of activeMissileCount, with the same counting rules.
        /// </summary>
        int activeFireballCount;

        // Survival Mode
        [SerializeField] AudioSource SE_SurvivalScore;

        // Portal Sounds
        [SerializeField] AudioSource SE_PortalOpen;
        [SerializeField] AudioSource SE_PortalClose;

        // Achievements
        [SerializeField] AudioSource SE_Notification;

        [SerializeField] AudioSource SE_Sheep;

        /// <summary>
        /// Multiplier on the per-frame music fade step; a full fade from maxMusicVolume takes 1 /
        /// fadeTrackSpeed seconds, e.g. 0.5 gives two seconds.
        /// </summary>
        float fadeTrackSpeed = 1f;
        bool fadeTrack = false;
        /// <summary>
        /// Chooses whether the queued track plays at once or is loaded paused once the fade ends.
        /// </summary>
        bool nextTrackAutoStart = true;
        /// <summary>
        /// Track to load when the current fade finishes; reset to None after it is loaded.
        /// </summary>
        MusicTrack nextTrack = MusicTrack.None;

        bool fadeEnvironmentSound = false;

        /// <summary>
        /// Last position given to AdjustEnvironmentEffect, reapplied by UnpauseEnvironmentEffects.
        /// </summary>
        float lastEnvironmentalY = 0;

        /// <summary>
        /// Starts at 0.4 but is replaced from GetMaxMusicVolume on each track load; it also scales
        /// the fade step.
        /// </summary>
        float maxMusicVolume = 0.4f;
        float maxEnvironmentVolume = 0.7f;
        /// <summary>
        /// Set by PlayEnvironmentSound; chapter 1 gets a higher filter cutoff in
        /// AdjustEnvironmentEffect.
        /// </summary>
        float currentChapter = 1;
        /// <summary>
        /// One shared generator for every pitch and volume variation in this class.
        /// </summary>
        System.Random random = new System.Random();

		void Awake()
        {

        }

		void Start()
        {

        }

		void Update()
		{
            // Each frame takes deltaTime * fadeTrackSpeed * maxMusicVolume off the volume, e.g.
            // with max 0.39 and speed 1 about 0.0065 at 60 fps; when the next step would reach
            // zero the source is silenced and stopped instead of going negative.
            if (fadeTrack)
            {
                if (MUSIC.volume - Time.deltaTime * fadeTrackSpeed * maxMusicVolume <= 0)
                {
                    fadeTrack = false;
                    MUSIC.volume = 0;
                    MUSIC.Stop();

                    // The queued track is loaded only if the music setting is on; otherwise the
                    // queue stays as it is and nothing plays.
                    if (nextTrack != MusicTrack.None && Dig.Common.Utils.playerData.PlayMusic)
                    {
                        LoadAndPlayMusicTrack(nextTrack, nextTrackAutoStart);
                        nextTrack = MusicTrack.None;
                    }
                }
                else
                {
                    MUSIC.volume -= Time.deltaTime * fadeTrackSpeed * maxMusicVolume;
                }
            }

            // The ambient fade uses a fixed speed of 0.5, so fading from maxEnvironmentVolume
            // takes two seconds.
            if (fadeEnvironmentSound)
            {
                if (ENVIRONEMENT.volume - Time.deltaTime * 0.5f * maxEnvironmentVolume <= 0)
                {
                    ENVIRONEMENT.volume = 0;
                    ENVIRONEMENT.Stop();
                    fadeEnvironmentSound = false;
                }
                else
                {
                    ENVIRONEMENT.volume -= Time.deltaTime * 0.5f * maxEnvironmentVolume;
                }
            }
		}

        /// <summary>
        /// When something is already playing, the switch is queued behind a one-second fade and
        /// finished by Update.
        /// </summary>
        public void PlayMusic(MusicTrack track)
        {
            if (MUSIC.isPlaying)
            {
                // unload
                fadeTrack = true;
                fadeTrackSpeed = 1f;
                nextTrack = track;
                nextTrackAutoStart = true;
            }
            else if (Dig.Common.Utils.playerData.PlayMusic || (Dig.Common.Utils.playerData.PlaySounds && track == MusicTrack.Credits))
            {
                LoadAndPlayMusicTrack(track, true);

                if (track == MusicTrack.Credits)
                {
                    // The credits clip starts 0.65 seconds in, skipping its opening.
                    MUSIC.time = 0.65f;
                }
            }
            else
            {
                PrepareMusic(track);
            }
        }

        /// <summary>
        /// Loads a track without letting it be heard, so UnpauseMusic can start it later; if a
        /// track is playing, it is queued with autoStart off behind a one-second fade.
        /// </summary>
        public void PrepareMusic(MusicTrack track)
        {
            if (MUSIC.isPlaying)
            {
                // unload
                fadeTrack = true;
                fadeTrackSpeed = 1f;
                nextTrack = track;
                nextTrackAutoStart = false;
            }
            else
            {
                LoadAndPlayMusicTrack(track, false);
            }
        }

        /// <summary>
        /// Callers reach this directly or through Update after a fade.
        /// </summary>
        void LoadAndPlayMusicTrack(MusicTrack track, bool autoStart)
        {
            if (MUSIC.isPlaying) MUSIC.Stop();
            // Releases the previous clip's asset before the next is loaded, so only one music clip
            // is held at a time.
            if (MUSIC.clip != null) Resources.UnloadAsset(MUSIC.clip);
            maxMusicVolume = GetMaxMusicVolume(track);
            // The path is "M_" plus the enum name, e.g. "M_FinalWave".
            MUSIC.clip = Resources.Load("M_" + track.ToString()) as AudioClip;
            MUSIC.volume = maxMusicVolume;
            // Every track loops except Defeat.
            MUSIC.loop = track != MusicTrack.Defeat;
            MUSIC.Play();
            // A new track always starts without the low-pass filter, even if one was enabled
            // before.
            MUSIC_Filter.enabled = false;

            if (!autoStart)
            {
                // The clip is started and then paused at once, which leaves it loaded and ready at
                // the beginning.
                PauseMusic();
            }
        }

        /// <summary>
        /// Sets no nextTrack, so the fade ends with silence unless a track was queued earlier and
        /// is still waiting.
        /// </summary>
        public void FadeOutMusic(float fadeSpeed)
        {
            fadeTrack = true;
            fadeTrackSpeed = fadeSpeed;
        }
        public void PauseMusic()
        {
            if(MUSIC.isPlaying)
                MUSIC.Pause();
        }
        public void UnpauseMusic()
        {
            // Checks only the music setting, unlike PlayMusic, which also lets the credits play
            // with sounds alone.
            if (Dig.Common.Utils.playerData.PlayMusic) MUSIC.Play();
        }
        /// <summary>
        /// As an iterator this does nothing unless started as a coroutine, for example through
        /// StartCoroutine.
        /// </summary>
        public IEnumerator UnpauseMusicDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);
            UnpauseMusic();
        }

        public void EnabledMusicLowPassFilter(bool enable)
        {
            MUSIC_Filter.enabled = enable;
            // 0.25 is below every per-track maximum, so the filtered music is also quieter;
            // turning the filter off restores the current track's maximum.
            MUSIC.volume = enable ? 0.25f : maxMusicVolume;
        }
        float GetMaxMusicVolume(MusicTrack track)
        {
            switch(track)
            {
                case MusicTrack.Menu: return 0.39f;
                case MusicTrack.Game: return 0.39f;
                case MusicTrack.FinalWave: return 0.43f;
                case MusicTrack.Victory: return 0.37f;
                case MusicTrack.Defeat: return 0.37f;
                case MusicTrack.Credits: return 0.48f;
            }

            // None and any track not listed fall back to 0.39.
            return 0.39f;
        }

        /// <summary>
        /// Level ranges map to chapters: 0 or less is chapter 0, 1 to 15 chapter 1, 16 to 30
        /// chapter 2, 31 to 45 chapter 3, 46 to 60 chapter 4, 61 to 72 chapter 5; above 72 the
        /// previous clip, volume and chapter stay.
        /// </summary>
        public void PlayEnvironmentSound(int levelNumber)
        {
            // Cancels a running fade so Update does not stop the newly started loop.
            fadeEnvironmentSound = false;

            if (levelNumber <= 0)
            {
                ENVIRONEMENT.clip = Resources.Load("ENV_Chapter00") as AudioClip;
                maxEnvironmentVolume = 0.15f;
                currentChapter = 0;
            }
            else if (levelNumber <= 15)
            {
                ENVIRONEMENT.clip = Resources.Load("ENV_Chapter01") as AudioClip;
                maxEnvironmentVolume = 0.2f;
                currentChapter = 1;
            }
            else if (levelNumber <= 30)
            {
                ENVIRONEMENT.clip = Resources.Load("ENV_Chapter02") as AudioClip;
                maxEnvironmentVolume = 0.5f;
                currentChapter = 2;
            }
            else if (levelNumber <= 45)
            {
                ENVIRONEMENT.clip = Resources.Load("ENV_Chapter03") as AudioClip;
                maxEnvironmentVolume = 0.8f;
                currentChapter = 3;
            }
            else if (levelNumber <= 60)
            {
                ENVIRONEMENT.clip = Resources.Load("ENV_Chapter04") as AudioClip;
                maxEnvironmentVolume = 0.5f;
                currentChapter = 4;
            }
            else if (levelNumber <= 72)
            {
                ENVIRONEMENT.clip = Resources.Load("ENV_Chapter05") as AudioClip;
                maxEnvironmentVolume = 1f;
                currentChapter = 5;
            }

            // With sounds off the clip is assigned but not started; UnpauseEnvironmentEffects can
            // start it later.
            if (Dig.Common.Utils.playerData.PlaySounds)
            {
                ENVIRONEMENT.volume = maxEnvironmentVolume;
                ENVIRONEMENT.Play();
                // 22000 leaves the filter effectively open, matching the surface setting in
                // AdjustEnvironmentEffect.
                ENVIRONEMENT_Filter.cutoffFrequency = 22000;
            }
        }

        /// <summary>
        /// Update performs the fade and clears the flag when the source stops.
        /// </summary>
        public void FadeEnvironmentSound()
        {
            fadeEnvironmentSound = true;
        }

        /// <summary>
        /// Also pauses the missile and fireball travel sounds but keeps their counters, so
        /// unpausing knows whether to restart them.
        /// </summary>
        public void PauseEnvironmentEffects()
        {
            if (ENVIRONEMENT.isPlaying)
                ENVIRONEMENT.Pause();

            if (ITEM_MissileTravelling.isPlaying)
                ITEM_MissileTravelling.Pause();

            if(ITEM_FireballTravelling.isPlaying)
                ITEM_FireballTravelling.Pause();
        }
        public void UnpauseEnvironmentEffects()
        {
            // Nothing restarts with sounds off, and the saved depth is reapplied because the
            // filter and volume may have changed while paused.
            if (Dig.Common.Utils.playerData.PlaySounds)
            {
                ENVIRONEMENT.Play();
                AdjustEnvironmentEffect(lastEnvironmentalY);

                if (activeMissileCount > 0)
                    ITEM_MissileTravelling.Play();

                if (activeFireballCount > 0)
                    ITEM_FireballTravelling.Play();
            }
        }

        /// <summary>
        /// Maps a vertical position to a filter cutoff and volume in bands that join smoothly: at
        /// or above 0 it is fully open; from 0 to -100 the cutoff falls from 22000 to 5000, to -350
        /// it falls to 800, to -600 it falls to 300, to -750 it holds at 300, and to -1000 the
        /// volume falls to zero.
        /// </summary>
        public void AdjustEnvironmentEffect(float y)
        {
            lastEnvironmentalY = y;

            if (y >= 0)
            {
                ENVIRONEMENT.volume = maxEnvironmentVolume;
                ENVIRONEMENT_Filter.cutoffFrequency = 22000;
            }
            else if (y > -100)
            {
                // Here (100 - -y) is 100 + y, so y = -50 gives 0.5 and a cutoff of 5000 + 8500 =
                // 13500.
                y = (100 - -y) / 100;
                ENVIRONEMENT.volume = maxEnvironmentVolume;
                ENVIRONEMENT_Filter.cutoffFrequency = 5000 + y * 17000;
            }
            else if (y > -350)
            {
                // The band runs from 1 at -100 to 0 at -350; y = -225 gives 0.5 and a cutoff of
                // 800 + 2100 = 2900.
                y = (250 - (-y - 100)) / 250;
                ENVIRONEMENT.volume = maxEnvironmentVolume;
                ENVIRONEMENT_Filter.cutoffFrequency = 800 + y * 4200;
            }
            else if (y > -600)
            {
                // The band runs from 1 at -350 to 0 at -600; y = -475 gives 0.5 and a cutoff of
                // 550.
                y = (250 - (-y - 350)) / 250;
                ENVIRONEMENT.volume = maxEnvironmentVolume;
                ENVIRONEMENT_Filter.cutoffFrequency = 300 + y * 500;
            }
            else if (y > -750)
            {
                ENVIRONEMENT.volume = maxEnvironmentVolume;
                ENVIRONEMENT_Filter.cutoffFrequency = 300;
            }
            else if (y > -1000)
            {
                // Only the volume changes here; y = -875 gives 0.5 and half of
                // maxEnvironmentVolume.
                y = (250 - (-y - 750)) / 250;
                ENVIRONEMENT.volume = maxEnvironmentVolume * y;
                ENVIRONEMENT_Filter.cutoffFrequency = 300;
            }
            else
            {
                ENVIRONEMENT.volume = 0;
                ENVIRONEMENT_Filter.cutoffFrequency = 300;
            }

            // Applied after every band, so chapter 1 ranges from 1100 at depth to 22800 at the
            // surface.
            if(currentChapter == 1) ENVIRONEMENT_Filter.cutoffFrequency += 800;
        }

        public void StopEnvironmentEffects()
        {
            ENVIRONEMENT.Stop();
            // Zeroes the missile and fireball counters as well, so a later unpause does not
            // restart them.
            ForceStopLoopingSounds();
        }

        public void PlayMenuSound(MenuSoundEffect effect)
        {
            // Menu sounds check only the sound setting, not the game state, so they work outside a
            // game.
            if (Dig.Common.Utils.playerData.PlaySounds)
            {
                switch (effect)
                {
                    case MenuSoundEffect.Button:
                        SE_UI_Button.Play();
                        break;
                    case MenuSoundEffect.ButtonSmall:
                        // ButtonSmall and ButtonTab share the light button source.
                        SE_UI_Button_Light.Play();
                        break;
                    case MenuSoundEffect.ButtonTab:
                        SE_UI_Button_Light.Play();
                        break;
                    case MenuSoundEffect.ButtonLink:
                        SE_UI_Click.Play();
                        break;
                    case MenuSoundEffect.ButtonPage:
                        SE_UI_Page.Play();
                        break;
                    case MenuSoundEffect.WindowOpen:
                        SE_UI_Window_Open.Play();
                        break;
                    case MenuSoundEffect.WindowClose:
                        SE_UI_Window_Close.Play();
                        break;
                    case MenuSoundEffect.LoadingWoosh:
                        MENU_LoadingWhoosh.Play();
                        break;
                    case MenuSoundEffect.LoadingClang:
                        MENU_LoadingClang.Play();
                        break;
                    case MenuSoundEffect.Upgrade:
						SE_Upgrade.Play();
                        break;
                    case MenuSoundEffect.GetDiamonds:
                        // GetDiamonds and LevelButtonShield use the sell source.
                        SE_Sell.Play();
                        break;
                    case MenuSoundEffect.LevelButtonShield:
                        SE_Sell.Play();
                        break;
                    case MenuSoundEffect.SurvivalScore:
                        SE_SurvivalScore.Play();
                        break;
                    case MenuSoundEffect.Notification:
                        SE_Notification.Play();
                        break;
                }
            }
        }

        public void PlayGameSound(GameSoundEffect effect)
        {
            // Gameplay sounds need sounds on, a game state present and game audio not muted in it;
            // otherwise every request is silently dropped.
            if (Dig.Common.Utils.playerData.PlaySounds && Dig.Common.Utils.gameState != null && !Dig.Common.Utils.gameState.MuteGameAudio)
            {
                switch (effect)
                {
                    case GameSoundEffect.Dig:
                        // random.Next(0, 21) gives 0 to 20, so the pitch falls between 0.8 and 1.0
                        // in steps of 0.01.
                        SE_Dig.pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
                        SE_Dig.Play();
                        break;
                    case GameSoundEffect.Dig_Ice:
                        SE_Dig_Ice.Play();
                        break;
                    case GameSoundEffect.Dig_Tunnel:
                        SE_Dig_Tunnel.pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
                        SE_Dig_Tunnel.Play();
                        break;
                    case GameSoundEffect.Splash:
                        PlaySplashSound();
                        break;
                    case GameSoundEffect.Burn:
                        PlayBurnSound();
                        break;
                    case GameSoundEffect.WaveTextWhoosh:
                        SE_WaveTextWhoosh.Play();
                        break;
                    case GameSoundEffect.Trap_Damage:
                        PlayTrapExplosionSound();
                        break;
                    case GameSoundEffect.Trap_Freeze:
                        PlayTrapFreezeSound();
                        break;
                    case GameSoundEffect.Trap_Acid:
						TRAP_Acid.Play();
                        break;
                    case GameSoundEffect.Trap_Sticky:
						TRAP_Sticky.Play();
                        break;
                    case GameSoundEffect.Trap_Click:
						TRAP_Click.Play();
                        break;
                    case GameSoundEffect.ArmourDrop:
						ENEMY_Armour.Play();
                        break;
                    case GameSoundEffect.DefenseTowerExplosion:
                        // Tower destruction reuses the trap explosion pool.
                        PlayTrapExplosionSound();
                        break;
                    case GameSoundEffect.CastleExplosion:
                        // Castle and gate explosions share the stone explosion pool.
                        PlayStoneExplosionSound();
                        break;
                    case GameSoundEffect.GateExplosion:
                        PlayStoneExplosionSound();
                        break;
                    case GameSoundEffect.Sell:
                        SE_Sell.Play();
                        break;
                    case GameSoundEffect.PlaceTower:
                        SE_PlaceTower.Play();
                        break;
                    case GameSoundEffect.Upgrade:
                        SE_Upgrade.Play();
                        break;
                    case GameSoundEffect.IceShatter:
                        SE_IceShatter.Play();
                        break;
                    case GameSoundEffect.Item_Freeze:
						ITEM_Freeze.Play();
                        break;
                    case GameSoundEffect.PortalOpen:
                        SE_PortalOpen.Play();
                        break;
                    case GameSoundEffect.PortalClose:
                        // Setting time before Play skips the start of the clip, here 0.6 seconds;
                        // the speed-up and tower-destroy sounds below do the same with 1.4 and 0.2
                        // seconds.
                        SE_PortalClose.time = 0.6f;
                        SE_PortalClose.Play();
                        break;
                    case GameSoundEffect.Enemy_SpeedUp:
						ENEMY_SpeedUp.time = 1.4f;
						ENEMY_SpeedUp.Play();
                        break;
                    case GameSoundEffect.Enemy_SpawnIceBolt:
						ENEMY_SpawnIceBolt.Play();
                        break;
                    case GameSoundEffect.Enemy_DestoryTower:
						ENEMY_DestroyTower.time = 0.2f;
						ENEMY_DestroyTower.Play();
                        break;
                    case GameSoundEffect.Sheep:
                        // Next(0, 11) narrows the sheep pitch to 0.9 to 1.0.
                        SE_Sheep.pitch = (random.Next(0, 11) * 0.01f) + 0.9f;
                        SE_Sheep.Play();
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same gating as PlayGameSound and picks a sound by enemy type and, for some
        /// types, by level.
        /// </summary>
        public void PlayEnemyKilledSound(Dig.Common.Utils.EnemyType enemyType, int level)
        {
            if (Dig.Common.Utils.playerData.PlaySounds && Dig.Common.Utils.gameState != null && !Dig.Common.Utils.gameState.MuteGameAudio)
            {
                // Elementals, ice bolts and Destroyers at levels 3 and 4 explode; the ice types
                // and level-4 Destroyers also play a freeze sound on top.
                if (enemyType == Dig.Common.Utils.EnemyType.IceElemental ||
                    enemyType == Dig.Common.Utils.EnemyType.FireElemental ||
                    enemyType == Dig.Common.Utils.EnemyType.LightningElemental ||
                    enemyType == Dig.Common.Utils.EnemyType.EarthElemental ||
                    enemyType == Dig.Common.Utils.EnemyType.IceBolt ||
                    (enemyType == Dig.Common.Utils.EnemyType.Destroyer && level == 3) ||
                    (enemyType == Dig.Common.Utils.EnemyType.Destroyer && level == 4)
                   )
                {
                    PlayTrapExplosionSound();

                    if (enemyType == Dig.Common.Utils.EnemyType.IceElemental || enemyType == Dig.Common.Utils.EnemyType.IceBolt || (enemyType == Dig.Common.Utils.EnemyType.Destroyer && level == 4))
                    {
                        PlayTrapFreezeSound();
                    }
                }
                else if (enemyType == Dig.Common.Utils.EnemyType.FinalBoss)
                {
                    PlayStoneExplosionSound();
                }
                else if (enemyType == Dig.Common.Utils.EnemyType.Destroyer || (enemyType == Dig.Common.Utils.EnemyType.Spawner && level == 2))
                {
                    if (SE_EnemyBigKilled_Index >= SE_EnemyBigKilledEffects.Length)
                    {
                        SE_EnemyBigKilled_Index = 0;
                    }
                    SE_EnemyBigKilledEffects[SE_EnemyBigKilled_Index].pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
                    // The volume is randomized between 0.4 and 0.6 so repeated kills vary in
                    // loudness.
                    SE_EnemyBigKilledEffects[SE_EnemyBigKilled_Index].volume = (random.Next(0, 21) * 0.01f) + 0.4f;
                    SE_EnemyBigKilledEffects[SE_EnemyBigKilled_Index].Play();
                    SE_EnemyBigKilled_Index++;
                }
                else
                {
                    if (SE_EnemyKilled_Index >= SE_EnemyKilledEffects.Length)
                    {
                        SE_EnemyKilled_Index = 0;
                    }
                    SE_EnemyKilledEffects[SE_EnemyKilled_Index].pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
                    SE_EnemyKilledEffects[SE_EnemyKilled_Index].volume = (random.Next(0, 21) * 0.01f) + 0.4f;
                    SE_EnemyKilledEffects[SE_EnemyKilled_Index].Play();
                    SE_EnemyKilled_Index++;
                }
            }
        }

        /// <summary>
        /// Maps several tower types onto five pooled sound sets; types outside these groups play
        /// nothing here, and the shock pool is used only by PlayTowerShockAttackSound.
        /// </summary>
        public void PlayTowerAttackSound(Dig.Common.Utils.TowerType towerType)
        {
            if (Dig.Common.Utils.playerData.PlaySounds && Dig.Common.Utils.gameState != null && !Dig.Common.Utils.gameState.MuteGameAudio)
            {
                if (towerType == Dig.Common.Utils.TowerType.Rapid)
                {
                    PlayTowerSound(ref TOWER_Rapid, ref TOWER_Rapid_Index);
                }
                else if (towerType == Dig.Common.Utils.TowerType.Fire)
                {
                    PlayTowerSound(ref TOWER_Fire, ref TOWER_Fire_Index);
                }
                else if (towerType == Dig.Common.Utils.TowerType.IceBolt || towerType == Dig.Common.Utils.TowerType.FrostBolt || towerType == Dig.Common.Utils.TowerType.LongBolt)
                {
                    PlayTowerSound(ref TOWER_Ice, ref TOWER_Ice_Index);
                }
                else if (towerType == Dig.Common.Utils.TowerType.Lightning || towerType == Dig.Common.Utils.TowerType.Branching || towerType == Dig.Common.Utils.TowerType.Charging)
                {
                    PlayTowerSound(ref TOWER_Lightning, ref TOWER_Lightning_Index);
                }
                else if (towerType == Dig.Common.Utils.TowerType.Earth || towerType == Dig.Common.Utils.TowerType.Splash || towerType == Dig.Common.Utils.TowerType.Concussion || towerType == Dig.Common.Utils.TowerType.FireBomb)
                {
                    PlayTowerSound(ref TOWER_Earth, ref TOWER_Earth_Index);
                }
            }
        }

        public void PlayTowerShockAttackSound()
        {
            if (Dig.Common.Utils.playerData.PlaySounds && Dig.Common.Utils.gameState != null && !Dig.Common.Utils.gameState.MuteGameAudio)
            {
                PlayTowerSound(ref TOWER_Shock, ref TOWER_Shock_Index);
            }
        }

        /// <summary>
        /// Stops the travel sounds even when projectiles are still counted, resetting their
        /// counters to zero.
        /// </summary>
        public void ForceStopLoopingSounds()
        {
            StopMissileTravellingSound(true);
            StopFireballTravellingSound(true);
            StopSurvivalScoreSound();
        }

        public void PlayMissileTravellingSound()
        {
            // Counts every missile even when sounds are off, and plays the source only if it is
            // not already playing, so several missiles share one sound.
            activeMissileCount++;

            if (Dig.Common.Utils.playerData.PlaySounds && !ITEM_MissileTravelling.isPlaying)
            {
                ITEM_MissileTravelling.Play();
            }
        }
        /// <summary>
        /// Without forceStop the count drops by one and never below zero; the source stops only at
        /// zero, e.g. two missiles need two calls before silence.
        /// </summary>
        public void StopMissileTravellingSound(bool forceStop = false)
        {
            if (forceStop)
            {
                activeMissileCount = 0;
            }
            else if (activeMissileCount > 0)
            {
                activeMissileCount--;
            }

            // Also runs when the count was already zero, so extra calls just stop an idle source.
            if (activeMissileCount <= 0)
            {
                ITEM_MissileTravelling.Stop();
            }
        }

        public void PlayFireballTravellingSound()
        {
            // Same counting as missiles: every call increments, and only the first audible one
            // starts the source.
            activeFireballCount++;

            if (Dig.Common.Utils.playerData.PlaySounds && !ITEM_FireballTravelling.isPlaying)
            {
                ITEM_FireballTravelling.Play();
            }
        }

        /// <summary>
        /// Mirrors StopMissileTravellingSound: forceStop clears the count, otherwise it decrements
        /// with a floor of zero and stops at zero.
        /// </summary>
        public void StopFireballTravellingSound(bool forceStop = false)
        {
            if (forceStop)
            {
                activeFireballCount = 0;
            }
            else if (activeFireballCount > 0)
            {
                activeFireballCount--;
            }

            if (activeFireballCount <= 0)
            {
                ITEM_FireballTravelling.Stop();
            }
        }

        public void PlaySurvivalScoreSound()
        {
            if (Dig.Common.Utils.playerData.PlaySounds)
            {
				SE_SurvivalScore.Play();
            }
        }
        public void StopSurvivalScoreSound()
        {
			// Not gated on settings, so it always stops the source.
			SE_SurvivalScore.Stop();
        }

        /// <summary>
        /// The index is passed by ref so the advance is stored back in the caller's field; the
        /// array must hold at least one source, because an empty one throws at indexing; the pitch
        /// ranges from 0.9 to 1.1.
        /// </summary>
        void PlayTowerSound(ref AudioSource[] source, ref int index)
        {
            if (index >= source.Length)
            {
                index = 0;
            }
            source[index].pitch = (random.Next(0, 21) * 0.01f) + 0.9f;
            source[index].Play();
            index++;
        }
        /// <summary>
        /// Same rotation as PlayTowerSound, but also sets a fixed volume on the chosen source.
        /// </summary>
        void PlayTowerSoundWithVolume(ref AudioSource[] source, ref int index, float volume)
        {
            if (index >= source.Length)
            {
                index = 0;
            }
            source[index].volume = volume;
            source[index].pitch = (random.Next(0, 21) * 0.01f) + 0.9f;
            source[index].Play();
            index++;
        }
        /// <summary>
        /// Pooling lets rapid splashes overlap on separate sources instead of restarting one.
        /// </summary>
        void PlaySplashSound()
        {
            if (SE_Splash_Index >= SE_SplashEffects.Length)
            {
                SE_Splash_Index = 0;
            }
            SE_SplashEffects[SE_Splash_Index].pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
            SE_SplashEffects[SE_Splash_Index].volume = (random.Next(0, 21) * 0.01f) + 0.4f;
            SE_SplashEffects[SE_Splash_Index].Play();
            SE_Splash_Index++;
        }
        void PlayBurnSound()
        {
            if (SE_Burn_Index >= SE_BurnEffects.Length)
            {
                SE_Burn_Index = 0;
            }
            SE_BurnEffects[SE_Burn_Index].pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
            SE_BurnEffects[SE_Burn_Index].volume = (random.Next(0, 21) * 0.01f) + 0.4f;
            // Each burn starts 0.2 seconds into the clip.
            SE_BurnEffects[SE_Burn_Index].time = 0.2f;
            SE_BurnEffects[SE_Burn_Index].Play();
            SE_Burn_Index++;
        }
        void PlayTrapExplosionSound()
        {
            if (TRAP_Damage_Index >= TRAP_Damage.Length)
            {
                TRAP_Damage_Index = 0;
            }
            // Used by trap, tower-destruction and enemy-death explosions, so all of these advance
            // one shared index.
            TRAP_Damage[TRAP_Damage_Index].pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
            TRAP_Damage[TRAP_Damage_Index].Play();
            TRAP_Damage_Index++;
        }
        void PlayTrapFreezeSound()
        {
            if (TRAP_Freeze_Index >= TRAP_Freeze.Length)
            {
                TRAP_Freeze_Index = 0;
            }
            TRAP_Freeze[TRAP_Freeze_Index].pitch = (random.Next(0, 21) * 0.01f) + 0.8f;
            TRAP_Freeze[TRAP_Freeze_Index].Play();
            TRAP_Freeze_Index++;
        }
        /// <summary>
        /// Used by castle and gate explosions and by the final boss's death.
        /// </summary>
        void PlayStoneExplosionSound()
        {
            if (SE_StoneExplosion_Index >= SE_CastleExplosionEffects.Length)
            {
                SE_StoneExplosion_Index = 0;
            }
            // The pitch ranges only from 0.8 to 0.9, and no volume variation is applied.
            SE_CastleExplosionEffects[SE_StoneExplosion_Index].pitch = (random.Next(0, 11) * 0.01f) + 0.8f;
            SE_CastleExplosionEffects[SE_StoneExplosion_Index].Play();
            SE_StoneExplosion_Index++;
        }
    }
}

/*
 * Wraps Unity's Social API, with Google Play Games activated as its backend in Start, for sign-in,
 * achievements and leaderboards. Every show, unlock and score call first checks
 * Social.localUser.authenticated. When not signed in, the show calls can start a login instead,
 * passing along which UI was asked for. LoginComplete then reports the outcome and those flags
 * back to the listener.
 */
using Dig.Common;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Dig
{
    public class SocialUtils : MonoBehaviour
    {
        public delegate void LoginCompleteEventHandler(bool loginSuccessful, bool showAchievementsUI,
            bool showLeaderboardUI);

        /// <summary>
        /// Raised from the Authenticate callback with its success flag and the two UI flags given
        /// to LoginToGameHub. It is raised with all three false when the login attempt throws.
        /// </summary>
        public event LoginCompleteEventHandler LoginComplete;

        private void Awake()
        {
        }

        // Use this for initialization
        private void Start()
        {
            // Makes Play Games the backend behind Unity's Social calls, so this has to run before
            // any login or report goes through Social.
            GooglePlayGames.PlayGamesPlatform.Activate();
        }

        public bool IsLoggedIntoGameHub()
        {
            return Social.localUser.authenticated;
        }

        public void LoginToGameHub(bool showErrorIfCantConnect, bool andShowAchievementsUI, bool andShowLeaderboardUI)
        {
            bool eventRaised = false;
            // When already signed in, nothing is called and LoginComplete is not raised.
            // eventRaised stays false only if Authenticate throws, and that sends the failure
            // event below.
            try
            {
                if (IsLoggedIntoGameHub() == false)
                {
                    Social.localUser.Authenticate((bool success) =>
                    {
                        // On success, AutoGameHubLogin is set on the shared player data and
                        // PushAllAchievements is called on it, both before listeners hear the
                        // result.
                        if (success == true)
                        {
                            Utils.playerData.AutoGameHubLogin = true;
                            Utils.playerData.PushAllAchievements();
                        }

                        if (LoginComplete != null)
                        {
                            LoginComplete(success, andShowAchievementsUI, andShowLeaderboardUI);
                        }

                        Debug.Log("Login: " + success);
                    });
                }
                eventRaised = true;
            }
            catch
            {
            }

            if ((eventRaised == false) && (LoginComplete != null))
            {
                LoginComplete(false, false, false);
            }
        }

        public void ShowAchievementsUI(bool loginIfNotConnected)
        {
            if (IsLoggedIntoGameHub() == true)
            {
                Social.ShowAchievementsUI();
            }
            else
            {
                if (loginIfNotConnected == true)
                {
                    // Logs in with only the achievements flag set, so the LoginComplete listener
                    // can open this UI once sign-in ends.
                    LoginToGameHub(true, true, false);
                }
            }
        }

        public void UnlockAchievement(AchievementDefinition ad)
        {
            if (IsLoggedIntoGameHub() == true)
            {
                Social.ReportProgress(ad.AchievementID, 100, (bool success) =>
                {
                    Debug.Log("Achievement X: " + success);
                });
            }
        }

        public void ShowLeaderboardUI(bool loginIfNotConnected)
        {
            if (IsLoggedIntoGameHub() == true)
            {
                Social.ShowLeaderboardUI();
            }
            else
            {
                if (loginIfNotConnected == true)
                {
                    LoginToGameHub(true, false, true);
                }
            }
        }

        public void ShowSpecificLeaderboardUI(bool loginIfNotConnected, LeaderboardDefinition ld)
        {
            if (IsLoggedIntoGameHub() == true)
            {
                GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI(ld.LeaderboardID);
            }
            else
            {
                if (loginIfNotConnected == true)
                {
                    LoginToGameHub(true, false, true);
                }
            }
        }

        public void SumbitLeaderboardScore(LeaderboardDefinition ld, int score)
        {
            if (IsLoggedIntoGameHub() == true)
            {
                Social.ReportScore(score, ld.LeaderboardID, (bool success) =>
                {
                    return;
                });
            }
        }
    }
}

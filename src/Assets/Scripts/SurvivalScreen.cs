using System;
using UnityEngine;
using Dig.Common;

namespace Dig
{
	/// <summary>
	/// Used in Game to show the end of a survival run: the score counts up beside the best score, and both are saved
	/// </summary>
	public class SurvivalScreen : MonoBehaviour
	{
		public PopupDialog PopupScript;
		public GameOverTip GameOverTip;

		public TMPro.TextMeshPro ScoreLabel;
		public TMPro.TextMeshPro ScoreLabelOutline;
		public TMPro.TextMeshPro BestScoreLabel;
		public TMPro.TextMeshPro BestScoreLabelOutline;

		private int score;
		private bool counting;
		private float countCounter;
		private float countSpeed = 0.5f;

		private void Start()
		{
			PopupScript.Hide(false);
		}

		private void Update()
		{
			if (counting)
			{
				countCounter += Time.unscaledDeltaTime * countSpeed;

				if (countCounter >= 1f)
				{
					counting = false;
					SetScoreLabel(score);
					Utils.gameAudioManager.StopSurvivalScoreSound();
				}
				else
				{
					SetScoreLabel((int)(score * countCounter));
				}
			}
		}

		/// <summary>
		/// Shows the pop up; finished is true when every wave was survived, false when the castle fell
		/// </summary>
		public void Show(bool animate, bool finished)
		{
			PopupScript.Show(animate);

			score = Convert.ToInt32(Utils.gameState.SurvivalScore);

			Utils.playerSave.SaveSurvivalScore(score, finished, false, Utils.gameState);
			GameOverTip.ShowTip(finished ? 3 : 0, false);
			Utils.Save();

			BestScoreLabel.text = Utils.playerData.SurvivalHighestScore.ToString();
			BestScoreLabelOutline.text = BestScoreLabel.text;

			if (animate)
			{
				counting = true;
				countCounter = 0f;
				SetScoreLabel(0);
				Utils.gameAudioManager.PlaySurvivalScoreSound();
			}
			else
			{
				SetScoreLabel(score);
			}
		}

		public bool IsActive()
		{
			return PopupScript.IsActive();
		}

		private void SetScoreLabel(int value)
		{
			ScoreLabel.text = value.ToString();
			ScoreLabelOutline.text = ScoreLabel.text;
		}
	}
}

/*
 * Builds a scrolling popup of achievement cards, one for each entry in Utils.AchievementList, when
 * the screen wakes. Show refreshes every card; when animated, it first hides the off-screen cards
 * and then shows them all once the popup's FinishedAnimating event fires. The close button and the
 * back button both hide the popup with animation.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using Dig.Common;

namespace Dig
{
	public class AchievementsScreen : MonoBehaviour {
	
	    public GameObject Prefab_AchievementCard;

	    private List<AchievementCardScript> AchievementCards = new List<AchievementCardScript>();
	
		public MenuScroll MenuScroll;
	    public PopupDialog PopupScript;
		public Transform AchievementCardParent;
		void Awake()
		{
	        PopupScript.FinishedAnimating += HandleFinishedAnimating;

			// This is a running offset, so each card sits directly below the previous one; for
			// example, heights of 100 and 100 place the cards at 0 and -100, and the offset ends
			// at 200.
			float achievementCardY = 0f;
			for (int i = 0; i < Utils.AchievementList.Count; i++)
			{
	            GameObject achievementCardObj = GameObject.Instantiate(Prefab_AchievementCard);
	            achievementCardObj.transform.parent = AchievementCardParent;
	            achievementCardObj.name = "AchievementCard_" + i;
	            AchievementCards.Add(achievementCardObj.GetComponent<AchievementCardScript>());
	            AchievementCards[i].SetupAchievement(i);
	            AchievementCards[i].transform.localPosition = new Vector3(0f, -achievementCardY, 0f);
	            achievementCardY += AchievementCards[i].Height;

				if (i == Utils.AchievementList.Count - 1)
				{
					AchievementCards[i].SetAsLastItem(true);
				}
	        }

			// The scroll range is the total card height minus 325; for example, ten cards of 100
			// give a range of 675, and content shorter than 325 gives a negative range.
			MenuScroll.SetMaxRange(achievementCardY - 325f);
			
			// Every object tagged AchievementButton in the scene at Awake gets this handler, but
			// only the one named Achievements_Close does anything.
			foreach (GameObject achievementButton in GameObject.FindGameObjectsWithTag("AchievementButton"))
			{
	            achievementButton.GetComponent<tk2dButton>().ButtonPressedEvent += HandleButtonPressedEvent;
			}
		}

		void Start () {
			// The screen is snapped to x = 0 while its y and z are kept.
			gameObject.transform.localPosition = new Vector3(0f, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
		    Hide(false);
	    }
	
	    void Update () {
		}

	    void HandleFinishedAnimating (object sender, System.EventArgs e)
	    {
	        ShowAllCards();
	    }

	    void HideCardsOffScreen ()
	    {
	        for (int j = 0; j < AchievementCards.Count; j++)
	        {
	            AchievementCards[j].HideIfOffScreen();
	        }
	    }

	    void ShowAllCards ()
	    {
	        for (int j = 0; j < AchievementCards.Count; j++)
	        {
	            AchievementCards[j].Show();
	        }
	    }

	    public void Show(bool animate)
	    {
	        MenuScroll.Reset();

			gameObject.SetActive(true);
			PopupScript.Show(animate);

	        for (int j = 0; j < AchievementCards.Count; j++)
	        {
	            AchievementCards[j].RefreshAchievement();
	        }

	        if (animate)
	        {
	            HideCardsOffScreen();
	        }
	        else
	        {
	            ShowAllCards();
	        }
		}

		public void Hide(bool animate)
    	{
			PopupScript.Hide(animate);
			
			if (animate)
			{
				HideCardsOffScreen();
			}
		}
		
		void HandleButtonPressedEvent (tk2dButton source)
		{
			switch (source.name)
            {
                case "Achievements_Close":
					Hide(true);
                    break;
            }
		}
				
		/// <summary>
		/// Returns true only when the popup was open and this call closed it, so the caller knows
		/// the back press was used.
		/// </summary>
		public bool HandleBackButton ()
		{
            if (PopupScript.IsActive())
            {
                Hide(true);
                return true;
            }

            return false;
		}
	}
}

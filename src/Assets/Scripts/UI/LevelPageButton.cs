/*
 * Page indicator dot that swaps its tk2dSprite between the active and inactive image.
 */
using UnityEngine;

public class LevelPageButton : MonoBehaviour
{
	public LevelPageButton()
	{
	}
	
	private void Start ()
	{
	}
	
	private void Update ()
	{
	
	}

	public void Select(bool select)
	{
		GetComponent<tk2dSprite>().SetSprite(select ? "Menu_LS_Nav_Page_Active" : "Menu_LS_Nav_Page");
	}
}

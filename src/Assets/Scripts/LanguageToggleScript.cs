/*
 * Steps the I2 Localization current language around a fixed ring of ten languages. It is driven by
 * the backquote key in test mode, or called directly by other code such as the screenshot tool.
 */
using I2.Loc;
using UnityEngine;
	
public class LanguageToggleScript : MonoBehaviour
{
	public LanguageToggleScript()
	{
	}
	
	private void Start ()
	{
	}
	
	private void Update ()
	{
		// The test-mode check runs every frame rather than once at startup.
		if(Dig.Common.Utils.TestMode && Input.GetKeyDown(KeyCode.BackQuote))
		{
			ToggleLanguage();
		}
	}
	
	/// <summary>
	/// Moves one step: English, French, German, Spanish, Portuguese, Italian, Russian, Turkish,
	/// Simplified Chinese, Traditional Chinese, then back to English. Ten calls return to the
	/// start. If the current language is none of these, no branch matches and nothing changes.
	/// </summary>
	public void ToggleLanguage()
	{
		if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_ENGLISH)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_FRENCH;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_FRENCH)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_GERMAN;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_GERMAN)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_SPANISH;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_SPANISH)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_PORTUGUESE;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_PORTUGUESE)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_ITALIAN;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_ITALIAN)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_RUSSIAN;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_RUSSIAN)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_TURKISH;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_TURKISH)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_CHINESE_SIMPLIFIED;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_CHINESE_SIMPLIFIED)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_CHINESE_TRADITIONAL;
		}
		else if(LocalizationManager.CurrentLanguage == Dig.Common.Utils.LANG_CHINESE_TRADITIONAL)
		{
			LocalizationManager.CurrentLanguage = Dig.Common.Utils.LANG_ENGLISH;
		}
	}
}

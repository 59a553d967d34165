// Stand-in for I2 Localization's Localize component: shows its term's translation in the TextMeshPro beside it, again whenever the language changes.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		// Every Localize that has shown a term, to be localised again when the language changes.
		private static readonly List<Localize> live = new List<Localize>();

		// The term shown; a scene may set it, SetTerm changes it.
		public string Term;

		private string localizedLanguage;

		void Start()
		{
			if (!string.IsNullOrEmpty(Term) && localizedLanguage != LocalizationManager.CurrentLanguage)
			{
				OnLocalize();
			}
		}

		void OnDestroy()
		{
			live.Remove(this);
		}

		public void SetTerm(string primary)
		{
			SetTerm(primary, null);
		}

		// The secondary term chooses a font in I2; the stand-in has none to choose.
		public void SetTerm(string primary, string secondary)
		{
			Term = primary;
			OnLocalize();
		}

		private void OnLocalize()
		{
			if (!live.Contains(this))
			{
				live.Add(this);
			}
			localizedLanguage = LocalizationManager.CurrentLanguage;
			GetComponent<TextMeshPro>().text = LocalizationManager.GetTermTranslation(Term);
		}

		internal static void LocalizeAll()
		{
			live.RemoveAll(localize => localize == null);
			foreach (Localize localize in live.ToArray())
			{
				localize.OnLocalize();
			}
		}
	}
}

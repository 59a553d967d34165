// Stand-in for I2 Localization's LocalizationManager: the current language (kept in PlayerPrefs) and the terms of the game's language source, Resources/I2Languages.csv.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		private const string LanguageKey = "I2 Language";

		// Language names from the source's header, and each term's row (the term, then one text a language).
		private static List<string> languages;
		private static Dictionary<string, string[]> terms;

		// A language name (Utils.LANG_*); the source's first language until one is chosen. Changing it re-localises every live Localize.
		public static string CurrentLanguage
		{
			get
			{
				LoadSource();
				return PlayerPrefs.HasKey(LanguageKey) ? PlayerPrefs.GetString(LanguageKey) : languages[0];
			}
			set
			{
				if (value == CurrentLanguage)
				{
					return;
				}
				PlayerPrefs.SetString(LanguageKey, value);
				Localize.LocalizeAll();
			}
		}

		// The term's text in the current language, else in the first language; an unknown term gives an empty text.
		public static string GetTermTranslation(string Term, bool FixForRTL = true)
		{
			// FixForRTL is ignored; I2 reorders right-to-left text with it.
			LoadSource();
			string[] row;
			if (!terms.TryGetValue(Term, out row))
			{
				return string.Empty;
			}
			int column = languages.IndexOf(CurrentLanguage) + 1;
			if (column > 0 && row[column].Length > 0)
			{
				return row[column];
			}
			return row[1];
		}

		private static void LoadSource()
		{
			if (terms != null)
			{
				return;
			}

			List<string[]> rows = ReadCsv(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.csv")));
			languages = new List<string>(rows[0]);
			languages.RemoveAt(0);
			terms = new Dictionary<string, string[]>();
			for (int i = 1; i < rows.Count; i++)
			{
				terms[rows[i][0]] = rows[i];
			}
		}

		// RFC 4180: cells split by commas, rows by line ends; a quoted cell may hold commas, line ends and "" for a quote.
		private static List<string[]> ReadCsv(string text)
		{
			List<string[]> rows = new List<string[]>();
			List<string> cells = new List<string>();
			StringBuilder cell = new StringBuilder();
			bool quoted = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (quoted)
				{
					if (c != '"')
					{
						cell.Append(c);
					}
					else if (i + 1 < text.Length && text[i + 1] == '"')
					{
						cell.Append('"');
						i++;
					}
					else
					{
						quoted = false;
					}
				}
				else if (c == '"')
				{
					quoted = true;
				}
				else if (c == ',')
				{
					cells.Add(cell.ToString());
					cell.Clear();
				}
				else if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}
					cells.Add(cell.ToString());
					cell.Clear();
					rows.Add(cells.ToArray());
					cells.Clear();
				}
				else
				{
					cell.Append(c);
				}
			}

			if (cell.Length > 0 || cells.Count > 0)
			{
				cells.Add(cell.ToString());
				rows.Add(cells.ToArray());
			}
			return rows;
		}
	}
}

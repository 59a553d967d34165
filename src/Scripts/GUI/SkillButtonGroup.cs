using System.Collections.Generic;
using Dig.Common;
using UnityEngine;

namespace Dig
{
	/// <summary>
	/// One tech tree of the upgrade screen. Its child SkillButtons, in order, are the skills 0, 1, 2 ... of one category;
	/// a line joins each skill to its prerequisites.
	/// </summary>
	public class SkillButtonGroup : MonoBehaviour
	{
		private class Line
		{
			public tk2dSlicedSprite Sprite;
			public SkillButton Prerequisite;
			public SkillButton Skill;
		}

		private Utils.SkillCategory category;
		private List<Line> lines = new List<Line>();

		private float lineWidth = 7f;
		private Color colorNormal = new Color(0.71f, 0.67f, 0.63f);
		private Color colorPurchased = new Color(0.95f, 0.8f, 0.45f);
		private Color colorDelete = new Color(0.81f, 0.04f, 0.11f);

		public void SetupGroup(Utils.SkillCategory category)
		{
			this.category = category;

			SkillButton[] buttons = GetComponentsInChildren<SkillButton>(true);
			for (int i = 0; i < buttons.Length; i++)
			{
				if (category == Utils.SkillCategory.Relic)
				{
					buttons[i].SetupButton(Utils.playerSave.GetRelicUpgradeDefinitionByIndex(i));
				}
				else
				{
					buttons[i].SetupButton(Utils.playerSave.TowerUpgrades[Utils.playerSave.GetTowerUpgradeIndex(category)].GetSkillDefinition(i));
				}
			}

			for (int i = 0; i < buttons.Length; i++)
			{
				if (buttons[i].SkillDefinition.SkillPrerequisite1 != -1)
				{
					AddLine(buttons[buttons[i].SkillDefinition.SkillPrerequisite1], buttons[i]);
				}
				if (buttons[i].SkillDefinition.SkillPrerequisite2 != -1)
				{
					AddLine(buttons[buttons[i].SkillDefinition.SkillPrerequisite2], buttons[i]);
				}
			}

			UpdateLines();
		}

		/// <summary>
		/// Shows the skills of the bonus rows only once the bonus chapter is unlocked.
		/// </summary>
		public void UpdateUnlockableUpgrades()
		{
			SkillButton[] buttons = GetComponentsInChildren<SkillButton>(true);
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].gameObject.SetActive(IsUnlockable(i));
			}

			UpdateLines();
		}

		/// <summary>
		/// Colours each line as the skill it leads to: purchased, marked for refund or neither.
		/// </summary>
		public void UpdateLines()
		{
			for (int i = 0; i < lines.Count; i++)
			{
				lines[i].Sprite.gameObject.SetActive(lines[i].Prerequisite.gameObject.activeSelf && lines[i].Skill.gameObject.activeSelf);
				lines[i].Sprite.color = lines[i].Skill.FlaggedForDelete ? colorDelete : (lines[i].Skill.Purchased ? colorPurchased : colorNormal);
			}
		}

		public bool HasUpgradeAvailableToPurchase()
		{
			SkillButton[] buttons = GetComponentsInChildren<SkillButton>(true);
			for (int i = 0; i < buttons.Length; i++)
			{
				if (IsUnlockable(i) && buttons[i].AvailableToPurchase())
				{
					return true;
				}
			}

			return false;
		}

		// The last row of a tower tree and the last two rows of the relic tree come with the bonus chapter
		private bool IsUnlockable(int index)
		{
			return index < (category == Utils.SkillCategory.Relic ? 22 : 14) || Utils.BonusChapter1Unlocked();
		}

		// A line from the prerequisite's centre to the skill's centre, behind both buttons
		private void AddLine(SkillButton prerequisite, SkillButton skill)
		{
			Vector3 from = prerequisite.transform.localPosition;
			Vector3 to = skill.transform.localPosition;
			float length = Vector3.Distance(from, to);
			float angle = Mathf.Atan2(to.y - from.y, to.x - from.x);

			Line line = new Line();
			line.Prerequisite = prerequisite;
			line.Skill = skill;
			line.Sprite = new GameObject("Line_" + prerequisite.SkillDefinition.SkillIndex + "_" + skill.SkillDefinition.SkillIndex).AddComponent<tk2dSlicedSprite>();
			line.Sprite.SetSprite(skill.Border.Collection, "Menu_Upgrade_Line");
			line.Sprite.transform.parent = skill.transform.parent;
			line.Sprite.transform.localPosition = new Vector3(from.x + Mathf.Sin(angle) * lineWidth / 2, from.y - Mathf.Cos(angle) * lineWidth / 2, from.z + 1);
			line.Sprite.transform.localEulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
			line.Sprite.transform.localScale = new Vector3(1, 1, 1);
			line.Sprite.dimensions = new Vector2(length, lineWidth);
			lines.Add(line);
		}
	}
}

/*
 * Carries the key and definition of an unlocked achievement as event data passed to event
 * handlers.
 */
using UnityEngine;

namespace Dig.Common
{
    public class AchievementUnlockedEventArgs : System.EventArgs
    {
	    public string AchivementKey;
	    public AchievementDefinition Definition;

	    public AchievementUnlockedEventArgs(string achivementKey, AchievementDefinition definition)
        {
		    AchivementKey = achivementKey;
		    Definition = definition;
	    }
    }
}

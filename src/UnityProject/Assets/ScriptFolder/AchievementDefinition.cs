using UnityEngine;

namespace Dig.Common
{
    /// <summary>
    /// Pairs an achievement key with its platform achievement ID.
    /// </summary>
    public class AchievementDefinition
    {
	    /// <summary>
	    /// The achievement key.
	    /// </summary>
	    public string Key;
	    public string AchievementID;

	    /// <summary>
	    /// Initializes a new instance of the <see cref="AchievementDefinition"/> class.
	    /// </summary>
	    public AchievementDefinition(string key, string iosid, string androidid)
        {
		    Key = key;
		    // AchievementID is taken from the androidid argument.
		    AchievementID = androidid;
	    }
    }
}

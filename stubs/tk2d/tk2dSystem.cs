// Stand-in for 2D Toolkit's tk2dSystem: the asset platform ("1x" or "2x") that the game chose.
public class tk2dSystem
{
	public static string CurrentPlatform = "";
}

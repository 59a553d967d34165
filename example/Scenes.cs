using UnityEngine;

namespace Example
{
	// The scenes the player can load, each built in code.
	public static partial class Scenes
	{
		public static void Register()
		{
			Player.RegisterScene("Boot", () => Make.Add<LoaderScript>(Make.Obj("Loader")));
			Player.RegisterScene("SplashScene", SplashScene);
			Player.RegisterScene("MenuScene", MenuScene);
			Player.RegisterScene("MenuPreScene", MenuPreScene);
			Player.RegisterScene("GamePreScene", GamePreScene);
			Player.RegisterScene("GameScene", GameScene);
		}
	}
}

namespace Dig
{
	/// <summary>
	/// Item indexes, as ItemDefinitions.GetItemDefinition takes them
	/// </summary>
	public static class Item
	{
		public const int Missile = 0;
		public const int Freeze = 1;
		public const int Fireball = 2;
		public const int Treasure = 3;
		public const int Repair = 4;
	}
}

using System;

namespace Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Console.WriteLine("No scene is built yet.");
			return 0;
		}
	}
}

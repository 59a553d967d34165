using System;
using System.IO;

namespace Example
{
	// dotnet run --project example -- FILE (or commands on standard input): see the README for the commands.
	public static class Program
	{
		public static int Main(string[] args)
		{
			TextReader commands = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			Host.Start();
			string line;
			while ((line = commands.ReadLine()) != null)
			{
				try
				{
					if (!Host.Run(line, Console.Out))
					{
						break;
					}
				}
				catch (ArgumentException e)
				{
					Console.WriteLine(e.Message);
				}
			}
			UnityEngine.PlayerPrefs.Save();
			return 0;
		}
	}
}

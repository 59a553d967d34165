// Stand-in for Prime31's Flurry Analytics plug-in: each event is printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
	public static class FlurryAnalytics
	{
		public static void startSession(string apiKey, bool enableCrashReporting)
		{
			Console.WriteLine("Flurry: session started");
		}

		/// <summary>
		/// Only prints the event and does not send it to Flurry; isTimed is ignored.
		/// </summary>
		public static void logEvent(string eventName, bool isTimed)
		{
			Console.WriteLine("Flurry: " + eventName);
		}

		public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
		{
			Console.WriteLine("Flurry: " + eventName + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
		}
	}
}

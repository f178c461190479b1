using System;
using UnityEngine;

namespace ShipBuilder.Host {
	/// <summary>
	/// The start: loads the main menu, then runs each line of standard input as a command and
	/// prints the screen after it.
	/// </summary>
	public static class Program {
		public static void Main() {
			HostSession.Start();
			Console.Write(HostSession.ScreenText());
			string line;
			while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) {
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				Console.WriteLine("> " + line);
				if (line == "quit")
					break;
				Console.Write(HostSession.Run(line));
			}
		}
	}
}

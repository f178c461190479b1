using System;
using System.IO;
using System.Linq;
using ShipBuilder.Host;
using UnityEngine;
using Xunit;

// The engine stand-in keeps its state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShipBuilder.Tests {
	/// <summary>
	/// Each test starts the host afresh at the main menu, in a working directory of its own (ship
	/// files are saved there), and drives it with the host's commands as a user does. A test fails
	/// if any script threw (the engine logs and counts those).
	/// </summary>
	public abstract class HostTest : IDisposable {
		private readonly string _oldDirectory = Directory.GetCurrentDirectory();
		protected readonly string WorkDirectory = Path.Combine(Path.GetTempPath(), "shipbuilder-tests-" + Guid.NewGuid().ToString("N"));

		protected HostTest() {
			Directory.CreateDirectory(WorkDirectory);
			Directory.SetCurrentDirectory(WorkDirectory);
			HostSession.Start();
		}

		/// <summary>Runs the commands in turn and returns the screen after the last one.</summary>
		protected static string Run(params string[] commands) {
			string screen = "";
			foreach (string command in commands)
				screen = HostSession.Run(command);
			return screen;
		}

		/// <summary>The builder's ship, or the selected ship in a match.</summary>
		protected static ShipManager Ship {
			get { return GameLogic.Current != null ? GameLogic.Current.SelectedShip : BuilderUI.Current.Ship; }
		}

		public void Dispose() {
			int errors = Engine.ErrorCount;
			Engine.Reset();
			Directory.SetCurrentDirectory(_oldDirectory);
			Directory.Delete(WorkDirectory, true);
			Assert.Equal(0, errors);
		}
	}
}

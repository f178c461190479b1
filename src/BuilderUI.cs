/*
 * Runs the ship builder screen: each frame it draws a top bar and a sidebar with immediate-mode
 * GUI, and turns mouse and key input into part and crew edits on the current ShipManager. Every
 * edit is a list of UndoRedoAction objects that DoOriginalActions runs; each action returns its
 * inverse, and the inverses go onto the undo stack. Undo and Redo swap lists between the two
 * stacks in the same way. Edits only set _needRecalculate, and the next OnGUI refreshes cost,
 * thruster count and contiguity before drawing, so IsShipValid and the labels can lag one GUI pass
 * behind an edit. The selection state (_selectedCategory, _selectedPart, _deletePersonSelected) is
 * shared by the GUI, which writes it, and Update0, which reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using Halfling.Geometry.Dim2;
using UnityEngine;

namespace ShipBuilder
{
	[AddComponentMenu("Builder/Builder UI")]
	public class BuilderUI : UIBase
	{
		public Texture DeletePartTexture;
		public Texture AddPersonTexture;
		public Texture DeletePersonTexture;

		public PartCategory[] PartCategories;

		public float SidebarWidth = 100;
		public float TopbarHeight = 25;

		public int LeftBorder = -50;
		public int RightBorder = 50;
		public int BottomBorder = -50;
		public int TopBorder = 50;

		/// <summary>
		/// Set by the first instance to be enabled and cleared only when that same instance is
		/// disabled, so a second enabled builder never replaces it.
		/// </summary>
		public static BuilderUI Current { get; private set; }

		[NonSerialized] public ShipManager Ship;

		/// <summary>
		/// Set before the builder starts; Start2 loads it once and clears it so the next start does
		/// not load it again.
		/// </summary>
		public static string LoadShipAtFilepath;

		/// <summary>
		/// Uses _contiguityInvalid from the last recalculation, so it may be stale until OnGUI next
		/// runs the recalculations.
		/// </summary>
		public bool IsShipValid
		{
			get {
				return !_contiguityInvalid && Ship.Bridge != null;
			}
		}

		/// <summary>
		/// A bare relative file name, so it resolves against the current directory, which is the
		/// same directory the load list scans for *.ship files.
		/// </summary>
		public string ShipFilepath
		{
			get { return _name + ".ship"; }
		}

		/// <summary>
		/// _selectedCategory runs from 0 to PartCategories.Length; the last value stands for the
		/// Crew entry, so with 3 categories an index of 3 returns null here.
		/// </summary>
		public PartCategory SelectedCategory
		{
			get {
				if (_selectedCategory < PartCategories.Length)
					return PartCategories[_selectedCategory];
				return null;
			}
		}

		public bool IsPeopleSelected
		{
			get { return _selectedCategory == PartCategories.Length; }
		}

		/// <summary>
		/// _selectedPart is -1 for the delete tool and otherwise an index into the selected
		/// category's Parts.
		/// </summary>
		public ShipPart SelectedPart
		{
			get {
				if (SelectedCategory != null && _selectedPart >= 0)
					return SelectedCategory.Parts[_selectedPart];
				return null;
			}
		}

		public bool IsDeletePartSelected
		{
			get { return SelectedCategory != null && _selectedPart == -1; }
		}

		public bool IsAddPersonSelected
		{
			get { return IsPeopleSelected && !_deletePersonSelected; }
		}

		public bool IsDeletePersonSelected
		{
			get { return IsPeopleSelected && _deletePersonSelected; }
		}

		public override void OnEnable()
		{
			base.OnEnable();

			if (Current == null)
				Current = this;
		}

		public override void OnDisable()
		{
			base.OnDisable();

			if (Current == this)
				Current = null;
		}

		/// <summary>
		/// Makes sure Ship exists before Start2, which may replace it with a loaded ship.
		/// </summary>
		public void Start0()
		{
			if (Ship == null)
				Ship = (ShipManager)OrderedBehavior.Instantiate(Constants.Global.EmptyShipPrefab);
		}

		public void Start2()
		{
			if (LoadShipAtFilepath != null)
			{
				LoadShip(LoadShipAtFilepath);
				LoadShipAtFilepath = null;
			}
		}

		public override void OnGUI()
		{
			// Recalculations run before drawing, so the labels and Save buttons reflect edits made
			// since the last GUI pass.
			if (_needRecalculate)
			{
				RecalculateCost();
				RecalculateNumThrusters();
				RecalculateContiguity();
				_needRecalculate = false;
			}

			// Tooltip reads this flag to decide where to show tips, so it must be true only while
			// the top bar is drawn.
			_drawingTopbar = true;

			Rect windowRect = new Rect(0, 0, Screen.width, TopbarHeight);
			GUI.Box(windowRect, ""); // box doesn't use up the whole region for whatever reason; avoid passing it to GUILayout.Window
			GUILayout.BeginArea(windowRect);
			GUILayout.BeginHorizontal();
			// _mouseOverGui is only updated on repaint; Update0 reads the value from the last
			// repaint to decide whether clicks belong to the GUI or to the ship.
			if (Event.current.type == EventType.repaint)
				_mouseOverGui = windowRect.Contains(Event.current.mousePosition);

			switch (_mode)
			{
				case UIMode.Normal: OnTopbarModeNormal(); break;
				case UIMode.LoadShip: OnTopbarModeLoadShip(); break;
			}

			GUILayout.EndHorizontal();
			GUILayout.EndArea();

			_drawingTopbar = false;

			windowRect = new Rect(0, TopbarHeight, SidebarWidth, Screen.height - TopbarHeight);
			GUI.Box(windowRect, ""); // box doesn't use up the whole region for whatever reason; avoid passing it to GUILayout.Window
			GUILayout.BeginArea(windowRect);
			if (Event.current.type == EventType.repaint)
				_mouseOverGui = _mouseOverGui || windowRect.Contains(Event.current.mousePosition);

			switch (_mode)
			{
				case UIMode.Normal: OnSidebarModeNormal(); break;
				case UIMode.LoadShip: OnSidebarModeLoadShip(); break;
			}

			GUILayout.EndArea();

			base.OnGUI();
		}

		public void OnTopbarModeNormal()
		{
			if (GUILayout.Button("Main Menu"))
				SceneLoader.LoadMainMenu();
			Tooltip("Return to the main menu without saving changes.");
			_name = GUILayout.TextField(_name);
			Tooltip("The name of your ship. Make sure it's unique!");
			if (GUILayout.Button("New"))
				NewShip();
			Tooltip("Clears the builder so that a new ship can be built from scratch.");

			// Save is disabled while the ship has no bridge or is not contiguous; GUI.enabled is
			// reset afterwards so later controls stay clickable.
			GUI.enabled = IsShipValid;
			if (GUILayout.Button("Save"))
				SaveShip();
			if (IsShipValid)
				Tooltip("Saves the ship to a file so that it can be loaded later.\n\n" + ShipFilepath);
			else
				Tooltip("Your ship is currently invalid and cannot be saved.");
			GUI.enabled = true;

			GUI.enabled = IsShipValid;
			if (GUILayout.Button("Save & Test"))
			{
				// The file is written before the test scene is asked to load that same path.
				SaveShip();
				SceneLoader.LoadGame(ShipFilepath, true);
			}
			if (IsShipValid)
				Tooltip("Saves the ship to a file and then launches the ship testing environment.\n\n" + ShipFilepath);
			else
				Tooltip("Your ship is currently invalid and cannot be saved or tested.");
			GUI.enabled = true;

			if (GUILayout.Button("Load"))
			{
				_mode = UIMode.LoadShip;
				_scrollPos = Vector2.zero;
			}
			Tooltip("Load a previously-saved ship.");

			// Undo and Redo are only enabled when their stack has entries, because Undo and Redo
			// pop without checking.
			GUI.enabled = _undoStack.Count > 0;
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("Undo"))
				Undo();
			Tooltip("Undo the last action. (ctrl-z)");
			GUI.enabled = _redoStack.Count > 0;
			if (GUILayout.Button("Redo"))
				Redo();
			Tooltip("Redo an undone action. (ctrl-y)");
			GUILayout.EndHorizontal();
			GUI.enabled = true;

			GUILayout.Label("Cost: $" + _cost + " mil.");
			Tooltip("The total cost to construct and crew the ship.\n\nParts: $" + _partOnlyCost + "\nPeople: $" + _peopleOnlyCost);
			GUILayout.Label("Parts: " + Ship.Parts.Count);
			Tooltip("The total number of parts on the ship.\n\nCost: $" + _partOnlyCost + "\nMass: " + _partsMass);
			GUILayout.Label("Crew: " + Person.AllPeople.Count);
			Tooltip("The total number of crewmembers on the ship.\n\nCost: $" + _peopleOnlyCost);
			int maxThrusters = Constants.Global.LimitThrusters;
			GUILayout.Label("Thrusters: " + _numThrusters + " / " + maxThrusters);
			Tooltip("The total number of thruster parts on the ship. You can have no more than " + maxThrusters + " thrusters of any size.");
		}

		public void OnSidebarModeNormal()
		{
			// part category selectors
			PartCategory[] categories = PartCategories;
			// Remembered so that a change of category can reset the part selection and scroll
			// position below.
			int oldCategory = _selectedCategory;
			for (int i = 0; i < categories.Length; i++)
			{
				PartCategory cat = categories[i];
				if (GUILayout.Toggle(_selectedCategory == i, cat.Name, "Button"))
					_selectedCategory = i;
				Tooltip(cat.Description);
			}
			// The Crew toggle uses index categories.Length, one past the last real category.
			if (GUILayout.Toggle(_selectedCategory == categories.Length, "Crew", "Button"))
				_selectedCategory = categories.Length;
			if (oldCategory != _selectedCategory)
			{
				// selected a new category, reset scroll
				_selectedPart = 0;
				_scrollPos = Vector2.zero;
			}
			Tooltip("Crew are used to operate, supply, and maintain the parts of the ship. They are its life and blood.");

			if (SelectedCategory != null)
			{
				// part selector
				_scrollPos = GUILayout.BeginScrollView(_scrollPos, false, true);
				// With the default SidebarWidth of 100 each icon is at most 100/2 - 14 = 36
				// pixels, leaving room for two per row beside the scroll bar.
				float buttonSize = (SidebarWidth/2) - 14;
				GUILayout.BeginHorizontal();

				if (GUILayout.Toggle(_selectedPart == -1, DeletePartTexture, "Button", GUILayout.MaxWidth(buttonSize), GUILayout.MaxHeight(buttonSize)))
					_selectedPart = -1;
				Tooltip("When selected, click on a part to delete it. You can also right-click on a part to delete it at any time.");

				for (int i = 0; i < SelectedCategory.Parts.Length; i++)
				{
					ShipPart part = SelectedCategory.Parts[i];

					// On an empty ship only parts with a Bridge component can be picked, so the
					// first part placed is always a bridge.
					GUI.enabled = Ship.Parts.Count > 0 || part.GetComponent<Bridge>() != null; // can't select any part other than Bridge if there aren't any parts
					if (GUILayout.Toggle(_selectedPart == i, part.BuilderIcon, "Button", GUILayout.MaxWidth(buttonSize), GUILayout.MaxHeight(buttonSize)))
						_selectedPart = i;

					if (GUI.enabled)
					{
						// Holding C shows the price without crew, as placement below skips it.
						int numPeople = Input.GetKey(KeyCode.C) ? 0 : part.PeopleToSpawn;
						int peopleCost = numPeople * Constants.Global.PersonCost;
						int cost = part.Cost + peopleCost;
						Tooltip(part.name + "\n\n" + part.Description + "\n\nBase Cost: $" + part.Cost + "\nCrew: " + numPeople + " ($" + peopleCost + ")\nTotal Cost: $" + cost);
					}
					else
					{
						Tooltip("You must first add a Cockpit part to the ship.");
					}
					GUI.enabled = true;

					// The delete button takes the first slot, so row breaks come after even
					// indices: row one holds delete and part 0, row two parts 1 and 2, and so on;
					// no break follows the last part.
					if (i % 2 == 0 && i < SelectedCategory.Parts.Length - 1)
					{
						GUILayout.EndHorizontal();
						GUILayout.BeginHorizontal();
					}
				}
				GUILayout.EndHorizontal();
				GUILayout.EndScrollView();
			}

			if (IsPeopleSelected)
			{
				// people options
				_scrollPos = GUILayout.BeginScrollView(_scrollPos, false, true);
				float buttonSize = (SidebarWidth/2) - 14;
				GUILayout.BeginHorizontal();

				// Add and delete are one exclusive choice held in _deletePersonSelected, so these
				// two toggles always show one of them on.
				if (GUILayout.Toggle(!_deletePersonSelected, AddPersonTexture, "Button", GUILayout.MaxWidth(buttonSize), GUILayout.MaxHeight(buttonSize)))
					_deletePersonSelected = false;
				Tooltip("Click on a part to add a crewmember to it. ($" + Constants.Global.PersonCost + ")");

				if (GUILayout.Toggle(_deletePersonSelected, DeletePersonTexture, "Button", GUILayout.MaxWidth(buttonSize), GUILayout.MaxHeight(buttonSize)))
					_deletePersonSelected = true;
				Tooltip("Click on a part to remove a crewmember from it. (-$" + Constants.Global.PersonCost + ")\n\nHold C while placing parts to prevent adding crew.");

				GUILayout.EndHorizontal();
				GUILayout.EndScrollView();
			}

			if (SelectedCategory != null)
			{
				// other ship editing options
				if (_curShadow == null)
					GUI.enabled = false;
				GUILayout.BeginHorizontal();
				if ((GUILayout.Button("<") || (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Comma)) && _curShadow != null)
				{
					// Incrementing Rotation turns counter-clockwise and BoundRotation is called
					// after each change to keep the value in its range.
					_curShadow.Rotation++;
					_curShadow.BoundRotation();
				}
				Tooltip("Rotate the selected part counter-clockwise. (<)");
				if ((GUILayout.Button(">") || (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Period)) && _curShadow != null)
				{
					_curShadow.Rotation--;
					_curShadow.BoundRotation();
				}
				Tooltip("Rotate the selected part clockwise. (>)");
				GUILayout.EndHorizontal();
				GUI.enabled = true;
			}

			if (_contiguityInvalid)
			{
				Color backup = GUI.color;
				GUI.color = Color.red;
				GUILayout.Label("Ship not contiguous.");
				GUI.color = backup;
				Tooltip("The ship must be one completely-attached piece.");
			}

			if (Ship.Bridge == null)
			{
				Color backup = GUI.color;
				GUI.color = Color.red;
				GUILayout.Label("Ship has no Cockpit.");
				GUI.color = backup;
				Tooltip("The ship must have exactly one Cockpit part.");
			}
		}

		public void OnTopbarModeLoadShip()
		{
			if (GUILayout.Button("Cancel", GUILayout.Width(150)))
			{
				_mode = UIMode.Normal;
				_scrollPos = Vector2.zero;
			}
		}

		/// <summary>
		/// Lists the *.ship files in the current directory each time the sidebar is drawn; choosing
		/// one reloads the builder scene with that path.
		/// </summary>
		public void OnSidebarModeLoadShip()
		{
			_scrollPos = GUILayout.BeginScrollView(_scrollPos);
			foreach (string file in Directory.GetFiles(Directory.GetCurrentDirectory(), "*.ship"))
			{
				AbsolutePath path = new AbsolutePath(file);
				if (GUILayout.Button(path.FilenameWithoutExtension))
					SceneLoader.LoadBuilder((string)path);
				Tooltip(path.Filename);
			}
			GUILayout.EndScrollView();
		}

		public override void Update0()
		{
			base.Update0();

			if (!Application.isEditor)
			{
				// use ctrl keys we're not debugging, so that they don't trigger when scene view is in focus
				if (Util.ControlKey && !Util.ShiftKey && Input.GetKeyDown(KeyCode.Z) && _undoStack.Count > 0)
					Undo();
				else if (Util.ControlKey && (Input.GetKeyDown(KeyCode.Y) || (Util.ShiftKey && Input.GetKeyDown(KeyCode.Z))) && _redoStack.Count > 0)
					Redo();
			}

			// In crew mode the right button does the opposite of the selected tool: right-click
			// adds when delete is selected and removes when add is selected.
			if (IsPeopleSelected)
			{
				if (!_mouseOverGui)
				{
					// hide shadow, if we have one (it will be regenerated when we switch back to a part type)
					if (_curShadow != null)
					{
						// The shadow prefab is cleared too, so the part branch sees a mismatch and
						// builds a new shadow when a part is selected again.
						Destroy(_curShadow.gameObject);
						_curShadow = null;
						_curShadowPrefab = null;
					}

					if ((Util.LeftClickDown && IsAddPersonSelected) || (Util.RightClickDown && IsDeletePersonSelected))
					{
						ColRow colRow = Ship.ColRowAtScreenPoint(Input.mousePosition);
						ShipPart part = Ship.Parts.GetPartAt(colRow);
						if (part != null)
						{
							var actions = new LinkedList<UndoRedoAction>();
							actions.AddLast(new AddPersonAction(colRow));
							DoOriginalActions(actions);
						}
					}
					else if ((Util.LeftClickDown && IsDeletePersonSelected) || (Util.RightClickDown && IsAddPersonSelected))
					{
						ColRow colRow = Ship.ColRowAtScreenPoint(Input.mousePosition);
						ShipPart part = Ship.Parts.GetPartAt(colRow);
						// Removal is only recorded when the part has at least one crewmember,
						// since RemovePersonAction destroys the first one.
						if (part != null && part.CurrentPeople.Any())
						{
							var actions = new LinkedList<UndoRedoAction>();
							actions.AddLast(new RemovePersonAction(colRow));
							DoOriginalActions(actions);
						}
					}
				}
			}
			else
			{
				// Holding the right button deletes even while a part is selected, without changing
				// the selected tool.
				if (IsDeletePartSelected || (Util.RightClick && SelectedCategory != null))
				{
					if (!_mouseOverGui)
					{
						// hide shadow, if we have one (it will be regenerated when we switch back to a part type)
						if (_curShadow != null)
						{
							Destroy(_curShadow.gameObject);
							_curShadow = null;
							_curShadowPrefab = null;
						}

						// This path uses LeftClick and RightClick rather than the Down variants
						// used for crew, so one part is deleted per frame the condition holds as
						// the cursor moves.
						if (Util.LeftClick || Util.RightClick)
						{
							ColRow colRow = Ship.ColRowAtScreenPoint(Input.mousePosition);
							ShipPart part = Ship.Parts.GetPartAt(colRow);
							if (part != null)
							{
								var actions = new LinkedList<UndoRedoAction>();

								// delete people first
								for (int i = 0; i < part.CurrentPeople.Count(); i++)
									actions.AddLast(new RemovePersonAction(colRow));

								// then remove
								actions.AddLast(new RemovePartAction(part.OriginalPrefab, part.Column, part.Row, part.Rotation));

								DoOriginalActions(actions);
							}
						}
					}
				}
				else if (SelectedPart != null)
				{
					ShipPart part = SelectedPart;
					// The shadow is rebuilt only when the selected part's shadow prefab differs
					// from the one in use, and remembers the part it stands for.
					if (_curShadowPrefab != part.BuilderShadow)
					{
						// switched to a different part type, shadow is invalid
						if (_curShadow != null)
							Destroy(_curShadow.gameObject);

						_curShadowPrefab = part.BuilderShadow;
						_curShadow = (BuilderShadow)OrderedBehavior.Instantiate(_curShadowPrefab);
						_curShadow.OriginalPrefab = part;
					}

					// The shadow decides whether the spot is free; placement uses the shadow's
					// current column, row and rotation.
					if (!_mouseOverGui && Util.LeftClick && _curShadow.CanPlaceHere())
					{
						var actions = new LinkedList<UndoRedoAction>();
						actions.AddLast(new AddPartAction(part, _curShadow.Column, _curShadow.Row, _curShadow.Rotation));
						// Holding C places the part without its default crew.
						if (!Input.GetKey(KeyCode.C))
						{
							// One AddPersonAction per PeopleToSpawn, all targeting the cell of the
							// new part so they look it up after it has been instantiated.
							for (int i = 0; i < part.PeopleToSpawn; i++)
								actions.AddLast(new AddPersonAction(new ColRow(_curShadow.Column, _curShadow.Row)));
						}
						DoOriginalActions(actions);
					}
				}
			}
		}

		protected void Tooltip(string text)
		{
			Tooltip(text, _drawingTopbar ? TooltipPosition.Topbar : TooltipPosition.Sidebar, SidebarWidth, TopbarHeight);
		}

		public void NewShip()
		{
			// A new ship is made by reloading the builder scene with no file, not by clearing the
			// current ship in place.
			SceneLoader.LoadBuilder(null);
		}

		public void SaveShip()
		{
			Ship.SaveToFile(ShipFilepath);
		}

		/// <summary>
		/// The old ship object is destroyed and an empty one filled from the file; the ship name
		/// comes from the file name, and the flag makes the next OnGUI recompute totals.
		/// </summary>
		public void LoadShip(string filepath)
		{
			if (Ship != null)
				Destroy(Ship.gameObject);
			Ship = (ShipManager)OrderedBehavior.Instantiate(Constants.Global.EmptyShipPrefab);

			AbsolutePath path = new AbsolutePath(filepath);
			Ship.LoadFromFile((string)path);
			_name = path.FilenameWithoutExtension;
			_needRecalculate = true;
		}

		/// <summary>
		/// Do applies the action and returns the action that reverses it; Undo, Redo and
		/// DoOriginalActions depend on this contract.
		/// </summary>
		public abstract class UndoRedoAction
		{
			public abstract UndoRedoAction Do(BuilderUI ui);
		}

		public class AddPartAction : UndoRedoAction
		{
			private readonly ShipPart _partPrefab;
			private readonly int _column;
			private readonly int _row;
			private readonly int _rotation;

			public AddPartAction(ShipPart partPrefab, int column, int row, int rotation)
			{
				if (partPrefab == null)
					throw new ArgumentNullException("partPrefab");

				_partPrefab = partPrefab;
				_column = column;
				_row = row;
				_rotation = rotation;
			}

			public override UndoRedoAction Do(BuilderUI ui)
			{
				ui.Ship.Parts.InstantiatePart(_partPrefab, _column, _row, _rotation);
				// The inverse stores only prefab, cell and rotation rather than the created
				// object, so it stays usable after the part is destroyed and rebuilt by later undo
				// or redo steps.
				return new RemovePartAction(_partPrefab, _column, _row, _rotation);
			}
		}

		public class RemovePartAction : UndoRedoAction
		{
			private readonly ShipPart _partPrefab;
			private readonly int _column;
			private readonly int _row;
			private readonly int _rotation;

			public RemovePartAction(ShipPart partPrefab, int column, int row, int rotation)
			{
				if (partPrefab == null)
					throw new ArgumentNullException("partPrefab");

				_partPrefab = partPrefab;
				_column = column;
				_row = row;
				_rotation = rotation;
			}

			public override UndoRedoAction Do(BuilderUI ui)
			{
				// The part is found by cell each time, since the object present when this action
				// was created may since have been destroyed and replaced.
				ShipPart part = ui.Ship.Parts.GetPartAt(_column, _row);
				Destroy(part.gameObject);
				return new AddPartAction(_partPrefab, _column, _row, _rotation);
			}
		}

		public class AddPersonAction : UndoRedoAction
		{
			private readonly ColRow _partColRow;

			public AddPersonAction(ColRow partColRow)
			{
				_partColRow = partColRow;
			}

			public override UndoRedoAction Do(BuilderUI ui)
			{
				// People are tied to a part by cell rather than by reference, for the same reason
				// as the part actions.
				ShipPart part = ui.Ship.Parts.GetPartAt(_partColRow);
				part.SpawnOnePerson();
				return new RemovePersonAction(_partColRow);
			}
		}

		public class RemovePersonAction : UndoRedoAction
		{
			private readonly ColRow _partColRow;

			public RemovePersonAction(ColRow partColRow)
			{
				_partColRow = partColRow;
			}

			public override UndoRedoAction Do(BuilderUI ui)
			{
				ShipPart part = ui.Ship.Parts.GetPartAt(_partColRow);
				// Always removes the first crewmember; which person comes back on undo does not
				// matter, since AddPersonAction just spawns one.
				Destroy(part.CurrentPeople.First().gameObject);
				return new AddPersonAction(_partColRow);
			}
		}

		/// <summary>
		/// Serializable so categories and their part lists can be set in the inspector through
		/// PartCategories.
		/// </summary>
		[Serializable]
		public class PartCategory
		{
			public string Name;
			public string Description;
			public ShipPart[] Parts;
		}

		enum UIMode
		{
			Normal,
			LoadShip
		}

		private UIMode _mode = UIMode.Normal;

		private string _name = "Unnamed Ship";

		#region Cost
		/// <summary>
		/// Filled by RecalculateCost; _cost is the sum of the part and crew subtotals.
		/// </summary>
		private int _cost, _partOnlyCost, _peopleOnlyCost;
		private float _partsMass;
		private int _numThrusters;
		#endregion

		#region Part Type Selection
		private int _selectedCategory;
		private int _selectedPart;
		private bool _deletePersonSelected;
		private BuilderShadow _curShadow;
		private BuilderShadow _curShadowPrefab;
		#endregion

		#region GUI
		private Vector2 _scrollPos;
		private bool _mouseOverGui;
		#endregion

		#region Recalculating
		private bool _needRecalculate;
		#endregion

		#region Initialize/Validate
		/// <summary>
		/// True when any part is not reachable from the bridge; set by RecalculateContiguity.
		/// </summary>
		private bool _contiguityInvalid;
		private bool _drawingTopbar;
		#endregion

		#region Undo/Redo
		/// <summary>
		/// Each entry is one user edit stored as a list of inverse actions, already ordered so that
		/// running them front to back undoes it.
		/// </summary>
		private readonly Stack<LinkedList<UndoRedoAction>> _undoStack = new Stack<LinkedList<UndoRedoAction>>();
		private readonly Stack<LinkedList<UndoRedoAction>> _redoStack = new Stack<LinkedList<UndoRedoAction>>();
		#endregion

		#region Recalculations
		/// <summary>
		/// Example: parts costing 10 and 5 with 3 people at a PersonCost of 2 give parts 15, people
		/// 6 and a total of 21.
		/// </summary>
		public void RecalculateCost()
		{
			_cost = 0;

			_partOnlyCost = 0;
			_peopleOnlyCost = 0;
			foreach (ShipPart part in Ship.Parts)
				_partOnlyCost += part.Cost;
			_cost += _partOnlyCost;

			_peopleOnlyCost += Ship.People.Count * Constants.Global.PersonCost;
			_cost += _peopleOnlyCost;

			_partsMass = Ship.Parts.GetTotalMass();
		}

		public void RecalculateNumThrusters()
		{
			_numThrusters = Ship.Parts.Count(part => part.LimitByType == PartLimitType.Thruster);
		}

		public void RecalculateContiguity()
		{
			// Starts from valid so the flag reflects only this pass.
			_contiguityInvalid = false;

			var marked = new HashSet<ShipPart>();
			// With no bridge nothing is marked, so every part is flagged invalid; an empty ship
			// stays contiguous, and only the missing bridge makes it invalid.
			if (Ship.Bridge != null)
				Ship.Bridge.GetComponent<ShipPart>().MarkContiguousParts(marked);

			foreach (ShipPart part in Ship.Parts)
			{
				if (!marked.Contains(part))
				{
					part.IsInvalid = true;
					_contiguityInvalid = true;
				}
				else
					part.IsInvalid = false;
				// Each part refreshes its material after its flag is set, so invalid parts look
				// different in the scene.
				part.UpdateMaterial();
			}
		}
		#endregion

		/// <summary>
		/// Requires a non-empty undo stack, since Stack.Pop throws otherwise. Each inverse is added
		/// at the front, so the redo list replays the original steps in their first order.
		/// </summary>
		public void Undo()
		{
			LinkedList<UndoRedoAction> actions = _undoStack.Pop();
			var redoActions = new LinkedList<UndoRedoAction>();
			foreach (UndoRedoAction action in actions)
			{
				UndoRedoAction redoAction = action.Do(this);
				redoActions.AddFirst(redoAction);
			}
			_redoStack.Push(redoActions);
			_needRecalculate = true;
		}

		/// <summary>
		/// The mirror of Undo: requires a non-empty redo stack, and its inverses, added at the
		/// front, form a list that undoes the redone steps in reverse order.
		/// </summary>
		public void Redo()
		{
			LinkedList<UndoRedoAction> redoActions = _redoStack.Pop();
			var undoActions = new LinkedList<UndoRedoAction>();
			foreach (UndoRedoAction action in redoActions)
			{
				UndoRedoAction undoAction = action.Do(this);
				undoActions.AddFirst(undoAction);
			}
			_undoStack.Push(undoActions);
			_needRecalculate = true;
		}

		/// <summary>
		/// Example: add part, add person, add person is recorded as remove person, remove person,
		/// remove part. Any new edit clears the redo stack, because the redo lists were built for
		/// the state before this edit.
		/// </summary>
		public void DoOriginalActions(LinkedList<UndoRedoAction> actions)
		{
			var newActions = new LinkedList<UndoRedoAction>();
			foreach (UndoRedoAction action in actions)
			{
				UndoRedoAction newAction = action.Do(this);
				newActions.AddFirst(newAction);
			}

			_undoStack.Push(newActions);
			_redoStack.Clear();
			_needRecalculate = true;
		}
	}
}

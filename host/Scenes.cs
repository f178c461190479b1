/*
 * Supplies the game's scenes and assets. Register gives the engine one builder per scene name,
 * which creates that scene's objects whenever the scene is loaded. BuildAssets makes the part,
 * shot, person and ship prefabs under one prefab root, groups the parts into the builder's
 * categories, and registers the Constants resource that holds them. The scene builders read the
 * static fields at load time, so both methods must run before any scene loads. Every object is
 * built inactive by Obj, so its fields are set before it wakes.
 */
using System;
using UnityEngine;

namespace ShipBuilder.Host {
	/// <summary>
	/// What Unity's editor would hold as assets: the scenes SceneLoader loads, and the Constants
	/// asset with its prefabs. Art is a blank placeholder: plain materials and empty icons.
	/// </summary>
	internal static class Scenes {
		/// <summary>
		/// The prefab root that holds every prefab, including the bullet, beam, person and ship
		/// prefabs.
		/// </summary>
		private static GameObject _prefabs;
		/// <summary>
		/// Filled by BuildAssets and read each time the Builder scene loads.
		/// </summary>
		private static BuilderUI.PartCategory[] _categories;

		public static void Register() {
			Engine.RegisterScene("MainMenu", () => Obj("Main Menu", null, g => g.AddComponent<MainMenuUI>()));
			// The error text is copied from SceneLoader when the scene loads, not when it is
			// registered.
			Engine.RegisterScene("ErrorMenu", () => Obj("Error Menu", null, g => g.AddComponent<ErrorMenuUI>().ErrorMessage = SceneLoader.ErrorMessage));
			Engine.RegisterScene("NetworkMenu", () => {
				Obj("Network Menu", null, g => g.AddComponent<NetworkMenuUI>());
				Obj("Network Level Loader", null, g => {
					g.AddComponent<NetworkView>();
					g.AddComponent<NetworkLevelLoader>();
				});
			});
			Engine.RegisterScene("Builder", () => {
				// The grid's border lines show BuilderUI's borders, where parts may go.
				Cameras(50);
				// The builder gets the categories and the three tool icons before it wakes.
				Obj("Builder UI", null, g => {
					BuilderUI ui = g.AddComponent<BuilderUI>();
					ui.PartCategories = _categories;
					ui.DeletePartTexture = Tex("Delete Part");
					ui.AddPersonTexture = Tex("Add Person");
					ui.DeletePersonTexture = Tex("Delete Person");
				});
			});
			Engine.RegisterScene("Game", () => {
				// The game scene's grid border is at plus or minus 200, wider than the builder's
				// 50.
				Cameras(200);
				Obj("Game Logic", null, g => {
					g.AddComponent<NetworkView>();
					g.AddComponent<GameLogic>();
				});
				Asteroid(new Vector3(15, 5, 0));
				Asteroid(new Vector3(-12, 10, 0));
				Asteroid(new Vector3(65, 10, 0));
				Obj("Black Hole", null, g => {
					g.transform.position = new Vector3(80, 0, 0);
					SphereCollider sc = g.AddComponent<SphereCollider>();
					sc.isTrigger = true;
					// The black hole's trigger sphere has radius 3.
					sc.radius = 3;
					// Out of reach of the start, so a ship stands still until it flies near.
					g.AddComponent<BlackHole>().Range = 50;
				});
			});
		}

		/// <summary>
		/// Builds the Constants asset and its prefabs, once: they live under a prefab root of the
		/// stand-in, which never runs, survives scene loads and Engine.Reset, and is copied by
		/// Instantiate into live objects.
		/// </summary>
		public static void BuildAssets() {
			_prefabs = Engine.NewPrefab("Prefabs");

			// One invalid material is shared by all parts, and one target-line material by both
			// turrets.
			Material invalid = Mat("Invalid", Color.red), target = Mat("Target Line", Color.red);
			// A turret's weapon sits on a child at the part's centre: TurretBase turns its own
			// transform and aims in its parent's (the part's) space.
			Func<GameObject, Action<GameObject, AmmoConsumer>, GameObject> turret = (g, build) => {
				// The part's Crewable is linked to the same AmmoConsumer that the turret's weapon
				// is given.
				AmmoConsumer ac = g.AddComponent<AmmoConsumer>();
				g.AddComponent<Crewable>().LinkedAmmoConsumer = ac;
				return Obj("Turret", g.transform, m => {
					m.AddComponent<NetworkView>();
					build(m, ac);
				});
			};

			// Part's arguments are width and height in cells, mass, cost, people to spawn and
			// limit type; the cockpit is 2 by 2, mass 4, cost 100, with 2 people.
			ShipPart cockpit = Part("Cockpit", 2, 2, 4, 100, 2, PartLimitType.Bridge, "Commands the ship. Every ship needs exactly one.", invalid, g => {
				g.AddComponent<Bridge>();
				g.AddComponent<PlayerInput>().MoveToMaterial = Mat("Move To", new Color(0, 1, 0, 1));
				g.AddComponent<Crewable>();
			});
			ShipPart hull = Part("Hull", 1, 1, 1, 10, 0, PartLimitType.None, "Structure that holds the ship together.", invalid, g => { });
			ShipPart thruster = Part("Thruster", 1, 1, 1, 30, 0, PartLimitType.Thruster, "Pushes the ship.", invalid, g => {
				g.AddComponent<NetworkView>();
				Thruster t = g.AddComponent<Thruster>();
				t.FlameEmitter = g.AddComponent<ParticleEmitter>();
				t.FlameEmitter.minSize = 0.3f;
				t.FlameEmitter.maxSize = 0.6f;
				t.Light = g.AddComponent<Light>();
				t.Light.intensity = 1;
			});
			ShipPart bulletTurret = Part("Bullet Turret", 1, 1, 2, 80, 1, PartLimitType.None, "Fires bullets at enemies in range.", invalid, g => {
				turret(g, (m, ac) => {
					BulletTurret bt = m.AddComponent<BulletTurret>();
					bt.AmmoConsumer = ac;
					bt.TargetLine = target;
					// The bullets leave from 0.7 units along the turret's +X.
					bt.BulletSpawn = Obj("BulletSpawn", m.transform, s => s.transform.localPosition = new Vector3(0.7f, 0, 0)).transform;
					// The bullet prefab sits under the prefab root rather than the turret, so it
					// is not part of the turret's own hierarchy. It has no gravity and a trigger
					// sphere of radius 0.1.
					bt.BulletPrefab = Obj("Bullet", _prefabs.transform, b => {
						b.AddComponent<Bullet>();
						b.AddComponent<Rigidbody>().useGravity = false;
						SphereCollider sc = b.AddComponent<SphereCollider>();
						sc.isTrigger = true;
						sc.radius = 0.1f;
					}).GetComponent<Bullet>();
				});
			});
			ShipPart beamTurret = Part("Beam Turret", 1, 1, 2, 120, 1, PartLimitType.None, "Burns enemies in range with a beam.", invalid, g => {
				turret(g, (m, ac) => {
					BeamTurret bt = m.AddComponent<BeamTurret>();
					bt.AmmoConsumer = ac;
					bt.TargetLine = target;
					// Beams run along the parent's +Y: turned so they leave along the turret's +X.
					bt.BeamParent = Obj("BeamParent", m.transform, s => {
						s.transform.localPosition = new Vector3(0.7f, 0, 0);
						s.transform.localRotation = Quaternion.Euler(0, 0, -90);
					}).transform;
					// The beam prefab is likewise kept under the prefab root.
					bt.BeamPrefab = Obj("Beam", _prefabs.transform, b => b.AddComponent<Beam>()).GetComponent<Beam>();
				});
			});
			ShipPart ammoSupplier = Part("Ammo Supplier", 1, 1, 2, 60, 1, PartLimitType.None, "Its crew carry ammo to the turrets.", invalid, g => {
				g.AddComponent<AmmoSupplier>();
				g.AddComponent<Crewable>();
			});

			// Each of the six parts appears in exactly one category, in the order the builder
			// lists them.
			_categories = new[] {
				Category("Structure", "The Cockpit and hull.", cockpit, hull),
				Category("Propulsion", "Thrusters to move and turn the ship.", thruster),
				Category("Weapons", "Turrets that fire at enemies.", bulletTurret, beamTurret),
				Category("Supply", "Parts that supply the others.", ammoSupplier),
			};

			Constants constants = ScriptableObject.CreateInstance<Constants>();
			constants.name = "Constants";
			// Constants.Parts holds the same six parts as the categories.
			constants.Parts = new[] { cockpit, hull, thruster, bulletTurret, beamTurret, ammoSupplier };
			constants.PersonPrefab = Obj("Person", _prefabs.transform, g => {
				g.AddComponent<NetworkView>();
				g.AddComponent<Person>();
				SphereCollider sc = g.AddComponent<SphereCollider>();
				sc.isTrigger = true;
				sc.radius = 0.2f;
			}).GetComponent<Person>();
			// The empty ship carries its networking, physics and thruster control on the root.
			// Parts, colliders, people, jobs and paths each get a child object with its own
			// manager.
			constants.EmptyShipPrefab = Obj("Ship", _prefabs.transform, g => {
				g.AddComponent<NetworkView>();
				g.AddComponent<ShipManager>();
				g.AddComponent<RigidbodyRef>();
				g.AddComponent<NetworkRigidbody>();
				g.AddComponent<ThrusterController>();
				Obj("Parts", g.transform, c => c.AddComponent<PartManager>());
				Obj("Colliders", g.transform, c => c.AddComponent<ColliderManager>());
				Obj("People", g.transform, c => c.AddComponent<PeopleManager>());
				Obj("Jobs", g.transform, c => c.AddComponent<JobManager>());
				Obj("Paths", g.transform, c => c.AddComponent<PathManager>());
			}).GetComponent<ShipManager>();
			// Registered under "Constants".
			Engine.RegisterResource("Constants", constants);
		}

		/// <summary>
		/// Makes a GameObject, inactive while it is built so its fields are set before Awake, as
		/// the editor's are; under an inactive parent (a prefab) it never wakes.
		/// </summary>
		private static GameObject Obj(string name, Transform parent, Action<GameObject> build) {
			var go = new GameObject(name);
			go.SetActive(false);
			if (parent != null)
				go.transform.parent = parent;
			build(go);
			// Activation happens only after build has set every field; a top-level object wakes
			// here with its setup complete.
			go.SetActive(true);
			return go;
		}

		/// <summary>The ordered behaviours' controller and the cameras of the builder and game scenes.</summary>
		private static void Cameras(float border) {
			// Both the builder and game scenes get the ordered-behaviour controller through this
			// method.
			Obj("Ordered Behavior Controller", null, g => g.AddComponent<OrderedBehaviorController>());
			Obj("Main Camera", null, g => {
				g.tag = "MainCamera";
				// The main camera sits at z -10 and the minimap camera further back at z -200.
				g.transform.position = new Vector3(0, 0, -10);
				g.AddComponent<Camera>();
				CameraController cc = g.AddComponent<CameraController>();
				g.AddComponent<BackgroundRenderer>().Background = Mat("Background", Color.black);
				GridRenderer grid = g.AddComponent<GridRenderer>();
				grid.CameraController = cc;
				grid.LineMaterial = Mat("Grid Line", new Color(1, 1, 1, 0.2f));
				grid.OriginLineMaterial = Mat("Origin Line", new Color(1, 1, 1, 0.5f));
				grid.BorderLineMaterial = Mat("Border Line", Color.red);
				// The borders are symmetric: 50 gives a grid from -50 to 50 on both axes.
				grid.LeftBorder = grid.BottomBorder = -border;
				grid.RightBorder = grid.TopBorder = border;
				g.AddComponent<OverlayRenderer>();
			});
			Obj("Minimap Camera", null, g => {
				g.transform.position = new Vector3(0, 0, -200);
				g.AddComponent<Camera>();
				g.AddComponent<MinimapCamera>().ViewRectMaterial = Mat("View Rect", Color.white);
			});
		}

		private static void Asteroid(Vector3 position) {
			Obj("Asteroid", null, g => {
				// Asteroids go on their own layer, which bullets' raycasts include.
				g.layer = Layers.Asteroids;
				g.transform.position = position;
				Rigidbody rb = g.AddComponent<Rigidbody>();
				rb.useGravity = false;
				rb.mass = 5;
				// The constraints keep the asteroid in the XY plane, turning only about Z.
				rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionZ;
				g.AddComponent<SphereCollider>().radius = 1;
				g.AddComponent<RigidbodyRef>();
				g.AddComponent<Target>();
			});
		}

		private static ShipPart Part(string name, int width, int height, float mass, int cost, int people, PartLimitType limit,
				string description, Material invalid, Action<GameObject> build) {
			// Each part gets its own grey valid material, named after the part, while the invalid
			// one is shared.
			return Obj(name, _prefabs.transform, g => {
				Material valid = Mat(name, new Color(0.5f, 0.5f, 0.5f, 1));
				g.AddComponent<Renderer>().sharedMaterial = valid;
				ShipPart p = g.AddComponent<ShipPart>();
				p.Width = width;
				p.Height = height;
				p.Mass = mass;
				p.Cost = cost;
				p.PeopleToSpawn = people;
				p.LimitByType = limit;
				p.Description = description;
				p.BuilderIcon = Tex(name);
				p.ValidMaterial = valid;
				p.InvalidMaterial = invalid;
				// The shadow is a separate prefab under the root, not a child of the part, and
				// uses the part's valid material.
				p.BuilderShadow = Obj(name + " Shadow", _prefabs.transform, s => {
					s.AddComponent<Renderer>().sharedMaterial = valid;
					s.AddComponent<BuilderShadow>();
				}).GetComponent<BuilderShadow>();
				// The part-specific components are added after the common ShipPart setup, and
				// AllegianceRecolorize comes last.
				build(g);
				g.AddComponent<AllegianceRecolorize>();
			}).GetComponent<ShipPart>();
		}

		private static BuilderUI.PartCategory Category(string name, string description, params ShipPart[] parts) {
			return new BuilderUI.PartCategory { Name = name, Description = description, Parts = parts };
		}

		private static Material Mat(string name, Color color) {
			return new Material(name) { color = color };
		}

		private static Texture Tex(string name) {
			// Icons are textures with only a name.
			return new Texture { name = name };
		}
	}
}

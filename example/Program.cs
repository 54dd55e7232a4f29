// Example host: does the part of BepInEx and the game for NavCheck. Usage: Example <map file>, then commands on standard input.
using System.Globalization;
using System.Reflection;
using Landfall.TABS.GameMode;
using NavCheck;
using Pathfinding;
using TFBGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// Builds a grid navigation level from the text map and sets up the game's services and a downward
// camera as scene objects, then reads one command per input line. Each command either changes
// state or runs frames through Time.Frame. After it, the host prints one status line: counts of
// static colliders and static line renderers (labelled nodes and links), then the agent's position
// and colour, whether a "Sphere" is active, the agent's line positions and the first trail's point
// count. Main is added before the level exists, so its Awake runs first.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

// BepInEx loads the plug-in at start, before any level.
new GameObject("BepInEx").AddComponent<Main>();

// The level: a node for each '.', linked both ways to its neighbours, on a layer-9 ground.
var rows = File.ReadAllLines(args[0]);
var graph = new NavGraph();
var cells = new Dictionary<(int, int), GraphNode>();
for (int z = 0; z < rows.Length; z++) {
	for (int x = 0; x < rows[z].Length; x++) {
		if (rows[z][x] != '.') continue;
		// Map column becomes x and row becomes z, so the cell in row 1, column 2 sits at (2, 0,
		// 1).
		var node = cells[(x, z)] = new GraphNode { position = new Int3(x, 0, z) };
		graph.nodes.Add(node);
		// Only the left and upper cells already exist in scan order, so each adjacent pair is
		// linked exactly once, in both directions. For "...\n.#." this gives 5 nodes and 4 links.
		foreach (var cell in new[] { (x - 1, z), (x, z - 1) }) {
			if (cells.TryGetValue(cell, out var other)) {
				node.connections.Add(other);
				other.connections.Add(node);
			}
		}
	}
}
float width = rows.Max(r => r.Length), depth = rows.Length;
var ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
ground.layer = 9;
// Centring at (width-1)/2 with scale width puts every cell centre inside the box. For width 4, the
// centre is 1.5 and the box spans x from -0.5 to 3.5, with its top face at y 0.
ground.transform.position = new Vector3((width - 1) / 2, -0.5f, (depth - 1) / 2);
ground.transform.localScale = new Vector3(width, 1, depth);

var game = new GameObject("Game");
game.AddComponent<AstarPath>().graphs = new[] { graph };
game.AddComponent<Seeker>();
// The same state object is kept so that "freelook" can flip it later.
var mode = game.AddComponent<GameModeService>().CurrentGameMode = new GameModeState { IsInFreeLook = true };
game.AddComponent<SoundPlayer>();
game.AddComponent<PlayerCamerasManager>();
var cam = new GameObject("Main Camera").AddComponent<MainCam>().transform;
cam.forward = new Vector3(0, -1, 0);

string line;
while ((line = Console.ReadLine()) != null) {
	var word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	try {
		switch (word[0]) {
			case "aim": cam.position = new Vector3(float.Parse(word[1]), 100, float.Parse(word[2])); break;
			case "key": Input.key = Enum.Parse<KeyCode>(word[1]); Time.Frame(0.02f); break;
			case "click": Input.mouseButton = int.Parse(word[1]); Time.Frame(0.02f); break;
			// Each frame is 0.02 s, so "wait 2" runs 100 frames.
			case "wait": for (int i = 0; i < float.Parse(word[1]) * 50; i++) Time.Frame(0.02f); break;
			case "freelook": mode.IsInFreeLook = word[1] == "on"; break;
			case "load": SceneManager.LoadScene("level", Enum.Parse<LoadSceneMode>(word[1], true)); break;
			default: throw new FormatException();
		}
	}
	catch (Exception e) when (e is not TargetInvocationException) {
		// Missing words, bad numbers and unknown commands all land here and print no status line.
		// A TargetInvocationException, which wraps an exception thrown inside an Update or Awake
		// invoked by reflection, is not caught and ends the host.
		Console.WriteLine("unknown command: " + line);
		continue;
	}

	var agent = GameObject.Find("NavCheckAgent");
	// The `agent &&` guard makes the predicate false when there is no agent. Any colour other than
	// green or yellow, including no body at all, prints as red.
	var body = Object.FindObjectsOfType<MeshRenderer>().FirstOrDefault(r => agent && r.transform.root == agent.transform);
	var p = agent ? agent.transform.position : default;
	var color = body?.material.color;
	Console.WriteLine($"nodes {Object.FindObjectsOfType<Collider>().Count(c => c.gameObject.isStatic)} links {Object.FindObjectsOfType<LineRenderer>().Count(l => l.gameObject.isStatic)}"
		+ $" | agent {(agent ? $"{p.x:F1},{p.y:F1},{p.z:F1} {(color == Color.green ? "green" : color == Color.yellow ? "yellow" : "red")}" : "none")}"
		+ $" | cursor {(GameObject.Find("Sphere") ? "on" : "off")} | predicted {agent?.GetComponent<LineRenderer>().positionCount ?? 0} | trail {Object.FindObjectOfType<TrailRenderer>()?.positionCount ?? 0}");
}

/*
 * Draws the active A* pathfinding graphs and lets the player test paths with a placed agent.
 * Pressing N toggles a cube for every graph node and a line for each connection. In free look,
 * right-click places the agent or sends it toward the aimed point, and left-click removes or
 * teleports it. Path requests go through AstarPath.StartPath with OnPathComplete as the callback,
 * which stores the post-processed path. Update then calls NavigatePath every frame, and it
 * re-requests a path toward the cursor every repathRate seconds until the last waypoint is
 * reached.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using Pathfinding;
using Landfall.TABS.GameMode;
using TFBGames;
using HarmonyLib;
using System.Linq;
using System.Collections.Generic;

namespace NavCheck {
	[BepInPlugin(modGUID, modName, modVersion)]
	public sealed class Main : BaseUnityPlugin {
		public const string modGUID = "com.example.navCheck";
		public const string modName = "NavCheck";
		public const string modVersion = "2.2.0";
		public static readonly string modPrefix = "[NavCheck] ";

		public readonly Harmony harmony = new Harmony(modGUID);

		private bool nodesActive = false;
		/// <summary>
		/// Set while BuildNodes or KillNodes runs; Update returns early while it is true.
		/// </summary>
		private bool working = false;

		private Shader nodeShader;

		private Seeker seeker;
		private Transform agent;

		private Material nodeMat;
		private Material lineMat;

		/// <summary>
		/// Holds every spawned cube and line so KillNodes can destroy them all.
		/// </summary>
		private static List<GameObject> nodes;
		/// <summary>
		/// Midpoints of connections already drawn, so an edge reported from both of its nodes gets
		/// one line.
		/// </summary>
		private static HashSet<Vector3> vectors;

		private Transform camTransform;

		private LineRenderer predictLine;
		private TrailRenderer actualTrail;

		/// <summary>
		/// True when the pending path came from a player click rather than a periodic repath;
		/// OnPathComplete uses it to redraw the predicted line or to report failure.
		/// </summary>
		private bool clickRequest = false;

		private Transform cursor;

		private Path agentPath;

		private Renderer agentRend;

		/// <summary>
		/// Index of the start of the segment being followed in agentPath.vectorPath.
		/// </summary>
		private int currentWaypoint = 0;

		/// <summary>
		/// Starting at negative infinity makes the first NavigatePath call repath at once; at 0.25
		/// s there are at most four requests per second.
		/// </summary>
		float lastRepath = float.NegativeInfinity;
		float repathRate = 0.25f;

		private void Awake() {
			harmony.PatchAll();

			// setup materials
			nodeShader = Shader.Find("Particles/Standard Unlit");
			nodeMat = new Material(nodeShader);
			nodeMat.color = Color.green;
			nodeMat.enableInstancing = true;

			lineMat = new Material(nodeShader);
			lineMat.color = Color.yellow;
			lineMat.enableInstancing = true;

			// A single-mode load replaces the scene, so the list is cleared and nodesActive reset,
			// and the next N press rebuilds. Additive loads keep the nodes.
			SceneManager.sceneLoaded += (scene, mode) => {
				if (mode == LoadSceneMode.Single) {
					KillNodes();
				}
			};
		}

		// sound shortcut
		SoundPlayer sp => ServiceLocator.GetService<SoundPlayer>();

		private void Update() {
			if (!AstarPath.active || working) return;

			// node toggle
			if (Input.GetKeyDown(KeyCode.N)) {
				if (!nodesActive) {
					BuildNodes();
				}
				else {
					KillNodes();
				}
			}

			// get game mode state
			GameModeService s = ServiceLocator.GetService<GameModeService>();
			if (s != null && s.CurrentGameMode != null && s.CurrentGameMode.IsInFreeLook) {

				// agent toggle
				if (Input.GetMouseButtonDown(1)) {
					if (!agent) {
						CreateAgent();
					}
					else {
						PathfindAgent();
					}
				}

				// agent move
				if (Input.GetMouseButtonDown(0) && agent) {
					// remove agent
					if (Physics.Raycast(GetCamera().position, GetCamera().forward, out var hit, Mathf.Infinity)) {
						// Clicking any collider in the agent hierarchy removes the agent and
						// cursor; the return skips the teleport branch.
						if (hit.transform.root == agent) {
							sp.PlaySoundEffect("UI/Unit Removed", 1f, GetCamera().position);
							Destroy(agent.gameObject);
							Destroy(cursor.gameObject);
							return;
						}
					}

					// move agent
					if (agent && Physics.Raycast(GetCamera().position, GetCamera().forward, out hit, Mathf.Infinity, 1 << 9)) {

						sp.PlaySoundEffect("UI/Swosh", 1f, GetCamera().position, pitch: 3f);

						// setup
						predictLine.positionCount = 0;
						// Teleporting drops the path, hides the cursor and line, and clears the
						// trail, leaving the agent idle and green.
						predictLine.SetPositions(new Vector3[] { Vector3.zero });
						cursor.gameObject.SetActive(false);
						agent.rotation = Quaternion.identity;
						agentPath = null;

						agent.position = hit.point;
						agentRend.material.color = Color.green;

						actualTrail.Clear();
					}
				}

				if (agent && agentPath != null) {
					NavigatePath();
				}
			}
		}

		#region create/destroy
		// build graph nodes
		public void BuildNodes() {
			working = true;

			vectors = new HashSet<Vector3>();
			nodes = new List<GameObject>();

			foreach (NavGraph graph in AstarPath.active.graphs) {
				// Edge A–B is seen from A and from B. With A at (0,0,0) and B at (2,0,0), both
				// give midpoint (1,0,0), so the second visit is skipped.
				graph.GetNodes(n => {
					// cube
					nodes.Add(CreateCube(n));

					// connections
					n.GetConnections(other => {
						Vector3 p = (Vector3)n.position;
						Vector3 q = (Vector3)other.position;
						Vector3 middle = Vector3.Lerp(p, q, 0.5f);
						if (!vectors.Contains(middle)) {
							vectors.Add(middle);
							nodes.Add(CreateLine(p, q));
						}
					});
				});
			}
			nodesActive = true;
			working = false;
		}

		// destroy graph nodes
		public void KillNodes() {
			working = true;

			// Null-conditional because a scene load can call this before BuildNodes ever created
			// the list; the if skips objects Unity already destroyed.
			nodes?.ForEach(n => { if (n) Destroy(n); });
			nodes?.Clear();

			nodesActive = false;
			working = false;
		}

		// create cube
		public GameObject CreateCube(GraphNode node) {
			// setup cube
			GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
			cube.isStatic = true;
			cube.transform.position = (Vector3)node.position;
			cube.transform.localScale *= 0.5f; // scale down
			// Without the collider, cubes do not block the camera raycasts.
			cube.GetComponent<Collider>().enabled = false; // disable collision

			// apply material
			Renderer rend = cube.GetComponent<Renderer>();
			rend.material = nodeMat;
			rend.lightProbeUsage = LightProbeUsage.Off;
			rend.reflectionProbeUsage = ReflectionProbeUsage.Off;
			rend.rayTracingMode = RayTracingMode.Off;
			rend.shadowCastingMode = ShadowCastingMode.Off;

			return cube;
		}

		// create line
		public GameObject CreateLine(Vector3 startPos, Vector3 endPos) {
			// make gameobject
			GameObject lineObj = new GameObject();
			lineObj.isStatic = true;

			// setup line
			LineRenderer line = lineObj.AddComponent<LineRenderer>();
			line.widthMultiplier = 0.1f; // scale width down
			line.material = lineMat;
			line.lightProbeUsage = LightProbeUsage.Off;
			line.reflectionProbeUsage = ReflectionProbeUsage.Off;
			line.rayTracingMode = RayTracingMode.Off;
			line.shadowCastingMode = ShadowCastingMode.Off;
			// 0.25 up puts lines level with the tops of the 0.5-unit cubes centred on each node.
			line.SetPositions(new Vector3[] { startPos + (Vector3.up * 0.25f), endPos + (Vector3.up * 0.25f) }); // set positions

			return lineObj;
		}
		#endregion

		#region agent
		// get player cam (cached because there's only one cam)
		public Transform GetCamera() {
			// Unity's null check makes a destroyed camera get fetched again.
			if (camTransform) return camTransform;
			
			PlayerCamerasManager pm = ServiceLocator.GetService<PlayerCamerasManager>();
			MainCam c = pm?.GetMainCam(Player.First);
			
			camTransform = c != null ? c.transform : null;
			return camTransform;
		}

		// create agent
		public void CreateAgent() {
			// raycast check for valid navmesh point
			if (!Physics.Raycast(GetCamera().position, GetCamera().forward, out var hit, Mathf.Infinity, 1 << 9)){
				return;
			}

			sp.PlaySoundEffect("UI/Unit Placed", 1f, GetCamera().position);

			// setup
			seeker = GameObject.FindObjectOfType<Seeker>();

			cursor = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform;
			cursor.gameObject.SetActive(false);
			cursor.GetComponent<Renderer>().material.color = new Color(1.3f, 0f, 1.3f);

			agent = new GameObject("NavCheckAgent").transform;
			agentPath = null;
			GameObject agentModel = GameObject.CreatePrimitive(PrimitiveType.Cube);
			agentModel.transform.SetParent(agent);
			agentModel.transform.localScale = new Vector3(1, 2, 1);
			// A 2-tall cube raised by 1 rests its base on the agent origin, which is the hit
			// point.
			agentModel.transform.localPosition = Vector3.up;
			agentModel.transform.localRotation = Quaternion.identity;

			agent.position = hit.point;
			agentRend = agentModel.GetComponent<Renderer>();
			agentRend.material.color = Color.green;

			// line setup
			predictLine = agent.gameObject.AddComponent<LineRenderer>();
			predictLine.widthMultiplier = 0.1f;
			predictLine.material.color = new Color(0f, 1f, 2.5f);
			predictLine.positionCount = 0;
			// Zero points hide the predicted line until a click path completes.
			predictLine.SetPositions(new Vector3[] { Vector3.zero });

			// trail setup
			Transform actualTrans = new GameObject("ActualLine").transform;
			actualTrans.SetParent(agentModel.transform, false);
			actualTrail = actualTrans.gameObject.AddComponent<TrailRenderer>();
			actualTrail.widthMultiplier = 0.1f;
			actualTrail.material.color = new Color(2.5f, 1f, 0f);
			// Huge lifetime and constant width keep the whole travelled route visible until
			// cleared.
			actualTrail.time = 999999;
			actualTrail.widthCurve = AnimationCurve.Constant(0, 999999, 1f);
		}

		// make agent go places
		public void PathfindAgent(Vector3? target = null) {
			// if there's no provided target (not recalculating), do regular recalculate
			if (target == null) {

				// raycast check for valid navmesh point
				if (!Physics.Raycast(GetCamera().position, GetCamera().forward, out var hit, Mathf.Infinity, 1 << 9)) {
					return;
				}

				// enable cursor
				cursor.gameObject.SetActive(true);
				cursor.position = hit.point;

				sp.PlaySoundEffect("UI/Click", 1f, GetCamera().position);

				// get raycast point and cast click request
				target = hit.point;
				clickRequest = true;
			}

			// construct path
			var p = ABPath.Construct(agent.position, (Vector3)target, OnPathComplete);
			// NNConstraint.None applies no filter when choosing the nearest nodes for start and
			// end.
			p.nnConstraint = NNConstraint.None;

			// start path
			AstarPath.StartPath(p);
		}

		private void OnPathComplete(Path p) {
			// Partial paths are accepted, so the agent moves as far toward the target as the graph
			// allows.
			if (p.CompleteState == PathCompleteState.Complete || p.CompleteState == PathCompleteState.Partial) {
				// restart waypoints to 0
				currentWaypoint = 0;
				
				// tell path to do calculate modifications (turn triangle paths into vector paths)
				seeker.RunModifiers(Seeker.ModifierPass.PostProcess, p);

				// set path
				agentPath = p;
				agentRend.material.color = Color.yellow;

				// for click path, align actual path with predicted path
				if (clickRequest) {
					clickRequest = false;

					actualTrail.Clear();
					predictLine.positionCount = agentPath.vectorPath.Count;
					// Raised by 1 so the line passes through the middle of the agent model.
					predictLine.SetPositions(agentPath.vectorPath.Select(v => v + Vector3.up).ToArray());
				}
			}
			else {
				// for click paths, let's reject them instead of calculating continuous path
				if (clickRequest) {
					agentPath = null;
					sp.PlaySoundEffect("UI/Wrong", 0.75f, GetCamera().position);
					agentRend.material.color = Color.red;

					predictLine.positionCount = 0;
					predictLine.SetPositions(new Vector3[] { Vector3.zero });
					actualTrail.Clear();

					Debug.LogError("Agent cannot go to destination!");
				}
				clickRequest = false;
			}
		}

		// path navigator (replacing AIPath to account for funny and interesting arches)
		private void NavigatePath() {
			// fully unregister agent once reached
			if (currentWaypoint >= agentPath.vectorPath.Count - 1) {
				agentRend.material.color = Color.green;
				agentPath = null;
				return;
			}

			// repathing
			if (Time.time > lastRepath + repathRate) {
				lastRepath = Time.time;

				// actual path setup
				if (actualTrail.positionCount > 0) actualTrail.SetPosition(actualTrail.positionCount - 1, actualTrail.transform.position);
				sp.PlaySoundEffect("Footsteps/Horse", 15f, agent.position);

				// recalc path
				PathfindAgent(cursor.position);
			}

			// get current waypoint and end vectors
			Vector3 start = agentPath.vectorPath[currentWaypoint];
			Vector3 end = agentPath.vectorPath[currentWaypoint + 1];

			// distance check
			if ((ProjectPointOntoLine(start, end, agent.position) - start).magnitude > (end - start).magnitude) {
				currentWaypoint++;
			}

			// calculate direction and rotate
			Vector3 dir = end - agent.position;
			dir = dir.normalized;
			agent.forward = dir;

			// move
			agent.position += dir * 20f * Time.deltaTime;
		}

		// custom projection func
		private Vector3 ProjectPointOntoLine(Vector3 a, Vector3 b, Vector3 p) {

			Vector3 V = b - a;
			Vector3 A = p - a;

			// t = dot(A,V) / dot(V,V) is the fraction of the segment. Example: a (0,0,0), b
			// (4,0,0), p (2,3,0) gives t = 8/16 = 0.5 and returns (2,0,0).
			return a + (Vector3.Dot(A, V) / Vector3.Dot(V, V)) * V;
		}
		#endregion
	}
}

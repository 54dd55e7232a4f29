// Stand-in for the A* Pathfinding library (no registry serves it): a graph of linked nodes and a real A* search.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding {
	/// <summary>
	/// Runs an A* search over linked nodes, snapping each end to its nearest node; StartPath needs
	/// AstarPath.active set by Awake, and callbacks run from that object's Update.
	/// </summary>
	public record struct Int3(int x, int y, int z) {
		/// <summary>
		/// Coordinates convert one to one in this stub, unlike the library, whose Int3 holds
		/// thousandths of a unit and scales by 0.001.
		/// </summary>
		public static explicit operator Vector3(Int3 i) => new(i.x, i.y, i.z);
	}

	public class GraphNode {
		public Int3 position;
		public readonly List<GraphNode> connections = new();

		public void GetConnections(System.Action<GraphNode> action) => connections.ForEach(action);
	}

	public class NavGraph {
		public readonly List<GraphNode> nodes = new();

		public void GetNodes(System.Action<GraphNode> action) => nodes.ForEach(action);
	}

	public enum PathCompleteState { NotCalculated, Error, Complete, Partial }

	public delegate void OnPathDelegate(Path p);

	public class NNConstraint {
		public static readonly NNConstraint None = new();
	}

	public class Path {
		public PathCompleteState CompleteState;
		public readonly List<Vector3> vectorPath = new();
		public NNConstraint nnConstraint;
		internal Vector3 start, end;
		internal OnPathDelegate callback;
	}

	public class ABPath : Path {
		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback) => new() { start = start, end = end, callback = callback };
	}

	public class Seeker : MonoBehaviour {
		public enum ModifierPass { PostProcess }

		// No modifiers are attached, so the path keeps its nodes' points.
		public void RunModifiers(ModifierPass pass, Path path) { }
	}

	public class AstarPath : MonoBehaviour {
		public static AstarPath active;
		public NavGraph[] graphs;
		private readonly Queue<Path> done = new();

		private void Awake() => active = this;

		// Finished paths are handed back here, in the frame's Update, never inside StartPath.
		private void Update() {
			while (done.TryDequeue(out var p)) p.callback(p);
		}

		// Any node may be an end (NNConstraint.None): the nearest to each point.
		public static void StartPath(Path p) {
			var all = active.graphs.SelectMany(g => g.nodes).ToList();
			GraphNode Nearest(Vector3 point) => all.MinBy(n => ((Vector3)n.position - point).magnitude);
			GraphNode start = Nearest(p.start), end = Nearest(p.end);
			float Distance(GraphNode a, GraphNode b) => ((Vector3)a.position - (Vector3)b.position).magnitude;

			var cost = new Dictionary<GraphNode, float> { [start] = 0 };
			var from = new Dictionary<GraphNode, GraphNode>();
			var open = new PriorityQueue<GraphNode, float>();
			open.Enqueue(start, Distance(start, end));
			p.CompleteState = PathCompleteState.Error;
			while (open.TryDequeue(out var node, out _)) {
				if (node == end) {
					for (var n = end; n != null; n = from.GetValueOrDefault(n)) p.vectorPath.Insert(0, (Vector3)n.position);
					p.CompleteState = PathCompleteState.Complete;
					break;
				}
				foreach (var next in node.connections) {
					float c = cost[node] + Distance(node, next);
					if (c < cost.GetValueOrDefault(next, float.PositiveInfinity)) {
						cost[next] = c;
						from[next] = node;
						open.Enqueue(next, c + Distance(next, end));
					}
				}
			}
			active.done.Enqueue(p);
		}
	}
}

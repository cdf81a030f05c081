/*
 * Holds one shared navigation graph built from NavNode components. Each node registers itself in
 * the flat list, and in Start the manager buckets every registered node into a 50-unit grid cell
 * keyed by rounded x and z. GetClosestNode searches a small block of cells around a point.
 * GetNextPath picks the nearest visible node to a start position and runs a breadth-first search
 * to a goal node, and GetPointOnPath turns that node list into a steering target. Every
 * line-of-sight test goes through RayPositions, so its layer mask decides what counts as an
 * obstacle.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavManager : MonoBehaviour
{
	private const int RESOLUTION = 50;
	private const float RAY_OFFSET = 0.5f;
	
	// Singleton
	private static NavManager _navManager;
	public static NavManager Get { get { return _navManager; } }

	// Nodes
	private List<NavNode> _allNodes = new List<NavNode>();
	// Collection of all nodes by their tile
	private Dictionary<Vector2, List<NavNode>> _nodeCells = new Dictionary<Vector2, List<NavNode>>();
	
	/// <summary>
	/// Keeps the first instance as the shared one; any later NavManager destroys its whole
	/// GameObject at once, so Get keeps returning the first.
	/// </summary>
	void Awake()
	{
		if (_navManager == null)
		{
			_navManager = this;
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}
	
	/// <summary>
	/// Only adds to the flat list, with no duplicate check; a node reaches the cell lookup in
	/// Start, or later only through an explicit RegisterNodeCell call.
	/// </summary>
	public void RegisterNode(NavNode node)
	{
		_allNodes.Add(node);
	}
	
	void Start()
	{
		// Create Cells
		foreach (NavNode navNode in _allNodes)
		{
			RegisterNodeCell(navNode);
		}
	}
	
	/// <summary>
	/// The cell key is position divided by RESOLUTION and rounded. A node at x=70, z=-30 falls in
	/// cell (1,-1), because 1.4 rounds to 1 and -0.6 rounds to -1.
	/// </summary>
	public void RegisterNodeCell(NavNode node)
	{
		// Calculate
		List<NavNode> nodesCell;
		Vector2 v = new Vector2();
		v.x = Mathf.RoundToInt(node.transform.position.x / RESOLUTION);
		v.y = Mathf.RoundToInt(node.transform.position.z / RESOLUTION);
		
		// Either check existing one or create a new one
		if (_nodeCells.ContainsKey(v))
		{
			nodesCell = _nodeCells[v];
		}
		else
		{
			nodesCell = new List<NavNode>();
			_nodeCells.Add(v, nodesCell);
		}
		
		// Store
		nodesCell.Add(node);
	}

	public NavNode GetClosestNode(Vector3 p)
	{
		return GetClosestNode(p, true);
	}

	/// <summary>
	/// Searches the point's own cell and then three cells stepped toward the point, a 2x2 block.
	/// For p=(70,_,-30) the cells are (1,-1), (2,-1), (2,0) and (1,0), because p lies 20 past the
	/// cell centre on x and on z. With ray true, a node only counts if nothing blocks the line to
	/// it; the result is null when no node qualifies.
	/// </summary>
	public NavNode GetClosestNode(Vector3 p, bool ray)
	{
		// Calculate
		Vector2 v = new Vector2();
		v.x = Mathf.RoundToInt(p.x / RESOLUTION);
		v.y = Mathf.RoundToInt(p.z / RESOLUTION);
		
		// Find closest
		float distance = float.PositiveInfinity;
		NavNode node = null;
		
		CheckVertex(v, p, ref distance, ref node, ray);
		
		v.x += Mathf.Sign(p.x - v.x * 50f);
		CheckVertex(v, p, ref distance, ref node, ray);
		
		v.y += Mathf.Sign(p.z - v.y * 50f);
		CheckVertex(v, p, ref distance, ref node, ray);
		
		v.x -= Mathf.Sign(v.x * 50f - p.x);
		CheckVertex(v, p, ref distance, ref node, ray);
		
		// Return
		return node;
	}

	/// <summary>
	/// Updates distance and node in place only for a strictly closer candidate, and casts the ray
	/// only after the cheaper distance test passes.
	/// </summary>
	private void CheckVertex(Vector2 v, Vector3 p, ref float distance, ref NavNode node, bool ray)
	{
		if (_nodeCells.ContainsKey(v))
		{
			foreach (NavNode n in _nodeCells[v])
			{
				float d = Vector3.Distance(n.transform.position, p);
				if (d < distance)
				{
					if (!ray || !RayPositions(n.transform.position, p))
					{
						node = n;
						distance = d;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Links each unordered pair once, in both directions, when neither node lists the other as an
	/// exception, they lie within the sum of their radii, and the straight line between them is
	/// clear.
	/// </summary>
	private void SetUpAllNodes()
	{
		// Setup neighbours
		for (int i = 0; i < _allNodes.Count; i++)
		{
			for (int j = i + 1; j < _allNodes.Count; j++)
			{
				if (!_allNodes[i].IsException(_allNodes[j]) &&
				    !_allNodes[j].IsException(_allNodes[i]) &&
				    Vector3.Distance(_allNodes[i].transform.position, _allNodes[j].transform.position) <= _allNodes[i].GetRadius + _allNodes[j].GetRadius &&
				    !RayPositions(_allNodes[i].transform.position, _allNodes[j].transform.position))
				{
					_allNodes[i].AddNeighbour(_allNodes[j]);
					_allNodes[j].AddNeighbour(_allNodes[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Scans every registered node rather than the grid cells, keeping the nearest one with a clear
	/// line from start; the &lt;= lets a later node win a distance tie. The result is null when no
	/// node is visible or goalNode is null.
	/// </summary>
	public List<NavNode> GetNextPath(Vector3 start, NavNode goalNode)
	{
		// Get a basic path from the start to the goal destination
		NavNode startNode = null;
		float closestDistance = float.PositiveInfinity;
		foreach (NavNode connectedNode in _allNodes)
		{
			float distance = Vector3.Distance(start, connectedNode.transform.position);
			if (distance <= closestDistance && !RayPositions(start, connectedNode.transform.position))
			{
				closestDistance = distance;
				startNode = connectedNode;
			}
		}
		
		if (startNode == null || goalNode == null)
		{
			return null;
		}

		if (startNode == goalNode)
		{
			List<NavNode> path = new List<NavNode>();
			path.Add(startNode);
			return path;
		}
		
		// Return next position
		return GetPath(startNode, goalNode);
	}
	
	public static Vector3 GetPointOnPath(List<NavNode> path, Vector3 start, Vector3 goal)
	{
		return GetPointOnPath(path, start, goal, 3f);
	}
	
	/// <summary>
	/// A goal within 50 units whose line, raised by RAY_OFFSET, is clear is returned directly.
	/// Otherwise the loop walks the path from its last node back to its first and returns the first
	/// target visible from start. The path must hold at least one node.
	/// </summary>
	public static Vector3 GetPointOnPath(List<NavNode> path, Vector3 start, Vector3 goal, float forward)
	{
		if(!RayPositions(start + Vector3.up * RAY_OFFSET, goal + Vector3.up * RAY_OFFSET) && Vector3.Distance(start, goal) <= 50)
		{
			return goal;
		}
		
		// Point Movement
		if (path.Count > 1)
		{
			for (int i = path.Count - 1; i >= 0; i--)
			{
				Vector3 target;
				{
					// For i > 0 the target is the point on segment path[i-1] to path[i] nearest a
					// spot forward units from start toward path[i], so the steering point slides
					// along the segment instead of jumping from node to node.
					target = i > 0 ? ClosestPoint((path[i - 1]).transform.position, (path[i]).transform.position, start + Vector3.Normalize((path[i]).transform.position - start) * forward) :	// Closest
					                 							path[i].transform.position;
				}
				if (!RayPositions(start + Vector3.up * RAY_OFFSET, target))
				{
					Debug.DrawLine(start, target, Color.magenta);
					return target;
				}
			}
			
			// Reached only when no target along the path was visible.
			return path[0].transform.position;
		}
		
		// Direct Point
		return path[0].transform.position;
	}

	/// <summary>
	/// Breadth-first search over ConnectedNodes. Each path is extended in place with its first new
	/// neighbour and copied for the others. Once no path reaches depth i the search ends, so an
	/// unreachable goal gives null.
	/// </summary>
	public List<NavNode> GetPath(NavNode start, NavNode goal)
	{
		if (start == goal) {
			List<NavNode> path = new List<NavNode>();
			path.Add (start);
			return path;
		}

		// Breadth First Search
		List< List<NavNode> > paths = new List< List<NavNode> >();
		
        foreach (NavNode connectedNode in start.ConnectedNodes)
        {
			List<NavNode> newPath = new List<NavNode>();
			paths.Add(newPath);
			newPath.Add(start);
			newPath.Add(connectedNode);
			if (connectedNode == goal)
			{
				return newPath;
			}
		}
		// Round i extends every path that has a node at index i. Paths created during a round wait
		// for the next one, because points fixes the count of j at the start of the round.
		for (int i = 1; paths.Exists(p => i < p.Count); i++)
		{
			for (int j = 0, points = paths.Count; j < points; j++)
			{
				if (i >= paths[j].Count) {
					continue;
				}
				
				// This copy is taken before paths[j] is extended, so every branch after the first
				// gets the unextended prefix plus its own node.
				List<NavNode> path = new List<NavNode>();
				path.AddRange(paths[j]);
				bool first = true;
				for (int k = 0, total = paths[j][i].ConnectedNodes.Count; k < total; k++)
				{
					NavNode node = paths[j][i].ConnectedNodes[k];
					// Skipping nodes already on this path prevents cycles, but a node may still
					// appear on several different paths.
					if (paths[j].Contains(node))
					{
						continue;
					}
					
					if (first)
					{
						first = false;
						paths[j].Add(node);
						if (node == goal)
						{
							return paths[j];
						}
					}
					else
					{
						List<NavNode> newPath = new List<NavNode>();
						paths.Add(newPath);
						newPath.AddRange(path);
						newPath.Add(node);
						if (node == goal)
						{
							return newPath;
						}
					}
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns true when something lies on the segment. In play mode it uses
	/// GrytMovement.RAY_MASKS; outside play it tests every layer except the five named ones.
	/// </summary>
	public static bool RayPositions(Vector3 a, Vector3 b)
	{
		return Physics.Linecast(a, b, Application.isPlaying ? GrytMovement.RAY_MASKS : ~(1 << LayerMask.NameToLayer("Ignore Raycast")
		                                                       															 | 1 << LayerMask.NameToLayer("Foliage")
		                                                       															 | 1 << LayerMask.NameToLayer("Safe")
		                                                       															 | 1 << LayerMask.NameToLayer("Hide")
		                                                       															 | 1 << LayerMask.NameToLayer("HideSlow")));
	}
	
	/// <summary>
	/// Projects p onto segment l0-l1 and clamps the result to the ends. With l0=(0,0,0),
	/// l1=(10,0,0) and p=(4,3,0), the factor is 40/100=0.4, which gives (4,0,0); p=(-2,1,0) gives a
	/// negative factor and returns l0.
	/// </summary>
	public static Vector3 ClosestPoint(Vector3 l0, Vector3 l1, Vector3 p)
	{
		Vector3 t1 = l1 - l0;
		Vector3 t2 = p - l0;
		float t0 = Vector3.Dot(t1, t2) / t1.sqrMagnitude;
		if (t0 < 0f)
		{
			return l0;
		}
		if (t0 > 1f)
		{
			return l1;
		}
		return l0 + t1 * t0;
	}
}

/*
 * Waypoint component that runs in the editor as well as in play mode. In the editor it links
 * itself on Start to tagged nodes in range, then prunes destroyed links and snaps to the ground on
 * each Update. In play mode it only registers with NavManager, and only when it already has links.
 * Each link added or removed in CheckNeighbours is written on both nodes.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class NavNode : MonoBehaviour 
{
	// Constants
	private const float BASE_DISTANCE = 15f;
	private const float GROUND_OFFSET = 1f;

	public bool _doesSnap = true;
	public List<NavNode> _exceptions = new List<NavNode>();

	[HideInInspector]
	public List<NavNode> _connectedNodes = new List<NavNode>();
	public List<NavNode> ConnectedNodes { get { return _connectedNodes; } }
	
	/// <summary>
	/// Reach scales with the world scale's x: a scale of 2 gives 30.
	/// </summary>
	public float GetRadius { get { return BASE_DISTANCE * transform.lossyScale.x; } }
	
	public bool IsException(NavNode node)
	{
		return _exceptions.Contains(node);
	}
	
	public void OnDrawGizmos()
	{
		Gizmos.DrawIcon(transform.position, "navnode.png", true);
		
		for (int i = 0; i < _connectedNodes.Count; i++)
		{
			if (_connectedNodes[i]) Gizmos.DrawLine(transform.position, _connectedNodes[i].transform.position);
		}
	}
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, GetRadius);
	}
	
	/// <summary>
	/// Ignores duplicates, so repeated editor passes don't stack links.
	/// </summary>
	public void AddNeighbour(NavNode node)
	{
		if (!_connectedNodes.Contains(node))
		{
			_connectedNodes.Add(node);
		}
	}
	
	public void RemoveNeighbour(NavNode node)
	{
		if (_connectedNodes.Contains(node))
		{
			_connectedNodes.Remove(node);
		}
	}
	
	void Awake () 
	{
		// Nodes without links are kept out of the manager, so pathing and closest-node searches
		// never find them.
		if (Application.isPlaying)
		{
			if (_connectedNodes.Count > 0)
			{
				NavManager.Get.RegisterNode(this);
			}
			else
			{
				Debug.Log("Node without neighbours.", gameObject);
			}
		}
	}
	
	void Start()
	{
		if (!Application.isPlaying)
		{
			// Automatically add new connections
			CheckNeighbours();
		}
	}

	void Update () 
	{
		if (Application.isPlaying)
		{
			return;
		}
		
		// Remove null connections
		for (int i = 0; i < _connectedNodes.Count;  i++)
		{
			if (_connectedNodes[i] == null)
			{
				_connectedNodes.RemoveAt(i);
				i--;
			}
		}
		
		// Snap to ground
		if (!_doesSnap)
		{
			return;
		}

		// Check
		RaycastHit rch;
		// Casts from 1 unit above the node to 2 below it and rests the node GROUND_OFFSET above
		// the hit. Once snapped, the next cast starts at ground+2 and hits the same ground, so the
		// node stays put.
		if (Physics.Linecast(transform.position + Vector3.up * 2f * 0.5f,
		 					 transform.position - Vector3.up * 2f, out rch))
		{
			transform.position = rch.point + Vector3.up * GROUND_OFFSET;
		}
	}
	
	private void CheckNeighbours()
	{
		// Considers only objects tagged Node. Any node that fails the test but is still linked
		// loses the link on both sides.
		GameObject[] nodeObjects = GameObject.FindGameObjectsWithTag("Node");
		
		for (int i = 0; i < nodeObjects.Length; i++)
		{
			NavNode node = nodeObjects[i].GetComponent<NavNode>();
			if (node == this)
			{
				continue;
			}
			
			if (!IsException(node) && 
			    !node.IsException(this) &&
			    Vector3.Distance(transform.position, node.transform.position) <= GetRadius + node.GetRadius &&
			    !NavManager.RayPositions(transform.position, node.transform.position))
			{
				AddNeighbour(node);
				node.AddNeighbour(this);
			}
			else if (_connectedNodes.Contains(node))
			{
				RemoveNeighbour(node);
				node.RemoveNeighbour(this);
			}
		}
	}
}

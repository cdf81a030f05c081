/*
 * Describes a polygon area in the XZ plane, stored as points offset from the transform position
 * and given a vertical height. IsPointInside first rejects points outside a cached bounding box.
 * It then counts how often a ray crosses each polygon edge, using Line2D. GetDepth combines that
 * test with GetClosestPoint to tell how far inside the border a point lies.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Area")]
public class Area : MonoBehaviour
{
	bool _boundingBoxCalculated;
	Vector3 _boundingBoxCenter;

	Vector3 _boundingBoxExtents;

	public Color _debugColor = Color.white;

	public float _height = 15.0f;
	[HideInInspector]
	public Vector3[] _points;

	public bool _showTriangulation;

	public void Initialize()
	{
		// Null points get a default square and arrays with fewer than three points get a triangle,
		// both on a radius-10 circle. For example, with four points, i=1 gives angle -π/2 and the
		// point (0,0,-10).
		if (_points == null || _points.Length < 3)
		{
			var c = 3;
			if (_points == null)
			{
				c = 4;
			}
			_points = new Vector3[c];
			for (var i = 0; i < c; i++)
			{
				_points[i] = new Vector3(Mathf.Cos(-i/(float) c*Mathf.PI*2)*10, 0, Mathf.Sin(-i/(float) c*Mathf.PI*2)*10);
			}
		}
	}
	
	public float GetDepth(Vector3 point)
	{
		if (IsPointInside(point))
		{	
			return (GetClosestPoint(point) - point).magnitude;
		}
		// Points outside the area have depth 0, so a positive depth means the point is inside.
		return 0f;
	}
	
	public bool IsPointInside(Vector3 p)
	{
		Vector3 center;
		Vector3 extents;
		GetBoundingBox(out center, out extents);

		var pOff = p - center;
		// The y test spans half of _height above and below the transform's y, so the polygon check
		// only applies within that vertical band.
		if (Mathf.Abs(pOff.x) < extents.x && Mathf.Abs(pOff.y) < extents.y && Mathf.Abs(pOff.z) < extents.z)
		{
			// ray cast
			var pRayE = center - extents - Vector3.right; // ray end
			// The ray runs from beside the box corner to the point in XZ; an odd number of edge
			// crossings means inside.
			pRayE.y = p.y;
			var nrIntersect = 0;
			for (var i = 0; i < _points.Length; i++)
			{
				var x1 = transform.position + _points[i];
				var x2 = transform.position + _points[(i + 1)%_points.Length];
				if (Line2D.Intersect(pRayE.x, pRayE.z, p.x, p.z, x1.x, x1.z, x2.x, x2.z))
				{
					nrIntersect++;
				}
			}
			// if point is inside, then number of intersections must be odd
			return (nrIntersect & 1) == 1;
		}
		return false;
	}
	
	public void GetBoundingBox(out Vector3 center, out Vector3 extents)
	{
		// The box is computed once from _points and the transform position, then reused on every
		// later call.
		if (_boundingBoxCalculated)
		{
			center = _boundingBoxCenter;
			extents = _boundingBoxExtents;
		}
		else
		{
			var xMin = _points[0];
			var xMax = _points[0];
			foreach (var p in _points)
			{
				xMin.x = Mathf.Min(p.x, xMin.x);
				xMin.z = Mathf.Min(p.z, xMin.z);
				xMax.x = Mathf.Max(p.x, xMax.x);
				xMax.z = Mathf.Max(p.z, xMax.z);
			}
			
			center = transform.position + (xMin + xMax)*0.5f;
			// use the transform.position only for the center's y value
			center.y = transform.position.y;
			extents = new Vector3(xMax.x - xMin.x, _height, xMax.z - xMin.z)*0.5f;
			_boundingBoxCenter = center;
			_boundingBoxExtents = extents;
			_boundingBoxCalculated = true;
		}
	}
	
	public Vector3 GetClosestPoint(Vector3 p)
	{
		var closestPoint = Vector3.zero;
		var closestDistSqr = -1f;
		for (var i = 0; i < _points.Length; i++)
		{
			var x1 = transform.position + _points[i];
			var x2 = transform.position + _points[(i + 1)%_points.Length];
			var c = Line2D.ClosestPoint(x1, x2, p);
			// Setting y to the point's height makes the distance purely horizontal.
			c.y = p.y;
			var csqr = (p - c).sqrMagnitude;
			if (closestDistSqr < 0f || csqr < closestDistSqr)
			{
				closestDistSqr = csqr;
				closestPoint = c;
			}
		}
		return closestPoint;
	}
}

public class Line2D
{
	public static bool Intersect(float ax0, float ay0, float ax1, float ay1,
	                             float bx0, float by0, float bx1, float by1)
	{
		var df0 = ComputeDirection(bx0, by0, bx1, by1, ax0, ay0);
		var df1 = ComputeDirection(bx0, by0, bx1, by1, ax1, ay1);
		var df2 = ComputeDirection(ax0, ay0, ax1, ay1, bx0, by0);
		var df3 = ComputeDirection(ax0, ay0, ax1, ay1, bx1, by1);

		// True when each segment's endpoints lie strictly on opposite sides of the other segment,
		// or when an endpoint is collinear with the other segment and within its bounds.
		return ((df0 < 0 && df1 > 0) || (df0 > 0 && df1 < 0))
		       && ((df2 < 0 && df3 > 0) || (df2 > 0 && df3 < 0))
		       || (df0 == 0 && IsOnSegment(bx0, by0, bx1, by1, ax0, ay0))
		       || (df1 == 0 && IsOnSegment(bx0, by0, bx1, by1, ax1, ay1))
		       || (df2 == 0 && IsOnSegment(ax0, ay0, ax1, ay1, bx0, by0))
		       || (df3 == 0 && IsOnSegment(ax0, ay0, ax1, ay1, bx1, by1));
	}
	
	public static Vector3 ClosestPoint(Vector3 l0, Vector3 l1, Vector3 p)
	{
		var l = l1 - l0;
		var v = p - l0;
		// d is the projection of p onto the line as a fraction of the segment length; below 0 it
		// clamps to l0 and above 1 to l1.
		var d = Vector3.Dot(l, v)/l.sqrMagnitude;
		if (d < 0)
		{
			return l0;
		}
		if (d > 1)
		{
			return l1;
		}
		return l0 + l*d;
	}
	
	static bool IsOnSegment(float xi, float yi, float xj, float yj,
	                        float xk, float yk)
	{
		return (xi <= xk || xj <= xk) && (xk <= xi || xk <= xj)
		       && (yi <= yk || yj <= yk) && (yk <= yi || yk <= yj);
	}
	
	
	static int ComputeDirection(float xi, float yi, float xj, float yj,
	                            float xk, float yk)
	{
		var a = (xk - xi)*(yj - yi);
		var b = (xj - xi)*(yk - yi);
		// The sign of a - b tells which side of the line from i to j the point k lies on;
		// near-equal terms count as collinear and return 0.
		if (Mathf.Approximately(a, b))
		{
			return 0;
		}
		return (int) Mathf.Sign(a - b);
	}
}

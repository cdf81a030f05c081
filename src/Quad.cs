using UnityEngine;

public class Triangle
{
	// OUT puts 'intersectable' onto where the segment intersects the triangle in 3D space, not on the triangle's surface
	public static bool IntersectLineSegment(Vector3 P1, Vector3 P2, Vector3 P3, Vector3 R1, Vector3 R2, out Vector3 intersection)
	{
		intersection = Vector3.zero;
		Vector3 N = Vector3.Cross(P2 - P1, P3 - P1).normalized;
		float d1 = Vector3.Dot(R1 - P1, N);
    	float d2 = Vector3.Dot(R2 - P1, N);
		
		// IF THE POINTS ARE ON THE SAME SIDE OF THE TRIANGLE, THEN THEY CANT INTERSECT IT
    	if (d1 * d2 >= 0f) 
		{
    		return false;
		}
			
		if (Mathf.Approximately(d1, d2))
			return false;
			
			// Interpolates at the plane crossing: d1 = 2 and d2 = -1 give a point two thirds of
			// the way from R1 to R2.
			intersection = R1 + (R2 - R1) * (-d1 / (d2 - d1));

			// Each edge test keeps the point on the inner side; the winding order of P1, P2, P3
			// sets which side that is.
			Vector3 D = Vector3.Cross(N, (P2 - P1).normalized);
			if (Vector3.Dot(D, intersection - P1) < 0)
				return false;
			D = Vector3.Cross(N, (P3 - P2).normalized);
			if (Vector3.Dot(D, intersection - P2) < 0)
				return false;
			D = Vector3.Cross(N, (P1 - P3).normalized);
			if (Vector3.Dot(D, intersection - P1) < 0)
				return false;
			return true;
	}
}

/// <summary>
/// Splits the quad into triangles p0 p1 p3 and p3 p1 p2, so the corners must be given in order
/// around the quad.
/// </summary>
public class Quad
{
	public static bool IntersectsLineSegment(Ray ray, float rayLength, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, out Vector3 intersection)
	{
		if (Triangle.IntersectLineSegment(p0, p1, p3, ray.origin, ray.origin + ray.direction * rayLength, out intersection))
		{
			return true;
		}
		if (Triangle.IntersectLineSegment(p3, p1, p2, ray.origin, ray.origin + ray.direction * rayLength, out intersection))
		{
			return true;
		}
		return false;
	}
}

/*
 * Builds a path from quadratic Bezier segments and samples it by distance along the whole path.
 * AddSegment stores each segment's three points and its closed-form length, so _points always
 * holds three entries per entry in _lengths, and _totalLength is their running sum. Evaluate turns
 * t in [0,1] into a segment index and a local fraction through GetSegmentIndexAndOffset, then
 * applies the Bernstein form of that segment. DebugRender samples Evaluate to draw the curve with
 * Unity debug lines.
 */
using UnityEngine;
using System.Collections.Generic;


// Constructs a Quadratic Bezier Curve,
// accepting a series of control points.
// Every 3 points inputted creates a separate
// curve segment.
//
// http://en.wikipedia.org/wiki/Bezier_curve
public class QuadraticBezierCurve {
	private List<Vector3> _points;
	private List<float> _lengths;
	private float _totalLength;

	public QuadraticBezierCurve() {
		_points = new List<Vector3>();
		_lengths = new List<float>();
		_totalLength = 0;
	}
	
	public void AddSegment(Vector3 p0, Vector3 p1, Vector3 p2) {
		float length = CalculateCurveLength(p0, p1, p2);
		_points.Add(p0);
		_points.Add(p1);
		_points.Add(p2);
		_lengths.Add(length);
		_totalLength += length;
	}
	
	/// <summary>
	/// Walks the segments, summing lengths, until it reaches the one that contains t*_totalLength;
	/// offset is the fraction of that segment's length. Example: lengths 4 and 6 with t=0.7 give a
	/// target of 7, which skips segment 0 (0..4) and lands in segment 1 with offset (7-4)/6=0.5.
	/// The 0.0001 margin lets t=1 land in the last segment despite float sums; an empty curve
	/// returns false.
	/// </summary>
	public bool GetSegmentIndexAndOffset(float t, out int index, out float offset) {
		index = 0;
		offset = 0;
		
		t = Mathf.Clamp01(t);
		
		float targetLength = t * _totalLength;
		float currentLength = 0;
		
		index = 0;
		for(; index<_lengths.Count; index++) {
			float currentSegmentLength = _lengths[index];
			
			if (targetLength >= currentLength-0.0001f && targetLength <= currentLength+currentSegmentLength + 0.0001f) {
				offset = (targetLength-currentLength)/currentSegmentLength;
				return true;
			}
			currentLength += currentSegmentLength;
		}
		
		return false;
	}
	
	/// <summary>
	/// On a failed lookup it logs and returns a zero point and a right tangent rather than
	/// throwing.
	/// </summary>
	public void Evaluate(float t, out Vector3 point, out Vector3 tangent) {
		t = Mathf.Clamp01(t);

		int index;
		float offset;

		if (!GetSegmentIndexAndOffset(t, out index, out offset)) {
			point = Vector3.zero;
			tangent = Vector3.right;
			Debug.LogError("Error finding index and offset on curve.");
			return;
		}
		
		// A segment index maps to three consecutive points because AddSegment stores them in
		// triples.
		Vector3 p0 = _points[(index * 3) + 0];
		Vector3 p1 = _points[(index * 3) + 1];
		Vector3 p2 = _points[(index * 3) + 2];
		
		point = Vector3.zero;
		point += (1-offset)*(1-offset) * p0;
		point += 2 * (1-offset) * offset * p1;
		point += offset*offset * p2;
		
		// Derivative of the quadratic, 2((p1-p0)+u(p0-2p1+p2)), normalized so only the direction
		// is returned.
		tangent = 2 * ((p1-p0) + offset*(p0+p2-p1*2)); //derivative
		tangent = tangent.normalized;
	}
	
	public float GetSegmentLength(int index) {
		return _lengths[index];
	}
	
	/// <summary>
	/// Closed-form arc length over u in [0,1], integrating |2au+b| where B(u)=au^2+bu+p0; the speed
	/// squared is Au^2+Bu+C. Nearly straight curves (a·a &lt;= 0.01) use the chord length instead,
	/// which avoids dividing by sqrt(A) near zero.
	/// </summary>
	public static float CalculateCurveLength(Vector3 p0, Vector3 p1, Vector3 p2) {
		// p0 is first point
		// p1 is second point
		// p2 is ending point
		Vector3 a = p0 - 2 * p1 + p2;
		Vector3 b = 2*p1 -2*p0;
		
		if (Vector3.Dot(a,a) <= 0.01f) {
			return (p2 - p0).magnitude;
		}
		
		float A = 4 * Vector3.Dot(a, a);
		float B = 4 * Vector3.Dot(a, b);
		float C = Vector3.Dot(b, b);
		
		float tA = 2 * Mathf.Sqrt(A + B + C); // umin/v
		float tB = Mathf.Sqrt(A); //w/v
		float tC = 2 * A * tB; 
		float tD = 2 * Mathf.Sqrt(C); // w*umin/v
		
		float tE = B / tB;
		float tF = tC*tA + tB*B*(tA - tD) + (4*C*A - B*B) * Mathf.Log(((2 * tB) + tE + tA) / (tE + tD));
		
		return tF / (4*tC);
	}
	
	public float GetLength() {
		return _totalLength;
	}
	
	public void DebugRender(Color color, int steps) {
		DebugRender(color, steps, false, Color.white);
	}

	public void DebugRender(Color color, int steps, bool renderControlPoints, Color controlPointsColor) {
		Vector3 lastPoint = Vector3.zero;
		Vector3 point = Vector3.zero;
		
		for(int i=0; i<steps; i++) {
			Vector3 p;
			Vector3 t;
			// Samples steps points evenly in t from 0 to 1 and joins each point after the first to
			// the previous one.
			Evaluate((float)i/(float)(steps-1), out p, out t);
			
			lastPoint = p;
			if (i>0) {
				Debug.DrawLine(lastPoint, point, color);
			}
			point = lastPoint;
		}
		
		for(int i=0; i<_points.Count; i++) {
			// The middle point of each triple is the off-curve control point. End points are
			// always marked; control points are marked only on request.
			bool isControl = ((i % 3) == 1);
			if (!isControl || renderControlPoints) {
				Vector3 p = _points[i];
				Debug.DrawLine(p+Vector3.up*0.25f, p-Vector3.up*0.25f, controlPointsColor);
				Debug.DrawLine(p+Vector3.right*0.25f, p-Vector3.right*0.25f, controlPointsColor);
				Debug.DrawLine(p+Vector3.forward*0.25f, p-Vector3.forward*0.25f, controlPointsColor);
			}
		}
	}
}

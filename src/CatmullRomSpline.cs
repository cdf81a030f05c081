using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Catmull-Rom spline through _points, stored in _parent's local space when a parent is set. Build
/// must run before Evaluate, GetLength or GetSegmentLength, and again after points change.
/// </summary>
[System.Serializable]
public class CatmullRomSpline
{
    public List<Vector3> _points;
    [HideInInspector]
    public bool _isLooping;
    [HideInInspector]
    public List<float> _lengths;
    [HideInInspector]
    public float _totalLength;
    [HideInInspector]
    public Transform _parent;

    public CatmullRomSpline()
    {
        _points = new List<Vector3>();
        _lengths = null;
        _totalLength = 0;
    }

    public void Add( Vector3 p )
    {
        // Points are stored local to _parent so the curve follows the parent when it moves;
        // GetPoint converts back to world space.
        _points.Add( _parent ? _parent.InverseTransformPoint( p ) : p );
    }

    public void Add( Vector3 p, int i )
    {
        _points.Insert( i, _parent ? _parent.InverseTransformPoint( p ) : p );
    }

    public void Build( bool isLooping )
    {
        Build( isLooping, 0.1f );
    }

    public void Build( bool isLooping, float stepSize )
    {
        if ( _points.Count < 2 )
        {
            Debug.LogError( "At least two points needs to be provided." );
            return;
        }

        _isLooping = isLooping;
        _totalLength = 0;
        // A looping spline has one segment per point, including last back to first; an open one
        // has Count - 1.
        int loop = _points.Count - ( _isLooping ? 0 : 1 );
        _lengths = new List<float>( loop );
        for ( int i = 0; i < loop; i++ )
        {
            Vector3 p0, p1, p2, p3;
            GetControlPoints( i, out p0, out p1, out p2, out p3 );

            // More appropriate step size based on control point distances
            int steps = (int)Mathf.Max( 2, Mathf.Ceil( ( ( p1 - p2 ).magnitude * 1.5f ) / stepSize ) );

            float d = 0;
            Vector3 prevPoint = Vector3.zero;
            Vector3 point = Vector3.zero;
            for ( int j = 0; j < steps; j++ )
            {
                // Dividing by steps - 1 makes the last sample land exactly on t = 1; at least two
                // steps keep it from being 0/0.
                point = GetPoint( p0, p1, p2, p3, ( float )j / ( steps - 1 ) );
                if ( j > 0 )
                {
                    d += ( point - prevPoint ).magnitude;
                }
                prevPoint = point;
            }

            _lengths.Add( d );
            _totalLength += d;
        }
    }

    public void Evaluate( float t, out Vector3 point, out Vector3 tangent )
    {
        t = Mathf.Clamp01( t );
        // t is a fraction of total arc length, not of segment count, so motion along the spline
        // has even speed across segments of unequal length.
        float d = t * _totalLength;
        int index = 0;
        float lt = 0;
        float clen = 0;
        for ( int i = 0; i < _lengths.Count; i++ )
        {
            // Calculate upper bound of segment
            float elen = _lengths[i];
            // The last segment also takes d equal to the total length, so t = 1 maps to its end
            // instead of matching nothing.
            if ( d >= clen && ( d < clen + elen || i == _lengths.Count - 1 ) )
            {
                index = i;
                // Calculate how much we have gone over the lower bound
                lt = ( d - clen ) / elen;
                break;
            }
            clen += elen;
        }
        Vector3 p0, p1, p2, p3;
        GetControlPoints( index, out p0, out p1, out p2, out p3 );
        point = GetPoint( p0, p1, p2, p3, lt );
        tangent = GetTangent( p0, p1, p2, p3, lt );
    }

    /*
	 * Gets the control points according to which two points are supposed to be interpolated.
	 * 
	 * Given two points A and B, we need two control points for each point, in this case A.1 and B.0  
	 * 
	 *      A.1
	 *      o--.
	 *     /    \
	 * --o--------o--
	 *  A         B
	 *            B.0
	 * Because of this when evaluating segment AB we must use points A.0, A, B, and B.1
	 * A.0 is obtained from the previous point, B.1 from the point after. The end points have no previous and after.
	 * An exception is made when the spline is looping, it then wraps to the last element for A.0, and if B is the
	 * last point then its next point is the first.
	 */
    private void GetControlPoints( int index, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3 )
    {
        // Make sure it does not go out of bounds
        index = Mathf.Min( index, _points.Count - 1 );
        p1 = _points[index];
        p2 = _points[( index + 1 ) % _points.Count];
        if ( index - 1 < 0 )
        {
			// If looping is true then take the last element
            if ( _isLooping )
            {
                p0 = _points[index - 1 + _points.Count];
            }
            else
            {
                // Open ends mirror the neighbour through the endpoint so the curve starts along
                // the straight line from p1 to p2.
                p0 = p1 * 2 - p2;
            }
        }
        else
        {
            p0 = _points[index - 1];
        }
        if ( index + 2 >= _points.Count )
        {
            if ( _isLooping )
            {
                p3 = _points[index + 2 - _points.Count];
            }
            else
            {
                p3 = p2 * 2 - p1;
            }
        }
        else
        {
            p3 = _points[index + 2];
        }
    }

    private Vector3 GetPoint( Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t )
    {
        Vector3 V = Vector3.zero;
        V += 2 * p1;
        V += ( -p0 + p2 ) * t;
        V += ( 2 * p0 - 5 * p1 + 4 * p2 - p3 ) * t * t;
        V += ( -p0 + 3 * p1 - 3 * p2 + p3 ) * t * t * t;
        V *= 0.5f;

        // Only the position is converted to world space; GetTangent returns its vector in
        // _parent's local space.
        return _parent != null ? _parent.TransformPoint( V ) : V;
    }

    private Vector3 GetTangent( Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t )
    {
        Vector3 V = Vector3.zero;
        V += -p0 + p2;
        V += 2 * ( 2 * p0 - 5 * p1 + 4 * p2 - p3 ) * t;
        V += 3 * ( -p0 + 3 * p1 - 3 * p2 + p3 ) * t * t;
        V *= 0.5f;
        return V;
    }

    public float GetSegmentLength( int index )
    {
        return _lengths[index];
    }

    public float GetLength()
    {
        return _totalLength;
    }

    public bool IsLooping()
    {
        return _isLooping;
    }
}

/*
 * Bends jointed transforms in the wind. Each joint turns _transform0 from its rest rotation about
 * an axis perpendicular to both wind and bone. The angle grows with bone length, wind strength and
 * how crosswise the wind blows. The joint then eases toward that pose. Objects more than 100 units
 * from the main camera horizontally are skipped.
 */
using UnityEngine;

public class WindAffected : MonoBehaviour
{
    [System.Serializable]
	public class WindAffectedJoint
	{
        const float ANGLE_PER_LENGTH = 0.1f;
        const float ANGLE_PER_WIND_STRENGTH = 0.1f;

        [HideInInspector]
		public Quaternion _originalRotation;
		public Transform _transform0;
		public Transform _transform1;
        public float _flexibility = 1;

		public void Simulate(float masterStiffness)
		{
            if (_flexibility == 0) return;
            Quaternion originalRot = _transform0.localRotation;
            // Dividing by lossyScale.x keeps bending consistent across scaled objects.
            Vector3 wind = Wind._instance.GetWindAtPoint(_transform1.position) * (1 / _transform0.lossyScale.x);
			// This is 1 when the wind crosses the bone and 0 when it blows along it.
			float difference = 1 - Mathf.Abs(Vector3.Dot((_transform1.position - _transform0.position).normalized, wind.normalized));
            float angle = difference * (_transform1.position - _transform0.position).magnitude * 
                (1 / _transform0.lossyScale.x) * ANGLE_PER_LENGTH * wind.magnitude * ANGLE_PER_WIND_STRENGTH;
			Vector3 axis = Vector3.Cross(wind.normalized, (_transform0.position - _transform1.position).normalized);
			// Resetting to rest first stops angles from accumulating; the Slerp below eases from
			// last frame's rotation.
			_transform0.localRotation = _originalRotation;
            _transform0.RotateAround(axis, angle * _flexibility * masterStiffness);
            _transform0.localRotation = Quaternion.Slerp(originalRot, _transform0.localRotation, Time.deltaTime * 5);
		}
	}

	public WindAffectedJoint[] _joints;
	public float _masterFlexibility = 1;

	void Start()
	{
		foreach(WindAffectedJoint joint in _joints)
		{
			// Rest rotations are captured once here, so poses set later are not picked up.
			joint._originalRotation = joint._transform0.localRotation;
		}
	}

	void Update()
	{
        //At this distance it will be impossible to notice any difference
        Vector3 objPos = transform.position;
        Vector3 camPos = Camera.main.transform.position;
        objPos.y = camPos.y = 0;
        // 10000 is 100 squared; only horizontal distance counts because both y values were zeroed.
        if ((objPos - camPos).sqrMagnitude > 10000) return;

		foreach(WindAffectedJoint joint in _joints)
		{
            joint.Simulate(_masterFlexibility);
		}
	}
}

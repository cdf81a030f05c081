/*
 * Describes one camera shake started at the current time: each type sets an envelope and noise
 * parameters in the constructor, and GetOffset and GetRotation return Perlin noise centered on
 * zero, scaled by intensity and by that envelope. MouseCamera sums these each frame and drops a
 * shake once Finished reports that its enter and exit times have passed.
 */
using UnityEngine;

public class Shake
{
	public enum ShakeType
	{
		TREE,
		ATTACKED_SMALL,
        ATTACKED_LARGE,
        WAVE,
        BIRD,
        LOG_FALL,
        LOG_SHAKE
	}
    private float _enterTime;   // How long it takes to reach full intensity
    private float _exitTime;    // Decay time
    private float _intensity;
    private float _xSpeed;      // Horizontal perlin speed
    private float _ySpeed;      // Vertical perlin speed
    private float _rotIntensity;// Rotation intensity
    private float _rotSpeed;    // Rotation perlin speed
    private float _time;

    public Shake(ShakeType type)
    {
        // Start time; later calls measure age from Time.time, so they follow game time.
        _time = Time.time;
        switch (type)
        {
            case ShakeType.TREE:
                _enterTime = 0.05f;
                _exitTime = 0.5f;
                _intensity = 0.5f;
                _xSpeed = 5.0f;
                _ySpeed = 7.0f;
                _rotIntensity = 30.0f;
                _rotSpeed = 1.0f;
                break;
            case ShakeType.ATTACKED_SMALL:
                _enterTime = 0.05f;
                _exitTime = 0.3f;
                _intensity = 0.5f;
                _xSpeed = 8.0f;
                _ySpeed = 7.0f;
                _rotIntensity = 0.0f;
                _rotSpeed = 0.0f;
                break;
            case ShakeType.ATTACKED_LARGE:
                _enterTime = 0.05f;
                _exitTime = 0.4f;
                _intensity = 0.5f;
                _xSpeed = 7.0f;
                _ySpeed = 7.0f;
                _rotIntensity = 30.0f;
                _rotSpeed = 1.0f;
                break;
            case ShakeType.WAVE:
                _enterTime = 0.2f;
                _exitTime = 1.5f;
                _intensity = 0.5f;
                // With zero x and y speed the noise is sampled at a fixed point, so the offset
                // changes only with the envelope; this type mainly rolls.
                _xSpeed = 0.0f;
                _ySpeed = 0.0f;
                _rotIntensity = 50.0f;
                _rotSpeed = 2.0f;
                break;
            case ShakeType.BIRD:
                _enterTime = 0.2f;
                _exitTime = 1.2f;
                _intensity = 0.5f;
                _xSpeed = 0.0f;
                _ySpeed = 0.0f;
                _rotIntensity = 50.0f;
                _rotSpeed = 2.0f;
                break;
            case ShakeType.LOG_FALL:
                // Slow build: 3.5 seconds rising to full strength, then 1 second of decay, 4.5
                // seconds in total.
                _enterTime = 3.5f;
                _exitTime = 1.0f;
                _intensity = 0.25f;
                _xSpeed = 2.0f;
                _ySpeed = 2.0f;
                _rotIntensity = 4.0f;
                _rotSpeed = 1.0f;
                break;
            case ShakeType.LOG_SHAKE:
                _enterTime = 0.5f;
                _exitTime = 0.5f;
                _intensity = 0.25f;
                _xSpeed = 2.0f;
                _ySpeed = 2.0f;
                _rotIntensity = 4.0f;
                _rotSpeed = 1.0f;
                break;
        }
    }

    public Vector3 GetOffset()
    {
        Vector3 ret = Vector3.zero;
        float t = Time.time - _time;
        // The envelope rises linearly from 0 to 1 over _enterTime and falls back to 0 over
        // _exitTime; for TREE, an age of 0.025 gives 0.5 and an age of 0.3 gives (0.5 - 0.25) /
        // 0.5 = 0.5. Subtracting 0.5 centers the noise on zero.
        ret.x = (Mathf.PerlinNoise(-Time.time * _xSpeed, Time.time * _xSpeed) - 0.5f) * _intensity * ((t <= _enterTime) ? t / _enterTime : ((_exitTime - (t - _enterTime))) / _exitTime);
        ret.y = (Mathf.PerlinNoise(Time.time * _ySpeed, -Time.time * _ySpeed) - 0.5f) * _intensity * ((t <= _enterTime) ? t / _enterTime : ((_exitTime - (t - _enterTime))) / _exitTime);
        return ret;
    }

    public float GetRotation()
    {
        float t = Time.time - _time;
        // Same envelope as GetOffset, applied to a roll in degrees of about half of _rotIntensity
        // either way.
        return (Mathf.PerlinNoise(Time.time * _rotSpeed, -Time.time * _rotSpeed) - 0.5f) * _rotIntensity * ((t <= _enterTime) ? t / _enterTime : ((_exitTime - (t - _enterTime))) / _exitTime);
    }
	
    public bool Finished()
    {
        // Past this age the envelope would turn negative; MouseCamera checks Finished before
        // sampling and drops the shake.
        return (Time.time - _time) > (_enterTime + _exitTime);
    }
}

/*
 * Follows the player each unpaused frame and tells every player child whether it lies within this
 * light's range.
 */
using UnityEngine;

public class PlayerLight : MonoBehaviour {

    public PlayerPhysics _player;

    private Light _light;
    public Vector3 _offset = Vector3.up;

    private void Start() {
        _light = light;
    }
    
    private void LateUpdate() {
        if (MenuBase.Paused) return;

        // The offset is in player-local space, so it turns with the player.
        transform.position = _player.transform.TransformPoint(_offset);
        
        foreach (PlayerChild child in _player.Children) {
            float distance = Vector3.Distance(transform.position, child.transform.position);
            child.SetInLight(distance <= _light.range);
        }
    }
}

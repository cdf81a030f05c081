/*
 * Tags a SoundContainer with a player sound kind; serializable so Unity stores it inside
 * components.
 */
using UnityEngine;

[System.Serializable]
public class PlayerSoundContainer : SoundContainer {
    public enum PlayerSoundType {
        SNEAK_START, SNEAK_END, SPRINT_END, MOUSE_PRESS, MOUSE_CALL,
        DARKNESS_TIMER, CUBS_SCARED, ATTACK, CUB_FED, TALL_GRASS,
        LOOK_UP, SNIFF, BURN, SHAKE
    }

    public PlayerSoundType _type;
}

/*
 * Tags a serializable SoundContainer with one child sound kind from a fixed enum whose explicit
 * values run from 0 to 11.
 */
using UnityEngine;

[System.Serializable]
public class ChildSoundContainer : SoundContainer
{
	// Mood List
	public enum ChildSoundType
	{
		DISTANCE_WHIMPER = 0,
		HAPPY_YELPING    = 1,
		DEATH_BY_NIGHT   = 2,
		LOOK_UP          = 3,
		TURN             = 4,
		SNIFF            = 5,
		BURN             = 6,
		FOOD_YELPING     = 7,
		FOOD_WHIMPER     = 8,
		SHAKE            = 9,
		YELP             = 10,
		BARK             = 11,
	}
	public ChildSoundType _type;
}

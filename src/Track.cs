/*
 * An audio clip with fade times, plus its runtime playback object and state.
 */
using System;
using UnityEngine;

[Serializable]
public class Track
{
	public AudioClip _clip;
	public float _fadeIn;
	public float _fadeOut;
	[HideInInspector]
	public AudioObject _ao;
	[HideInInspector]
	public bool _playing;
}

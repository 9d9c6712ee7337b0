/*
 * Unity asset holding one editable curve, defaulting to a rise from (0,0) to (1,1).
 */
using UnityEngine;

public class DSAnimationCurve : ScriptableObject
{
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
}

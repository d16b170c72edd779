/*
 * Pairs one AnimationClip with two EventArray fields, for animation start and finish.
 */
using Telmeno;
using UnityEngine;

public struct AnimList
{
	public AnimationClip PlayAnimation;

	public EventArray OnAnimStart;

	public EventArray OnAnimFinish;
}

/*
 * Groups eight AnimationClip fields into one serializable class, so Unity can show and assign them
 * in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class OwlAnimations
{
    public AnimationClip Flapping;
    public AnimationClip Fly;
    public AnimationClip FlyLanding;
    public AnimationClip Happy;
    public AnimationClip Idle;
    public AnimationClip Sad;
    public AnimationClip Shock;
    public AnimationClip Talk;
}

// Stands in for the Spine runtime (spine-csharp and spine-unity 3.x): a SkeletonAnimation whose skeleton
// lists its animations (name, Duration) and whose AnimationState records the animation set on each track.
// Plain: no bones, no pose, nothing drawn, no events raised.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public string name;
        public float Duration;
        public Animation(string name, float duration) { this.name = name; Duration = duration; }
    }

    public class SkeletonData
    {
        public List<Animation> Animations = new List<Animation>();
        public Animation FindAnimation(string name) => Animations.Find(a => a.name == name);
    }

    public class Skeleton
    {
        public SkeletonData Data = new SkeletonData();
        /// <summary>The stand-in keeps no bones, so there is no pose to put back.</summary>
        public void SetToSetupPose() { }
    }

    public class TrackEntry
    {
        public Animation Animation;
    }

    public class AnimationState
    {
        readonly SkeletonData data;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public AnimationState(SkeletonData data) { this.data = data; }

        /// <summary>Sets the track's animation; throws ArgumentException when the skeleton has no animation of that name.</summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation a = data.FindAnimation(animationName);
            if (a == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return tracks[trackIndex] = new TrackEntry { Animation = a };
        }

        public void ClearTracks() => tracks.Clear();
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public Skeleton skeleton = new Skeleton();
        public Spine.AnimationState state;
        public Spine.AnimationState AnimationState => state;

        public SkeletonAnimation() { state = new Spine.AnimationState(skeleton.Data); }
    }
}

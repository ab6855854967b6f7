// Stands in for Bone2D, the 2D skeletal-animation runtime whose armatures play their clips through a Unity
// Animator. Plain: an Armature records the clip on its Animator and calls back once the clip's length has
// passed; a Slot keeps its displayIndex and color. Nothing is drawn.
using System;
using System.Collections;
using UnityEngine;

namespace Bone2D
{
    public class Armature : MonoBehaviour
    {
        /// <summary>The clip names, in the order PlayAnimationByIndex counts them.</summary>
        public string[] anims = new string[0];
        /// <summary>Each clip's length in seconds, in the order of anims; a missing or non-positive entry means defaultAnimLength.</summary>
        public float[] animLengths = new float[0];
        public float defaultAnimLength = 1f;
        /// <summary>The object's Animator; added on Awake when the object has none.</summary>
        public Animator animator;

        /// <summary>The clip played last (null before any).</summary>
        public string currentAnimation { get; private set; }

        int plays;

        void Awake() { EnsureAnimator(); }

        public void PlayAnimation(string name) => PlayAnimation(name, null, 0f);
        public void PlayAnimation(string name, Action onFinished) => PlayAnimation(name, onFinished, 0f);
        public void PlayAnimation(string name, float crossfade) => PlayAnimation(name, null, crossfade);

        /// <summary>
        /// Cross-fades to the clip over `crossfade` seconds and calls onFinished once the clip's length has passed
        /// (scaled time, through a coroutine of this armature). Playing another clip first drops the callback.
        /// </summary>
        public void PlayAnimation(string name, Action onFinished, float crossfade)
        {
            currentAnimation = name;
            EnsureAnimator().CrossFade(name, crossfade);
            int play = ++plays;
            if (onFinished != null) StartCoroutine(CallWhenDone(GetAnimLength(name), play, onFinished));
        }

        public void PlayAnimationByIndex(int index) => PlayAnimation(anims[index], null, 0f);
        public void PlayAnimationByIndex(int index, Action onFinished) => PlayAnimation(anims[index], onFinished, 0f);
        public void PlayAnimationByIndex(int index, Action onFinished, float crossfade) => PlayAnimation(anims[index], onFinished, crossfade);

        public float GetAnimLength(string name)
        {
            int i = Array.IndexOf(anims, name);
            return i >= 0 && i < animLengths.Length && animLengths[i] > 0 ? animLengths[i] : defaultAnimLength;
        }

        Animator EnsureAnimator()
        {
            if (animator == null) animator = GetComponent<Animator>();
            if (animator == null) animator = gameObject.AddComponent<Animator>();
            return animator;
        }

        IEnumerator CallWhenDone(float seconds, int play, Action onFinished)
        {
            yield return new WaitForSeconds(seconds);
            if (play == plays) onFinished();
        }
    }

    /// <summary>A drawing slot of an armature: which picture it shows (-1 none) and its tint.</summary>
    public class Slot : MonoBehaviour
    {
        public int displayIndex;
        public Color color = Color.white;
    }
}

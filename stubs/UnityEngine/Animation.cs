// Headless stand-in for the Unity engine (see README): legacy Animation, AnimationState, AnimationClip and WrapMode (clips play for their length; no pose is computed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    public sealed class AnimationClip : Object
    {
        // A placeholder clip lasts one second unless the length is set.
        public float length { get; set; } = 1f;
    }

    public class TrackedReference
    {
        public static bool operator ==(TrackedReference x, TrackedReference y) => ReferenceEquals(x, y);
        public static bool operator !=(TrackedReference x, TrackedReference y) => !ReferenceEquals(x, y);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public static implicit operator bool(TrackedReference exists) => !ReferenceEquals(exists, null);
    }

    public sealed class AnimationState : TrackedReference
    {
        internal Animation m_Animation;
        internal AnimationClip m_Clip;
        bool m_Enabled;

        internal AnimationState(Animation animation, AnimationClip clip, string name)
        {
            m_Animation = animation;
            m_Clip = clip;
            this.name = name;
        }

        public string name { get; set; }
        public AnimationClip clip => m_Clip;

        // An enabled state is playing: Animation.StepAll advances its time.
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                m_Enabled = value;
                if (value) Animation.s_Playing.Add(m_Animation);
            }
        }

        public float weight { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        public float length => m_Clip == null ? 0f : m_Clip.length;

        public float normalizedTime
        {
            get => length > 0f ? time / length : 0f;
            set => time = value * length;
        }

        public void AddMixingTransform(Transform mix) => AddMixingTransform(mix, true);

        /// <summary>
        /// Ignored here, while in Unity it makes the state animate only that transform and, when
        /// recursive, its children.
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive)
        {
        }

        internal AnimationState CopyFor(Animation owner) =>
            new AnimationState(owner, m_Clip, name) { speed = speed, wrapMode = wrapMode, layer = layer, weight = weight };
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        internal static readonly HashSet<Animation> s_Playing = new HashSet<Animation>(ReferenceEqualityComparer.Instance);

        // The states belong to the instance that made them; a clone (MemberwiseClone) copies them on first use.
        static readonly ConditionalWeakTable<Animation, object> s_Owners = new ConditionalWeakTable<Animation, object>();
        List<AnimationState> m_States = new List<AnimationState>();
        AnimationClip m_Clip;

        List<AnimationState> States
        {
            get
            {
                if (!s_Owners.TryGetValue(this, out _))
                {
                    var copy = new List<AnimationState>();
                    if (m_States != null)
                        foreach (AnimationState s in m_States) copy.Add(s.CopyFor(this));
                    m_States = copy;
                    s_Owners.Add(this, null);
                }
                return m_States;
            }
        }

        // The default clip; setting it also adds a state of that name.
        public AnimationClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                if (value != null && Find(value.name) == null) States.Add(new AnimationState(this, value, value.name));
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            AnimationState s = Find(newName);
            if (s != null) States.Remove(s);
            States.Add(new AnimationState(this, clip, newName));
        }

        AnimationState Find(string name)
        {
            foreach (AnimationState s in States)
                if (s.name == name) return s;
            return null;
        }

        // A name without a clip gets a placeholder clip (no animation assets exist here).
        AnimationState GetOrAdd(string name)
        {
            AnimationState s = Find(name);
            if (s == null)
            {
                var placeholder = new AnimationClip();
                placeholder.name = name;
                s = new AnimationState(this, placeholder, name);
                States.Add(s);
            }
            return s;
        }

        /// <summary>
        /// Here an unknown name gets a new state with a one-second placeholder clip, while Unity's
        /// indexer gives null for a name that has no clip.
        /// </summary>
        public AnimationState this[string name] => name == null ? null : GetOrAdd(name);

        public bool Play()
        {
            if (m_Clip == null) return false;
            return Play(m_Clip.name);
        }

        // Stops the other states of the same layer; a state already playing is not rewound.
        public bool Play(string animation)
        {
            if (animation == null) return false;
            // Because of this, a name with no clip still plays here and the method returns true,
            // while Unity returns false for it.
            AnimationState target = GetOrAdd(animation);
            foreach (AnimationState s in States)
            {
                if (s != target && s.layer == target.layer && s.enabled)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
            if (!target.enabled) target.time = 0f;
            target.weight = 1f;
            target.enabled = true;
            return true;
        }

        public void CrossFade(string animation) => Play(animation);

        /// <summary>
        /// Both overloads ignore the fade and switch at once like Play, while Unity blends the
        /// weights over fadeLength, which is 0.3 seconds when none is given.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) => Play(animation);

        public void Stop()
        {
            foreach (AnimationState s in States)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = Find(name);
            if (s == null) return;
            s.enabled = false;
            s.time = 0f;
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = Find(name);
            return s != null && s.enabled;
        }

        public IEnumerator GetEnumerator() => new List<AnimationState>(States).GetEnumerator();

        // Called by the frame loop: advances every playing state of enabled, active animations; a state
        // that does not loop stops (and rewinds) at the end of its clip.
        internal static void StepAll(float dt)
        {
            foreach (Animation a in new List<Animation>(s_Playing))
            {
                if (a == null || a.gameObject == null) { s_Playing.Remove(a); continue; }
                bool any = false;
                foreach (AnimationState s in a.States)
                {
                    if (!s.enabled) continue;
                    any = true;
                    if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
                    s.time += dt * s.speed;
                    WrapMode mode = s.wrapMode;
                    if (mode == WrapMode.Loop || mode == WrapMode.PingPong) continue;
                    if (mode == WrapMode.ClampForever)
                    {
                        if (s.time > s.length) s.time = s.length;
                        continue;
                    }
                    if (s.time >= s.length)
                    {
                        s.enabled = false;
                        s.time = 0f;
                    }
                }
                if (!any) s_Playing.Remove(a);
            }
        }
    }
}

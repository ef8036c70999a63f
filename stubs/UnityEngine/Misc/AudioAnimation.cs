// Stand-in for the Unity engine: audio, animation, animator and curves (state holders with simulated time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { m_Name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        /// <summary>Reads the length from a RIFF/WAVE header; other data gives a clip of unknown length.</summary>
        internal static AudioClip FromBytes(string name, byte[] d)
        {
            if (d != null && d.Length > 44 && d[0] == 'R' && d[1] == 'I' && d[8] == 'W' && d[9] == 'A')
            {
                int ch = BitConverter.ToInt16(d, 22), rate = BitConverter.ToInt32(d, 24), bits = BitConverter.ToInt16(d, 34);
                int dataLen = d.Length - 44;
                return Create(name, bits > 0 && ch > 0 ? dataLen / (bits / 8) / ch : 0, ch, rate, false);
            }
            return Create(name, 0, 1, 44100, false);
        }
    }

    public partial class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop, m_Mute, m_PlayOnAwake = true;
        [SerializeField] private float m_Volume = 1f;
        private float m_StartedAt = -1, m_PausedAt = -1;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        /// <summary>
        /// Time keeps counting past the clip's length even when looping, since it is simulated time
        /// minus the start. Unity reports the position inside the clip instead.
        /// </summary>
        public float time => m_StartedAt < 0 ? 0 : (m_PausedAt >= 0 ? m_PausedAt : Time.time) - m_StartedAt;
        /// <summary>Playing from Play() until the clip's length has passed in simulated time (forever when looping).</summary>
        public bool isPlaying => m_StartedAt >= 0 && m_PausedAt < 0 && (m_Loop || m_Clip == null || m_Clip.length <= 0 || time < m_Clip.length);
        public void Play() { m_StartedAt = Time.time; m_PausedAt = -1; }
        public void Stop() { m_StartedAt = -1; m_PausedAt = -1; }
        public void Pause() { if (m_StartedAt >= 0 && m_PausedAt < 0) m_PausedAt = Time.time; }
    }

    public partial class AnimationClip : Object
    {
        /// <summary>
        /// Here the length can be set and defaults to one second. In Unity it is read-only and
        /// comes from the clip's curves.
        /// </summary>
        public float length { get; set; } = 1f;
    }

    public partial class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float length => clip != null ? clip.length : 0;
    }

    public partial class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private List<AnimationClip> m_Clips = new List<AnimationClip>();
        [SerializeField] private AnimationClip m_Clip;
        private string m_Playing;
        private float m_PlayStart;

        public AnimationClip clip { get => m_Clip; set => m_Clip = value; }
        public void AddClip(AnimationClip c, string newName)
        {
            // This renames the clip object itself, so a clip added under two names stays in the
            // list once, under the last name. Unity leaves the clip's name alone and gives that
            // name to the new state.
            c.name = newName;
            m_Clips.RemoveAll(x => x.name == newName);
            m_Clips.Add(c);
            if (m_Clip == null) m_Clip = c;
        }
        public AnimationState this[string name] => States().FirstOrDefault(s => s.name == name);
        private IEnumerable<AnimationState> States() =>
            m_Clips.Where(c => c != null).Select(c => new AnimationState { clip = c, name = c.name });
        public IEnumerator GetEnumerator() => States().ToList().GetEnumerator();

        public bool Play() => m_Clip != null && Play(m_Clip.name);
        public bool Play(string animation)
        {
            if (!m_Clips.Any(c => c != null && c.name == animation)) { Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!"); return false; }
            m_Playing = animation; m_PlayStart = Time.time;
            return true;
        }
        public void Stop() => m_Playing = null;
        public void Stop(string name) { if (m_Playing == name) m_Playing = null; }
        public bool IsPlaying(string name) => m_Playing == name && Time.time - m_PlayStart < (this[name]?.length ?? 0);
        public bool isPlaying => m_Playing != null && IsPlaying(m_Playing);
    }

    public partial struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_Length, m_Elapsed;
        public float length => m_Length;
        public float normalizedTime => m_Length > 0 ? m_Elapsed / m_Length : 0;
        public bool IsName(string name) => name == m_Name || name == "Base Layer." + m_Name;
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>Keeps parameters and the current state; Play switches state and calls the state machine behaviours' enter/exit.</summary>
    public partial class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        private readonly List<StateMachineBehaviour> m_Behaviours = new List<StateMachineBehaviour>();
        private string m_State = "Default";
        private float m_StateStart;

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out object v) && v is bool b && b;
        public void SetTrigger(string name) => m_Params[name] = true;
        public void ResetTrigger(string name) => m_Params.Remove(name);

        /// <summary>Stand-in addition: attaches a state machine behaviour (as the controller asset would hold it).</summary>
        public void AddBehaviour(StateMachineBehaviour b) => m_Behaviours.Add(b);
        public T GetBehaviour<T>() where T : StateMachineBehaviour => m_Behaviours.OfType<T>().FirstOrDefault();
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => m_Behaviours.OfType<T>().ToArray();

        /// <summary>
        /// The length is always one second and the layer index is ignored. Unity gives the state's
        /// real length for that layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { m_Name = m_State, m_Length = 1f, m_Elapsed = (Time.time - m_StateStart) * speed };

        public void Play(string stateName) => Play(stateName, 0, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        /// <summary>
        /// This switches state at once and calls every attached behaviour's OnStateExit and then
        /// OnStateEnter, whatever state the behaviour belongs to. In Unity the switch and these
        /// callbacks come with the next animator update.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            AnimatorStateInfo old = GetCurrentAnimatorStateInfo(layer);
            foreach (var b in m_Behaviours.ToArray()) b.OnStateExit(this, old, layer);
            m_State = stateName;
            m_StateStart = Time.time - normalizedTime;
            AnimatorStateInfo now = GetCurrentAnimatorStateInfo(layer);
            foreach (var b in m_Behaviours.ToArray()) b.OnStateEnter(this, now, layer);
        }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() : this(new Keyframe[0]) { }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = t1 == t0 ? 0 : (v1 - v0) / (t1 - t0);
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) =>
            new AnimationCurve(new Keyframe(t0, v0, 0, 0), new Keyframe(t1, v1, 0, 0));

        /// <summary>Cubic Hermite between neighbouring keys using their tangents; clamped outside the range.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 0;
            while (keys[i + 1].time < time) i++;
            Keyframe a = keys[i], b = keys[i + 1];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    [Serializable]
    public partial class Gradient
    {
        /// <summary>
        /// This always returns white. Unity blends the gradient's colour and alpha keys.
        /// </summary>
        public Color Evaluate(float time) => Color.white;
    }
}

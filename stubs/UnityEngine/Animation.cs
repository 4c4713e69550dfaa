// Stand-in for the game engine's animation types (4.x scripting API). Nothing is animated: the Animator
// keeps its parameters, layer weights and the state it was told to play; the legacy Animation keeps its
// states, which play for their clip's length in game time. A state that no clip backs gets a blank clip.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public enum AvatarTarget
	{
		Root = 0,
		Body = 1,
		LeftFoot = 2,
		RightFoot = 3,
		LeftHand = 4,
		RightHand = 5
	}

	public enum HumanBodyBones
	{
		Hips = 0,
		Spine = 7,
		Chest = 8,
		Neck = 9,
		Head = 10,
		LeftIndexProximal = 27,
		RightIndexProximal = 42
	}

	public struct MatchTargetWeightMask
	{
		public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
		{
			this.positionXYZWeight = positionXYZWeight;
			this.rotationWeight = rotationWeight;
		}

		public Vector3 positionXYZWeight { get; set; }

		public float rotationWeight { get; set; }
	}

	public struct AnimatorStateInfo
	{
		internal string m_Name;

		public int nameHash { get { return m_Name == null ? 0 : Animator.StringToHash(m_Name); } }

		public int tagHash { get { return 0; } }

		public float length { get { return 0f; } }

		public bool loop { get { return false; } }

		public float normalizedTime { get { return 0f; } }

		public bool IsName(string name) { return m_Name != null && (m_Name == name || m_Name.EndsWith("." + name) || name.EndsWith("." + m_Name)); }
	}

	public struct AnimatorTransitionInfo
	{
		public int nameHash { get { return 0; } }

		public int userNameHash { get { return 0; } }
	}

	public class RuntimeAnimatorController : Object
	{
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
		private readonly List<float> m_LayerWeights = new List<float> { 1f };
		private readonly Dictionary<int, AnimatorStateInfo> m_States = new Dictionary<int, AnimatorStateInfo>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed { get; set; } = 1f;

		public bool applyRootMotion { get; set; }

		public bool isHuman { get { return false; } }

		public bool isMatchingTarget { get { return false; } }

		public int layerCount { get { return m_LayerWeights.Count; } }

		public Vector3 rootPosition
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rootRotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		// CRC-32 of the name, so equal names give equal hashes.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		private T Get<T>(int id)
		{
			object v;
			return m_Parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T);
		}

		public void SetFloat(string name, float value) { m_Parameters[StringToHash(name)] = value; }

		public void SetFloat(int id, float value) { m_Parameters[id] = value; }

		public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }

		public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }

		public float GetFloat(string name) { return Get<float>(StringToHash(name)); }

		public float GetFloat(int id) { return Get<float>(id); }

		public void SetBool(string name, bool value) { m_Parameters[StringToHash(name)] = value; }

		public void SetBool(int id, bool value) { m_Parameters[id] = value; }

		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }

		public bool GetBool(int id) { return Get<bool>(id); }

		public void SetInteger(string name, int value) { m_Parameters[StringToHash(name)] = value; }

		public void SetInteger(int id, int value) { m_Parameters[id] = value; }

		public int GetInteger(string name) { return Get<int>(StringToHash(name)); }

		public int GetInteger(int id) { return Get<int>(id); }

		public void SetTrigger(string name) { m_Parameters[StringToHash(name)] = true; }

		public void SetTrigger(int id) { m_Parameters[id] = true; }

		public float GetLayerWeight(int layerIndex) { return layerIndex >= 0 && layerIndex < m_LayerWeights.Count ? m_LayerWeights[layerIndex] : 0f; }

		public void SetLayerWeight(int layerIndex, float weight)
		{
			if (layerIndex >= 0 && layerIndex < m_LayerWeights.Count) m_LayerWeights[layerIndex] = weight;
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			AnimatorStateInfo state = new AnimatorStateInfo();
			state.m_Name = stateName;
			m_States[layer < 0 ? 0 : layer] = state;
		}

		public void CrossFade(string stateName, float transitionDuration) { Play(stateName, -1); }

		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo state;
			m_States.TryGetValue(layerIndex, out state);
			return state;
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

		public bool IsInTransition(int layerIndex) { return false; }

		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime)
		{
		}

		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime)
		{
		}

		public void InterruptMatchTarget()
		{
		}

		public void InterruptMatchTarget(bool completeMatch)
		{
		}

		// No avatar is loaded, so no bone is mapped.
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }

		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		internal Animation m_Owner;
		internal float m_Start;
		internal bool m_Playing;

		public string name { get; set; }

		public AnimationClip clip { get; internal set; }

		public float speed { get; set; } = 1f;

		public float weight { get; set; }

		public int layer { get; set; }

		public WrapMode wrapMode { get; set; }

		public bool enabled
		{
			get { return m_Playing; }
			set { if (value) m_Owner.Begin(this); else m_Playing = false; }
		}

		public float length { get { return clip.length; } }

		public float time
		{
			get { return m_Playing ? (Time.time - m_Start) * speed : 0f; }
			set { m_Start = Time.time - (speed != 0f ? value / speed : 0f); }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}

		internal bool Playing()
		{
			if (m_Playing && wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong && wrapMode != WrapMode.ClampForever && Mathf.Abs(time) >= length)
			{
				m_Playing = false;
				weight = 0f;
			}
			return m_Playing;
		}

		public static implicit operator bool(AnimationState exists) { return exists != null; }
	}

	// Legacy animation component.
	public class Animation : Behaviour
	{
		private readonly List<AnimationState> m_States = new List<AnimationState>();
		private readonly Queue<string> m_Queue = new Queue<string>();

		public AnimationClip clip { get; set; }

		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name] { get { return State(name); } }

		public AnimationClip GetClip(string name) { return State(name).clip; }

		public bool isPlaying
		{
			get
			{
				NextQueued();
				foreach (AnimationState s in m_States)
					if (s.Playing()) return true;
				return false;
			}
		}

		private AnimationState State(string name)
		{
			foreach (AnimationState s in m_States)
				if (s.name == name) return s;
			AnimationClip c = clip != null && clip.name == name ? clip : new AnimationClip();
			c.name = name;
			return AddState(c, name);
		}

		private AnimationState AddState(AnimationClip c, string name)
		{
			AnimationState state = new AnimationState();
			state.m_Owner = this;
			state.name = name;
			state.clip = c;
			state.wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
			m_States.Add(state);
			return state;
		}

		internal void Begin(AnimationState state)
		{
			state.m_Playing = true;
			state.m_Start = Time.time;
			state.weight = 1f;
		}

		private void NextQueued()
		{
			if (m_Queue.Count == 0) return;
			foreach (AnimationState s in m_States)
				if (s.Playing()) return;
			Play(m_Queue.Dequeue());
		}

		public bool IsPlaying(string name)
		{
			NextQueued();
			return State(name).Playing();
		}

		public bool Play()
		{
			if (clip == null) return false;
			return Play(clip.name);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = State(animation);
			foreach (AnimationState s in m_States)
				if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) s.m_Playing = false;
			Begin(state);
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }

		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			if (queue == QueueMode.PlayNow || !isPlaying) Play(animation);
			else m_Queue.Enqueue(animation);
			return State(animation);
		}

		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }

		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }

		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue); }

		public void Stop()
		{
			m_Queue.Clear();
			foreach (AnimationState s in m_States) s.m_Playing = false;
		}

		public void Stop(string name) { State(name).m_Playing = false; }

		public void Rewind()
		{
			foreach (AnimationState s in m_States) s.m_Start = Time.time;
		}

		public void Rewind(string name) { State(name).m_Start = Time.time; }
	}
}

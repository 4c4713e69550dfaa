// Stand-in for the game engine's animation types (4.x scripting API). Nothing is drawn and no clip is
// read. The Animator runs its controller's layers (the states, tags and transitions of a controller
// file, see RuntimeAnimatorController) on its parameters once a frame after Update, each state's time
// running on in game time at the Animator's speed, and poses the bones as the model first had them;
// its root motion is a target match, else the travel of the navigation agent beside it that leaves
// the position to it, applied or handed to the scripts' OnAnimatorMove. The legacy Animation keeps
// its states, which play for their clip's length in game time. A state that no clip backs gets a
// blank clip.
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

		internal string m_Tag;

		internal float m_Length;

		internal float m_Time;

		internal float m_Turn;

		public int nameHash { get { return m_Name == null ? 0 : Animator.StringToHash(m_Name); } }

		public int tagHash { get { return m_Tag == null ? 0 : Animator.StringToHash(m_Tag); } }

		public float length { get { return m_Length; } }

		public bool loop { get { return false; } }

		// Played lengths since the state began: past 1 the state has reached its end.
		public float normalizedTime { get { return m_Time; } }

		public bool IsName(string name) { return m_Name != null && (m_Name == name || m_Name.EndsWith("." + name) || name.EndsWith("." + m_Name)); }
	}

	public struct AnimatorTransitionInfo
	{
		internal string m_Name;

		internal string m_UserName;

		public int nameHash { get { return m_Name == null ? 0 : Animator.StringToHash(m_Name); } }

		public int userNameHash { get { return m_UserName == null ? 0 : Animator.StringToHash(m_UserName); } }
	}

	// An animation controller: its layers, each with its states (the first is where the layer
	// starts) and the transitions between them, read from a controller file in the stand-in's own
	// plain text format, one statement a line ('#' starts a comment):
	//
	//   layer <name>
	//   state <name> [tag <tag>] [length <seconds, default 1>] [turn <degrees the root turns about
	//       the up axis over the state's length>] [event <normalized time> <function>[(<string>)]]...
	//   <from state, or any> -> <to state> [when <condition>, ...] [exit [<normalized time, default 1>]]
	//       [name <user name>] [duration <seconds, default 0.1>]
	//
	// A condition is <parameter> (a true bool or a set trigger, which the transition uses up),
	// !<parameter>, or <parameter> <op> <number> with op one of < > == !=. A state's event is the
	// clip's animation event: when the state's time passes it, the function is called on the
	// Animator's object (as SendMessage does, no receiver needed), with the event's string
	// parameter when one is written in parentheses.
	public class RuntimeAnimatorController : Object
	{
		internal sealed class State
		{
			public string Name;

			public string Tag;

			public float Length = 1f;

			public float Turn;

			// The clip's animation events: at the normalized time, the function is sent to the
			// Animator's object.
			public List<KeyValuePair<float, string>> Events = new List<KeyValuePair<float, string>>();
		}

		internal sealed class Condition
		{
			public int Parameter;

			public string Op;

			public float Value;
		}

		internal sealed class Transition
		{
			public string From;

			public string To;

			public List<Condition> Conditions = new List<Condition>();

			public float ExitTime = -1f;

			public string UserName;

			public float Duration = 0.1f;
		}

		internal sealed class Layer
		{
			public List<State> States = new List<State>();

			public List<Transition> Transitions = new List<Transition>();

			public State Find(string name)
			{
				return States.Find((State s) => s.Name == name);
			}
		}

		internal readonly List<Layer> m_Layers = new List<Layer>();

		internal static RuntimeAnimatorController Parse(string text, string name)
		{
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			controller.name = name;
			Layer layer = null;
			foreach (string raw in text.Replace("\r\n", "\n").Split('\n'))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				List<string> words = new List<string>(line.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries));
				if (words[0] == "layer")
				{
					layer = new Layer();
					controller.m_Layers.Add(layer);
				}
				else if (words[0] == "state")
				{
					State state = new State { Name = words[1] };
					for (int i = 2; i + 1 < words.Count; i += 2)
					{
						if (words[i] == "tag") state.Tag = words[i + 1];
						else if (words[i] == "length") state.Length = Number(words[i + 1]);
						else if (words[i] == "turn") state.Turn = Number(words[i + 1]);
						else if (words[i] == "event") state.Events.Add(new KeyValuePair<float, string>(Number(words[i + 1]), words[++i + 1]));
					}
					layer.States.Add(state);
				}
				else
				{
					Transition transition = new Transition { From = words[0] == "any" ? null : words[0], To = words[2] };
					for (int i = 3; i < words.Count; i++)
					{
						if (words[i] == "exit")
						{
							transition.ExitTime = i + 1 < words.Count && char.IsDigit(words[i + 1][0]) ? Number(words[++i]) : 1f;
						}
						else if (words[i] == "name") transition.UserName = words[++i];
						else if (words[i] == "duration") transition.Duration = Number(words[++i]);
						else if (words[i] == "when")
						{
							List<string> condition = new List<string>();
							for (i++; i < words.Count && words[i] != "exit" && words[i] != "name" && words[i] != "duration"; i++)
							{
								bool last = words[i].EndsWith(",");
								condition.Add(words[i].TrimEnd(','));
								if (last || i + 1 >= words.Count || words[i + 1] == "exit" || words[i + 1] == "name" || words[i + 1] == "duration")
								{
									transition.Conditions.Add(ParseCondition(condition));
									condition.Clear();
								}
							}
							i--;
						}
					}
					layer.Transitions.Add(transition);
				}
			}
			return controller;
		}

		private static Condition ParseCondition(List<string> words)
		{
			if (words.Count == 1)
			{
				bool not = words[0].StartsWith("!");
				return new Condition { Parameter = Animator.StringToHash(words[0].TrimStart('!')), Op = not ? "!" : "" };
			}
			return new Condition { Parameter = Animator.StringToHash(words[0]), Op = words[1], Value = Number(words[2]) };
		}

		private static float Number(string text)
		{
			return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public class Animator : Behaviour
	{
		// A layer's playing state, and the transition under way with the state it leads to.
		private sealed class LayerPlay
		{
			public AnimatorStateInfo Current;

			public RuntimeAnimatorController.Transition Transition;

			public AnimatorStateInfo Next;

			public float TransitionTime;
		}

		private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
		private readonly HashSet<int> m_Triggers = new HashSet<int>();
		private readonly List<float> m_LayerWeights = new List<float> { 1f };
		private readonly List<LayerPlay> m_Layers = new List<LayerPlay> { new LayerPlay() };
		private RuntimeAnimatorController m_Controller;
		private Vector3 m_DeltaPosition;
		private float m_DeltaYaw;
		private List<KeyValuePair<Transform, Quaternion>> m_Pose;
		private List<Transform> m_PoseParents;
		private bool m_Matching;
		private Vector3 m_MatchFrom;
		private Vector3 m_MatchPosition;
		private Vector3 m_MatchMask;
		private float m_MatchStart;
		private float m_MatchEnd;
		private float m_MatchFromYaw;
		private float m_MatchYaw;
		private float m_MatchYawWeight;
		private readonly List<string> m_Events = new List<string>();

		// A new controller starts each of its layers in its first state.
		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				m_Controller = value;
				m_Layers.Clear();
				m_LayerWeights.Clear();
				int count = (object)value != null ? Mathf.Max(1, value.m_Layers.Count) : 1;
				for (int i = 0; i < count; i++)
				{
					LayerPlay play = new LayerPlay();
					if ((object)value != null && i < value.m_Layers.Count && value.m_Layers[i].States.Count > 0)
					{
						play.Current = Info(value.m_Layers[i].States[0]);
					}
					m_Layers.Add(play);
					m_LayerWeights.Add(i == 0 ? 1f : 0f);
				}
			}
		}

		public float speed { get; set; } = 1f;

		public bool applyRootMotion { get; set; }

		public bool isHuman { get { return false; } }

		public bool isMatchingTarget { get { return m_Matching; } }

		public int layerCount { get { return m_Layers.Count; } }

		public Vector3 deltaPosition { get { return m_DeltaPosition; } }

		public Vector3 rootPosition
		{
			get { return transform.position + m_DeltaPosition; }
			set { transform.position = value; }
		}

		public Quaternion rootRotation
		{
			get { return Quaternion.AngleAxis(m_DeltaYaw, Vector3.up) * transform.rotation; }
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

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

		public void SetTrigger(int id)
		{
			m_Parameters[id] = true;
			m_Triggers.Add(id);
		}

		public float GetLayerWeight(int layerIndex) { return layerIndex >= 0 && layerIndex < m_LayerWeights.Count ? m_LayerWeights[layerIndex] : 0f; }

		public void SetLayerWeight(int layerIndex, float weight)
		{
			if (layerIndex >= 0 && layerIndex < m_LayerWeights.Count) m_LayerWeights[layerIndex] = weight;
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			LayerPlay play = m_Layers[Mathf.Clamp(layer, 0, m_Layers.Count - 1)];
			RuntimeAnimatorController.State state = (object)m_Controller != null && layer < m_Controller.m_Layers.Count ? m_Controller.m_Layers[Mathf.Max(layer, 0)].Find(stateName) : null;
			play.Current = Info(state ?? new RuntimeAnimatorController.State { Name = stateName });
			play.Current.m_Time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
			play.Transition = null;
		}

		public void CrossFade(string stateName, float transitionDuration) { Play(stateName, -1); }

		public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer); }

		// While a transition is under way the current state is still the one it leaves.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return layerIndex >= 0 && layerIndex < m_Layers.Count ? m_Layers[layerIndex].Current : new AnimatorStateInfo();
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex)
		{
			AnimatorTransitionInfo info = new AnimatorTransitionInfo();
			if (IsInTransition(layerIndex))
			{
				LayerPlay play = m_Layers[layerIndex];
				info.m_Name = play.Current.m_Name + " -> " + play.Next.m_Name;
				info.m_UserName = play.Transition.UserName;
			}
			return info;
		}

		public bool IsInTransition(int layerIndex) { return layerIndex >= 0 && layerIndex < m_Layers.Count && m_Layers[layerIndex].Transition != null; }

		// The root goes to the target position (on the axes the mask weighs) and turns to the
		// target's heading (as much as the mask's rotation weight) while the base layer's state
		// plays from the start to the end normalized time.
		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime)
		{
			m_Matching = true;
			m_MatchFrom = transform.position;
			m_MatchPosition = matchPosition;
			m_MatchMask = weightMask.positionXYZWeight;
			m_MatchFromYaw = transform.eulerAngles.y;
			m_MatchYaw = matchRotation.eulerAngles.y;
			m_MatchYawWeight = weightMask.rotationWeight;
			m_MatchStart = startNormalizedTime;
			m_MatchEnd = targetNormalizedTime;
		}

		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime)
		{
			MatchTarget(matchPosition, matchRotation, targetBodyPart, weightMask, startNormalizedTime, 1f);
		}

		public void InterruptMatchTarget()
		{
			InterruptMatchTarget(true);
		}

		public void InterruptMatchTarget(bool completeMatch)
		{
			if (m_Matching && completeMatch)
			{
				transform.position = Matched(1f);
				transform.rotation = Quaternion.AngleAxis(MatchedYaw(1f), Vector3.up) * transform.rotation;
			}
			m_Matching = false;
		}

		// No avatar is loaded, so no bone is mapped.
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

		private static AnimatorStateInfo Info(RuntimeAnimatorController.State state)
		{
			return new AnimatorStateInfo { m_Name = state.Name, m_Tag = state.Tag, m_Length = state.Length, m_Turn = state.Turn };
		}

		private Vector3 Matched(float progress)
		{
			Vector3 position = transform.position;
			for (int axis = 0; axis < 3; axis++)
			{
				if (m_MatchMask[axis] > 0f)
				{
					position[axis] = Mathf.Lerp(m_MatchFrom[axis], m_MatchPosition[axis], progress * m_MatchMask[axis]);
				}
			}
			return position;
		}

		// The turn about the up axis that brings the root to the matched heading at the progress.
		private float MatchedYaw(float progress)
		{
			return Mathf.DeltaAngle(transform.eulerAngles.y, Mathf.LerpAngle(m_MatchFromYaw, m_MatchYaw, progress * m_MatchYawWeight));
		}

		// The clips pose the model's bones each frame, before the scripts' LateUpdate adds to the
		// pose: here the pose is the one the model had when the Animator first played (the
		// rotations of the objects under it then, while each stays under the same parent).
		private void Pose()
		{
			if (m_Pose == null)
			{
				m_Pose = new List<KeyValuePair<Transform, Quaternion>>();
				m_PoseParents = new List<Transform>();
				foreach (Transform t in GetComponentsInChildren<Transform>(true))
				{
					if ((object)t != transform)
					{
						m_Pose.Add(new KeyValuePair<Transform, Quaternion>(t, t.localRotation));
						m_PoseParents.Add(t.parent);
					}
				}
			}
			for (int i = 0; i < m_Pose.Count; i++)
			{
				if ((object)m_Pose[i].Key.parent == m_PoseParents[i])
				{
					m_Pose[i].Key.localRotation = m_Pose[i].Value;
				}
			}
		}

		private bool Holds(RuntimeAnimatorController.Condition condition)
		{
			object value;
			m_Parameters.TryGetValue(condition.Parameter, out value);
			if (condition.Op == "" || condition.Op == "!")
			{
				return (value is bool && (bool)value) != (condition.Op == "!");
			}
			float number = value is float ? (float)value : value is int ? (int)value : 0f;
			switch (condition.Op)
			{
			case "<": return number < condition.Value;
			case ">": return number > condition.Value;
			case "==": return number == condition.Value;
			default: return number != condition.Value;
			}
		}

		// One frame of the layers: the states' time runs on at the Animator's speed, a transition
		// under way ends after its duration, else the first transition whose conditions hold starts.
		private void Evaluate(float deltaTime)
		{
			for (int i = 0; i < m_Layers.Count; i++)
			{
				LayerPlay play = m_Layers[i];
				float step = deltaTime * speed;
				if (i == 0 && play.Transition == null && play.Current.m_Time < 1f && play.Current.m_Length > 0f)
				{
					m_DeltaYaw = play.Current.m_Turn * Mathf.Min(step / play.Current.m_Length, 1f - play.Current.m_Time);
				}
				Advance(i, ref play.Current, step);
				if (play.Transition != null)
				{
					Advance(i, ref play.Next, step);
					play.TransitionTime += step;
					if (play.TransitionTime >= play.Transition.Duration)
					{
						play.Current = play.Next;
						play.Transition = null;
					}
					continue;
				}
				if ((object)m_Controller == null || i >= m_Controller.m_Layers.Count)
				{
					continue;
				}
				RuntimeAnimatorController.Layer layer = m_Controller.m_Layers[i];
				foreach (RuntimeAnimatorController.Transition transition in layer.Transitions)
				{
					if ((transition.From == null ? transition.To == play.Current.m_Name : transition.From != play.Current.m_Name)
						|| (transition.ExitTime >= 0f && play.Current.m_Time < transition.ExitTime) || !transition.Conditions.TrueForAll(Holds))
					{
						continue;
					}
					foreach (RuntimeAnimatorController.Condition condition in transition.Conditions)
					{
						if (m_Triggers.Remove(condition.Parameter))
						{
							m_Parameters[condition.Parameter] = false;
						}
					}
					play.Next = Info(layer.Find(transition.To));
					play.Transition = transition;
					play.TransitionTime = 0f;
					break;
				}
			}
		}

		// A state's time runs on by the step; the events it passes are kept to be sent.
		private void Advance(int layer, ref AnimatorStateInfo info, float step)
		{
			float before = info.m_Time;
			info.m_Time += info.m_Length > 0f ? step / info.m_Length : 0f;
			RuntimeAnimatorController.State state = (object)m_Controller != null && layer < m_Controller.m_Layers.Count ? m_Controller.m_Layers[layer].Find(info.m_Name) : null;
			if (state != null)
			{
				foreach (KeyValuePair<float, string> e in state.Events)
				{
					if (before < e.Key && e.Key <= info.m_Time)
					{
						m_Events.Add(e.Value);
					}
				}
			}
		}

		// One frame of every playing Animator: its layers (then the animation events they passed),
		// then its root motion (a target match, else the travel of the navigation agent beside it
		// that leaves the position to it, and the turn of the base layer's state). The object's
		// scripts that take OnAnimatorMove read the motion from rootPosition and place the object;
		// without them it is applied when applyRootMotion is set.
		internal static void StepAll(float deltaTime)
		{
			foreach (GameObject go in GameObject.SceneObjects())
			{
				Animator animator = go.activeInHierarchy ? go.GetComponent<Animator>() : null;
				if ((object)animator == null || !animator.enabled)
				{
					continue;
				}
				animator.Evaluate(deltaTime);
				foreach (string function in animator.m_Events.ToArray())
				{
					int open = function.IndexOf('(');
					go.SendMessage(open < 0 ? function : function.Substring(0, open), open < 0 ? null : function.Substring(open + 1).TrimEnd(')'), SendMessageOptions.DontRequireReceiver);
				}
				animator.m_Events.Clear();
				animator.Pose();
				NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
				animator.m_DeltaPosition = (object)agent != null && agent.enabled && !agent.updatePosition ? agent.velocity * deltaTime : Vector3.zero;
				if (animator.m_Matching)
				{
					LayerPlay play = animator.m_Layers[0];
					float time = play.Transition != null ? play.Next.m_Time : play.Current.m_Time;
					float progress = animator.m_MatchEnd > animator.m_MatchStart ? Mathf.Clamp01((time - animator.m_MatchStart) / (animator.m_MatchEnd - animator.m_MatchStart)) : 1f;
					animator.m_DeltaPosition = animator.Matched(progress) - go.transform.position;
					animator.m_DeltaYaw = animator.MatchedYaw(progress);
					animator.m_Matching = progress < 1f;
				}
				bool handled = false;
				foreach (Component c in go.ComponentList.ToArray())
				{
					MonoBehaviour script = c as MonoBehaviour;
					if ((object)script != null && !script.m_Destroyed && script.enabled && Messages.Find(script.GetType(), "OnAnimatorMove", 0) != null)
					{
						handled = true;
						Messages.Call(script, "OnAnimatorMove");
					}
				}
				if (!handled && animator.applyRootMotion)
				{
					go.transform.position += animator.m_DeltaPosition;
					go.transform.rotation = animator.rootRotation;
				}
				animator.m_DeltaPosition = Vector3.zero;
				animator.m_DeltaYaw = 0f;
			}
		}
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

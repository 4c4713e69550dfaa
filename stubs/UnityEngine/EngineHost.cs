// Stand-in for the engine's player loop. Not an engine API: the host (example/, tests) sets the
// folders and runs frames. One frame: Start of new scripts, FixedUpdate steps (each followed by the
// rigidbodies' motion), Update, Invoke, coroutines, the navigation agents' travel, the Animators'
// root motion, LateUpdate, OnGUI, WaitForEndOfFrame coroutines, the destroys that are due, a
// pending level load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		private sealed class InvokeEntry
		{
			public MonoBehaviour Owner;

			public string Method;

			public float Due;

			public float Repeat;
		}

		private sealed class DestroyEntry
		{
			public Object Target;

			public float Due;
		}

		private static string s_ProjectFolder;

		private static string s_ResourcesFolder;

		private static string s_StreamingAssetsFolder;

		private static string s_PersistentDataFolder;

		private static string s_TemporaryCacheFolder;

		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

		private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();

		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

		private static readonly List<DestroyEntry> s_Destroys = new List<DestroyEntry>();

		// Folder holding Assets/ (default: the working folder).
		public static string ProjectFolder
		{
			get { return s_ProjectFolder ?? Directory.GetCurrentDirectory(); }
			set { s_ProjectFolder = value; }
		}

		public static string ResourcesFolder
		{
			get { return s_ResourcesFolder ?? Path.Combine(ProjectFolder, "Assets", "Resources"); }
			set { s_ResourcesFolder = value; }
		}

		public static string StreamingAssetsFolder
		{
			get { return s_StreamingAssetsFolder ?? Path.Combine(ProjectFolder, "Assets", "StreamingAssets"); }
			set { s_StreamingAssetsFolder = value; }
		}

		// The streaming assets as shipped in the package, which Application.PreCacheStreamingAssets
		// copies into StreamingAssetsFolder (null: none; the streaming assets are used in place).
		public static string PackagedStreamingAssetsFolder { get; set; }

		public static string PersistentDataFolder
		{
			get { return s_PersistentDataFolder ?? Path.Combine(Directory.GetCurrentDirectory(), "PersistentData"); }
			set
			{
				s_PersistentDataFolder = value;
				PlayerPrefs.Unload();
			}
		}

		public static string TemporaryCacheFolder
		{
			get { return s_TemporaryCacheFolder ?? Path.Combine(Directory.GetCurrentDirectory(), "TemporaryCache"); }
			set { s_TemporaryCacheFolder = value; }
		}

		// The network as Application.internetReachability reports it, and whether WWW sends HTTP
		// requests (default and after Reset: not reachable, as this machine is offline).
		public static NetworkReachability InternetReachability { get; set; }

		// Simulated seconds one frame lasts.
		public static float FrameTime { get; set; } = 1f / 30f;

		// The build's level list: names by index, for LoadLevel(int) and loadedLevel. A name loaded
		// that is not in it is added at its end.
		public static List<string> Levels { get; } = new List<string>();

		// Every exception that a script callback threw (and the engine logged) since the last Reset,
		// so that the host can tell a run that went wrong.
		public static List<Exception> Exceptions { get; } = new List<Exception>();

		// Every URL that the game asked the device to open (Application.OpenURL), since the last
		// Reset.
		public static List<string> OpenedUrls { get; } = new List<string>();

		// Called when a level loads, after the old level's objects are destroyed and before
		// OnLevelWasLoaded: the host creates the level's objects here (scenes are not written).
		public static event Action<string> LevelLoading;

		// The texts that OnGUI drew (GUI.Label) in the last frame, in drawing order.
		public static List<string> GuiText { get; } = new List<string>();

		public static void RunFrame()
		{
			// A destroy that a message between frames asked for (a host's tap) is done before this
			// frame's scripts run, as at the end of the frame that would have delivered it.
			RunDestroys();
			Time.BeginFrame(FrameTime);
			Input.BeginFrame();
			RunStarts();
			float fixedStep = Time.fixedDeltaTime;
			while (fixedStep > 0f && Time.s_FixedTime + fixedStep <= Time.s_Time)
			{
				Time.s_FixedTime += fixedStep;
				Time.s_InFixedStep = true;
				try
				{
					CallAll("FixedUpdate");
					Rigidbody.StepAll(fixedStep);
					ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				}
				finally
				{
					Time.s_InFixedStep = false;
				}
				RunStarts();
			}
			CallAll("Update");
			RunInvokes();
			ResumeCoroutines(Coroutine.Wait.NextFrame);
			NavMeshAgent.StepAll(Time.deltaTime);
			Animator.StepAll(Time.deltaTime);
			CallAll("LateUpdate");
			GuiText.Clear();
			CallAll("OnGUI");
			ResumeCoroutines(Coroutine.Wait.EndOfFrame);
			RunDestroys();
			Application.RunPendingLoad();
		}

		// A press of a device key (the Android back key is Escape): down in the next frame, up in
		// the one after.
		public static void PressKey(KeyCode key)
		{
			Input.s_Pressed.Add(key);
		}

		// Sends OnApplicationPause(paused) and OnApplicationFocus(!paused), as the device does when
		// the game goes to the background and back.
		public static void ApplicationPause(bool paused)
		{
			SendToAll("OnApplicationPause", paused);
			SendToAll("OnApplicationFocus", !paused);
		}

		public static void Reset()
		{
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if ((object)go.transform.parent == null)
				{
					go.DestroyTree();
				}
			}
			GameObject.ClearScene();
			s_Coroutines.Clear();
			s_StartQueue.Clear();
			s_Invokes.Clear();
			s_Destroys.Clear();
			Application.ResetLevel();
			Exceptions.Clear();
			OpenedUrls.Clear();
			Input.Reset();
			GuiText.Clear();
			Resources.ClearCache();
			PlayerPrefs.Unload();
			Time.ResetClock();
			Random.seed = Random.StartSeed;
			InternetReachability = NetworkReachability.NotReachable;
		}

		// Scripts

		private static List<MonoBehaviour> ActiveScripts()
		{
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.ComponentList)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null)
					{
						result.Add(mb);
					}
				}
			}
			return result;
		}

		private static void CallAll(string method)
		{
			foreach (MonoBehaviour mb in ActiveScripts())
			{
				if (!mb.m_Destroyed && mb.m_Started && mb.enabled && mb.gameObject.activeInHierarchy)
				{
					Messages.Call(mb, method);
				}
			}
		}

		internal static void SendToAll(string method, object arg)
		{
			foreach (MonoBehaviour mb in ActiveScripts())
			{
				if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy)
				{
					Messages.Call(mb, method, arg);
				}
			}
		}

		internal static void RegisterStart(MonoBehaviour mb)
		{
			if (!mb.m_Started)
			{
				s_StartQueue.Add(mb);
			}
		}

		private static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				MonoBehaviour[] queue = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour mb in queue)
				{
					if (mb.m_Started || mb.m_Destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy)
					{
						continue;
					}
					mb.m_Started = true;
					Messages.Call(mb, "Start");
				}
			}
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine(owner, routine, methodName);
			s_Coroutines.Add(c);
			c.Step();
			return c;
		}

		internal static void RemoveCoroutine(Coroutine c)
		{
			s_Coroutines.Remove(c);
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if ((object)c.m_Owner == owner && (methodName == null || c.m_MethodName == methodName))
				{
					c.Stop();
				}
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if ((object)c.m_Owner == owner && c.m_Routine == routine)
				{
					c.Stop();
				}
			}
		}

		private static void ResumeCoroutines(Coroutine.Wait phase)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.IsDone)
				{
					continue;
				}
				if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy)
				{
					c.Stop();
					continue;
				}
				bool resume;
				switch (c.m_Wait)
				{
				case Coroutine.Wait.NextFrame:
					resume = phase == Coroutine.Wait.NextFrame && Time.frameCount >= c.m_ResumeFrame;
					break;
				case Coroutine.Wait.Seconds:
					resume = phase == Coroutine.Wait.NextFrame && Time.frameCount >= c.m_ResumeFrame && Time.s_Time >= c.m_ResumeTime;
					break;
				case Coroutine.Wait.Other:
					resume = phase == Coroutine.Wait.NextFrame && Time.frameCount >= c.m_ResumeFrame && c.OtherIsDone();
					break;
				default:
					resume = c.m_Wait == phase;
					break;
				}
				if (resume)
				{
					c.Step();
				}
			}
		}

		// Invoke

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.s_Time + time, Repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll((InvokeEntry e) => (object)e.Owner == owner && (method == null || e.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_Invokes.Exists((InvokeEntry e) => (object)e.Owner == owner && (method == null || e.Method == method));
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(e))
				{
					continue;
				}
				if (e.Owner.m_Destroyed)
				{
					s_Invokes.Remove(e);
					continue;
				}
				if (Time.s_Time < e.Due)
				{
					continue;
				}
				if (e.Repeat > 0f)
				{
					e.Due += e.Repeat;
				}
				else
				{
					s_Invokes.Remove(e);
				}
				System.Reflection.MethodInfo m = Messages.Find(e.Owner.GetType(), e.Method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
					continue;
				}
				Messages.Invoke(e.Owner, m, null);
			}
		}

		// Destroy

		internal static void ScheduleDestroy(Object target, float delay)
		{
			s_Destroys.Add(new DestroyEntry { Target = target, Due = Time.s_Time + delay });
		}

		private static void RunDestroys()
		{
			foreach (DestroyEntry e in s_Destroys.ToArray())
			{
				if (e.Due <= Time.s_Time)
				{
					s_Destroys.Remove(e);
					Object.DestroyNow(e.Target);
				}
			}
		}

		internal static void RaiseLevelLoading(string level)
		{
			Action<string> handler = LevelLoading;
			if (handler != null)
			{
				handler(level);
			}
		}
	}
}

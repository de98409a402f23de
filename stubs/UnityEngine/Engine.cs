// Stand-in for the Unity engine, not the engine itself: the scene, the small frame loop that the
// example and the tests drive, and the engine services that the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public static class Engine {
		/// <summary>
		/// The root objects of the scene; objects that no root holds, such as prefab templates, are
		/// not in it.
		/// </summary>
		public static readonly List<GameObject> Roots = new List<GameObject> ();
		public static string sceneName;
		internal static string pendingScene;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
		static readonly List<(MonoBehaviour script, string method, float next, float rate)> timers = new List<(MonoBehaviour, string, float, float)> ();

		public static void Register (string name, Action build) { scenes [name] = build; }

		/// <summary>
		/// Replaces the scene at once with the one registered under the name; static fields stay.
		/// </summary>
		public static void Load (string name) {
			Roots.Clear ();
			timers.Clear ();
			pendingScene = null;
			sceneName = name;
			scenes [name] ();
		}

		public static List<GameObject> ActiveObjects () {
			List<GameObject> list = new List<GameObject> ();
			foreach (GameObject root in Roots.ToArray ()) {
				Collect (root, list);
			}
			return list;
		}

		static void Collect (GameObject go, List<GameObject> list) {
			if (go.activeSelf) {
				list.Add (go);
				foreach (Transform child in go.transform) {
					Collect (child.gameObject, list);
				}
			}
		}

		internal static void Invoke (MonoBehaviour script, string method, float delay, float rate) {
			timers.Add ((script, method, Time.time + delay, rate));
		}

		/// <summary>
		/// One frame: Start for each active script not yet started, the mouse press on mouseDown,
		/// Update for each active script, the due InvokeRepeating calls, then a scene load that was
		/// asked for. Scripts created during the frame start on the next.
		/// </summary>
		public static void Frame (GameObject mouseDown = null) {
			Time.time += Time.deltaTime;
			List<GameObject> objects = ActiveObjects ();
			foreach (GameObject go in objects) {
				go.GetComponent<AudioSource> ()?.Advance ();
			}
			List<MonoBehaviour> scripts = objects.SelectMany (go => go.components.OfType<MonoBehaviour> ()).ToList ();
			foreach (MonoBehaviour script in scripts) {
				if (!script.started && script.gameObject.activeInHierarchy) {
					script.started = true;
					script.Call ("Start");
				}
			}
			mouseDown?.SendMessage ("OnMouseDown");
			foreach (MonoBehaviour script in scripts) {
				if (script.started && script.gameObject.activeInHierarchy) {
					script.Call ("Update");
				}
			}
			for (int i = 0; i < timers.Count; i++) {
				while (timers [i].next <= Time.time) {
					var timer = timers [i];
					timers [i] = (timer.script, timer.method, timer.next + timer.rate, timer.rate);
					timer.script.Call (timer.method);
				}
			}
			if (pendingScene != null) {
				Load (pendingScene);
			}
		}
	}

	public static class Time {
		public static float deltaTime = 1f / 60f;
		public static float time;
	}

	public static class Debug {
		public static void Log (object message) { Console.Error.WriteLine (message); }
	}

	public struct Touch {
		public Vector2 position;
	}

	/// <summary>
	/// Set by the example: the touches, whether the left mouse button is held, and where the mouse is.
	/// </summary>
	public static class Input {
		public static List<Touch> touches = new List<Touch> ();
		public static bool mouseHeld;
		public static Vector3 mousePosition;
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch (int index) { return touches [index]; }
		public static bool GetMouseButton (int button) { return button == 0 && mouseHeld; }
	}

	/// <summary>
	/// Whole numbers kept in memory; Save writes them to a plain text file, one "key=value" a line,
	/// that is read back on the next start. The file is PLAYERPREFS_FILE, else playerprefs.txt in
	/// the working folder.
	/// </summary>
	public static class PlayerPrefs {
		static Dictionary<string, int> values;

		static string path { get { return Environment.GetEnvironmentVariable ("PLAYERPREFS_FILE") ?? "playerprefs.txt"; } }

		static Dictionary<string, int> Values {
			get {
				if (values == null) {
					values = new Dictionary<string, int> ();
					if (File.Exists (path)) {
						foreach (string line in File.ReadAllLines (path)) {
							string[] pair = line.Split ('=');
							values [pair [0]] = int.Parse (pair [1]);
						}
					}
				}
				return values;
			}
		}

		public static int GetInt (string key, int defaultValue) { return Values.TryGetValue (key, out int value) ? value : defaultValue; }
		public static void SetInt (string key, int value) { Values [key] = value; }
		public static void Save () { File.WriteAllLines (path, Values.Select (pair => pair.Key + "=" + pair.Value)); }
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		/// <summary>
		/// The scene registered under the name replaces the current one at the end of the frame.
		/// </summary>
		public static void LoadScene (string name) { Engine.pendingScene = name; }
	}
}

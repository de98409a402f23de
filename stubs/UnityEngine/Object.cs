// Stand-in for the Unity engine, not the engine itself: objects, components and the scene tree,
// with only the members that the game's scripts call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;

		public static bool operator == (Object a, Object b) { return ReferenceEquals (a, b); }
		public static bool operator != (Object a, Object b) { return !ReferenceEquals (a, b); }
		public override bool Equals (object other) { return ReferenceEquals (this, other); }
		public override int GetHashCode () { return base.GetHashCode (); }

		/// <summary>
		/// Copies the original's whole object, children and components with their field values, into
		/// the scene at the position, and returns the copy of the original.
		/// </summary>
		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object {
			GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
			GameObject copy = source.Copy ();
			Engine.Roots.Add (copy);
			copy.transform.position = position;
			if (original is GameObject) {
				return copy as T;
			}
			return (T)(Object)copy.components [source.components.IndexOf ((Component)(Object)original)];
		}

		public static void Destroy (Object obj) {
			(obj as GameObject ?? ((Component)obj).gameObject).transform.Detach ();
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public bool activeSelf = true;
		internal List<Component> components = new List<Component> ();
		public Transform transform { get { return (Transform)components [0]; } }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		/// <summary>
		/// A new object outside the scene until it is given a parent or added to Engine.Roots. Its
		/// Transform is a RectTransform when that type is among the components.
		/// </summary>
		public GameObject (string name, params Type[] types) {
			this.name = name;
			AddComponent (Array.IndexOf (types, typeof (RectTransform)) >= 0 ? typeof (RectTransform) : typeof (Transform));
			foreach (Type type in types) {
				if (type != typeof (RectTransform)) {
					AddComponent (type);
				}
			}
		}

		public Component AddComponent (Type type) {
			Component c = (Component)Activator.CreateInstance (type);
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		public void SetActive (bool value) { activeSelf = value; }

		public T GetComponent<T> () {
			foreach (Component c in components) {
				if (c is T found) {
					return found;
				}
			}
			return default (T);
		}

		/// <summary>
		/// "/A/B" starts from a root, "A/B" from an object A anywhere, "A" is any object A; only
		/// active objects of the scene are found.
		/// </summary>
		public static GameObject Find (string path) {
			string[] parts = path.TrimStart ('/').Split ('/', 2);
			foreach (GameObject go in Engine.ActiveObjects ()) {
				if (go.name != parts [0] || path.StartsWith ("/") && go.transform.parent != null) {
					continue;
				}
				Transform found = parts.Length == 1 ? go.transform : go.transform.Find (parts [1]);
				if (found != null && found.gameObject.activeInHierarchy) {
					return found.gameObject;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag (string tag) {
			return Engine.ActiveObjects ().FindAll (go => go.tag == tag).ToArray ();
		}

		internal void SendMessage (string method) {
			foreach (Component c in components.ToArray ()) {
				(c as MonoBehaviour)?.Call (method);
			}
		}

		internal GameObject Copy () {
			GameObject copy = (GameObject)MemberwiseClone ();
			copy.components = components.ConvertAll (c => c.Copy (copy));
			foreach (Transform child in transform) {
				child.gameObject.Copy ().transform.SetParent (copy.transform, false);
			}
			return copy;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T> () { return gameObject.GetComponent<T> (); }

		public T GetComponentInParent<T> () {
			for (Transform t = transform; t != null; t = t.parent) {
				T found = t.gameObject.GetComponent<T> ();
				if (found != null) {
					return found;
				}
			}
			return default (T);
		}

		public T GetComponentInChildren<T> () {
			T found = GetComponent<T> ();
			foreach (Transform child in transform) {
				if (found == null) {
					found = child.GetComponentInChildren<T> ();
				}
			}
			return found;
		}

		internal virtual Component Copy (GameObject owner) {
			Component c = (Component)MemberwiseClone ();
			c.gameObject = owner;
			return c;
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void InvokeRepeating (string method, float delay, float rate) {
			Engine.Invoke (this, method, delay, rate);
		}

		/// <summary>
		/// Calls one of the engine's messages (Start, Update, OnMouseDown), private or not, when the
		/// script has it.
		/// </summary>
		internal void Call (string method) {
			MethodInfo m = GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
			m?.Invoke (this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		internal override Component Copy (GameObject owner) {
			MonoBehaviour b = (MonoBehaviour)base.Copy (owner);
			b.started = false;
			return b;
		}
	}

	public class Transform : Component {
		public Transform parent { get; private set; }
		internal List<Transform> children = new List<Transform> ();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3 (1, 1, 1);

		/// <summary>
		/// The parents' positions plus the local one; rotation and scale are not computed.
		/// </summary>
		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public void SetParent (Transform newParent, bool worldPositionStays) {
			Vector3 world = position;
			Detach ();
			parent = newParent;
			if (newParent == null) {
				Engine.Roots.Add (gameObject);
			} else {
				newParent.children.Add (this);
			}
			if (worldPositionStays) {
				position = world;
			}
		}

		internal void Detach () {
			if (parent == null) {
				Engine.Roots.Remove (gameObject);
			} else {
				parent.children.Remove (this);
			}
			parent = null;
		}

		public Transform GetChild (int index) { return children [index]; }

		public Transform Find (string path) {
			Transform t = this;
			foreach (string part in path.Split ('/')) {
				t = t.children.Find (c => c.gameObject.name == part);
				if (t == null) {
					break;
				}
			}
			return t;
		}

		public Transform FindChild (string path) { return Find (path); }

		public IEnumerator<Transform> GetEnumerator () { return new List<Transform> (children).GetEnumerator (); }

		internal override Component Copy (GameObject owner) {
			Transform t = (Transform)base.Copy (owner);
			t.parent = null;
			t.children = new List<Transform> ();
			return t;
		}
	}

	/// <summary>
	/// The object's own Transform on a UI object, with the rect that the example sets.
	/// </summary>
	public class RectTransform : Transform {
		public Rect rect;
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 offsetMin;
		public Vector2 offsetMax;
	}
}

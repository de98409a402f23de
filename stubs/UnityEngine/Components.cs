// Stand-in for the Unity engine, not the engine itself: the built-in components that the game's
// scripts use, keeping what they were told so that it can be shown. Nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine {
	public class Camera : Component {
		/// <summary>
		/// The camera of the object tagged "MainCamera".
		/// </summary>
		public static Camera main {
			get {
				GameObject[] found = GameObject.FindGameObjectsWithTag ("MainCamera");
				return found.Length > 0 ? found [0].GetComponent<Camera> () : null;
			}
		}

		/// <summary>
		/// The screen and the world share one plane here, so a point maps to itself.
		/// </summary>
		public Vector3 ScreenToWorldPoint (Vector3 point) { return point; }
	}

	public class CircleCollider2D : Component {
		public float radius = 0.5f;

		public bool OverlapPoint (Vector2 point) {
			Vector3 centre = transform.position;
			float dx = point.x - centre.x;
			float dy = point.y - centre.y;
			return dx * dx + dy * dy <= radius * radius;
		}
	}

	/// <summary>
	/// Keeps how often each trigger was set and the last value of each integer.
	/// </summary>
	public class Animator : Component {
		public Dictionary<string, int> triggers = new Dictionary<string, int> ();
		public Dictionary<string, int> integers = new Dictionary<string, int> ();

		public void SetTrigger (string name) {
			triggers.TryGetValue (name, out int count);
			triggers [name] = count + 1;
		}

		public void SetInteger (string name, int value) { integers [name] = value; }

		internal override Component Copy (GameObject owner) {
			Animator a = (Animator)base.Copy (owner);
			a.triggers = new Dictionary<string, int> (triggers);
			a.integers = new Dictionary<string, int> (integers);
			return a;
		}
	}

	/// <summary>
	/// Counts its plays and the particles emitted; time runs from the last play.
	/// </summary>
	public class ParticleSystem : Component {
		public int plays;
		public int emitted;
		float playedAt;

		public float time { get { return plays == 0 ? 0 : Time.time - playedAt; } }

		public void Play () {
			plays++;
			playedAt = Time.time;
		}

		public void Emit (int count) { emitted += count; }
	}

	public class AudioClip : Object {
		public float length;
	}

	/// <summary>
	/// time runs with the frames while it plays; it stops at the end of its clip.
	/// </summary>
	public class AudioSource : Component {
		public AudioClip clip;
		public float time;
		public bool isPlaying { get; private set; }

		public void Play () {
			time = 0;
			isPlaying = true;
		}

		internal void Advance () {
			if (isPlaying) {
				time += Time.deltaTime;
				isPlaying = clip == null || time < clip.length;
			}
		}
	}

	public class Sprite : Object {
	}
}

namespace UnityEngine.UI {
	public class Image : Component {
		public Color color = new Color (1, 1, 1, 1);
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class Text : Component {
		public string text = "";
	}
}

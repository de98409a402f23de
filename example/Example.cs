/*
 * Drives the game's scene scripts from typed commands. The constructor registers two scene
 * builders with Engine, loads "StartMenu", runs one frame and prints what is shown. Do reads one
 * command and then either runs a wired button action, sends a mouse press to an object during one
 * frame, advances frames by time, or prints the object tree. After each command it prints the
 * scene name and the visible texts. Each builder clears and refills the clickables map whenever
 * its scene loads, so click names only ever refer to objects of the current scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part for the game's scripts: builds the objects that the scenes "StartMenu"
/// and "gameScene" and their three prefabs would hold, wires the buttons as the scenes would, runs
/// the frames and turns typed commands into clicks. It holds no game rule.
/// </summary>
public class Example {
	/// <summary>
	/// The length given to the game scene's music clip. The round-end test sets the clip time just
	/// below this value.
	/// </summary>
	public const float SongLength = 90;
	readonly TextWriter output;
	/// <summary>
	/// Maps each clickable name to its object and an action. A null action makes Click deliver
	/// OnMouseDown through a frame instead of calling anything directly. A later entry with the
	/// same name replaces the earlier one.
	/// </summary>
	readonly Dictionary<string, (GameObject target, Action onClick)> clickables = new Dictionary<string, (GameObject, Action)> ();

	public static void Main () {
		Example example = new Example (Console.Out);
		string line;
		// The loop stops at the end of input, or when Do returns false for "quit".
		while ((line = Console.ReadLine ()) != null && example.Do (line)) {
		}
	}

	public Example (TextWriter output) {
		this.output = output;
		// Seeding before any scene is built makes every Random draw by the scene scripts repeat
		// from one run to the next.
		UnityEngine.Random.InitState (1);
		// The builders must be registered before Load, because Load looks the builder up by name
		// and calls it at once.
		Engine.Register ("StartMenu", BuildStartMenu);
		Engine.Register ("gameScene", BuildGameScene);
		Engine.Load ("StartMenu");
		// One frame lets Frame call Start on the new scripts before the first texts are printed.
		Engine.Frame ();
		PrintShown ();
	}

	/// <summary>
	/// Runs one command; false on quit. After each it prints the scene's name and the texts shown.
	/// </summary>
	public bool Do (string line) {
		// Splits into at most two trimmed parts, so the argument keeps its inner spaces: "click
		// Main Camera" gives the argument "Main Camera". A blank line gives no words and falls to
		// the "" case.
		string[] words = line.Split (' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
		string arg = words.Length > 1 ? words [1] : "";
		switch (words.Length > 0 ? words [0] : "") {
		case "":
			// A blank line prints nothing, not even the shown texts.
			return true;
		case "quit":
			return false;
		case "click":
			Click (arg);
			break;
		case "press":
			Press (arg);
			break;
		case "wait":
			// Invariant culture makes "1.5" parse the same under any locale. A bad number prints
			// the hint, and the break still reaches PrintShown.
			if (!float.TryParse (arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) {
				output.WriteLine ("wait takes seconds, such as wait 1.5");
				break;
			}
			// Converts seconds into whole frames at Time.deltaTime, which is 1/60 unless changed.
			// "wait 1.5" runs 90 frames, "wait 0.01" rounds 0.6 up to one frame, and zero or
			// negative seconds run none.
			for (int frames = (int)Math.Round (seconds / Time.deltaTime); frames > 0; frames--) {
				Engine.Frame ();
			}
			break;
		case "show":
			// Prints every active root together with its active descendants.
			foreach (GameObject root in Engine.Roots.ToArray ()) {
				Show (root, "");
			}
			break;
		default:
			output.WriteLine ("unknown command: " + line + " (click NAME, press N, wait SECONDS, show, quit)");
			break;
		}
		PrintShown ();
		return true;
	}

	/// <summary>
	/// A button runs what the scene wires to it; another clickable object gets the mouse press in
	/// the next frame. Either only while it is shown.
	/// </summary>
	void Click (string name) {
		// An unknown name only prints a message; PrintShown still follows.
		if (!clickables.TryGetValue (name, out var clickable)) {
			output.WriteLine ("nothing to click named " + name);
		} else if (!clickable.target.activeInHierarchy) {
			output.WriteLine (name + " is not shown");
		} else if (clickable.onClick != null) {
			// The action runs outside any frame, so a scene change it asks for through
			// SceneManager.LoadScene waits until the end of the next Engine.Frame.
			clickable.onClick ();
		} else {
			// Frame delivers OnMouseDown to the object's scripts after the Start calls and before
			// the Update calls of that frame.
			Engine.Frame (clickable.target);
		}
	}

	/// <summary>
	/// Holds the mouse over push button N for one frame, in which the button gets the press.
	/// </summary>
	void Press (string arg) {
		// Takes the first active PushCircle, in tree order, whose idx prints exactly as the
		// argument. "02" therefore matches no button.
		PushCircle button = Engine.ActiveObjects ().Select (go => go.GetComponent<PushCircle> ()).FirstOrDefault (b => b != null && b.idx.ToString () == arg);
		if (button == null) {
			output.WriteLine ("no push button " + arg + " is shown");
			return;
		}
		// Moves the mouse to the button's world position, which is the centre of its
		// CircleCollider2D of radius 65.
		Input.mousePosition = button.transform.position;
		// The button is held only for this one frame; resetting it afterwards means later waits
		// see no press.
		Input.mouseHeld = true;
		Engine.Frame (button.gameObject);
		Input.mouseHeld = false;
	}

	void PrintShown () {
		// Reads only objects that are active down their whole path, so labels on hidden canvases
		// are left out; empty texts are skipped too. The start screen prints "StartMenu: Play".
		IEnumerable<string> texts = Engine.ActiveObjects ().Select (go => go.GetComponent<Text> ()?.text).Where (text => !string.IsNullOrEmpty (text));
		output.WriteLine (Engine.sceneName + ": " + string.Join (" | ", texts));
	}

	void Show (GameObject go, string indent) {
		// A hidden object is skipped together with its whole subtree.
		if (!go.activeSelf) {
			return;
		}
		string state = "";
		Text text = go.GetComponent<Text> ();
		if (text != null) {
			state += $" text \"{text.text}\"";
		}
		Image image = go.GetComponent<Image> ();
		if (image != null) {
			state += $" fill {image.fillAmount:0.###} colour {image.color} sprite {image.sprite?.name ?? "none"}";
		}
		Animator animator = go.GetComponent<Animator> ();
		if (animator != null) {
			// Triggers print as name*count and integers as name=value, for example
			// "show*2,anim=5".
			state += " animator " + string.Join (",", animator.triggers.Select (t => t.Key + "*" + t.Value).Concat (animator.integers.Select (t => t.Key + "=" + t.Value)));
		}
		ParticleSystem particles = go.GetComponent<ParticleSystem> ();
		if (particles != null) {
			state += $" particles played {particles.plays} emitted {particles.emitted}";
		}
		AudioSource audio = go.GetComponent<AudioSource> ();
		if (audio != null) {
			state += $" audio {audio.time:0.00}s {(audio.isPlaying ? "playing" : "stopped")}";
		}
		TapCircle tap = go.GetComponent<TapCircle> ();
		if (tap != null) {
			state += $" icon {tap.IconIdx} x {go.transform.localPosition.x:0.0}{(tap.Tapped ? " tapped" : "")}";
		}
		PushCircle push = go.GetComponent<PushCircle> ();
		if (push != null) {
			state += " button " + push.idx;
		}
		output.WriteLine (indent + go.name + state);
		// Each level of the tree is indented by two more spaces.
		foreach (Transform child in go.transform) {
			Show (child.gameObject, indent + "  ");
		}
	}

	/// <summary>
	/// A new object under the parent, or a root of the scene when there is none.
	/// </summary>
	static GameObject Make (string name, GameObject parent, params Type[] components) {
		GameObject go = new GameObject (name, components);
		// A null parent puts the object into Engine.Roots. Passing false keeps the local position
		// at zero under the parent.
		go.transform.SetParent (parent?.transform, false);
		return go;
	}

	static Text Label (string name, GameObject parent, string text) {
		// The component list includes RectTransform, so the object's Transform is a RectTransform.
		Text label = Make (name, parent, typeof (RectTransform), typeof (Text)).GetComponent<Text> ();
		label.text = text;
		return label;
	}

	void Button (string name, GameObject canvas, Action onClick) {
		// The label shows its own name, which is both what PrintShown prints and what "click"
		// expects.
		clickables [name] = (Label (name, canvas, name).gameObject, onClick);
	}

	static Sprite[] Sprites (string name) {
		// Six sprites, named with suffixes 0 to 5, for example "Icon0" to "Icon5".
		return Enumerable.Range (0, 6).Select (i => new Sprite { name = name + i }).ToArray ();
	}

	void BuildStartMenu () {
		// Load calls this builder on every load into StartMenu, so entries left from the game
		// scene have to go.
		clickables.Clear ();
		// Both scripts sit on one object, so the level buttons can reach the loader and the menu
		// together.
		GameObject menuObject = Make ("Menu", null, typeof (MenuScript), typeof (LevelLoader));
		MenuScript menu = menuObject.GetComponent<MenuScript> ();
		LevelLoader loader = menuObject.GetComponent<LevelLoader> ();
		menu.StartMenuCanvas = Make ("StartMenuCanvas", null, typeof (RectTransform));
		menu.LevelsCanvas = Make ("LevelsCanvas", null, typeof (RectTransform));
		menu.GameOverCanvas = Make ("GameOverCanvas", null, typeof (RectTransform), typeof (AudioSource));
		menu.GameOverCanvas.GetComponent<AudioSource> ().clip = new AudioClip { name = "gameOver", length = 2 };
		menu.LoadingCanvas = Make ("LoadingCanvas", null, typeof (RectTransform));
		// The loading canvas starts hidden; its label is shown only once the canvas is active.
		menu.LoadingCanvas.SetActive (false);
		Label ("Loading", menu.LoadingCanvas, "Loading...");

		Button ("Play", menu.StartMenuCanvas, menu.ShowLevelsMenu);
		// The menu's ShowLoading runs before the level load.
		Button ("Level1", menu.LevelsCanvas, () => { menu.ShowLoading (); loader.LoadLevel1 (); });
		menu.FirstLevelScore = Label ("FirstLevelScore", menu.LevelsCanvas, "");
		Button ("Level2", menu.LevelsCanvas, () => { menu.ShowLoading (); loader.LoadLevel2 (); });
		menu.SecondLevelScore = Label ("SecondLevelScore", menu.LevelsCanvas, "");
		Button ("Level3", menu.LevelsCanvas, () => { menu.ShowLoading (); loader.LoadLevel3 (); });
		menu.ThirdLevelScore = Label ("ThirdLevelScore", menu.LevelsCanvas, "");
		Button ("Back", menu.LevelsCanvas, menu.ShowStartScreen);
		menu.CurrentScore = Label ("CurrentScore", menu.GameOverCanvas, "");
		Button ("Levels", menu.GameOverCanvas, menu.ShowLevelsMenu);

		// The arrow test reads the alpha of these four images over time.
		ArrowsAnimator arrows = Make ("Arrows", null, typeof (ArrowsAnimator)).GetComponent<ArrowsAnimator> ();
		arrows.transparentColor = new Color (1, 1, 1, 0);
		arrows.visibleColor = new Color (1, 1, 1, 1);
		arrows.Speed = 0.5f;
		for (int i = 0; i < 4; i++) {
			Make ("Arrow" + i, arrows.gameObject, typeof (RectTransform), typeof (Image));
		}
		// Registered with a null action, so clicking it sends OnMouseDown during a frame.
		GameObject clickParticles = Make ("ClickParticles", null, typeof (partivlesscript));
		Make ("particles", clickParticles, typeof (ParticleSystem));
		clickables ["ClickParticles"] = (clickParticles, null);
	}

	void BuildGameScene () {
		clickables.Clear ();
		// The "MainCamera" tag lets Camera.main find this object. Beats is handed the same
		// AudioSource that plays the song.
		GameObject cameraObject = Make ("Main Camera", null, typeof (Camera), typeof (Beats), typeof (AudioSource));
		cameraObject.tag = "MainCamera";
		AudioSource music = cameraObject.GetComponent<AudioSource> ();
		music.clip = new AudioClip { name = "song", length = SongLength };
		cameraObject.GetComponent<Beats> ().musicVar = music;
		// Play sets time to 0. Each frame then advances it until it reaches SongLength, and then
		// it stops.
		music.Play ();

		GameObject canvas = Make ("Canvas", cameraObject, typeof (RectTransform));
		Make ("TopBackground", canvas, typeof (RectTransform), typeof (Image));
		GameObject bottom = Make ("BottomBackground", canvas, typeof (RectTransform), typeof (Image));
		// The rects set here are read back through RectTransform.rect.
		bottom.GetComponent<RectTransform> ().rect = new Rect (-800, -100, 1600, 200);
		bottom.transform.localPosition = new Vector3 (0, -350, 0);
		GameObject target = Make ("TargetCircle", canvas, typeof (RectTransform), typeof (Image), typeof (TargetCircle));
		target.transform.localPosition = new Vector3 (500, 0, 0);
		Make ("particles", target, typeof (ParticleSystem));
		Make ("Score", canvas, typeof (RectTransform), typeof (Text), typeof (Animator));
		Make ("Combo", canvas, typeof (RectTransform), typeof (Text), typeof (Animator));
		Make ("TotalScore", canvas, typeof (RectTransform), typeof (Text));
		GameObject bar = Make ("Amount", canvas, typeof (RectTransform), typeof (Image), typeof (LifeUpdater));
		bar.GetComponent<RectTransform> ().rect = new Rect (-20, -200, 40, 400);
		Make ("ScoreParticlesPos", bar, typeof (ParticleSystem), typeof (ScoreParticlesPos));
		// Both humans are tagged "Player"; the tests find them by that tag and read their "anim"
		// integer.
		for (int i = 1; i <= 2; i++) {
			Make ("Human" + i, canvas, typeof (RectTransform), typeof (Animator)).tag = "Player";
		}
		GameObject managerObject = Make ("TapManager", canvas, typeof (RectTransform), typeof (TapManager));
		// A rect of 1600 by 900 centred on the origin.
		managerObject.GetComponent<RectTransform> ().rect = new Rect (-800, -450, 1600, 900);
		TapManager manager = managerObject.GetComponent<TapManager> ();
		manager.TargetCircle = target.transform;

		// The three prefabs: templates outside the scene, copied by Instantiate.
		GameObject tap = new GameObject ("Tap", typeof (RectTransform), typeof (Animator), typeof (TapCircle)) { tag = "tap" };
		// The template is built with new GameObject rather than Make, so it stays out of
		// Engine.Roots until Instantiate copies it into the scene.
		tap.GetComponent<TapCircle> ().Images = Sprites ("Icon");
		Make ("Icon", tap, typeof (RectTransform), typeof (Image));
		manager.TapCirclePrefab = tap.transform;
		GameObject push = new GameObject ("PushCircle", typeof (RectTransform), typeof (Animator));
		// The glow is nested two levels deep, and the tests find it by the path
		// "GlowContainer/Glow".
		Make ("Glow", Make ("GlowContainer", push, typeof (RectTransform)), typeof (RectTransform), typeof (Animator));
		PushButton (push);
		manager.PushCirclePrefab = push.transform;
		// The second push template has no glow container.
		GameObject push2 = new GameObject ("PushCircle2", typeof (RectTransform), typeof (Animator));
		PushButton (push2);
		manager.PushCirclePrefab2 = push2.transform;
	}

	static void PushButton (GameObject prefab) {
		GameObject button = Make ("Button", prefab, typeof (RectTransform), typeof (Image), typeof (PushCircle), typeof (CircleCollider2D));
		button.GetComponent<PushCircle> ().Images = Sprites ("Button");
		// The collider radius sets how far from the button's centre a mouse point still overlaps
		// it.
		button.GetComponent<CircleCollider2D> ().radius = 65;
	}
}

/*
 * Runs one play session in the game scene: Start copies the static currentLevel into GameMode,
 * spawns the six bottom push buttons and, for modes 0 and 2, the moving tap circles, and caches UI
 * text fields in statics. Each button press or missed circle arrives through Pushed, which
 * dispatches to Pushed0, Pushed1 or Pushed2 by GameMode; each scorer updates the clamped score
 * pool, totalscore, the combo text and the saved hiscore for currentLevel. Update ends the session
 * when the music stops, speeds circles up in mode 2 and runs the timed push slots in mode 1. The
 * statics life, lastScore, hiScores and goToEndMenu carry state to the life bar and the menu
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps the three per-level hiscores in PlayerPrefs under keys h0 to h2; the constructor replaces
/// TapManager.hiScores with a new array loaded from them, a missing key giving 0, and SaveScores
/// writes all three back and flushes with PlayerPrefs.Save.
/// </summary>
class HiscoreLoaderSaver {
	public HiscoreLoaderSaver () {
		TapManager.hiScores = new int[3];
		TapManager.hiScores[0] = PlayerPrefs.GetInt("h0", 0);
		TapManager.hiScores[1] = PlayerPrefs.GetInt("h1", 0);
		TapManager.hiScores[2] = PlayerPrefs.GetInt("h2", 0);
	}
	public void SaveScores () {
		PlayerPrefs.SetInt("h0", TapManager.hiScores[0]);
		PlayerPrefs.SetInt("h1", TapManager.hiScores[1]);
		PlayerPrefs.SetInt("h2", TapManager.hiScores[2]);
		PlayerPrefs.Save ();
	}
}

public class TapManager : MonoBehaviour
{
	/// <summary>
	/// Acts as a life pool: each result adds its signed score, the sum is clamped to 0..10000 and
	/// life becomes score / 10000, so the starting 5000 fills the bar halfway and reaching 0 ends
	/// the game.
	/// </summary>
	public int score = 5000;
	// Variables
	public static float horizontalScale;
	public static float verticalScale;
	public List<Transform> ActiveTaps = new List<Transform>();
	public List<Transform> ActivePushes = new List<Transform>();
	public static Vector2 formTransform;
	/// <summary>
	/// Local x of the target circle, set in Start; Pushed0 and Pushed2 measure how far a circle is
	/// from it.
	/// </summary>
	public static float DestCoords = 0;
	/// <summary>
	/// Right edge past which TapCircle wraps a circle back to the left; set in Start.
	/// </summary>
	public static float OutsideCoords = 0;
	public Transform TapCirclePrefab;
	public Transform PushCirclePrefab;
	public Transform PushCirclePrefab2;
	// transform in circle
	public Transform TargetCircle;


	// global variables
	public static float life = 0.5f;
	/// <summary>
	/// Copied from currentLevel in Start; selects the spawn set in Start, the scorer in Pushed and
	/// the per-frame rules in Update.
	/// </summary>
	public static int GameMode = 2;
	private float lastPushLaunched = 0; // режим 1
	public static int lastScore = 0;
	public static int currentLevel = 2;
	public List<Transform> PushTaps = new List<Transform>(); // режим 1
	/// <summary>
	/// Seconds left for each of the six mode 1 slots; -1 marks an idle slot, which a press ignores
	/// and Update may light.
	/// </summary>
	private float[] pushTimeLimit = new float[6]; // режим 1
	private GameObject[] Humans;
	public static UnityEngine.UI.Text ScoreText;
	public static UnityEngine.UI.Text ComboText;
	public static UnityEngine.UI.Text TotalScoreText;
	public int totalScore;
	private int Combo; // режим 2
	/// <summary>
	/// Static initializers run in textual order, so this constructor fills hiScores from
	/// PlayerPrefs when TapManager is first touched, and hiScores, having no initializer of its
	/// own, keeps that array; MenuScript reading hiScores triggers this too.
	/// </summary>
	private static HiscoreLoaderSaver hisav = new HiscoreLoaderSaver ();
	public static int[] hiScores;
	/// <summary>
	/// Set true in Start so the next load of the menu scene opens on the game over screen.
	/// </summary>
	public static bool goToEndMenu = false;
	/// <summary>
	/// Running points total, shown as six digits and copied to lastScore and, when higher, to the
	/// hiscore.
	/// </summary>
	private int totalscore;

	/// <summary>
	/// First tap circle ever spawned; every second scoring hit on it (mrk going 1, 2, then back to
	/// 0) spawns another circle, so circles multiply as the player keeps hitting.
	/// </summary>
	private Transform Marker;
	private int mrk;
	private GameObject BottomBackground;

	/// <summary>
	/// Mode 1 timing: a slot is lit every pushInterval seconds with a lifetime just under
	/// pushMaxLive, and both shrink with each launch.
	/// </summary>
	private float pushInterval = 2f;
	private float pushMaxLive = 4f;

	// Use this for initialization
	void Start ()
	{
		// Statics outlive scene loads, so values left by a previous session are reset here.
		TapCircle.speed = 500;
		life = 0.5f;
		lastScore = 0;
		GameMode = currentLevel;
		TapManager.goToEndMenu = true;
		Humans = GameObject.FindGameObjectsWithTag ("Player");
		BottomBackground = GameObject.Find("/Main Camera/Canvas/BottomBackground");
		ScoreText = GameObject.Find ("/Main Camera/Canvas/Score").GetComponent<UnityEngine.UI.Text> ();
		ComboText = GameObject.Find ("/Main Camera/Canvas/Combo").GetComponent<UnityEngine.UI.Text> ();
		TotalScoreText = GameObject.Find ("/Main Camera/Canvas/TotalScore").GetComponent<UnityEngine.UI.Text> ();
		// Layout uses a 1600 by 900 reference; OutsideCoords = width + 65 - 800 gives 865 for a
		// width of 1600, half a button past the right edge of the ±800 layout, matching the -865
		// restart x in TapCircle.
		formTransform = GetComponent<RectTransform> ().rect.size;
		horizontalScale = formTransform.x / 1600;
		verticalScale = formTransform.y / 900;
		OutsideCoords = formTransform.x + 65 - 800;
		DestCoords = TargetCircle.transform.localPosition.x;
		switch (GameMode) {
		// 2 circles
		case 0:
			SpawnNewTap ();
			SpawnNewTap ();
			SpawnPushes (6);
			break;
		// pushes with time limit
		case 1:
			SpawnPushes (6);
			TargetCircle.gameObject.SetActive (false);
			GameObject.Find ("/Main Camera/Canvas/TopBackground").SetActive(false);
			break;
		// increasing tempo
		case 2:
			SpawnNewTap ();
			SpawnNewTap ();
			TargetCircle.gameObject.SetActive (false);
			SpawnPushes (6);
			break;
		}
	}

	/// <summary>
	/// Plays animation idx on every object tagged Player; 0 is used for misses and idx + 1 (1 to 6)
	/// for a hit on push idx.
	/// </summary>
	void DoAnim(int idx) {
		foreach (GameObject child in Humans)
		{
			child.GetComponent<Animator>().SetInteger("anim", idx);
			child.GetComponent<Animator>().SetTrigger("play");
		}
	}
	/// <summary>
	/// Mode 1 scorer, idx being a slot or -1 when a slot timed out. A press on a lit slot scores
	/// 100 plus 100 per second still left, e.g. 1.5 s left gives 250, then hides the slot and marks
	/// it idle; a press on an idle slot returns before anything changes. A timeout costs 500 and
	/// resets the combo.
	/// </summary>
	void Pushed1 (int idx) {
		int score = 0;
		if (idx != -1) {
			if (pushTimeLimit [idx] == -1) {
				return;
			}
			score = 100 + (int)(100 * pushTimeLimit [idx]);
			ActivePushes[idx].GetComponent<Animator>().SetTrigger("hide");
			pushTimeLimit [idx] = -1;
		} else {
			DoAnim(0);
			Combo = 0;
			score = -500;
		}
		TapManager.ScoreText.text = score.ToString ();
		TapManager.ScoreText.GetComponent<Animator> ().SetTrigger ("show");
		if (score > 0) {
			totalscore += score;
			DoAnim( idx + 1);
			Combo++;
		}
		// Here the combo text only appears from the third hit in a row.
		if (Combo > 2) {
			TapManager.ComboText.text = "Combo x" + Combo;
			TapManager.ComboText.GetComponent<Animator> ().SetTrigger ("cshow");
		} else {
			TapManager.ComboText.text = string.Empty;
		}
		this.score += score;
		if (this.score < 0)
			this.score = 0;
		else if (this.score > 10000)
			this.score = 10000;
		// Checked on every result, so a new record is written to PlayerPrefs at once.
		if (hiScores[currentLevel] < totalscore) {
			hiScores[currentLevel] = totalscore;
			hisav.SaveScores();
		}
		lastScore = totalscore;
		TapManager.TotalScoreText.text = totalscore.ToString("D6");
		life = this.score / 10000f;
		if (this.score == 0) {
			EndGame ();
		}
	}
	/// <summary>
	/// Entry point for PushCircle presses (idx 0 to 5) and TapCircle misses (idx -1); a GameMode
	/// outside 0 to 2 ignores the call.
	/// </summary>
	public void Pushed (int idx)
	{
		switch (GameMode) {
		case 1: 
			Pushed1 (idx);
			break;
		case 0:
			Pushed0 (idx);
			break;
		case 2:
			Pushed2 (idx);
			break;
		}
	}

	/// <summary>
	/// Mode 2 scorer: among untapped circles showing icon idx whose position lies inside the parent
	/// rect, picks the one nearest DestCoords in x and marks it tapped and hidden; with no such
	/// circle the press costs 100. A missed circle (-1) costs 200.
	/// </summary>
	void Pushed2 (int idx) {
		int score = 0;
		if (idx == -1) {
			TapManager.ScoreText.text = "Too late";
			score = -200;
			DoAnim(0);
		} else {
			Debug.Log ("pushed " + idx);
			Transform toScore = null;
			float mindiff = 1000000;
			for (int i = 0; i < ActiveTaps.Count; i++) {
				Transform child = ActiveTaps [i];
				if (child.GetComponent<TapCircle> ().Tapped)
					continue;
				if (child.GetComponent<TapCircle> ().IconIdx != idx)
					continue;
				
				// вход в поле
				if (!GetComponentInParent<RectTransform> ().rect.Contains (child.position))
					continue;
				
				Debug.Log (child.localPosition.x);
				float diff = Mathf.Abs (child.transform.localPosition.x - TapManager.DestCoords);
				if (diff < mindiff) {
					mindiff = diff;
					toScore = child;
				}
			}
			// Marker counting only advances when the chosen circle is the marker; two such hits
			// spawn one more circle.
			if (toScore != null && toScore == Marker) {
				Debug.Log ("marker");
				mrk++;
				if (mrk > 1) {
					mrk = 0;
					SpawnNewTap ();
				}
			}
			if (toScore != null) {
				toScore.GetComponent<TapCircle> ().Tapped = true;
				toScore.GetComponent<Animator> ().SetTrigger ("hide");
				score = (int)mindiff / 10;
				TapManager.ScoreText.text = score.ToString ();
			} else {
				score = -100;
				TapManager.ScoreText.text = "Wrong button";
			}
		}
		TapManager.ScoreText.GetComponent<Animator> ().SetTrigger ("show");
		// Any non-negative score, including 0, keeps the combo going.
		if (score < 0) {
			DoAnim(0);
			Combo = 0;
		} else {
			totalscore += score;
			DoAnim( idx + 1);	
			Combo++;
		}
		if (Combo > 0) {
			TapManager.ComboText.text = "Combo x" + Combo;
			TapManager.ComboText.GetComponent<Animator> ().SetTrigger ("cshow");
		} else {
			TapManager.ComboText.text = string.Empty;
		}
		this.score += score;
		if (this.score < 0)
			this.score = 0;
		else if (this.score > 10000)
			this.score = 10000;
		if (hiScores[currentLevel] < totalscore) {
			hiScores[currentLevel] = totalscore;
			hisav.SaveScores();
		}
		lastScore = totalscore;

		TapManager.TotalScoreText.text = totalscore.ToString("D6");
		life = this.score / 10000f;
		if (this.score == 0) {
			EndGame ();
		}
	}

	/// <summary>
	/// Mode 0 scorer: picks the untapped circle nearest the target whatever its icon, measuring
	/// distance in seconds of travel (pixels / speed), so at speed 500 a circle 25 px off is 0.05 s
	/// away. A press more than a second from every circle costs 100 without consuming a circle;
	/// otherwise the circle is consumed and graded.
	/// </summary>
	void Pushed0 (int idx)
	{
		int score = 0;
		if (idx == -1) {
			TapManager.ScoreText.text = "Too late";
			score = -200;
			DoAnim(0);
		} else {
			Debug.Log ("pushed " + idx);
			Transform toScore = null;
			float mindiff = 1000000;
			for (int i = 0; i < ActiveTaps.Count; i++) {
				Transform child = ActiveTaps [i];
				if (child.GetComponent<TapCircle> ().Tapped)
					continue;
				float diff = Mathf.Abs (child.transform.localPosition.x - TapManager.DestCoords) / TapCircle.speed;
				if (diff < mindiff) {
					mindiff = diff;
					toScore = child;
				}
			}
			// The marker only counts here when it is within a second and shows the pressed icon.
			if (toScore != null && toScore == Marker && mindiff < 1f && toScore.GetComponent<TapCircle> ().IconIdx == idx) {
				Debug.Log ("marker");
				mrk++;
				if (mrk > 1) {
					mrk = 0;
					SpawnNewTap ();
				}
			}
			if (mindiff >= 1f) {
				score = -100;
			} else {
				// Grades in seconds: wrong icon -200; under 1/60 (about 17 ms) 200; under 1/30
				// 100; under 13/120 (about 0.108) 50; under 19/120 (about 0.158) 0; under 0.25
				// -50; otherwise -100. E.g. 0.05 s is over 1/30 but under 13/120, so it scores 50.
				if (toScore != null) {
					toScore.GetComponent<TapCircle> ().Tapped = true;
					toScore.GetComponent<Animator> ().SetTrigger ("hide");
					// A wrong icon still consumes the circle, so it can no longer be hit or
					// missed.
					if (toScore.GetComponent<TapCircle> ().IconIdx != idx) {
						TapManager.ScoreText.text = "Wrong button";
						score = -200;
					}
					else if (mindiff < 1f / 60f) {
						TapManager.ScoreText.text = "Perfect";
						Debug.Log ("missed");
						score = 200;
					}
					else if (mindiff < 1f / 30f) {
						TapManager.ScoreText.text = "Marvelous";
						score = 100;
					}
					else if (mindiff < 13 / 120f) {
						TapManager.ScoreText.text = "Great";
						score = 50;
					}
					else if (mindiff < 19 / 120f) {
						TapManager.ScoreText.text = "Good";
						score = 0;
					}
					else if (mindiff < 4 / 16f) {
						TapManager.ScoreText.text = "OK";
						score = -50;
					}
					else {
						TapManager.ScoreText.text = "Failed";
						score = -100;
					}
				}
				// The target's particles play for every press within a second of a circle,
				// whatever the grade.
				TargetCircle.GetComponent<TargetCircle>().Shoot();
			}
		}
		TapManager.ScoreText.GetComponent<Animator> ().SetTrigger ("show");
		if (score < 0) {
			DoAnim(0);
			Combo = 0;
		} else {
			// A non-negative grade adds a beat bonus of (1 - BOffset) * 100 to totalscore only,
			// BOffset being the elapsed fraction of the current beat: a press a quarter beat after
			// a beat adds 75.
			float BOffset;
			float BInterval;
			GameObject.Find("/Main Camera").GetComponent<Beats>().GetCurrentBeatAndInterval (out BOffset, out BInterval);
			totalscore += score + (int)((1f - BOffset) * 100);
			DoAnim( idx + 1);
			Combo++;
		}
		if (Combo > 0) {
			TapManager.ComboText.text = "Combo x" + Combo;
			TapManager.ComboText.GetComponent<Animator> ().SetTrigger ("cshow");
		} else {
			TapManager.ComboText.text = string.Empty;
		}
		this.score += score;
		if (this.score < 0)
			this.score = 0;
		else if (this.score > 10000)
			this.score = 10000;
		if (hiScores[currentLevel] < totalscore) {
			hiScores[currentLevel] = totalscore;
			hisav.SaveScores();
		}
		lastScore = totalscore;
		TapManager.TotalScoreText.text = totalscore.ToString("D6");
		life = this.score / 10000f;
		if (this.score == 0) {
			EndGame ();
		}
	}

	/// <summary>
	/// Loading the menu scene ends the session; goToEndMenu, set in Start, makes it open on the
	/// game over screen with lastScore.
	/// </summary>
	void EndGame ()
	{
		// End of game
		SceneManager.LoadScene("StartMenu");
	}

	/// <summary>
	/// Creates cnt buttons under the bottom bar, evenly spaced across a 1600-wide layout: with cnt
	/// 6 the gap is (1600 - 6 * 130) / 7 ≈ 117.1 and centres fall at (i + 1) * (gap + 130) - 865,
	/// from about -617.9 to 617.9. Mode 1 uses the second prefab, with the button as child 0, and
	/// marks each slot idle; other modes use child 1.
	/// </summary>
	void SpawnPushes(int cnt) {
		while (PushTaps.Count > 0) {
			Destroy(PushTaps[0]);
			PushTaps.RemoveAt(0);
		}
		float width = 1600 - cnt * 130;
		width /= (cnt + 1);
		for (int i = 0; i < cnt; i++) {
			Transform clone;
			switch (GameMode) {
			case 1:
				clone = Instantiate (PushCirclePrefab2, new Vector3 (0, 0, 0), Quaternion.identity) as Transform;
				// The sprite comes from the button's own Images array at index i, so that array
				// needs at least cnt entries.
				clone.GetChild(0).GetComponent<UnityEngine.UI.Image> ().sprite = clone.GetChild(0).GetComponent<PushCircle>().Images[i];
				clone.GetChild(0).GetComponent<PushCircle>().idx = i;
				clone.GetChild(0).GetComponent<PushCircle>().realParent = transform;
				pushTimeLimit [i] = -1;
				break;
			default:
				clone = Instantiate (PushCirclePrefab, new Vector3 (0, 0, 0), Quaternion.identity) as Transform;
				clone.GetChild(1).GetComponent<UnityEngine.UI.Image> ().sprite = clone.GetChild(1).GetComponent<PushCircle>().Images[i];
				clone.GetChild(1).GetComponent<PushCircle>().idx = i;
				clone.GetChild(1).GetComponent<PushCircle>().realParent = transform;
				break;
			}
			clone.localScale = new Vector3 (1, 1, 1);
			RectTransform rt = clone.GetComponent<RectTransform> ();
			rt.position = new Vector3 (0, 0, 0);
			rt.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
			rt.offsetMin = new Vector2 (0, 0);
			rt.offsetMax = new Vector2 (0, 0);
			clone.transform.position = new Vector3 (0, 0, 0);
			clone.transform.localScale = new Vector3 (1, 1, 1);
			float center_x = 0 ;
			float center_y = BottomBackground.GetComponent<RectTransform>().rect.size.y / 2;
			float width_x = 130;
			float width_y = 130;
			// Anchors form a 130 by 130 box, as fractions of the bottom bar's size, centred on its
			// left edge and vertical middle.
			rt.anchorMin = new Vector2((center_x-width_x/2.0f)/ BottomBackground.GetComponent<RectTransform>().rect.size.x, (center_y-width_y/2.0f)/BottomBackground.GetComponent<RectTransform>().rect.size.y);
			rt.anchorMax = new Vector2((center_x+width_x/2.0f)/ BottomBackground.GetComponent<RectTransform>().rect.size.x, (center_y+width_y/2.0f)/BottomBackground.GetComponent<RectTransform>().rect.size.y);
			clone.SetParent (BottomBackground.transform, false);
			Vector3 v = clone.transform.localPosition;
			v.x = (i + 1) * (width + 130) - 65 - 800; 


			clone.transform.localPosition = v;
			switch (GameMode) {
			case 0:
				clone.GetComponent<Animator> ().SetTrigger ("showFast");
				break;
			case 1:
				break;
			case 2:
				clone.GetComponent<Animator> ().SetTrigger ("showFast");
				break;
			}
			// ActivePushes is indexed by button number in Pushed1 and Update, which works because
			// buttons are added in order 0 to cnt - 1.
			ActivePushes.Add(clone);
		}

	}

	/// <summary>
	/// Adds a tap circle anchored like the target circle, placed under this object's parent and
	/// pushed 4000 units right in world space. Tapped starts true so its first wrap back to the
	/// left in TapCircle.Update does not count as a miss; the first circle ever spawned becomes
	/// Marker.
	/// </summary>
	void SpawnNewTap ()
	{
		Transform clone = Instantiate (TapCirclePrefab, new Vector3 (0, 0, 0), Quaternion.identity) as Transform;
		if (Marker == null)
			Marker = clone;
		clone.GetComponent<TapCircle> ().realParent = this.transform;
		clone.GetComponent<TapCircle> ().Tapped = true;
		clone.localScale = new Vector3 (1, 1, 1);
		RectTransform rt = clone.GetComponent<RectTransform> ();
		rt.position = new Vector3 (0, 0, 0);
		rt.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
		rt.offsetMin = new Vector2 (0, 0);
		rt.offsetMax = new Vector2 (0, 0);
		clone.transform.position = new Vector3 (0, 0, 0);
		clone.transform.localScale = new Vector3 (1, 1, 1);
		rt.anchorMin = this.TargetCircle.GetComponent<RectTransform> ().anchorMin;
		rt.anchorMax = this.TargetCircle.GetComponent<RectTransform> ().anchorMax;
		clone.SetParent (transform.parent, false);
		Vector3 v = clone.transform.position;
		v.x += 4000;
		clone.transform.position = v;
		ActiveTaps.Add (clone);
	}

	// Update is called once per frame
	void Update ()
	{
		if (!Beats.music.isPlaying) {
			EndGame ();
		}
		if (GameMode == 2) {
			// Circle speed grows by 1 unit per second, e.g. from 500 to 560 after a minute.
			TapCircle.speed += Time.deltaTime;
		}
		else if (GameMode == 1) {
			// Once pushInterval has passed, one random idle slot is lit; if all six are lit the
			// timer keeps running, so a slot lights on the first frame one becomes idle.
			lastPushLaunched += Time.deltaTime;
			if (lastPushLaunched > pushInterval) {
				List<int> avail = new List<int>();
				for (int z = 0; z < 6; z++) {
					if (pushTimeLimit [z] == -1) {
						avail.Add (z);
					}
				}
				if (avail.Count > 0) {
					// Each launch shortens pushMaxLive by 0.05 until it is at most 1 s and
					// pushInterval by 0.1 until it is at most 0.5 s.
					if (pushMaxLive > 1f) {
						pushMaxLive -= 0.05f;
					}
					if (pushInterval > 0.5)
					{
						pushInterval -= 0.1f;
					}
					int idx = avail [UnityEngine.Random.Range (0, avail.Count)];
					lastPushLaunched = 0; 
					// Lifetimes are drawn from a 1-second window below pushMaxLive while it is
					// above 2, then from a 0.2-second window; e.g. pushMaxLive 3 gives 2 to 3 s.
					if (pushMaxLive > 2) {
						pushTimeLimit [idx] = UnityEngine.Random.Range( pushMaxLive - 1f, pushMaxLive);
					} else {
						pushTimeLimit [idx] = UnityEngine.Random.Range( pushMaxLive - 0.2f, pushMaxLive);
					}
					ActivePushes[idx].GetComponent<Animator>().SetTrigger("show");
				}
			}
			// Counts down each lit slot; when one runs out it is marked idle, hidden and scored as
			// a miss through Pushed1(-1).
			for (int i = 0; i < 6; i++)
				if (pushTimeLimit [i] != -1) {
					pushTimeLimit [i] -= Time.deltaTime;
					if (pushTimeLimit [i] < 0) {
						pushTimeLimit [i] = -1;
						ActivePushes[i].GetComponent<Animator>().SetTrigger("hide");
						Pushed1 (-1);
					}
			}
		}
	}
}

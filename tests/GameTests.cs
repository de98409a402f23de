/*
 * Plays the game through Example in-process and checks the engine's static scene, while two tests
 * run the built example.dll as a child process and compare its printed lines. Open opens a level
 * by name after a chosen wait, Place puts a tap at a chosen spot, and WaitOffBeat and LitButton
 * wait on the game's beat or a lit button one frame at a time. Because Engine, Time, Input,
 * PlayerPrefs and the game's statics persist across tests, the tests run one after another. Each
 * test starts its own Example, which reloads StartMenu and reseeds Random.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// What the game does, driven through the example's scenes as a player would, then the rules it
/// rests on. The engine's statics live on between tests, as they do between scenes.
/// </summary>
public class GameTests {
	/// <summary>
	/// Points PlayerPrefs at a fresh temporary file before any test reads or saves a value, keeping
	/// best scores from earlier runs out.
	/// </summary>
	static GameTests () { Environment.SetEnvironmentVariable ("PLAYERPREFS_FILE", Path.GetTempFileName ()); }

	static Example Open (string level, float seconds) {
		Example example = new Example (new StringWriter ());
		// The static TapManager.goToEndMenu can carry over from an earlier test. In that case Open
		// clicks "Levels" instead of "Play", since the round-end test expects no Play button then.
		example.Do (TapManager.goToEndMenu ? "click Levels" : "click Play");
		example.Do ("click " + level);
		// Invariant formatting prints 0.1f as "0.1" rather than "0,1", which "wait" parses in the
		// invariant culture.
		example.Do (FormattableString.Invariant ($"wait {seconds}"));
		return example;
	}

	/// <summary>
	/// Finds the first active object named "TapManager" in the current scene.
	/// </summary>
	static TapManager Manager { get { return GameObject.Find ("TapManager").GetComponent<TapManager> (); } }
	static string Shown (string name) { return Get<Text> (name).text; }
	static T Get<T> (string path) { return GameObject.Find (path).GetComponent<T> (); }

	/// <summary>
	/// Puts the tap at x with the icon, untapped, so that a press can take it.
	/// </summary>
	static TapCircle Place (Transform tap, float x, int icon) {
		TapCircle circle = tap.GetComponent<TapCircle> ();
		tap.localPosition = new Vector3 (x, 0, 0);
		circle.IconIdx = icon;
		// A tap already marked Tapped would not be taken by a press, so Place clears the flag.
		circle.Tapped = false;
		return circle;
	}

	/// <summary>
	/// Waits while the next frame would cross a beat, so only the press plays the target's particles.
	/// </summary>
	static float WaitOffBeat (Example example) {
		while (true) {
			Get<Beats> ("Main Camera").GetCurrentBeatAndInterval (out float offset, out _);
			// Each "wait 0.01" is one frame (0.6 frames rounded up). The loop waits until the beat
			// offset drops below 0.9 and returns that offset.
			if (offset < 0.9f) {
				return offset;
			}
			example.Do ("wait 0.01");
		}
	}

	static int LitButton (Example example) {
		// Polls for up to 300 frames, about 5 seconds at 60 frames a second. A button counts as
		// lit when its Animator has had more "show" triggers than "hide" triggers.
		for (int frames = 0; frames < 300; frames++) {
			for (int i = 0; i < 6; i++) {
				var triggers = Manager.ActivePushes [i].GetComponent<Animator> ().triggers;
				if (triggers.GetValueOrDefault ("show") > triggers.GetValueOrDefault ("hide")) {
					return i;
				}
			}
			example.Do ("wait 0.01");
		}
		throw new Exception ("no button lit");
	}

	static string Run (string prefs, params string[] commands) {
		// Each call gets its own prefs file through the environment, so child processes don't
		// touch the file the in-process tests use.
		ProcessStartInfo start = new ProcessStartInfo ("dotnet", Path.Combine (AppContext.BaseDirectory, "example.dll")) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
		};
		start.Environment ["PLAYERPREFS_FILE"] = prefs;
		using Process process = Process.Start (start);
		// Standard error is read in the background so that a full error pipe cannot block the
		// child while standard output is read to the end.
		var errors = process.StandardError.ReadToEndAsync ();
		process.StandardInput.Write (string.Join ("\n", commands) + "\n");
		// Closing input makes ReadLine return null, so Main ends even when no "quit" is sent.
		process.StandardInput.Close ();
		string output = process.StandardOutput.ReadToEnd ();
		process.WaitForExit ();
		return output;
	}

	[Fact]
	public void StartMenuShowsStartLevelsAndLoading () {
		string[] lines = Run (Path.GetTempFileName (), "click Play", "click Back", "click Level1", "click Play", "click Level1").Split ('\n');
		Assert.Equal ("StartMenu: Play", lines [0]);
		Assert.Equal ("StartMenu: Level1 | HiScore: 0 | Level2 | HiScore: 0 | Level3 | HiScore: 0 | Back", lines [1]);
		Assert.Equal ("StartMenu: Play", lines [2]);
		Assert.Equal ("Level1 is not shown", lines [3]);
		Assert.Equal ("StartMenu: Loading...", lines [6]);
	}

	[Theory]
	[InlineData ("Level1", 0, true)]
	[InlineData ("Level2", 1, false)]
	[InlineData ("Level3", 2, true)]
	public void LevelChoiceOpensTheGameSceneInItsMode (string level, int mode, bool taps) {
		Open (level, 0.1f);
		Assert.Equal ("gameScene", Engine.sceneName);
		Assert.Equal (mode, TapManager.GameMode);
		// The test expects two "tap" objects in modes 0 and 2 and none in mode 1.
		Assert.Equal (taps ? 2 : 0, GameObject.FindGameObjectsWithTag ("tap").Length);
		Assert.Equal (mode == 0, GameObject.Find ("TargetCircle") != null);
		Assert.Equal (6, Manager.ActivePushes.Count);
	}

	[Fact]
	public void ModeZeroGradesTheIconAtTheTargetAndAddsTheBeatBonus () {
		Example example = Open ("Level1", 1);
		// Only the marker can be taken, because the other tap is already marked Tapped. The first
		// press uses a button one above the marker's icon; the second is made with the marker 1.5
		// speed-times short of the target.
		Transform marker = Manager.ActiveTaps [0];
		Manager.ActiveTaps [1].GetComponent<TapCircle> ().Tapped = true;
		example.Do ("press " + (Place (marker, TapManager.DestCoords, 1).IconIdx + 1));
		example.Do ("press " + Place (marker, TapManager.DestCoords - 1.5f * TapCircle.speed, 1).IconIdx);
		int total = 0;
		for (int hit = 1; hit <= 2; hit++) {
			example.Do ("press " + Place (marker, TapManager.DestCoords, hit).IconIdx);
			Get<Beats> ("Main Camera").GetCurrentBeatAndInterval (out float offset, out _);
			// The expected gain per hit is 200 plus the truncated 100 × (1 − offset). An offset of
			// 0.25 gives 200 + 75 = 275, and the total shows as "000275".
			total += 200 + (int)((1f - offset) * 100);
			Assert.Equal ("Perfect", Shown ("Score"));
			Assert.Equal (total.ToString ("D6"), Shown ("TotalScore"));
		}
		Assert.Equal (3, Manager.ActiveTaps.Count);
	}

	[Theory]
	[InlineData (0.025f, 0, "Marvelous", 100)]
	[InlineData (0.05f, 0, "Great", 50)]
	[InlineData (0.13f, 0, "Good", 0)]
	[InlineData (0.2f, 0, "OK", -50)]
	[InlineData (0.5f, 0, "Failed", -100)]
	[InlineData (0f, 1, "Wrong button", -200)]
	[InlineData (1.5f, 0, "", -100)]
	public void ModeZeroGradeWindows (float seconds, int otherButton, string grade, int health) {
		Example example = Open ("Level1", 1);
		// Converts seconds early into distance at TapCircle.speed. The icon is 2, so "press 2" is
		// the right button and otherButton 1 turns it into press 3.
		TapCircle tap = Place (Manager.ActiveTaps [1], TapManager.DestCoords - seconds * TapCircle.speed, 2);
		example.Do ("press " + (2 + otherButton));
		Assert.Equal (grade, Shown ("Score"));
		// Health starts at 5000, and each row gives the expected change.
		Assert.Equal (5000 + health, Manager.score);
		Assert.Equal (seconds < 1, tap.Tapped);
	}

	[Fact]
	public void ModeOneLitButtonScoresAndGoesOutAndUnlitIsIgnored () {
		Example example = Open ("Level2", 2);
		int lit = LitButton (example);
		// A button other than the lit one is pressed first, and the test expects that press to
		// leave the score text empty.
		example.Do ("press " + (lit + 1) % 6);
		Assert.Equal ("", Shown ("Score"));
		example.Do ("press " + lit);
		// The expected score lies between 390 and 495, written as 100 plus a range.
		Assert.InRange (int.Parse (Shown ("Score")), 100 + 290, 100 + 395);
		Assert.Equal (1, Manager.ActivePushes [lit].GetComponent<Animator> ().triggers ["hide"]);
		Assert.Equal (5000 + int.Parse (Shown ("Score")), Manager.score);
	}

	[Fact]
	public void ModeOneTimeoutCostsFiveHundredAndComboShowsFromThree () {
		Example example = Open ("Level2", 6.3f);
		// After 6.3 seconds with no presses, the test expects one timeout of −500 from the
		// starting 5000.
		Assert.Equal ("-500", Shown ("Score"));
		Assert.Equal (4500, Manager.score);
		// No combo text is expected after the first two hits and "Combo x3" after the third.
		string[] combos = { "", "", "Combo x3" };
		foreach (string combo in combos) {
			example.Do ("press " + LitButton (example));
			Assert.Equal (combo, Shown ("Combo"));
		}
	}

	[Fact]
	public void ModeTwoSpeedsUpAndScoresTheNearestIconInTheField () {
		Example example = Open ("Level3", 1);
		Assert.InRange (TapCircle.speed, 500.9f, 501.1f);
		// This tap, at x 810, lies beyond TapManager's 800 half-width; the one at x 100 is inside,
		// and the test expects the press to take it.
		Place (Manager.ActiveTaps [0], 810, 3);
		TapCircle inside = Place (Manager.ActiveTaps [1], 100, 3);
		example.Do ("press 3");
		Assert.Equal ("40", Shown ("Score"));
		Assert.True (inside.Tapped);
		// Both icon-3 taps are now either taken or outside, and the test expects "Wrong button".
		example.Do ("press 3");
		Assert.Equal ("Wrong button", Shown ("Score"));
	}

	[Fact]
	public void ScoreComboAndLifeFollowAPress () {
		Example example = Open ("Level3", 1);
		Place (Manager.ActiveTaps [1], TapManager.DestCoords - 300, 4);
		example.Do ("press 4");
		Assert.Equal ("Combo x1", Shown ("Combo"));
		Assert.Equal ("000030", Shown ("TotalScore"));
		Assert.Equal (5030, Manager.score);
		// 5030 out of 10000 gives a fill of 0.503.
		Assert.Equal (0.503f, Get<Image> ("Amount").fillAmount);
		Assert.All (GameObject.FindGameObjectsWithTag ("Player"), human => Assert.Equal (5, human.GetComponent<Animator> ().integers ["anim"]));
	}

	[Fact]
	public void HealthIsHeldWithinZeroAndTenThousandAndZeroEndsTheRound () {
		Example example = Open ("Level3", 1);
		// 9990 plus the 30 for the hit is expected to clamp to 10000, a life of 1; then a health
		// of 50 is expected to reach zero and load StartMenu.
		Manager.score = 9990;
		Place (Manager.ActiveTaps [1], TapManager.DestCoords - 300, 4);
		example.Do ("press 4");
		Assert.Equal (10000, Manager.score);
		Assert.Equal (1f, TapManager.life);
		Manager.score = 50;
		example.Do ("press 4");
		Assert.Equal ("StartMenu", Engine.sceneName);
	}

	[Fact]
	public void RoundEndsOnTheGameOverScreenWhenTheSongEnds () {
		Example example = Open ("Level3", 1);
		Place (Manager.ActiveTaps [1], TapManager.DestCoords - 300, 4);
		example.Do ("press 4");
		// 0.05 seconds before the end. "wait 0.2" runs 12 frames, so the song stops during the
		// wait, and the test then expects the game-over canvas with "Score: 30".
		Get<AudioSource> ("Main Camera").time = Example.SongLength - 0.05f;
		example.Do ("wait 0.2");
		Assert.Equal ("StartMenu", Engine.sceneName);
		Assert.Equal ("Score: 30", Shown ("CurrentScore"));
		Assert.Null (GameObject.Find ("Play"));
		Assert.True (Get<AudioSource> ("GameOverCanvas").isPlaying);
	}

	[Fact]
	public void BestScoreIsSavedAtOnceAndShownAfterARestart () {
		string prefs = Path.GetTempFileName ();
		// The pause of 2.1 seconds before pressing every button gives a button time to light. The
		// saved best score is then read back from the "h1=" line of the prefs file.
		Run (prefs, "click Play", "click Level2", "wait 2.1", "press 0", "press 1", "press 2", "press 3", "press 4", "press 5", "quit");
		int best = int.Parse (File.ReadAllLines (prefs).Single (line => line.StartsWith ("h1=")).Substring (3));
		Assert.InRange (best, 100, 500);
		// A second process with the same prefs file is expected to show that best score on the
		// levels screen.
		Assert.Contains ("Level2 | HiScore: " + best + " |", Run (prefs, "click Play"));
	}

	[Fact]
	public void BestScoreIsKeptWhenNotBeaten () {
		Example example = Open ("Level2", 2);
		TapManager.hiScores [1] = 100000;
		example.Do ("press " + LitButton (example));
		Assert.Equal (100000, TapManager.hiScores [1]);
		Assert.NotEqual (100000, PlayerPrefs.GetInt ("h1", 0));
		// Resets the static so that later tests are not compared against 100000.
		TapManager.hiScores [1] = 0;
	}

	[Fact]
	public void TargetParticlesPlayOnceABeat () {
		Example example = Open ("Level1", 1);
		ParticleSystem particles = Get<ParticleSystem> ("Canvas/TargetCircle/particles");
		int plays = particles.plays;
		example.Do ("wait 6");
		// At 140 beats a minute a beat lasts 60/140 ≈ 0.4286 seconds, and 6 seconds (360 frames)
		// holds 14 of them.
		Assert.Equal (plays + 14, particles.plays);
		Get<AudioSource> ("Main Camera").time = 1;
		Get<Beats> ("Main Camera").GetCurrentBeatAndInterval (out float offset, out float interval);
		Assert.Equal (0.660f, offset, 0.001f);
		Assert.Equal (60f / 140, interval, 0.0001f);
	}

	[Fact]
	public void IconsScrollRecycleOnTheBeatGridAndCountAMiss () {
		Example example = Open ("Level1", 0.05f);
		float[] x = Manager.ActiveTaps.Select (tap => tap.localPosition.x).ToArray ();
		// After 0.05 seconds (3 frames) both taps are expected to lie left of −865, one beat
		// apart: 500 × 60/140 ≈ 214.3 units.
		Assert.All (x, left => Assert.True (left < -865));
		Assert.Equal (500 * 60f / 140, Math.Abs (x [0] - x [1]), 0.5f);
		example.Do ("wait 0.5");
		// After half a second the taps are expected 250 units further right, 500 units a second.
		Assert.Equal (x [0] + 250, Manager.ActiveTaps [0].localPosition.x, 0.5f);
		TapCircle missed = Place (Manager.ActiveTaps [0], TapManager.OutsideCoords - 1, 0);
		example.Do ("wait 0.02");
		Assert.Equal ("Too late", Shown ("Score"));
		Assert.Equal (4800, Manager.score);
		Assert.True (missed.transform.localPosition.x < -865 && !missed.Tapped);
		// Advancing the song by the recycled tap's travel time to the target is expected to land
		// on a whole-beat offset.
		Get<AudioSource> ("Main Camera").time += (TapManager.DestCoords - missed.transform.localPosition.x) / TapCircle.speed;
		Get<Beats> ("Main Camera").GetCurrentBeatAndInterval (out float offset, out _);
		Assert.Equal (Math.Round (offset), offset, 0.01);
	}

	[Fact]
	public void PushButtonReportsItsIndexGlowsAndLogsPushed () {
		StringWriter log = new StringWriter ();
		// Debug.Log writes to Console.Error, so capturing it catches the button's log lines; a
		// fresh auto-flushing error stream is put back afterwards.
		Console.SetError (log);
		Example example = Open ("Level1", 1);
		example.Do ("press 2");
		Console.SetError (new StreamWriter (Console.OpenStandardError ()) { AutoFlush = true });
		Assert.Contains ("pushed 2\n", log.ToString ());
		Assert.Contains ("\npushed\n", log.ToString ());
		Assert.Equal (1, Manager.ActivePushes [2].Find ("GlowContainer/Glow").GetComponent<Animator> ().triggers ["play"]);
	}

	[Fact]
	public void ScoreParticlesRideTheLifeBarAndEmitOnSmallChanges () {
		Example example = Open ("Level1", 1);
		ParticleSystem particles = Get<ParticleSystem> ("ScoreParticlesPos");
		Assert.Equal (0, particles.emitted);
		example.Do ("press 0");
		Assert.InRange (particles.emitted, 9, 10);
		// The bar's rect runs from −200 over 400 units, so a life of 0.49 gives 0.49 × 400 − 200 =
		// −4.
		Assert.Equal (0.49f * 400 - 200, particles.transform.localPosition.y, 0.01f);
	}

	[Fact]
	public void ArrowsLightOneAtATimeAndWrapRound () {
		Example example = new Example (new StringWriter ());
		// After 2.1 seconds the last arrow is expected lit; 0.5 seconds later, the arrows' Speed,
		// the first one is.
		example.Do ("wait 2.1");
		Assert.Equal (new[] { 0f, 0f, 0f, 1f }, Enumerable.Range (0, 4).Select (i => Get<Image> ("Arrows/Arrow" + i).color.a));
		example.Do ("wait 0.5");
		Assert.Equal (new[] { 1f, 0f, 0f, 0f }, Enumerable.Range (0, 4).Select (i => Get<Image> ("Arrows/Arrow" + i).color.a));
	}

	[Fact]
	public void TargetBurstsOnAGradedPressOnly () {
		Example example = Open ("Level1", 1);
		ParticleSystem burst = Get<ParticleSystem> ("TargetCircle/particles");
		// Starting off the beat keeps a beat-timed play of the particles from falling inside the
		// press frame.
		WaitOffBeat (example);
		int plays = burst.plays;
		example.Do ("press 0");
		Assert.Equal (plays, burst.plays);
		WaitOffBeat (example);
		example.Do ("press " + Place (Manager.ActiveTaps [1], TapManager.DestCoords, 1).IconIdx);
		Assert.Equal (plays + 1, burst.plays);
	}

	[Fact]
	public void ClickedParticlesPlayAndLogTheirTime () {
		StringWriter log = new StringWriter ();
		Console.SetError (log);
		Example example = new Example (new StringWriter ());
		example.Do ("click ClickParticles");
		example.Do ("wait 0.5");
		Console.SetError (new StreamWriter (Console.OpenStandardError ()) { AutoFlush = true });
		ParticleSystem particles = Get<ParticleSystem> ("ClickParticles/particles");
		Assert.Equal (1, particles.plays);
		// The log ends with a newline, so the last line written is the second-to-last element of
		// the split.
		Assert.Equal (particles.time.ToString (), log.ToString ().Split ('\n') [^2]);
	}
}

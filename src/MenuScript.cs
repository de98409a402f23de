/*
 * Switches the menu scene between its start, level select, game over and loading canvases by
 * toggling which is active. Start opens on the game over screen when goToEndMenu is set, which
 * TapManager does when a session starts, so returning from a game shows TapManager.lastScore; the
 * level list shows the three per-level hiScores.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuScript : MonoBehaviour
{

	public GameObject LevelsCanvas;
	public GameObject StartMenuCanvas;
	public GameObject GameOverCanvas;
	public GameObject LoadingCanvas;
	public Text FirstLevelScore;
	public Text SecondLevelScore;
	public Text ThirdLevelScore;
	public Text CurrentScore;
	// Use this for initialization
	void Start ()
	{
		if (TapManager.goToEndMenu) {
			ShowGameOverScreen ();
		} else {
			ShowStartScreen ();
		}
	}

	public void ShowLevelsMenu ()
	{
		StartMenuCanvas.SetActive (false);
		LevelsCanvas.SetActive (true);
		GameOverCanvas.SetActive (false);
		FirstLevelScore.text = "HiScore: " + TapManager.hiScores [0].ToString ();
		SecondLevelScore.text = "HiScore: " + TapManager.hiScores [1].ToString ();
		ThirdLevelScore.text = "HiScore: " + TapManager.hiScores [2].ToString ();
	}


	public void ShowGameOverScreen ()
	{
		StartMenuCanvas.SetActive (false);
		LevelsCanvas.SetActive (false);
		GameOverCanvas.SetActive (true);
		GameOverCanvas.GetComponent<AudioSource>().Play();
		CurrentScore.text = "Score: " + TapManager.lastScore.ToString ();
	}

	public void ShowStartScreen ()
	{
		StartMenuCanvas.SetActive (true);
		LevelsCanvas.SetActive (false);
		GameOverCanvas.SetActive (false);
	}

	/// <summary>
	/// Leaves StartMenuCanvas as it is; only the level and game over canvases are hidden.
	/// </summary>
	public void ShowLoading() {
		LevelsCanvas.SetActive (false);
		GameOverCanvas.SetActive (false);
		LoadingCanvas.SetActive (true);
	}
}

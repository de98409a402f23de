using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	/// <summary>
	/// The level index becomes the game mode when the game scene starts.
	/// </summary>
	public void LoadLevel1 () {

		TapManager.currentLevel = 0;
		SceneManager.LoadScene ("gameScene");
	}
	public void LoadLevel2 () {
		TapManager.currentLevel = 1;
		SceneManager.LoadScene ("gameScene");
	}
	public void LoadLevel3 () {
		TapManager.currentLevel = 2;
		SceneManager.LoadScene ("gameScene");
	}

	// Update is called once per frame
	void Update () {
	
	}
}

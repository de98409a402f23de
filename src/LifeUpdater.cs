using UnityEngine;
using UnityEngine.UI;

public class LifeUpdater : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// life is kept in 0..1 by TapManager, matching the Image fill range.
		GetComponent<Image>().fillAmount = TapManager.life;
	}
}

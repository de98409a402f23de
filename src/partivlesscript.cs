using UnityEngine;

/// <summary>
/// Plays the child particles when clicked, and logs their playback time every frame.
/// </summary>
public class partivlesscript : MonoBehaviour
{
	public GameObject part;
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{

		Debug.Log (GetComponentInChildren<ParticleSystem>().time);
	}

	void OnMouseDown() {

		GetComponentInChildren<ParticleSystem>().Play();
	}

}

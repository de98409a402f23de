using UnityEngine;

/// <summary>
/// Plays the particle burst on the target ring when a mode 0 press lands within the timing window.
/// </summary>
public class TargetCircle : MonoBehaviour
{
	private ParticleSystem particleSystem;
	// Use this for initialization
	void Start ()
	{
		// Expects a child named "particles" carrying a ParticleSystem.
		particleSystem = transform.FindChild ("particles").GetComponent<ParticleSystem> ();
	}

	public void Shoot() {
		particleSystem.Play();
	}
	// Update is called once per frame
	void Update ()
	{
		
	}
}

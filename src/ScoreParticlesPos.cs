/*
 * Moves its particle emitter to the top of the parent image's filled part and bursts particles
 * when the Amount bar's fill changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreParticlesPos : MonoBehaviour {


	Image im;
	public Image Bar;
	// Use this for initialization
	float oldamount;
	float newamount;
	float delta;

	void Start () 
	{
		im = GetComponentInParent<Image> ();
		Bar =  GameObject.Find ("Amount").GetComponent <Image>();
		oldamount = 1f;
		newamount = 1f;

	}
	
	// Update is called once per frame
	void Update () 
	{
		newamount = Bar.fillAmount;
		delta = newamount - oldamount;
		delta = Mathf.Abs (delta);
		// Emits 1000 particles per unit of change, e.g. 0.02 gives 20; changes of 0.3 or more emit
		// none.
		if (delta > 0 && delta <0.3f)
		{
			EmitParticles(delta * 1000);
		}
		oldamount = newamount;
		Vector3 p = transform.localPosition;
		p.y = im.fillAmount * im.GetComponent<RectTransform>().rect.height - im.GetComponent<RectTransform>().rect.height / 2;
		transform.localPosition = p;
	}

	public void EmitParticles (float x)
	{
		GetComponent <ParticleSystem> ().Emit ((int)x);
	}
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One scrolling icon. It moves right at the shared speed and is recycled to the left once past the
/// edge.
/// </summary>
public class TapCircle : MonoBehaviour
{

	public int IconIdx;
	public Sprite[] Images;

	/// <summary>
	/// Static, so all icons share one speed that TapManager can reset and speed up.
	/// </summary>
	static public float speed = 500f;
	public Transform realParent;

	public bool Tapped = true;

	// Use this for initialization
	void Start ()
	{
		ResetImage ();
		Tapped = true;
	}

	void ResetImage ()
	{
		// A random icon is chosen on every recycle, and the icon can be tapped again.
		IconIdx = UnityEngine.Random.Range (0, Images.Length);
		transform.Find ("Icon").GetComponent<Image> ().sprite = Images [IconIdx];
		GetComponent<Animator> ().SetTrigger ("show");
		Tapped = false;
	}

	// Update is called once per frame
	void Update ()
	{
		Vector3 p = transform.localPosition;
		p.x = p.x + speed * Time.deltaTime;
		transform.localPosition = p;

		if (transform.localPosition.x > TapManager.OutsideCoords) {
			// An untapped icon that leaves the screen counts as a miss.
			if (!Tapped) {
				// here we haven't tapped it
				realParent.GetComponent<TapManager> ().Pushed (-1);
			}
			// reset it's position
			p.x = -865;
			// Picks a start delay so the icon reaches the target on a beat. time is the travel
			// time to the target.
			float delta = p.x - TapManager.DestCoords;
			float time = Mathf.Abs(delta / speed);
			float BOffset;
			float BInterval;
			GameObject.Find("Main Camera").GetComponent<Beats>().GetCurrentBeatAndInterval (out BOffset, out BInterval);
			time = time % BInterval; // in interval
			// Tops the travel time up to whole beats and adds the time left until the next beat
			// boundary, so the icon is pushed further left and reaches the target on a beat.
			time = BInterval - time + BInterval - BOffset * BInterval;
			float startX = p.x;
			while (true) {
				p.x = startX - speed * time;
				GameObject[] taps = GameObject.FindGameObjectsWithTag ("tap");
				bool found = false;
				foreach (GameObject child in taps)
				{
					if (child==this)
						continue;
					// Pushes the icon back one more beat while another tap sits within 30 units,
					// so icons don't overlap.
					if (Mathf.Abs(p.x - child.transform.localPosition.x) < 30) {
						found = true;
						break;
					}
				}
				if (!found)
					break;
				time += BInterval;
			}
			transform.localPosition = p;
			ResetImage ();
		}
	}
}

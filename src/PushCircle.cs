/*
 * One of the bottom push buttons: a mouse press forwards the button's idx to the TapManager on
 * realParent, and outside mode 1 also triggers the glow animation on a sibling. idx and realParent
 * are set by TapManager.SpawnPushes right after instantiation, before Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class PushCircle : MonoBehaviour
{
		public int idx;
		public Transform realParent;
		private TapManager par;
		public Sprite[] Images;
		// Use this for initialization
		void Start ()
		{
				par = realParent.GetComponent<TapManager> ();
		}
	
		void OnMouseDown ()
		{
		par.Pushed (idx);
		if (TapManager.GameMode != 1) {
			Shoot ();
		}
		}
		public void Shoot () {
			// Looks up GlowContainer/Glow under the parent on each call.
			transform.parent.Find("GlowContainer/Glow").GetComponent<Animator>().SetTrigger("play");
		}
		// Update is called once per frame
		void Update ()
		{
				for (int i=0; i<Input.touchCount; i++) {
					Debug.Log("got touch");
					Vector3 wp = Camera.main.ScreenToWorldPoint (Input.GetTouch (i).position);
					Vector2 touchPos = new Vector2 (wp.x, wp.y);
					if (this.GetComponent<CircleCollider2D> ().OverlapPoint (touchPos)) {
					Debug.Log("pushed");
					}
				}
				if (Input.GetMouseButton (0)) {
					Vector3 wp = Camera.main.ScreenToWorldPoint (Input.mousePosition);
					Vector2 touchPos = new Vector2 (wp.x, wp.y);
					if (this.GetComponent<CircleCollider2D> ().OverlapPoint (touchPos)) {
					Debug.Log("pushed");
					}
				}
		}
}

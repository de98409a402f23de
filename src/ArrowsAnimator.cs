/*
 * Lights the child arrow images one at a time in a repeating chase: Start collects each child's
 * Image and makes it transparent, then every Speed seconds SwitchToNextArrow shows arrow i, hides
 * the one before it and advances i, wrapping to 0 after the last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArrowsAnimator : MonoBehaviour {

	public List<GameObject> ArrowsList = new List<GameObject>();
	public List<Image> ArrowImage = new List<Image>();


	public Color transparentColor;
	public Color visibleColor;
	public float Speed;

	int i;
	// Use this for initialization
	void Start () {


		foreach (Transform child in gameObject.transform)	{

			GameObject currentArrow = child.gameObject;
			ArrowImage.Add(currentArrow.GetComponent<Image>());
			currentArrow.GetComponent<Image>().color = transparentColor; 
		}

			InvokeRepeating ("SwitchToNextArrow", Speed, Speed);

	}
	
	// Update is called once per frame
	void Update () {

	
		
	}
		
	public void SwitchToNextArrow () {
	
			if (i == 0) {
				
				ArrowImage [i].color = visibleColor;
				// When i is 0 the previous arrow is the last one, which closes the loop.
				ArrowImage [ArrowImage.Count - 1].color = transparentColor;
				i++;
			} else {
				
				ArrowImage [i].color = visibleColor;
				ArrowImage [i - 1].color = transparentColor;
				i++;
			}
			if (i >= ArrowImage.Count) {
				
				i = 0;
			}
		}
	}

/*
 * Types text into UI Text components one character at a time, each in its own coroutine.
 * Coroutines are tracked per GameObject, so a new request replaces the running one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class AutoTextTyper : MonoBehaviour 
{
	/// <summary>
	/// Holds whichever instance last ran Awake.
	/// </summary>
	private static AutoTextTyper _instance;

    public static AutoTextTyper Instance { get { return _instance; } }

	private Dictionary<GameObject, Coroutine> _routines;

	void Awake()
	{
		_instance = this;
		_routines = new Dictionary<GameObject, Coroutine>();
	}

	public void ResetText(Text objText)
	{
		if(_routines.ContainsKey(objText.gameObject))
		{
			StopCoroutine(_routines[objText.gameObject]);
			_routines.Remove(objText.gameObject);
		}
	}

	public void SetText(Text objText, string fullText, bool loop = false, float delayLoopTime = 0.0f, float timeBetweenCharacters = 0.05f, int maxCharacters = 100)
	{
		if(_routines.ContainsKey(objText.gameObject))
		{
			ResetText(objText);
		}
		
		var rout = StartCoroutine(StartTextAnim(objText, fullText, loop, delayLoopTime, timeBetweenCharacters, maxCharacters));
		_routines.Add(objText.gameObject, rout);
	}

	IEnumerator StartTextAnim(Text objText, string fullText, bool loop, float delayLoopTime, float timeBetweenCharacters, int maxCharacters)
	{
		// Types the text once, and again after each pause while loop is set.
		do
		{
			for(int i = 0; i < fullText.Length + 1; i++)
			{
				var startIndex = 0;
				// Past maxCharacters the window slides: with 5 characters and a maximum of 3, i=4
				// shows characters 1–3 and i=5 shows characters 2–4.
				if(i > maxCharacters)
				{
					startIndex = (i - maxCharacters);
				}

				objText.text = fullText.Substring(startIndex, Mathf.Min(i, maxCharacters));
				yield return new WaitForSeconds(timeBetweenCharacters);
			}

			yield return new WaitForSeconds(delayLoopTime);
		} while(loop);

		// Drops the finished routine's entry, so the dictionary holds only running routines.
		ResetText(objText);
	}
}

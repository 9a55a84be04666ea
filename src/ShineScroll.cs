/*
 * Repeatedly sweeps the scrollbar value upward from zero over TIME_TO_ANIMATE seconds and hides
 * the handle once that time passes. It then waits TIME_TO_WAIT seconds and restarts.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Scrollbar))]
public class ShineScroll : MonoBehaviour {

	public Scrollbar ScrollbarInstance;

	public float TIME_TO_WAIT = 0.5f;
	public float TIME_TO_ANIMATE = 1.2f;
	public bool AddCanvasGroup;
	public bool AddOnParent;
	public bool IsInterectable;


	private float _elapsedTime;
	
	private void Awake ()
	{
		if(AddCanvasGroup)
		{
			GameObject gameObject = this.gameObject;
			if(AddOnParent)
			{
				gameObject = this.transform.parent.gameObject;
			}

			CanvasGroup canvasGroup = gameObject.AddComponent<CanvasGroup>();
			canvasGroup.blocksRaycasts  = false;
			canvasGroup.interactable = IsInterectable;
		}
	}

	private void Update ()
	{
		_elapsedTime += Time.deltaTime;
		// With the defaults, 0.6 s gives 0.5. The handle hides after 1.2 s, and the cycle restarts
		// after 1.7 s.
		float lerpValue = _elapsedTime / TIME_TO_ANIMATE;
		ScrollbarInstance.value = lerpValue;
		ScrollbarInstance.handleRect.gameObject.SetActive(_elapsedTime < TIME_TO_ANIMATE);

		if(_elapsedTime > TIME_TO_ANIMATE + TIME_TO_WAIT)
		{
			_elapsedTime = 0;
		}
	}
}

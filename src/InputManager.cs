/*
 * Turns keyboard key bindings and touch swipes into navigation commands (Up, Down, Left, Right,
 * Submit, Escape) and sends each one to whichever IInputHandler is currently set as active. Each
 * frame, Update does nothing until a handler is set, then runs keyboard and swipe handling for
 * whichever of the two is enabled. Keyboard handling keeps the UI EventSystem selection in step
 * with the handler's selected object and repeats held keys on a curve-driven timer. Swipe handling
 * clears non-text selections and turns a quick, long enough touch stroke into a single direction
 * command. Both paths share a per-GameObject cache of InputField lookups.
 */
using System.Collections.Generic;
using FSG.Log;
using FSG.Util;
using ControlFreak2;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class InputManager : FSGSingleton<InputManager>
{
	public enum Command
	{
		None,
		Up,
		Down,
		Right,
		Left,
		Submit,
		Escape
	}



	/// <summary>
	/// Pairs a KeyCode with the command it raises; several bindings may map to the same command.
	/// </summary>
	[System.Serializable]
	public class CommandKey
	{
		public KeyCode Key;
		public Command Command;
	}

	/// <summary>
	/// Receives the commands; GetSelectedGameObject tells keyboard highlighting which object the
	/// EventSystem should select.
	/// </summary>
	public interface IInputHandler {
		GameObject GetSelectedGameObject();
        void SetFocus(bool state);
		void OnInputCommand(Command command);
	}

	public bool DebugLogs = false;
	public bool SwipeControls = false;
	public bool KeyboardControls = false;

	/// <summary>
	/// Maps the previous repeat wait to the next one while a key is held. It is first evaluated at
	/// TIME_BETWEEN_HELD_COMMAND (1 second) and then fed its own output, so a curve returning less
	/// than its input makes auto-repeat speed up.
	/// </summary>
	public AnimationCurve KeyHeldFalloffCurve = null;
	[Header("Keyboard")]
	public List<CommandKey> KeyBindings = new List<CommandKey>();
	private bool _isSwipe = false;
	private float _fingerStartTime  = 0.0f;

	/// <summary>
	/// Only one command can be held at a time; other bound keys pressed meanwhile are ignored until
	/// this one is released.
	/// </summary>
	private Command _currentlyHeldCommand = Command.None;
	private float _timerBetweenHeldCommands = 0.0f;
	private const float TIME_BETWEEN_HELD_COMMAND = 1.0f;
	private const float TIME_REDUCTION_PERCENTAGE = 0.05f;
	private const float MIN_TIME_BETWEEN_HOLD_COMMANDS = 0.05f;

	private const float MIN_SWIPE_DIST = 50;
	private const float MAX_SWIPE_TIME = 0.5f;
	private Vector2 _fingerStartPos = Vector2.zero;

	private float _currentTimeToWait = TIME_BETWEEN_HELD_COMMAND;

	private IInputHandler _activeInputHandler = null;
	public IInputHandler CurrentActiveInputHandler {
		get { return _activeInputHandler; }
		set { _activeInputHandler = value; if (DebugLogs) { FSGDebug.Log(value == null ? "NULL" : value.ToString()); }}
	}

	/// <summary>
	/// Caches each selected GameObject's InputField component, or null, so GetComponent runs once
	/// per object.
	/// </summary>
	Dictionary<GameObject , InputField> _isInputField = new Dictionary<GameObject, InputField>();

	protected override void Awake ()
	{
		base.Awake ();
		// Both input modes start off whatever the Inspector says, so another component has to
		// enable them after Awake.
		KeyboardControls = false;
		SwipeControls = false;
	}

	void Update ()
	{
		if (CurrentActiveInputHandler == null) {
			return;
		}

		if (KeyboardControls) {
			HandleKeyboardHighlighting();
			HandleKeyboardControls();
		}

		if (SwipeControls) {
			// Returning here ends Update, and the swipe block is the last work in it.
			if( CF2Input.touchCount <= 0 ) { 
				return;
			}
			HandleSwipeHighlighting();
			HandleSwipeControls();
		}
	}

	/// <summary>
	/// Clears the EventSystem selection unless the selected object has an InputField, so touch play
	/// leaves no highlighted control but text fields keep focus.
	/// </summary>
	void HandleSwipeHighlighting ()
	{
		if (EventSystem.current.currentSelectedGameObject == null) {
			return;
		}

		if (!_isInputField.ContainsKey (EventSystem.current.currentSelectedGameObject)) {
			InputField inputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField> ();
			_isInputField.Add (EventSystem.current.currentSelectedGameObject, inputField);

			if (inputField == null) {
				EventSystem.current.SetSelectedGameObject (null);
			}

		}else{
			if (_isInputField[EventSystem.current.currentSelectedGameObject] == null ){
				EventSystem.current.SetSelectedGameObject (null);
			}
		}
	}

	void HandleSwipeControls ()
	{
		foreach (var touch in CF2Input.touches) {
			switch (touch.phase) {
			// The start time and position recorded here are what GetSwipe measures against when
			// the touch ends.
			case TouchPhase.Began:
				/* this is a new touch */
				_isSwipe = true;
				_fingerStartTime = Time.time;
				_fingerStartPos = touch.position;
				break;
				
			case TouchPhase.Canceled:
				/* The touch is being canceled */
				_isSwipe = false;
				break;
				
			case TouchPhase.Ended:
				float gestureTime = Time.time - _fingerStartTime;
				float gestureDist = (touch.position - _fingerStartPos).magnitude;
				
				GetSwipe(gestureTime, gestureDist, touch.position);
				break;
			}
		}
	}

	/// <summary>
	/// Moves the EventSystem selection to the handler's selected object, except when an InputField
	/// currently holds the selection, which is left alone so typing is not interrupted.
	/// </summary>
	void HandleKeyboardHighlighting ()
	{
		GameObject newCurrentGameObject = CurrentActiveInputHandler.GetSelectedGameObject();

		if ( EventSystem.current.currentSelectedGameObject != newCurrentGameObject ) {
			if(newCurrentGameObject != null && EventSystem.current.currentSelectedGameObject == null ) {
				EventSystem.current.SetSelectedGameObject (newCurrentGameObject);

			}else{



				if (!_isInputField.ContainsKey (EventSystem.current.currentSelectedGameObject)) {
					InputField inputField = EventSystem.current.currentSelectedGameObject.GetComponent<InputField> ();
					_isInputField.Add (EventSystem.current.currentSelectedGameObject, inputField);

					if(inputField == null) {
						EventSystem.current.SetSelectedGameObject (newCurrentGameObject);
					}
				} else {
					if (_isInputField[EventSystem.current.currentSelectedGameObject] == null ) {
						EventSystem.current.SetSelectedGameObject (newCurrentGameObject);
					}
				}
			}
		}

	

	}

	void HandleKeyboardControls ()
	{

		foreach (CommandKey key in KeyBindings) {
			// On release the command fires only if the repeat timer has run out, so a tap gives
			// exactly one command; the wait is then reset for the next hold.
			if (_currentlyHeldCommand == key.Command && CF2Input.GetKeyUp (key.Key)) {
				if (_timerBetweenHeldCommands <= 0)
				{
					CurrentActiveInputHandler.OnInputCommand(key.Command);
				}
				
				_timerBetweenHeldCommands = 0.0f;
				_currentTimeToWait = KeyHeldFalloffCurve.Evaluate (TIME_BETWEEN_HELD_COMMAND);
				_currentlyHeldCommand = Command.None;
			} else if (CF2Input.GetKeyDown (key.Key)) {
				if (_currentlyHeldCommand == Command.None)
				    _currentlyHeldCommand = key.Command;
			} else if (CF2Input.GetKey (key.Key) && _currentlyHeldCommand == key.Command && CF2Input.GetKey(key.Key)) {
				_timerBetweenHeldCommands -= Time.deltaTime;	
				if (_timerBetweenHeldCommands <= 0.0f)
				{
					_currentTimeToWait = KeyHeldFalloffCurve.Evaluate (_currentTimeToWait);
					_timerBetweenHeldCommands = _currentTimeToWait;
					CurrentActiveInputHandler.OnInputCommand(key.Command);
				}
			}
		}
	}

	/// <summary>
	/// A swipe counts only if it started in this touch, took under 0.5 s and moved over 50 pixels.
	/// Example: (100,100) to (180,120) in 0.3 s gives a distance of about 82.5, and since |80| &gt;
	/// |20| it sends Right.
	/// </summary>
	void GetSwipe (float gestureTime, float gestureDist, Vector2 touchPosition)
	{

		if (_isSwipe && gestureTime < MAX_SWIPE_TIME && gestureDist > MIN_SWIPE_DIST) {
			Vector2 swipe = touchPosition - _fingerStartPos;

			Vector3 dir;

			// The dominant axis decides the direction, and a tie goes to the vertical branch.
			if (Mathf.Abs(swipe.x) > Mathf.Abs(swipe.y)) {
				dir = Vector2.right * Mathf.Sign(swipe.x);

				if (!Mathf.Approximately (dir.x, 0f)) {
					CurrentActiveInputHandler.OnInputCommand (dir.x > 0 ? Command.Right : Command.Left);
				}
			} else {
				dir = Vector2.up * Mathf.Sign(swipe.y);

				if (!Mathf.Approximately (dir.y, 0f)) {
					CurrentActiveInputHandler.OnInputCommand (dir.y > 0 ? Command.Up : Command.Down);
				}
			}
		}
	}
}

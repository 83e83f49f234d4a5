/*
 * Wraps an IEnumerator so a MonoBehaviour can run it as a Unity coroutine that can be paused,
 * resumed or stopped from outside. The extension method builds the controller, passes its Start
 * iterator to StartCoroutine and hands the controller back through the out parameter, so the
 * caller can steer the run.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class CoroutineController {

	// The wrapped routine
	private IEnumerator _routine;

	public CoroutineState state;

	public CoroutineController(IEnumerator routine) {
		_routine = routine;
		state = CoroutineState.Ready;
	}

	/// <summary>
	/// Runs only from Ready, so each controller runs once, and calling Pause or Stop before it
	/// makes it throw. Pause and Stop are checked only after each inner step's yield returns, and a
	/// paused run waits one frame per check.
	/// </summary>
	public IEnumerator Start() {
		if(state != CoroutineState.Ready) {
			throw new InvalidOperationException("Unable to start coroutine in state: " + state);
		}

		state = CoroutineState.Running;

		while(_routine.MoveNext()) {
			yield return _routine.Current;

			while(state == CoroutineState.Paused) {
				yield return null;
			}

			if(state == CoroutineState.Finished) {
				yield break;
			}
		}

		state = CoroutineState.Finished;
	}

	public void Stop() {
		state = CoroutineState.Finished;
	}

	public void Pause() {
		state = CoroutineState.Paused;
	}

	public void Resume() {
		state = CoroutineState.Running;
	}
}

public static class CoroutineExtensions {
	public static Coroutine StartCoroutineEx(this MonoBehaviour monoBehaviour, IEnumerator routine, out CoroutineController coroutineController) {
		if(routine == null) {
			throw new ArgumentNullException("routine");
		}

		coroutineController = new CoroutineController(routine);
		return monoBehaviour.StartCoroutine(coroutineController.Start());
	}
}

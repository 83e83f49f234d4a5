/*
 * Level controller for non-challenge levels. On Start it sets up the intro canvas, creates a
 * feedback canvas in testing builds for ingame levels, blocks menu input and delays the player
 * start. In single player it adds a swap mechanic to every player, and when RemoveTransfer is set
 * it later removes the transfer mechanic. The level end loads the next level, and a reset
 * re-initializes every gate after the base reset.
 */
namespace SelsaRio.Schlicht.Level {
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;
	using System.Collections.Generic;
	using SelsaRio.InputHandling;
	using SelsaRio.Schlicht.Menu;
	using SelsaRio.Schlicht.Level.Player;
	using System;
	using SelsaRio.Schlicht.Mechanics;
	using SelsaRio.Schlicht.Testing;
	using SelsaRio.Schlicht.Mechanics.Level;

	public class LevelControl : AbstractLevelControl {

		[Header("Feedback Canvas is only created during a Development Build")]
		public GameObject Prefab_FeedbackCanvas;
		private FeedbackCanvas FeedbackCanvas;

		[Header("Questions for this Level")]
		public List<FeedbackQuestions> Questions;

		[Range(0, 10)]
		public float InitialLevelStartDelay = 1;

		[Range(0, 60)]
		public float InitialGateStartDelay = 0;

		/// <summary>
		/// When true, Start schedules DelayedRemoveTransfer to take TransferMechanic off every
		/// player.
		/// </summary>
		public bool RemoveTransfer = false;

		protected override void LoadReferences() {
			base.LoadReferences();

			LoadIntroCanvas();

			IsStoryChallenge = Bootstraper.Instance.WorldOrder.IsStoryChallenge;
		}

		protected override void OnDisable() {
			base.OnDisable();

			Array.ForEach(PlayersInScene, item => item.onPlayerDeath -= IncreaseDeathCount);
		}

		protected override void Start() {
			base.Start();

			SetupIntroCanvas();

			if (Bootstraper.Instance.TestingBuild && Bootstraper.Instance.WorldOrder.IsIngameLevel) {
				SetupFeedbackCanvas();
			}

			Bootstraper.Instance.InControlAdaptor.BlockMenuInput();

			CutScener.InitialPlayerDelay(InitialLevelStartDelay, PlayersInScene, BeginnPlayTime);

			if (Bootstraper.Instance.InControlAdaptor.IsSinglePlayer) {
				Array.ForEach(PlayersInScene, player => player.AddMechanic(typeof(SwapPlayerMechanic)));
			}

			if (RemoveTransfer) {
				StartCoroutine(DelayedRemoveTransfer());
			}
		}

		/// <summary>
		/// Removal happens after two end-of-frame waits, not during Start itself.
		/// </summary>
		private IEnumerator DelayedRemoveTransfer() {
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			Array.ForEach(PlayersInScene, player => player.RemoveMechanic(typeof(TransferMechanic)));
		}

		/// <summary>
		/// Does nothing without a prefab. Otherwise it wires the canvas to this level's questions,
		/// to the InControlAdaptor found in the scene and to this controller.
		/// </summary>
		private void SetupFeedbackCanvas() {
			if (Prefab_FeedbackCanvas) {
				GameObject feedbackCanvas = Instantiate(Prefab_FeedbackCanvas);
				FeedbackCanvas = feedbackCanvas.GetComponent<FeedbackCanvas>();
				FeedbackCanvas.Questions = Questions;
				FeedbackCanvas.InControlAdaptor = FindObjectOfType<InControlAdaptor>();
				FeedbackCanvas.LevelControl = this;
			}
		}

		/// <summary>
		/// G is checked apart from the else-if chain, so G and one of the other keys released in
		/// the same frame both act.
		/// </summary>
		protected override void CheckCheats() {
			if (Input.GetKeyUp(KeyCode.G)) {
				ActivateGates();
			}

			if (Input.GetKeyUp(KeyCode.Alpha0)) {
				WorldOrder.LoadNextLevel();
			} else if (Input.GetKeyUp(KeyCode.Backspace)) {
				WorldOrder.LoadPreviousLevel();
			} else if (Input.GetKeyUp(KeyCode.Alpha9)) {
				Gate[] gatesInLevel = FindObjectsOfType<Gate>();
				if (PlayersInScene[0].Vehicle.Interactable_Color == gatesInLevel[0].GateColor) {
					PlayersInScene[0].transform.position = gatesInLevel[0].transform.position;
					PlayersInScene[1].transform.position = gatesInLevel[1].transform.position;
				} else {
					PlayersInScene[1].transform.position = gatesInLevel[0].transform.position;
					PlayersInScene[0].transform.position = gatesInLevel[1].transform.position;
				}
			} else if (Input.GetKeyUp(KeyCode.Alpha1)) {
				JumpToWorld(0);
			} else if (Input.GetKeyUp(KeyCode.Alpha2)) {
				JumpToWorld(1);
			} else if (Input.GetKeyUp(KeyCode.Alpha3)) {
				JumpToWorld(2);
			} else if (Input.GetKeyUp(KeyCode.Alpha4)) {
				JumpToWorld(3);
			} else if (Input.GetKeyUp(KeyCode.Alpha5)) {
				JumpToWorld(4);
			} else if (Input.GetKeyUp(KeyCode.Alpha6)) {
				JumpToWorld(5);
			} else if (Input.GetKeyUp(KeyCode.Alpha7)) {
				JumpToWorld(6);
			} else if (Input.GetKeyUp(KeyCode.Alpha8)) {
				JumpToWorld(7);
			}
		}

		protected override void LevelEndedEvent() {
			WorldOrder.LoadNextLevel();
		}

		/// <summary>
		/// In a challenge level it waits one frame before setting _IsResetting. The gates are
		/// re-initialized only after the base reset finishes, and the flag stays set through a
		/// further resetTime wait.
		/// </summary>
		protected override IEnumerator LevelResetCoroutine(float resetTime, bool resetFromMenu) {
			if (Bootstraper.Instance.WorldOrder.IsChallengeLevel) {
				yield return null;
			}

			_IsResetting = true;

			yield return StartCoroutine(base.LevelResetCoroutine(resetTime, resetFromMenu));

			Gate[] gates = FindObjectsOfType<Gate>();
			Array.ForEach(gates, gate => gate.ReInitialize());

			yield return new WaitForSeconds(resetTime);

			_IsResetting = false;
		}
	}
}

/*
 * Drives the UI of challenge runs. On Start it finds the result texts by child name, colours the
 * timer and result canvases, hides the result canvas and menu input, and delays the player start.
 * When the level ends in challenge mode, it swaps the timer canvas for the result canvas and
 * counts up the main, black, white, total and best times one after another before enabling menu
 * input; in any other mode it loads the next level. A retry from the result menu resets the level
 * and also re-runs the result canvas setup.
 */
namespace SelsaRio.Schlicht.Level {
	using UnityEngine;
	using UnityEngine.UI;
	using SelsaRio.Schlicht.Level.Player;
	using SelsaRio.Schlicht.Menu;
	using SelsaRio.Schlicht.Mechanics.Challenges;
	using SelsaRio.Schlicht.Mechanics.Level;
	using SelsaRio.Schlicht.Menu.UI;
	using System;
	using System.Collections;

	public class ChallengeIngameMenuControl : AbstractLevelControl {
		// Challenge
		[Space(5)]
		public ChallengeTimer ChallengeTimer;
		[Space(5)]
		public Text WhiteStreamLabel;
		public Text BlackStreamLabel;

		[Space(5)]
		[Range(0, 10)]
		public float InitialLevelStartDelay = 1;

		public Color NormalTextColor = Color.gray;
		public CommandGroup InputCommandGroup;
		private Text MainScore;
		private Text WhiteScore;
		private Text BlackScore;
		private Text TotalScore;
		private Text BestScore;

		/// <summary>
		/// Set by OnResultRetry and cleared at the end of LevelResetCoroutine; while it is set, the
		/// reset also calls SetupResultCanvas again.
		/// </summary>
		private bool _MenuReset;

		/// <summary>
		/// Scale applied to the best-time text when this run set a new best time; a run without
		/// one puts it back to one.
		/// </summary>
		private float BestTimeScaleFactor = 1.5f;

		/// <summary>
		/// Child lookups use fixed names under ResultGrid and BestGrid; if a child is renamed, Find
		/// returns null and the GetComponent call on it throws. The timer is handed to LayerControl
		/// here so that it shares the ChallengeTimer that CalculateScore later reads.
		/// </summary>
		protected override void LoadReferences() {
			base.LoadReferences();
			LoadIntroCanvas();

			LoadResultCanvas();
			LoadTimerCanvas();

			// Load Result Canvas Scores
			Transform resultGrid = ResultCanvas.transform.Find("ResultGrid");
			MainScore = resultGrid.Find("MainScore").GetComponent<Text>();
			BlackScore = resultGrid.Find("BlackScore").GetComponent<Text>();
			WhiteScore = resultGrid.Find("WhiteScore").GetComponent<Text>();

			Transform bestGrid = ResultCanvas.transform.Find("BestGrid");
			TotalScore = bestGrid.Find("TotalScore").GetComponent<Text>();
			BestScore = bestGrid.Find("BestScore").GetComponent<Text>();

			// Set Timer in Layercontrol
			LayerControl.ChallengeTimer = ChallengeTimer;
		}

		/// <summary>
		/// The main timer has no label, so it gets null; the stream timers are optional and are
		/// coloured only when assigned.
		/// </summary>
		private void InitializeTimerCanvas() {
			SetColorForUIGroup(null, ChallengeTimer.MainTimerUI, NormalTextColor);
			if (ChallengeTimer.WhiteStreamTimer) {
				SetColorForUIGroup(WhiteStreamLabel, ChallengeTimer.WhiteStreamTimer, WhiteLevelColor);
			}
			if (ChallengeTimer.BlackStreamTimer) {
				SetColorForUIGroup(BlackStreamLabel, ChallengeTimer.BlackStreamTimer, BlackLevelColor);
			}
		}

		/// <summary>
		/// Depends on LoadReferences having filled the score fields; it empties every score text so
		/// each count-up starts from a blank field.
		/// </summary>
		private void InitializeResultCanvas() {
			Transform resultGrid = ResultCanvas.transform.Find("ResultGrid");
			resultGrid.Find("lWhite").GetComponent<Text>().color = WhiteLevelColor;
			WhiteScore.color = WhiteLevelColor;
			WhiteScore.text = string.Empty;

			resultGrid.Find("lBlack").GetComponent<Text>().color = BlackLevelColor;
			BlackScore.color = BlackLevelColor;
			BlackScore.text = string.Empty;

			MainScore.text = string.Empty;
			MainScore.color = NormalTextColor;

			TotalScore.text = string.Empty;
			TotalScore.color = NormalTextColor;

			BestScore.text = string.Empty;
			BestScore.color = NormalTextColor;
		}

		protected override void OnDisable() {
			Array.ForEach(PlayersInScene, item => item.onPlayerDeath -= IncreaseDeathCount);
		}

		/// <summary>
		/// The result canvas is set up and cleared before it is hidden. The timer canvas shows only
		/// in ChallengeMode, and menu input stays off until CalculateScore turns it on.
		/// </summary>
		protected override void Start() {
			base.Start();

			CreateLevelBorder();

			SetupResultCanvas();
			InitializeResultCanvas();
			ActivateResultCanvas(false);

			InitializeTimerCanvas();
			ActivateTimerCanvas(Bootstraper.Instance.GameplayMode.GameMode == GameMode.ChallengeMode);

			ActivateMenuInput(false);

			DelayedPlayerInit(InitialLevelStartDelay);
		}

		private void DelayedPlayerInit(float delay) {
			CutScener.InitialPlayerDelay(delay, PlayersInScene, BeginnPlayTime);
		}

		/// <summary>
		/// Only the group's direct children are coloured, and only those that carry a Text; deeper
		/// descendants keep their colour. A null label is skipped.
		/// </summary>
		private void SetColorForUIGroup(Text label, TimerUIGroup group, Color color) {
			if (label) {
				label.color = color;
			}

			Text tempText;
			for (int i = 0; i < group.transform.childCount; i++) {
				tempText = group.transform.GetChild(i).GetComponent<Text>();
				if (tempText != null) {
					tempText.color = color;
				}
			}
		}

		/// <summary>
		/// The streams are reset before the base reset runs. _IsResetting stays true through an
		/// extra resetTime wait after the base coroutine ends, so the flag covers the base duration
		/// plus resetTime.
		/// </summary>
		protected override IEnumerator LevelResetCoroutine(float resetTime, bool resetFromMenu) {
			_IsResetting = true;

			for (int i = 0; i < allStreams.Length; i++) {
				allStreams[i].ResetStream();
			}

			yield return StartCoroutine(base.LevelResetCoroutine(resetTime, resetFromMenu));

			ActivateMenuInput(false);
			ActivateResultCanvas(false);
			ActivateTimerCanvas(Bootstraper.Instance.GameplayMode.GameMode == GameMode.ChallengeMode);

			if (_MenuReset) {
				SetupResultCanvas();
			}

			yield return new WaitForSeconds(resetTime);

			_MenuReset = false;
			_IsResetting = false;
		}

		private void SendLevelAnalytics() {
		}

		/// <summary>
		/// Alpha9 puts player 0 on gate 0 when its vehicle colour equals gate 0's colour, and on
		/// gate 1 otherwise; this needs at least two players and two gates. Alpha1 to Alpha8 map to
		/// world indices 0 to 7.
		/// </summary>
		protected override void CheckCheats() {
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

		private void ActivateTimerCanvas(bool activate, bool fade = false) {
			if (fade) {
			} else {
				TimerCanvas.gameObject.SetActive(activate);
			}
		}

		private void ActivateResultCanvas(bool activate, bool fade = false) {
			if (fade) {
			} else {
				ResultCanvas.gameObject.SetActive(activate);
			}
		}

		protected override void LevelEndedEvent() {
			if (Bootstraper.Instance.GameplayMode.GameMode == GameMode.ChallengeMode) {
				ActivateTimerCanvas(false);
				ActivateResultCanvas(true);

				StartCoroutine(CalculateScore());
			} else {
				WorldOrder.LoadNextLevel();
			}
		}

		/// <summary>
		/// Each count is awaited, so the five counts run in turn for about 0.75 s each, roughly
		/// 3.75 s before menu input returns.
		/// </summary>
		private IEnumerator CalculateScore() {
			float totalScore = ChallengeTimer.GetTotalTime();
			float fillUpTime = 0.75f;

			yield return StartCoroutine(FillUpScore(MainScore, ChallengeTimer.MainSeconds, fillUpTime));
			yield return StartCoroutine(FillUpScore(BlackScore, ChallengeTimer.BlackSeconds, fillUpTime));
			yield return StartCoroutine(FillUpScore(WhiteScore, ChallengeTimer.WhiteSeconds, fillUpTime));

			yield return StartCoroutine(FillUpScore(TotalScore, totalScore, fillUpTime));

			// Search for best Time Aka new Highscore
			if (LayerControl.IsNewBestTime) {
				BestScore.color = Color.white;
				BestScore.rectTransform.localScale = Vector3.one * BestTimeScaleFactor;
			} else {
				BestScore.color = NormalTextColor;
				BestScore.rectTransform.localScale = Vector3.one;
			}

			yield return StartCoroutine(FillUpScore(BestScore, LayerControl.Challenge.BestTime, fillUpTime));

			ActivateMenuInput(true);
		}

		/// <summary>
		/// Besides showing or hiding the command group, this sets IamActive to the same value.
		/// </summary>
		private void ActivateMenuInput(bool active) {
			InputCommandGroup.gameObject.SetActive(active);
			InputCommandGroup.SetVisible(active);
			IamActive = active;
		}

		/// <summary>
		/// addPerFrame is the score divided by the duration, a rate per second, so the shown value
		/// is elapsed time times that rate. For example, score 90 and time 0.75 give a rate of 120,
		/// so after 0.5 s the text shows 60. Once the shown whole seconds pass 100, three stays
		/// true and the three-digit format is used for the rest of the count, including the final
		/// text.
		/// </summary>
		private IEnumerator FillUpScore(Text scoreText, float score, float time) {
			float currentTime = 0f;
			float addPerFrame = score / time;

			YieldInstruction w8 = new WaitForEndOfFrame();

			bool three = false;
			int seconds = 0;
			while (currentTime < time) {
				seconds = Mathf.FloorToInt(currentTime * addPerFrame);

				if (seconds > 100) {
					three = true;
				}

				if (!three) {
					scoreText.text = SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_2S_2m, currentTime * addPerFrame);
				} else {
					scoreText.text = SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_3S_2m, currentTime * addPerFrame);
				}

				// The wait comes before deltaTime is added, so the first frame shows zero.
				yield return w8;
				currentTime += Time.deltaTime;
			}

			// Do the hard count that we end up in the desired value
			if (!three) {
				scoreText.text = SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_2S_2m, score);
			} else {
				scoreText.text = SchlichtStatics.GetChallengeTime(SchlichtStatics.FORMAT_TIMER_0M_3S_2m, score);
			}
		}

		/// <summary>
		/// Passes true for resetFromMenu and sets _MenuReset first, because LevelResetCoroutine
		/// reads that flag.
		/// </summary>
		public void OnResultRetry() {
			_MenuReset = true;
			ResetLevel(null, true);
		}
	}
}

/*
 * Drives the current scene from the splash logos to the main menu. LogoFading shows each logo in
 * turn. CheckAssetBundleLoaded then shows the title screen in a loading state, waits for the asset
 * bundles, loads the main menu additively, points the post effect canvas at the menu camera and
 * waits for any button. ActivateMenuTransition then fades and moves the title elements, unlocks
 * menu input, makes the main menu the active scene and unloads the scene recorded in
 * LoadReferences. While the title screen is up, menu input stays blocked and the menu camera culls
 * the Menu layer; both are reversed only after the move finishes.
 */
using SelsaRio.InputHandling;
using SelsaRio.Platform;
using SelsaRio.Schlicht.Localization;
using static SelsaRio.Schlicht.Menu.MainMenu;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Menu {
	public class LogoControl : CutSceneLogic {

		[HideInInspector]
		public WorldOrder WorldOrder;

		[Header("TitleScreen Animator")]
		public Animator Anim;
		public string AnimParameter;

		[Header("Logo Intro Objects")]
		public Tools.SimpleTransition IntroLogo;
		public Tools.SimpleTransition OutroLogo;	
		[Range(0f, 30f)]
		public float ShowLogoTime = 2f;
		public Image[] Logos;
		public Text[] Texts;

		/// <summary>
		/// Set by LogoFading before each transition; SetLogoAlpha writes to whichever logo it
		/// holds.
		/// </summary>
		private Image CurrentLogo;

		[Header("TitleScreen Objects")]
		public GameObject Top;
		public GameObject Circle;
		public GameObject DERULogo;
		public GameObject GARDERIOLogo;
		public GameObject PressKeyControllers;
		public GameObject PressKeyBoard;
		public GameObject KeyboardContollerRecommend;
		public GameObject CopyRight;
		public GameObject Loading;
		public GameObject LoadingText;

		public Canvas PostEffCanvas;
		public Camera BootstrapCam;
		private Camera MainMenuCam;
		
		/// <summary>
		/// Filled by LoadReferences with the scene active at that time, and unloaded in
		/// ActivateMenu after the main menu becomes active.
		/// </summary>
		private Scene _currentScene = new Scene();
		/// <summary>
		/// True from the start of CheckAssetBundleLoaded until the main menu is loaded and the
		/// title screen waits for input.
		/// </summary>
		protected bool LoadingMainMenu = false;
		
		public Tools.SimpleTransition TitleScreenFadeOut;
		public Tools.SimpleTransition TitleScreenMove;
		public bool SimulateInput = false;



		#region Logos

		/// <summary>
		/// Start LogoIntroAnimation
		/// </summary>
		public void LogoIntroAnimation() {
			HideAllLogos();
			StartCoroutine(LogoFading());
		}

		private void HideAllLogos() {
			// Sets each logo's alpha to 0 while keeping its colour, so logos only appear through
			// the fades.
			Array.ForEach(Logos, item => item.color = new Color(item.color.r, item.color.g,item.color.b,0));
		}

		private IEnumerator LogoFading() {

			// Logos run one after another: optional fade-in, a ShowLogoTime hold, then an optional
			// fade-out. With three logos and a 2 second hold, that is 6 seconds of holding plus
			// the fades.
			for (int i = 0; i < Logos.Length; i++) {
				CurrentLogo = Logos[i];

				if (IntroLogo) {
					yield return StartCoroutine(TransitionMethod(IntroLogo, IntroLogo.From, IntroLogo.To, SetLogoAlpha));
				}

				yield return new WaitForSeconds(ShowLogoTime);

				if (OutroLogo) {
					yield return StartCoroutine(TransitionMethod(OutroLogo, OutroLogo.From,OutroLogo.To, SetLogoAlpha));
				}
			}
			// The loading phase starts only after the last logo has faded out.
			StartCoroutine(CheckAssetBundleLoaded());
		}
		
		private IEnumerator CheckAssetBundleLoaded() {
			LoadingMainMenu = true;
			// Polls the bundle loader every 0.2 seconds, reusing one wait instance.
			YieldInstruction pollWait = new WaitForSeconds(0.2f);
			ShowTitleScreen(true);
			PressKeyBoard.SetActive(false);
			KeyboardContollerRecommend.SetActive(false);
			PressKeyControllers.SetActive(false);
			CopyRight.SetActive(false);
			Loading.SetActive(true);
			LoadingText.SetActive(true);
			Anim.SetInteger(AnimParameter, (int) Anim_Phase.Loading);
			// Loading waits for the bundles because GetRelativeLevelName resolves the menu scene
			// path from MenuSceneAssetBundle.
			while (Bootstraper.Instance.AssetBundleLoader.LoadingBundles) {
				yield return pollWait;
			}
			var asyncLoad = WorldOrder.LoadStartMenuAsyncAdditive();
			asyncLoad.allowSceneActivation = true;
			yield return asyncLoad;
			Anim.SetInteger(AnimParameter, (int) Anim_Phase.AssetbundleLoaded);
			// The handler waits for the first button press; BlockMenuInput here is paired with
			// UnlockMenuInput in MoveUpTransition.
			Bootstraper.Instance.InControlAdaptor.OnAnyButton += new InputHandling.OnConfirmAction(ActivateMenuTransition);
			Bootstraper.Instance.InControlAdaptor.BlockMenuInput();
			CopyRight.gameObject.SetActive(true);
			KeyboardContollerRecommend.SetActive(true);
			FadeInPressStart();
			Loading.gameObject.SetActive(false);
			BootstrapCam.gameObject.SetActive(false);
			// The main menu scene must contain an object with this exact name that has a Camera,
			// or this line throws.
			MainMenuCam = GameObject.Find("_MainCamera_Menu").GetComponent<Camera>();
			PostEffCanvas.worldCamera = MainMenuCam;
			// 1 << layer sets that layer's bit in the mask: |= adds the UI layer and &= ~ removes
			// the Menu layer, so the menu camera shows the title UI but not the menu.
			// MoveUpTransition swaps them back.
			MainMenuCam.cullingMask |= 1 << LayerMask.NameToLayer("UI");
			MainMenuCam.cullingMask &= ~(1 << LayerMask.NameToLayer("Menu"));
			LoadingMainMenu = false;
		}
		/// <summary>
		/// Each prompt is shown only when it has a PlatformDisabler whose TryEnable returns true.
		/// Its localized text is refreshed before it fades in from alpha 0 with IntroLogo's timing
		/// and easing, so IntroLogo must be set here.
		/// </summary>
		private void FadeInPressStart() {
			PlatformDisabler targetDisabler = PressKeyBoard.GetComponent<PlatformDisabler>();
			if (targetDisabler && targetDisabler.TryEnable()) {
				TextLocalizer textLocalizer = targetDisabler.GetComponent<TextLocalizer>();
				if (textLocalizer) {
					textLocalizer.LoadTarets();
					textLocalizer.UpdateText();
				}
				SetPressKeyboardAlpha(0);
				Fading(3, IntroLogo.AnimationTime, IntroLogo.From, IntroLogo.To, IntroLogo.Easing, SetPressKeyboardAlpha);
			}

			targetDisabler = PressKeyControllers.GetComponent<PlatformDisabler>();
			if (targetDisabler && targetDisabler.TryEnable()) {
				TextLocalizer textLocalizer = targetDisabler.GetComponent<TextLocalizer>();
				if (textLocalizer) {
					textLocalizer.LoadTarets();
					textLocalizer.UpdateText();
				}
				SetPressControllerAlpha(0);
				Fading(3, IntroLogo.AnimationTime, IntroLogo.From, IntroLogo.To, IntroLogo.Easing, SetPressControllerAlpha);
			}
		}

        #endregion Logos

        #region TitleScreen

        private void ActivateMenuTransition(PlayerDevice device) {
			// Unsubscribing first lets only the first button press start the transition; removing
			// a new delegate works because delegates with the same target and method compare
			// equal.
			Bootstraper.Instance.InControlAdaptor.OnAnyButton -= new InputHandling.OnConfirmAction(ActivateMenuTransition);
			CopyRight.gameObject.SetActive(false);
			PressKeyBoard.gameObject.SetActive(false);
			KeyboardContollerRecommend.SetActive(false);
			PressKeyControllers.gameObject.SetActive(false);
			Bootstraper.Instance.MusicControl.FadeInTitleMusic();

			Anim.SetInteger(AnimParameter, (int) Anim_Phase.TitleScreenFadeOut);
			StartCoroutine(FadeOutTitlescreen());
		}

		private IEnumerator FadeOutTitlescreen() {
			// The circle fade runs alongside the logo fade, and only the logo fade is waited for
			// before the move.
			StartCoroutine(TransitionMethod(TitleScreenFadeOut, SetCircleAlpha));
			yield return StartCoroutine(TransitionMethod(TitleScreenFadeOut, SetGARDERIOLogoAlpha));
			yield return StartCoroutine(MoveUpTransition(1000));
			// The logo is hidden once its fade-out and move have been shown.
			GARDERIOLogo.gameObject.SetActive(false);
		}

		private IEnumerator MoveUpTransition(float yTo) {
			// All three moves start together with TitleScreenMove's settings, and the method
			// continues once the Top move has finished.
			StartCoroutine(TransitionMethod(TitleScreenMove, SetGARDERIOLogoY));
			StartCoroutine(TransitionMethod(TitleScreenMove, SetCircleY));

			yield return StartCoroutine(TransitionMethod(TitleScreenMove, SetTopY));
			// Input and camera layers go back to the menu only after the move, reversing the title
			// screen setup in CheckAssetBundleLoaded.
			Bootstraper.Instance.InControlAdaptor.UnlockMenuInput();
			MainMenuCam.cullingMask |= 1 << LayerMask.NameToLayer("Menu");
			MainMenuCam.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));
			ActivateMenu();
		}

		private void ActivateMenu() {
			// The main menu is made the active scene first; the scene recorded in LoadReferences
			// is then unloaded asynchronously.
			SceneManager.SetActiveScene(SceneManager.GetSceneByName(AbstractOrder.MainMenuScene_scenename));
			SceneManager.UnloadSceneAsync(_currentScene);
		}


		#endregion

		/// <summary>
		/// Hides the title screen and records the active scene, which ActivateMenu later unloads.
		/// </summary>
		protected override void LoadReferences() {
			ShowTitleScreen(false);
			this._currentScene = SceneManager.GetActiveScene();
		}

        #region Setters

        /// <summary>
        /// Toggles every title screen object together; callers then switch single prompts as
        /// needed.
        /// </summary>
        protected void ShowTitleScreen(bool show) {
			Top.gameObject.SetActive(show);
			Circle.gameObject.SetActive(show); 
			Loading.gameObject.SetActive(show); 
			LoadingText.gameObject.SetActive(show); 
			PressKeyBoard.gameObject.SetActive(show); 
			KeyboardContollerRecommend.SetActive(show);
			PressKeyControllers.gameObject.SetActive(show); 
			DERULogo.gameObject.SetActive(show); 
			GARDERIOLogo.gameObject.SetActive(show); 
			CopyRight.gameObject.SetActive(show); 
		}

		/// <summary>
		/// Each alpha setter keeps the colour's red, green and blue and replaces only alpha; the Y
		/// setters likewise keep x and z of the local position.
		/// </summary>
		private void SetLogoAlpha(float newValue) {
			CurrentLogo.color = new Color(CurrentLogo.color.r, CurrentLogo.color.g, CurrentLogo.color.b, newValue);
		}

		private void SetDERULogoAlpha(float newValue) {
			Image image = DERULogo.GetComponent<Image>();
			image.color = new Color(image.color.r, image.color.g, image.color.b, newValue);  
		}
		private void SetGARDERIOLogoAlpha(float newValue) {
			Image image = GARDERIOLogo.GetComponent<Image>();
			image.color = new Color(image.color.r, image.color.g, image.color.b, newValue);
		}
		private void SetCircleAlpha(float newValue) {
			Image image = Circle.GetComponent<Image>();
			image.color = new Color(image.color.r, image.color.g, image.color.b, newValue); 
		}
		private void SetTopY(float newValue) {
			Vector3 v = Top.GetComponent<RectTransform>().localPosition;
			Top.GetComponent<RectTransform>().localPosition = new Vector3(v.x, newValue, v.z);
		}
		private void SetDERULogoY(float newValue) {
			Vector3 v = DERULogo.GetComponent<RectTransform>().localPosition;
			DERULogo.GetComponent<RectTransform>().localPosition = new Vector3(v.x, newValue, v.z);
		}
		private void SetPressControllerAlpha(float newValue) {
			TextMeshProUGUI textMesh = PressKeyControllers.GetComponent<TextMeshProUGUI>();
			textMesh.color = SchlichtStatics.GetColorAlpha(textMesh.color, newValue);
		}
		private void SetPressKeyboardAlpha(float newValue) {
			TextMeshProUGUI textMesh = PressKeyBoard.GetComponent<TextMeshProUGUI>();
			textMesh.color = SchlichtStatics.GetColorAlpha(textMesh.color, newValue);
		}
		private void SetGARDERIOLogoY(float newValue) {
			Vector3 v = GARDERIOLogo.GetComponent<RectTransform>().localPosition;
			GARDERIOLogo.GetComponent<RectTransform>().localPosition = new Vector3(v.x, newValue, v.z);
		}
		private void SetCircleY(float newValue) {
			Vector3 v = Circle.GetComponent<RectTransform>().localPosition;
			Circle.GetComponent<RectTransform>().localPosition = new Vector3(v.x, newValue, v.z);
		}
        #endregion
    }
}

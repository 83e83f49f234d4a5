/*
 * Drives a bug-report panel. Enabling it shows the menu's BugReportUI object, clears the fields,
 * focuses the description input and renders a new screenshot from a dedicated camera, which is
 * shown as a sprite. SaveBug writes the description, that screenshot and, where one is found, the
 * player log into a per-report folder under "Bugs" named by the current tick count. It then zips
 * those files next to that folder and reports the outcome in the feedback text. Start localizes
 * the labels and caches the event system and feedback colour that MoveToNextinputField and
 * ShowSuccess rely on, and disabling clears the fields and hides the panel object again.
 */
using SelsaRio.Schlicht.Localization;
using SelsaRio.Schlicht.Menu;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Button = UnityEngine.UI.Button;
using Debug = UnityEngine.Debug;
using Transition = UnityEngine.UI.Selectable.Transition;

namespace SelsaRio.Schlicht.Testing
{
    /// <summary>
    /// Manages the logic for the bug reporting UI
    /// </summary>
    public class BugReport : MonoBehaviour
    {
        /// <summary>
        /// Each key below is passed to LocalizationManager.GetText: the description, placeholder
        /// and screenshot keys in Start, and the feedback, send, zip and error keys in SaveBug.
        /// </summary>
        [Header("Use Plaintext, Keys aren't change to text yet")]
        public string TextKeyBugDesc;
        public string TextKeyBugDescPlaceholder;
        public string TextKeyBugScreenshot;
        public string TextKeyBugFeedback;
        public string TextKeyBugFeedbackSend;
        public string TextKeyBugFeedbackSendZip;
        public string TextKeyBugFeedbackError;

        /// <summary>
        /// These references are used without null checks in OnEnable, OnDisable, Start and SaveBug.
        /// </summary>
        [Header("Make sure these fields are linked")]
        public Text LabelBugDesc;
        public TMP_InputField BugDescUI;
        
        public Text BugFeedbackUI;
        public Text LabelScreenshot;
        public Image ScreenshotUI;

        public Camera BugCamera;
        public RenderTexture ButRenderTexture;
        private Sprite ScreenshotSprite;
        private Texture2D currentScreenshot;       
        private EventSystem system;
        /// <summary>
        /// Captured in Start, before ShowError can turn the text red, so that ShowSuccess can
        /// restore the original colour.
        /// </summary>
        private Color NormalFeedbackColor;

        /// <summary>
        /// reset the images and input fields
        /// </summary>
        public void OnDisable()
        {
            BugDescUI.text = string.Empty;
            BugFeedbackUI.text = string.Empty;
            ScreenshotUI.sprite = null;
            // The root transform must carry a MainMenu component, so that the panel object is
            // hidden whenever this component is disabled.
            transform.root.GetComponent<MainMenu>().BugReportUI.gameObject.SetActive(false);
        }

        /// <summary>
        /// activate the gameobjects
        /// </summary>
        public void OnEnable()
        {
            // Mirrors OnDisable, keeping the panel object's active state in step with this
            // component.
            transform.root.GetComponent<MainMenu>().BugReportUI.gameObject.SetActive(true);

            BugDescUI.text = string.Empty;
            BugFeedbackUI.text = string.Empty;
            // The feedback text stays hidden until ShowError or ShowSuccess activates it.
            BugFeedbackUI.gameObject.SetActive(false);

            //select inputfield right away
            BugDescUI.Select();

            // Runs on every enable, so each opening of the panel captures a new image; SaveBug
            // later saves whatever sprite this leaves in ScreenshotUI.
            TakeBugScreenshot();
        }

        /// <summary>
        /// saves a bug report
        /// copies the logfile with the bug report 
        /// tries to create a zip, that should make it easy to send the bug report to the developer
        /// </summary>
        public void SaveBug()
        {
            // An empty description only shows the error and writes no files; a description of only
            // spaces still passes.
            if(string.IsNullOrEmpty(BugDescUI.text))
            {
                ShowError(Bootstraper.Instance.LocalizationManager.GetText(TextKeyBugFeedbackError));
                return;
            }

            //get name and create folder in bugs folder
            string filename = DateTime.Now.Ticks.ToString();
            // The tick-count string is both the subfolder name and the prefix of every file
            // written below, so all files of one report share it.
            string bugFolder = SchlichtStatics.GetExistingDirectory("Bugs");
            string bugFolderOfThisBug = SchlichtStatics.GetExistingDirectory("Bugs" + Path.DirectorySeparatorChar + filename);           

            //Description
            string descriptionPath = bugFolderOfThisBug + Path.DirectorySeparatorChar + filename + "_BugDescription.txt";
            SchlichtStatics.SaveTextToFile(descriptionPath, BugDescUI.text);

            //Screenshot
            string screenshotFilePath = bugFolderOfThisBug + Path.DirectorySeparatorChar + filename + "_Screenshot.png";
            // Writes the texture behind the displayed sprite, which is the currentScreenshot from
            // the last TakeBugScreenshot call.
            SchlichtStatics.SaveTextureToDisk(screenshotFilePath, ScreenshotUI.sprite.texture);

            //copy logfile and get path if filecopy was successfull
            List<string> files = new List<string>();
            // Returns an empty string on platforms other than Windows and macOS, or when no log
            // exists; the zip then holds only the description and the screenshot.
            string pathLogFileFolder = CopyLogFile(bugFolderOfThisBug);           
            // if file exists, zip it
            if (!string.IsNullOrEmpty(pathLogFileFolder))
            {
                files.Add(pathLogFileFolder);
            }
            files.Add(descriptionPath);
            files.Add(screenshotFilePath);
            // The zip sits in the Bugs folder beside the report's subfolder and uses the same tick
            // name; both outcomes show the folder path, and only the closing localized sentence
            // differs.
            if (ZipFolder(bugFolder + Path.DirectorySeparatorChar + filename + ".zip", files))
            {
                ShowSuccess(Bootstraper.Instance.LocalizationManager.GetText(TextKeyBugFeedback) + ": '" + bugFolderOfThisBug + "'.\n" + Bootstraper.Instance.LocalizationManager.GetText(TextKeyBugFeedbackSendZip));
            }
            else
            {
                ShowSuccess(Bootstraper.Instance.LocalizationManager.GetText(TextKeyBugFeedback) + ": '" + bugFolderOfThisBug + "'.\n" + Bootstraper.Instance.LocalizationManager.GetText(TextKeyBugFeedbackSend));
            }
        }

        /// <summary>
        /// takes the screenshot from the camera
        /// </summary>
        public void TakeBugScreenshot()
        {
            // Sized from ButRenderTexture but read from BugCamera.targetTexture, so the two must
            // be the same texture or at least the same size. The earlier screenshot is destroyed.
            if (currentScreenshot)
                Destroy(currentScreenshot);
            currentScreenshot = new Texture2D(ButRenderTexture.width, ButRenderTexture.height);
            // ReadPixels reads from RenderTexture.active, so the camera's target has to be active
            // during Render and ReadPixels; the previous active texture is restored afterwards.
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture.active = BugCamera.targetTexture;
            BugCamera.Render();
            currentScreenshot.ReadPixels(new Rect(0, 0, currentScreenshot.width, currentScreenshot.height), 0, 0);
            // Apply uploads the pixels that were read, so that the sprite built from this texture
            // shows them.
            currentScreenshot.Apply();
            RenderTexture.active = currentRT;
            UpdateScreenshot(currentScreenshot);
        }

        /// <summary>
        /// creates a sprite for the texture 
        /// </summary>
        /// <param name="screenshot"></param>
        public void UpdateScreenshot(Texture2D screenshot)
        {
            // Pivot (0,0) places the sprite's origin at its bottom-left corner. The earlier sprite
            // is destroyed.
            if (ScreenshotSprite)
                Destroy(ScreenshotSprite);
            ScreenshotSprite = Sprite.Create(screenshot, new Rect(0f, 0f, screenshot.width, screenshot.height), new Vector2(0f, 0f));
            ScreenshotUI.sprite = ScreenshotSprite;
        }

        // Use this for initialization
        void Start()
        {
            // Cached once; MoveToNextinputField reads and sets the selection through this
            // instance.
            system = EventSystem.current;
            NormalFeedbackColor = BugFeedbackUI.color;
            Localization.Localization localization = Bootstraper.Instance.LocalizationManager;
            LabelBugDesc.text = localization.GetText(TextKeyBugDesc);
            // The child path must match the TMP input field's hierarchy; otherwise Find returns
            // null and this line throws.
            BugDescUI.transform.Find("Text Area/Placeholder").GetComponent<TextMeshProUGUI>().text = localization.GetText(TextKeyBugDescPlaceholder);
            LabelScreenshot.text = localization.GetText(TextKeyBugScreenshot);
            BugFeedbackUI.text = string.Empty;
        }

        /// <summary>
        /// moves along the inputfields when navigating with the controller
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="keyboardControls"></param>
        /// <param name="playerNr"></param>
        public void MoveToNextinputField(Vector2 axis, bool keyboardControls, int playerNr = 0)
        {
            // Only axis.y is read: any negative value moves down and any positive value moves up,
            // so y = -1 selects the element below and y = 0.5 the one above.
            if (axis.y != 0)
            {
                // Requires an object to be selected already; OnEnable ensures this by selecting
                // the description input.
                Selectable current = system.currentSelectedGameObject.GetComponent<Selectable>();
                Selectable selectable = current.FindSelectableOnDown();

                if (axis.y > 0)
                    selectable = current.FindSelectableOnUp();

                if (selectable != null)
                {
                    TMP_InputField inputfield = selectable.GetComponent<TMP_InputField>();

                    if (inputfield != null)
                    {
                        // A synthetic pointer click activates the input field for typing, not just
                        // highlighting it.
                        inputfield.OnPointerClick(new PointerEventData(system));
                    }

                    Button button = selectable.GetComponent<Button>();
                    if (button != null)
                    {
                        // Buttons are only selected, not clicked, so they still need a submit to
                        // act.
                        system.SetSelectedGameObject(button.gameObject, new BaseEventData(system));
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from ZipUtil is logged and turned into false, which makes SaveBug show the
        /// message without the zip hint.
        /// </summary>
        private bool ZipFolder(string zipFileName, List<string> files)
        {
            try
            {
                ZipUtil.Zip(zipFileName, files.ToArray());
            }
            catch(Exception e)
            {
                Debug.LogError(this + " error on ZipFolder: " + e);
                return false;
            }
            
            Debug.Log("Saved Zipfile @" + zipFileName);

            return true;
        }

        private void ShowError(string text)
        {
            BugFeedbackUI.text = text;
            BugFeedbackUI.gameObject.SetActive(true);
            BugFeedbackUI.color = Color.red;
        }

        private void ShowSuccess(string text)
        {
            BugFeedbackUI.text = text;
            BugFeedbackUI.gameObject.SetActive(true);
            BugFeedbackUI.color = NormalFeedbackColor;
        }

        /// <summary>
        /// On Windows the log is looked for in the parent of the Bugs folder under "&lt;process
        /// name&gt;_Data/output_log.txt", e.g. "Game_Data" for a process named "Game"; on macOS it
        /// is looked for at HOME/Library/Logs/Unity/Player.log.
        /// </summary>
        private string CopyLogFile(string bugFolder)
        {
            string pathFileCopy = string.Empty;
            string fileToCopy = string.Empty;

            string bugsPath = SchlichtStatics.GetExistingDirectory("Bugs");

            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                pathFileCopy = bugFolder + Path.DirectorySeparatorChar + "output_log.txt";
                string rootPath = Directory.GetParent(bugsPath).FullName;
                string gameName = Process.GetCurrentProcess().ProcessName;
                string outputFolder = rootPath + Path.DirectorySeparatorChar + gameName + "_Data";
                fileToCopy = outputFolder + Path.DirectorySeparatorChar + "output_log.txt";
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                pathFileCopy = bugFolder + Path.DirectorySeparatorChar + "Player.log";
                fileToCopy = Environment.GetEnvironmentVariable("HOME") + Path.DirectorySeparatorChar + "Library" + Path.DirectorySeparatorChar + "Logs" + Path.DirectorySeparatorChar + "Unity" +
                         Path.DirectorySeparatorChar + "Player.log";
            }
            //if the logfile exists, copy it to the given path and return the path
            if (!string.IsNullOrEmpty(fileToCopy) && File.Exists(fileToCopy))
            {
                // File.Copy without the overwrite flag throws if the target exists; the target
                // lives in the new tick-named folder created for this report.
                File.Copy(fileToCopy, pathFileCopy);
                return pathFileCopy;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}

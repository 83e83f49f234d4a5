/*
 * Runs a survey one question at a time: Start shows the first question, each SendAnswer records
 * "question;answer" and moves on, and ShowQuestion both sets the text and hides the object once
 * the index passes the end of the list. The answers leave memory only at that point, written one
 * per line to a file in the Bugs folder whose name joins the level's scene name and the current
 * tick count. Awake publishes the component as the static instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Level;
using UnityEngine;
using UnityEngine.UI;

namespace SelsaRio.Schlicht.Testing
{
    /// <summary>
    /// The feedback survey of testing builds: shows the level's questions one by one, records the
    /// answer the FeedbackButtons send for each, hides when all are answered and writes the answers
    /// with the level's name into the Bugs folder.
    /// </summary>
    public class FeedbackCanvas : MonoBehaviour
    {
        /// <summary>
        /// Holds the canvas that woke last.
        /// </summary>
        public static FeedbackCanvas instance;

        public Text QuestionText;
        public Sprite UnselectedRating;
        public Sprite SelectedRating;

        [HideInInspector]
        public List<FeedbackQuestions> Questions;
        [HideInInspector]
        public InControlAdaptor InControlAdaptor;
        [HideInInspector]
        public LevelControl LevelControl;

        public bool SurveyVisible { get; private set; }

        private int _currentQuestion;
        private readonly List<string> _answers = new List<string>();

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            _currentQuestion = 0;
            ShowQuestion();
        }

        public void SendAnswer(string answer)
        {
            // Answers sent after the survey has closed are ignored, so the index never runs past
            // the list.
            if (!SurveyVisible)
                return;
            // A question "Speed" answered with "4" is stored as "Speed;4".
            _answers.Add(Questions[_currentQuestion].Question + ";" + answer);
            _currentQuestion++;
            ShowQuestion();
        }

        private void ShowQuestion()
        {
            // With no question list the survey hides at once and nothing is saved.
            SurveyVisible = Questions != null && _currentQuestion < Questions.Count;
            gameObject.SetActive(SurveyVisible);
            if (SurveyVisible && QuestionText)
                QuestionText.text = Questions[_currentQuestion].Question;
            else if (!SurveyVisible && _answers.Count > 0)
                SaveAnswers();
        }

        private void SaveAnswers()
        {
            // Without a LevelControl the name part is empty, giving "Feedback__" followed by the
            // ticks.
            string levelName = LevelControl ? LevelControl.gameObject.scene.name : string.Empty;
            string file = SchlichtStatics.GetExistingDirectory("Bugs") + Path.DirectorySeparatorChar
                          + "Feedback_" + levelName + "_" + DateTime.Now.Ticks + ".txt";
            File.WriteAllLines(file, _answers);
            Debug.Log("Saved feedback @" + file);
        }
    }
}

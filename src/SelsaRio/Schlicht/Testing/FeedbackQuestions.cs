using System;

namespace SelsaRio.Schlicht.Testing
{
    /// <summary>
    /// One question of a level's feedback survey, answered with a rating button's label.
    /// </summary>
    [Serializable]
    public class FeedbackQuestions
    {
        public string Question;
    }
}

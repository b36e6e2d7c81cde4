using System;

namespace RainClassroom.Problem
{
    /// <summary>
    /// A problem on a slide, as the server reports it; times are UTC.
    /// </summary>
    public class RainProblem
    {
        public int? ProblemID { get; set; }
        /// <summary>MultipleChoice, MultipleChoiceMA, Polling, AnonymousPolling, FillBlank or ShortAnswer.</summary>
        public string Type { get; set; }
        public bool IsSend { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>The submit box on the slide, in slide points.</summary>
        public Rain.Data.Lesson.Shape Submit { get; set; }
        public Rain.Problem.ColCResManager RM { get; set; }
        public SubjQuesManager SQM { get; set; }

        /// <summary>Whether the answers are counted per option or text (every type but ShortAnswer).</summary>
        public bool HasCountableAnswers
        {
            get { return Type == "MultipleChoice" || Type == "MultipleChoiceMA" || Type == "Polling" || Type == "AnonymousPolling" || Type == "FillBlank"; }
        }
    }
}

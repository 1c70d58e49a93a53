// Stand-in for the workstation's activity base (NovelGeneralActivity): the host's step runner
// and its input pipes, as far as the plug-in and the host stand-in use them.
using System.Collections.Generic;
using NovelProtocolInterface;

namespace NovelGeneralActivity
{
    public class ActivityProcessingStep
    {
        public ActivityProcessingStep(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// What flows through an input pipe; DataBody is the acquisition (a NovelInstance).
    /// </summary>
    public class NovelDataSource
    {
        public object DataBody { get; set; }
    }

    public class NovelActivityInputer
    {
        public NovelDataSource DataSource { get; set; }
    }

    public class NovelGeneralActivity : INovelActivity
    {
        protected List<ActivityProcessingStep> _activityProcessingStep = new List<ActivityProcessingStep>();
        protected int _currentProcessingStepIndex = 0;
        protected INovelActivityDisplayWidget _ActivityDisplayWidget = null;

        public virtual string ActivityName { get => "NovelGeneralActivity"; }
        public INovelActivityDisplayWidget ActivityDisplayWidget { get => _ActivityDisplayWidget; }
        public List<NovelActivityInputer> Inputers { get; } = new List<NovelActivityInputer>();

        /// <summary>
        /// Returns 0 when the activity is ready to run.
        /// </summary>
        public virtual int Init()
        {
            return 0;
        }

        public virtual void Uninit()
        {
        }

        /// <summary>
        /// Runs the steps from nStepIndex to the last, one DataProcessingStep call each; a
        /// non-zero result stops the run.
        /// </summary>
        public void RestartStep(int nStepIndex)
        {
            _currentProcessingStepIndex = nStepIndex;
            while (_currentProcessingStepIndex < _activityProcessingStep.Count)
            {
                if (DataProcessingStep() != 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// A derived step does its work, then calls this to move on to the next step.
        /// </summary>
        protected virtual int DataProcessingStep()
        {
            _currentProcessingStepIndex++;
            return 0;
        }

        public virtual int OnCustomPanelCommand(string strCommandID, object value)
        {
            return 0;
        }
    }
}

using System;

namespace taldario.Tools
{
    /// <summary>
    /// Progress or message of a long running job. CurrentStep zero or more is step CurrentStep of
    /// MaxSteps; a negative CurrentStep is a message (-1 means cancelled).
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(int currentStep, int maxSteps, string description)
        {
            CurrentStep = currentStep;
            MaxSteps = maxSteps;
            Description = description;
        }

        public int CurrentStep { get; private set; }

        public int MaxSteps { get; private set; }

        public string Description { get; private set; }
    }
}

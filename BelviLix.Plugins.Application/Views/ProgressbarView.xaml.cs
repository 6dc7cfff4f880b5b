/*
 * Progress window that runs a supplied work function once its content has rendered, passing itself
 * so the work can report progress through UpdateStatus. The bar spans 0 to the step count and the
 * label shows "current/total", for example "3/10". The function's bool result is ignored, and
 * nothing here closes the window.
 */
using System;
using System.Windows.Threading;
using Win = System.Windows;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Interaction logic for ProgressbarView.xaml
    /// </summary>
    public partial class ProgressbarView : Win::Window
    {
        private Func<ProgressbarView, bool> runProcess;
        private int currentStep;
        private int numberOfSteps;
        private delegate void ProgressBarDelegate();

        public ProgressbarView(string title, string operationDescription, int numberOfSteps, Func<ProgressbarView, bool> runProcess)
        {
            InitializeComponent();

            this.Title = title;
            OperationDesc.Content = operationDescription;
            this.runProcess = runProcess;

            // init progress bar
            ProgBar.Minimum = 0;            
            currentStep = 0;            
            ProgBar.Maximum = numberOfSteps;
            this.numberOfSteps = numberOfSteps;
            
            StatusText.Content = string.Format("{0}/{1}", currentStep, this.numberOfSteps);
        }

        /// <summary>
        /// Update progress indicator.
        /// </summary>
        /// <param name="stepNumber"></param>
        public void UpdateStatus(int stepNumber)
        {
            currentStep = stepNumber;

            // Update UI components in UI thread.
            this.Dispatcher.Invoke(new ProgressBarDelegate(DoEvents), DispatcherPriority.Background);
        }

        public void DoEvents()
        {
            ProgBar.Value = currentStep;

            StatusText.Content = string.Format("{0}/{1}", currentStep, numberOfSteps);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered runs on the UI thread after the first render, so the window is
            // visible before the work starts.
            runProcess(this);
        }
    }
}

/*
 * Drives the conversion screen over the shared FilesController. StartConvert resets the flags and
 * starts the run into a folder chosen by mode, and the bound properties tell the view which panel
 * to show. A stop request comes from the Stop command or from AppVM's closing event. It pauses the
 * run, unless the user had already paused it, and shows a question. ContinueConvert resumes only a
 * pause that the question caused, while ExitFromConvert stops the run and leaves. The end event of
 * FilesController shows the success panel, from which the user opens the results or goes back to
 * the list.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Sytemex.Converter.UI.Model;
using Sytemex.Converter.UI.Utils;

namespace Sytemex.Converter.UI.ViewModel
{
    /// <summary>
    /// The conversion screen: starts the run, pauses and continues it, asks before stopping
    /// (also when the window is closed meanwhile) and offers the results at the end.
    /// </summary>
    public class ConvertFormVM : ViewModelBase
    {
        private bool _isPaused;
        /// <summary>
        /// True only when AskStop itself paused the run, so answering the question does not resume
        /// a run the user had paused by hand.
        /// </summary>
        private bool _isPausedForQuestion;
        private bool _isStopQuestionShown;
        private bool _isSuccessShown;
        /// <summary>
        /// Set by the window closing; it makes ExitFromConvert end the program instead of returning
        /// to the list.
        /// </summary>
        private bool _isClosingRequested;

        public ConvertFormVM()
        {
            FilesController.Instance.EndConverted += FilesController_EndConverted;
            AppVM.Instance.OnClosing += AppVM_OnClosing;
        }

        public ObservableCollection<FileForConvert> Files
        {
            get { return FilesController.Instance.FileForConvertCollection; }
        }

        public ICommand StopCommand
        {
            get { return Commands.GetOrCreateCommand(() => StopCommand, AskStop); }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                // A repeated value is ignored, so ConvertPause or ConvertContinue is not sent
                // twice.
                if (_isPaused == value)
                    return;
                _isPaused = value;
                if (value)
                    FilesController.Instance.ConvertPause();
                else
                    FilesController.Instance.ConvertContinue();
                OnPropertyChanged("IsPaused");
            }
        }

        public bool IsStopQuestionShown
        {
            get { return _isStopQuestionShown; }
            private set { _isStopQuestionShown = value; OnPropertyChanged("IsStopQuestionShown"); }
        }

        public bool IsSuccessShown
        {
            get { return _isSuccessShown; }
            private set { _isSuccessShown = value; OnPropertyChanged("IsSuccessShown"); }
        }

        /// <summary>
        /// Results go to the user's Music folder in audio mode, to Videos otherwise.
        /// </summary>
        internal static string GetOutputDirectory()
        {
            string folder = Environment.GetFolderPath(Config.IsAudio ? Environment.SpecialFolder.MyMusic : Environment.SpecialFolder.MyVideos);
            // An empty path, returned when the special folder is not available, falls back to
            // Documents.
            if (String.IsNullOrEmpty(folder))
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal void StartConvert()
        {
            // The fields are set directly rather than through IsPaused, so ConvertContinue is not
            // sent to a run that has not started; the change is then announced by hand.
            _isPaused = false;
            _isPausedForQuestion = false;
            _isClosingRequested = false;
            OnPropertyChanged("IsPaused");
            IsStopQuestionShown = false;
            IsSuccessShown = false;
            // A failure to get the folder or to start is only logged, and the screen stays as it
            // is.
            try
            {
                VideoRenderer.Instance.OutputDirectory = GetOutputDirectory();
                Logger.Instance.WriteInfo("ConvertFormVM.StartConvert()", "Output folder: " + VideoRenderer.Instance.OutputDirectory);
                FilesController.Instance.StartConvert();
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteError("ConvertFormVM.StartConvert()", "Error while starting conversion", ex);
            }
        }

        /// <summary>
        /// The run waits paused while the question is shown.
        /// </summary>
        private void AskStop()
        {
            // A second request while the question is open, for example closing the window during
            // it, adds nothing more.
            if (IsStopQuestionShown)
                return;
            // Example: the user paused by hand, so _isPaused is true, this flag becomes false, and
            // the run stays paused after Continue. Otherwise AskStop pauses the run here and
            // Continue resumes it.
            _isPausedForQuestion = !_isPaused;
            if (_isPausedForQuestion)
                FilesController.Instance.ConvertPause();
            IsStopQuestionShown = true;
        }

        public void ContinueConvert()
        {
            IsStopQuestionShown = false;
            // Answering Continue also cancels a pending close, so a later stop returns to the
            // list.
            _isClosingRequested = false;
            if (_isPausedForQuestion)
                FilesController.Instance.ConvertContinue();
            _isPausedForQuestion = false;
        }

        /// <summary>
        /// Stops the run and goes back to the list, or closes the program when closing asked.
        /// </summary>
        public void ExitFromConvert()
        {
            IsStopQuestionShown = false;
            _isPausedForQuestion = false;
            // Reset through the field rather than the setter, so no ConvertContinue is sent just
            // before ConvertStop.
            _isPaused = false;
            OnPropertyChanged("IsPaused");
            FilesController.Instance.ConvertStop();
            if (_isClosingRequested)
                AppVM.Instance.Exit();
            else
                AppVM.Instance.ShowFileListToConvert();
        }

        public void SuccessfullClick()
        {
            FilesController.Instance.OpenResultFolder();
        }

        public void BackToListClick()
        {
            IsSuccessShown = false;
            FilesController.Instance.ResetConvert();
            AppVM.Instance.ShowFileListToConvert();
        }

        private void FilesController_EndConverted(object sender, EventArgs e)
        {
            // Hides a question that is still open when the run ends on its own.
            IsStopQuestionShown = false;
            IsSuccessShown = true;
        }

        private void AppVM_OnClosing(object sender, EventArgs e)
        {
            // Set even when the question is already shown, so that open question now ends by
            // closing the program.
            _isClosingRequested = true;
            AskStop();
        }
    }
}

using System;
using System.Collections.Generic;

namespace JaldaFen.ProceedureDialog
{
    #region IProceedureComponent

    /// <summary>
    /// A page of the wizard: the dialog shows its texts in the step list and the header, and
    /// asks it whether Next may go on.
    /// </summary>
    public interface IProceedureComponent
    {
        /// <summary>
        /// Step title, shown as the step label and as the header title.
        /// </summary>
        string KeyText { get; }

        /// <summary>
        /// One-line description shown in the header.
        /// </summary>
        string SummaryText { get; }

        /// <summary>
        /// Checks and stores the page's input when Next is pressed; false keeps the user on the
        /// page.
        /// </summary>
        bool NextButtonClicked_Handler();

        /// <summary>
        /// The page enables or disables Next itself, from its current input.
        /// </summary>
        void CheckIfReadyForContinue();
    }

    #endregion

    #region IProceedureInitializableComponent

    /// <summary>
    /// A page that is set up each time Next reaches it (and the introduction, at dialog start).
    /// </summary>
    public interface IProceedureInitializableComponent : IProceedureComponent
    {
        /// <summary>
        /// (Re)initialises the page when it is shown.
        /// </summary>
        void Component_Initialize();
    }

    #endregion

    #region IConfigurationComponent

    /// <summary>
    /// A configuration page: it names the page that follows it and takes its values from the
    /// dialog's CurrentInfo after a settings file is loaded.
    /// </summary>
    public interface IConfigurationComponent : IProceedureComponent
    {
        /// <summary>
        /// Type of the next page, typeof(DefaultConfirmation) for the confirmation page, or null.
        /// </summary>
        Type GetNextPageType();

        /// <summary>
        /// Called by the page walk after loading a settings file; false stops the walk on this
        /// page.
        /// </summary>
        bool CheckIfLoadedCorrectly();

        /// <summary>
        /// Called after CurrentInfo has been replaced (at dialog start and after a load).
        /// </summary>
        void Component_SaveLoadedSettings();
    }

    #endregion

    #region IConfirmationComponent

    /// <summary>
    /// The confirmation page, which shows the chosen settings before the run.
    /// </summary>
    public interface IConfirmationComponent : IProceedureInitializableComponent
    {
        /// <summary>
        /// Rebuilds the summary text from CurrentInfo.
        /// </summary>
        void UpdateConfirmationText();
    }

    #endregion

    #region IProceedureProcessComponent

    /// <summary>
    /// The progress page: starts and cancels the run and reports its end through the delegate
    /// lists.
    /// </summary>
    public interface IProceedureProcessComponent : IProceedureComponent
    {
        /// <summary>
        /// Called when the run has finished.
        /// </summary>
        List<ProceedureCompleteDelegate> ProceedureCompleteDelegates { get; }

        /// <summary>
        /// Called with the result text and the errors of the run.
        /// </summary>
        List<ProceedureResultDelegate> ProceedureResultDelegates { get; }

        /// <summary>
        /// Starts the run.
        /// </summary>
        void startProceedure();

        /// <summary>
        /// Cancels the run; false if it could not be cancelled.
        /// </summary>
        bool cancelProceedure();
    }

    #endregion

    #region IProceedureResultComponent

    /// <summary>
    /// The results page.
    /// </summary>
    public interface IProceedureResultComponent : IProceedureInitializableComponent
    {
        /// <summary>
        /// Fills the page with the outcome text and the errors of the run.
        /// </summary>
        void ResultTextChange(string Text, List<ShareErrorsResult> ShareErrors);
    }

    #endregion
}

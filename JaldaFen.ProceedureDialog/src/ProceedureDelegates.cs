using System.Collections.Generic;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Called by the progress page when the run has finished.
    /// </summary>
    public delegate void ProceedureCompleteDelegate();

    /// <summary>
    /// Called by the progress page with the result text and the errors of the run.
    /// </summary>
    public delegate void ProceedureResultDelegate(string Text, List<ShareErrorsResult> ShareErrors);

    /// <summary>
    /// Handler of ProceedureDialog.CurrentControlChanged, raised when the shown page changes.
    /// </summary>
    public delegate void CurrentControlChangedHandler();

    /// <summary>
    /// A result callback with the result text and the errors.
    /// </summary>
    public delegate void ResultDelegate(string Text, List<ShareErrorsResult> ShareErrors);
}

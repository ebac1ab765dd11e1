/*
 * Runs one transfer job on a worker thread and shows its progress on a WPF page: a file import or
 * export, or a list-to-list or library-to-library copy. startProceedure logs the inputs and starts
 * updateProgressLoop on a new thread. That loop reads the job settings from the ProceedureDialog
 * singleton's CurrentInfo and first checks server access when the source is a discussion board. It
 * then initializes one processing singleton with this page and its Dispatcher and runs its
 * operation synchronously. The processing code reports back through the lock-guarded counters and
 * the status-line properties, and every control update goes through the Dispatcher. On failure or
 * cancellation the catch block chooses a message and passes it, with ShareErrors, to
 * updateFinished, which notifies the registered delegates.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace JaldaFen.ProceedureDialog
{
    public partial class DefaultProgress : System.Windows.Controls.UserControl, IProceedureProcessComponent
    {
        /// <summary>
        /// Sets up an empty FlowDocument for the link box, to which a log-file hyperlink is
        /// appended after a failed run.
        /// </summary>
        public DefaultProgress()
        {
            this.InitializeComponent();

            FlowDocument mcFlowDoc = new FlowDocument();
            // Fixes the document's page width at 200 device-independent units, so the link text
            // wraps within that width instead of the box's.
            mcFlowDoc.PageWidth = 200;
            // Use it as an Document for our RichTextBox
            ProgressLogLinkTextBox.Document = mcFlowDoc;
        }

        /// <summary>
        /// Each counter has its own lock object, and each get or set takes that lock on its own. A
        /// caller that reads a value and then writes it back holds no lock between the two steps.
        /// </summary>
        private  object PassedFilesCount_locker = new object();
        private int passedFilesCount = 0;

        /// <summary>
        /// These counters and their locks are static, so every DefaultProgress instance shares
        /// them. They keep their values from one run to the next unless the processing code resets
        /// them.
        /// </summary>
        private static object _TotalItems = new object();
        private static int totalItems = 0;

        private static object _SuccessItems = new object();
        private static int successItems = 0;

        private static object _WithoutAttachItems = new object();
        private static int withoutAttachItems = 0;


        public int PassedFilesCount
        {
            get
            {
                lock (PassedFilesCount_locker)
                {
                   return passedFilesCount;
                }

            }
            set
            {
                lock (PassedFilesCount_locker)
                {
                    passedFilesCount = value;
                }
            }
        }

        public static int TotalItems
        {
            get
            {
                lock (_TotalItems)
                {
                    return totalItems;
                }
            }
            set
            {
                lock (_TotalItems)
                {
                    totalItems = value;
                }
            }
        }


        public static int SuccessItems
        {
            get
            {
                lock (_SuccessItems)
                {
                    return successItems;
                }
            }
            set
            {
                lock (_SuccessItems)
                {
                    successItems = value;
                }
            }
        }


        public static int WithoutAttachItems
        {
            get
            {
                lock (_WithoutAttachItems)
                {
                    return withoutAttachItems;
                }
            }
            set
            {
                lock (_WithoutAttachItems)
                {
                    withoutAttachItems = value;
                }
            }
        }


        /// <summary>
        /// Starts at -1 rather than 0, and keeps that value until code stores an elapsed time; the
        /// catch block below stores one.
        /// </summary>
        private static object _TotalExpendedSeconds = new object();
        private static double totalExpendedSeconds = -1;


        public static double TotalExpendedSeconds
        {
            get
            {
                lock (_TotalExpendedSeconds)
                {
                    return totalExpendedSeconds;
                }
            }
            set
            {
                lock (_TotalExpendedSeconds)
                {
                    totalExpendedSeconds = value;
                }
            }
        }


        private static object _StartTime = new object();
        /// <summary>
        /// Set when the type is first initialized. The catch block subtracts it from the current
        /// time, so unless StartTime is set when a run begins, the elapsed time counts from that
        /// first initialization.
        /// </summary>
        private static DateTime startTime = DateTime.Now;


        public static DateTime StartTime
        {
            get
            {
                lock (_StartTime)
                {
                    return startTime;
                }
            }
            set
            {
                lock (_StartTime)
                {
                    startTime = value;
                }
            }
        }


       

        private object FilesCount_locker = new object();
        private int filesCount = 0;

        public int FilesCount
        {
            get
            {
                lock (FilesCount_locker)
                {
                    return filesCount;
                }

            }
            set
            {
                lock (FilesCount_locker)
                {
                    filesCount = value;
                }



            }
        }

        /// <summary>
        /// Counter holds the progress bar's value. The worker sets it and then invokes
        /// updateProgress on the Dispatcher to copy it into progressBar; 100 fills the bar.
        /// </summary>
        private object Counter_locker = new object();
        private int counter = 0;

        /// <summary>
        /// Holds the worker thread from the latest startProceedure call; cancelProceedure aborts
        /// this thread.
        /// </summary>
        private Thread t;
        /// <summary>
        /// Set to true by updateFinished once the results have been handed on.
        /// </summary>
        private bool IsProcessFinished;

        public int Counter
        {
            get
            {
                lock (Counter_locker)
                {
                    return counter;
                }

            }
            set
            {
                lock (Counter_locker)
                {
                    counter = value;
                }



            }
        }
        
        /// <summary>
        /// This lock covers only reading or replacing the list reference. Add and Clear, called on
        /// the returned list, run outside it.
        /// </summary>
        private object ShareErrors_locker = new object();
        private List<ShareErrorsResult> shareErrors = new List<ShareErrorsResult>();

        public List<ShareErrorsResult> ShareErrors
        {
            get
            {
                lock (ShareErrors_locker)
                {
                    return shareErrors;
                }

            }
            set
            {
                lock (ShareErrors_locker)
                {
                    shareErrors = value;
                }

            }
        }
        
               
        /// <summary>
        /// Body of the worker thread. A first switch checks server access for discussion boards,
        /// and a second switch runs the chosen operation. Any exception, including the abort raised
        /// by cancelProceedure, lands in the catch block, which reports the outcome through
        /// updateFinished.
        /// </summary>
        private void updateProgressLoop()
        {
            try
            {
                // Clearing first keeps errors from an earlier run on the same page out of this
                // run's result.
                ShareErrors.Clear();
                // WPF controls may only be touched on the UI thread, so this text is appended
                // through Dispatcher.Invoke, which blocks the worker until the UI has done it.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    this.ProgressLogTextBox.Text += "Starting process";
                    this.ProgressLogScrollViewer.ScrollToBottom();

                    // Every log line here has the same shape: short date, a tab, long time, a tab,
                    // then the message.
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "Starting process");
                }));
                ProceedureDialog pro = ProceedureDialog.ProceedureDialogObject;

                // Checks access only when the source is a discussion board and the connection type
                // is not ClientContext. For a file import into a list, the board type is read from
                // the XML file itself.
                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                {
                    case DataTypes.File:
                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                        {
                            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.List:
                                    if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType == FileDataContainerTypes.XML)
                                    {
                                        // Reads and parses the whole file. A missing file,
                                        // malformed XML or a root without a TypeOfOperation
                                        // attribute (whose Attribute result is null, so .Value
                                        // throws) ends up in the catch block's general error
                                        // branch.
                                        XElement rootXML = XElement.Parse(System.IO.File.ReadAllText(ProceedureDialog.ProceedureDialogObject.CurrentInfo.FilePath));
                                        if (rootXML.Attribute(XName.Get("TypeOfOperation")).Value == "DiscussionBoard" && pro.FirstSiteConnectionType != ConnectionTypes.ClientContext)
                                        {
                                            // CheckAccessToServer is passed true where
                                            // FirstSiteConnectionType is tested, and false where
                                            // SecondSiteConnectionType is tested.
                                            pro.CheckAccessToServer(true, true);
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.List:
                                    // For an export to a file, the source list is looked up by
                                    // title among the first site's lists. It counts only if its
                                    // template is DiscussionBoard.
                                    for (int i = 0; i < pro.CurrentFirstUserListsNamesList.Count; i++)
                                    {
                                        if (pro.CurrentFirstUserListsNamesList[i].Title == ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName && pro.CurrentFirstUserListsNamesList[i].Template == Microsoft.SharePoint.SPListTemplateType.DiscussionBoard)
                                        {
                                            if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.FileDataContainerType != FileDataContainerTypes.XML)
                                            {
                                                // Caught below as a general error, so this message
                                                // is shown, logged and added to ShareErrors.
                                                throw new Exception("Discussion board can be exported to lists or XML file only.");
                                            }

                                            if (pro.FirstSiteConnectionType != ConnectionTypes.ClientContext)
                                            {
                                                pro.CheckAccessToServer(true, true);
                                            }
                                            // Leaves only the for loop, after the first matching
                                            // list.
                                            break;
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                    case DataTypes.List:
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                        {
                            case OperationTypes.List:

                                // An import takes its source lists from the second site, any other
                                // job from the first. When the source is a matching board, both
                                // sites are checked, each only if it does not use ClientContext.
                                var lists = ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation ? pro.CurrentSecondUserListsNamesList : pro.CurrentFirstUserListsNamesList;
                                for (int i = 0; i < lists.Count; i++)
                                {
                                    if (lists[i].Title == ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceListName && lists[i].Template == Microsoft.SharePoint.SPListTemplateType.DiscussionBoard)
                                    {
                                        if (pro.FirstSiteConnectionType != ConnectionTypes.ClientContext)
                                        {
                                            pro.CheckAccessToServer(true, true);
                                        }
                                        if (pro.SecondSiteConnectionType != ConnectionTypes.ClientContext)
                                        {
                                            pro.CheckAccessToServer(false, true);
                                        }
                                        break;
                                    }
                                }


                                break;
                        }
                        break;

                    default:
                        break;
                }


                
                
                
                
                
                // Picks the processing singleton by container type, initializes it with this page
                // and its Dispatcher so it can report back, and runs the operation on this thread.
                // The operation returns only when the work is done or throws.
                switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.DataContainerType)
                {
                    case DataTypes.File:

                        if (ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                        {
                            // Initialize runs before any operation call, so the singleton holds
                            // this page and its Dispatcher by the time it starts.
                            FileImportProcessing.FileImportProcessingObject.Initialize(this, this.Dispatcher);
                            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.DocumentLibrary:
                                    if(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInLib();
                                    else
                                        FileExportProcessing.FileExportProcessingObject.DownloadFilesFromLib();
                                    break;
                                case OperationTypes.List:
                                    if(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInList();
                                    else
                                        FileExportProcessing.FileExportProcessingObject.ExportList();
                                    break;
                            }
                        }
                        else
                        {
                            // The export branch initializes only the export singleton, so the
                            // export calls below use that one.
                            FileExportProcessing.FileExportProcessingObject.Initialize(this, this.Dispatcher);
                            switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                            {
                                case OperationTypes.DocumentLibrary:
                                    if(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInLib();
                                    else
                                        FileExportProcessing.FileExportProcessingObject.DownloadFilesFromLib();
                                    break;
                                case OperationTypes.List:
                                    if(ProceedureDialog.ProceedureDialogObject.CurrentInfo.IsImportTypeOfOperation)
                                        FileImportProcessing.FileImportProcessingObject.ShareFilesInList();
                                    else
                                        FileExportProcessing.FileExportProcessingObject.ExportList();
                                    break;
                            }
                        }
                        break;
                    case DataTypes.List:
                        // List-to-list jobs go through a single singleton; the source type chooses
                        // between the library copy and the list copy.
                        ListToListProcessing.ListToListProcessingObject.Initialize(this, this.Dispatcher);
                        switch (ProceedureDialog.ProceedureDialogObject.CurrentInfo.SourceOperationType)
                        {
                            case OperationTypes.DocumentLibrary:
                                ListToListProcessing.ListToListProcessingObject.LibToLibProcess();
                                break;
                            case OperationTypes.List:
                                ListToListProcessing.ListToListProcessingObject.ListToListProcess();
                                break;
                        }
                        break;
                }

                
                // The normal path fills the bar once the operation returns; no updateFinished call
                // is made from this path.
                Counter = 100;
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.MulticastDelegate)new RefreshDelegate(updateProgress));
            }
            catch (Exception e)
            {
                // Records the elapsed time; for example, a start at 10:00:00 and a failure at
                // 10:00:42.5 store 42.5.
                Counter = 100;
                TotalExpendedSeconds = (DateTime.Now - StartTime).TotalSeconds;
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.MulticastDelegate)new RefreshDelegate(updateProgress));
                // An exception whose message is exactly "Processed error" counts as a
                // cancellation. It finishes with the cancel text, and this branch adds no log
                // line, screen text or ShareErrors entry.
                if (e.Message == "Processed error")
                {
                    Dispatcher.Invoke((System.MulticastDelegate)new RefreshResultDelegate(updateFinished), System.Windows.Threading.DispatcherPriority.Normal, new object[] { "The process had been canceled.", ShareErrors });
                }
                else if (e.Message.Contains("Thread was being aborted"))
                {
                    // Thread.Abort from cancelProceedure raises a ThreadAbortException whose
                    // message contains this phrase. The runtime raises it again when this catch
                    // block ends, so the thread stops after the rest of the block has run.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        this.ProgressLogTextBox.Text += "\nThe process had been canceled";
                        this.ProgressLogScrollViewer.ScrollToBottom();
                    }));
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "The process had been canceled.");
                    // Every entry this method adds passes -1 as its first argument.
                    ShareErrors.Add(new ShareErrorsResult(-1, "The process had been canceled."));
                    Dispatcher.Invoke((System.MulticastDelegate)new RefreshResultDelegate(updateFinished), System.Windows.Threading.DispatcherPriority.Normal, new object[] { "The process had been canceled.", ShareErrors });
                }
                else if (e is Microsoft.SharePoint.SPException && e.Message.Contains("The specified File is larger than the maximum supported File size"))
                {
                    // A SharePoint size-limit failure gets a fixed text on screen and in the log.
                    // The text passed to updateFinished adds the advice to contact the
                    // administrator.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        this.ProgressLogTextBox.Text += "\nThe specified File\\files is larger than the maximum supported File size.";
                        this.ProgressLogScrollViewer.ScrollToBottom();
                    }));
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "The specified File\\files is larger than the maximum supported File size.");
                    ShareErrors.Add(new ShareErrorsResult(-1, "The specified File\\files is larger than the maximum supported File size."));
                    Dispatcher.Invoke((System.MulticastDelegate)new RefreshResultDelegate(updateFinished), System.Windows.Threading.DispatcherPriority.Normal, new object[] { "The specified File\\files is larger than the maximum supported File size. Please contact system administrator for more information.", ShareErrors });
                }
                else
                {
                    // Any other failure shows and logs the exception's own message. The final
                    // status text is generic and leaves that message out.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        this.ProgressLogTextBox.Text += "\nThere is an error occured during the process '" + e.Message + "'. Please contact system administrator for more information.";
                        this.ProgressLogScrollViewer.ScrollToBottom();
                    }));
                    LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + "There is an error occured during the process '" + e.Message + "'");

                    ShareErrors.Add(new ShareErrorsResult(-1, "There is an error occured during the process '" + e.Message + "'"));
                    Dispatcher.Invoke((System.MulticastDelegate)new RefreshResultDelegate(updateFinished), System.Windows.Threading.DispatcherPriority.Normal, new object[] { "There is some error occured during the process. Please contact system administrator for more information.", ShareErrors });

                }

                // Whichever branch ran, a link to the log file is appended to the link box after
                // updateFinished has been invoked.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    // self-defined hyperlink.


                    Hyperlink myHyperlink = new Hyperlink();

                    myHyperlink.Inlines.Add("View log File");
                    // A NavigateUri is set so that the hyperlink raises RequestNavigate. The
                    // handler below never goes to that address; it opens the log instead.
                    myHyperlink.NavigateUri = new Uri("http://www.google.com");
                    myHyperlink.RequestNavigate += new RequestNavigateEventHandler((object sender, RequestNavigateEventArgs args) =>
                    {
                        // Opens the log in Notepad from a path built as
                        // ApplicationData\ProgrammName\ProgrammName.log; with a name of X that is
                        // ...\X\X.log under the roaming application data folder.
                        Process.Start("notepad.exe", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ProgrammInfo.ProgrammName + "\\" + ProgrammInfo.ProgrammName + ".log");
                    });

                    // Create the paragraph, add the hyperlink and insert it after all the other inline elements.
                    Paragraph para = new Paragraph();
                    para.Inlines.Add(myHyperlink);
                    // The document lives as long as the page, so each failed run on the same page
                    // adds one more link paragraph.
                    ProgressLogLinkTextBox.Document.Blocks.Add(para);
                }));
            }
        }

        /// <summary>
        /// Lets the worker invoke updateProgress through the Dispatcher.
        /// </summary>
        private delegate void RefreshDelegate();
        /// <summary>
        /// Writes the control directly, so it must run on the UI thread.
        /// </summary>
        public void updateProgress()
        {
            progressBar.Value = Counter;
        }
        private delegate void RefreshTextDelegate(string Text);

        /// <summary>
        /// Also touches the control directly, so callers off the UI thread must go through the
        /// Dispatcher.
        /// </summary>
        public void updateProgressText(string Text)
        {
            ProgressText.Text = Text;
        }

        #region Names the list import code (CommonExchangeMethods) uses for this page's controls
        /// <summary>
        /// The status line (ProgressText), as the server-model import sets it.
        /// </summary>
        public string SyncMessage
        {
            get { return ProgressText.Text; }
            // The setter has no Dispatcher hop of its own; a worker-thread caller needs the
            // Dispatcher handed over in Initialize.
            set { updateProgressText(value); }
        }

        /// <summary>
        /// The status line (ProgressText), as the client-model import sets its running totals.
        /// </summary>
        public string Message
        {
            get { return ProgressText.Text; }
            set { updateProgressText(value); }
        }

        /// <summary>
        /// The status line (ProgressText), set through Content as on a label.
        /// </summary>
        public StatusLine StatusLbl
        {
            // Each get returns a new wrapper, but the wrapper holds nothing except this page, so
            // any two of them act the same.
            get { return new StatusLine(this); }
        }

        /// <summary>
        /// Hands a Content value on to the page's status line.
        /// </summary>
        public class StatusLine
        {
            private DefaultProgress Page;

            public StatusLine(DefaultProgress page)
            {
                Page = page;
            }

            public object Content
            {
                get { return Page.ProgressText.Text; }
                // Convert.ToString turns null into an empty string and a number into its text
                // before the status line is set.
                set { Page.updateProgressText(Convert.ToString(value)); }
            }
        }

        /// <summary>
        /// The page's progress bar (progressBar).
        /// </summary>
        public ProgressBar ProgressBar
        {
            get { return progressBar; }
        }

        /// <summary>
        /// The dialog's Next button, which leads from this page on to the results.
        /// </summary>
        public Button btnOK
        {
            // Returns the dialog's button rather than a control of this page.
            get { return ProceedureDialog.ProceedureDialogObject.nextButton; }
        }
        #endregion
        private delegate void RefreshResultDelegate(string Text, List<ShareErrorsResult> ShareErrors);
        /// <summary>
        /// Runs on the UI thread, invoked by the catch block. Its order is: write the result block
        /// to the log, call the complete delegates, call the result delegates with the text and
        /// errors, then update the flag, bar and status text.
        /// </summary>
        public void updateFinished(string Text, List<ShareErrorsResult> shareErrors)
        {
            // Every end of a run, successful or not, comes here, so the log's result block is written here.
            LogSystem.LogSystemObject.WriteResultDataToLog(shareErrors);
            // Delegates run in the order they were added. One that throws stops the rest, and the
            // page updates below are then skipped.
            for (int i = 0; i < proceedureCompleteDelegates.Count; i++)
            {
                proceedureCompleteDelegates[i]();
            }

            for (int i = 0; i < proceedureResultDelegates.Count; i++)
            {
                proceedureResultDelegates[i](Text, shareErrors);
            }



            IsProcessFinished = true;
            // Shows the Counter value, which the catch block has already set to 100.
            updateProgress();
            updateProgressText(Text);
        }

        /// <summary>
        /// The lists are exposed as they are; listeners register by adding to them, before the run
        /// ends.
        /// </summary>
        private List<ProceedureCompleteDelegate> proceedureCompleteDelegates = new List<ProceedureCompleteDelegate>();
        public List<ProceedureCompleteDelegate> ProceedureCompleteDelegates { get { return proceedureCompleteDelegates; } }

        private List<ProceedureResultDelegate> proceedureResultDelegates = new List<ProceedureResultDelegate>();
        public List<ProceedureResultDelegate> ProceedureResultDelegates { get { return proceedureResultDelegates; } }

        /// <summary>
        /// Reports to the dialog and writes the input data to the log before the thread starts.
        /// Each call makes a new foreground thread and overwrites t, and that thread keeps the
        /// process alive until it ends.
        /// </summary>
        public void startProceedure()
        {
            ProceedureDialog.ProceedureDialogObject.ReportCriticalChanges(this);
            LogSystem.LogSystemObject.WriteInputDataToLog();
            t = new Thread(new ThreadStart(updateProgressLoop));
            t.Name = "Default Master Progress Thread";
            t.Start();
        }
        /// <summary>
        /// Writes the cancel request to the log before the abort is tried. Returns false only if
        /// Abort throws, for example when t is still null because no run was started.
        /// </summary>
        public bool cancelProceedure()
        {
            LogSystem.LogSystemObject.WriteLogMessage(DateTime.Now.ToShortDateString()+"\t"+DateTime.Now.ToLongTimeString()+"\tUser decided to cancel process");
            bool IAbortMyself = false;
            try
            {
                t.Abort();
                IAbortMyself = true;
            }
            catch (Exception)
            {
                IAbortMyself = false;
            }

            return IAbortMyself;
        }
        /// <summary>
        /// Same request, with the result of cancelProceedure dropped.
        /// </summary>
        public void _cancelProceedure()
        {
            cancelProceedure();
        }
        public string KeyText
        {
            // Fixed text that this page returns for KeyText.
            get { return "Progress"; }

        }
        public string SummaryText
        {
            get { return "View the progress of the operation."; }
        }


        /// <summary>
        /// Always returns true, whatever state the run is in.
        /// </summary>
        public bool NextButtonClicked_Handler()
        {
            return true;
        }

        /// <summary>
        /// Does nothing on this page.
        /// </summary>
        public void CheckIfReadyForContinue()
        {

        }
    }
}

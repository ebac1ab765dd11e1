using System.ComponentModel;
using System.Windows;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for TryCancelDialog.xaml. The modal notice the dialog shows while the
    /// running process is being cancelled. It is created once with the dialog and reused: the
    /// cancel thread ends ShowDialog by hiding it, and it is never closed.
    /// </summary>
    public partial class TryCancelDialog : Window
    {
        /// <param name="title">Window title, the same as the dialog's</param>
        public TryCancelDialog(string title)
        {
            InitializeComponent();
            this.Title = title;
        }

        /// <summary>
        /// The user cannot close the notice: it goes away once the cancel has finished, and a
        /// closed window could not be shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }
    }
}

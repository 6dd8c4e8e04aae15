/*
 * Runs a modal dialog that launches the IrisAppMan.exe helper on a BackgroundWorker thread, either
 * to sync a collection to the inbox or to upload datasets, and streams the helper's output into a
 * read-only log box. Synchronize stores the collection id and blocks in ShowDialog. Each start
 * button builds the helper's command line, attaches the worker handlers and starts the worker.
 * Completion or Cancel returns the buttons to idle. The helper's exit code becomes the inbox job
 * id that Synchronize hands back to its caller.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace Iris.Synchronizer
{
    public partial class SynchronizeDlg : Form
    {
        /// <summary>
        /// Set from the helper's exit code on normal completion and to 0 on a cancel or worker
        /// failure; stays 0 if no run completes.
        /// </summary>
        int _inboxJobID;
        int _collectionId;
        string _errorMessage;
        /// <summary>
        /// Helper process of the latest run; the worker thread creates it and the Cancel button
        /// kills it.
        /// </summary>
        Process p;
        /// <summary>
        /// Set by the Cancel button and cleared at each start, because a run that is killed still
        /// ends the worker without reporting a cancellation.
        /// </summary>
        bool _cancelled;

        private enum BackgroundWorkType
        {
            None,
            Sync,
            Upload
        }

        public SynchronizeDlg()
        {
            InitializeComponent();
        }

        public bool Synchronize(IWin32Window parentWindow, string userInit, int collectionID, out int inboxJobID)
        {// userInit is not used here but needed for the handheld
            _collectionId = collectionID;
            ShowDialog(parentWindow);
            inboxJobID = _inboxJobID;
            // Only a positive exit code counts as success; a cancelled run, or a dialog closed
            // without any run, gives false.
            return (inboxJobID > 0);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSynctoinbox_Click(object sender, EventArgs e)
        {
            StartBgWorker(BackgroundWorkType.Sync);
        }

        private void btnUploadDataset_Click(object sender, EventArgs e)
        {
            StartBgWorker(BackgroundWorkType.Upload);
        }

        private void StartBgWorker(BackgroundWorkType type)
        {
            try
            {
                _errorMessage = string.Empty;
                _cancelled = false;

                // ControlBox is false, so disabling Close keeps the dialog open until the run ends
                // or is cancelled.
                SetRunState();
                this.lblState.Text = "Starting, please wait..." + Environment.NewLine;
                sslStatusLabel.Text = "Running, please wait...";

                this.bgw.WorkerReportsProgress = true;
                this.bgw.WorkerSupportsCancellation = true;
                // Handlers are attached for each run and detached in bgw_RunWorkerCompleted, so
                // each run fires every handler once.
                this.bgw.ProgressChanged += this.bgw_ProgressChanged;
                this.bgw.RunWorkerCompleted += this.bgw_RunWorkerCompleted;
                this.bgw.DoWork += this.bgwDoWork;

                switch (type)
                {
                    case BackgroundWorkType.Sync:
                        // For collection 42 the helper receives "OP:SYNC C:42".
                        this.bgw.RunWorkerAsync("OP:SYNC C:" + _collectionId.ToString());
                        break;

                    case BackgroundWorkType.Upload:
                        this.bgw.RunWorkerAsync("OP:CLOUDDATASETS C:" + _collectionId.ToString());
                        break;
                }
            }
            catch(Exception ex)
            {
                this.lblState.Text += ex.Message;
                btnOk.Enabled = true;
                btnCancel.Enabled = false;
            }
        }

        private void bgwDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //Use a new process class to run the synchronization code on a different thread
                p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                // A relative path, so the helper is resolved against the current working
                // directory.
                p.StartInfo.FileName = @".\IrisAppMan.exe";
                p.StartInfo.Arguments = e.Argument.ToString();
                p.Start();

                //Read the piped message quarantined in the worker thread

                while ( !p.StandardOutput.EndOfStream )
                {

                    // check and clear debug messages for the verbosity of the CLI apps run
                    // otherwise they block the communication channel
                    string szNow = p.StandardOutput.ReadLine();
                    if ( ! szNow.StartsWith("DEBUG: ") && !szNow.StartsWith("gs:"))
                    {
                        // ReportProgress passes the line to the UI thread, where
                        // bgw_ProgressChanged appends it.
                        this.bgw.ReportProgress(1, szNow);
                    }
                }

                // Stdout has already reached its end here, so this wait only collects the exit
                // code.
                p.WaitForExit();
                e.Result = p.ExitCode;
            }
            catch (Exception ex)
            {
                _errorMessage = ex.Message;
                // Setting Cancel makes the completed event report Cancelled, so a failure is shown
                // as "Cancelled." and the -1 result is not read.
                e.Cancel = true;
                e.Result = -1;
            }
        }

        private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            //Update the status window with progress of dataset upload/sync etc.
            this.lblState.Text += (e.UserState.ToString() + Environment.NewLine);
            // The text always ends with the line just appended, so Length - 1 is never negative.
            this.lblState.SelectionStart = this.lblState.Text.Length - 1;
            this.lblState.ScrollToCaret();
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.lblState.SelectionStart = this.lblState.Text.Length - 1;
            this.lblState.ScrollToCaret();
            // e.Cancelled covers a worker failure; _cancelled covers the Cancel button.
            if (e.Cancelled || _cancelled)
            {
                _inboxJobID = 0;
                this.lblState.Text += "Cancelled.";
                sslStatusLabel.Text = "Cancelled.";
            }
            else
            {
                // The helper's exit code is taken as the inbox job id; for example, exit code 17
                // makes Synchronize return true with 17.
                _inboxJobID = Convert.ToInt32(e.Result);
                this.lblState.Text += "Finished.";
                sslStatusLabel.Text = "Finished.";

            }
            this.lblState.SelectionStart = this.lblState.Text.Length - 1;
            this.lblState.ScrollToCaret();
            this.bgw.ProgressChanged -= this.bgw_ProgressChanged;
            this.bgw.RunWorkerCompleted -= this.bgw_RunWorkerCompleted;
            this.bgw.DoWork -= this.bgwDoWork;

            SetIdleState();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            _cancelled = true;
            // DoWork never checks CancellationPending; killing the helper closes its output, which
            // ends the read loop.
            this.bgw.CancelAsync();
            // p is null until the first run has started it, and Kill throws once the helper has exited.
            try { p?.Kill(); } catch (InvalidOperationException) { }
            // The buttons return to idle at once, before bgw_RunWorkerCompleted has run.
            SetIdleState();
        }

        private void SetRunState()
        {
            this.btnSyncToInbox.Enabled = false;
            this.btnUploadDataset.Enabled = false;
            this.btnOk.Enabled = false;
            this.btnCancel.Enabled = true;
        }

        private void SetIdleState()
        {
            this.btnSyncToInbox.Enabled = true;
            this.btnUploadDataset.Enabled = true;
            this.btnOk.Enabled = true;
            this.btnCancel.Enabled = false;
        }
    }
}

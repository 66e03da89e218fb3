/*
 * Runs a device flash job on a BackgroundWorker thread. LoadAsync packs the port name, FlashImage
 * options and a flag into a LoadRequest. The worker then connects the GarveNia2 programmer on that
 * port and hands status and progress callbacks to PageExporter. Cancel only raises a flag, which
 * the progress callback turns into a private exception. Failures are not rethrown but returned as
 * the completed event's Result, and the finally block asks the programmer to disconnect after
 * every outcome.
 */
using Devices;
using Belsafen.Serial;
using Notifications;
using Notifications2;
using PageExport;
using System;
using System.ComponentModel;
using System.IO;

namespace BackgroundLoading
{
    //------------------------------------------------------------------
    public class BackgroundLoader
    //------------------------------------------------------------------
    {
        //------------------------------------------------------------------
        private class LoadRequest
        //------------------------------------------------------------------
        {
            /// <summary>
            /// Assigned to the programmer's PortName, so it holds a port name rather than a file
            /// path.
            /// </summary>
            public string Path { get; private set; }
            public FlashImage Options { get; private set; }
            /// <summary>
            /// False selects FlashNewSystem and true selects FlashOldSystem.
            /// </summary>
            public bool IsAsync { get; private set; }

            //------------------------------------------------------------------
            public LoadRequest(string asPath, FlashImage options, bool abIsAsync)
            //------------------------------------------------------------------
            {
                Path = asPath;
                Options = options;
                IsAsync = abIsAsync;
            }
        }

        //------------------------------------------------------------------
        private class LoadCanceledException : Exception
        //------------------------------------------------------------------
        {
        }

        /// <summary>
        /// Owns the worker; ProgressUpdated and LoadCompleted subscribe directly to its events, so
        /// subscribers attach to this one instance.
        /// </summary>
        private BackgroundWorker m_oBgWorker;

        //------------------------------------------------------------------
        public event StatusChangedHandler StatusChanged;
        /// <summary>
        /// Handlers receive the percentages passed to ReportProgress, raised through the worker
        /// rather than called directly from the export code.
        /// </summary>
        public event ProgressChangedEventHandler ProgressUpdated
        {
            add { m_oBgWorker.ProgressChanged += value; }
            remove { m_oBgWorker.ProgressChanged -= value; }
        }
        public event RunWorkerCompletedEventHandler LoadCompleted
        {
            add { m_oBgWorker.RunWorkerCompleted += value; }
            remove { m_oBgWorker.RunWorkerCompleted -= value; }
        }

        //------------------------------------------------------------------
        public BackgroundLoader()
        //------------------------------------------------------------------
        {
            // Prepare the background worker
            m_oBgWorker = new BackgroundWorker();
            // ReportProgress throws InvalidOperationException when this is false.
            m_oBgWorker.WorkerReportsProgress = true;
            // Needed because CancelAsync throws when cancellation is off.
            m_oBgWorker.WorkerSupportsCancellation = true;
            m_oBgWorker.DoWork += new DoWorkEventHandler(BgWorker_DoWork);
        }

        //------------------------------------------------------------------
        public void Cancel()
        //------------------------------------------------------------------
        {
            // Only sets CancellationPending; the export stops at its next progress report.
            m_oBgWorker.CancelAsync();
        }

        //------------------------------------------------------------------
        public void LoadAsync(string asPath, FlashImage options, bool abIsAsync)
        //------------------------------------------------------------------
        {
            // The worker allows only one run at a time, so calling this again while a run is busy
            // throws InvalidOperationException.
            m_oBgWorker.RunWorkerAsync(new LoadRequest(asPath, options, abIsAsync));
        }

        //------------------------------------------------------------------
        private void OnStatusChanged(string asMessage)
        //------------------------------------------------------------------
        {
            // Copying to a local means a handler removed between the null check and the call
            // cannot cause a NullReferenceException. Unlike ProgressUpdated, this event runs on
            // whatever thread the exporter invokes the callback from.
            StatusChangedHandler handler = StatusChanged;
            if (handler != null)
                handler(this, new MessageEventArgs(asMessage));
        }

        //------------------------------------------------------------------
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        //------------------------------------------------------------------
        {
            GarveNia2 jProgrammer = GarveNia2.GetInstance();
            LoadRequest LoadParams = e.Argument as LoadRequest;

            try
            {
                if (LoadParams == null)
                    throw new ArgumentNullException("Bg worker parameter is null");

                jProgrammer.PortName = LoadParams.Path;
                jProgrammer.Connect();

                // A pending cancel stops the export at its next progress report.
                Action<int> onProgress = percent =>
                {
                    // Throwing here unwinds out of the exporter and lands in the
                    // LoadCanceledException catch below, skipping the remaining export work.
                    if (m_oBgWorker.CancellationPending)
                        throw new LoadCanceledException();
                    m_oBgWorker.ReportProgress(percent);
                };

                if (!LoadParams.IsAsync)
                    PageExporter.FlashNewSystem(new Action<string>(OnStatusChanged), onProgress, LoadParams.Options);
                else
                    PageExporter.FlashOldSystem(new Action<string>(OnStatusChanged), onProgress, LoadParams.Options);
            }
            catch (LoadCanceledException) // user cancelled the dialog
            {
                // Marks the run as cancelled; reading Result in a completed handler then throws,
                // so handlers should check Cancelled first.
                e.Cancel = true;
            }
            catch (TimeoutException jEx)
            {
                // Errors are stored in Result instead of being thrown, so the completed event's
                // Error stays null and handlers must test Result for an Exception.
                e.Result = new ApplicationException("Error: connection timeout.", jEx);
            }
            catch (IOException jEx)
            {
                e.Result = new ApplicationException(string.Format(
                    "Communication loss with {0}. Check the cable and type 'Rescan'. If needed, reset the card and type 'Rescan.'", LoadParams.Path), jEx);
            }
            catch (Exception jEx)
            {
                // Any other error, including the ArgumentNullException for a missing request, is
                // returned unchanged.
                e.Result = jEx;
            }
            finally
            {
                // Runs after success, cancellation or failure, including when Connect itself
                // threw.
                jProgrammer.Disconnect();
            }
        }
    }
}

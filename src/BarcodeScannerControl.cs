/*
 * Shows a camera preview and reads its frames for barcodes on a background task. StartPreview
 * tears down any running preview and rebuilds the reader from the configured formats.
 * StartPreviewAsync then opens the camera, starts the preview and runs a loop that calls GetFrame
 * until its cancellation token source is cancelled. Each decode goes into a queue, and once the
 * queue reports a match at the confidence threshold, NotifyBarcode raises OnBarcodeReceived.
 * CleanupCameraAsync is the shared teardown used by stop, restart and single-scan completion.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.System.Display;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.Graphics.Imaging;
using Windows.Media;
using ZXing;
using Windows.Media.Devices;
using Windows.Media.Capture.Frames;
using Windows.Media.Core;

// The User Control item template is documented at https://go.microsoft.com/fwlink/?LinkId=234236

namespace PaymentSdkUi
{
    public sealed partial class BarcodeScannerControl : UserControl
    {
        /// <summary>
        /// Handlers get a one-element list per report and can run on the polling task's thread
        /// rather than the UI thread.
        /// </summary>
        public event EventHandler<IList<BarcodeScanResult>> OnBarcodeReceived;

        private MediaCapture media_capture_;
        private readonly DisplayRequest display_request_ = new DisplayRequest();
        /// <summary>
        /// StartPreview always replaces this instance before any frame is read.
        /// </summary>
        private BarcodeReader reader_ = new BarcodeReader(true);
        private readonly ZebraBarcodeConverter zebra_barcode_converter_ = new ZebraBarcodeConverter();
        /// <summary>
        /// A new source is created for each started preview; cancelling it ends that preview's
        /// polling loop.
        /// </summary>
        private CancellationTokenSource cancellation_token_source_;
        /// <summary>
        /// Cleared on every cleanup, so a restarted preview counts matches from empty.
        /// </summary>
        private readonly BarcodeQueue barcode_queue_ = new BarcodeQueue();
        private readonly MediaPlayer media_player_ = new MediaPlayer();

        private bool IsShowingPreview { get; set; }
        /// <summary>
        /// The options of the last StartPreview(options); StartPreview() before any uses the defaults.
        /// </summary>
        private BarcodeScanOptions ScanConfiguration { get; set; } = new BarcodeScanOptions();

        public BarcodeScannerControl()
        {
            this.InitializeComponent();
            media_player_.Source = MediaSource.CreateFromUri(new Uri("ms-appx:///PaymentSdkUi/Assets/beep.wav"));
        }
        
        /** Clear the Barcode Queue and turnoff the camera with its preview. */
        public async void StopPreview()
        {
            // Because this is async void, callers cannot await the teardown or observe its
            // exceptions.
            await CleanupCameraAsync();
        }

        /** Method to start the preview */
        public async void StartPreview()
        {

            // The old camera and polling loop are released before a new MediaCapture is created.
            if (IsShowingPreview)
            {
                await CleanupCameraAsync();    
            }

            var possibleBarcodeTypes = zebra_barcode_converter_.EnumListToZebraBarcodeType(ScanConfiguration.FormatEnums);

            // When no formats are configured (null or empty), the reader is built without a format
            // list.
            if (possibleBarcodeTypes != null && possibleBarcodeTypes.Count > 0)
            {
                reader_ = new BarcodeReader(true, true, possibleBarcodeTypes.ToArray());
            }
            else
            {
                reader_ = new BarcodeReader(true, true);
            }
            await this.StartPreviewAsync();
        }

        /** Method to start the preview */
        public void StartPreview(BarcodeScanOptions config)
        {
            // GetFrame reads this configuration on every frame, so it must be set before starting.
            ScanConfiguration = config;
            StartPreview();
        }

        /**
         * Method to start the camera and the preview once exclusive control of the camera is available.
         *
         * @param sender the object that raised the event.
         * @param args the arguments passed to the event
         */
        private async void CaptureDeviceExclusiveControlStatusChanged(MediaCapture sender, MediaCaptureDeviceExclusiveControlStatusChangedEventArgs args)
        {
            // Only ExclusiveControlAvailable while no preview is showing triggers a restart;
            // shared read-only access is ignored.
            if (args.Status == MediaCaptureDeviceExclusiveControlStatus.SharedReadOnlyAvailable)
            {
                //Not showing message to user, but information is available here if desired.
            }
            else if (args.Status == MediaCaptureDeviceExclusiveControlStatus.ExclusiveControlAvailable && !this.IsShowingPreview)
            {
                // Runs on the UI dispatcher because StartPreviewAsync assigns
                // PreviewControl.Source.
                await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, async () => await StartPreviewAsync());
            }
        }

        async Task CleanupCameraAsync()
        {
            // The queue is cleared even when no camera is open.
            barcode_queue_.Clear();
            if (media_capture_ != null)
            {
                if (this.IsShowingPreview)
                {
                    // Cancel the cancellation token if it is necessary
                    this.cancellation_token_source_.Cancel();
                    // Cancelling first lets the polling loop exit after its current GetFrame call
                    // instead of requesting further frames.
                    await media_capture_.StopPreviewAsync();
                    this.IsShowingPreview = false;
                }

                // Release and disposal run on the UI dispatcher. Setting media_capture_ to null
                // makes the next start create a fresh instance.
                await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate ()
                {
                    // A concurrent cleanup, such as StopPreview from a single-scan handler, may
                    // already have released it.
                    if (this.media_capture_ == null) return;
                    this.PreviewControl.Source = null;
                    if (this.display_request_ != null)
                    {
                        this.display_request_.RequestRelease();
                    }

                    this.media_capture_.Dispose();
                    this.media_capture_ = null;
                });
            }
        }

        /**
         * The task that, when awaited, gets the preview frame from the camera and checks
         * it for any readable barcodes.
         */
        private async Task GetFrame()
        {
            // The preview's width and height size both the frame buffer and the reader's input.
            var previewProperties = media_capture_.VideoDeviceController.GetMediaStreamProperties(MediaStreamType.VideoPreview) as VideoEncodingProperties;
            try
            {
                using (VideoFrame frame = new VideoFrame(BitmapPixelFormat.Bgra8, (int)previewProperties.Width, (int)previewProperties.Height))
                {
                    VideoFrame current_frame = await media_capture_.GetPreviewFrameAsync(frame);
                    ReadResult result = reader_.Read(current_frame.SoftwareBitmap, (int)previewProperties.Width, (int)previewProperties.Height);
                    if (result != null) {
                        BarcodeScanResult scan_result = new BarcodeScanResult(result.Text, result.Type);
                        barcode_queue_.Enqueue(scan_result);
                        // A single decode is not reported until the queue finds a match at
                        // ConfidenceThreshold.
                        if (barcode_queue_.ResultMatch(ScanConfiguration.ConfidenceThreshold).Count > 0)
                        {
                            if(ScanConfiguration.ScanOnce)
                            {

                                NotifyBarcode(scan_result);
                                // In single-scan mode the code is reported once, then cleanup
                                // cancels the token so the loop stops.
                                await CleanupCameraAsync();
                            }
                            else
                            {
                                var now = DateTime.Now;
                                // Example with DebounceDelay of 2 s: the same code at 0 s is
                                // reported, at 1 s it is skipped, and at 2.5 s it is reported
                                // again. A different code is reported at once. An elapsed time
                                // exactly equal to the delay is not enough.
                                if(!scan_result.Equals(last_reported_result_) || ScanConfiguration.DebounceDelay < now.Subtract(last_reported_time_))
                                {
                                    last_reported_result_ = scan_result;
                                    last_reported_time_ = now;
                                    NotifyBarcode(scan_result);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is System.Threading.Tasks.TaskCanceledException || e is System.Runtime.InteropServices.COMException)
            {
                //This can happen in a number of circumstances 
                //The system has seen too many errors, or the 
                //task was canceled via cancellationToken.Cancel() 
            }
        }

        /// <summary>
        /// Cleanup does not reset these fields, so debouncing carries over across restarts.
        /// </summary>
        BarcodeScanResult last_reported_result_;
        DateTime last_reported_time_;
        private void NotifyBarcode(BarcodeScanResult scan_result)
        {
            if (ScanConfiguration.ShouldBeep)
            {
                media_player_.Pause();
                media_player_.Play();
            }

            // Each notification wraps its one result in a new list.
            OnBarcodeReceived?.Invoke(this, new List<BarcodeScanResult> { scan_result });
        }

        /** Start the preview and also start the thread that check for new barcodes in the stream */
        private async Task StartPreviewAsync()
        {
            // A capture left by a start that found the camera busy is released with its display
            // request before the next one is made.
            if (media_capture_ != null)
            {
                await CleanupCameraAsync();
            }

            try
            {
                // A new capture object is made on each start. If access is refused, it is disposed
                // and the method returns without setting IsShowingPreview.
                media_capture_ = new MediaCapture();
                await media_capture_.InitializeAsync();
                display_request_.RequestActive();
                // AutoRotationPreferences applies to the app's display, not just to this control.
                DisplayInformation.AutoRotationPreferences = DisplayOrientations.Landscape;
            }
            catch (UnauthorizedAccessException)
            {
                // If the user has disabled their webcam this exception is thrown
                media_capture_.Dispose();
                media_capture_ = null;
                return;
            }

            try
            {
                PreviewControl.Source = media_capture_;

                await media_capture_.StartPreviewAsync();
                // Set only after the preview has started; cleanup and the exclusive-control
                // handler both check it.
                IsShowingPreview = true;
                cancellation_token_source_ = new CancellationTokenSource();

                // The task is not awaited, so this method returns once the loop is launched. Each
                // iteration awaits one GetFrame, so frames are processed one at a time.
                Task.Run(async () =>
                {
                    var cancellationToken = cancellation_token_source_.Token;
                    while (cancellationToken.IsCancellationRequested == false)
                    {
                        await GetFrame();
                    }

                    // The loop ends only after cancellation, so this always ends the task as
                    // cancelled.
                    cancellationToken.ThrowIfCancellationRequested();

                }, cancellation_token_source_.Token);

            }
            catch (System.IO.FileLoadException)
            {
                // After this exception the control waits for exclusive control; the handler then
                // calls StartPreviewAsync again, which creates a new MediaCapture.
                media_capture_.CaptureDeviceExclusiveControlStatusChanged += CaptureDeviceExclusiveControlStatusChanged;
            }
        }
    }
}

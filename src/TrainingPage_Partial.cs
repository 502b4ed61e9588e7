/*
 * Runs the accessibility training screen: the page takes the PaymentSdk passed on navigation,
 * starts the chosen lesson through its accessibility manager and marks which lesson is running.
 * Each lesson handler calls one start method, then disables its own button with the localized
 * "Started" text and enables every other lesson button with the localized "Start" text. Exit
 * returns the manager to standard mode before navigating back. The page must be navigated to with
 * a PaymentSdk parameter before any button or OnNavigatedFrom uses the manager.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace PaymentSdkUi
{
    public sealed partial class TrainingPage : Page
    {
        private readonly LocalizedAssets localized_assets_ = new LocalizedAssets();
        /// <summary>
        /// Null until OnNavigatedTo sets it from the SDK, and every handler below dereferences it.
        /// </summary>
        private PaymentSDK.AccessibilityManager accessibility_manager_;
        private PaymentSDK.PaymentSdk payment_sdk_;

        public TrainingPage()
        {
            InitializeComponent();
        }
        private void AccessibilityMessageReceived(object sender, PaymentSDK.AccessibilityMessage e)
        {

        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            accessibility_manager_.MessageReceived -= AccessibilityMessageReceived;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The cast yields null for a missing or wrongly typed parameter, and both cases throw
            // before the manager is read.
            payment_sdk_ = e.Parameter as PaymentSDK.PaymentSdk;
            if (payment_sdk_ == null)
            {
                throw new ArgumentException("This class expects an instance of PaymentSdk be provided");
            }
            accessibility_manager_ = payment_sdk_.AccessibilityManager;
            accessibility_manager_.MessageReceived += AccessibilityMessageReceived;

            base.OnNavigatedTo(e);
        }

        private void ExitTrainingButton_Click(object sender, RoutedEventArgs e)
        {
            // Leaves training mode before going back, so the manager leaves training before the
            // page does; GoBack then raises OnNavigatedFrom, which detaches the message handler.
            accessibility_manager_.ReturnToStandardMode();
            Frame.GoBack();
        }

        private void Lesson1Button_Click(object sender, RoutedEventArgs e)
        {
            // For example, after Lesson 3 has run, pressing Lesson 1 re-enables Lesson3Button and
            // disables Lesson1Button, so these handlers leave at most one of the seven buttons
            // disabled at a time.
            accessibility_manager_.StartExplorationTraining();
            EnableButton(ShortTrainingButton);
            DisableButton(Lesson1Button);
            EnableButton(Lesson2Button);
            EnableButton(Lesson3Button);
            EnableButton(Lesson4Button);
            EnableButton(Lesson5Button);
            EnableButton(Lesson6Button);
        }

        private void Lesson2Button_Click(object sender, RoutedEventArgs e)
        {
            accessibility_manager_.StartDoubleTapTraining();
            EnableButton(ShortTrainingButton);
            EnableButton(Lesson1Button);
            DisableButton(Lesson2Button);
            EnableButton(Lesson3Button);
            EnableButton(Lesson4Button);
            EnableButton(Lesson5Button);
            EnableButton(Lesson6Button);
        }

        private void Lesson3Button_Click(object sender, RoutedEventArgs e)
        {
            accessibility_manager_.StartEdgesTraining();
            EnableButton(ShortTrainingButton);
            EnableButton(Lesson1Button);
            EnableButton(Lesson2Button);
            DisableButton(Lesson3Button);
            EnableButton(Lesson4Button);
            EnableButton(Lesson5Button);
            EnableButton(Lesson6Button);
        }

        private void Lesson4Button_Click(object sender, RoutedEventArgs e)
        {
            accessibility_manager_.StartNavigationTraining();
            EnableButton(ShortTrainingButton);
            EnableButton(Lesson1Button);
            EnableButton(Lesson2Button);
            EnableButton(Lesson3Button);
            DisableButton(Lesson4Button);
            EnableButton(Lesson5Button);
            EnableButton(Lesson6Button);
        }

        private void Lesson5Button_Click(object sender, RoutedEventArgs e)
        {
            accessibility_manager_.StartSubmitDigitTraining();
            EnableButton(ShortTrainingButton);
            EnableButton(Lesson1Button);
            EnableButton(Lesson2Button);
            EnableButton(Lesson3Button);
            EnableButton(Lesson4Button);
            DisableButton(Lesson5Button);
            EnableButton(Lesson6Button);
        }

        private void Lesson6Button_Click(object sender, RoutedEventArgs e)
        {
            accessibility_manager_.StartEnterPinTraining();
            EnableButton(ShortTrainingButton);
            EnableButton(Lesson1Button);
            EnableButton(Lesson2Button);
            EnableButton(Lesson3Button);
            EnableButton(Lesson4Button);
            EnableButton(Lesson5Button);
            DisableButton(Lesson6Button);
        }

        private void ShortTrainingButton_Click(object sender, RoutedEventArgs e)
        {
            // Short training is handled like a lesson: its button shows Started, and all six
            // lesson buttons become clickable again.
            accessibility_manager_.StartShortTraining();
            DisableButton(ShortTrainingButton);
            EnableButton(Lesson1Button);
            EnableButton(Lesson2Button);
            EnableButton(Lesson3Button);
            EnableButton(Lesson4Button);
            EnableButton(Lesson5Button);
            EnableButton(Lesson6Button);
        }

        /// <summary>
        /// A disabled button can't be pressed again, so a running lesson can only be restarted
        /// after another one has been started.
        /// </summary>
        private void DisableButton(ContentControl button)
        {
            button.IsEnabled = false;
            string text;
            // The caption is looked up on each call rather than kept, and the markup's literal
            // Start stays until the first click replaces it.
            localized_assets_.GetString("Started", out text);
            button.Content = text;
        }

        private void EnableButton(ContentControl button)
        {
            button.IsEnabled = true;
            string text;
            localized_assets_.GetString("Start", out text);
            button.Content = text;
        }
    }
}

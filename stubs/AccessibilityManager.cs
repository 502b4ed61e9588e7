/*
 * Stand-in for the PaymentSDK accessibility manager, which runs the training modes on the payment
 * terminal. There is no terminal here, so the training methods have nothing to drive, and
 * MessageReceived, which a terminal raises, is never raised.
 */
using System;

namespace PaymentSDK
{
    public sealed class AccessibilityMessage
    {
    }

    public sealed class AccessibilityManager
    {
#pragma warning disable CS0067 // raised by a terminal only
        public event EventHandler<AccessibilityMessage> MessageReceived;
#pragma warning restore CS0067

        public void ReturnToStandardMode() { }
        public void StartShortTraining() { }
        public void StartExplorationTraining() { }
        public void StartDoubleTapTraining() { }
        public void StartEdgesTraining() { }
        public void StartNavigationTraining() { }
        public void StartSubmitDigitTraining() { }
        public void StartEnterPinTraining() { }
    }
}

/*
 * Keeps a bounded history of scan results, oldest first, and reports the newest code only when
 * enough recent scans agree with it. Adding a scan evicts the oldest entries so the history stays
 * within the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PaymentSdkUi
{
    class BarcodeQueue
    {
        LinkedList<BarcodeScanResult> list_of_codes_ = new LinkedList<BarcodeScanResult>();
        int size_limit_ = 10;
        internal int GetSizeLimit() { return size_limit_; }
        internal void SetSizeLimit(int value)
        {
            size_limit_ = value;
            // Lowering the limit drops the oldest entries at once rather than waiting for the next
            // Enqueue.
            PruneList();
        }
        // Clear runs on the UI thread while the polling task enqueues and matches, so these three
        // take the queue's lock.
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Clear()
        {
            list_of_codes_.Clear();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void Enqueue(BarcodeScanResult result)
        {
            if (result == null) { throw new NullReferenceException("Null entries are not allowed"); }
            while (list_of_codes_.Count >= GetSizeLimit()) list_of_codes_.RemoveFirst();
            list_of_codes_.AddLast(result);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal List<BarcodeScanResult> ResultMatch(int confidence_count)
        {
            if (list_of_codes_.Count == 0) return new List<BarcodeScanResult>();
            // The newest entry counts toward the total, so with confidence 3, two earlier equal
            // scans plus the newest one return three results.
            var resultConfidence = list_of_codes_.Where(x => x.Equals(list_of_codes_.Last.Value)).ToList();
            if (resultConfidence.Count < confidence_count) return new List<BarcodeScanResult>();
            return resultConfidence;
        }
        private void PruneList()
        {
            while (list_of_codes_.Count > size_limit_) list_of_codes_.RemoveFirst();
        }
    }
}

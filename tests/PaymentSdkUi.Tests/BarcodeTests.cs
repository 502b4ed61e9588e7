/*
 * Checks the scan pipeline pieces without a camera: BarcodeQueue's counting of agreeing scans and
 * its size limit, BarcodeScanResult equality, and ZebraBarcodeConverter's mapping by name. Scan
 * builds each result with QR_CODE as the default type, so only other types are spelled out.
 */
using System;
using System.Collections.Generic;
using Xunit;
using ZXing;

namespace PaymentSdkUi.Tests
{
    public class BarcodeTests
    {
        static BarcodeScanResult Scan(string text, BarcodeType type = BarcodeType.QR_CODE) => new BarcodeScanResult(text, type);

        [Fact]
        public void ScannedCodeIsReportedOnceEnoughScansAgree()
        {
            // The two EAN_13 scans are split by a QR_CODE one, so the newest scan has no second
            // match and a threshold of 2 yields nothing.
            var queue = new BarcodeQueue();
            queue.Enqueue(Scan("4006381333931", BarcodeType.EAN_13));
            queue.Enqueue(Scan("other"));
            Assert.Empty(queue.ResultMatch(2));

            // A third scan repeats the first and makes two agreeing entries, and the expected
            // match holds both, with the type converted from ZXing's BarcodeType to the library's
            // BarcodeFormat.
            queue.Enqueue(Scan("4006381333931", BarcodeType.EAN_13));
            var match = queue.ResultMatch(2);
            Assert.Equal(2, match.Count);
            Assert.Equal("4006381333931", match[1].Text);
            Assert.Equal(BarcodeFormat.EAN_13, match[1].Type);
        }

        [Fact]
        public void QueueKeepsOnlyTheNewestScansWithinItsLimit()
        {
            var queue = new BarcodeQueue();
            // An empty queue yields nothing, even for a threshold of zero.
            Assert.Empty(queue.ResultMatch(0));
            queue.Enqueue(Scan("a"));
            queue.Enqueue(Scan("a"));
            queue.Enqueue(Scan("b"));
            queue.Enqueue(Scan("a"));
            // Three of the four scans agree with the newest "a", and the "b" between them is not
            // counted.
            Assert.Equal(3, queue.ResultMatch(3).Count);

            // Once the limit drops to two, two agreeing scans are no longer found. Two more "a"
            // scans meet a threshold of 2 but never 3.
            queue.SetSizeLimit(2);
            Assert.Empty(queue.ResultMatch(2));
            queue.Enqueue(Scan("a"));
            queue.Enqueue(Scan("a"));
            Assert.Equal(2, queue.ResultMatch(2).Count);
            Assert.Empty(queue.ResultMatch(3));

            queue.Clear();
            Assert.Empty(queue.ResultMatch(1));
            // Enqueuing null is expected to throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => queue.Enqueue(null));
        }

        [Fact]
        public void ResultsAreEqualOnlyWhenTextAndTypeMatch()
        {
            Assert.Equal(Scan("x"), Scan("x"));
            Assert.Equal(Scan("x").GetHashCode(), Scan("x").GetHashCode());
            // Equality depends on text and type together: the same text with another type is
            // unequal.
            Assert.NotEqual(Scan("x"), Scan("x", BarcodeType.DATA_MATRIX));
            Assert.NotEqual(Scan("x"), Scan("y"));
        }

        [Fact]
        public void FormatsConvertBothWaysAndNoFormatsGiveNone()
        {
            var converter = new ZebraBarcodeConverter();
            Assert.Equal(new List<BarcodeType> { BarcodeType.QR_CODE, BarcodeType.CODE_128 },
                converter.EnumListToZebraBarcodeType(new List<BarcodeFormat> { BarcodeFormat.QR_CODE, BarcodeFormat.CODE_128 }));
            foreach (BarcodeType type in Enum.GetValues<BarcodeType>())
            {
                Assert.Equal(type.ToString(), converter.ZebraBarcodeTypeToEnum(type).ToString());
            }

            // Both null and the options' default empty list give an empty format list.
            Assert.Empty(converter.EnumListToZebraBarcodeType(null));
            Assert.Empty(converter.EnumListToZebraBarcodeType(new BarcodeScanOptions().FormatEnums));
        }
    }
}

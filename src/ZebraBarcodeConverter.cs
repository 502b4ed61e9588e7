/*
 * Converts between the library's BarcodeFormat and the ZXing reader's BarcodeType, which share
 * their member names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PaymentSdkUi
{
    internal sealed class ZebraBarcodeConverter
    {
        /// <summary>
        /// No formats (null or empty) give an empty list.
        /// </summary>
        internal List<ZXing.BarcodeType> EnumListToZebraBarcodeType(IList<BarcodeFormat> formats)
        {
            if (formats == null) return new List<ZXing.BarcodeType>();
            return formats.Select(format => Enum.Parse<ZXing.BarcodeType>(format.ToString())).ToList();
        }

        internal BarcodeFormat ZebraBarcodeTypeToEnum(ZXing.BarcodeType type)
        {
            return Enum.Parse<BarcodeFormat>(type.ToString());
        }
    }
}

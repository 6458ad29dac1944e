using Extio3.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AppCommon
{
    /// <summary>
    /// Texts shown to the user: the strings of <see cref="Resource"/> in the current UI language,
    /// the descriptions of results and enum values, and the OEM names that the application sets at
    /// start-up from its OEM resources. A name that the OEM resources do not supply (set to null)
    /// keeps its generic default.
    /// </summary>
    public static class StringProvider
    {
        #region OEM names

        private static string manufacturerName = "Vendor";
        private static string manufacturerDivisionName = "Vendor";
        private static string productFamilyName = "KVM";
        private static string productFamilyNameIndefiniteArticle = "a";
        private static string softwareName = "Manager";
        private static string softwareNameIndefiniteArticle = "a";
        private static string extio3 = "KVM";
        private static string transmitter = "Transmitter";
        private static string receiver = "Receiver";
        private static string transmitterName = "Transmitter";
        private static string receiverName = "Receiver";
        private static string txNickname = "Tx";
        private static string rxNickname = "Rx";
        private static string oemVersionSuffix = string.Empty;

        /// <summary>
        /// Name of the maker of the units.
        /// </summary>
        public static string ManufacturerName
        {
            get => manufacturerName;
            set => manufacturerName = value ?? manufacturerName;
        }

        /// <summary>
        /// Name of the maker's division; development builds use it as the first folder level of
        /// the data files.
        /// </summary>
        public static string ManufacturerDivisionName
        {
            get => manufacturerDivisionName;
            set => manufacturerDivisionName = value ?? manufacturerDivisionName;
        }

        /// <summary>
        /// Name of the family of units that the software manages.
        /// </summary>
        public static string ProductFamilyName
        {
            get => productFamilyName;
            set => productFamilyName = value ?? productFamilyName;
        }

        /// <summary>
        /// "a" or "an", whichever goes before <see cref="ProductFamilyName"/>.
        /// </summary>
        public static string ProductFamilyNameIndefiniteArticle
        {
            get => productFamilyNameIndefiniteArticle;
            set => productFamilyNameIndefiniteArticle = value ?? productFamilyNameIndefiniteArticle;
        }

        /// <summary>
        /// Name of this software; development builds use it as the folder of the data files.
        /// </summary>
        public static string SoftwareName
        {
            get => softwareName;
            set => softwareName = value ?? softwareName;
        }

        /// <summary>
        /// "a" or "an", whichever goes before <see cref="SoftwareName"/>.
        /// </summary>
        public static string SoftwareNameIndefiniteArticle
        {
            get => softwareNameIndefiniteArticle;
            set => softwareNameIndefiniteArticle = value ?? softwareNameIndefiniteArticle;
        }

        /// <summary>
        /// Name of the transmitter/receiver family; it is part of the names of the credentials and
        /// secured settings files.
        /// </summary>
        public static string Extio3
        {
            get => extio3;
            set => extio3 = value ?? extio3;
        }

        /// <summary>
        /// Word for a transmitter of the family.
        /// </summary>
        public static string Transmitter
        {
            get => transmitter;
            set => transmitter = value ?? transmitter;
        }

        /// <summary>
        /// Word for a receiver of the family.
        /// </summary>
        public static string Receiver
        {
            get => receiver;
            set => receiver = value ?? receiver;
        }

        /// <summary>
        /// Name shown for a transmitter.
        /// </summary>
        public static string TransmitterName
        {
            get => transmitterName;
            set => transmitterName = value ?? transmitterName;
        }

        /// <summary>
        /// Name shown for a receiver.
        /// </summary>
        public static string ReceiverName
        {
            get => receiverName;
            set => receiverName = value ?? receiverName;
        }

        /// <summary>
        /// Short name of a transmitter.
        /// </summary>
        public static string TxNickname
        {
            get => txNickname;
            set => txNickname = value ?? txNickname;
        }

        /// <summary>
        /// Short name of a receiver.
        /// </summary>
        public static string RxNickname
        {
            get => rxNickname;
            set => rxNickname = value ?? rxNickname;
        }

        /// <summary>
        /// Text added after the version number; empty by default.
        /// </summary>
        public static string OemVersionSuffix
        {
            get => oemVersionSuffix;
            set => oemVersionSuffix = value ?? string.Empty;
        }

        #endregion

        #region Strings

        /// <summary>
        /// The resource string named <paramref name="key"/>, in the language of
        /// <see cref="Resource.Culture"/> or, when that is not set, of the thread's UI culture.
        /// </summary>
        /// <returns>The text, or null when the key is null, empty or not a resource.</returns>
        public static string LoadString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            return Resource.ResourceManager.GetString(key, Resource.Culture);
        }

        /// <summary>
        /// The resource string of an enum value, whose key is the enum type name and the value
        /// name joined by an underscore, e.g. "UnitDiscoveryResult_FoundUnit".
        /// </summary>
        /// <returns>The text, or null when the value is null or has no resource string.</returns>
        public static string LoadString(Enum enumValue)
        {
            if (enumValue == null)
            {
                return null;
            }

            return LoadString(EnumKey(enumValue));
        }

        /// <summary>
        /// Text of an enum value: its resource string (see <see cref="LoadString(Enum)"/>), else
        /// the value name split into words.
        /// </summary>
        public static string GetEnumText(Enum enumValue)
        {
            if (enumValue == null)
            {
                return string.Empty;
            }

            return LoadString(enumValue) ?? SplitIntoWords(enumValue.ToString());
        }

        /// <summary>
        /// Short description of a result value, e.g. "Permission denied", from the
        /// "ResultValue_&lt;Name&gt;" resource string, else the value name split into words.
        /// </summary>
        public static string GetResultValueDescription(ResultValue resultValue)
        {
            return GetEnumText(resultValue);
        }

        /// <summary>
        /// Error message of a result, for the details of a message box: what failed, the result
        /// code and the result's details, e.g. "Disconnect failed (0x0000000C)." An aggregate
        /// result gives one such line for each of its failures.
        /// </summary>
        /// <returns>The message; an empty string for a null result.</returns>
        public static string GetErrorMessageFromResult(Result result)
        {
            if (result == null)
            {
                return string.Empty;
            }

            if (result is AggregateResult aggregate && aggregate.Results != null)
            {
                List<string> failures = aggregate.Results
                    .Where(r => r != null && !ReferenceEquals(r, aggregate) && !r.IsSuccess)
                    .Select(GetErrorMessageFromResult)
                    .Where(m => !string.IsNullOrWhiteSpace(m))
                    .Distinct()
                    .ToList();
                if (failures.Count > 0)
                {
                    return string.Join(Environment.NewLine, failures);
                }
            }

            if (result.IsSuccess)
            {
                return GetResultValueDescription(result.Value);
            }

            // The source says what failed; without one the result value's description stands in.
            string source = string.IsNullOrWhiteSpace(result.Source)
                ? GetResultValueDescription(result.Value)
                : result.Source.Trim();
            long code = Convert.ToInt64(result.Value, CultureInfo.InvariantCulture);
            if (code < 0 && code >= int.MinValue)
            {
                // A negative 32-bit code is shown as its eight hexadecimal digits.
                code = unchecked((uint)(int)code);
            }
            string details = result.Details?.Trim();

            string format = string.IsNullOrEmpty(details)
                ? LoadString("ResultValue_ResultFormat")
                : LoadString("ResultValue_ResultFormatWithDetails");
            return string.Format(CultureInfo.CurrentCulture, format, source, code, details);
        }

        /// <summary>
        /// Error message of an encoder or decoder result, for the details of a message box, e.g.
        /// "Network failed (MAEVEX error 8)", followed by the result's details. A result that the
        /// unit itself reported gives its own error code instead.
        /// </summary>
        /// <returns>The message; an empty string for a null result.</returns>
        public static string GetErrorMessageFromResult(Maevex.Types.Result result)
        {
            if (result == null)
            {
                return string.Empty;
            }

            if (result.IsSuccess)
            {
                return GetEnumText(result.Value);
            }

            string details = result.Details?.Trim();
            if (result is Maevex.Types.LowLevelResult lowLevel)
            {
                int error = Convert.ToInt32(lowLevel.Error, CultureInfo.InvariantCulture);
                return string.IsNullOrEmpty(details)
                    ? string.Format(CultureInfo.CurrentCulture, LoadString("ResultValue_MaevexLowLevelResultFormat"), error)
                    : string.Format(CultureInfo.CurrentCulture, LoadString("ResultValue_MaevexDeviceResultFormat"), details, error);
            }

            string message = string.Format(CultureInfo.CurrentCulture, LoadString("ResultValue_MaevexResultFormat"),
                GetEnumText(result.Source), Convert.ToInt32(result.Value, CultureInfo.InvariantCulture));
            return string.IsNullOrEmpty(details)
                ? message
                : message + Environment.NewLine + Environment.NewLine + details;
        }

        /// <summary>
        /// Error messages of the failed results of an encoder or decoder operation, one line for
        /// each (see <see cref="GetErrorMessageFromResult(Maevex.Types.Result)"/>).
        /// </summary>
        /// <returns>The messages; an empty string for a null collection or one without failures.</returns>
        public static string GetErrorMessageFromResult(Maevex.Types.ResultCollection results)
        {
            if (results == null)
            {
                return string.Empty;
            }

            return string.Join(Environment.NewLine, results
                .Where(r => r != null && !r.IsSuccess)
                .Select(r => GetErrorMessageFromResult(r))
                .Where(m => !string.IsNullOrWhiteSpace(m))
                .Distinct());
        }

        #endregion

        #region Helpers

        private static string EnumKey(Enum enumValue)
        {
            return enumValue.GetType().Name + "_" + enumValue.ToString();
        }

        /// <summary>
        /// "WebServiceCallFailed" gives "Web service call failed"; underscores separate words and
        /// runs of capitals (acronyms) are kept as they are.
        /// </summary>
        private static string SplitIntoWords(string name)
        {
            string[] words = Regex.Split(name.Replace('_', ' '), @"(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])|(?<=[A-Za-z])(?=[0-9])|\s+")
                .Where(w => w.Length > 0)
                .ToArray();
            for (int i = 1; i < words.Length; i++)
            {
                if (!IsAcronym(words[i]))
                {
                    words[i] = words[i].ToLowerInvariant();
                }
            }

            return string.Join(" ", words);
        }

        private static bool IsAcronym(string word)
        {
            return word.Length > 1 && word.All(c => !char.IsLower(c));
        }

        #endregion
    }
}

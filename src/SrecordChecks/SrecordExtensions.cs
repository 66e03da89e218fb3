/*
 * Extension methods sort SrecordType values into data, end-of-file and start-of-file groups, each
 * through a switch expression that matches the listed members and returns false for every other
 * value.
 */
using Alpha.Controllers.GarveNia;

namespace SrecordChecks {
    public static class SrecordExtensions {

        #region Methods

        public static bool IsDataRecord(this SrecordType e) {
            return e switch {
                SrecordType.DataRecordType1 or SrecordType.DataRecordType2 or SrecordType.DataRecordType3 => true,
                _ => false,
            };
        }

        /// <summary>
        /// This is the plain negation of IsDataRecord, so start, end-of-file and any unlisted or
        /// undefined enum value all give true.
        /// </summary>
        public static bool IsNotDataRecord(this SrecordType e)
            => !e.IsDataRecord();

        public static bool IsEndOfFileRecord(this SrecordType e) {
            var t = e;
            return t switch {
                SrecordType.EndOfFileRecord or SrecordType.EndOfFileRecordType2 or SrecordType.EndOfFileRecordType3 => true,
                _ => false,
            };
        }

        /// <summary>
        /// Only the single StartOfFileRecord member matches.
        /// </summary>
        public static bool IsStartOfFileRecord(this SrecordType e) {
            var t = e;
            return t switch {
                SrecordType.StartOfFileRecord => true,
                _ => false,
            };
        }

        #endregion

    }
}

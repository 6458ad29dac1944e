using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Extio3.Types
{
    /// <summary>
    /// A date and time in Coordinated Universal Time, as sent by the TimeRequest request.
    /// </summary>
    [DataContract, Serializable]
    [Api(Description = "A date and time in UTC.")]
    public class SystemTime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTime"/> class (all fields 0).
        /// </summary>
        public SystemTime()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemTime"/> class from a date and time. A
        /// local or unspecified time is converted to UTC first.
        /// </summary>
        /// <param name="time"></param>
        public SystemTime(DateTime time)
        {
            var utc = time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
            Year = utc.Year;
            Month = utc.Month;
            Day = utc.Day;
            Hour = utc.Hour;
            Minute = utc.Minute;
            Second = utc.Second;
            Millisecond = utc.Millisecond;
        }

        /// <summary>
        /// Year (1 to 9999).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Year), Description = "Year (1 to 9999).", IsRequired = true)]
        public int Year { get; set; }

        /// <summary>
        /// Month (1 to 12).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Month), Description = "Month (1 to 12).", IsRequired = true)]
        public int Month { get; set; }

        /// <summary>
        /// Day of the month (1 to 31).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Day), Description = "Day of the month (1 to 31).", IsRequired = true)]
        public int Day { get; set; }

        /// <summary>
        /// Hour (0 to 23).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Hour), Description = "Hour (0 to 23).", IsRequired = true)]
        public int Hour { get; set; }

        /// <summary>
        /// Minute (0 to 59).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Minute), Description = "Minute (0 to 59).", IsRequired = true)]
        public int Minute { get; set; }

        /// <summary>
        /// Second (0 to 59).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Second), Description = "Second (0 to 59).", IsRequired = true)]
        public int Second { get; set; }

        /// <summary>
        /// Millisecond (0 to 999).
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(Millisecond), Description = "Millisecond (0 to 999).", IsRequired = true)]
        public int Millisecond { get; set; }

        /// <summary>
        /// Returns the time as a UTC <see cref="DateTime"/>.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If a field is out of its range.</exception>
        public DateTime ToDateTime()
        {
            return new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns the time in the round-trip format, or the raw fields when they are out of range.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return ToDateTime().ToString("o");
            }
            catch (ArgumentOutOfRangeException)
            {
                return $"{Year:D4}-{Month:D2}-{Day:D2}T{Hour:D2}:{Minute:D2}:{Second:D2}.{Millisecond:D3}Z";
            }
        }
    }
}

/*
 * Loads the daylight-saving data of one TimeZoneInfo for a year and turns the current UTC time
 * into seconds from a reference date, along with the zone's base and daylight offsets in seconds.
 * Each constructor runs Init first, which picks the adjustment rule covering the year and computes
 * the daylight start and end. It then runs the seconds routine, which reads the daylight delta
 * that Init stored. The Get methods turn a seconds count back into dates from the same reference,
 * and GetCurrentTimezoneDateTime gives the zone's present wall time. Diagnostics go to an optional
 * append-only text file.
 */
using System;
using System.Globalization;

namespace EVVETIA.GEN.Tools
{
    [Serializable]
    public sealed class CSymelorTimeZoneInfo
    {
        private TimeZoneInfo m_TimeZoneInfo = null;
        private int m_TimezoneID;
        private string m_TZID;
        private DateTime m_TransitionStartDateTime;
        private DateTime m_TransitionEndtDateTime;
        /// <summary>
        /// True only after SetTransitionStartEndDates finds a rule for the loaded year; zones
        /// without daylight time leave it false.
        /// </summary>
        private bool m_SupportsDaylightSavingTimeForYearLoaded = false;
        /// <summary>
        /// Daylight shift of the rule for the loaded year; it stays zero when no rule was found,
        /// which makes DSTOffsetSeconds zero.
        /// </summary>
        private TimeSpan m_DaylightDelta;
        private int m_year;
        private int m_NumberOfAdjustmentRules = 0;
        private TimeZoneInfo.AdjustmentRule[] m_TZAdjustments;
        /// <summary>
        /// The instant that UTCSeconds counts from and that the Get methods add seconds to; the
        /// seconds routines set it to midnight UTC of a date.
        /// </summary>
        private DateTime m_UTCEpochDateTimeReference;
        /// <summary>
        /// Seconds from the reference to the moment the offsets were last computed; as an int it
        /// covers about 68 years from the reference.
        /// </summary>
        private int m_UTCSeconds = 0;
        private int m_UTCOffsetSeconds = 0;
        private int m_DSTOffsetSeconds = 0;

        private DateTimeFormatInfo m_dateFormat = CultureInfo.CurrentCulture.DateTimeFormat;
        private TimeSpan m_tsOneHour = new TimeSpan(1, 0, 0);

        public bool SupportsDaylightSavingTime
        {
            get
            {
                // False when no zone is set, as after the parameterless constructor.
                return this.m_TimeZoneInfo != null && this.m_TimeZoneInfo.SupportsDaylightSavingTime;
            }
        }

        public bool SupportsDaylightSavingTimeForYearLoaded
        {
            get
            {
                return this.m_SupportsDaylightSavingTimeForYearLoaded;
            }
        }

        public int YearLoaded
        {
            get
            {
                return m_year;
            }
        }


        public DateTime TransitionStartDateTime
        {
            get
            {
                return m_TransitionStartDateTime;
            }
        }

        public DateTime TransitionEndtDateTime
        {
            get
            {
                return m_TransitionEndtDateTime;
            }
        }

        public TimeSpan DaylightDelta
        {
            get
            {
                return m_DaylightDelta;
            }
        }
        public int NumberOfAdjustmentRules
        {
            get
            {
                return m_NumberOfAdjustmentRules;
            }
        }

        public DateTime EpochDateTimeReference
        {
            get
            {
                return m_UTCEpochDateTimeReference;
            }
        }

        public int UTCSeconds
        {
            get { return this.m_UTCSeconds; }
        }

        public int UTCOffsetSeconds
        {
            get { return m_UTCOffsetSeconds; }
        }

        public int DSTOffsetSeconds
        {
            get { return m_DSTOffsetSeconds; }
        }

        public int TimezoneID
        {
            get { return m_TimezoneID; }
            set { m_TimezoneID = value; }
        }

        public string TZID
        {
            get { return this.m_TZID; }
            set { this.m_TZID = value; }
        }

        public TimeZoneInfo TimeZoneInfo
        {
            get { return m_TimeZoneInfo; }
            set { m_TimeZoneInfo = value; }
        }

        #region constructors
        public CSymelorTimeZoneInfo(TimeZoneInfo tzInfo, int year)
        {
            if (tzInfo == null) throw new System.Exception("The TimeZoneInfo object 'tzInfo' cannot be null.");

            m_TimeZoneInfo = tzInfo;
            m_year = year;
            m_TZID = tzInfo.Id;
            // Init has to come before the seconds routine: SetDSTOffsetSeconds reads
            // m_DaylightDelta, which Init sets from the rule for the year. A year of 0 or less
            // means the current year.
            Init();
            privSetUTCTimeInSecondsSince();
        }

        public CSymelorTimeZoneInfo(DateTime sinceDateTime, TimeZoneInfo tzInfo, int year)
        {
            if (tzInfo == null) throw new System.Exception("The TimeZoneInfo object 'tzInfo' cannot be null.");
            // This raw value is replaced by midnight UTC of the same day once
            // privSetUTCTimeInSecondsSince runs, e.g. 14:30 on some day becomes 00:00 UTC on that
            // day.
            m_UTCEpochDateTimeReference = sinceDateTime;
            m_TimeZoneInfo = tzInfo;
            m_year = year;
            Init();
            privSetUTCTimeInSecondsSince(sinceDateTime);
        }

        /// <summary>
        /// Leaves no zone set; the properties then return their defaults, and recomputing the
        /// offsets throws on the null zone.
        /// </summary>
        public CSymelorTimeZoneInfo()
        {
        }
        #endregion


        #region method
        /// <summary>
        /// Recomputes the seconds and both offsets against the fixed reference 2000-01-01 00:00
        /// UTC.
        /// </summary>
        public bool SetUTCTimeInSecondsSince()
        {
            return privSetUTCTimeInSecondsSince();
        }

        /// <summary>
        /// Recomputes against midnight UTC of the given date; the time of day and the Kind of the
        /// argument are ignored.
        /// </summary>
        public bool SetUTCTimeInSecondsSince(DateTime sinceDateTime)
        {
            return privSetUTCTimeInSecondsSince(sinceDateTime);
        }

        /// <summary>
        /// Gives the current time shifted by the zone's base offset only, so daylight time is not
        /// included; without a zone it gives the machine's local time.
        /// </summary>
        public DateTime GetCurrentTimezoneUTCDateTime()
        {
            DateTime dtUTCNow = DateTime.Now;
            TimeSpan tsBaseUtcOffset = new TimeSpan(0);

            try
            {
                if (m_TimeZoneInfo != null)
                {
                    tsBaseUtcOffset = m_TimeZoneInfo.BaseUtcOffset;
                    dtUTCNow =DateTime.UtcNow + tsBaseUtcOffset; 
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }

            return dtUTCNow;
        }

        public DateTime GetUTCDateTime(int nbOfSecondsSince)
        {
            // Adds the count to the reference, e.g. with the 2000-01-01 reference, 86400 gives
            // 2000-01-02 00:00 UTC; negative counts go back before the reference.
            DateTime dtUTC = m_UTCEpochDateTimeReference;
            try
            {
                TimeSpan TimeConvertedToSeconds = TimeSpan.FromSeconds(nbOfSecondsSince);
                dtUTC =  m_UTCEpochDateTimeReference   + TimeConvertedToSeconds;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return dtUTC;
        }

        public bool CalculateTimezoneDSTOffset(string TimezoneID, ushort year, ref int outDSTOffset)
        {
            bool berr = false;
            TimezoneID = "Eastern Standard Time";
            year = 2013;
            try
            {
                if (TimezoneID.Equals("Eastern Standard Time"))
                {
                    outDSTOffset = 3600;
                }
            }
            catch (System.Exception e)
            {
                berr = false;
                throw e;
            }

            return berr;
        }

        /// <summary>
        /// The same UTC instant as GetUTCDateTime, shifted by the base offset alone, e.g. with an
        /// offset of -18000, a count of 3600 gives 20:00 on the day before the reference; the
        /// result keeps the Utc kind of the reference.
        /// </summary>
        public DateTime GetLocalDateTime(int nbOfSecondsSince)
        {
            DateTime dtUTC =DateTime.UtcNow; 
            DateTime dtLocal = m_UTCEpochDateTimeReference;
            try
            {
                TimeSpan TimeConvertedToSeconds = TimeSpan.FromSeconds(nbOfSecondsSince);
                dtUTC =  m_UTCEpochDateTimeReference   + TimeConvertedToSeconds;
                dtLocal = dtUTC + TimeSpan.FromSeconds(this.m_UTCOffsetSeconds);
            }
            catch (System.Exception e)
            {
                throw e;
            }

            return dtLocal;
        }

        /// <summary>
        /// The current UTC time; daylight time in the zone does not change it.
        /// </summary>
        public DateTime CalculateUTCNow()
        {
            return DateTime.UtcNow;
        }

        public DateTime GetUTCDateTimeSince(int nbOfSecondsSince)
        {
            DateTime dtUTC = m_UTCEpochDateTimeReference;
            try
            {
                TimeSpan TimeConvertedToSeconds = TimeSpan.FromSeconds(nbOfSecondsSince);
                dtUTC = m_UTCEpochDateTimeReference + TimeConvertedToSeconds;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return dtUTC;
        }

        /// <summary>
        /// Gives the same result as GetLocalDateTime for the same count.
        /// </summary>
        public DateTime GetLocalDateTimeSince(int nbOfSecondsSince)
        {
            DateTime dtUTC = DateTime.UtcNow;
            DateTime dtLocal = m_UTCEpochDateTimeReference;
            try
            {
                TimeSpan TimeConvertedToSeconds = TimeSpan.FromSeconds(nbOfSecondsSince);
                dtUTC = m_UTCEpochDateTimeReference + TimeConvertedToSeconds;
                dtLocal = dtUTC + TimeSpan.FromSeconds(this.m_UTCOffsetSeconds);
            }
            catch (System.Exception e)
            {
                throw e;
            }

            return dtLocal;
        }

        /// <summary>
        /// Starts from the zone's standard time. When the zone says that moment is in daylight
        /// time, it sets the loaded year to the current year, reloads the transitions and adds the
        /// rule's daylight delta, so m_year, the transition dates and m_DaylightDelta change as a
        /// side effect. If no rule covers that year, the delta from the earlier load is added.
        /// </summary>
        public DateTime GetCurrentTimezoneDateTime()
        {
            bool bIsDST = false;
            DateTime dtNow = DateTime.Now;
            TimeSpan tsDSTOffset = new TimeSpan(0, 0, 0);
            String sDebug = String.Empty;

            try
            {
                if (m_TimeZoneInfo != null)
                {

                    dtNow = GetTimezoneLocalDateTime();
                    if (m_TimeZoneInfo.SupportsDaylightSavingTime)
                    {
                        // dtNow has Unspecified kind, so IsDaylightSavingTime treats it as a time
                        // in this zone.
                        bIsDST = m_TimeZoneInfo.IsDaylightSavingTime(dtNow);
                        if (bIsDST)
                        {
                            this.m_year = dtNow.Year;
                            GetThisDSTOffset(ref tsDSTOffset);
                        }
                    }
                    dtNow += tsDSTOffset;

                    sDebug = "GetCurrentTimezoneDateTime \r\n";
                    sDebug += "   TimeZoneInfo DisplayName: " + m_TimeZoneInfo.DisplayName + "\r\n";
                    sDebug += "                BaseUtcOffset: " + m_TimeZoneInfo.BaseUtcOffset.ToString(@"hh\:mm\:ss") + "\r\n";
                    sDebug += "                tsDSTOffset: " + tsDSTOffset.ToString(@"hh\:mm\:ss") + "\r\n";
                    sDebug += "                CurrentTimezone Time: " + dtNow.TimeOfDay.ToString(@"hh\:mm\:ss") + "\r\n";
                    sDebug += "                Local UTC Time: " + DateTime.UtcNow.ToString(@"hh\:mm\:ss") + "\r\n\r\n";

                    // The same text is passed to both EVVETIATools writers.
                    EVVETIATools.WriteTrace(sDebug);
                    EVVETIATools.WriteToDebugFile(sDebug);


                }
            }
            catch (System.Exception e)
            {
                throw e;
            }

            return dtNow;
        }
        #endregion

        #region privates
        private void Init()
        {
            try
            {
                SetMembers();
                // A year of 0 or less falls back to the current year before any rule lookup.
                if (!(m_year > 0)) m_year = DateTime.Now.Year;
                // Zones without daylight time skip the transition load, so the transition dates
                // and the delta keep their defaults.
                if (m_TimeZoneInfo.SupportsDaylightSavingTime)
                    SetTransitionStartEndDates();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        private void SetMembers()
        {
            m_TZAdjustments = m_TimeZoneInfo.GetAdjustmentRules();
        }

        /// <summary>
        /// Fills the daylight start, end and delta for m_year from the matching rule and logs each
        /// step; a missing rule clears the per-year flag, and any error clears it before being
        /// rethrown.
        /// </summary>
        private void SetTransitionStartEndDates()
        {
            int endYear = m_year;
            TimeZoneInfo.AdjustmentRule adjustment = null;
            try
            {
                TimeZoneInfo.TransitionTime DSTEnd;
                string strDebug = "SetTransitionStartEndDates\r\n";

                adjustment = GetAdjustment(m_year);
                if (adjustment != null)
                {
                    m_DaylightDelta = adjustment.DaylightDelta;
                    m_NumberOfAdjustmentRules = m_TZAdjustments.Length;
                    TimeZoneInfo.TransitionTime DSTStart = adjustment.DaylightTransitionStart;
                    // A fixed rule gives the month and day directly; a floating one, such as the
                    // second Sunday of a month, is resolved by BuildFloatingDSTDate.
                    if (DSTStart.IsFixedDateRule)
                    {
                        m_TransitionStartDateTime = new DateTime(m_year, DSTStart.Month, DSTStart.Day, DSTStart.TimeOfDay.Hour, DSTStart.TimeOfDay.Minute, DSTStart.TimeOfDay.Second);
                    }
                    else
                    {
                        this.BuildFloatingDSTDate(DSTStart, m_year, 0);
                    }

                    //
                    // Let's get the transiation end dates
                    //
                    try
                    {
                        TimeZoneInfo.AdjustmentRule adjust;
                        DSTEnd = adjustment.DaylightTransitionEnd;
                        strDebug += String.Format("  - endTransition.Day: {0} - endTransition.Month: {1} endTransition.TimeOfDay: {2} - startTransition.Month: {3} - m_year: {4} - m_NumberOfAdjustmentRules: {5}\r\n", DSTEnd.Day, DSTEnd.Month, DSTEnd.TimeOfDay, DSTStart.Month, m_year, m_NumberOfAdjustmentRules);
                        LogToFile(strDebug);

                        // An end month before the start month means daylight time spans the new
                        // year, e.g. start in October and end in April; the end is then taken from
                        // the next year's rule and dated in the next year. Without a rule for the
                        // next year, the end stays in m_year and falls before the start.
                        if (DSTEnd.Month < DSTStart.Month)
                        {
                            LogToFile(String.Format("  - *** Found that the endTransition.Month is smaller than the startTransition.Month.  Gotta re-adjust the real endtransition. ***\r\n"));
                            adjust = GetAdjustment(m_year + 1);
                            if (adjust != null)
                            {
                                DSTEnd = adjust.DaylightTransitionEnd;
                                endYear = endYear + 1;
                                LogToFile(String.Format("  - *** endTransition.Month: {0} - endTransition.Day: {1} - endYear: {2}\r\n", DSTEnd.Month, DSTEnd.Day, endYear));
                            }

                        }
                    }
                    catch (System.Exception ex1)
                    {
                        // Only the inner message is kept in the new exception.
                        throw new Exception(String.Format("SetTransitionStartEndDates failed: {0}", ex1.Message));
                    }

                    LogToFile(String.Format("  - *** endTransition.IsFixedDateRule: {0}\r\n", DSTEnd.IsFixedDateRule));
                    if (DSTEnd.IsFixedDateRule)
                    {
                        m_TransitionEndtDateTime = new DateTime(endYear, DSTEnd.Month, DSTEnd.Day, DSTEnd.TimeOfDay.Hour, DSTEnd.TimeOfDay.Minute, DSTEnd.TimeOfDay.Second);
                    }
                    else
                    {
                        BuildFloatingDSTDate(DSTEnd, endYear, 1);
                    }

                    LogToFile(String.Format("  - *** m_TransitionStartDateTime: {0} - m_TransitionEndtDateTime: {1}\r\n", this.m_TransitionStartDateTime, this.m_TransitionEndtDateTime));
                    m_SupportsDaylightSavingTimeForYearLoaded = true;
                }
                else
                {
                    m_SupportsDaylightSavingTimeForYearLoaded = false;
                }
            }
            catch (System.Exception ex)
            {
                m_SupportsDaylightSavingTimeForYearLoaded = false;
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first rule, in array order, whose start year and end year enclose the year,
        /// or null when none does. Only years are compared, so when two rules touch the same year
        /// the earlier one in the array wins.
        /// </summary>
        private TimeZoneInfo.AdjustmentRule GetAdjustment(int year)
        {
            try
            {
                LogToFile(String.Format("    - GetAdjustment =>"));
                foreach (TimeZoneInfo.AdjustmentRule Tmpadjustment in m_TZAdjustments)
                {
                    // Rule ranges are logged only for years after the current one.
                    if (DateTime.Today.Year < year)
                    {
                        LogToFile(String.Format("        - adjustment.DateStart.Year: {0} - adjustment.DateEnd.Year: {1}", Tmpadjustment.DateStart.Year, Tmpadjustment.DateEnd.Year));
                    }

                    if (Tmpadjustment.DateStart.Year <= year && Tmpadjustment.DateEnd.Year >= year)
                    {
                        LogToFile(String.Format("         ** - Returning found Adjustment.DateEnd: {0}\r\n", Tmpadjustment.DateEnd.ToString(CultureInfo.InvariantCulture)));
                        return Tmpadjustment;
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new Exception(String.Format("GetAdjustment failed: {0}", ex.Message));
            }
            LogToFile(String.Format("        - GetAdjustment => Returning null as adjustment -> No rule found that equals to the search adjustment.DateStart.Year <= year && adjustment.DateEnd.Year >= year {0}\r\n", year));
            return null;
        }


        /// <summary>
        /// Turns a floating rule into a day of the month and stores it as the start when StartEnd
        /// is 0 or as the end when it is 1; any other value stores nothing.
        /// </summary>
        private bool BuildFloatingDSTDate(TimeZoneInfo.TransitionTime transition, int year, int StartEnd)
        {
            bool bRes = true;
            int nWeek = 0;
            int firstDOW = 0;
            int targetDOW = 0;
            int iDayIndex = 0;

            try
            {
                // Week n starts its search on day 7n-6 (1, 8, ..., 29), and the matching weekday
                // is found from there; week 5 can overshoot and then steps back 7 days to the last
                // one. Example: for a March that starts on Friday (5), the second Sunday is 8 + (7
                // - (5 - 0)) = 10; for an October that starts on Tuesday (2), the last Sunday
                // gives 29 + 5 = 34 > 31, so 27.
                Calendar cal = CultureInfo.CurrentCulture.Calendar;

                // For is less than 5 weeks, start weekOfMonth as 1;
                // For floating DST transistions, .NET supports up to 5 weeks of a month, 
                // where 5 weeks means the "last" week of the month.
                nWeek = transition.Week * 7 - 6;

                // Get the first day-of-week of the month.
                firstDOW = (int)cal.GetDayOfWeek(new DateTime(year, transition.Month, 1));

                // Get the target day-of-week of the month.
                targetDOW = (int)transition.DayOfWeek;

                // Find out the first day of the matching day-of-week of the month.
                if (firstDOW <= targetDOW)
                    iDayIndex = nWeek + (targetDOW - firstDOW);
                else
                    iDayIndex = nWeek + (7 - (firstDOW - targetDOW));
                // If the day is out of range, adjust it to the last day-of-week 
                // of the month.
                if (iDayIndex > cal.GetDaysInMonth(year, transition.Month))
                    iDayIndex -= 7;

                switch (StartEnd)
                {
                    case 0:
                        // Create the start date for floating Daylight Saving Time.
                        m_TransitionStartDateTime = new DateTime(year, transition.Month,
                                        iDayIndex, transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, transition.TimeOfDay.Second);
                        break;

                    case 1:
                        // Create the end date for floating Daylight Saving Time.
                        m_TransitionEndtDateTime = new DateTime(year, transition.Month,
                                        iDayIndex, transition.TimeOfDay.Hour, transition.TimeOfDay.Minute, transition.TimeOfDay.Second);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                bRes = false;
                throw ex;
            }
            return bRes;
        }

        /// <summary>
        /// Resets the reference to 2000-01-01 00:00 UTC and runs the three steps in order, each
        /// only if the one before returned true; since each returns true or throws, either all
        /// three run or an exception escapes.
        /// </summary>
        private bool privSetUTCTimeInSecondsSince()
        {
            bool bRes = false;
            m_UTCEpochDateTimeReference = new DateTime(2000, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            if (bRes = this.SetUTCTimeInSeconds()) if (bRes = this.SetUTCOffsetSeconds()) bRes = this.SetDSTOffsetSeconds();
            return bRes;
        }

        private bool privSetUTCTimeInSecondsSince(DateTime sinceDateTime)
        {
            bool bRes = false;
            m_UTCEpochDateTimeReference = new DateTime(sinceDateTime.Year, sinceDateTime.Month, sinceDateTime.Day, 0, 0, 0, DateTimeKind.Utc);
            if (bRes = this.SetUTCTimeInSeconds()) if (bRes = this.SetUTCOffsetSeconds()) bRes = this.SetDSTOffsetSeconds();
            return bRes;
        }

        private bool SetUTCTimeInSeconds()
        {
            bool bRes = false;
            try
            {
                DateTime dtUTC = DateTime.UtcNow;
                TimeSpan tsDifference = dtUTC - m_UTCEpochDateTimeReference;
                // Convert.ToInt32 rounds to the nearest whole second and throws OverflowException
                // beyond about 68 years from the reference, e.g. one and a half days after it
                // gives 129600.
                this.m_UTCSeconds = Convert.ToInt32(tsDifference.TotalSeconds);
                bRes = true;
            }
            catch (System.Exception e)
            {
                bRes = false;
                throw e;
            }

            return bRes;
        }

        private bool SetUTCOffsetSeconds()
        {
            bool bRes = false;
            try
            {
                // Only the base offset, e.g. -18000 for five hours behind UTC; daylight time is
                // kept apart in m_DSTOffsetSeconds.
                this.m_UTCOffsetSeconds = Convert.ToInt32(this.m_TimeZoneInfo.BaseUtcOffset.TotalSeconds);
                bRes = true;
            }
            catch (System.Exception e)
            {
                bRes = false;
                throw e;
            }

            return bRes;
        }

        private bool SetDSTOffsetSeconds()
        {
            bool bRes = false;
            bool bIsDST = false;

            try
            {
                DateTime now;
                // take inccount the offset to evaluate if we are in Local DST
                TimeSpan tsOffset = m_TimeZoneInfo.BaseUtcOffset;
                // The zone's standard wall time, marked Unspecified so IsDaylightSavingTime reads
                // it as a time in this zone rather than converting it.
                now = DateTime.SpecifyKind(DateTime.UtcNow + tsOffset, DateTimeKind.Unspecified);
                bIsDST = m_TimeZoneInfo.IsDaylightSavingTime(now);
                // The delta comes from the rule loaded for m_year, which need not be the current
                // year; a one-hour delta gives 3600.
                if (bIsDST)
                    this.m_DSTOffsetSeconds = Convert.ToInt32(this.m_DaylightDelta.TotalSeconds);
                else
                    this.m_DSTOffsetSeconds = 0;

                bRes = true;
            }
            catch (System.Exception e)
            {
                bRes = false;
                throw e;
            }

            return bRes;
        }

        private void LogToFile(string textToWrite)
        {
            try
            {
                // A missing key gives null, which Convert.ToBoolean turns into false; any value
                // other than true or false throws and is swallowed below, so logging stays off.
                bool bLog = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["EnableLogSymelorTimezonesToFile"]);

                if (bLog)
                {
                    string path = AppDomain.CurrentDomain.BaseDirectory + "GeoTZWatchdog Log.txt";
                    // Opens the file, appends one line and closes it on each call; every error is
                    // ignored, so logging does not interrupt the time calculations.
                    using (System.IO.StreamWriter DebugFile = new System.IO.StreamWriter(path, true))
                    {
                        DebugFile.WriteLine(textToWrite);
                    }

                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reloads the transitions for m_year and returns the daylight delta; the delta keeps its
        /// earlier value when no rule matches.
        /// </summary>
        private bool GetThisDSTOffset(ref TimeSpan outTimeSpan)
        {
            bool bRes = false;
            try
            {
                this.SetTransitionDates();
                outTimeSpan = this.m_DaylightDelta;
                bRes = true;
            }
            catch (System.Exception e)
            {
                bRes = false;
                throw e;
            }
            return bRes;
        }


        /// <summary>
        /// Same computation as SetTransitionStartEndDates without its own log lines, and it leaves
        /// the per-year support flag untouched.
        /// </summary>
        private void SetTransitionDates()
        {
            int endYear = m_year;
            TimeZoneInfo.AdjustmentRule adjustment = null;
            try
            {
                adjustment = GetAdjustment(m_year);
                if (adjustment != null)
                {
                    m_DaylightDelta = adjustment.DaylightDelta;
                    m_NumberOfAdjustmentRules = m_TZAdjustments.Length;
                    TimeZoneInfo.TransitionTime DSTStart = adjustment.DaylightTransitionStart;
                    if (DSTStart.IsFixedDateRule)
                    {
                        m_TransitionStartDateTime = new DateTime(m_year, DSTStart.Month, DSTStart.Day, DSTStart.TimeOfDay.Hour, DSTStart.TimeOfDay.Minute, DSTStart.TimeOfDay.Second);
                    }
                    else
                    {
                        this.BuildFloatingDSTDate(DSTStart, m_year, 0);
                    }

                    //
                    // Let's get the DST end dates
                    //
                    TimeZoneInfo.TransitionTime DSTEnd = adjustment.DaylightTransitionEnd;
                    if (DSTEnd.Month < DSTStart.Month)
                    {
                        // We adjust the "real" EndDate == The month and day, when the next year
                        // has a rule; as in SetTransitionStartEndDates, the current end stays
                        // otherwise.
                        TimeZoneInfo.AdjustmentRule adjust = GetAdjustment(m_year + 1);
                        if (adjust != null)
                        {
                            DSTEnd = adjust.DaylightTransitionEnd;
                            endYear = endYear + 1;
                        }
                    }

                    if (DSTEnd.IsFixedDateRule)
                    {
                        m_TransitionEndtDateTime = new DateTime(endYear, DSTEnd.Month, DSTEnd.Day, DSTEnd.TimeOfDay.Hour, DSTEnd.TimeOfDay.Minute, DSTEnd.TimeOfDay.Second);
                    }
                    else
                    {
                        BuildFloatingDSTDate(DSTEnd, endYear, 1);
                    }
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        private DateTime GetTimezoneLocalDateTime()
        {
            // Standard time of the zone without any daylight shift, marked Unspecified so it reads
            // as a time in this zone.
            return DateTime.SpecifyKind(DateTime.UtcNow + m_TimeZoneInfo.BaseUtcOffset, DateTimeKind.Unspecified);
        }
        #endregion
    }
}

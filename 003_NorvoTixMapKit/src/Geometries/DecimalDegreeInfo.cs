using System;
using System.Globalization;
using System.Linq;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Provides latitude and longitude in degrees, minutes, and seconds format that the DMS field contains.
    /// </summary>
    public struct DecimalDegreeInfo
        #region Public and private members

    {
        /// <summary>
        /// The degrees part of the value.
        /// </summary>
        private int degrees;

        /// <summary>
        /// The minutes part of the value.
        /// </summary>
        private int minutes;

        /// <summary>
        /// The seconds part of the value.
        /// </summary>
        private double seconds;

        /// <summary>
        /// Initializes a new representation of a decimal degree.
        /// </summary>
        /// <param name="degrees">Initializes the degree of the decimal degree field</param>
        /// <param name="minutes">Initializes the minute of the decimal degree field</param>
        /// <param name="seconds">Initializes the seconds of the decimal degree field</param>
        public DecimalDegreeInfo(int degrees, int minutes, double seconds)
        {
            // Validate currently accepts every value. The DmsToDD result is thrown away, so this
            // line changes nothing about the stored state.
            DecimalDegreeInfo.Validate(degrees, minutes, seconds);
            DecimalDegreeInfo.DmsToDD(degrees, minutes, seconds);
            this.degrees = degrees;
            this.minutes = minutes;
            this.seconds = seconds;
        }

        /// <summary>
        /// Initializes a new representation of a decimal degree.
        /// </summary>
        /// <param name="decimalDegrees">Initializes the decimal degree field</param>
        public DecimalDegreeInfo(double decimalDegrees)
        {
            double absValue = Math.Abs(decimalDegrees);
            if (decimalDegrees >= 0)
            {
                // Degrees are truncated toward zero, so the sign normally lives in degrees. For
                // example, -12.5 gives degrees -12, minutes 30, seconds 0. A value between -1 and
                // 0 gives degrees 0, so its sign is carried by minutes and seconds instead.
                this.degrees = (short)Math.Floor(decimalDegrees);
            }
            else
            {
                this.degrees = (short)Math.Ceiling(decimalDegrees);
            }

            const int NUMBER_OF_DECIMALS = 10;
            // Rounding to 10 places absorbs binary drift, so 0.5 degrees gives exactly 30 minutes
            // instead of 29.999... minutes that would floor to 29.
            double temp = Math.Round(((absValue - Math.Floor(absValue)) * 60), NUMBER_OF_DECIMALS);
            this.minutes = (int)Math.Floor(temp);
            // Seconds come from the leftover fraction of minutes. For example, 12.5125 gives
            // 0.5125 × 60 = 30.75 minutes, which is 30 minutes and 45 seconds.
            this.seconds = Math.Round(((temp - Math.Floor(temp)) * 60), NUMBER_OF_DECIMALS);
            if (this.degrees == 0 && decimalDegrees < 0)
            {
                this.minutes = -this.minutes;
                this.seconds = -this.seconds;
            }

            DecimalDegreeInfo.Validate(this.degrees, this.minutes, this.seconds);
        }

        /// <summary>
        /// Initializes a new representation of a   DecimalDegreeInfo from the given string.
        /// </summary>
        /// <param name="degreesMinutesSeconds">String for initializing the DecimalDegreeInfo</param>
        public DecimalDegreeInfo(string degreesMinutesSeconds)
        {
            ValidationHelper.CheckStringIsNotNullOrEmpty(degreesMinutesSeconds, "degreesMinutesSeconds");

            this.degrees = this.minutes = 0;
            this.seconds = 0.0;

            // The degree sign is located first; if it is absent, the whole string yields 0º 0'
            // 0''.
            int indexD = degreesMinutesSeconds.IndexOf("º", StringComparison.OrdinalIgnoreCase);
            if (indexD >= 0)
            {
                this.degrees = (int)Double.Parse(degreesMinutesSeconds.Substring(0, indexD),
                    System.Globalization.CultureInfo.InvariantCulture);

                int indexM = degreesMinutesSeconds.IndexOf("'", StringComparison.OrdinalIgnoreCase);
                if (indexM >= 0)
                {
                    // Minutes are read as exactly two characters starting two characters after the
                    // degree sign, which assumes a layout like "12º 34' ...". Other spacing or
                    // widths change what is parsed.
                    this.minutes = (int)Double.Parse(degreesMinutesSeconds.Substring(indexD + 2, 2),
                        System.Globalization.CultureInfo.InvariantCulture);

                    // Seconds may be marked with two apostrophes or with a double quote. When
                    // neither marker is present, seconds stay 0.
                    int indexS = degreesMinutesSeconds.IndexOf("''", StringComparison.OrdinalIgnoreCase);
                    if (indexS == -1)
                    {
                        indexS = degreesMinutesSeconds.IndexOf("\"", StringComparison.OrdinalIgnoreCase);
                    }
                    if (indexS >= 0)
                    {
                        // Seconds are read from two characters after the minute mark up to the
                        // seconds mark, keeping any fraction of a second.
                        this.seconds = Double.Parse(degreesMinutesSeconds.Substring(indexM + 2, indexS - indexM - 2),
                            System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }

            DecimalDegreeInfo.Validate(this.degrees, this.minutes, this.seconds);
        }

        /// <summary>
        /// Gets or sets the degrees of the value.
        /// </summary>
        public int Degrees
        {
            get
            {
                return this.degrees;
            }
            set
            {
                this.degrees = value;
            }
        }

        /// <summary>
        /// Gets or sets the minutes of the value.
        /// </summary>
        public int Minutes
        {
            get
            {
                return this.minutes;
            }
            set
            {
                this.minutes = value;
            }
        }

        /// <summary>
        /// Gets or sets the seconds of the value.
        /// </summary>
        public double Seconds
        {
            get
            {
                return this.seconds;
            }
            set
            {
                this.seconds = value;
            }
        }

        /// <summary>
        /// Returns the hash code for the DecimalDegreeInfo instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // XOR of the three parts, so swapping equal degrees and minutes values produces the
            // same hash.
            return this.degrees.GetHashCode() ^ this.minutes.GetHashCode() ^ this.seconds.GetHashCode();
        }

        /// <summary>
        /// Returns a value indicating whether the current instance is equal to the specified System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current DecimalDegreeInfo.</param>
        /// <returns>true if the value of the parameter is equal to the value of the current DecimalDegreeInfo.</returns>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj)) return false;
            return obj is DecimalDegreeInfo && this.Equals((DecimalDegreeInfo)obj);
        }

        /// <summary>
        /// Computes the sum of the decimal values in degrees minutes seconds format
        /// </summary>
        /// <param name="dms">Operand to be added</param>
        /// <returns>The computed sum.</returns>
        public DecimalDegreeInfo Add(DecimalDegreeInfo dms)
        {
            return this + dms;
        }

        /// <summary>
        /// Computes the sum of the decimal values in degrees minutes seconds format
        /// </summary>
        /// <param name="dms1">The first operand to be added</param>
        /// <param name="dms2">The second operand to be added</param>
        /// <returns>The computed sum of the decimal values </returns>
        public static DecimalDegreeInfo operator +(DecimalDegreeInfo dms1, DecimalDegreeInfo dms2)
        {
            int sign1 = DecimalDegreeInfo.SignOf(dms1);
            int sign2 = DecimalDegreeInfo.SignOf(dms2);
            int tempMinutes = sign1 * (Math.Abs(dms1.Degrees) * 60 + Math.Abs(dms1.Minutes)) + sign2 * (Math.Abs(dms2.Degrees) * 60 + Math.Abs(dms2.Minutes));
            // Carries move upward. For example, 50" + 20" = 70" becomes 1' 10", and minutes
            // summing to 75 become 15' with 1º carried.
            double tempSeconds = sign1 * Math.Abs(dms1.seconds) + sign2 * Math.Abs(dms2.Seconds);
            int sign = (tempMinutes * 60 + tempSeconds < 0) ? -1 : 1;
            tempMinutes *= sign;
            tempSeconds *= sign;

            // Math.Floor makes negative seconds borrow correctly. For example, -10" gives
            // extraMinutes -1 and finalSeconds 50.
            int extraMinutes = System.Convert.ToInt32(Math.Floor(tempSeconds / 60));
            double finalSeconds = tempSeconds - (extraMinutes * 60);
            // The sum is worked out as a magnitude, so % and / see a non-negative minute count,
            // and the sign is put back afterwards.
            int finalMinutes = (tempMinutes + extraMinutes) % 60;
            int finalDegrees = (tempMinutes + extraMinutes) / 60;
            if (sign < 0)
            {
                if (finalDegrees != 0)
                {
                    finalDegrees = -finalDegrees;
                }
                else
                {
                    finalMinutes = -finalMinutes;
                    finalSeconds = -finalSeconds;
                }
            }

            return new DecimalDegreeInfo(finalDegrees, finalMinutes, finalSeconds);
        }

        /// <summary>
        /// Determines whether the specified decimal degree values are equal.
        /// </summary>
        /// <param name="dms1">First decimal degree to compare equal with second decimal degree</param>
        /// <param name="dms2">Second decimal degree to compare equal with first decimal degree</param>
        /// <returns>true if dms1 is equal to dms2; false otherwise</returns>
        public static bool operator ==(DecimalDegreeInfo dms1, DecimalDegreeInfo dms2)
        {
            return dms1.Equals(dms2);
        }

        /// <summary>
        /// Determines whether the specified decimal degree values are not equal.
        /// </summary>
        /// <param name="dms1">First decimal degree to compare not equal with second decimal degree</param>
        /// <param name="dms2">Second decimal degret o compare not equal with first decimal degree</param>
        /// <returns>true if dms1 is not equal to dms2; false otherwise</returns>
        public static bool operator !=(DecimalDegreeInfo dms1, DecimalDegreeInfo dms2)
        {
            return !(dms1 == dms2);
        }

        /// <summary>
        /// Returns a  System.String that represents the latitude or longitude in DMS format
        /// </summary>
        /// <returns>A string representation of the latitude or longitude.</returns>
        public override string ToString()
        {
            // Any negative part makes the whole value print with a leading minus, and the parts
            // are then printed as absolute values.
            if (degrees < 0 || minutes < 0 || seconds < 0.0)
            {
                return String.Format(CultureInfo.InvariantCulture,
                    "-{0:D2}º {1:D2}' {2:D2}''", Math.Abs(this.degrees), Math.Abs(this.minutes), Math.Abs(System.Convert.ToInt32(this.seconds)));
            }
            else
            {
                return String.Format(CultureInfo.InvariantCulture,
                    "{0:D2}º {1:D2}' {2:D2}''", Math.Abs(this.degrees), Math.Abs(this.minutes), Math.Abs(System.Convert.ToInt32(this.seconds)));
            }
        }

        /// <summary>
        /// Returns a  System.String that represents the latitude or longitude in DMS format.
        /// </summary>
        /// <param name="decimals">The seconds of the decimal degree in DMS format to be represented as a string.</param>
        /// <returns>A string represenattion of the decimal degree in DMS format.</returns>
        public string ToString(int decimals)
        {
            return this.ToString(DecimalDegreeFormat.DegreesMinutesSeconds, decimals);
        }

        /// <summary>
        /// Returns a System.String that represents the latitude or longitude in the specified DecimalDegreeFormat.
        /// </summary>
        /// <param name="formatType">Format type of the latitude or longtitude to be represented as a string.</param>
        /// <returns>A System.String that represents the latitude or longitude.</returns>
        public string ToString(DecimalDegreeFormat formatType)
        {
            return this.ToString(formatType, 3);
        }

        /// <summary>
        /// Returns a System.String that represents the latitude or longitude in the specified DecimalDegreeFormat.
        /// </summary>
        /// <param name="formatType">Format type of the latitude or longtitude to be represented as a string.</param>
        /// <param name="decimals">The seconds of the decimal degree to be represented as a string.</param>
        /// <returns>A System.String that represents the latitude or longitude.</returns>
        public string ToString(DecimalDegreeFormat formatType, int decimals)
        {
            string result = string.Empty;

            switch (formatType)
            {
                case DecimalDegreeFormat.DegreesMinutesSeconds:
                default:
                    {
                        // Seconds are rounded to the requested number of decimals and printed
                        // without padding, unlike the parameterless ToString.
                        double roundedSeconds = Math.Round(this.seconds, decimals);
                        if (degrees < 0 || minutes < 0 || seconds < 0.0)
                        {
                            result = String.Format(CultureInfo.InvariantCulture,
                                "-{0:D2}º {1:D2}' {2}''", Math.Abs(this.degrees), Math.Abs(this.minutes), Math.Abs(roundedSeconds));
                        }
                        else
                        {
                            result = String.Format(CultureInfo.InvariantCulture,
                                "{0:D2}º {1:D2}' {2}''", Math.Abs(this.degrees), Math.Abs(this.minutes), Math.Abs(roundedSeconds));
                        }
                    }
                    break;
                case DecimalDegreeFormat.DegreesMinutes:
                    {
                        // Minutes are written with the seconds/60 fraction added and rounded to
                        // the requested decimals. For example, 30 minutes and 45
                        // seconds gives seconds/60 = 0.75, printed as "30.75". Degrees are passed
                        // as a string, so D2 padding does not apply to them; a negative value
                        // under one degree prints as "-0".
                        result = String.Format(CultureInfo.InvariantCulture,
                            "{0:D2}º {1}'",
                            this.degrees == 0 && (this.minutes < 0 || this.seconds < 0.0) ? "-0" : Convert.ToString(this.degrees, System.Globalization.CultureInfo.InvariantCulture),
                            Convert.ToString(Math.Abs(Math.Round(this.minutes + this.seconds / 60, decimals)), System.Globalization.CultureInfo.InvariantCulture));
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts the decimal degree in DMS format to a decimal value in degrees.
        /// </summary>
        /// <returns>The decimal value in degrees format.</returns>
        public double ToDegree()
        {
            return DmsToDD(this.degrees, this.minutes, this.seconds);
        }

        #endregion
        #region Private

        /// <summary>
        /// Determines whether another instance of the DecimalDegreeInfo is equal to the current instance.
        /// </summary>
        /// <param name="compareObj">The specified DecimalDegreeInfo to compare with the current instance.</param>
        /// <returns>True if other value of DecimalDegreeInfo is equal; otherwise False.</returns>
        private bool Equals(DecimalDegreeInfo compareObj)
        {
            // Seconds are compared exactly as doubles, so values that differ only by rounding
            // noise are treated as unequal.
            return (this.degrees == compareObj.degrees) && (this.seconds == compareObj.seconds) && (this.minutes == compareObj.minutes);
        }

        /// <summary>
        /// Converts the decimal degree in DMS format to a decimal value in degrees.
        /// </summary>
        /// <param name="degrees">The degree of the decimal degree to be converted</param>
        /// <param name="minutes">The minutes of the decimal degree to be converted</param>
        /// <param name="seconds">The seconds of the decimal degree to be converted</param>
        /// <returns>The decimal degree after converted</returns>
        private static double DmsToDD(int degrees, int minutes, double seconds)
        {
            double dd;
            double minuteFraction = (double)minutes + (seconds / 60);

            if (degrees >= 0)
            {
                // For negative degrees the minute fraction is subtracted, so -12º 30' gives -12.5.
                // When degrees are 0, the sign is carried by minutes and seconds.
                dd = (double)degrees + minuteFraction / 60;
            }
            else
            {
                dd = (double)degrees - minuteFraction / 60;
            }

            return dd;
        }

        /// <summary>
        /// Placeholder for validating the given degree, minute, seconds; currently accepts all values.
        /// </summary>
        /// <param name="degrees">The decimal degree to be checked for validity</param>
        /// <param name="minutes">The decimal degree to be checked for validity</param>
        /// <param name="seconds">The decimal degree to be checked for validity</param>
        private static void Validate(int degrees, int minutes, double seconds)
        {
        }

        /// <summary>
        /// Returns -1 when any part of the value is negative; otherwise 1.
        /// </summary>
        /// <param name="dms">The value whose sign is returned</param>
        /// <returns>-1 or 1</returns>
        private static int SignOf(DecimalDegreeInfo dms)
        {
            return (dms.degrees < 0 || dms.minutes < 0 || dms.seconds < 0.0) ? -1 : 1;
        }
        #endregion
    }
}

/*
 * Converts an integer written in one base from 2 to 36 into its text in another such base, passing
 * through a double on the way. The input is first parsed to a double, either by the invariant
 * decimal parser or by summing each digit's value times a power of the source base. That double is
 * then printed with the default formatter, or turned into digits by repeated division with any
 * fraction dropped. Failures come back as text rather than exceptions: "Error" for an out-of-range
 * base, blank input or a bad digit, and the exception message for anything thrown during
 * conversion.
 */
namespace NorvoTix.MapKit.Layers
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Cross tool of multi-system.
    /// </summary>
    internal class HexConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HexConverter"/> class. 
        /// </summary>
        private HexConverter()
        {
        }

        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="fromBase">Source of base system.</param>
        /// <param name="toBase">Destination of base system.</param>
        /// <param name="value">Value.</param>
        /// <returns>Resulting string.</returns>
        public static string Convert(string value, int fromBase, int toBase)
        {
            string retVal = "Error";
            string strBaseChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // Upper-casing lets lower-case letter digits match the upper-case digit table, so "1f"
            // and "1F" read alike.
            value = value.ToUpper();

            if ((fromBase >= 2) && (fromBase <= 36) && (toBase >= 2))
            {
                if (toBase <= 36)
                {
                    if (value.Trim().Length != 0)
                    {
                        // When the two bases match, the upper-cased input is returned as is, with
                        // no check of its digits against the base.
                        if (fromBase != toBase)
                        {
                            double dec = 0;

                            try
                            {
                                if (fromBase == 10)
                                {
                                    // Only a decimal source goes through double.Parse, so only it
                                    // accepts a sign or a fraction; in any other base a '-' or '.'
                                    // is not in the digit table and yields "Error".
                                    dec = double.Parse(value, NumberFormatInfo.InvariantInfo);
                                }
                                else
                                {
                                    char[] chars = value.ToCharArray();
                                    // pow starts at the digit count and is decremented before use,
                                    // so the first character is weighted by base^(length-1) and
                                    // the last by base^0; for "1F" in base 16 that is 1*16 + 15*1
                                    // = 31.
                                    int pow = chars.Length;

                                    for (int i = 0; i < chars.Length; i++)
                                    {
                                        int curValue = strBaseChars.IndexOf(chars[i]);
                                        if ((curValue < 0) || (curValue > (fromBase - 1)))
                                        {
                                            return retVal;
                                        }

                                        pow--;
                                        dec += (curValue * Math.Pow(fromBase, pow));
                                    }
                                }

                                if (toBase == 10)
                                {
                                    // The bases differ on this path, so the source is not decimal
                                    // and dec is a whole-number sum of digit terms.
                                    retVal = dec.ToString();
                                }
                                else
                                {
                                    retVal = string.Empty;
                                    bool negative = dec < 0;
                                    // The fraction is dropped and the sign set aside so the
                                    // remainder loop works on a non-negative whole number; e.g.
                                    // "-12.7" in base 10 becomes 12 with negative set.
                                    dec = Math.Abs(Math.Truncate(dec));
                                    while (dec > 0)
                                    {
                                        // Each pass takes the lowest digit and prepends it: 31 to
                                        // base 16 gives remainder 15 ("F") and leaves 1, then
                                        // remainder 1, producing "1F".
                                        int intRem = (int)(dec % toBase);

                                        dec = (dec - intRem) / toBase;
                                        retVal = strBaseChars.Substring(intRem, 1) + retVal;
                                    }

                                    // A value that truncates to zero leaves the loop with no
                                    // digits, so "0" is emitted without a sign, even for an input
                                    // such as "-0.5".
                                    if (retVal.Length == 0)
                                    {
                                        retVal = "0";
                                    }
                                    else if (negative)
                                    {
                                        retVal = "-" + retVal;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions such as a FormatException from double.Parse become
                                // the returned string, so the caller gets text in every case.
                                retVal = ex.Message;
                            }
                        }
                        else
                        {
                            retVal = value;
                        }
                    }
                }
            }

            return retVal;
        }
    }
}

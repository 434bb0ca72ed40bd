/*
 * Parses a one-operator text expression such as "Population >= 1000" into a column name, a literal
 * value and a comparison delegate, then tests features against it. Setting FilterExpression runs
 * Update, which picks the operator and calls GetConditionFunc to build the delegate. Match later
 * reads those three stored pieces and looks the column up in the feature's FieldValues. Until an
 * expression containing a supported operator is set, the delegate stays null and every feature
 * matches.
 */
using System;
using System.Linq;
using NorvoTix.MapKit.Geometries;

namespace NorvoTix.MapKit.Layers
{
    public class DataFilter
    {
        #region Fields

        /// <summary>
        /// Order matters: Update takes the first operator the expression contains, so "&gt;=" and
        /// "&lt;=" are listed before "&gt;" and "&lt;". Otherwise "a &gt;= 5" would split on "&gt;"
        /// and leave "= 5" as the value.
        /// </summary>
        private static readonly string[] supportConditions = new string[] { "==", "!=", ">=", "<=", "<", ">" };
        private string value;
        private string columnName;
        private string filterExpression;
        private Func<string, string, bool> condition;

        #endregion
        #region Constructors

        public DataFilter(string filterExpression)
        {
            FilterExpression = filterExpression;
        }

        #endregion
        #region Properties

        public string FilterExpression
        {
            get { return filterExpression; }
            set
            {
                // Skips re-parsing an unchanged expression. As a result, a null expression passed
                // to the constructor never reaches Update, so the filter stays empty and matches
                // everything.
                if (filterExpression == value) return;
                filterExpression = value;
                Update(filterExpression);
            }
        }

        public string ColumnName
        {
            get { return columnName; }
        }

        #endregion
        #region Methods

        public virtual bool Match(Feature feature)
        {
            // A filter with no operator, no value or no column accepts every feature, while a real
            // condition rejects a feature that lacks the column. The field value is compared
            // untrimmed against the trimmed literal.
            if (condition == null) return true;
            if (string.IsNullOrEmpty(value)) return true;
            if (string.IsNullOrEmpty(columnName)) return true;
            if (!feature.FieldValues.ContainsKey(columnName)) return false;
            return condition(feature.FieldValues[columnName], value);
        }

        private void Update(string filterExpression)
        {
            foreach (string support in supportConditions)
            {
                if (filterExpression.Contains(support))
                {
                    // Splitting "Name == a == b" yields three parts; only the first and last are
                    // kept, giving column "Name" and value "b".
                    var links = filterExpression.Split(new string[] { support }, StringSplitOptions.None);
                    this.columnName = links.FirstOrDefault().Trim();
                    this.value = links.LastOrDefault().Trim();
                    this.condition = GetConditionFunc(support);
                    return;
                }
            }
        }

        private Func<string, string, bool> GetConditionFunc(string condition)
        {
            Func<string, string, bool> func = null;
            switch (condition)
            {
                case "==":
                    // Equality is an ordinal string comparison, so "5" and "5.0" are not equal.
                    func = (source, target) => source == target;
                    break;
                case "!=":
                    func = (source, target) => source != target;
                    break;
                case "<=":
                    func = (source, target) =>
                    {
                        // Numeric operators parse both sides with the invariant culture, so
                        // "1,000.5" reads as 1000.5. If either side is not a number the lambda
                        // returns true, so such a feature passes instead of being dropped. For
                        // example, with "<= 1000", the field "250" returns true and the field
                        // "n/a" also returns true.
                        double sourceValue = 0;
                        double targetValue = 0;
                        if (!double.TryParse(source, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out sourceValue) ||
                            !double.TryParse(target, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out targetValue)) return true;
                        return sourceValue <= targetValue;
                    };
                    break;
                case ">=":
                    func = (source, target) =>
                    {
                        double sourceValue = 0;
                        double targetValue = 0;
                        if (!double.TryParse(source, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out sourceValue) ||
                            !double.TryParse(target, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out targetValue)) return true;
                        return sourceValue >= targetValue;
                    };
                    break;
                case "<":
                    func = (source, target) =>
                    {
                        double sourceValue = 0;
                        double targetValue = 0;
                        if (!double.TryParse(source, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out sourceValue) ||
                            !double.TryParse(target, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out targetValue)) return true;
                        return sourceValue < targetValue;
                    };
                    break;
                case ">":
                    func = (source, target) =>
                    {
                        double sourceValue = 0;
                        double targetValue = 0;
                        if (!double.TryParse(source, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out sourceValue) ||
                            !double.TryParse(target, System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo, out targetValue)) return true;
                        return sourceValue > targetValue;
                    };
                    break;
            }
            return func;
        }

        #endregion
    }
}

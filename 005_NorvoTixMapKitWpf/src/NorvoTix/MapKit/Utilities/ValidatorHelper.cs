/*
 * Validates the license, reuses the result for under ten minutes, and can place warning and
 * attribution views on a WPF panel. ChecklLicense calls ValidateLicense, and each fresh lookup
 * sets two static flags that tell ChecklLicense which views to rebuild. ChecklLicense clears a
 * flag once it acts on it, and the flags are static, so the first panel checked after a refresh
 * uses them up. SetInformationText shows the trial expiry phrase in red inside either view's text.
 */
using NorvoTix.MapKit.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows;

namespace NorvoTix.MapKit.Utilities
{
    internal static class ValidatorHelper
    {
        /// <summary>
        /// Set when a fresh lookup's status differs from the cached one; cleared only after a
        /// warning view is added.
        /// </summary>
        private static bool hasWarningAndReset;
        /// <summary>
        /// Set by every fresh lookup and cleared after the attribution views are replaced, even
        /// when there is no attribution text.
        /// </summary>
        private static bool hasAttributionAndReset;
        /// <summary>
        /// Cached result paired with its lookup time as an OLE Automation date plus cacheMinute;
        /// null before the first lookup.
        /// </summary>
        private static Tuple<LicenseResult, double> _licenseCache;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LicenseResult ChecklLicense(Panel displayPanel = null)
        {
            var result = ValidateLicense();
            // A handled result returns at once, skipping the exception check and any panel
            // changes.
            if (result.IsHandled)
            {
                return result;
            }
            if (result.Exception != null)
            {
                throw result.Exception;
            }

            // With no panel the method only validates, and both flags stay set for a later call
            // that passes one.
            if (displayPanel == null) return result;

            var warningText = LicenseHelper.GetWaterMark(result.Status);
            // The warning view is replaced only when there is text and the status changed;
            // otherwise any existing warning view stays.
            if (!string.IsNullOrEmpty(warningText) && hasWarningAndReset)
            {
                // Removes earlier warning views so this path leaves at most one in the panel.
                RemoveItemsOfType<Wpf.LicenseWarningView>(displayPanel);
                var warningControl = CreateWarningMessageControl(warningText, LicenseHelper.GetWaterMark(result.Status));
                warningControl.Status = result.Status;
                displayPanel.Children.Add(warningControl);
                hasWarningAndReset = false;
            }

            var attributionText = LicenseHelper.GetWaterMark(result.Status);

            // Attribution views are removed whenever the flag is set and re-added only for
            // non-empty text, so empty text just clears them.
            if (hasAttributionAndReset)
            {
                RemoveItemsOfType<Wpf.LicenseAttributionView>(displayPanel);
                if (!string.IsNullOrEmpty(attributionText))
                {
                    displayPanel.Children.Add(CreateAttribuitonControl(attributionText));
                }
                hasAttributionAndReset = false;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveItemsOfType<T>(Panel displayPanel)
            where T : FrameworkElement
        {
            // The index advances only when nothing is removed, because a removal shifts later
            // children down. E.g. for [A, W, W, B] with W matching, i=1 removes both Ws in turn,
            // then moves on to B.
            int i = 0;
            while (i < displayPanel.Children.Count)
            {
                if (displayPanel.Children[i] is T warningControl)
                {
                    displayPanel.Children.Remove(warningControl);
                }
                else i++;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static LicenseResult ValidateLicense()
        {
              // The offset is added when storing and subtracted when reading, so the two cancel
              // and the lookup time is recovered.
              int cacheMinute = 9527;
            if (_licenseCache != null)
            {
                var span = DateTime.Now.Subtract(DateTime.FromOADate(_licenseCache.Item2 - cacheMinute));
                // A hit leaves the flags untouched. E.g. a lookup stored at 10:00 is reused at
                // 10:09, and a new lookup happens at 10:10.
                if (span.TotalMinutes < 10)
                {
                    return _licenseCache.Item1;
                }
            }
            var result = LicenseHelper.GetLicenseResult();

            // On the first lookup the cached status is null, so the comparison is true and the
            // warning view gets built.
            hasWarningAndReset = result.Status != _licenseCache?.Item1.Status;
            hasAttributionAndReset = true;
            // Stores the current time plus the same offset that the read above subtracts.
            _licenseCache = new Tuple<LicenseResult, double>(
                result, DateTime.Now.ToOADate() + cacheMinute);
            return _licenseCache.Item1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Wpf.LicenseAttributionView CreateAttribuitonControl(string attributionText)
        {
            var attributionControl = new Wpf.LicenseAttributionView();
            attributionControl.VerticalAlignment = VerticalAlignment.Bottom;
            attributionControl.HorizontalAlignment = HorizontalAlignment.Right;
            SetInformationText(attributionText, attributionControl.Information.FontSize, attributionControl.Information);
            return attributionControl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Wpf.LicenseWarningView CreateWarningMessageControl(string warningText, string reminderText)
        {
            var warningControl = new Wpf.LicenseWarningView();

            warningControl.Width = 300;
            warningControl.HorizontalAlignment = HorizontalAlignment.Center;
            warningControl.VerticalAlignment = VerticalAlignment.Center;

            warningControl.Title.Text = warningText;
            SetInformationText(reminderText, warningControl.Information.FontSize, warningControl.Information);
            return warningControl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetInformationText(string warningText, double fontSize, TextBlock titleControl)
        {

            // The phrase uses LicenseHelper.TrialDays, and splitting on it shows whether the text
            // contains it.
            string expirMsg = string.Format("expire in {0} days", LicenseHelper.TrialDays);
            var parts = warningText.Split(new string[] {(expirMsg)}, StringSplitOptions.None);
            TextBlock docTextBlock = null;
            // Two or more parts mean the phrase occurs, so a red, wrapping TextBlock is prepared
            // to show it.
            if (parts.Length >= 2)
            {
                docTextBlock = new TextBlock();
                docTextBlock.FontSize = fontSize;
                docTextBlock.TextWrapping = TextWrapping.WrapWithOverflow;
                docTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(255, 0, 0));
                docTextBlock.Text = expirMsg;
            }
            if (docTextBlock != null)
            {
                // Adds to any existing inlines the text before the phrase, the red phrase, and the
                // text after. E.g. if TrialDays were 30, "Trial will expire in 30 days." becomes
                // "Trial will ", red phrase, ".".
                titleControl.Inlines.Add(parts.FirstOrDefault());
                titleControl.Inlines.Add(docTextBlock);
                titleControl.Inlines.Add(parts.LastOrDefault());
            
            }
            else
            {
                // Without the phrase, the whole text is set as plain Text.
                titleControl.Text = warningText;
            }
        
        }
    }
}

/*
 * Throws ArgumentNullException for a null argument, naming the parameter and formatting the
 * resource message with that name.
 */
using System;
using NorvoTix.MapKit.Symbologies;
using NorvoTix.MapKit.WebApi.Properties;

namespace NorvoTix.MapKit.WebApi
{
    static class ValidatorHelper
    {
        public static void CheckParameterIsNotNull(object objectToTest, string parameterName)
        {
            if (objectToTest == null)
            {
                throw new ArgumentNullException(parameterName, string.Format(Properties.Resources.ParameterIsNull, parameterName));
            }
        }
    }
}

/*
 * Resolves the pm argument into a ProjectionMeridians entry. A known ID is taken from the table.
 * An unknown value that converts to a non-zero number or starts with '0' becomes a new entry whose
 * ID and definition are both the value itself. Otherwise Meri stays null, as it also does when pm
 * is missing or empty.
 */
using System.Collections.Generic;

using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// The structure represent the meridian parameters
    /// </summary>
    internal class Meridian
    {
        private ProjectionMeridians meridian;

        private Dictionary<string, ProjectionMeridians> meridiansList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Meridian(Dictionary<string, string> args, 
                          Dictionary<string, ProjectionMeridians> meridiansList, ref int pj_Error)
        {
            this.meridiansList = meridiansList;
            string id = GetMeridianID(args);

            if (string.IsNullOrEmpty(id))
            {
                meridian = null;
            }
            else
            {
                this._InitMeridian(id, ref pj_Error);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMeridianID(Dictionary<string, string> args)
        {
            string value = "";

            if (args.ContainsKey("pm"))
            {
                value = args["pm"];
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _InitMeridian(string id, ref int pj_Error)
        {

            if (meridiansList.ContainsKey(id) )
            {
                meridian = meridiansList[id];
            }
            double val = ComFunc.Dmstor(id, ref pj_Error);

            if (!meridiansList.ContainsKey(id))
            {
                // The leading '0' test accepts values such as "0", which convert to 0.0 and would
                // otherwise be rejected.
                if (0.0 != val  || (id.ToCharArray()[0] == '0' ))
                {
                    meridian = new ProjectionMeridians(id, id);
                }
            }
        }
     
        internal ProjectionMeridians Meri
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return meridian; }
        }
    }
}

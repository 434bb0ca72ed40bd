using System.Collections.Generic;

using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// The structure represent the unit parameters
    /// </summary>
    internal class ProjUnit
    {
        private ProjectionUnit unit;

        private Dictionary<string, ProjectionUnit> unitsList;

        /// <summary>
        /// Resolves the units argument to a table entry. An absent or empty units leaves
        /// CurrentUnit null; an id the table lacks throws, as PROJ rejects an unknown unit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProjUnit(Dictionary<string, string> args,
                          Dictionary<string, ProjectionUnit> unitsList)
        {
            this.unitsList = unitsList;
            string id = GetUnitID(args);

            if (string.IsNullOrEmpty(id))
            {
                unit = null;
            }
            else
            {
                unit = this.unitsList[id];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetUnitID(Dictionary<string, string> args)
        {
            string value = "";

            if (args.ContainsKey("units"))
            {
                value = args["units"];
            }

            return value;
        }

        internal ProjectionUnit CurrentUnit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return unit; }
        }
    }
}

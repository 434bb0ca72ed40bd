using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
    /// <summary>
    /// Creates the projection object that the proj argument names.
    /// </summary>
    internal class Proj
    {
        private Dictionary<string, string> pj_List;

        private ProjType projObj;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Proj(Dictionary<string, string> pj_List)
        {
            this.pj_List = pj_List;
        }

        /// <summary>
        /// Maps the PROJ name ("merc", "gn_sinu") to the table id ("Merc", "Gn_sinu") without
        /// regard to case and asks DataInstance for the class. An unknown name leaves ProjObj null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void _InitProj(Dictionary<string, string> args)
        {
            string name = "";
            if (args.ContainsKey("proj"))
            {
                name = args["proj"];
            }

            projObj = null;
            foreach (string id in pj_List.Keys)
            {
                if (string.Equals(id, name, StringComparison.OrdinalIgnoreCase))
                {
                    projObj = new DataInstance().GetProjType(id, pj_List[id], pj_List);
                    break;
                }
            }
        }

        internal ProjType ProjObj
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return projObj; }
        }
    }
}

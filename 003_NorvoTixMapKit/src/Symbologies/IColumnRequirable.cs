/*
 * Lets an object report, as a collection, the column names it needs.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Symbologies {

    public interface IColumnRequirable
    {
        Collection<string> GetRequiredColumns();
    }
}

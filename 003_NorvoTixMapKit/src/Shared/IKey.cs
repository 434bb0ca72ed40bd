/*
 * Exposes a string key for the implementing object.
 */
using System.Diagnostics.CodeAnalysis;

namespace NorvoTix.MapKit.Shared
{
    public interface IKey
    {
        string GetKey();
    }
}

/*
 * Contract for restoring an object from an XElement and saving it as one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
namespace NorvoTix.MapKit.Shared
{
    public interface IStorable
    {
        void LoadFromXml(XElement state);

        XElement SaveAsXml();
    }
}

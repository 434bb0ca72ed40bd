/*
 * Exposes replaceable delegates that convert arbitrary content to and from XML elements.
 */
using System;
using System.Xml.Linq;

namespace NorvoTix.MapKit.Wpf
{
    public interface IStorableUI
    {
        Func<object, XElement> SaveContentFunc { get; set; }

        Func<XElement, object> LoadContentFunc { get; set; }
    }
}

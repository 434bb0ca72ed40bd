/*
 * Internal angular unit contract that adds a settable radians-per-unit factor to unit info.
 */
using System.Diagnostics.CodeAnalysis;
using ProjNet.CoordinateSystems;

namespace NorvoTix.MapKit.Topologies {
    internal interface IAngularUnit : IUnit, IInfo {

        double RadiansPerUnit { get; set; }
    }
}

/*
 * Exposes a WMS map source as a service layer: the constructor creates a WmsSource for the given
 * address, hands it to the base class and keeps a typed reference to it. Each property reads and
 * writes straight through to that source, and the bound is taken from it as well.
 */
namespace NorvoTix.MapKit.Layers
{
	#region 引用命名空间

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using Geometries;


	#endregion

	public partial class WmsLayer : ServiceLayer
  {
    #region 构造函数

    /// <summary>
    /// Chains to the constructor that takes the service address, passing null.
    /// </summary>
    public WmsLayer()
      : this(null)
    {
    }

    public WmsLayer(Uri uri)
      : base(new WmsSource(uri))
    {
      // The cast assumes Source returns the object given to the base constructor; any other type
      // throws InvalidCastException here.
      wmsSource = (WmsSource)Source;
    }

    #endregion

    #region 字段

    private WmsSource wmsSource;

    #endregion

    #region 属性

    public Uri Uri
    {
      get { return wmsSource.Uri; }
      // Setters write only when the value differs, so assigning the current value never reaches
      // the source's setter; Uri and Version compare by value through their overloaded !=
      // operators.
      set
      {
        if (wmsSource.Uri != value)
        {
          wmsSource.Uri = value;
        }
      }
    }

    public string Crs
    {
      get { return wmsSource.Crs; }
      set
      {
        if (wmsSource.Crs != value)
        {
          wmsSource.Crs = value;
        }
      }
    }

    public string Verb
    {
      get { return wmsSource.Verb; }
      set
      {
        if (wmsSource.Verb != value)
        {
          wmsSource.Verb = value;
        }
      }
    }

    public string Format
    {
      get { return wmsSource.Format; }
      set
      {
        if (wmsSource.Format != value)
        {
          wmsSource.Format = value;
        }
      }
    }

    public Version Version
    {
      get { return wmsSource.Version; }
      set
      {
        if (wmsSource.Version != value)
        {
          wmsSource.Version = value;
        }
      }
    }

    public bool IsTransparent
    {
      get { return wmsSource.IsTransparent; }
      set
      {
        if (wmsSource.IsTransparent != value)
        {
          wmsSource.IsTransparent = value;
        }
      }
    }

    public WmsAxisOrder AxisOrder
    {
      get { return wmsSource.AxisOrder; }
      set
      {
        if (wmsSource.AxisOrder != value)
        {
          wmsSource.AxisOrder = value;
        }
      }
    }

    /// <summary>
    /// Layers, Styles and Parameters return the source's own collections, so edits made through
    /// them change the source directly and bypass the compare-before-write guard.
    /// </summary>
    public Collection<string> Layers
    {
      get { return wmsSource.Layers; }
    }

    public Collection<string> Styles
    {
      get { return wmsSource.Styles; }
    }

    public Dictionary<string, string> Parameters
    {
      get { return this.wmsSource.Parameters; }
    }

    #endregion

    public override GeoBound GetBound()
    {
      return this.wmsSource.GetBound();
    }
  }
}

/*
 * Loads one of several embedded XML resource tables, chosen by dirName, and exposes the elements
 * named resourceName for lookup by attribute value. The constructor stores both names and runs
 * Init, which picks the byte array, parses it into an XDocument and caches the matching
 * descendants in nodeList. NodeList and GetElementFromKyeword then read only that cached list, so
 * both rely on construction having finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using System.Runtime.CompilerServices;

namespace NorvoTix.MapKit.Layers
{
	internal class BaseInfoExtra
	{
		#region == Field ==
		private string dirName;
		private string resourceName;
		private ResourceManager resourceManager;
		private XDocument xdoc;
		private List<XElement> nodeList;
		#endregion

		#region == .ctor ==
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal BaseInfoExtra(string dirName, string resourceName)
		{
			this.dirName = dirName;
			this.resourceName = resourceName;
			this.resourceManager = new ResourceManager(typeof(Resources));
			if (!Init()) {
				// Construction fails here rather than yield an instance without a node list.
				throw new XmlException("Xml node list is not loaded.");
			}
		}
		#endregion

		#region == Properties ==
		internal List<XElement> NodeList {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return nodeList; }
		}
		#endregion

		#region == Methods ==
		/// <summary>
		/// 指定パスのファイルが存在するかチェックする。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool FileExists()
		{
			bool flag = false;

			if (File.Exists(dirName)) flag = true;

			return flag;
		}

		/// <summary>
		/// ファイルの読み込みを行う。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool Init()
		{
			bool flag = false;

			byte[] resDataBuf = null;
			// dirName is upper-cased before each comparison, so "proj", "Proj" and "PROJ" all
			// select Resources.Proj; any other value leaves resDataBuf null.
			if (string.Equals(dirName.ToUpperInvariant(),"PROJ")) {
				resDataBuf = Resources.Proj;
			} else if (string.Equals(dirName.ToUpperInvariant(),"DATUMS")) {
				resDataBuf = Resources.Datums;
			} else if (string.Equals(dirName.ToUpperInvariant(),"ELLPS")) {
				resDataBuf = Resources.Ellps;
			} else if (string.Equals(dirName.ToUpperInvariant(),"MERIDIANS")) {
				resDataBuf = Resources.Meridians;
			} else if (string.Equals(dirName.ToUpperInvariant(),"UNIT")) {
				resDataBuf = Resources.Unit;
			}
			// An empty or null buffer skips parsing and leaves xdoc unset.
			if (resDataBuf != null && 0 < resDataBuf.Length) {
				using (var stream = new MemoryStream(resDataBuf)) {
					xdoc = XDocument.Load(stream);
				}
			}
			// Descendants matches by element name at any depth, keeping document order.
			nodeList = xdoc.Descendants(resourceName).ToList();
			if (nodeList != null) flag = true;

			return flag;
		}

		/// <summary>
		/// XDocument.Descendants(resourceName)から指定の属性名・属性値のXElementを取得する。
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal XElement GetElementFromKyeword(string attribute, string attributeValue)
		{
			XElement xel = null;
			// The loop never breaks, so the last match wins: two nodes with code="x" return the
			// second. No match returns null.
			foreach (XElement child in nodeList) {
				// Each node needs the attribute, since Attribute returns null when it is missing.
				if (child.Attribute(attribute).Value == attributeValue) {
					xel = child;
				}
			}
			return xel;
		}
		#endregion
	}
}

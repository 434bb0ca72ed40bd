/*
 * Holds named map scale values as name-to-double pairs keyed by name, and starts with fourteen
 * defaults running from World down to Streets. Typed properties read and write those entries by
 * fixed name through the Constants helpers, LoadFromXml replaces the whole set from saved XML, and
 * SaveAsXml writes the fourteen named levels back out. Both directions of the XML round trip
 * format and parse numbers without regard to culture, so a saved finite value reloads unchanged
 * whatever the thread culture is.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

using MapKit.Core.Shared.Shared;
using NorvoTix.MapKit.Shared;

namespace NorvoTix.MapKit.Layers
{
    public class ScaleLevels : KeyedCollection2<KeyValuePair<string, double>>, IStorable
    {
        /// <summary>
        /// Construction fills in the fourteen defaults, so a new instance is never empty.
        /// </summary>
        public ScaleLevels()
        {
            this.InitScaleLevels();
        }

        /// <summary>
        /// Each level property gets and sets the entry of the same name through Constants. What
        /// happens when that name is missing, for example after loading XML that lacks it, depends
        /// on those helpers.
        /// </summary>
        public double World
        {
            get { return Constants.GetNamedDoubleValue(this, "World"); }
            set { Constants.SetNamedDoubleValue(this, "World", value); }
        }

        public double Continent
        {
            get { return Constants.GetNamedDoubleValue(this, "Continent"); }
            set { Constants.SetNamedDoubleValue(this, "Continent", value); }
        }

        public double Countries
        {
            get { return Constants.GetNamedDoubleValue(this, "Countries"); }
            set { Constants.SetNamedDoubleValue(this, "Countries", value); }
        }

        public double Country
        {
            get { return Constants.GetNamedDoubleValue(this, "Country"); }
            set { Constants.SetNamedDoubleValue(this, "Country", value); }
        }

        public double States
        {
            get { return Constants.GetNamedDoubleValue(this, "States"); }
            set { Constants.SetNamedDoubleValue(this, "States", value); }
        }

        public double State
        {
            get { return Constants.GetNamedDoubleValue(this, "State"); }
            set { Constants.SetNamedDoubleValue(this, "State", value); }
        }

        public double Counties
        {
            get { return Constants.GetNamedDoubleValue(this, "Counties"); }
            set { Constants.SetNamedDoubleValue(this, "Counties", value); }
        }

        public double County
        {
            get { return Constants.GetNamedDoubleValue(this, "County"); }
            set { Constants.SetNamedDoubleValue(this, "County", value); }
        }

        public double MetropolitanArea
        {
            get { return Constants.GetNamedDoubleValue(this, "MetropolitanArea"); }
            set { Constants.SetNamedDoubleValue(this, "MetropolitanArea", value); }
        }

        public double Cities
        {
            get { return Constants.GetNamedDoubleValue(this, "Cities"); }
            set { Constants.SetNamedDoubleValue(this, "Cities", value); }
        }

        public double City
        {
            get { return Constants.GetNamedDoubleValue(this, "City"); }
            set { Constants.SetNamedDoubleValue(this, "City", value); }
        }

        public double Town
        {
            get { return Constants.GetNamedDoubleValue(this, "Town"); }
            set { Constants.SetNamedDoubleValue(this, "Town", value); }
        }

        public double Neighborhood
        {
            get { return Constants.GetNamedDoubleValue(this, "Neighborhood"); }
            set { Constants.SetNamedDoubleValue(this, "Neighborhood", value); }
        }

        public double Streets
        {
            get { return Constants.GetNamedDoubleValue(this, "Streets"); }
            set { Constants.SetNamedDoubleValue(this, "Streets", value); }
        }

        /// <summary>
        /// Public reset that discards every current entry, whether loaded or custom, and restores
        /// the defaults.
        /// </summary>
        public void InitScaleLevels()
        {
            this.LoadDefaultValue();
        }

        /// <summary>
        /// Replaces the contents from an element in the shape SaveAsXml produces.
        /// </summary>
        public void LoadFromXml(XElement state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            // This is an ordinal, case-sensitive comparison of the local name only, so a namespace
            // on the root element does not affect the check.
            if (String.CompareOrdinal(state.Name.LocalName, XmlWriterUtility.EleStScaleLevels) != 0)
            {
                throw new ArgumentException("The scale levels state is not correct.");
            }

            // The collection is cleared before any child is read, so a bad child further down
            // throws with the collection already emptied or only partly refilled.
            this.Clear();
            // Only direct children with the level element name are read, and other children are
            // ignored. Names are not checked against the fourteen known levels, so unknown names
            // are added and missing levels stay absent.
            foreach (XElement scale in state.Elements(XmlWriterUtility.EleStScaleLevel))
            {
                // Attribute returns null when the attribute is absent, so a child without a name
                // attribute throws NullReferenceException here.
                string name = scale.Attribute(XmlWriterUtility.AttStName).Value;
                // Because parsing uses the invariant culture, "0.5" reads as one half on any
                // thread culture; text that is not a number throws FormatException.
                double value = Convert.ToDouble(scale.Attribute(XmlWriterUtility.AttStValue).Value, CultureInfo.InvariantCulture);

                this.Add(new KeyValuePair<string, double>(name, value));
            }
        }

        /// <summary>
        /// Writes only the fourteen fixed names, in a fixed order, and reads each value through its
        /// typed property. Entries added under any other name are not saved, so loading this output
        /// restores exactly these fourteen. The XAttribute constructor formats each double without
        /// regard to culture.
        /// </summary>
        public XElement SaveAsXml()
        {
            return new XElement(
                XmlWriterUtility.EleStScaleLevels,
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "World"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.World)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Continent"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Continent)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Countries"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Countries)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Country"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Country)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "States"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.States)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "State"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.State)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Counties"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Counties)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "County"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.County)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "MetropolitanArea"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.MetropolitanArea)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Cities"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Cities)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "City"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.City)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Town"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Town)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Neighborhood"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Neighborhood)),
                new XElement(
                    XmlWriterUtility.EleStScaleLevel,
                    new XAttribute(XmlWriterUtility.AttStName, "Streets"),
                    new XAttribute(XmlWriterUtility.AttStValue, this.Streets)));
        }

        /// <summary>
        /// Uses the pair's name as the key that the keyed base collection indexes each item by.
        /// </summary>
        protected override string GetKeyForItem(KeyValuePair<string, double> item)
        {
            return item.Key;
        }

        /// <summary>
        /// Clearing first means a second call, through InitScaleLevels, leaves exactly these
        /// fourteen entries instead of adding them again.
        /// </summary>
        private void LoadDefaultValue()
        {
            this.Clear();
            // The values descend from World to Streets, and each one is roughly a half or a
            // quarter of the one before it; for example, Continent at 147,647,946.5 is about half
            // of World at 295,295,894, and Countries at about 36.9 million is about a quarter of
            // Continent.
            this.Add(new KeyValuePair<string, double>("World", 2.95295894E+008));
            this.Add(new KeyValuePair<string, double>("Continent", 1.476479465E+008));
            this.Add(new KeyValuePair<string, double>("Countries", 3.6911985875E+007));
            this.Add(new KeyValuePair<string, double>("Country", 1.84559924375E+007));
            this.Add(new KeyValuePair<string, double>("States", 9.22799571875E+006));
            this.Add(new KeyValuePair<string, double>("State", 4.613997359375E+006));
            this.Add(new KeyValuePair<string, double>("Counties", 2.3069981796875E+006));
            this.Add(new KeyValuePair<string, double>("County", 576748.794921875));
            this.Add(new KeyValuePair<string, double>("MetropolitanArea", 144186.44873046875));
            this.Add(new KeyValuePair<string, double>("Cities", 72092.72436523438));
            this.Add(new KeyValuePair<string, double>("City", 36045.86218261719));
            this.Add(new KeyValuePair<string, double>("Town", 9010.715545654297));
            this.Add(new KeyValuePair<string, double>("Neighborhood", 4504.857772827148));
            this.Add(new KeyValuePair<string, double>("Streets", 2251.888545645));
        }
    }
}

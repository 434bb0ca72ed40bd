using System.Collections.ObjectModel;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;
using System.Xml.Linq;
using System.Collections.Generic;

namespace NorvoTix.MapKit.Symbologies
{
    /// <summary>
    /// Represents a single range of values and a collection of one or more styles used to draw features in cases where the styles vary with the range of values.
    /// </summary>
    /// <remarks>
    /// The style applies only if the feature's value falls within the range defined in the style.
    /// </remarks>
    public class ClassBreak : IStorable
    {
        private Collection<Style> styles;
        private double value;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorvoTix.MapKit.Symbologies.ClassBreak"/> class.
        /// </summary>
        public ClassBreak()
            : this(0, null)
        {
        }

        /// <summary>
        /// Create a class break instance with no styles.
        /// </summary>
        /// <param name="value">a class break's value.</param>
        public ClassBreak(double value)
            : this(value, null)
        {
        }

        /// <summary>
        ///  Create a class break instance.
        /// </summary>
        /// <param name="value">a class break's value.</param>
        /// <param name="styles">an enumerable that can enumerate class break's styles.</param>
        public ClassBreak(double value, IEnumerable<Style> styles)
        {
            this.value = value;
            // The class break owns its own collection, so later changes to the passed sequence do
            // not reach Styles.
            this.styles = new Collection<Style>();
            // A null styles argument leaves Styles empty rather than null, so Styles is never
            // null.
            if (styles != null)
            {
                styles.ForEach(s => 
                {
                    this.styles.Add(s);
                });
            }
        }


        /// <summary>
        /// Get a collection of styles associated with the class break.
        /// </summary>
        public Collection<Style> Styles
        {
            get { return styles; }
        }

        /// <summary>
        /// Get or set the class break's value.
        /// </summary>
        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Load the class break from the specified state.
        /// </summary>
        /// <param name="state">The state to load.</param>
        public void LoadFromXml(XElement state)
        {
            this.Value = StorageHelper.ReadDouble(state, "Value");
            // Loaded styles are added to the existing collection, so any styles already present
            // are kept alongside the loaded ones.
            StorageHelper.ReadCollection(state, "Styles", Styles, e => StorageHelper.LoadStorable<Style>(e));
        }

        /// <summary>
        /// Save the state representing the class break.
        /// </summary>
        /// <returns>A state of the class break.</returns>
        public XElement SaveAsXml()
        {
            // The element is named "ValueItem", and LoadFromXml reads the "Value" and "Styles"
            // children written below.
            var state = StorageHelper.CreateObjectRoot(this, "ValueItem");
            StorageHelper.AppendDouble(state, "Value", Value);
            // Each style is saved through its own storable form, so every style can be restored by
            // LoadStorable.
            StorageHelper.AppendEnumerable(state, "Styles", Styles, StorageHelper.SaveStorable);
            return state;
        }
    }
}

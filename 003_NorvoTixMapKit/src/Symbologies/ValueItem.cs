/*
 * Pairs one field value with the styles used to draw features that have that value, and writes
 * both to XML and reads them back under the same element names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using NorvoTix.MapKit.Shared;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Symbologies
{
    public class ValueItem : IStorable
    {
        private Collection<Style> styles;
        private string value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueItem(string value, params Style[] styles)
            : this(value, (IEnumerable<Style>)styles)
        {
        }

        /// <summary>
        /// No value and no styles; the storage code creates items this way before loading their
        /// state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueItem()
            : this(null)
        {
        }

        /// <summary>
        /// The styles are copied into a new collection owned by the item, so later changes to the
        /// caller's sequence do not reach it, and a null sequence leaves the collection empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ValueItem(string value, IEnumerable<Style> styles)
        {
            this.value = value;
            this.styles = new Collection<Style>();
            if (styles != null)
            {
                styles.ForEach(s => this.styles.Add(s));
            }
        }

        /// <summary>
        /// This returns the live collection, so callers add or remove styles on it directly.
        /// </summary>
        public Collection<Style> Styles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return styles; }
        }

        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return value; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.value = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadFromXml(XElement state)
        {
            // The element names "Value" and "Styles" must match those that SaveAsXml writes.
            this.Value = state.ReadText("Value");
            state.ReadCollection("Styles", this.Styles, StorageHelper.LoadStorable<Style>);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XElement SaveAsXml()
        {
            XElement root = StorageHelper.CreateObjectRoot(this, "ValueItem");
            root.AppendText("Value", Value);

            //styles           
            root.AppendEnumerable("Styles", Styles, StorageHelper.SaveStorable);
            return root;
        }
    }
}

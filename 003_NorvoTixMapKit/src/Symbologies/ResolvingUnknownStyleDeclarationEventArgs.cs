/*
 * Read-only event data holding a declaration name, its term text and the GeneralStyle it concerns,
 * so a handler can apply that declaration to the style.
 */
using System;

namespace NorvoTix.MapKit.Symbologies
{
    public class ResolvingUnknownStyleDeclarationEventArgs : EventArgs
    {
        readonly string declarationName;
        readonly string declarationTerm;
        /// <summary>
        /// This holds a reference to the style, so changes a handler makes reach that style object.
        /// </summary>
        readonly GeneralStyle style;

        public ResolvingUnknownStyleDeclarationEventArgs(string declarationName, string declarationTerm, GeneralStyle style)
        {
            this.declarationName = declarationName;
            this.declarationTerm = declarationTerm;
            this.style = style;
        }

        public string DeclarationName
        {
            get { return declarationName; }
        }

        public string DeclarationTerm
        {
            get { return declarationTerm; }
        }

        public GeneralStyle Style
        {
            get { return style; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NorvoTix.MapKit.Layers;
using NorvoTix.MapKit.Utilities;

namespace NorvoTix.MapKit.Geometries
{
    /// <summary>
    /// Reads geometries from Well-known Text, the counterpart of WktWriter. Type names are read
    /// in any case; an empty part is written "EMPTY" or, as WktWriter writes it, "()".
    /// </summary>
    internal class WktReader
    {
        private StreamTokenizer tokenizer;

        /// <summary>
        /// Set when the current token was looked at but not used, so the next read returns it again.
        /// </summary>
        private bool pushedBack;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public WktReader()
        {
        }

        /// <summary>
        /// Reads the geometry from its Well-known Text.
        /// </summary>
        /// <param name="wkt">the Well-known Text</param>
        /// <returns>the geometry</returns>
        /// <exception cref="ArgumentException">Thrown when the text is empty or malformed.</exception>
        /// <exception cref="NotSupportedException">Thrown when the geometry type is unknown.</exception>
        public Geometry Read(string wkt)
        {
            ValidationHelper.CheckStringIsNotNullOrEmpty(wkt, "wkt");

            using (var reader = new StringReader(wkt))
            {
                this.tokenizer = new StreamTokenizer(reader, true);
                this.pushedBack = false;
                var geometry = this.ReadGeometryTaggedText();
                if (this.NextToken() != TokenType.Eof)
                {
                    throw this.CreateParseException("the end of the text");
                }

                return geometry;
            }
        }

        private Geometry ReadGeometryTaggedText()
        {
            if (this.NextToken() != TokenType.Word)
            {
                throw this.CreateParseException("a geometry type");
            }

            string type = this.tokenizer.GetStringValue().ToUpperInvariant();
            switch (type)
            {
                case "POINT":
                    return this.ReadPointText();
                case "LINESTRING":
                    return new GeoLine(this.ReadCoordinatesText());
                case "LINEARRING":
                    return new GeoRing(this.ReadCoordinatesText());
                case "POLYGON":
                    return this.ReadPolygonText();
                case "MULTIPOINT":
                    return this.ReadMultiPointText();
                case "MULTILINESTRING":
                    return this.ReadMultiLineStringText();
                case "MULTIPOLYGON":
                    return this.ReadMultiPolygonText();
                case "GEOMETRYCOLLECTION":
                    return this.ReadGeometryCollectionText();
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "The geometry type '{0}' is not supported.", type));
            }
        }

        private GeoPoint ReadPointText()
        {
            // A point has no empty form here, because a GeoPoint is never empty.
            if (!this.ReadOpener())
            {
                throw this.CreateParseException("a coordinate");
            }

            var point = new GeoPoint(this.ReadNumber(), this.ReadNumber());
            this.ReadCloser();
            return point;
        }

        private List<GeoCoordinate> ReadCoordinatesText()
        {
            var coordinates = new List<GeoCoordinate>();
            if (this.ReadOpener())
            {
                do
                {
                    coordinates.Add(new GeoCoordinate(this.ReadNumber(), this.ReadNumber()));
                }
                while (this.ReadCommaOrCloser());
            }

            return coordinates;
        }

        private GeoPolygon ReadPolygonText()
        {
            // The first ring is the outer ring and the others are holes, in the order written.
            var polygon = new GeoPolygon();
            if (this.ReadOpener())
            {
                polygon.OuterRing = new GeoRing(this.ReadCoordinatesText());
                while (this.ReadCommaOrCloser())
                {
                    polygon.InnerRings.Add(new GeoRing(this.ReadCoordinatesText()));
                }
            }

            return polygon;
        }

        private GeoMultiPoint ReadMultiPointText()
        {
            // Both "MULTIPOINT((1 2),(3 4))" and the "MULTIPOINT(1 2,3 4)" that WktWriter writes
            // are read.
            var multiPoint = new GeoMultiPoint();
            if (this.ReadOpener())
            {
                do
                {
                    bool parenthesized = this.NextToken() == TokenType.Symbol && this.tokenizer.GetStringValue() == "(";
                    this.pushedBack = !parenthesized;
                    multiPoint.Points.Add(new GeoPoint(this.ReadNumber(), this.ReadNumber()));
                    if (parenthesized)
                    {
                        this.ReadCloser();
                    }
                }
                while (this.ReadCommaOrCloser());
            }

            return multiPoint;
        }

        private GeoMultiLine ReadMultiLineStringText()
        {
            var multiLine = new GeoMultiLine();
            if (this.ReadOpener())
            {
                do
                {
                    multiLine.Lines.Add(new GeoLine(this.ReadCoordinatesText()));
                }
                while (this.ReadCommaOrCloser());
            }

            return multiLine;
        }

        private GeoMultiPolygon ReadMultiPolygonText()
        {
            var multiPolygon = new GeoMultiPolygon();
            if (this.ReadOpener())
            {
                do
                {
                    multiPolygon.Polygons.Add(this.ReadPolygonText());
                }
                while (this.ReadCommaOrCloser());
            }

            return multiPolygon;
        }

        private GeometryCollection ReadGeometryCollectionText()
        {
            var geometryCollection = new GeometryCollection();
            if (this.ReadOpener())
            {
                do
                {
                    geometryCollection.Geometries.Add(this.ReadGeometryTaggedText());
                }
                while (this.ReadCommaOrCloser());
            }

            return geometryCollection;
        }

        /// <summary>
        /// Reads "(" and returns true when a list follows; "EMPTY" and "()" return false.
        /// </summary>
        private bool ReadOpener()
        {
            var tokenType = this.NextToken();
            if (tokenType == TokenType.Word && this.tokenizer.GetStringValue().ToUpperInvariant() == "EMPTY")
            {
                return false;
            }

            if (tokenType != TokenType.Symbol || this.tokenizer.GetStringValue() != "(")
            {
                throw this.CreateParseException("'(' or EMPTY");
            }

            if (this.NextToken() == TokenType.Symbol && this.tokenizer.GetStringValue() == ")")
            {
                return false;
            }

            this.pushedBack = true;
            return true;
        }

        private void ReadCloser()
        {
            if (this.NextToken() != TokenType.Symbol || this.tokenizer.GetStringValue() != ")")
            {
                throw this.CreateParseException("')'");
            }
        }

        /// <summary>
        /// Reads "," and returns true, or ")" and returns false.
        /// </summary>
        private bool ReadCommaOrCloser()
        {
            if (this.NextToken() == TokenType.Symbol)
            {
                if (this.tokenizer.GetStringValue() == ",")
                {
                    return true;
                }

                if (this.tokenizer.GetStringValue() == ")")
                {
                    return false;
                }
            }

            throw this.CreateParseException("',' or ')'");
        }

        private double ReadNumber()
        {
            if (this.NextToken() != TokenType.Number)
            {
                throw this.CreateParseException("a number");
            }

            // The tokenizer splits an exponent: "1E-07" comes as the number "1", the word "E" and
            // the number "-07"; "1E+20" has the symbol "+" between; "1E20" gives the word "E20".
            // Only a token right after the number, with no space between, can be its exponent.
            string number = this.tokenizer.GetStringValue();
            var tokenType = this.tokenizer.NextToken(false);
            string text = this.tokenizer.GetStringValue();
            if (tokenType == TokenType.Word && text.StartsWith("E", StringComparison.OrdinalIgnoreCase))
            {
                string exponent = text.Substring(1);
                if (exponent.Length == 0)
                {
                    tokenType = this.tokenizer.NextToken(false);
                    if (tokenType == TokenType.Symbol && this.tokenizer.GetStringValue() == "+")
                    {
                        tokenType = this.tokenizer.NextToken(false);
                    }

                    if (tokenType != TokenType.Number)
                    {
                        throw this.CreateParseException("an exponent");
                    }

                    exponent = this.tokenizer.GetStringValue();
                }

                number += "E" + exponent;
            }
            else
            {
                this.pushedBack = true;
            }

            double value;
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a number at line {1} column {2}.", number, this.tokenizer.LineNumber, this.tokenizer.Column));
            }

            return value;
        }

        private TokenType NextToken()
        {
            if (this.pushedBack)
            {
                this.pushedBack = false;
                var tokenType = this.tokenizer.GetTokenType();
                // A space looked at after a number is skipped like any other space.
                if (tokenType != TokenType.Whitespace && tokenType != TokenType.Eol)
                {
                    return tokenType;
                }
            }

            return this.tokenizer.NextToken();
        }

        private ArgumentException CreateParseException(string expected)
        {
            string found = this.tokenizer.GetTokenType() == TokenType.Eof ? "the end of the text" : "'" + this.tokenizer.GetStringValue() + "'";
            return new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Expected {0} but found {1} at line {2} column {3}.", expected, found, this.tokenizer.LineNumber, this.tokenizer.Column));
        }
    }
}

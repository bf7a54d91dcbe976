/*
 * Plain data models for a pass: labeled key/value fields with layout and date styling, and
 * barcodes with a format, message, encoding and alternate text. The enums give explicit integer
 * values for barcode format, date/time style, number style, alignment and field kind. The AcField
 * copy constructor is the only member with logic: it copies every member and normalizes date
 * values through the string extension chain in Extensions.
 */
using Cm.Common;

namespace Cm.Common.Models {
    public class AcField {
        private string _key;

        /// <summary>
        /// The explicit backing field adds no logic, so this behaves like an auto-property.
        /// </summary>
        public string Key {
            get => this._key;
            set => this._key = value;
        }

        public string Label { get; set; }

        public AcFieldTextAlignment TextAlignment { get; set; }

        public string AttributedValue { get; set; }

        public int? Row { get; set; }

        public AcFieldType FieldType { get; set; }

        public AcFieldDateTimeStyle DateStyle { get; set; }

        public AcFieldDateTimeStyle TimeStyle { get; set; }

        public AcField() { }

        /// <summary>
        /// TextAlignment, FieldType and the styles stay at their zero values (Unspecified,
        /// StandardField), and Row stays null.
        /// </summary>
        public AcField(string key, string label, string value) {
            this.Key            = key;
            this.Label          = label;
            this.AttributedValue = value;
        }

        /// <summary>
        /// fld must not be null. Every member is copied, and only the value may be rewritten.
        /// </summary>
        public AcField(AcField fld) {
            this.Key           = fld.Key;
            this.Label         = fld.Label;
            this.TextAlignment = fld.TextAlignment;
            this.Row           = fld.Row;
            this.FieldType     = fld.FieldType;
            this.DateStyle     = fld.DateStyle;
            this.TimeStyle     = fld.TimeStyle;
            switch (fld.FieldType) {
                case AcFieldType.StandardField:
                case AcFieldType.TimeOnlyField:
                case AcFieldType.NumberField:
                    this.AttributedValue = fld.AttributedValue;
                    break;
                // Date fields are reparsed and rewritten as DateTimeOffset text with the local
                // offset, so the copy's string can differ from the source's. A null value stays
                // null, and a failed conversion also becomes null.
                case AcFieldType.DateOnlyField:
                    this.AttributedValue = fld.AttributedValue.ToSafeDateTimeOffsetString();
                    break;
                case AcFieldType.DateTimeField:
                    this.AttributedValue = fld.AttributedValue.ToSafeDateTimeOffsetString();
                    break;
                // Values outside the named field types are copied unchanged, like standard fields.
                default:
                    this.AttributedValue = fld.AttributedValue;
                    break;
            }
        }
    }

    public class AcBarcode {
        public AcBarcode(AcBarcodeType type, string message, string encoding, string alternateText) {
            this.Type          = type;
            this.Message       = message;
            this.Encoding      = encoding;
            this.AlternateText = alternateText;
        }

        public AcBarcodeType Type { get; set; }

        public string Message { get; set; }

        public string Encoding { get; set; }

        public string AlternateText { get; set; }
    }

    /// <summary>
    /// Numbering starts at 1, so a default AcBarcodeType of 0 names no format.
    /// </summary>
    public enum AcBarcodeType {
        PKBarcodeFormatQR       = 1,
        PKBarcodeFormatPDF417   = 2,
        PKBarcodeFormatAztec    = 3,
        PKBarcodeFormatCode128  = 4,
    }

    public enum AcFieldDateTimeStyle {
        Unspecified = 0,
        PKDateStyleNone = 1,
        PKDateStyleShort = 2,
        PKDateStyleMedium = 3,
        PKDateStyleLong = 4,
        PKDateStyleFull = 5
    }

    public enum AcFieldNumberStyle {
        Unspecified             = 0,
        PKNumberStyleDecimal    = 1,
        PKNumberStylePercent    = 2,
        PKNumberStyleScientific = 3,
        PKNumberStyleSpellOut   = 4,
    }

    public enum AcFieldTextAlignment {
        Unspecified             = 0,
        PKTextAlignmentLeft     = 1,
        PKTextAlignmentCenter   = 2,
        PKTextAlignmentRight    = 3,
        PKTextAlignmentNatural  = 4,
    }

    public enum AcFieldType {
        StandardField = 0,
        DateOnlyField = 1,
        TimeOnlyField = 2,
        DateTimeField = 3,
        NumberField   = 4,
    }
}

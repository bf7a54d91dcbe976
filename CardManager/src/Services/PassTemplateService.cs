/*
 * Builds preset CardModel templates, each a card with a fixed template id, name, logo and pass
 * type, plus a list of ExtendedPassField entries describing the fields a user fills in.
 * LoadPassData maps a template id to one builder, and LoadAllPassTemplates gathers four of the
 * builders' cards into a list. Each builder creates a new card on every call, so a caller can
 * change the result without affecting later loads. The class is reached through a lazily created
 * shared instance.
 */
using System;
using System.Collections.Generic;
using Cm.Common.Models;
using Config.CardManager;
using CardManager.Models;
using CardManager.Standard.Resx;
using Xamarin.Forms.CommonCore;
using ZXing;
using static Cm.Common.CardServices;

namespace CardManager.Services
{
    public class PassTemplateService
    {
        /// <summary>
        /// With its default mode, Lazy&lt;T&gt; creates the instance once, on the first read of
        /// Instance, even when several threads reach it at the same time.
        /// </summary>
        static readonly Lazy<PassTemplateService> instance =
                    new Lazy<PassTemplateService>(() => new PassTemplateService());

        public static PassTemplateService Instance => instance.Value;

        /// <summary>
        /// Returns null for a missing or empty id, and for any id that matches none of the five
        /// template constants. Otherwise it compares the id against them in turn and returns the
        /// matching builder's fresh card. For example, Constants.EventTemplateId yields the event
        /// ticket card from LoadTicketAsync.
        /// </summary>
        public CardModel LoadPassData(Guid? templateId)
        {
            if (
                !templateId.HasValue
                ||
                templateId == Guid.Empty
            )
                return null;

            if (templateId == Constants.CovidTemplateEUId)
                return LoadEUCovidPassAsync();

            if (templateId == Constants.EventTemplateId)
                return this.LoadTicketAsync();

            if (templateId == Constants.GenericTemplateId)
                return this.LoadGenericPassAsync();

            if (templateId == Constants.CouponTemplateId)
                return this.LoadCoupon();

            if (templateId == Constants.CovidTemplateUsId)
                return this.LoadUSNonBarcodeCovidPassAsync();

            return null;
        }

        /// <summary>
        /// The order is US Covid, EU Covid, event ticket, then coupon. The generic template is not
        /// in this list and is reached only through LoadPassData with Constants.GenericTemplateId.
        /// </summary>
        public List<CardModel> LoadAllPassTemplates()
        {
            var result = new List<CardModel>();

            result.Add(LoadUSNonBarcodeCovidPassAsync());
            result.Add(LoadEUCovidPassAsync());
            result.Add(LoadTicketAsync());
            result.Add(LoadCoupon());

            return result;
        }

        /// <summary>
        /// Despite the suffix, this and the other builders run synchronously and return the card
        /// directly. The generic card holds a single primary notes field on row 1. Its label and
        /// number placeholder come from AppResources strings.
        /// </summary>
        public CardModel LoadGenericPassAsync()
        {
            var card = new CardModel
            {
                TemplateId = Constants.GenericTemplateId,
                TemplateName = "Generic Pass",
                LogoSource = "generic_pass.png",
                FallBackLogoText = "Generic Pass",
                PassTypeId = (int)PassType.Generic,
                CardNumberPassPlaceHolder = AppResources.CardOrBarcodeNumber
            };
            var fields = new List<ExtendedPassField>
            {
                new ExtendedPassField(
                    key: "notes",
                    label: AppResources.Notes,
                    PassFieldType.PrimaryField,
                    PassControlType.StandardEntry,
                    row: 1,
                    fieldType: AcFieldType.StandardField
                )
            };

            // ToObservable converts the field list before it is assigned to PassFields; every
            // builder ends with this step.
            card.PassFields = fields.ToObservable();

            return card;
        }

        public CardModel LoadEUCovidPassAsync()
        {
            string fieldDisplayName = "Covid Pass";

            // Both Covid templates pass BarcodeFormat.QR_CODE to the CardModel constructor, while
            // the other templates use the parameterless one. Background, label and foreground
            // colours are given here as hex strings.
            var card = new CardModel(BarcodeFormat.QR_CODE)
            {
                TemplateId = Constants.CovidTemplateEUId,
                TemplateName = "EU Covid Passport",
                LogoSource = "eu_flag.png",
                LogoText = fieldDisplayName,
                FallBackLogoText = fieldDisplayName,
                PassTypeId = (int)PassType.Generic,
                StripImageSource = ImageTypeEnum.None,
                BackgroundColor = "#003399",
                LabelColor = "#FFFF00",
                ForegroundColor = "#FFFFFF",
                CardNumberPassPlaceHolder = AppResources.CardOrBarcodeNumber
            };

            // Rows run 1, 2, 3, 4 and 6, with no row 5. The two date fields pair DatePicker with
            // DateOnlyField and doses pairs Numeric with NumberField, the same control-to-type
            // pairing the other templates use for these controls.
            var fields = new List<ExtendedPassField>
            {
                new ExtendedPassField(
                    key: "fullName",
                    label: "Name and Surname",
                    PassFieldType.PrimaryField,
                    PassControlType.StandardEntry,
                    row: 1,
                    fieldType: AcFieldType.StandardField
                ),
                new ExtendedPassField(
                    key: "birthDate",
                    label: "Date of Birth",
                    PassFieldType.SecondaryField,
                    PassControlType.DatePicker,
                    row: 2,
                    fieldType: AcFieldType.DateOnlyField
                ),
                new ExtendedPassField(
                    key: "vaccinationDate",
                    label: "Date of Vaccination",
                    PassFieldType.SecondaryField,
                    PassControlType.DatePicker,
                    row: 3,
                    fieldType: AcFieldType.DateOnlyField
                ),
                new ExtendedPassField(
                    key: "doses",
                    label: "doses",
                    PassFieldType.AuxiliaryField,
                    PassControlType.Numeric,
                    row: 4,
                    fieldType: AcFieldType.NumberField
                ),
                new ExtendedPassField(
                    key: "vaccineName",
                    label: "Vaccine Name",
                    PassFieldType.AuxiliaryField,
                    PassControlType.StandardEntry,
                    row: 6,
                    fieldType: AcFieldType.StandardField
                )
            };

            card.PassFields = fields.ToObservable();

            return card;
        }

        public CardModel LoadUSNonBarcodeCovidPassAsync()
        {
            string fieldDisplayName = "Covid Pass";

            // Unlike the EU pass, this card uses the StoreCard pass type. It sets a strip image
            // with margin and rotation and a logo text length limit, and leaves the colours at
            // whatever CardModel holds by default.
            var card = new CardModel(BarcodeFormat.QR_CODE)
            {
                TemplateId = Constants.CovidTemplateUsId,
                TemplateName = "Covid Card",
                PassTypeId = (int)PassType.StoreCard,
                StripImageSource = ImageTypeEnum.FrontImage,
                StripMargin = 0,
                StripRotation = -90,
                LogoSource = "cdc_logo.png",
                LogoText = fieldDisplayName,
                LogoMaxLength = 14,
                FallBackLogoText = fieldDisplayName,
                CardNumberPassPlaceHolder = AppResources.CardOrBarcodeNumber
            };

            // List order is not row order. vaccinationDate comes last in the list but sits on row
            // 3, between the name on row 1 and doses on row 4. The name field is the only field in
            // any template that supplies a hint text.
            var fields = new List<ExtendedPassField>
            {
                new ExtendedPassField(
                    key: "name",
                    label: "Full Name",
                    PassFieldType.HeaderField,
                    PassControlType.StandardEntry,
                    row: 1,
                    fieldType: AcFieldType.StandardField,
                    hintText: "Name and Surname"
                ),
                new ExtendedPassField(
                    key: "doses",
                    label: "Doses",
                    PassFieldType.AuxiliaryField,
                    PassControlType.Numeric,
                    row: 4,
                    fieldType: AcFieldType.NumberField
                ),
                new ExtendedPassField(
                    key: "manufacturer",
                    label: "Manufacturer",
                    PassFieldType.AuxiliaryField,
                    PassControlType.StandardEntry,
                    row: 6,
                    fieldType: AcFieldType.StandardField
                ),
                new ExtendedPassField(
                    key: "vaccinationDate",
                    label: "Vaccine Date",
                    PassFieldType.AuxiliaryField,
                    PassControlType.DatePicker,
                    row: 3,
                    fieldType: AcFieldType.DateOnlyField
                )
            };

            card.PassFields = fields.ToObservable();

            return card;
        }

        public CardModel LoadTicketAsync()
        {
            // The number placeholder is a literal string rather than an AppResources entry, as it
            // is in the coupon template.
            var card = new CardModel
            {
                TemplateId = Constants.EventTemplateId,
                TemplateName = "Event Ticket",
                LogoSource = "ticket.png",
                FallBackLogoText = "Event Ticket",
                PassTypeId = (int)PassType.EventTicket,
                CardNumberPassPlaceHolder = "Ticket number"
            };

            // All four fields are primary fields on row 1, so the row number does not separate
            // them. They differ only in key, label, control and field type, with time pairing
            // TimePicker with TimeOnlyField.
            var fields = new List<ExtendedPassField>
            {
                new ExtendedPassField(
                    key: "date",
                    label: "Date",
                    PassFieldType.PrimaryField,
                    PassControlType.DatePicker,
                    row: 1,
                    fieldType: AcFieldType.DateOnlyField
                ),
                new ExtendedPassField(
                    key: "time",
                    label: "Time",
                    PassFieldType.PrimaryField,
                    PassControlType.TimePicker,
                    row: 1,
                    fieldType: AcFieldType.TimeOnlyField),
                new ExtendedPassField(
                    key: "seat",
                    label: "Place/Seat",
                    PassFieldType.PrimaryField,
                    PassControlType.StandardEntryKeyboardSelector,
                    row: 1,
                    fieldType: AcFieldType.StandardField),
                new ExtendedPassField(
                    key: "class",
                    label: "Class",
                    PassFieldType.PrimaryField,
                    PassControlType.StandardEntryKeyboardSelector,
                    row: 1,
                    fieldType: AcFieldType.StandardField)
            };

            card.PassFields = fields.ToObservable();

            return card;
        }

        public CardModel LoadCoupon()
        {
            // Uses property assignments instead of an object initializer; the resulting card is
            // the same kind of object the other builders produce.
            var card = new CardModel();
            card.TemplateId = Constants.CouponTemplateId;
            card.TemplateName = "Coupon";
            card.LogoSource = "magnify.png";
            card.FallBackLogoText = "Coupon";
            card.PassTypeId = (int)PassType.Coupon;
            card.CardNumberPassPlaceHolder = "Coupon code";

            // Arguments here are positional: key, label, pass field type, control type, row, then
            // field type, in the same order as the named ones in the other builders. Both fields
            // are primary entries on row 1, and the discount is typed as StandardField rather than
            // NumberField.
            var fields = new List<ExtendedPassField>
            {
                new ExtendedPassField(
                    "couponCode",
                    "Coupon code",
                    PassFieldType.PrimaryField,
                    PassControlType.StandardEntryKeyboardSelector,
                     1,
                    AcFieldType.StandardField
                ),
                new ExtendedPassField(
                    "discount",
                    "Discount %",
                    PassFieldType.PrimaryField,
                    PassControlType.StandardEntryKeyboardSelector,
                     1,
                    AcFieldType.StandardField
                )
            };

            card.PassFields = fields.ToObservable();

            return card;
        }

    }
}

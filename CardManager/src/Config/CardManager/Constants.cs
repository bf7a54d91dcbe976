/*
 * Holds the app's shared string keys, template GUIDs, store product IDs and layout sizes as static
 * members of one class. Product IDs are declared as const strings and then grouped into arrays by
 * purchase kind: full products, non-consumables and the unlimited-access subscriptions. Since most
 * fields are static but not readonly or const, any caller can reassign them at run time, and every
 * reader then sees the new value.
 */
using System;

namespace Config.CardManager
{
    public static class Constants
    {

        /// <summary>
        /// Each of these keys has a value equal to its own field name, so the text and the
        /// identifier stay in step.
        /// </summary>
        public static string B2CID = "B2CID";
        public static string PIN = "PIN";
        public static string PASSPHRASE = "PASSPHRASE";
        public static string EMAILADDRESS = "EMAILADDRESS";
        public static string DROPBOXACCESSTOKEN = "DROPBOXACCESSTOKEN";
        public static string SECURESTORAGEVERSION = "SECURESTORAGEVERSION";
        public static string DEVICEID = "DEVICEID";
        public static string SERIALNUMBER = "SERIALNUMBER";
        public static string ISLOGINWITHOUTWIPINGCARDSENABLED = "ISLOGINWITHOUTWIPINGCARDSENABLED";
        public static string AppName = "CardSmash";
        public static string Replace = "d6f";
        public static string NoLogoImage = "no_logo_error.png";
        /// <summary>
        /// The template GUIDs are parsed from text once, when the class is first initialized; a
        /// malformed string would make that initialization throw a FormatException.
        /// </summary>
        public static readonly Guid CovidTemplateUsId = new Guid("c22c747e-0b58-4cf9-a136-a829462d9284");
        public static readonly Guid CovidTemplateEUId = new Guid("e6ba60fe-d43b-41ee-b47e-6e32c9640bf7");
        public static readonly Guid GenericTemplateId = new Guid("4e16bae1-23b9-4cd8-abed-c5c792b794b4");
        public static readonly Guid EventTemplateId = new Guid("ec165327-ce0f-4bf6-9ca7-b139b8f23bf4");
        public static readonly Guid CouponTemplateId = new Guid("8808c281-2173-424e-826b-2fa491255413");
        /// <summary>
        /// The client ID, redirect URI and data path are used together with the authorize endpoint
        /// below in a Dropbox OAuth2 sign-in flow.
        /// </summary>
        public static string DropboxClientId = "YOUR_DROPBOX_CLIENT_ID";
        /// <summary>
        /// Const values are copied into the calling code at build time, so changing these means
        /// rebuilding every assembly that uses them.
        /// </summary>
        public const string DropboxRedirectUri = "com.albevia.cardmanager.ea5df008-87c2-4aea-a52f-9bd73a6becd8";
        public const string DropboxDataPath = "/dropboxredirect";
        public static string DropboxAuthUri = "https://www.dropbox.com/oauth2/authorize";

        public static string SupportEmailAddress = "support@albevia.com";
        public const string AppleWalletSupportProductId = "apple_wallet_support";
        public const string FiftyCardPicturesProductId = "fifty_card_pictures";
        public const string FullProProductId = "one_thousand_card_pictures_no_ads";
        public const string UnlimitedNoAds = "unlimited_no_ads";
        public const string RemoveAdsProductId = "remove_ads";
        public const string AnnualUnlimited = "pc_899_1y_7d0";
        public const string MonthlyUnlimited = "pc_199_1m_3d0";
        public const string UnlimitedAccessEntitlement = "unlimited_access";
        public const string FiveCardPicturesProductId = "five_card_pictures";
        public const string FifteenCardPicturesProductId = "fifteen_card_pictures";
        public const string TenCardPicturesProductId = "ten_card_pictures";
        public const string TwentyFiveCardPicturesProductId = "twentyfive_card_pictures";
        /// <summary>
        /// The arrays are built from the const product IDs above, so they always hold the same
        /// strings; the arrays themselves can still be changed element by element.
        /// </summary>
        public static string[] FullProductIds = { FullProProductId, UnlimitedNoAds };
        /// <summary>
        /// Lists five IDs: the two full-product IDs plus the wallet, fifty-pictures and remove-ads
        /// IDs.
        /// </summary>
        public static string[] NonConsumables = {AppleWalletSupportProductId,
                                                 FiftyCardPicturesProductId,
                                                 FullProProductId,
                                                 UnlimitedNoAds,
                                                 RemoveAdsProductId
                                                 };
        /// <summary>
        /// Holds both subscription IDs; the monthly and annual arrays below each hold just one of
        /// them, so a check can match either period or both.
        /// </summary>
        public static string[] SubscriptionsUnlimitedAccess = { AnnualUnlimited, MonthlyUnlimited };
        public static string[] MonthlySubscriptionsUnlimitedAccess = { MonthlyUnlimited };
        public static string[] AnnualSubscriptionsUnlimitedAccess = { AnnualUnlimited };
        /// <summary>
        /// These three are const, unlike the static string keys that follow.
        /// </summary>
        public const string Source = "source";
        public const string IsReadOnly = "isReadOnly";
        public const string TemplateId = "templateId";
        public static string IsPromotionActive = "is_promotion_active";
        public static string IsRemoveAdsPurchaseAvailable = "is_remove_ads_purchase_available";
        public static string AppResumed = "app_resumed";
        public const string Complete = "complete";
        public const string Sync = "sync";
        public const string Start = "start";
        public static string RemoteConfig = "remote_config";
        public static string Purchase = "purchase";

        public static int SmallScreenHeight = 700;
        public static int SmallScreenWidth = 325;
        public static int LogoWidth = 60;
        /// <summary>
        /// The strip sizes give an aspect ratio of 1125 / 432, about 2.6 to 1.
        /// </summary>
        public static int StripWidth = 1125;
        public static int StripHeight = 432;

        public static string AttemptedPurchase = "attempted_purchase";
        public static string MaxImageReached = "max_image_reached";
        public static string MaxPassReached = "max_image_reached";
        public static string ProductId = "product_id";

        public static string AutoLock = "auto_lock";
        public static string Enabled = "enabled";

        /// <summary>
        /// These are lowercase, while bool.ToString() returns "True" and "False", so compare
        /// against these strings and not against that method's output.
        /// </summary>
        public static string True = "true";
        public static string False = "false";

    }
}

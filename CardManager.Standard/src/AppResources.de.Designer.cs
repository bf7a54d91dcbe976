namespace CardManager.Standard.Resx {
    using System;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources_de {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources_de() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CardManager.Standard.Resx.AppResources.de", typeof(AppResources_de).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AccessNumber {
            get {
                return ResourceManager.GetString("AccessNumber", resourceCulture);
            }
        }
        
        public static string Activate {
            get {
                return ResourceManager.GetString("Activate", resourceCulture);
            }
        }
        
        public static string Active {
            get {
                return ResourceManager.GetString("Active", resourceCulture);
            }
        }
        
        public static string ActivityNotSupported {
            get {
                return ResourceManager.GetString("ActivityNotSupported", resourceCulture);
            }
        }
        
        public static string AddManuallyNotFound {
            get {
                return ResourceManager.GetString("AddManuallyNotFound", resourceCulture);
            }
        }
        
        public static string AddPass {
            get {
                return ResourceManager.GetString("AddPass", resourceCulture);
            }
        }
        
        public static string AddPassInitialPrompt {
            get {
                return ResourceManager.GetString("AddPassInitialPrompt", resourceCulture);
            }
        }
        
        public static string AddToAppleWallet {
            get {
                return ResourceManager.GetString("AddToAppleWallet", resourceCulture);
            }
        }
        
        public static string AgreeTop {
            get {
                return ResourceManager.GetString("AgreeTop", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AmountSpent {
            get {
                return ResourceManager.GetString("AmountSpent", resourceCulture);
            }
        }
        
        public static string AmountSpentPrompt {
            get {
                return ResourceManager.GetString("AmountSpentPrompt", resourceCulture);
            }
        }
        
        public static string AppleWalletSupportBody {
            get {
                return ResourceManager.GetString("AppleWalletSupportBody", resourceCulture);
            }
        }
        
        public static string AppleWalletSupportInfoText {
            get {
                return ResourceManager.GetString("AppleWalletSupportInfoText", resourceCulture);
            }
        }
        
        public static string AppleWalletSupportTitle {
            get {
                return ResourceManager.GetString("AppleWalletSupportTitle", resourceCulture);
            }
        }
        
        public static string Archive {
            get {
                return ResourceManager.GetString("Archive", resourceCulture);
            }
        }
        
        public static string Archived {
            get {
                return ResourceManager.GetString("Archived", resourceCulture);
            }
        }
        
        public static string ArchivingCard {
            get {
                return ResourceManager.GetString("ArchivingCard", resourceCulture);
            }
        }
        
        public static string AutoSyncLabel {
            get {
                return ResourceManager.GetString("AutoSyncLabel", resourceCulture);
            }
        }
        
        public static string BackOfCard {
            get {
                return ResourceManager.GetString("BackOfCard", resourceCulture);
            }
        }
        
        public static string Backup {
            get {
                return ResourceManager.GetString("Backup", resourceCulture);
            }
        }
        
        public static string BackupErrorTitle {
            get {
                return ResourceManager.GetString("BackupErrorTitle", resourceCulture);
            }
        }
        
        public static string BackupSuccessBody {
            get {
                return ResourceManager.GetString("BackupSuccessBody", resourceCulture);
            }
        }
        
        public static string BackupSuccessTitle {
            get {
                return ResourceManager.GetString("BackupSuccessTitle", resourceCulture);
            }
        }
        
        public static string Balance {
            get {
                return ResourceManager.GetString("Balance", resourceCulture);
            }
        }
        
        public static string BankCardsNotSupportedBody {
            get {
                return ResourceManager.GetString("BankCardsNotSupportedBody", resourceCulture);
            }
        }
        
        public static string BankCardsNotSupportedTitle {
            get {
                return ResourceManager.GetString("BankCardsNotSupportedTitle", resourceCulture);
            }
        }
        
        public static string BarcodeChangeWarningBody {
            get {
                return ResourceManager.GetString("BarcodeChangeWarningBody", resourceCulture);
            }
        }
        
        public static string BarcodeChangeWarningTitle {
            get {
                return ResourceManager.GetString("BarcodeChangeWarningTitle", resourceCulture);
            }
        }
        
        public static string BarcodeScanWarning {
            get {
                return ResourceManager.GetString("BarcodeScanWarning", resourceCulture);
            }
        }
        
        public static string BillingUnavailable {
            get {
                return ResourceManager.GetString("BillingUnavailable", resourceCulture);
            }
        }
        
        public static string BiometricAuthFailed {
            get {
                return ResourceManager.GetString("BiometricAuthFailed", resourceCulture);
            }
        }

        public static string BiometricAuthEnable
        {
            get
            {
                return ResourceManager.GetString("BiometricAuthEnable", resourceCulture);
            }
        }

        public static string BiometricAuthDisable
        {
            get
            {
                return ResourceManager.GetString("BiometricAuthDisable", resourceCulture);
            }
        }

        public static string BiometricAutoLock
        {
            get
            {
                return ResourceManager.GetString("BiometricAutoLock", resourceCulture);
            }
        }

        public static string BiometricAutoLockDesc
        {
            get
            {
                return ResourceManager.GetString("BiometricAutoLockDesc", resourceCulture);
            }
        }

        public static string BiometricAutoLockMenu
        {
            get
            {
                return ResourceManager.GetString("BiometricAutoLockMenu", resourceCulture);
            }
        }

        public static string BiometricLockPageTitle
        {
            get
            {
                return ResourceManager.GetString("BiometricLockPageTitle", resourceCulture);
            }
        }

        public static string BiometricLockUnlock
        {
            get
            {
                return ResourceManager.GetString("BiometricLockUnlock", resourceCulture);
            }
        }

        public static string BiometricTryAlternate
        {
            get
            {
                return ResourceManager.GetString("BiometricTryAlternate", resourceCulture);
            }
        }

        public static string BiometricUnavailable
        {
            get
            {
                return ResourceManager.GetString("BiometricUnavailable", resourceCulture);
            }
        }

        public static string BoardingPass
        {
            get
            {
                return ResourceManager.GetString("BoardingPass", resourceCulture);
            }
        }

        public static string Camera {
            get {
                return ResourceManager.GetString("Camera", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CardCode {
            get {
                return ResourceManager.GetString("CardCode", resourceCulture);
            }
        }
        
        public static string CardLength {
            get {
                return ResourceManager.GetString("CardLength", resourceCulture);
            }
        }
        
        public static string CardNotNumberError {
            get {
                return ResourceManager.GetString("CardNotNumberError", resourceCulture);
            }
        }
        
        public static string CardNumber {
            get {
                return ResourceManager.GetString("CardNumber", resourceCulture);
            }
        }
        
        public static string CardNumberMaxLengthError {
            get {
                return ResourceManager.GetString("CardNumberMaxLengthError", resourceCulture);
            }
        }
        
        public static string CardNumberMinLengthError {
            get {
                return ResourceManager.GetString("CardNumberMinLengthError", resourceCulture);
            }
        }
        
        public static string CardNumberPrompt {
            get {
                return ResourceManager.GetString("CardNumberPrompt", resourceCulture);
            }
        }
        
        public static string CardOrBarcodeNumber {
            get {
                return ResourceManager.GetString("CardOrBarcodeNumber", resourceCulture);
            }
        }
        
        public static string CardPictures {
            get {
                return ResourceManager.GetString("CardPictures", resourceCulture);
            }
        }
        
        public static string CardPicturesBody {
            get {
                return ResourceManager.GetString("CardPicturesBody", resourceCulture);
            }
        }
        
        public static string CardPicturesTitle {
            get {
                return ResourceManager.GetString("CardPicturesTitle", resourceCulture);
            }
        }
        
        public static string CardsNotDownloaded {
            get {
                return ResourceManager.GetString("CardsNotDownloaded", resourceCulture);
            }
        }
        
        public static string CardsNotSynchedBody {
            get {
                return ResourceManager.GetString("CardsNotSynchedBody", resourceCulture);
            }
        }
        
        public static string CardsNotSynchedTitle {
            get {
                return ResourceManager.GetString("CardsNotSynchedTitle", resourceCulture);
            }
        }
        
        public static string CardType {
            get {
                return ResourceManager.GetString("CardType", resourceCulture);
            }
        }
        
        public static string CardTypes {
            get {
                return ResourceManager.GetString("CardTypes", resourceCulture);
            }
        }
        
        public static string Categories {
            get {
                return ResourceManager.GetString("Categories", resourceCulture);
            }
        }
        
        public static string ChangeImage {
            get {
                return ResourceManager.GetString("ChangeImage", resourceCulture);
            }
        }
        
        public static string ChangeLogo {
            get {
                return ResourceManager.GetString("ChangeLogo", resourceCulture);
            }
        }
        
        public static string ChangeTheme {
            get {
                return ResourceManager.GetString("ChangeTheme", resourceCulture);
            }
        }
        
        public static string CheckExistingCards {
            get {
                return ResourceManager.GetString("CheckExistingCards", resourceCulture);
            }
        }
        
        public static string ChooseIcon {
            get {
                return ResourceManager.GetString("ChooseIcon", resourceCulture);
            }
        }
        
        public static string ChromeNotFoundBody {
            get {
                return ResourceManager.GetString("ChromeNotFoundBody", resourceCulture);
            }
        }
        
        public static string ChromeNotFoundTitle {
            get {
                return ResourceManager.GetString("ChromeNotFoundTitle", resourceCulture);
            }
        }
        
        public static string City {
            get {
                return ResourceManager.GetString("City", resourceCulture);
            }
        }
        
        public static string ClaimCode {
            get {
                return ResourceManager.GetString("ClaimCode", resourceCulture);
            }
        }
        
        public static string ClickIconPrompt {
            get {
                return ResourceManager.GetString("ClickIconPrompt", resourceCulture);
            }
        }
        
        public static string ClickImageToEnlargeHint {
            get {
                return ResourceManager.GetString("ClickImageToEnlargeHint", resourceCulture);
            }
        }
        
        public static string ClickOrEnterText {
            get {
                return ResourceManager.GetString("ClickOrEnterText", resourceCulture);
            }
        }
        
        public static string Confirmation {
            get {
                return ResourceManager.GetString("Confirmation", resourceCulture);
            }
        }
        
        public static string ConfirmDeleteCard {
            get {
                return ResourceManager.GetString("ConfirmDeleteCard", resourceCulture);
            }
        }
        
        public static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        public static string ContinueLogOff {
            get {
                return ResourceManager.GetString("ContinueLogOff", resourceCulture);
            }
        }
        
        public static string CopiedToClipboard {
            get {
                return ResourceManager.GetString("CopiedToClipboard", resourceCulture);
            }
        }
        
        public static string CorrectErrorsTryAgain {
            get {
                return ResourceManager.GetString("CorrectErrorsTryAgain", resourceCulture);
            }
        }

        public static string Coupon
        {
            get
            {
                return ResourceManager.GetString("Coupon", resourceCulture);
            }
        }

        public static string CreatePassLoadingMessage
        {
            get
            {
                return ResourceManager.GetString("CreatePassLoadingMessage", resourceCulture);
            }
        }

        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DeleteCard {
            get {
                return ResourceManager.GetString("DeleteCard", resourceCulture);
            }
        }
        
        public static string DeletingCard {
            get {
                return ResourceManager.GetString("DeletingCard", resourceCulture);
            }
        }
        
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        public static string DropboxBackup {
            get {
                return ResourceManager.GetString("DropboxBackup", resourceCulture);
            }
        }
        
        public static string DropboxBackupLabel {
            get {
                return ResourceManager.GetString("DropboxBackupLabel", resourceCulture);
            }
        }
        
        public static string DropboxRestore {
            get {
                return ResourceManager.GetString("DropboxRestore", resourceCulture);
            }
        }
        
        public static string DropboxSync {
            get {
                return ResourceManager.GetString("DropboxSync", resourceCulture);
            }
        }
        
        public static string DropBoxSyncConfirmBody {
            get {
                return ResourceManager.GetString("DropBoxSyncConfirmBody", resourceCulture);
            }
        }
        
        public static string DropBoxSyncConfirmTitle {
            get {
                return ResourceManager.GetString("DropBoxSyncConfirmTitle", resourceCulture);
            }
        }
        
        public static string DropBoxSyncSetupFailedBody {
            get {
                return ResourceManager.GetString("DropBoxSyncSetupFailedBody", resourceCulture);
            }
        }
        
        public static string EarnedCredit {
            get {
                return ResourceManager.GetString("EarnedCredit", resourceCulture);
            }
        }
        
        public static string EarnFree {
            get {
                return ResourceManager.GetString("EarnFree", resourceCulture);
            }
        }
        
        public static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }
        
        public static string EditCard {
            get {
                return ResourceManager.GetString("EditCard", resourceCulture);
            }
        }
        
        public static string EmailAddress {
            get {
                return ResourceManager.GetString("EmailAddress", resourceCulture);
            }
        }
        
        public static string EmailNeededPrompt {
            get {
                return ResourceManager.GetString("EmailNeededPrompt", resourceCulture);
            }
        }
        
        public static string EncryptionNotice {
            get {
                return ResourceManager.GetString("EncryptionNotice", resourceCulture);
            }
        }
        
        public static string EnjoyingPassCardPrompt {
            get {
                return ResourceManager.GetString("EnjoyingPassCardPrompt", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string ErrorContactUsBody {
            get {
                return ResourceManager.GetString("ErrorContactUsBody", resourceCulture);
            }
        }
        
        public static string EventTicket {
            get {
                return ResourceManager.GetString("EventTicket", resourceCulture);
            }
        }
        
        public static string ExistingLogin {
            get {
                return ResourceManager.GetString("ExistingLogin", resourceCulture);
            }
        }
        
        public static string ExpirationDate {
            get {
                return ResourceManager.GetString("ExpirationDate", resourceCulture);
            }
        }
        
        public static string ExpirationNeverToNow {
            get {
                return ResourceManager.GetString("ExpirationNeverToNow", resourceCulture);
            }
        }
        
        public static string ExpirationNowToNever {
            get {
                return ResourceManager.GetString("ExpirationNowToNever", resourceCulture);
            }
        }
        
        public static string Expires {
            get {
                return ResourceManager.GetString("Expires", resourceCulture);
            }
        }
        
        public static string FAQ {
            get {
                return ResourceManager.GetString("FAQ", resourceCulture);
            }
        }
        
        public static string Feedback {
            get {
                return ResourceManager.GetString("Feedback", resourceCulture);
            }
        }
        
        public static string FeedbackCommentsPrompt {
            get {
                return ResourceManager.GetString("FeedbackCommentsPrompt", resourceCulture);
            }
        }
        
        public static string FeedbackPrompt {
            get {
                return ResourceManager.GetString("FeedbackPrompt", resourceCulture);
            }
        }
        
        public static string FeedbackResponse {
            get {
                return ResourceManager.GetString("FeedbackResponse", resourceCulture);
            }
        }
        
        public static string FieldPick {
            get {
                return ResourceManager.GetString("FieldPick", resourceCulture);
            }
        }
        
        public static string FieldRequired {
            get {
                return ResourceManager.GetString("FieldRequired", resourceCulture);
            }
        }
        
        public static string FileBackup {
            get {
                return ResourceManager.GetString("FileBackup", resourceCulture);
            }
        }
        
        public static string FileBackupLoading {
            get {
                return ResourceManager.GetString("FileBackupLoading", resourceCulture);
            }
        }
        
        public static string FileRestore {
            get {
                return ResourceManager.GetString("FileRestore", resourceCulture);
            }
        }
        
        public static string FreeUpgradeBody {
            get {
                return ResourceManager.GetString("FreeUpgradeBody", resourceCulture);
            }
        }
        
        public static string FreeUpgradeTitle {
            get {
                return ResourceManager.GetString("FreeUpgradeTitle", resourceCulture);
            }
        }
        
        public static string FrontOfCard {
            get {
                return ResourceManager.GetString("FrontOfCard", resourceCulture);
            }
        }
        
        public static string Generic {
            get {
                return ResourceManager.GetString("Generic", resourceCulture);
            }
        }
        
        public static string GetStarted {
            get {
                return ResourceManager.GetString("GetStarted", resourceCulture);
            }
        }
        
        public static string Gift {
            get {
                return ResourceManager.GetString("Gift", resourceCulture);
            }
        }
        
        public static string GroupBy {
            get {
                return ResourceManager.GetString("GroupBy", resourceCulture);
            }
        }
        
        public static string GroupByMerchant {
            get {
                return ResourceManager.GetString("GroupByMerchant", resourceCulture);
            }
        }
        
        public static string HelpAndFeedback {
            get {
                return ResourceManager.GetString("HelpAndFeedback", resourceCulture);
            }
        }
        
        public static string iCloudBackup {
            get {
                return ResourceManager.GetString("iCloudBackup", resourceCulture);
            }
        }
        
        public static string iCloudBackupMessage {
            get {
                return ResourceManager.GetString("iCloudBackupMessage", resourceCulture);
            }
        }
        
        public static string iCloudRestore {
            get {
                return ResourceManager.GetString("iCloudRestore", resourceCulture);
            }
        }
        
        public static string iCloudSync {
            get {
                return ResourceManager.GetString("iCloudSync", resourceCulture);
            }
        }
        
        public static string iCloudSyncConfirmBody {
            get {
                return ResourceManager.GetString("iCloudSyncConfirmBody", resourceCulture);
            }
        }
        
        public static string iCloudSyncConfirmTitle {
            get {
                return ResourceManager.GetString("iCloudSyncConfirmTitle", resourceCulture);
            }
        }
        
        public static string iCloudSyncSetupFailedBody {
            get {
                return ResourceManager.GetString("iCloudSyncSetupFailedBody", resourceCulture);
            }
        }
        
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        public static string InvalidEntry {
            get {
                return ResourceManager.GetString("InvalidEntry", resourceCulture);
            }
        }
        
        public static string InvalidPinBody {
            get {
                return ResourceManager.GetString("InvalidPinBody", resourceCulture);
            }
        }
        
        public static string InvalidPinTitle {
            get {
                return ResourceManager.GetString("InvalidPinTitle", resourceCulture);
            }
        }
        
        public static string Library {
            get {
                return ResourceManager.GetString("Library", resourceCulture);
            }
        }
        
        public static string LoadingCards {
            get {
                return ResourceManager.GetString("LoadingCards", resourceCulture);
            }
        }
        
        public static string LoadingImage {
            get {
                return ResourceManager.GetString("LoadingImage", resourceCulture);
            }
        }
        
        public static string LoadingStore {
            get {
                return ResourceManager.GetString("LoadingStore", resourceCulture);
            }
        }
        
        public static string LocalBackupMessage {
            get {
                return ResourceManager.GetString("LocalBackupMessage", resourceCulture);
            }
        }
        
        public static string LocalBackupWarningBody {
            get {
                return ResourceManager.GetString("LocalBackupWarningBody", resourceCulture);
            }
        }
        
        public static string LocalBackupWarningTitle {
            get {
                return ResourceManager.GetString("LocalBackupWarningTitle", resourceCulture);
            }
        }
        
        public static string LocationErrorBody {
            get {
                return ResourceManager.GetString("LocationErrorBody", resourceCulture);
            }
        }
        
        public static string LocationErrorTitle {
            get {
                return ResourceManager.GetString("LocationErrorTitle", resourceCulture);
            }
        }
        
        public static string LoggingOff {
            get {
                return ResourceManager.GetString("LoggingOff", resourceCulture);
            }
        }
        
        public static string LoginMessageBody {
            get {
                return ResourceManager.GetString("LoginMessageBody", resourceCulture);
            }
        }
        
        public static string LoginMessageTitle {
            get {
                return ResourceManager.GetString("LoginMessageTitle", resourceCulture);
            }
        }
        
        public static string LoginRequiredBody {
            get {
                return ResourceManager.GetString("LoginRequiredBody", resourceCulture);
            }
        }
        
        public static string LoginRequiredTitle {
            get {
                return ResourceManager.GetString("LoginRequiredTitle", resourceCulture);
            }
        }
        
        public static string Logo {
            get {
                return ResourceManager.GetString("Logo", resourceCulture);
            }
        }
        
        public static string LogosDisclaimer {
            get {
                return ResourceManager.GetString("LogosDisclaimer", resourceCulture);
            }
        }
        
        public static string LogOut {
            get {
                return ResourceManager.GetString("LogOut", resourceCulture);
            }
        }
        
        public static string LogOutBody {
            get {
                return ResourceManager.GetString("LogOutBody", resourceCulture);
            }
        }
        
        public static string Loyalty {
            get {
                return ResourceManager.GetString("Loyalty", resourceCulture);
            }
        }
        
        public static string ManualEntry {
            get {
                return ResourceManager.GetString("ManualEntry", resourceCulture);
            }
        }
        
        public static string ManualEntryDisclaimer {
            get {
                return ResourceManager.GetString("ManualEntryDisclaimer", resourceCulture);
            }
        }
        
        public static string ManuallyEntered {
            get {
                return ResourceManager.GetString("ManuallyEntered", resourceCulture);
            }
        }
        
        public static string Map {
            get {
                return ResourceManager.GetString("Map", resourceCulture);
            }
        }
        
        public static string MarkActive {
            get {
                return ResourceManager.GetString("MarkActive", resourceCulture);
            }
        }
        
        public static string Max15CharactersError {
            get {
                return ResourceManager.GetString("Max15CharactersError", resourceCulture);
            }
        }
        
        public static string MaxAppleWalletReached {
            get {
                return ResourceManager.GetString("MaxAppleWalletReached", resourceCulture);
            }
        }
        
        public static string MaxImageCountReached {
            get {
                return ResourceManager.GetString("MaxImageCountReached", resourceCulture);
            }
        }
        
        public static string Membership {
            get {
                return ResourceManager.GetString("Membership", resourceCulture);
            }
        }
        
        public static string Merchant {
            get {
                return ResourceManager.GetString("Merchant", resourceCulture);
            }
        }
        
        public static string MerchantPrompt {
            get {
                return ResourceManager.GetString("MerchantPrompt", resourceCulture);
            }
        }
        
        public static string NetworkErrorBody {
            get {
                return ResourceManager.GetString("NetworkErrorBody", resourceCulture);
            }
        }
        
        public static string NetworkErrorTitle {
            get {
                return ResourceManager.GetString("NetworkErrorTitle", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoPurchaseToRestore {
            get {
                return ResourceManager.GetString("NoPurchaseToRestore", resourceCulture);
            }
        }
        
        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }
        
        public static string NotSynchedBody {
            get {
                return ResourceManager.GetString("NotSynchedBody", resourceCulture);
            }
        }
        
        public static string NotSynchedTitle {
            get {
                return ResourceManager.GetString("NotSynchedTitle", resourceCulture);
            }
        }
        
        public static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string OnboardingBody1 {
            get {
                return ResourceManager.GetString("OnboardingBody1", resourceCulture);
            }
        }
        
        public static string OnboardingBody2 {
            get {
                return ResourceManager.GetString("OnboardingBody2", resourceCulture);
            }
        }
        
        public static string OnboardingBody3 {
            get {
                return ResourceManager.GetString("OnboardingBody3", resourceCulture);
            }
        }
        
        public static string OnboardingBody4 {
            get {
                return ResourceManager.GetString("OnboardingBody4", resourceCulture);
            }
        }
        
        public static string OnboardingTitle1 {
            get {
                return ResourceManager.GetString("OnboardingTitle1", resourceCulture);
            }
        }
        
        public static string OnboardingTitle2 {
            get {
                return ResourceManager.GetString("OnboardingTitle2", resourceCulture);
            }
        }
        
        public static string OnboardingTitle3 {
            get {
                return ResourceManager.GetString("OnboardingTitle3", resourceCulture);
            }
        }
        
        public static string OnboardingTitle4 {
            get {
                return ResourceManager.GetString("OnboardingTitle4", resourceCulture);
            }
        }
        
        public static string Options {
            get {
                return ResourceManager.GetString("Options", resourceCulture);
            }
        }
        
        public static string OtherBackupOptions {
            get {
                return ResourceManager.GetString("OtherBackupOptions", resourceCulture);
            }
        }
        
        public static string OtherBarcodeTypes {
            get {
                return ResourceManager.GetString("OtherBarcodeTypes", resourceCulture);
            }
        }
        
        public static string OurOtherApps {
            get {
                return ResourceManager.GetString("OurOtherApps", resourceCulture);
            }
        }
        
        public static string OverwriteBackupWarningBody {
            get {
                return ResourceManager.GetString("OverwriteBackupWarningBody", resourceCulture);
            }
        }
        
        public static string OverwriteBackupWarningTitle {
            get {
                return ResourceManager.GetString("OverwriteBackupWarningTitle", resourceCulture);
            }
        }
        
        public static string OverwriteRestoreWarningBody {
            get {
                return ResourceManager.GetString("OverwriteRestoreWarningBody", resourceCulture);
            }
        }
        
        public static string OverwriteRestoreWarningTitle {
            get {
                return ResourceManager.GetString("OverwriteRestoreWarningTitle", resourceCulture);
            }
        }

        public static string PassAutoLocations {
            get {
                return ResourceManager.GetString("PassAutoLocations", resourceCulture);
            }
        }
        
        public static string PassCustomLocation {
            get {
                return ResourceManager.GetString("PassCustomLocation", resourceCulture);
            }
        }
        
        public static string PassName {
            get {
                return ResourceManager.GetString("PassName", resourceCulture);
            }
        }
        
        public static string PassNoLocationsBody {
            get {
                return ResourceManager.GetString("PassNoLocationsBody", resourceCulture);
            }
        }
        
        public static string PassNoLocationsTitle {
            get {
                return ResourceManager.GetString("PassNoLocationsTitle", resourceCulture);
            }
        }
        
        public static string PassOnly {
            get {
                return ResourceManager.GetString("PassOnly", resourceCulture);
            }
        }
        
        public static string PaymentInvalid {
            get {
                return ResourceManager.GetString("PaymentInvalid", resourceCulture);
            }
        }
        
        public static string PaymentNotEnabled {
            get {
                return ResourceManager.GetString("PaymentNotEnabled", resourceCulture);
            }
        }
        
        public static string Photos {
            get {
                return ResourceManager.GetString("Photos", resourceCulture);
            }
        }
        
        public static string PickPhoto {
            get {
                return ResourceManager.GetString("PickPhoto", resourceCulture);
            }
        }
        
        public static string Pin {
            get {
                return ResourceManager.GetString("Pin", resourceCulture);
            }
        }
        
        public static string PreviousPurchasesRestoredBody {
            get {
                return ResourceManager.GetString("PreviousPurchasesRestoredBody", resourceCulture);
            }
        }
        
        public static string PreviousPurchasesRestoredTitle {
            get {
                return ResourceManager.GetString("PreviousPurchasesRestoredTitle", resourceCulture);
            }
        }
        
        public static string PrivacyPolicy {
            get {
                return ResourceManager.GetString("PrivacyPolicy", resourceCulture);
            }
        }
        
        public static string Pro {
            get {
                return ResourceManager.GetString("Pro", resourceCulture);
            }
        }
        
        public static string PurchaseAdditional {
            get {
                return ResourceManager.GetString("PurchaseAdditional", resourceCulture);
            }
        }
        
        public static string PurchasedItemNotFoundBody {
            get {
                return ResourceManager.GetString("PurchasedItemNotFoundBody", resourceCulture);
            }
        }
        
        public static string PurchaseNotCompleted {
            get {
                return ResourceManager.GetString("PurchaseNotCompleted", resourceCulture);
            }
        }
        
        public static string Purchases {
            get {
                return ResourceManager.GetString("Purchases", resourceCulture);
            }
        }
        
        public static string PurchasesNotRestored {
            get {
                return ResourceManager.GetString("PurchasesNotRestored", resourceCulture);
            }
        }
        
        public static string PurchasesRestored {
            get {
                return ResourceManager.GetString("PurchasesRestored", resourceCulture);
            }
        }
        
        public static string PurchaseSuccessBody {
            get {
                return ResourceManager.GetString("PurchaseSuccessBody", resourceCulture);
            }
        }
        
        public static string PurchaseSuccessTitle {
            get {
                return ResourceManager.GetString("PurchaseSuccessTitle", resourceCulture);
            }
        }
        
        public static string RemainingImages {
            get {
                return ResourceManager.GetString("RemainingImages", resourceCulture);
            }
        }
        
        public static string RemainingImagesUnlimitedPasses {
            get {
                return ResourceManager.GetString("RemainingImagesUnlimitedPasses", resourceCulture);
            }
        }
        
        public static string RemainingPasses {
            get {
                return ResourceManager.GetString("RemainingPasses", resourceCulture);
            }
        }
        
        public static string RemindMe {
            get {
                return ResourceManager.GetString("RemindMe", resourceCulture);
            }
        }
        
        public static string RemoveAdsBody {
            get {
                return ResourceManager.GetString("RemoveAdsBody", resourceCulture);
            }
        }
        
        public static string RemoveAdsTitle {
            get {
                return ResourceManager.GetString("RemoveAdsTitle", resourceCulture);
            }
        }
        
        public static string RemoveCard {
            get {
                return ResourceManager.GetString("RemoveCard", resourceCulture);
            }
        }
        
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        public static string RestorePurchasesBody {
            get {
                return ResourceManager.GetString("RestorePurchasesBody", resourceCulture);
            }
        }
        
        public static string RestorePurchasesTitle {
            get {
                return ResourceManager.GetString("RestorePurchasesTitle", resourceCulture);
            }
        }
        
        public static string RewardVideoFailedBody {
            get {
                return ResourceManager.GetString("RewardVideoFailedBody", resourceCulture);
            }
        }
        
        public static string RewardVideoFailedTitle {
            get {
                return ResourceManager.GetString("RewardVideoFailedTitle", resourceCulture);
            }
        }
        
        public static string RewardVideoLoading {
            get {
                return ResourceManager.GetString("RewardVideoLoading", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SavingBarcodeChange {
            get {
                return ResourceManager.GetString("SavingBarcodeChange", resourceCulture);
            }
        }
        
        public static string SavingCard {
            get {
                return ResourceManager.GetString("SavingCard", resourceCulture);
            }
        }
        
        public static string SearchForMerchant {
            get {
                return ResourceManager.GetString("SearchForMerchant", resourceCulture);
            }
        }
        
        public static string SearchHelp {
            get {
                return ResourceManager.GetString("SearchHelp", resourceCulture);
            }
        }
        
        public static string SearchTemplate {
            get {
                return ResourceManager.GetString("SearchTemplate", resourceCulture);
            }
        }
        
        public static string SelectOption {
            get {
                return ResourceManager.GetString("SelectOption", resourceCulture);
            }
        }
        
        public static string SendFeedback {
            get {
                return ResourceManager.GetString("SendFeedback", resourceCulture);
            }
        }
        
        public static string SendingFeedback {
            get {
                return ResourceManager.GetString("SendingFeedback", resourceCulture);
            }
        }
        
        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }
        
        public static string ShareErrorBody {
            get {
                return ResourceManager.GetString("ShareErrorBody", resourceCulture);
            }
        }
        
        public static string ShareNotSupportedBody {
            get {
                return ResourceManager.GetString("ShareNotSupportedBody", resourceCulture);
            }
        }
        
        public static string ShareNotSupportedTitle {
            get {
                return ResourceManager.GetString("ShareNotSupportedTitle", resourceCulture);
            }
        }
        
        public static string ShopOnline {
            get {
                return ResourceManager.GetString("ShopOnline", resourceCulture);
            }
        }
        
        public static string Skip {
            get {
                return ResourceManager.GetString("Skip", resourceCulture);
            }
        }
        
        public static string SortAZ {
            get {
                return ResourceManager.GetString("SortAZ", resourceCulture);
            }
        }
        
        public static string SortBy {
            get {
                return ResourceManager.GetString("SortBy", resourceCulture);
            }
        }
        
        public static string SortZA {
            get {
                return ResourceManager.GetString("SortZA", resourceCulture);
            }
        }
        
        public static string Storage {
            get {
                return ResourceManager.GetString("Storage", resourceCulture);
            }
        }
        
        public static string StoreAvailable {
            get {
                return ResourceManager.GetString("StoreAvailable", resourceCulture);
            }
        }
        
        public static string StoreCard {
            get {
                return ResourceManager.GetString("StoreCard", resourceCulture);
            }
        }
        
        public static string StoreNotAvailable {
            get {
                return ResourceManager.GetString("StoreNotAvailable", resourceCulture);
            }
        }
        
        public static string Street {
            get {
                return ResourceManager.GetString("Street", resourceCulture);
            }
        }
        
        public static string SyncNow {
            get {
                return ResourceManager.GetString("SyncNow", resourceCulture);
            }
        }
        
        public static string SynchProgressMessage {
            get {
                return ResourceManager.GetString("SynchProgressMessage", resourceCulture);
            }
        }
        
        public static string SyncSetupFailedTitle {
            get {
                return ResourceManager.GetString("SyncSetupFailedTitle", resourceCulture);
            }
        }

        public static string SyncTimeWarningBody {
            get {
                return ResourceManager.GetString("SyncTimeWarningBody", resourceCulture);
            }
        }
        
        public static string SyncTimeWarningTitle {
            get {
                return ResourceManager.GetString("SyncTimeWarningTitle", resourceCulture);
            }
        }
        
        public static string TapMapPrompt {
            get {
                return ResourceManager.GetString("TapMapPrompt", resourceCulture);
            }
        }
        
        public static string TermsOfService {
            get {
                return ResourceManager.GetString("TermsOfService", resourceCulture);
            }
        }
        
        public static string TryAgainLater {
            get {
                return ResourceManager.GetString("TryAgainLater", resourceCulture);
            }
        }
        
        public static string UnableToAccessTitle {
            get {
                return ResourceManager.GetString("UnableToAccessTitle", resourceCulture);
            }
        }
        
        public static string UnableToAccessBody {
            get {
                return ResourceManager.GetString("UnableToAccessBody", resourceCulture);
            }
        }
        
        public static string UnableToAddPassBody {
            get {
                return ResourceManager.GetString("UnableToAddPassBody", resourceCulture);
            }
        }
        
        public static string UnableToAddPassTitle {
            get {
                return ResourceManager.GetString("UnableToAddPassTitle", resourceCulture);
            }
        }
        
        public static string UnableToConnectoPurchaseService {
            get {
                return ResourceManager.GetString("UnableToConnectoPurchaseService", resourceCulture);
            }
        }
        
        public static string UnableToContinueBody {
            get {
                return ResourceManager.GetString("UnableToContinueBody", resourceCulture);
            }
        }
        
        public static string UnableToContinueTitle {
            get {
                return ResourceManager.GetString("UnableToContinueTitle", resourceCulture);
            }
        }
        
        public static string UnableToDeleteCard {
            get {
                return ResourceManager.GetString("UnableToDeleteCard", resourceCulture);
            }
        }
        
        public static string UnableToFind {
            get {
                return ResourceManager.GetString("UnableToFind", resourceCulture);
            }
        }
        
        public static string UnableToFindLocation {
            get {
                return ResourceManager.GetString("UnableToFindLocation", resourceCulture);
            }
        }
        
        public static string UnableToLoginBody {
            get {
                return ResourceManager.GetString("UnableToLoginBody", resourceCulture);
            }
        }
        
        public static string UnableToLoginTitle {
            get {
                return ResourceManager.GetString("UnableToLoginTitle", resourceCulture);
            }
        }
        
        public static string UnableToRemoveCard {
            get {
                return ResourceManager.GetString("UnableToRemoveCard", resourceCulture);
            }
        }
        
        public static string UnableToSaveCardType {
            get {
                return ResourceManager.GetString("UnableToSaveCardType", resourceCulture);
            }
        }
        
        public static string UnableToSaveLocation {
            get {
                return ResourceManager.GetString("UnableToSaveLocation", resourceCulture);
            }
        }
        
        public static string UnableToShowCard {
            get {
                return ResourceManager.GetString("UnableToShowCard", resourceCulture);
            }
        }
        
        public static string UnlimitedBodyIos {
            get {
                return ResourceManager.GetString("UnlimitedBodyIos", resourceCulture);
            }
        }
        
        public static string UnlimitedBodyAndroid {
            get {
                return ResourceManager.GetString("UnlimitedBodyAndroid", resourceCulture);
            }
        }
        
        public static string UnlimitedImages {
            get {
                return ResourceManager.GetString("UnlimitedImages", resourceCulture);
            }
        }
        
        public static string UnlimitedPasses {
            get {
                return ResourceManager.GetString("UnlimitedPasses", resourceCulture);
            }
        }
        
        public static string UnlimitedPassesImages {
            get {
                return ResourceManager.GetString("UnlimitedPassesImages", resourceCulture);
            }
        }
        
        public static string UnlimitedTitle {
            get {
                return ResourceManager.GetString("UnlimitedTitle", resourceCulture);
            }
        }
        
        public static string UpdateBalance {
            get {
                return ResourceManager.GetString("UpdateBalance", resourceCulture);
            }
        }

        public static string UpdateRequired {
            get {
                return ResourceManager.GetString("UpdateRequired", resourceCulture);
            }
        }

        public static string UpdateSyncBody {
            get {
                return ResourceManager.GetString("UpdateSyncBody", resourceCulture);
            }
        }
        
        public static string Updating {
            get {
                return ResourceManager.GetString("Updating", resourceCulture);
            }
        }
        
        public static string UpdatingBalance {
            get {
                return ResourceManager.GetString("UpdatingBalance", resourceCulture);
            }
        }
        
        public static string UpdatingLogosMessage {
            get {
                return ResourceManager.GetString("UpdatingLogosMessage", resourceCulture);
            }
        }
        
        public static string UserCancelledPurchase {
            get {
                return ResourceManager.GetString("UserCancelledPurchase", resourceCulture);
            }
        }
        
        public static string UpgradeNow {
            get {
                return ResourceManager.GetString("UpgradeNow", resourceCulture);
            }
        }
        
        public static string ValidDatePrompt {
            get {
                return ResourceManager.GetString("ValidDatePrompt", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string Welcome {
            get {
                return ResourceManager.GetString("Welcome", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}

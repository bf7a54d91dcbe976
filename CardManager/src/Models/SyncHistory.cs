/*
 * Exposes app settings and flags as properties backed directly by Xamarin.Essentials Preferences:
 * each getter reads the key named after the property and returns the given default when the key is
 * absent, and each setter writes it at once. Apart from StoreFileName the class holds no state of
 * its own, so every instance sees the same values and they persist across app restarts.
 */
using System;
using Xamarin.Essentials;

namespace CardManager.Models
{
    public class SyncHistory
    {
        public int CurrentAvailableCardsFilter
        {
            // The key is nameof the property, so renaming a property leaves its stored value
            // behind under the former key.
            get => Preferences.Get(nameof(CurrentAvailableCardsFilter), 0);
            set => Preferences.Set(nameof(CurrentAvailableCardsFilter), value);
        }

        public int CardTypeFilter
        {
            // Defaults to the All category, cast to int because Preferences stores ints rather
            // than enums.
            get => Preferences.Get(nameof(CardTypeFilter), (int)Cm.Common.CardServices.Category.All);
            set => Preferences.Set(nameof(CardTypeFilter), value);
        }

        /// <summary>
        /// A plain readonly field, not a preference; it is the same fixed string on every instance.
        /// </summary>
        public readonly string StoreFileName = "ConstantStoreFileName";
        public bool AcceptedEULA
        {
            // False until something sets it; the getter cannot tell an explicit false from a
            // missing key.
            get => Preferences.Get(nameof(AcceptedEULA), false);
            set => Preferences.Set(nameof(AcceptedEULA), value);
        }

        public bool CompletedOnboarding
        {
            get => Preferences.Get(nameof(CompletedOnboarding), false);
            set => Preferences.Set(nameof(CompletedOnboarding), value);
        }

        public bool CopiedOldBackupFiles
        {
            get => Preferences.Get(nameof(CopiedOldBackupFiles), false);
            set => Preferences.Set(nameof(CopiedOldBackupFiles), value);
        }

        public bool BackupPinValidated
        {
            get => Preferences.Get(nameof(BackupPinValidated), false);
            set => Preferences.Set(nameof(BackupPinValidated), value);
        }

        public bool IsDarkModeSet
        {
            get => Preferences.Get(nameof(IsDarkModeSet), false);
            set => Preferences.Set(nameof(IsDarkModeSet), value);
        }

        public int CurrentBackupStrategy
        {
            get => Preferences.Get(nameof(CurrentBackupStrategy), 0);
            set => Preferences.Set(nameof(CurrentBackupStrategy), value);
        }

        public bool AcceptedUpgradeNotice
        {
            get => Preferences.Get(nameof(AcceptedUpgradeNotice), false);
            set => Preferences.Set(nameof(AcceptedUpgradeNotice), value);
        }
        public DateTime RateApplicationRequestDate
        {
            // Until set, this reads as default(DateTime), that is DateTime.MinValue, so date
            // arithmetic with it sees a very old date.
            get => Preferences.Get(nameof(RateApplicationRequestDate), default(DateTime));
            set => Preferences.Set(nameof(RateApplicationRequestDate), value);
        }

        public int TotalAppUses
        {
            // Starts at 0; the property only stores what is assigned, so counting a use means
            // reading, adding and writing back.
            get => Preferences.Get(nameof(TotalAppUses), 0);
            set => Preferences.Set(nameof(TotalAppUses), value);
        }

        public bool RemovedAdsPurchased
        {
            get => Preferences.Get(nameof(RemovedAdsPurchased), false);
            set => Preferences.Set(nameof(RemovedAdsPurchased), value);
        }

        public string LocalBackupLocation
        {
            // Defaults to null when no location has been stored.
            get => Preferences.Get(nameof(LocalBackupLocation), null);
            set => Preferences.Set(nameof(LocalBackupLocation), value);
        }

        public bool StopLogging
        {
            get => Preferences.Get(nameof(StopLogging), false);
            set => Preferences.Set(nameof(StopLogging), value);
        }

        public bool SavedTruncatedCardNumber
        {
            get => Preferences.Get(nameof(SavedTruncatedCardNumber), false);
            set => Preferences.Set(nameof(SavedTruncatedCardNumber), value);
        }

        public bool ShowDistinctOnly
        {
            get => Preferences.Get(nameof(ShowDistinctOnly), false);
            set => Preferences.Set(nameof(ShowDistinctOnly), value);
        }

        public bool AlertUpdatedProVersion
        {
            get => Preferences.Get(nameof(AlertUpdatedProVersion), false);
            set => Preferences.Set(nameof(AlertUpdatedProVersion), value);
        }

        public string IsTimeCorrect
        {
            // A string rather than a bool, so null for never set stays distinct from any stored
            // text.
            get => Preferences.Get(nameof(IsTimeCorrect), null);
            set => Preferences.Set(nameof(IsTimeCorrect), value);
        }


        public bool PerformedAddedInitialSync
        {
            get => Preferences.Get(nameof(PerformedAddedInitialSync), false);
            set => Preferences.Set(nameof(PerformedAddedInitialSync), value);
        }

        public bool CheckedPreviousPurchases
        {
            get => Preferences.Get(nameof(CheckedPreviousPurchases), false);
            set => Preferences.Set(nameof(CheckedPreviousPurchases), value);
        }

        public bool IsPurchasePriceCached
        {
            // Stored independently of the prices below, which return their built-in defaults until
            // a price string is written.
            get => Preferences.Get(nameof(IsPurchasePriceCached), false);
            set => Preferences.Set(nameof(IsPurchasePriceCached), value);
        }

        public string MonthlyPrice
        {
            // Fixed default text returned until a price is stored; it is shown as given, with no
            // currency conversion.
            get => Preferences.Get(nameof(MonthlyPrice), "$1.99");
            set => Preferences.Set(nameof(MonthlyPrice), value);
        }

        public string AnnualPrice
        {
            get => Preferences.Get(nameof(AnnualPrice), "$8.99");
            set => Preferences.Set(nameof(AnnualPrice), value);
        }

        public string LifeTimePrice
        {
            get => Preferences.Get(nameof(LifeTimePrice), "$14.99");
            set => Preferences.Set(nameof(LifeTimePrice), value);
        }
    }
}

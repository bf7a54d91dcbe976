/*
 * Groups DbManager methods that work on card type and merchant rows. The card type queries first
 * fetch the current account's B2C id, then filter rows by it, and return null instead of a list
 * when that id is empty. The delete helpers remove rows by guid: either every merchant row absent
 * from a supplied list, or one card type, which is also dropped from the in-memory CardTypes
 * collection.
 */
using CardManager.Database.Base;
using CardManager.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        public async Task<bool> RemoveMissingFromDatabaseUsingList(List<Models.CardMerchantInfo> modelsToKeep)
        {
            var allDbModels = await GetAll<Models.CardMerchantInfo>(Instance.Connection, false);
            // Except matches stored rows against the kept ones with
            // CardMerchantInfoEqualityComparer, also collapses duplicate stored rows, and runs
            // lazily inside the loop; for example, stored A, B, C with A and C kept deletes only
            // B.
            var modelsToRemove = allDbModels.Except(modelsToKeep, new CardMerchantInfoEqualityComparer());

            // Remove each model that is not in the supplied list
            foreach (var model in modelsToRemove)
            {
                // Deleting by guid removes every stored row with that guid, passing true where
                // DeleteCardTypes passes its softDelete flag.
                await DeleteByQuery<Models.CardMerchantInfo>(m => m.CardMerchantInfoGuid == model.CardMerchantInfoGuid, Instance.Connection, true);
            }

            // True is returned no matter what each delete reported.
            return true;
        }
        public async Task<List<CardTypeModel>> GetSoftDeletedCardTypes()
        {
            // Get the B2C ID
            Guid b2CId = await SystemServices.GetB2CId();

            // Callers must handle null here, not an empty list.
            if (b2CId != Guid.Empty)
            {
                // This selects soft-deleted card types belonging to the current account.
                var cardTypes = await GetByQuery<CardTypeModel>(
                     c => c.SoftDeleted == true
                     && c.B2CId == b2CId,
                     Instance.Connection,
                     true
                );

                // Copies the query results into a fresh list owned by the caller.
                List<CardTypeModel> result = new List<CardTypeModel>();
                foreach (var cardType in cardTypes)
                {
                    result.Add(cardType);
                }

                return result;
            }

            return null;
        }

        public async Task<List<CardTypeModel>> GetCardTypesNotSyncedWithiCloud()
        {
            // Get the B2C ID
            Guid b2CId = await SystemServices.GetB2CId();

            if (b2CId != Guid.Empty)
            {
                return await GetByQuery<CardTypeModel>(
                     c => c.ChangesSyncedWithiCloud == false
                     && c.B2CId == b2CId,
                     Instance.Connection,
                     true
                );
            }

            return null;
        }

        public async Task<List<CardTypeModel>> GetCardTypesNotSyncedWithDropbox()
        {
            // Get the B2C ID
            Guid b2CId = await SystemServices.GetB2CId();

            if (b2CId != Guid.Empty)
            {
                return await GetByQuery<CardTypeModel>(
                     c => c.ChangesSyncedWithDropbox == false
                     && c.B2CId == b2CId,
                     Instance.Connection,
                     true
                );
            }

            return null;
        }

        public async Task<bool> DeleteCardTypes(CardTypeModel cardType, bool softDelete)
        {
            if (cardType == null)
            {
                return false;
            }

            // Success is not checked before the collection update below, so the card type leaves
            // the display even when the delete fails.
            bool success = await DeleteByQuery<CardTypeModel>(f => f.CardTypeGuid == cardType.CardTypeGuid, Instance.Connection, softDelete);

            // Remove from the collection so that it doesn't show up
            // without refreshing the entire display
            CardTypes.Remove(cardType);
            OnPropertyChanged(nameof(CardTypes));

            return success;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Models;
using CardManager.Database.Base;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {

        /// <summary>
        /// Asynchronously removes any CardType objects in the database that do not appear inside 
        /// the supplied list. This handles deleting anything that got removed from the central 
        /// iCloud copy but doesn't capture anything that got added.
        /// </summary>
        /// <returns>A boolean indicating whether the operation was successful.</returns>
        public async Task<bool> RemoveMissingFromDatabaseUsingList(List<CardTypeModel> modelsToKeep)
        {

            // Retrieve a list of all CardTypeModel objects from the database
            var allDbModels = await GetAll<CardTypeModel>(Instance.Connection, false);

            // Filter out the CardTypeModel objects that are not present in the modelsToKeep list
            IEnumerable<CardTypeModel> modelsToRemove = allDbModels.Except(modelsToKeep, new CardTypeEqualityComparer());

            // Iterate over the CardTypeModel objects to be removed
            foreach (var model in modelsToRemove)
            {
                // Delete the CardTypeModel object from the database based on its CardTypeGuid
                await DeleteByQuery<CardTypeModel>(m => m.CardTypeGuid == model.CardTypeGuid, Instance.Connection, true);
            }

            // Return true indicating the operation was successful
            return true;
        }
    }
}

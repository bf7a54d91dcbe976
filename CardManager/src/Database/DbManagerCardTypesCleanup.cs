/*
 * Deletes every stored card type that has no match in the caller's list, then deletes each
 * leftover row by its CardTypeGuid on the shared DbManager connection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CardManager.Database.Base;
using CardManager.Models;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {
        /// <summary>
        /// Delete all card types except the ones that are passed
        /// </summary>
        public async Task<bool> DeleteAllCardTypesExcept(List<CardTypeModel> modelsToKeep)
        {
            // Except matches rows through CardTypeEqualityComparer, so an empty keep list deletes
            // every card type.
            foreach (var model in (await GetAll<Models.CardTypeModel>(DbManager.Instance.Connection, false)).Except(
                modelsToKeep,
                new CardTypeEqualityComparer()))
            {
                // Deletes by guid, so all rows sharing this guid go together.
                await DeleteByQuery<CardTypeModel>(x => x.CardTypeGuid == model.CardTypeGuid,
                    DbManager.Instance.Connection, true);
            }


            // Returns true even when no rows were deleted.
            return true;
        }
    }
}

/*
 * Stores card URL records and merchant-to-group mappings from a server payload and mirrors both
 * tables in bindable collections. RefreshCardUrlsAllAsync upserts the payload, and only if every
 * upsert succeeded does it delete the local rows the payload no longer contains. It then reloads
 * both tables into the existing collections.
 */
using CardManager.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using PCLStorage;
using CardManager.Database.Base;
using static CardManager.Config.AppData;
using static CardManager.Extensions.AppExtensions;
using System.Collections.ObjectModel;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;
using System.Linq;
using Cm.Common;
using static Xamarin.Forms.CommonCore.CoreExtensions;

namespace CardManager.Database
{
    public partial class DbManager : DbBase
    {

        /// <summary>
        /// Both collections are created empty on demand. Their setters raise a change only when a
        /// different instance is assigned.
        /// </summary>
        public ObservableCollection<CardUrlsModel> CardUrls {
            get { return _CardUrls ?? (_CardUrls = new ObservableCollection<CardUrlsModel>()); }
            set {
                if (Equals(CardUrls, value)) return;
                _CardUrls = value;
                OnPropertyChanged();
            } }

        public ObservableCollection<MerchanIdGroupId> MerchanIdGroupId
        {
            get { return _merchanIdGroupId ?? (_merchanIdGroupId = new ObservableCollection<MerchanIdGroupId>()); }
            set
            {
                if (Equals(MerchanIdGroupId, value)) return;
                _merchanIdGroupId = value;
                OnPropertyChanged();
            }
        }
        #region UrlMethods
        /// <summary>
        /// A null payload fails. Otherwise all URLs are saved before all merchant groups, every
        /// item is attempted, and any failure makes the result false.
        /// </summary>
        internal async Task<Boolean> AddUpdateMerchantGroupCardUrlsAsync(MerchantGroupCardUrls merchantGroupCardUrls)
        {
			if (merchantGroupCardUrls == null)
                return false;
            Boolean success = true;
            IEnumerable<CardUrlsModel> urls = merchantGroupCardUrls.CardUrls;
            IEnumerable<MerchanIdGroupId> merchantGroups = merchantGroupCardUrls.MerchanIdGroupIds;
            foreach (var url in urls)
            {
                if(!await AddUpdateCardUrlAsync(url))
                    success = false;
            }
            foreach(var merchantGroup in merchantGroups)
            {
                if (!await AddUpdateMerchantGroupsAsync(merchantGroup))
                    success = false;

            }
            return success;
        }

        internal async Task<Boolean> AddUpdateCardUrlAsync(CardUrlsModel CardUrl)
        {
            return await this.AddOrUpdate(CardUrl, x => x.CardUrlsId, Instance.Connection);
        }

        internal async Task<Boolean> AddUpdateMerchantGroupsAsync(MerchanIdGroupId merchantGroup)
        {
            // Merchant groups are matched on MerchantId rather than on a group key, so a payload
            // entry for a merchant that is already stored updates that row.
            return await this.AddOrUpdate(merchantGroup, x => x.MerchantId, Instance.Connection);
        }


        internal async Task<List<CardUrlsModel>> GetAllCardUrls()
        {
            return await GetAll<CardUrlsModel>(Instance.Connection).ConfigureAwait(false);
        }

        internal async Task<List<MerchanIdGroupId>> GetAllMerchantGroups()
        {
            return await GetAll<MerchanIdGroupId>(Instance.Connection).ConfigureAwait(false);
        }
        /// <summary>
        /// A null load assigns null, which the getters replace with an empty collection on the next
        /// read.
        /// </summary>
        internal async Task InitializeCardUrls()
        {
            var urls = await GetAllCardUrls();
            CardUrls = urls?.ToObservable();

            var groups = await GetAllMerchantGroups();
            MerchanIdGroupId = groups?.ToObservable();
        }

        internal async Task<Boolean> RefreshCardUrlsAllAsync(MerchantGroupCardUrls merchantGroup)
        {
            Boolean updateResult = await AddUpdateMerchantGroupCardUrlsAsync(merchantGroup);
            // Cleaning runs only after a fully successful upsert, so a partly failed payload never
            // deletes rows. The returned value is the upsert result either way.
            if (updateResult)
                await CleanMerchantGroupCardUrls(merchantGroup);
            var cardUrlsAll = await GetAll<CardUrlsModel>(Instance.Connection);

            // The collections are cleared and refilled in place rather than replaced, so anything
            // bound to these instances sees the reloaded rows. Each Add raises its own collection
            // change before the property change below.
            CardUrls.Clear();
            cardUrlsAll.ForEach(obj => CardUrls.Add(obj));
            OnPropertyChanged(nameof(CardUrls));

            var merchantGroupAll = await GetAll<MerchanIdGroupId>(Instance.Connection);
            MerchanIdGroupId.Clear();
            merchantGroupAll.ForEach(obj => MerchanIdGroupId.Add(obj));
            OnPropertyChanged(nameof(MerchanIdGroupId));

            return updateResult;
        }

        /// <summary>
        /// Deletes every stored row that the given payload lacks, using the two equality comparers
        /// to match rows. For example, stored URL rows A, B and C against a payload matching B and
        /// C delete A. Rows are deleted one query at a time, and the method returns true whenever
        /// it completes.
        /// </summary>
        public async Task<Boolean> CleanMerchantGroupCardUrls(MerchantGroupCardUrls merchantGroupModel)
        {
            List<CardUrlsModel> cardUrlModels = await GetAll<CardUrlsModel>(Instance.Connection);
            List<MerchanIdGroupId> merchanIdGroupIds = await GetAll<MerchanIdGroupId>(Instance.Connection);
            IEnumerable<CardUrlsModel> inDeleteMerchantGroupCardUrlNotInApi = cardUrlModels.Except(merchantGroupModel?.CardUrls, new CardUrlsModelEqualityComparer());
            foreach (CardUrlsModel model in inDeleteMerchantGroupCardUrlNotInApi)
            {
                await DeleteByQuery<CardUrlsModel>(m => m.CardUrlsId == model.CardUrlsId, Instance.Connection);
            }

            IEnumerable<MerchanIdGroupId> inDeleteMerchantGroupApiNotInLocal = merchanIdGroupIds.Except(merchantGroupModel?.MerchanIdGroupIds, new MerchantGroupEqualityComparer());
            foreach (MerchanIdGroupId model in inDeleteMerchantGroupApiNotInLocal)
            {
                await DeleteByQuery<MerchanIdGroupId>(m => m.MerchantId == model.MerchantId, Instance.Connection);
            }

            return true;
        }

        #endregion
    }




}

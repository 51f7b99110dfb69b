/*
 * Keeps a local SQLite cache of the app's fetched data and of two shopping carts through one
 * sqlite-net async connection opened in the constructor, which finishes creating every table
 * before it returns. Most data types are kept as a single row: each Save method wipes its table
 * and inserts the new object, and the matching Get returns the first row or null. Several Save and
 * Get pairs share the PackChannelsListDto or AddOnDetailsListDto table, so saving through one
 * replaces what another stored. The cart and unsubscribe-cart methods keep many rows instead, and
 * only cart add, delete and update send a SetCartBadge message. ClearDatabase removes the rows of
 * most tables in one blocking pass.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLite;
using Talvitec.Model;
using Xamarin.Forms;
using System.Linq;

namespace Talvitec.Data
{
    /// <summary>
    /// Methods that read .Result or call Wait() block the calling thread until that database step
    /// completes; the task they return covers only the final step, usually the insert.
    /// </summary>
    public class TalvitecDatabase
    {
        /// <summary>
        /// Opened once per instance and never replaced; every table this class reads or writes
        /// lives in the file at the path given to the constructor.
        /// </summary>
        readonly SQLiteAsyncConnection database;
        /// <summary>
        /// Opens the connection at dbPath and creates the 29 tables one after another, waiting on
        /// each, so no other method can run against a missing table. Creating a table that already
        /// exists keeps its rows, so cached data survives restarts.
        /// </summary>
        public TalvitecDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<LoginDetailsOutputDto>().Wait();
            database.CreateTableAsync<ForgotPasswordOutputDto>().Wait();
            database.CreateTableAsync<ByMonthDetails>().Wait();
            database.CreateTableAsync<Recommendedpack>().Wait();
            database.CreateTableAsync<TransactionHistoryDto>().Wait();
            database.CreateTableAsync<RechargeByAmountOutputDto>().Wait();
            database.CreateTableAsync<LanguageListDto>().Wait();
            database.CreateTableAsync<SunShineStoreOutputDto>().Wait();
            database.CreateTableAsync<ProductListDto>().Wait();
            database.CreateTableAsync<PackDetailsListDto>().Wait();
            database.CreateTableAsync<AddOnDetailsListDto>().Wait();
            database.CreateTableAsync<AlacarteDetailsListDto>().Wait();
            database.CreateTableAsync<NetworkDetailsListDto>().Wait();
            database.CreateTableAsync<UserPasswordDto>().Wait();
            database.CreateTableAsync<ShoppingCart>().Wait();
            database.CreateTableAsync<UnsubscribeShoppingCart>().Wait();
            database.CreateTableAsync<RechargeByMonthOutputDto>().Wait();
            database.CreateTableAsync<StateListDto>().Wait();
            database.CreateTableAsync<CustomercareContactDto>().Wait();
            database.CreateTableAsync<PackChannelsListDto>().Wait();
            database.CreateTableAsync<ChangeNumberDto>().Wait();
            database.CreateTableAsync<ChangePasswordDto>().Wait();
            database.CreateTableAsync<OffersAndDiscountsDto>().Wait();
            database.CreateTableAsync<NetworkPackagesDto>().Wait();
            database.CreateTableAsync<FTAOutputList>().Wait();
            database.CreateTableAsync<RefreshTypeListDto>().Wait();
            database.CreateTableAsync<ComplaintManagementDto>().Wait();
            database.CreateTableAsync<PackChannelsListNewDto>().Wait();
            database.CreateTableAsync<SubscriptionDetailsDto>().Wait();
        }

        /// <summary>
        /// Leaves loginDetails as the only row. When the count is above zero, the DELETE runs and
        /// is waited on before the insert starts, and the returned task yields the rows inserted, 1
        /// on success. Example: with 2 old rows, the count of 2 passes the check, both rows are
        /// deleted, and the insert leaves 1 row.
        /// </summary>
        public Task<int> SaveLoginDetailsAsync(LoginDetailsOutputDto loginDetails)
        {
            if (database.Table<LoginDetailsOutputDto>().CountAsync().Result > 0)
            {
                // Reading .Result makes the wipe finish before InsertAsync is called, so the
                // insert cannot run ahead of the delete and be removed by it.
                var list = database.ExecuteAsync("DELETE FROM LoginDetailsOutputDto").Result;
                return database.InsertAsync(loginDetails);
            }
            else
            {
                // An empty table needs no wipe; the insert alone makes the object the only row.
                return database.InsertAsync(loginDetails);
            }
        }
        /// <summary>
        /// Yields null when no login has been saved or after ClearDatabase, so callers must handle
        /// null.
        /// </summary>
        public Task<LoginDetailsOutputDto> GetLoginDetails()
        {
            return database.Table<LoginDetailsOutputDto>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same count, delete and insert steps as the login save, on the ForgotPasswordOutputDto
        /// table; the raw DELETE text has to name the table CreateTableAsync made for this type.
        /// </summary>
        public Task<int> SaveForgotPasswordDetailsAsync(ForgotPasswordOutputDto fpDetails)
        {
            if (database.Table<ForgotPasswordOutputDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM ForgotPasswordOutputDto").Result;
                return database.InsertAsync(fpDetails);
            }
            else
            {
                return database.InsertAsync(fpDetails);
            }
        }
        /// <summary>
        /// Yields null until a forgot-password result has been saved.
        /// </summary>
        public Task<ForgotPasswordOutputDto> GetForgotPasswordDetails()
        {
            return database.Table<ForgotPasswordOutputDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Replaces the single UserPasswordDto row. The wipe is synchronous but the insert task is
        /// handed back unawaited, so a caller that reads before awaiting it may find the table
        /// empty.
        /// </summary>
        public Task<int> SaveUserPasswordDetailsAsync(UserPasswordDto passwordDetails)
        {
            if (database.Table<UserPasswordDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM UserPasswordDto").Result;
                return database.InsertAsync(passwordDetails);
            }
            else
            {
                return database.InsertAsync(passwordDetails);
            }
        }
        /// <summary>
        /// Returns the stored row, or null on an empty table.
        /// </summary>
        public Task<UserPasswordDto> GetUserPasswordDetails()
        {
            return database.Table<UserPasswordDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Stores the ChangeNumberDto as the sole row of its table by the same count, delete and
        /// insert steps.
        /// </summary>
        public Task<int> SaveNewNumberDetailsAsync(ChangeNumberDto passwordDetails)
        {
            if (database.Table<ChangeNumberDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM ChangeNumberDto").Result;
                return database.InsertAsync(passwordDetails);
            }
            else
            {
                return database.InsertAsync(passwordDetails);
            }
        }
        /// <summary>
        /// Returns the single ChangeNumberDto row, or null.
        /// </summary>
        public Task<ChangeNumberDto> GetNewNumberDetails()
        {
            return database.Table<ChangeNumberDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Keeps only the latest ChangePasswordDto; an earlier one is deleted before the insert.
        /// </summary>
        public Task<int> SaveNewPasswordDetailsAsync(ChangePasswordDto passwordDetails)
        {
            if (database.Table<ChangePasswordDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM ChangePasswordDto").Result;
                return database.InsertAsync(passwordDetails);
            }
            else
            {
                return database.InsertAsync(passwordDetails);
            }
        }
        /// <summary>
        /// Returns that one row, or null when nothing was saved.
        /// </summary>
        public Task<ChangePasswordDto> GetNewPasswordDetails()
        {
            return database.Table<ChangePasswordDto>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// ByMonthDetails holds one current-pack row; a second save replaces the first rather than
        /// adding to it.
        /// </summary>
        public Task<int> SaveCurrentPackDetails(ByMonthDetails currentDetails)
        {
            if (database.Table<ByMonthDetails>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM ByMonthDetails").Result;
                return database.InsertAsync(currentDetails);
            }
            else
            {
                return database.InsertAsync(currentDetails);
            }

        }
        /// <summary>
        /// Returns the current-pack row, or null before any save.
        /// </summary>
        public Task<ByMonthDetails> GetCurrentPackDetails()
        {
            return database.Table<ByMonthDetails>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Stores one Recommendedpack object; a later save deletes it first.
        /// </summary>
        public Task<int> SaveRecommendedPacksDetails(Recommendedpack recommendedpack)
        {
            if (database.Table<Recommendedpack>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM Recommendedpack").Result;
                return database.InsertAsync(recommendedpack);
            }
            else
            {
                return database.InsertAsync(recommendedpack);
            }

        }
        /// <summary>
        /// Returns the stored Recommendedpack, or null.
        /// </summary>
        public Task<Recommendedpack> GetRecommendedPacksDetails()
        {
            return database.Table<Recommendedpack>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Keeps only the most recently saved OffersAndDiscountsDto.
        /// </summary>
        public Task<int> SaveOffersandDiscountsDetails(OffersAndDiscountsDto offersAndDiscounts)
        {
            if (database.Table<OffersAndDiscountsDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM OffersAndDiscountsDto").Result;
                return database.InsertAsync(offersAndDiscounts);
            }
            else
            {
                return database.InsertAsync(offersAndDiscounts);
            }

        }
        /// <summary>
        /// Returns the saved offers row, or null.
        /// </summary>
        public Task<OffersAndDiscountsDto> GetOffersandDiscountsDetails()
        {
            return database.Table<OffersAndDiscountsDto>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// This table keeps only the last saved TransactionHistoryDto object; every earlier row is
        /// deleted on each save.
        /// </summary>
        public Task<int> SaveTransactionDetailsAsync(TransactionHistoryDto transactionDetails)
        {
            if (database.Table<TransactionHistoryDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM TransactionHistoryDto").Result;
                return database.InsertAsync(transactionDetails);
            }
            else
            {
                return database.InsertAsync(transactionDetails);
            }
        }
        /// <summary>
        /// Returns that single row, or null when none is stored.
        /// </summary>
        public Task<TransactionHistoryDto> GetTransactionDetails()
        {
            return database.Table<TransactionHistoryDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Replaces the RechargeByAmountOutputDto row; it has its own table apart from the by-month
        /// result.
        /// </summary>
        public Task<int> SaveAmountDetailsAsync(RechargeByAmountOutputDto rechargeDetails)
        {
            if (database.Table<RechargeByAmountOutputDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM RechargeByAmountOutputDto").Result;
                return database.InsertAsync(rechargeDetails);
            }
            else
            {
                return database.InsertAsync(rechargeDetails);
            }
        }
        /// <summary>
        /// Returns the by-amount row, or null.
        /// </summary>
        public Task<RechargeByAmountOutputDto> GetAmountDetailAsync()
        {
            return database.Table<RechargeByAmountOutputDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Writes RechargeByMonthOutputDto, a table separate from the ByMonthDetails one used by
        /// SaveCurrentPackDetails, so neither save clears the other.
        /// </summary>
        public Task<int> SaveMonthDetailsAsync(RechargeByMonthOutputDto rechargeDetails)
        {
            if (database.Table<RechargeByMonthOutputDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM RechargeByMonthOutputDto").Result;
                return database.InsertAsync(rechargeDetails);
            }
            else
            {
                return database.InsertAsync(rechargeDetails);
            }
        }
        /// <summary>
        /// Returns the by-month row, or null.
        /// </summary>
        public Task<RechargeByMonthOutputDto> GetMonthDetailAsync()
        {
            return database.Table<RechargeByMonthOutputDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Writes to the LanguageListDto table, which GetPacksDetailsAsync reads back.
        /// </summary>
        public Task<int> SavePacksDetailsAsync(LanguageListDto languageListDetails)
        {
            if (database.Table<LanguageListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM LanguageListDto").Result;
                return database.InsertAsync(languageListDetails);
            }
            else
            {
                return database.InsertAsync(languageListDetails);
            }
        }
        /// <summary>
        /// Awaits the query and returns the first LanguageListDto row, or null on an empty table.
        /// </summary>
        public async Task<LanguageListDto> GetPacksDetailsAsync()
        {
            var data = await database.Table<LanguageListDto>().FirstOrDefaultAsync();
            return data;
        }
        /// <summary>
        /// Keeps one ProductListDto row, replacing any stored one.
        /// </summary>
        public Task<int> SaveProductDetailsAsync(ProductListDto productDetails)
        {
            if (database.Table<ProductListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM ProductListDto").Result;
                return database.InsertAsync(productDetails);
            }
            else
            {
                return database.InsertAsync(productDetails);
            }
        }
        /// <summary>
        /// Returns the product row, or null.
        /// </summary>
        public Task<ProductListDto> GetProductDetails()
        {
            return database.Table<ProductListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Keeps one PackDetailsListDto row, replacing any stored one.
        /// </summary>
        public Task<int> SavePackageDetailsAsync(PackDetailsListDto packDetails)
        {
            if (database.Table<PackDetailsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM PackDetailsListDto").Result;
                return database.InsertAsync(packDetails);
            }
            else
            {
                return database.InsertAsync(packDetails);
            }
        }
        /// <summary>
        /// Returns the package row, or null.
        /// </summary>
        public Task<PackDetailsListDto> GetPackageDetails()
        {
            return database.Table<PackDetailsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Shares the AddOnDetailsListDto table with SaveAddonSubscibedDetailsAsync, so calling
        /// either one deletes what the other stored.
        /// </summary>
        public Task<int> SaveAddonDetailsAsync(AddOnDetailsListDto AddonDetails)
        {
            if (database.Table<AddOnDetailsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM AddOnDetailsListDto").Result;
                return database.InsertAsync(AddonDetails);
            }
            else
            {
                return database.InsertAsync(AddonDetails);
            }
        }
        /// <summary>
        /// GetAddonDetails and GetAddonSubscribedDetails run the same query, so both return
        /// whichever add-on object was saved last.
        /// </summary>
        public Task<AddOnDetailsListDto> GetAddonDetails()
        {
            return database.Table<AddOnDetailsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Same table and same wipe as SaveAddonDetailsAsync; the two methods have the same effect.
        /// </summary>
        public Task<int> SaveAddonSubscibedDetailsAsync(AddOnDetailsListDto AddonDetails)
        {
            if (database.Table<AddOnDetailsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM AddOnDetailsListDto").Result;
                return database.InsertAsync(AddonDetails);
            }
            else
            {
                return database.InsertAsync(AddonDetails);
            }
        }
        public Task<AddOnDetailsListDto> GetAddonSubscribedDetails()
        {
            return database.Table<AddOnDetailsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Keeps one NetworkDetailsListDto row; it does not touch the NetworkPackagesDto table.
        /// </summary>
        public Task<int> SaveNetworksDetailsAsync(NetworkDetailsListDto networkDetails)
        {
            if (database.Table<NetworkDetailsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM NetworkDetailsListDto").Result;
                return database.InsertAsync(networkDetails);
            }
            else
            {
                return database.InsertAsync(networkDetails);
            }
        }
        /// <summary>
        /// Returns the network row, or null.
        /// </summary>
        public Task<NetworkDetailsListDto> GetNetworksDetails()
        {
            return database.Table<NetworkDetailsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Replaces the single NetworkPackagesDto row.
        /// </summary>
        public Task<int> SavePackageNetworksDetailsAsync(NetworkPackagesDto networkDetails)
        {
            if (database.Table<NetworkPackagesDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM NetworkPackagesDto").Result;
                return database.InsertAsync(networkDetails);
            }
            else
            {
                return database.InsertAsync(networkDetails);
            }
        }
        /// <summary>
        /// Returns that row, or null.
        /// </summary>
        public Task<NetworkPackagesDto> GetPackageNetworksDetails()
        {
            return database.Table<NetworkPackagesDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Keeps one AlacarteDetailsListDto row; the parameter name aside, only that table is
        /// touched.
        /// </summary>
        public Task<int> SaveAlacarteDetailsAsync(AlacarteDetailsListDto networkDetails)
        {
            if (database.Table<AlacarteDetailsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM AlacarteDetailsListDto").Result;
                return database.InsertAsync(networkDetails);
            }
            else
            {
                return database.InsertAsync(networkDetails);
            }
        }
        /// <summary>
        /// Returns the à la carte row, or null.
        /// </summary>
        public Task<AlacarteDetailsListDto> GetAlacarteDetails()
        {
            return database.Table<AlacarteDetailsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// One of six save methods that write PackChannelsListDto. This one and the Cuarte, base
        /// and MYFTA-channel saves wipe the whole table, so only the newest object remains.
        /// Example: saving home, then base, leaves only the base object.
        /// </summary>
        public Task<int> SaveHomePackChannelDetailsAsync(PackChannelsListDto networkDetails)
        {
            if (database.Table<PackChannelsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM PackChannelsListDto").Result;
                return database.InsertAsync(networkDetails);
            }
            else
            {
                return database.InsertAsync(networkDetails);
            }
        }
        /// <summary>
        /// Every PackChannelsListDto getter runs this same query, so it returns whatever a channel
        /// save wrote last, not necessarily a home object.
        /// </summary>
        public Task<PackChannelsListDto> GetHomePackChannelDetails()
        {
            return database.Table<PackChannelsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Same wipe and insert on the shared PackChannelsListDto table; it also removes rows
        /// written by the home, base, MYFTA-channel and broadcaster saves.
        /// </summary>
        public Task<int> SaveCuartePackChannelDetailsAsync(PackChannelsListDto networkDetails)
        {
            if (database.Table<PackChannelsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM PackChannelsListDto").Result;
                return database.InsertAsync(networkDetails);
            }
            else
            {
                return database.InsertAsync(networkDetails);
            }
        }
        /// <summary>
        /// Reads the shared PackChannelsListDto table, so the result depends on the last channel
        /// save of any kind.
        /// </summary>
        public Task<PackChannelsListDto> GetCuratePackChannelDetails()
        {
            return database.Table<PackChannelsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Unlike the other PackChannelsListDto saves, this wipes the table only when some row
        /// already has Broadcasterbouquets set. Example: a table holding one home-pack row with the
        /// flag false gets no delete, so the insert leaves two rows, and the shared getters, which
        /// take the first row without ordering, may still return the older one.
        /// </summary>
        public Task<int> SaveBroadcasterBouquestPackChannelDetailsAsync(PackChannelsListDto networkDetails)
        {
            if (database.Table<PackChannelsListDto>().CountAsync().Result > 0)
            {
                // FindAsync yields the first row matching the predicate, or null; .Result blocks
                // until the lookup finishes.
                var data = database.FindAsync<PackChannelsListDto>(x => x.Broadcasterbouquets == true).Result;
                // When a flagged row exists, every row is deleted, not only the flagged one.
                if (data != null && data.Broadcasterbouquets)
                {
                    var list = database.ExecuteAsync("DELETE FROM PackChannelsListDto").Result;
                }
                // Reached whether or not the delete ran, so the new object is inserted in both
                // cases.
                return database.InsertAsync(networkDetails);
            }
            else
            {
                return database.InsertAsync(networkDetails);
            }
        }
        /// <summary>
        /// Same query as the other channel getters.
        /// </summary>
        public Task<PackChannelsListDto> GetBroadcasterBouquestPackChannelDetails()
        {
            return database.Table<PackChannelsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Wipes the shared PackChannelsListDto table before inserting, like the home save.
        /// </summary>
        public Task<int> SaveBasePackChannelDetailsAsync(PackChannelsListDto networkDetails)
        {
            if (database.Table<PackChannelsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM PackChannelsListDto").Result;
                return database.InsertAsync(networkDetails);
            }
            else
            {
                return database.InsertAsync(networkDetails);
            }
        }
        /// <summary>
        /// Returns the first shared channel row, or null.
        /// </summary>
        public Task<PackChannelsListDto> GetBasePackChannelDetails()
        {
            return database.Table<PackChannelsListDto>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Keeps one FTAOutputList row, replacing any stored one.
        /// </summary>
        public Task<int> SaveMYFTADetailsAsync(FTAOutputList ftaDetails)
        {
            if (database.Table<FTAOutputList>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM FTAOutputList").Result;
                return database.InsertAsync(ftaDetails);
            }
            else
            {
                return database.InsertAsync(ftaDetails);
            }
        }

        /// <summary>
        /// Returns the FTA row, or null.
        /// </summary>
        public Task<FTAOutputList> GetMyFTaDetails()
        {
            return database.Table<FTAOutputList>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Also writes PackChannelsListDto, so an FTA channel save clears rows left by the home,
        /// Cuarte, base or broadcaster saves.
        /// </summary>
        public Task<int> SaveMYFTAChannelDetailsAsync(PackChannelsListDto packChannelsListDto)
        {
            if (database.Table<PackChannelsListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM PackChannelsListDto").Result;
                return database.InsertAsync(packChannelsListDto);
            }
            else
            {
                return database.InsertAsync(packChannelsListDto);
            }
        }

        /// <summary>
        /// Returns the first shared channel row, which may come from any channel save.
        /// </summary>
        public Task<PackChannelsListDto> GetMyFTaChannelDetails()
        {
            return database.Table<PackChannelsListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Writes the separate PackChannelsListNewDto table, so it does not disturb the six
        /// PackChannelsListDto savers.
        /// </summary>
        public Task<int> SaveMYFTAChannelDetailsNewAsync(PackChannelsListNewDto packChannelsListDto)
        {
            if (database.Table<PackChannelsListNewDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM PackChannelsListNewDto").Result;
                return database.InsertAsync(packChannelsListDto);
            }
            else
            {
                return database.InsertAsync(packChannelsListDto);
            }
        }

        /// <summary>
        /// Returns the one PackChannelsListNewDto row, or null.
        /// </summary>
        public Task<PackChannelsListNewDto> GetMyFTaChannelDetailsNew()
        {
            return database.Table<PackChannelsListNewDto>().FirstOrDefaultAsync();
        }

        //Sunshine Store
        public Task<int> SaveSunshineStoreDetailsAsync(SunShineStoreOutputDto storeDetails)
        {
            // Replaces the single SunShineStoreOutputDto row when one exists, then inserts.
            if (database.Table<SunShineStoreOutputDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM SunShineStoreOutputDto").Result;
                return database.InsertAsync(storeDetails);
            }
            else
            {
                return database.InsertAsync(storeDetails);
            }
        }
        /// <summary>
        /// Returns the store row, or null.
        /// </summary>
        public Task<SunShineStoreOutputDto> GetSunshineStoreDetailsAsync()
        {
            return database.Table<SunShineStoreOutputDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Keeps one StateListDto row; the parameter name aside, only the state table is touched.
        /// </summary>
        public Task<int> SaveStateDetailsAsync(StateListDto storeDetails)
        {
            if (database.Table<StateListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM StateListDto").Result;
                return database.InsertAsync(storeDetails);
            }
            else
            {
                return database.InsertAsync(storeDetails);
            }
        }
        /// <summary>
        /// Returns the state row, or null.
        /// </summary>
        public Task<StateListDto> GetStateDetailsAsync()
        {
            return database.Table<StateListDto>().FirstOrDefaultAsync();
        }
        /// <summary>
        /// Keeps one CustomercareContactDto row.
        /// </summary>
        public Task<int> SaveHelpDetailsAsync(CustomercareContactDto storeDetails)
        {
            if (database.Table<CustomercareContactDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM CustomercareContactDto").Result;
                return database.InsertAsync(storeDetails);
            }
            else
            {
                return database.InsertAsync(storeDetails);
            }
        }
        /// <summary>
        /// Returns the contact row, or null.
        /// </summary>
        public Task<CustomercareContactDto> GetHelpDetailsAsync()
        {
            return database.Table<CustomercareContactDto>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Keeps one RefreshTypeListDto row.
        /// </summary>
        public Task<int> SaveRefreshTypeDetailsAsync(RefreshTypeListDto typeDetails)
        {
            if (database.Table<RefreshTypeListDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM RefreshTypeListDto").Result;
                return database.InsertAsync(typeDetails);
            }
            else
            {
                return database.InsertAsync(typeDetails);
            }
        }
        /// <summary>
        /// Returns the refresh-type row, or null.
        /// </summary>
        public Task<RefreshTypeListDto> GetRefreshTypeDetailsAsync()
        {
            return database.Table<RefreshTypeListDto>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Keeps one ComplaintManagementDto row.
        /// </summary>
        public Task<int> SaveCMTypeDetailsAsync(ComplaintManagementDto typeDetails)
        {
            if (database.Table<ComplaintManagementDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM ComplaintManagementDto").Result;
                return database.InsertAsync(typeDetails);
            }
            else
            {
                return database.InsertAsync(typeDetails);
            }
        }
        /// <summary>
        /// Returns the complaint-management row, or null.
        /// </summary>
        public Task<ComplaintManagementDto> GetCMTypeDetailsAsync()
        {
            return database.Table<ComplaintManagementDto>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// The cart keeps one row per added package with no duplicate check, so adding the same
        /// package twice stores two rows. SetCartBadge is sent once the insert has finished, so a
        /// listener that reads the cart sees the new count.
        /// </summary>
        public async Task<int> Cart_SavePackge(ShoppingCart shoppingCart)
        {
            // Awaited so the row exists before the badge message goes out; sqlite-net yields the
            // number of rows added.
            var reposnce = await database.InsertAsync(shoppingCart);
            // The cast to App requires that Application.Current is this app's App type. If it is
            // not, the cast throws.
            MessagingCenter.Send((App)App.Current, "SetCartBadge");
            return reposnce;
        }

        /// <summary>
        /// Removes the row whose primary key matches the passed object, then sends SetCartBadge;
        /// the result is the number of rows deleted, 0 if no row had that key.
        /// </summary>
        public async Task<int> Cart_DeletePackage(ShoppingCart shoppingCart)
        {
            var reposnce = await database.DeleteAsync(shoppingCart);
            MessagingCenter.Send((App)App.Current, "SetCartBadge");
            return reposnce;
        }
        /// <summary>
        /// Rewrites the row with the matching primary key and then sends SetCartBadge; yields 0
        /// when no row has that key.
        /// </summary>
        public async Task<int> Cart_UpdatePackage(ShoppingCart shoppingCart)
        {
            var reposnce = await database.UpdateAsync(shoppingCart);
            MessagingCenter.Send((App)App.Current, "SetCartBadge");
            return reposnce;
        }
        /// <summary>
        /// Blocks until every cart row is loaded; an empty cart gives an empty list.
        /// </summary>
        public List<ShoppingCart> Cart_GetAllCartItems()
        {
            var data = database.Table<ShoppingCart>().ToListAsync().Result;
            return data;

        }
        /// <summary>
        /// Deletes every cart row but, unlike add, delete and update, sends no SetCartBadge
        /// message.
        /// </summary>
        public Task<int> Cart_DeleteAllCartItems()
        {
            var data = database.ExecuteAsync("DELETE FROM ShoppingCart");
            return data;

        }
        /// <summary>
        /// Looks up a cart row by PackageName alone, so when the same package was added twice, one
        /// of those rows is returned. Any exception, including the AggregateException that .Result
        /// raises for a failed query, becomes null, the same value as no match.
        /// </summary>
        public ShoppingCart Cart_GetRemovingPack(ShoppingCart shoppingCart)
        {
            try
            {
                var data = database.Table<ShoppingCart>().Where(t => t.PackageName == shoppingCart.PackageName).FirstOrDefaultAsync().Result;
                return data;
            }
            catch (Exception)
            {

                return null;
            }

        }

        /// <summary>
        /// The unsubscribe cart works like the cart on its own table but returns the sqlite-net
        /// task directly and sends no SetCartBadge message.
        /// </summary>
        public Task<int> UnsubscribeCart_SavePackge(UnsubscribeShoppingCart shoppingCart)
        {
            return database.InsertAsync(shoppingCart);
        }

        /// <summary>
        /// Deletes by the passed object's primary key; yields 0 when it matches no row.
        /// </summary>
        public Task<int> UnsubscribeCart_DeletePackage(UnsubscribeShoppingCart shoppingCart)
        {
            return database.DeleteAsync(shoppingCart);
        }
        /// <summary>
        /// Rewrites the row with the same primary key; yields 0 when none matches.
        /// </summary>
        public Task<int> UnsubscribeCart_UpdatePackage(UnsubscribeShoppingCart shoppingCart)
        {

            return database.UpdateAsync(shoppingCart);
        }
        /// <summary>
        /// Blocks until all unsubscribe-cart rows are read; an empty table gives an empty list.
        /// </summary>
        public List<UnsubscribeShoppingCart> UnsubscribeCart_GetAllCartItems()
        {
            var data = database.Table<UnsubscribeShoppingCart>().ToListAsync().Result;
            return data;

        }
        /// <summary>
        /// Removes every unsubscribe-cart row; the returned task yields the count deleted.
        /// </summary>
        public Task<int> UnsubscribeCart_DeleteAllCartItems()
        {
            var data = database.ExecuteAsync("DELETE FROM UnsubscribeShoppingCart");
            return data;

        }
        /// <summary>
        /// Same lookup by PackageName as Cart_GetRemovingPack, returning null both for no match and
        /// for any failure.
        /// </summary>
        public UnsubscribeShoppingCart UnsubscribeCart_GetRemovingPack(UnsubscribeShoppingCart shoppingCart)
        {
            try
            {
                var data = database.Table<UnsubscribeShoppingCart>().Where(t => t.PackageName == shoppingCart.PackageName).FirstOrDefaultAsync().Result;
                return data;
            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// Keeps one SubscriptionDetailsDto row, replacing any stored one.
        /// </summary>
        public Task<int> SaveSubscriptionDetailsAsync(SubscriptionDetailsDto data)
        {
            if (database.Table<SubscriptionDetailsDto>().CountAsync().Result > 0)
            {
                var list = database.ExecuteAsync("DELETE FROM SubscriptionDetailsDto").Result;
                return database.InsertAsync(data);
            }
            else
            {
                return database.InsertAsync(data);
            }
        }
        /// <summary>
        /// Returns the subscription row, or null.
        /// </summary>
        public Task<SubscriptionDetailsDto> GetSubscriptionDetails()
        {
            return database.Table<SubscriptionDetailsDto>().FirstOrDefaultAsync();
        }


        /// <summary>
        /// Deletes the rows of the 28 listed tables in turn, waiting on each, and only then returns
        /// an already completed task; the tables themselves remain. If a delete throws, Wait
        /// rethrows it as AggregateException and the result is false, with earlier tables emptied
        /// and later ones untouched. Example: a failure at ShoppingCart leaves the 14 tables before
        /// it empty.
        /// </summary>
        public Task<bool> ClearDatabase()
        {
            try
            {
                database.DeleteAllAsync<LoginDetailsOutputDto>().Wait();
                database.DeleteAllAsync<ForgotPasswordOutputDto>().Wait();
                database.DeleteAllAsync<ByMonthDetails>().Wait();
                database.DeleteAllAsync<Recommendedpack>().Wait();
                database.DeleteAllAsync<TransactionHistoryDto>().Wait();
                database.DeleteAllAsync<RechargeByAmountOutputDto>().Wait();
                database.DeleteAllAsync<LanguageListDto>().Wait();
                database.DeleteAllAsync<SunShineStoreOutputDto>().Wait();
                database.DeleteAllAsync<ProductListDto>().Wait();
                database.DeleteAllAsync<PackDetailsListDto>().Wait();
                database.DeleteAllAsync<AddOnDetailsListDto>().Wait();
                database.DeleteAllAsync<AlacarteDetailsListDto>().Wait();
                database.DeleteAllAsync<NetworkDetailsListDto>().Wait();
                database.DeleteAllAsync<UserPasswordDto>().Wait();
                // Emptying the cart here sends no SetCartBadge message, unlike Cart_DeletePackage.
                database.DeleteAllAsync<ShoppingCart>().Wait();
                database.DeleteAllAsync<UnsubscribeShoppingCart>().Wait();
                database.DeleteAllAsync<RechargeByMonthOutputDto>().Wait();
                database.DeleteAllAsync<StateListDto>().Wait();
                database.DeleteAllAsync<CustomercareContactDto>().Wait();
                database.DeleteAllAsync<PackChannelsListDto>().Wait();
                database.DeleteAllAsync<ChangeNumberDto>().Wait();
                database.DeleteAllAsync<ChangePasswordDto>().Wait();
                database.DeleteAllAsync<OffersAndDiscountsDto>().Wait();
                database.DeleteAllAsync<NetworkPackagesDto>().Wait();
                database.DeleteAllAsync<FTAOutputList>().Wait();
                database.DeleteAllAsync<RefreshTypeListDto>().Wait();
                database.DeleteAllAsync<ComplaintManagementDto>().Wait();
                database.DeleteAllAsync<SubscriptionDetailsDto>().Wait();
                // Reached only when every delete has finished without an exception.
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                return Task.FromResult(false);
            }
        }

    }
}

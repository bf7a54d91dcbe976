/*
 * These tests call DbManager directly on a fresh temporary home, covering tables, card types,
 * cards, merchant info, logs and the encrypted working file. Each test gets a new home from
 * NewHomeAsync before the app starts, so no data carries over between tests. Some results are read
 * back through the raw Connection or sqlite_master rather than DbManager. Header reads the first
 * bytes of a file to tell whether it is stored as plain SQLite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CardManager;
using CardManager.Config;
using CardManager.Database;
using CardManager.Database.Base;
using CardManager.Models;
using CardManager.Security;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static CardManager.Config.AppData;

namespace CardManager.Tests
{
    // DbManager on its own temporary CARDMANAGER_HOME: tables, card types, cards, merchant info,
    // logs, and the encrypted working file.
    public class DatabaseTests : IAsyncLifetime
    {
        /// <summary>
        /// The temporary home created for this test; the database path and the plain backup file
        /// both live under it.
        /// </summary>
        string home;
        static DbManager Db => DbManager.Instance;

        public async Task InitializeAsync()
        {
            home = await TestApp.NewHomeAsync();
            await TestApp.StartAsync();
        }

        public Task DisposeAsync() => Task.CompletedTask;

        /// <summary>
        /// A plain SQLite file begins with the 15-character text "SQLite format 3", so a different
        /// header shows the file is not stored as plain SQLite. The call throws if the array holds
        /// fewer than 15 bytes.
        /// </summary>
        static string Header(byte[] bytes) => Encoding.ASCII.GetString(bytes, 0, 15);

        [Fact]
        public async Task InitCreatesTheTablesInTheEncryptedFileAndSeedsThreeCardTypes()
        {
            await Db.InitializeCardTypes();

            // Lists every table's name from sqlite_master; each expected name is a model class
            // name, so the tables are named after their types.
            var tables = await Db.Connection.QueryScalarsAsync<string>("select name from sqlite_master where type = ?", "table");
            foreach (var table in new[] { nameof(LogModel), nameof(FeedbackModel), nameof(SecureNonDbProfileModel), nameof(CardModel),
                nameof(CardTypeModel), nameof(CardRulesModel), nameof(CardUrlsModel), nameof(MerchanIdGroupId), nameof(CardMerchantInfo) })
                Assert.Contains(table, tables);
            // Sorting by Order must give the three seeded type GUIDs in this exact sequence.
            Assert.Equal(new[] { Strings.type1Guid, Strings.type2Guid, Strings.type3Guid },
                (await Db.GetAllCardTypes()).OrderBy(t => t.Order).Select(t => t.CardTypeGuid));
            Assert.Equal(3, Db.CardTypes.Count);
            Assert.EndsWith(Strings.databaseFileNameEnc, DbBase.PathNameEnc);
            // The encrypted database path must lie under this test's home, so no test touches
            // another test's file.
            Assert.StartsWith(home, DbBase.PathNameEnc);
            Assert.NotEqual("SQLite format 3", Header(File.ReadAllBytes(DbBase.PathNameEnc)));
        }

        [Fact]
        public async Task ACardIsSavedReadDecryptedListedArchivedSoftDeletedAndRemoved()
        {
            // A random passphrase is saved before it encrypts the number; the test expects
            // DecryptCard to recover the number with it.
            var passPhrase = Guid.NewGuid().ToString();
            await SystemServices.SavePassPhrase(passPhrase);
            string encrypted;
            using (var crypto = new Crypto())
                encrypted = crypto.EncryptString("6012345678901234", passPhrase);
            var card = new CardModel { Merchant = "Corner Shop", CardNumber = encrypted, IsClientEncrypted = true, B2CId = await SystemServices.GetB2CId() };

            Assert.True(await Db.AddUpdateCardAsync(card));
            var stored = await Db.GetCardModel(card.CardGuidDevice);
            Assert.Equal(encrypted, stored.CardNumber);
            // The truncated number keeps the last four digits, and the leading eight digits must
            // not appear in it.
            Assert.EndsWith("1234", stored.TruncatedCardNumber);
            Assert.DoesNotContain("60123456", stored.TruncatedCardNumber);
            Assert.Equal("6012345678901234", (await stored.DecryptCard()).CardNumber);
            Assert.Contains(Db.AvailableCards, c => c.CardGuidDevice == card.CardGuidDevice);

            // Marking the card completed removes it from the default list, and the
            // ShowCompletedOnly filter shows it again.
            stored.IsCompleted = true;
            Assert.True(await Db.AddUpdateCardAsync(stored));
            Assert.DoesNotContain(Db.AvailableCards, c => c.CardGuidDevice == card.CardGuidDevice);
            await Db.FilterAvailableCards(AvailableCardsFilterEnum.ShowCompletedOnly);
            Assert.Contains(Db.AvailableCards, c => c.CardGuidDevice == card.CardGuidDevice);

            // With true, the card can no longer be read but is still listed in LocalDeletions.
            // With false, it is gone even from GetAll called with true.
            Assert.True(await Db.DeleteCardModel(stored, true));
            Assert.Null(await Db.GetCardModel(card.CardGuidDevice));
            Assert.Contains(await Db.LocalDeletions(), c => c.CardGuidDevice == card.CardGuidDevice);

            Assert.True(await Db.DeleteCardModel(stored, false));
            Assert.DoesNotContain(await Db.GetAll<CardModel>(Db.Connection, true), c => c.CardGuidDevice == card.CardGuidDevice);
        }

        [Fact]
        public async Task CardTypesAndMerchantInfoAreSavedAndRead()
        {
            // Order 4 places the new type after the three seeded ones.
            var type = new CardTypeModel { CardTypeName = "Gym", Order = 4, IconString = "\U000f0585" };
            Assert.True(await Db.AddUpdateCardTypeAsync(type));
            Assert.Contains(await Db.GetAllCardTypes(), t => t.CardTypeGuid == type.CardTypeGuid && t.CardTypeName == "Gym");

            var info = new CardMerchantInfo { MerchantId = 7, Street = "Rue Neuve", City = "Lyon" };
            Assert.True(await Db.AddUpdateCardMerchantInfoAsync(info));
            info.City = "Paris";
            // Saving the same object again updates its row: only one row remains, with its GUID
            // unchanged and the new city.
            Assert.True(await Db.AddUpdateCardMerchantInfoAsync(info));
            var read = Assert.Single(await Db.GetAllCardsMerchantInfo());
            Assert.Equal((info.CardMerchantInfoGuid, 7, "Paris"), (read.CardMerchantInfoGuid, read.MerchantId.Value, read.City));
        }

        [Fact]
        public async Task ACardTypeDeletedUnderThisAndAnotherDropboxProfileIsReadForThisOne()
        {
            var b2cId = Guid.NewGuid();
            // The passphrase saved here is the B2C id's string, and both rows carry that same id.
            await SystemServices.SavePassPhrase(b2cId.ToString());
            var guid = Guid.NewGuid();
            // The rows are inserted through the raw connection and share one CardTypeGuid,
            // differing only in profile name; only the current profile's row may come back.
            foreach (var profile in new[] { DbManager.CurrentProfile, "another profile" })
                await Db.Connection.InsertAsync(new CardTypeModel { InternalID = Guid.NewGuid(), CardTypeGuid = guid, B2CId = b2cId, SoftDeleted = true,
                    EncryptProfileDropbox = true, ProfileNameDropbox = profile });

            var deleted = Assert.Single(await Db.GetSoftDeletedCardTypesForProfile());
            Assert.Equal(DbManager.CurrentProfile, deleted.ProfileNameDropbox);
        }

        [Fact]
        public async Task ALogEntryIsWritten()
        {
            await Db.LogAsync(new InvalidOperationException("disk full"), true);

            var log = Assert.Single(await Db.GetAllLogs());
            // The message, the exception's type name and a LogTypeId of 2 are all read back from
            // the single log row.
            Assert.Equal(("disk full", nameof(InvalidOperationException), 2), (log.Message, log.ErrorType, log.LogTypeId));
        }

        [Fact]
        public async Task APlainBackupIsEncryptedAndBecomesTheWorkingDatabase()
        {
            var plainPath = Path.Combine(home, Strings.databaseFileName);
            var guid = Guid.NewGuid();
            // A plain, unencrypted database made with sqlite-net in the home folder. It is closed
            // before its bytes are read.
            var plain = new SQLiteConnection(plainPath);
            plain.CreateTable<CardModel>();
            plain.Insert(new CardModel { InternalID = Guid.NewGuid(), CardGuidDevice = guid, Merchant = "Old Shop", CardNumber = "1234" });
            plain.Close();

            // Returns a success flag together with the encrypted file models.
            var (encrypted, files) = Db.WriteAndEncrptUnEncryptedBytesToEncFolder(new List<FileModel>
                { new FileModel { FileName = Strings.databaseFileName, FileBytes = File.ReadAllBytes(plainPath) } });

            Assert.True(encrypted);
            Assert.NotEqual("SQLite format 3", Header(files[0].FileBytes));
            // The encrypted files become the working database, and the plain file's card is then
            // readable through DbManager.
            Assert.True(await Db.WriteDatabaseToWorkingDirectory(files));
            Assert.Equal("Old Shop", (await Db.GetCardModel(guid)).Merchant);
        }
    }

}

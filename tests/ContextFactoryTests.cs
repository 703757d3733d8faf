/*
 * Drives the context factory against the database. Tokens are built by encrypting a JSON secret
 * and passed to CreateAppContext with a fresh app key. The resulting tenant, user, app, domain and
 * install data is compared with the demo tenant's rows. Each token call is also expected to leave
 * one UserTracking row, which TrackingRows reads back by that app key. The overload taking ids
 * directly must serialize to the same context as the token path.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Meltalix;
using Meltalix.YeeOffice.CommonDal.Entity.System;
using Meltalix.YeeOffice.CommonDal.Entity.Tenant;
using Meltalix.YeeOffice.Context;
using MySql.Data.MySqlClient;
using Xunit;

namespace Backend.Tests
{
    public class ContextFactoryTests
    {
        // Made the README's way: Base64(IV + AES-256-CBC cipher), key = SHA-256 of the DESKey.
        private static string MakeToken(long tenantID, long userID, DateTime expired)
        {
            string json = SerializationService.SerializationToJson(new SecretModel() { TenantID = tenantID, UserID = userID, Expired = expired });
            // Aes.Create supplies a random IV, which is used for encryption and prefixed to the
            // cipher, so the same secret gives a different token on each call.
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Meltalix.ConfigClient.ConfigClient.Instance.GetValue("AuthCenter", "DESKey")));
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), aes.IV, PaddingMode.PKCS7);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Rows come back in TrackingID order, so index 0 belongs to the first CreateAppContext
        /// call made with that app key.
        /// </summary>
        private static DataRowCollection TrackingRows(string appKey)
        {
            return MySqlHelper.ExecuteDataset(Meltalix.ConfigClient.ConfigClient.Instance.GetValue("AuthCenter", "ReadDBConn"),
                "SELECT TenantID, UserID, Token, Exception FROM UserTracking WHERE AppKey = @AppKey ORDER BY TrackingID",
                new MySqlParameter("@AppKey", appKey)).Tables[0].Rows;
        }

        [Fact]
        public void GoodTokenGivesSeededTenantDataAndIsTracked()
        {
            // A unique app key per test keeps tracking rows from other runs out of TrackingRows.
            string appKey = "CtxTest-" + Guid.NewGuid().ToString("N");
            string token = MakeToken(1, 1, DateTime.Now.AddHours(1));

            IAppContext context = new ContextFactory().CreateAppContext(token, appKey);

            Assert.Equal("Demo", context.Tenant.TenantName);
            Assert.Equal(new[] { "Flowcraft", "MerchantBase" }, context.TenantDBList.Select(x => x.DBName).OrderBy(x => x));
            UserInfo user = context.CurrentUserInfo;
            Assert.Equal(new object[] { 1L, 1L, "Admin" }, new object[] { user.TenantID, user.AccountID, user.UserName });
            // The user's read connection must be the one on the MerchantBase entry of the tenant
            // database list, not the Flowcraft one.
            Assert.Equal(context.TenantDBList.Single(x => x.DBName == "MerchantBase").ReadDBConn, user.ReadDBConnection);
            Assert.Contains("Database=Meltalix_merchantbase;", user.ReadDBConnection);
            Assert.Equal("Flowcraft", Assert.Single(context.Apps).AppKey);
            Assert.Equal("http://127.0.0.1:5000/flowcraft", Assert.Single(context.ApiMapping).ApiUrl);
            Assert.Equal("demo.localhost", Assert.Single(context.Domains).Domain);
            Assert.Equal("admin@demo.localhost", context.Admin.LoginName);
            Assert.Equal(new DateTime(2024, 1, 1), Assert.Single(context.TenantAppInstallInfo).Installed);

            DataRow row = Assert.Single(TrackingRows(appKey).Cast<DataRow>());
            // A successful call records the token's tenant and user ids and an empty exception
            // text.
            Assert.Equal(new object[] { 1L, 1L, token, "" }, row.ItemArray);
        }

        [Fact]
        public void ExpiredAndGarbledTokensAreRefusedAndTracked()
        {
            string appKey = "CtxTest-" + Guid.NewGuid().ToString("N");
            string expired = MakeToken(1, 1, DateTime.Now.AddMinutes(-1));
            // 48 zero bytes decode as Base64 but do not yield a usable secret, so only the prefix
            // of the failure message is checked.
            string garbled = Convert.ToBase64String(new byte[48]);
            ContextFactory factory = new ContextFactory();

            Exception ex = Assert.Throws<Exception>(() => factory.CreateAppContext(expired, appKey));
            Assert.Equal("Incorrect input token format.Detail:Token expired.", ex.Message);
            ex = Assert.Throws<Exception>(() => factory.CreateAppContext(garbled, appKey));
            Assert.StartsWith("Incorrect input token format.Detail:", ex.Message);

            DataRowCollection rows = TrackingRows(appKey);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { 1L, 1L, expired, "Token expired." }, rows[0].ItemArray);
            // The garbled token is tracked with ids 0 because no secret was read from it, and its
            // exception column is empty even though the call threw.
            Assert.Equal(new object[] { 0L, 0L, garbled, "" }, rows[1].ItemArray);
        }

        [Fact]
        public void TrustedContextReadsSameTenantDataAsToken()
        {
            IAppContext trusted = new ContextFactory().CreateAppContext(1, 1);
            IAppContext fromToken = new ContextFactory().CreateAppContext(MakeToken(1, 1, DateTime.Now.AddHours(1)));

            Assert.Equal("Demo", trusted.Tenant.TenantName);
            Assert.Equal(1L, trusted.CurrentUserInfo.AccountID);
            // Comparing the JSON of both contexts checks every serialized property at once rather
            // than a few fields.
            Assert.Equal(SerializationService.SerializationToJson(fromToken), SerializationService.SerializationToJson(trusted));
        }
    }
}

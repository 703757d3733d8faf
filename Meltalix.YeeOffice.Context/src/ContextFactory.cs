/*
 * Turns an encrypted token into an IAppContext. The token is AES-decrypted with a key read from
 * the configuration service, parsed from JSON into a SecretModel and checked for expiry. Another
 * overload builds a context straight from IDs without any token.
 */
using Meltalix.ConfigClient;
using Meltalix.Core.SecurityFormat;
using Meltalix.YeeOffice.CommonDal.Entity.System;
using Meltalix.YeeOffice.Constants.ConfigServer;
using Meltalix.YeeOffice.UserBehavior;
using System;

namespace Meltalix.YeeOffice.Context
{
    public class ContextFactory
    {
        private static LogHelper log = LogHelper.GetLogger(typeof(ContextFactory));

        /// <summary>
        /// 创建应用上下文环境
        /// </summary>
        /// <param name="secretStr">加密的令牌</param>
        /// <returns></returns>
        public IAppContext CreateAppContext(string secretStr)
        {
            // A null appKey means the finally block in the other overload writes no tracking log.
            return CreateAppContext(secretStr, null);
        }

        public IAppContext CreateAppContext(string secretStr, string appKey)
        {
            SecretModel sm = null;
            string exception = "";
            try
            {
                sm = SerializationService.DeserializeJsonTo<SecretModel>(AESHelper.AESDecrypt(secretStr, ConfigClient.ConfigClient.Instance.Get(AuthCenterConst.AC_GROUP_NAME, AuthCenterConst.AC_SECRET_DES_KEY).Value));
                // Compared with local time; a token whose Expired lies even one second in the past
                // is rejected.
                if (sm.Expired < DateTime.Now)
                {
                    exception = "Token expired.";
                    throw new Exception("Token expired.");
                }
                return new AppContext(sm);
            }
            catch (Exception ex)
            {
                // Every failure, whether expiry, a wrong key, bad ciphertext or bad JSON, is
                // rethrown as one generic Exception that keeps the original as InnerException.
                throw new Exception(String.Format("Incorrect input token format.Detail:{0}", ex.Message), ex);
            }
            finally
            {
                // Runs on success and on failure. Both IDs stay 0 when decoding failed before sm
                // was set. The exception text is filled only for expiry, so other failures log an
                // empty string.
                if (!String.IsNullOrWhiteSpace(appKey))
                {
                    long tid = 0;
                    long uid = 0;
                    if (sm != null)
                    {
                        tid = sm.TenantID;
                        uid = sm.UserID;
                    }
                    TrackingManager.AddLog(tid, uid, appKey, secretStr, exception);
                }
            }
        }

        /// <summary>
        /// Skips decryption and any expiry check.
        /// </summary>
        public IAppContext CreateAppContext(long tenantID, long userID)
        {
            return new AppContext(tenantID, userID);
        }
    }
}

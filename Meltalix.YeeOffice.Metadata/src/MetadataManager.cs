/*
 * Serves tenant-scoped metadata categories and the metadata items inside them. Reads go through a
 * cache and writes go straight to the tenant's MySQL database. Every read passes through one of
 * two cache loaders: one holds a list of categories per tenant, the other a list of items per
 * tenant and category. On a miss each loader fills itself from the DAL, and callers then filter
 * the list in memory by status, code, level, parent or ID. Every successful write queues a
 * background task that drops the matching cache key and reloads it from the write connection. Most
 * public methods log failures and return 0, false, null or an empty list instead of throwing.
 */
using Meltalix.Cache.Client;
using Meltalix.Core.DataAccess;
using Meltalix.YeeOffice.CommonDal.Entity.Core;
using Meltalix.YeeOffice.Context;
using Meltalix.YeeOffice.Metadata.CacheConstants;
using Meltalix.YeeOffice.Metadata.Constants;
using Meltalix.YeeOffice.Metadata.Dal;
using Meltalix.YeeOffice.Metadata.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Meltalix.YeeOffice.Identity;
using Meltalix.ConfigClient;

namespace Meltalix.YeeOffice.Metadata
{
    /// <summary>
    /// MetadataManager业务处理
    /// </summary>
    internal class MetadataManager
    {
        /// <summary>
        /// Shared by all the static methods. Error paths log the call's arguments through it, so a
        /// failure that was swallowed and turned into 0, false or null can still be traced.
        /// </summary>
        private static LogHelper log = LogHelper.GetLogger(typeof(MetadataManager));

        #region 数据库

        /// <summary>
        /// 公共方法，获取DB信息
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private static TenantDBInfo GetDBModel(IAppContext context)
        {
            // The app key is read from configuration on every call, with no caching here. It
            // selects which of the tenant's database mappings is used.
            var appKey = ConfigClient.ConfigClient.Instance.GetValue(ConfigConstants.ConfigGroup, ConfigConstants.Config_WorkFlowAppKey);
            // The tenant service is obtained from the context, so the same app key can resolve to
            // different databases for different tenants.
            return DefaultContext.GetTenantService(context).GetDbMappingByAppKey(appKey);
        }

        /// <summary>
        /// 公共方法，根据读写获取数据库链接
        /// </summary>
        /// <param name="context"></param>
        /// <param name="IsWrite">读写(默认=false 读，true 写</param>
        /// <returns></returns>
        private static MeltalixMySqlConnection GetDBConn(IAppContext context, bool IsWrite = false)
        {
            TenantDBInfo tenantDBInfo = GetDBModel(context);
            // Writes use WriteDBConn and reads use ReadDBConn. If no mapping was found, the
            // null-conditional operators give null, and that null string is passed to the
            // connection constructor.
            var dbinfo = IsWrite ? tenantDBInfo?.WriteDBConn : tenantDBInfo?.ReadDBConn;
            // A new connection object is built on each call, and nothing in this class keeps or
            // reuses it.
            return new MeltalixMySqlConnection(dbinfo, DbTypeEnum.MySql);
        }
        #endregion 数据库

        #region 缓存

        /// <summary>
        /// 根据租户查询类别列表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantid">租户id</param>
        /// <param name="IsCache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <param name="isWrite">读写(默认=false 读，true 写)</param>
        /// <returns></returns>
        private static List<MetadataCategoryModel> CategoryGetListByTenantID(IAppContext context, long tenantID, bool isCache = true, bool isWrite = false)
        {
            List<MetadataCategoryModel> list = null;
            // One cache entry holds the whole category list for a tenant; for example tenant 42
            // gets the key formatted with 42. All category lookups filter this list in memory
            // instead of querying by category ID.
            string CategoryListKey = string.Format(MetadataCategoryKey.MetaDataCategoryByIDKey, tenantID);
            try
            {
                // Passing isCache false forces a reload. Removing the key first makes the GetOrSet
                // below miss and run the loader, which is how the background refresh replaces a
                // stale list.
                if (!isCache)
                {
                    CacheHelper.Instance.Remove(CategoryListKey);
                }

                // On a miss the loader runs the per-tenant DAL query, and the result is kept for
                // the tenant cache time. On a hit the loader is not called and no connection is
                // opened.
                var taskCategory = CacheHelper.Instance.GetOrSet(CategoryListKey, () =>
                {
                    // The connection is chosen when the loader runs. The background refresh passes
                    // isWrite true, so the reload reads from the write database that the change
                    // was just committed to.
                    return MetadataCategoryDal.MetadataCategoryByID(GetDBConn(context, isWrite), tenantID);
                }, CacheTime.GetTenantCacheTime());

                // Result blocks until the cache task completes. A fault in the loader or in the
                // cache surfaces as an exception here and is caught below.
                list = taskCategory.Result;
            }
            catch (Exception ex)
            {

                // Any failure is logged and the method returns null, not an empty list. Callers
                // that run Where on this result then throw and fall into their own catch blocks.
                log.ErrorFormat(ex, "MetadataCategoryGetListByTenantID tenantID:{0}", tenantID);
            }

            return list;
        }

        /// <summary>
        /// 公共方法，根据租户更新缓存
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        private static void UpdateCacheByTenantID(IAppContext context, long tenantID)
        {
            // Fire-and-forget: the task is never awaited and the caller returns before the reload
            // finishes. A read made right after a write can still see the previous list or start
            // its own load. Errors inside the task are logged by CategoryGetListByTenantID.
            System.Threading.Tasks.Task.Factory.StartNew(() => CategoryGetListByTenantID(context, tenantID, false, true));
        }
        #endregion 缓存

        #region 类别操作方法

        /// <summary>
        /// 保存类别信息
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="code">代码</param>
        /// <param name="name">名称,中文</param>
        /// <param name="status">状态 true=启用 false=禁用 </param>
        /// <param name="localization">翻译(本地化)</param>
        /// <param name="ext">扩展属性</param>
        /// <param name="description">描述</param>
        /// <param name="createdby">创建人ID</param>
        /// <returns></returns>
        public static long CategoryAdd(IAppContext context, long tenantID, string code, string name, bool status, string localization, string ext, string description, long createdby)
        {
            long categoryID = 0;

            try
            {
                // The ID is taken before the insert, so it appears in the failure log, but it is
                // replaced with 0 if the insert does not succeed.
                categoryID = IdUtil.Instance.GetNextID();
                MetadataCategoryModel category = new MetadataCategoryModel();
                category.TenantID = tenantID;
                category.CategoryID = categoryID;
                category.Code = code;
                category.Name = name;
                // Status is stored as an int, true as 1 and false as 0. This matches the int
                // comparison that the status filters in the read methods use.
                category.Status = status ? 1 : 0;
                category.Localization = localization;
                category.Ext = ext;
                category.Description = description;
                category.CreatedBy = createdby;
                // A new row starts with its creator also recorded as the last modifier.
                category.ModifiedBy = createdby;
                // The cache refresh is queued only after the insert reports success. A false
                // return leaves the cache untouched and makes the method return 0.
                if (MetadataCategoryDal.MetadataCategoryAdd(GetDBConn(context, true), category))
                {
                    UpdateCacheByTenantID(context, tenantID);
                }
                else
                {
                    categoryID = 0;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, "throw:Manager.MetadataCategoryAddBus(TenantID:{0}, categoryid:{1}, code:{2}, name:{3}, status:{4}, localization:{5}, ext:{6}, description:{7}, createdby:{8})",
                    tenantID, categoryID, code, name, status, localization, ext, description, createdby);
                // 0 is the only failure value, so a caller cannot tell a rejected insert from an
                // exception. It has to check for 0 rather than catch anything.
                categoryID = 0;
            }

            return categoryID;
        }

        /// <summary>
        /// 根据租户查询类别列表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="IsCache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static List<MetadataCategoryModel> GetCategoryByTenantID(IAppContext context, long tenantID, bool isCache = true)
        {
            // Passes straight through to the cached loader on the read connection. It therefore
            // returns null, not an empty list, when loading fails.
            return CategoryGetListByTenantID(context, tenantID, isCache);
        }
        /// <summary>
        /// 元数据类别查询
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="status">状态 1=启用 0=禁用</param>
        /// <param name="IsCache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static List<MetadataCategoryModel> GetCategories(IAppContext context, long tenantID, MetadataEnum.Status status, bool isCache = true)
        {
            List<MetadataCategoryModel> listResults = new List<MetadataCategoryModel>();
            try
            {
                // If loading failed this is null, so the Where below throws. The catch then logs
                // it and the method returns the empty list created above.
                List<MetadataCategoryModel> list = CategoryGetListByTenantID(context, tenantID, isCache);
                // Status.All skips the status check. Any other value is cast to int and compared
                // with the stored 0 or 1, so for example a status whose int is 1 keeps only rows
                // stored with Status 1.
                if (status == MetadataEnum.Status.All)
                {
                    // The tenant check repeats the scope of the cache key, since entries are
                    // already loaded per tenant. It keeps the result correct even if a list held
                    // other tenants' rows.
                    listResults = list.Where(o => o.TenantID == tenantID).ToList();
                }
                else
                {
                    listResults = list.Where(o => o.TenantID == tenantID && o.Status == (int)status).ToList();
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw:Manager.GetCategories(TenantID:{0}, status:{1}, IsCache:{2})", tenantID, status, isCache);
            }

            return listResults;
        }

        /// <summary>
        /// 根据租户ID和类别ID查询类别
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="IsCache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static MetadataCategoryModel GetCategoryByID(IAppContext context, long tenantID, long categoryID, bool isCache = true)
        {
            MetadataCategoryModel category = null;
            try
            {
                List<MetadataCategoryModel> list = CategoryGetListByTenantID(context, tenantID, isCache);
                // FirstOrDefault gives null when nothing matches. If IDs were duplicated, the
                // first one in the cached list's order would win.
                category = list.Where(o => o.TenantID == tenantID && o.CategoryID == categoryID).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw:Manager.MetadataCategoryByIDBus(TenantID:{0}, categoryid:{1}, IsCache:{2})", tenantID, categoryID, isCache);
            }

            return category;
        }

        /// <summary>
        /// 根据租户id、类别id、code查询
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="CategoryID">类别id</param>
        /// <param name="code">编码</param>
        /// <param name="IsCache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static MetadataCategoryModel GetCategoryByIDHavingCode(IAppContext context, long tenantID, long categoryID, string code, bool IsCache = true)
        {
            MetadataCategoryModel category = null;
            try
            {
                List<MetadataCategoryModel> list = CategoryGetListByTenantID(context, tenantID, IsCache);
                // Code is compared here with ordinal, case-sensitive equality. This differs from
                // the lower-cased matching in MetadataGetListByCode.
                category = list.Where(o => o.TenantID == tenantID && o.CategoryID == categoryID && o.Code == code).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw:Manager.MetadataCategoryByIDHavingCodeBus(TenantID:{0}, categoryid:{1},code:{2}, IsCache:{3})", tenantID, categoryID, code, IsCache);
            }

            return category;
        }

        /// <summary>
        /// 根据租户id、类别id编辑状态
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="status">状态</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="modifiedby">修改人id</param>
        /// <returns></returns>
        public static bool CategoryEditStatus(IAppContext context, long tenantID, bool status, long categoryID, long modifiedby)
        {
            bool result = false;
            try
            {
                int s = status ? 1 : 0;
                // The int status goes to the DAL, and the DAL's bool result decides whether the
                // cache is refreshed.
                if (!MetadataCategoryDal.MetadataCategoryEditStatus(GetDBConn(context, true), s, tenantID, categoryID, modifiedby))
                {
                    // A false DAL result is logged only at debug level, and the method returns
                    // false without touching the cache.
                    log.DebugFormat(" Info：编辑状态失败Manager.MetadataCategoryEditStatusBus(status:{0}, TenantID:{1}, categoryid:{2})", status, tenantID, categoryID);
                }
                else
                {
                    result = true;
                    // The refresh runs after the database change, so the next load of the tenant's
                    // list picks up the new status.
                    UpdateCacheByTenantID(context, tenantID);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw:Manager.MetadataCategoryEditStatusBus(status:{0}, TenantID:{1}, categoryid:{2})", status, tenantID, categoryID);
            }

            return result;
        }

        /// <summary>
        /// 根据租户id、类别id 编辑类别信息
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="name">类别名称(中文)</param>
        /// <param name="status">状态</param>
        /// <param name="localization">翻译(本地化)</param>
        /// <param name="ext">扩展属性</param>
        /// <param name="description">描述</param>
        /// <param name="modifiedby">修改人id</param>
        /// <returns></returns>
        public static bool CategoryEditByID(IAppContext context, long tenantID, long categoryID, string name, bool status, string localization, string ext, string description, long modifiedby)
        {
            bool result = false;
            try
            {
                int s = status ? 1 : 0;

                // Only name, status, localization, ext and description are sent. Code and creator
                // are not parameters, so this method cannot change them.
                if (!MetadataCategoryDal.MetadataCategoryEditByID(GetDBConn(context, true), tenantID, categoryID, name, s, localization, ext, description, modifiedby))
                {
                    log.DebugFormat(" Info：编辑状态失败Manager.MetadataCagegoryEditByID(tenantid:{0},  categoryid:{1},  name;{2},  status;{3},  localization;{4},  ext;{5},  description;{6},  modifiedby;{7})",
                        tenantID, categoryID, name, status, localization, ext, description, modifiedby);
                }
                else
                {
                    result = true;
                    // The tenant's whole category list is reloaded, because a single cache entry
                    // holds every category of the tenant.
                    UpdateCacheByTenantID(context, tenantID);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw:Manager.MetadataCagegoryEditByID(tenantid:{0},  categoryid:{1},  name;{2},  status;{3},  localization;{4},  ext;{5},  description;{6},  modifiedby;{7})",
                    tenantID, categoryID, name, status, localization, ext, description, modifiedby);
            }

            return result;
        }

        #endregion 类别操作方法

        #region 数据操作方法

        /// <summary>
        /// 根据租户ID、类别ID 查询数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="IsCache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <param name="isWrite">读写(默认=false 读，true 写</param>
        /// <returns></returns>
        public static List<MetadataModel> GetListByCategoryID(IAppContext context, long tenantID, long categoryID, bool isCache = true, bool isWrite = false)
        {
            // Starts as an empty list, so when the load throws the method returns empty rather
            // than null. The category loader above behaves differently and returns null.
            List<MetadataModel> list = new List<MetadataModel>();
            // Items are cached per tenant and category, so each category's list loads and
            // refreshes on its own. For example tenant 42 with category 7 has its own entry,
            // separate from category 8.
            string MetaDataListKey = string.Format(MetadataKey.GetListByTenantIDAndCategoryIDKey, tenantID, categoryID);
            try
            {
                if (!isCache)
                {
                    // Dropping the key forces the GetOrSet below to call the loader, the same
                    // reload path the category cache uses.
                    CacheHelper.Instance.Remove(MetaDataListKey);
                }

                var taskMetadata = CacheHelper.Instance.GetOrSet(MetaDataListKey, () =>
                {
                    // The connection is picked when the loader runs. The background refresh passes
                    // isWrite true so the reload sees the row just written.
                    return MetadataDal.MetadataGetByCategoryId(GetDBConn(context, isWrite), tenantID, categoryID);
                }, CacheTime.GetTenantCacheTime());

                // Blocks on the cache task. Faults land in the catch below and leave the empty
                // list in place.
                list = taskMetadata.Result;
            }
            catch (Exception ex)
            {

                log.ErrorFormat(ex, "MetaDataGetListByCategoryID tenantID:{0},catetgoryID:{1}", tenantID, categoryID);
            }

            return list;
        }

        /// <summary>
        /// 根据租户ID、类别ID 更新缓存
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        private static void UpdateCacheByCategoryID(IAppContext context, long tenantID, long categoryID)
        {
            // The same fire-and-forget refresh as the tenant version, but only the entry for this
            // one tenant and category is reloaded.
            System.Threading.Tasks.Task.Factory.StartNew(() => GetListByCategoryID(context, tenantID, categoryID, false, true));
        }
        /// <summary>
        /// 查询元数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">元数据类别id</param>
        /// <param name="level">级别</param>
        /// <param name="status">状态</param>
        /// <param name="iscache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static List<MetadataModel> MetadataGetListByCategoryIdAndLevel(IAppContext context, long tenantID, long categoryID, int level, MetadataEnum.Status status, bool iscache = true)
        {
            List<MetadataModel> list = new List<MetadataModel>();
            try
            {
                // Loads every item of the category from the cache, then narrows it in memory by
                // level and status.
                List<MetadataModel> listModel = GetListByCategoryID(context, tenantID, categoryID, iscache);
                if (status == MetadataEnum.Status.All)
                {
                    // Matches on level alone, so items at other levels are excluded even when they
                    // are children of a matching item.
                    list = listModel.Where(o => o.TenantID == tenantID && o.CategoryID == categoryID && o.Level == level).ToList();
                }
                else
                {
                    // The int cast compares the enum with the stored 0 or 1, in the same way as
                    // the category filters.
                    list = listModel.Where(o => o.TenantID == tenantID && o.CategoryID == categoryID && o.Level == level && o.Status == (int)status).ToList();

                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：根据商户、类型，级别查询Manager.MetaDataGetByCategoryIdAndLevelBus(tenantid:{0},categoryid:{1},level:{2},status:{3},iscache:{4})",
                    tenantID, categoryID, level, status, iscache);
            }

            return list;
        }


        /// <summary>
        /// 根据租户id、类别id、code查询元数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">元数据类别id</param>
        /// <param name="code">编码</param>
        /// <param name="iscache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static MetadataModel MetadataGetByCode(IAppContext context, long tenantID, long categoryID, string code, bool iscache = true)
        {
            MetadataModel metadata = null;
            try
            {
                List<MetadataModel> list = GetListByCategoryID(context, tenantID, categoryID, iscache);
                // Code matching is case-sensitive. When several items share a code, the first in
                // cached order is returned.
                metadata = list.Where(o => o.TenantID == tenantID && o.CategoryID == categoryID && o.Code == code).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：根据商户、类型，code查询Manager.MetaDataGetByCodeBus(tenantid:{0},categoryid:{1},code:{2},iscache:{3})",
                    tenantID, categoryID, code, iscache);
            }

            return metadata;
        }

        /// <summary>
        /// 根据租户id、代码查询元数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryCode">类别编码</param>
        /// <param name="parentCode">父级编码</param>
        /// <param name="status">状态</param>
        /// <returns></returns>
        public static List<MetadataModel> MetadataGetListByCode(IAppContext context, long tenantID, string categoryCode, string parentCode, MetadataEnum.Status status = MetadataEnum.Status.Enabled)
        {
            List<MetadataModel> list = new List<MetadataModel>();
            // Categories are filtered by the same status as the items. A disabled category is
            // therefore not found when status is Enabled, and the result is empty.
            List<MetadataCategoryModel> categorys = GetCategories(context, tenantID, status);
            // Both sides are lower-cased for a case-insensitive match. A null categoryCode, or a
            // category with a null Code, throws here, and nothing in this method catches it.
            MetadataCategoryModel categoryModel = categorys.Where(x => x.Code.ToLower() == categoryCode.ToLower()).FirstOrDefault();
            if (categoryModel == null)
            {
                // An unknown category code gives an empty list, not null.
                return list;
            }
            // Filtered by status as an integer; MetadataEnum.Status.All keeps items of any status.
            List<MetadataModel> listAll = GetListByCategoryID(context, tenantID, categoryModel.CategoryID).Where(x => status == MetadataEnum.Status.All || x.Status == (int)status).ToList();
            // When parentCode equals categoryCode, ignoring case, the caller is asking for
            // top-level items. Those items store the category's ID as their ParentId. For example,
            // categoryCode "Area" with parentCode "AREA" returns the items whose ParentId equals
            // categoryModel.CategoryID.
            if (categoryCode.ToLower() == parentCode.ToLower())
            {
                return listAll.Where(x => x.ParentId == categoryModel.CategoryID).ToList();
            }
            else
            {
                // Otherwise the parent is searched for by code among the items that passed the
                // status filter. A parent that exists but is excluded by status therefore gives an
                // empty result.
                MetadataModel model = listAll.Where(x => x.Code.ToLower() == parentCode.ToLower()).FirstOrDefault();
                if (model == null)
                {
                    return list;
                }
                // Returns only the direct children of that item, not deeper descendants.
                return listAll.Where(x => x.ParentId == model.ID).ToList();
            }
            
        }



        /// <summary>
        /// Uses the same category lookup and status filter as the overload above. With isAll false
        /// it returns only top-level items, those whose ParentId is the category ID. With isAll
        /// true it returns every item in the category that passes the status filter, at any depth.
        /// </summary>
        public static List<MetadataModel> MetadataGetListByCode(IAppContext context, long tenantID, string categoryCode,bool isAll, MetadataEnum.Status status=MetadataEnum.Status.Enabled)
        {
            List<MetadataModel> list = new List<MetadataModel>();
            List<MetadataCategoryModel> categorys = GetCategories(context, tenantID, status);
            MetadataCategoryModel categoryModel = categorys.Where(x => x.Code.ToLower() == categoryCode.ToLower()).FirstOrDefault();
            if (categoryModel == null)
            {
                return list;
            }
            // Applies the same status filter as the overload above; Status.All keeps every row.
            List<MetadataModel> listAll = GetListByCategoryID(context, tenantID, categoryModel.CategoryID).Where(x => status == MetadataEnum.Status.All || x.Status == (int)status).ToList();
            if (!isAll)
            {
                return listAll.Where(x => x.ParentId == categoryModel.CategoryID).ToList();
            }
            else
            {
                return listAll;
            }
        }

        /// <summary>
        /// 根据租户id、id查询元数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">元数据类别id</param>
        /// <param name="id">元数据id</param>
        /// <param name="iscache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static MetadataModel MetadataGetByID(IAppContext context, long tenantID, long categoryID, long id, bool iscache = true)
        {
            MetadataModel metadata = null;
            try
            {
                List<MetadataModel> list = GetListByCategoryID(context, tenantID, categoryID, iscache);
                // Matches on ID alone inside the list cached for categoryID. An item stored under
                // another category is not found here, even though its ID exists.
                metadata = list.Where(o => o.ID == id).FirstOrDefault();
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：根据id查询Manager.MetadataGetByID(tenantid:{0},categoryid:{1},id:{2},iscache:{3})",
                    tenantID, categoryID, id, iscache);
            }

            return metadata;
        }
        /// <summary>
        /// 根据租户ID、类别ID、父级ID 查询
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="parentId">父级id</param>
        /// <param name="status">状态</param>
        /// <param name="iscache">是否启用缓存（默认=true 启用 false禁用)</param>
        /// <returns></returns>
        public static List<MetadataModel> MetadataGetListByParentID(IAppContext context, long tenantID, long categoryID, long parentId, MetadataEnum.Status status, bool iscache = true)
        {
            List<MetadataModel> list = new List<MetadataModel>();
            try
            {
                List<MetadataModel> listModels = GetListByCategoryID(context, tenantID, categoryID, iscache);
                if (status == MetadataEnum.Status.All)
                {
                    // Returns direct children only. Passing the category's own ID as parentId
                    // gives the top-level items, following the ParentId convention that
                    // MetadataGetListByCode uses.
                    list = listModels.Where(o => o.ParentId == parentId && o.CategoryID == categoryID && o.TenantID == tenantID).ToList();
                }
                else
                {
                    list = listModels.Where(o => o.ParentId == parentId && o.CategoryID == categoryID && o.TenantID == tenantID && o.Status == (int)status).ToList();
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：根据id查询Manager.MetadataGetListByParentID(tenantid:{0}, categoryid:{1}, parentId:{2}, status:{3}, iscache:{4})",
                    tenantID, categoryID, parentId, status, iscache);
            }

            return list;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="level">级别</param>
        /// <param name="parentID">父级id</param>
        /// <param name="code">编码</param>
        /// <param name="name">数据名称(中文)</param>
        /// <param name="order">顺序</param>
        /// <param name="status">状态</param>
        /// <param name="mapping">映射数据（生物特征识别、能力、渠道等编码和租户系统编码之间的映射）</param>
        /// <param name="localization">翻译(本地化)</param>
        /// <param name="ext">扩展属性</param>
        /// <param name="description">描述</param>
        /// <param name="createdby">创建人id</param>
        /// <returns></returns>
        public static long MetadataAdd(IAppContext context, long tenantID, long categoryID, int level, long parentID, string code, string name, int order, bool status, string mapping, string localization, string ext, string description, long createdby)
        {
            long result = 0;
            try
            {
                // The ID is generated before the insert so it can be logged on failure. It is
                // reset to 0 if the insert does not succeed.
                result = IdUtil.Instance.GetNextID();
                MetadataModel model = new MetadataModel();
                model.TenantID = tenantID;
                model.ID = result;
                model.CategoryID = categoryID;
                model.Level = level;
                // Top-level items are expected to carry the category ID here, which is the
                // convention the parent-based reads use.
                model.ParentId = parentID;
                model.Code = code;
                model.Name = name;
                model.Order = order;
                // Stored as 1 or 0 so the int status filters in the read methods match it.
                model.Status = status ? 1 : 0;
                model.Mapping = mapping;
                model.Localization = localization;
                model.Ext = ext;
                model.Description = description;
                model.CreatedBy = createdby;
                model.ModifiedBy = createdby;
                if (MetadataDal.MetadataAdd(GetDBConn(context, true), model))
                {
                    // Only this category's cache entry is refreshed, because items of other
                    // categories are cached separately.
                    UpdateCacheByCategoryID(context, tenantID, categoryID);
                }
                else
                {
                    result = 0;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：Manager.MetadataAdd(id:{0}, tenantid:{1}, categoryid:{2}, level:{3}, parentid:{4}, code:{5}, name:{6}, order:{7}, status:{8}, mapping:{9}, localization:{10}, ext:{11}, description:{12}, createdby:{13})",
                    result, tenantID, categoryID, level, parentID, code, name, order, status, mapping, localization, ext, description, createdby);
                // Reset so that 0 is returned for every failure, whether the insert returned false
                // or threw.
                result = 0;
            }

            return result;
        }
        /// <summary>
        /// 根据租户id、类别id、元数据id 编辑状态
        /// </summary>
        /// <param name="context"></param>
        /// <param name="status">状态</param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="id">元数据id</param>
        /// <param name="modifiedby">最后修改人id</param>
        /// <returns></returns>
        public static bool MetadataEditStatusById(IAppContext context, bool status, long tenantID, long categoryID, long id, long modifiedby)
        {
            bool result = false;
            try
            {
                int s = status ? 1 : 0;
                if (!MetadataDal.MetadataEditStatusByID(GetDBConn(context, true), s, tenantID, categoryID, id, modifiedby))
                {
                    // A false DAL result is logged at error level here, unlike the category edits,
                    // which log at debug level.
                    log.ErrorFormat(" Info：编辑状态失败Manager.MetaDataEditStatusByIdBus(status：{0}, tenantid：{1}, categoryid：{2}, id：{3})", status, tenantID, categoryID, id);
                }
                else
                {
                    // The refresh is queued before the method returns true. The reload itself may
                    // still be running when the caller continues.
                    UpdateCacheByCategoryID(context, tenantID, categoryID);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：编辑状态异常Manager.MetadataEditStatusById(status：{0}, tenantid：{1}, categoryid：{2}, id：{3})", status, tenantID, categoryID, id);
            }

            return result;
        }
        /// <summary>
        /// 根据租户id、类别id、统一修改Status
        /// </summary>
        /// <param name="context"></param>
        /// <param name="status">状态</param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="modifiedby">最后修改人id</param>
        /// <returns></returns>
        public static bool MetadataEditStatusByCategoryId(IAppContext context, bool status, long tenantID, long categoryID, long modifiedby)
        {
            bool result = false;
            try
            {
                int s = status ? 1 : 0;

                // The DAL receives modifiedby before categoryID, which is a different order from
                // the other edit calls. Keep that order if this call is changed.
                if (!MetadataDal.MetadataEditStatusByCategoryId(GetDBConn(context, true), s, tenantID, modifiedby, categoryID))
                {
                    log.ErrorFormat(" Info：编辑状态失败Manager.MetaDataEditStatusByClientIdBus(status：{0}, tenantid：{1}, categoryid：{2})", status, tenantID, categoryID);
                }
                else
                {
                    // A single refresh covers every item whose status changed, because all items
                    // of the category share one cache entry.
                    UpdateCacheByCategoryID(context, tenantID, categoryID);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：编辑状态异常Manager.MetadataEditStatusByCategoryId(status：{0}, tenantid：{1}, categoryid：{2})", status, tenantID, categoryID);
            }

            return result;
        }

        /// <summary>
        /// 修改父节点
        /// </summary>
        /// <param name="context"></param>
        /// <param name="newParentID">修改后的父节点</param>
        /// <param name="ParentID">修改前的父节点</param>
        /// <param name="id">元数据id</param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="modifiedby">最后修改人id</param>
        /// <returns></returns>
        public static bool MetadataEditParentId(IAppContext context, long newParentID, long parentID, long tenantID, long categoryID, long modifiedby, long id = 0)
        {
            bool result = false;
            try
            {
                // Both the old and the new parent ID are passed, along with id, which defaults to
                // 0. Which rows change is decided by the DAL, and this method only forwards the
                // values.
                if (!MetadataDal.MetadataEditParentId(GetDBConn(context, true), newParentID, parentID, tenantID, categoryID, modifiedby, id))
                {
                    log.ErrorFormat(" Info：编辑父节点失败Manager.MetaDataEditParentId(newparentid:{0},parentid:{1},tenantid:{2},categoryid:{3},modifiedby:{4},id:{5})",
                        newParentID, parentID, tenantID, categoryID, modifiedby, id);
                }
                else
                {
                    result = true;
                    // Only categoryID's entry is reloaded, since a parent change keeps the item in
                    // the same category.
                    UpdateCacheByCategoryID(context, tenantID, categoryID);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：编辑父节点失败Manager.MetadataEditParentId(newparentid:{0},parentid:{1},tenantid:{2},categoryid:{3},modifiedby:{4},id:{5})",
                    newParentID, parentID, tenantID, categoryID, modifiedby, id);
            }

            return result;
        }

        /// <summary>
        /// 将元数据移动到另一个类别
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="ID">ID</param>
        /// <param name="categoryID">分类ID</param>
        /// <param name="newParentID">新的ParentID</param>
        /// <param name="newcategoryID">新的分类id</param>
        /// <returns></returns>
        public static bool MetadataMoveByID(IAppContext context, long tenantID, long ID, long categoryID, long newParentID, long newcategoryID)
        {
            // There is no try/catch here, so connection or DAL exceptions reach the caller. The
            // modifier comes from context.CurrentUserInfo.AccountID rather than from a parameter,
            // so the context must carry a user.
            bool result = MetadataDal.MoveByID(GetDBConn(context, true), tenantID, ID, categoryID, newParentID, newcategoryID, context.CurrentUserInfo.AccountID);
            if (result)
            {
                // The item leaves one list and joins another, so both cache entries are refreshed,
                // each in its own background task.
                UpdateCacheByCategoryID(context, tenantID, categoryID);
                UpdateCacheByCategoryID(context, tenantID, newcategoryID);
            }
            return result;
        }
        /// <summary>
        /// 编辑元数据
        /// </summary>
        /// <param name="context"></param>
        /// <param name="tenantID">租户id</param>
        /// <param name="categoryID">类别id</param>
        /// <param name="id">元数据id</param>
        /// <param name="name">数据名称(中文)</param>
        /// <param name="mapping">映射数据（生物特征识别、能力、渠道等编码和租户系统编码之间的映射）</param>
        /// <param name="localization">翻译(本地化)</param>
        /// <param name="ext">扩展属性</param>
        /// <param name="description">描述</param>
        /// <param name="status">状态</param>
        /// <param name="orderby">排序字段</param>
        /// <param name="modifiedby">最后修改人id</param>
        /// <returns></returns>
        public static bool MetadataEditByID(IAppContext context, long tenantID, long categoryID, long id, string name, string mapping, string localization, string ext, string description, bool status, int orderby, long modifiedby)
        {
            bool result = false;
            try
            {
                int s = status ? 1 : 0;
                // The int status and orderby are sent together. On success the item's cached
                // category list is reloaded.
                if (!MetadataDal.MetadataEditByID(GetDBConn(context, true), tenantID, categoryID, id, name, mapping, localization, ext, description, s, orderby, modifiedby))
                {
                    // A false result is logged at error level, and the method returns false with
                    // the cache left as it was.
                    log.ErrorFormat(" Info：编辑父节点失败Manager.MetaDataEditByID(tenantid:{0}, categoryid:{1},id:{2},name:{3},mapping:{4},localization:{5},ext:{6},description:{7},status:{8},orderby:{9},modifiedby:{10})",
                        tenantID, categoryID, id, name, mapping, localization, ext, description, status, orderby, modifiedby);
                }
                else
                {
                    result = true;
                    // Refreshes only the given category. The edit does not move items, so no other
                    // entry is affected.
                    UpdateCacheByCategoryID(context, tenantID, categoryID);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, " throw：编辑父节点失败Manager.MetaDataEditByID(tenantid:{0}, categoryid:{1},id:{2},name:{3},mapping:{4},localization:{5},ext:{6},description:{7},status:{8},orderby:{9},modifiedby:{10})",
                    tenantID, categoryID, id, name, mapping, localization, ext, description, status, orderby, modifiedby);
            }

            // True only when the DAL reported success. False covers both a rejected update and an
            // exception, which were logged above.
            return result;
        }
        #endregion 数据操作方法


    }
}

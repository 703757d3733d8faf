using Meltalix.YeeOffice.Context;
using Meltalix.YeeOffice.Metadata.Entity;
using System.Collections.Generic;
namespace Meltalix.YeeOffice.Metadata.Services
{
    /// <summary>
    /// Per-request facade over MetadataManager that supplies the current tenant and user to every
    /// call, so callers never pass them.
    /// </summary>
    public class MetadataService : IMetadataService
    {
        IAppContext _AppContext = null;
        private long _tenantID = 0;
        private long _userID = 0;
        public MetadataService(IAppContext appContext)
        {
            _AppContext = appContext;
        }
        protected long TenantID
        {
            get
            {
                // Zero means not yet read, so the tenant is taken from the context on first use
                // and then kept; a set value other than zero is never replaced by the context.
                if (_tenantID == 0)
                {
                    _tenantID = _AppContext.CurrentUserInfo.TenantID;
                }
                return _tenantID;
            }
            set
            {
                _tenantID = value;
            }
        }
        protected long UserID
        {
            
            get
            {
                // Zero means not yet read, so the account is taken from the context on first use
                // and then kept for every later write in this instance.
                if (_userID == 0)
                {
                    _userID = _AppContext.CurrentUserInfo.AccountID;
                }
                return _userID;
            }
            set
            {
                _userID = value;
            }
        }
        #region MetadataCategory

        /// <summary>
        /// 添加元数据分类
        /// </summary>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <param name="status"></param>
        /// <param name="localization"></param>
        /// <param name="ext"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public long CategoryAdd(string code, string name, bool status, string localization,string ext, string description)
        {
            return MetadataManager.CategoryAdd(_AppContext, TenantID, code,name, status, localization,ext, description, UserID);
        }
        public bool CategoryEditByID(long categoryID,string name, bool status, string localization, string ext, string description)
        {
            return MetadataManager.CategoryEditByID(_AppContext, TenantID, categoryID, name, status, localization, ext, description, UserID);
        }
        /// <summary>
        /// 修改分类状态
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool CategoryEditStatus(long categoryID, bool status)
        {
            // The manager takes status before categoryID, the reverse of this method's own
            // parameter order; both are passed by position, so keep them in that order.
            return MetadataManager.CategoryEditStatus(_AppContext, TenantID, status, categoryID, UserID);
        }
        /// <summary>
        /// 应用获取元数据分类列表（带缓存）
        /// </summary>
        /// <param name="status">-1查询所有 0 禁用 1 启用</param>
        /// <param name="isCache"></param>
        /// <returns></returns>
        public List<MetadataCategoryModel> GetCategories(MetadataEnum.Status status, bool isCache = true)
        {
            // Status All (-1) returns every category, Disabled (0) and Enabled (1) filter; isCache
            // false skips the cache for this read.
            return MetadataManager.GetCategories(_AppContext, TenantID, status, isCache);

        }
        /// <summary>
        /// 获取租户下所有元数据分类数据列表
        /// </summary>
        /// <param name="isCache"></param>
        /// <returns></returns>
        public List<MetadataCategoryModel> GetCategoriesByTenantID(bool isCache = true)
        {
            return MetadataManager.GetCategoryByTenantID(_AppContext, TenantID, isCache);
        }
        /// <summary>
        /// 元数据分类 根据分类ID 查询元数据分类
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public MetadataCategoryModel GetCategoryByID(long categoryID, bool isCache = true)
        {
            return MetadataManager.GetCategoryByID(_AppContext, TenantID, categoryID, isCache);
        }
        /// <summary>
        /// 元数据结构   根据分类ID查询元数据
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public List<MetadataModel> GetListByCategoryID(long categoryID, bool isCache = true)
        {
            // The last argument is always false here; callers of this method cannot change it.
            return MetadataManager.GetListByCategoryID(_AppContext, TenantID, categoryID, isCache, false);
        }
        #endregion
        #region Metadata
        /// <summary>
        /// 元数据服务根据分类ID和层级查询元数据列表
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="level"></param>
        /// <param name="status"></param>
        /// <param name="iscache"></param>
        /// <returns></returns>
        public List<MetadataModel> MetadataGetListByCategoryIdAndLevel(long categoryID, int level, MetadataEnum.Status status, bool iscache = true)
        {
            return MetadataManager.MetadataGetListByCategoryIdAndLevel(_AppContext, TenantID, categoryID, level, status, iscache);
        }
        /// <summary>
        /// 获取元数据分类和父分类整个子级
        /// </summary>
        /// <param name="categoryCode"></param>
        /// <param name="parentCode"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public List<MetadataModel> MetadataGetListByCode(string categoryCode, string parentCode, MetadataEnum.Status status = MetadataEnum.Status.Enabled)
        {
            // Status defaults to Enabled, so disabled entries are left out unless the caller asks
            // for All.
            return MetadataManager.MetadataGetListByCode(_AppContext, TenantID, categoryCode, parentCode, status);
        }
        /// <summary>
        /// 获取元数据分类和父分类整个子级
        /// </summary>
        /// <param name="categoryCode"></param>
        /// <param name="isAll"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public List<MetadataModel> MetadataGetListByCode(string categoryCode, bool isAll, MetadataEnum.Status status = MetadataEnum.Status.Enabled)
        {
            // Overload told apart from the parentCode one only by the bool, so a literal string or
            // bool picks which one runs.
            return MetadataManager.MetadataGetListByCode(_AppContext, TenantID, categoryCode, isAll, status);
        }
        /// <summary>
        /// 元数据根据分类ID 与元数据ID 查询元数据信息
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public MetadataModel MetadataGetByID(long categoryID, long id, bool iscache = true)
        {
            return MetadataManager.MetadataGetByID(_AppContext, TenantID, categoryID, id, iscache);
        }
        /// <summary>
        /// 元数据服务根据分类ID,父ID，状态 查询元数据列表
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="parentId"></param>
        /// <param name="status"></param>
        /// <param name="iscache"></param>
        /// <returns></returns>
        public List<MetadataModel> MetadataGetListByParentID(long categoryID, long parentId, MetadataEnum.Status status, bool iscache = true)
        {
            return MetadataManager.MetadataGetListByParentID(_AppContext, TenantID, categoryID, parentId, status, iscache);
        }
        /// <summary>
        /// 添加元数据
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="level"></param>
        /// <param name="parentID"></param>
        /// <param name="code"></param>
        /// <param name="name"></param>
        /// <param name="order"></param>
        /// <param name="status"></param>
        /// <param name="mapping"></param>
        /// <param name="localization"></param>
        /// <param name="ext"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public long MetadataAdd(long categoryID, int level, long parentID, string code, string name, int order, bool status, string mapping, string localization, string ext, string description)
        {
            return MetadataManager.MetadataAdd(_AppContext, TenantID, categoryID, level, parentID, code, name, order, status, mapping, localization, ext, description, UserID);
        }
        /// <summary>
        /// 元数据服务根据ID修改状态
        /// </summary>
        /// <param name="status"></param>
        /// <param name="categoryID">元数据分类ID</param>
        /// <param name="id">元数据ID</param>
        /// <returns></returns>
        public bool MetadataEditStatusById(bool status, long categoryID, long id)
        {
            // Status comes first here, before the tenant, unlike most other manager calls.
            return MetadataManager.MetadataEditStatusById(_AppContext, status, TenantID, categoryID, id, UserID);
        }
        /// <summary>
        /// 元数据服务根据分类ID修改状态
        /// </summary>
        /// <param name="status"></param>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public bool MetadataEditStatusByCategoryId(bool status, long categoryID)
        {
            // Changes the status of every entry in the category in one call, not one by one.
            return MetadataManager.MetadataEditStatusByCategoryId(_AppContext, status, TenantID, categoryID, UserID);
        }
        /// <summary>
        ///  元数据服务根据ID移动到指自定父级 如果是顶级给定ID跟ParentID一样
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="categoryID"></param>
        /// <param name="newParentID"></param>
        /// <param name="newcategoryID"></param>
        /// <returns></returns>
        public bool MetadataMoveByID(long ID, long categoryID, long newParentID, long newcategoryID)
        {
            // No UserID is passed here, unlike the other writes in this class. To place an entry
            // at the top level, give newParentID equal to ID.
            return MetadataManager.MetadataMoveByID(_AppContext, TenantID, ID, categoryID, newParentID, newcategoryID);
        }
        /// <summary>
        /// 元数据服务根据ID修改元数据信息
        /// </summary>
        /// <param name="categoryID"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="mapping"></param>
        /// <param name="localization"></param>
        /// <param name="ext"></param>
        /// <param name="description"></param>
        /// <param name="status"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public bool MetadataEditByID(long categoryID, long id, string name, string mapping, string localization, string ext, string description, bool status, int orderby)
        {
            // orderby sets the entry's Order value; the same call also rewrites its status.
            return MetadataManager.MetadataEditByID(_AppContext, TenantID, categoryID, id, name, mapping, localization, ext, description, status, orderby, UserID);
        }
        #endregion

        private static LogHelper log = LogHelper.GetLogger(typeof(MetadataService));
    }
}

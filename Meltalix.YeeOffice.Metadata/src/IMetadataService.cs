/*
 * Declares the metadata operations offered to callers, covering categories and the items inside
 * them. No method takes a tenant or user ID, so an implementation has to supply both from its own
 * context. Every read with a cache flag defaults it to true, and status filters use
 * MetadataEnum.Status, while writes that set a status take a bool.
 */
using Meltalix.YeeOffice.Metadata.Entity;
using System.Collections.Generic;

namespace Meltalix.YeeOffice.Metadata
{
    public interface IMetadataService
    {
        #region MetadataCategory

        long CategoryAdd(string code, string name, bool status, string localization, string ext, string description);

        List<MetadataCategoryModel> GetCategoriesByTenantID(bool isCache = true);

        List<MetadataCategoryModel> GetCategories(MetadataEnum.Status status, bool isCache = true);

        MetadataCategoryModel GetCategoryByID(long categoryID, bool isCache = true);

        bool CategoryEditStatus(long categoryID, bool status);

        bool CategoryEditByID(long categoryID, string name, bool status, string localization, string ext, string description);

        List<MetadataModel> GetListByCategoryID(long categoryID, bool isCache = true);

        #endregion

        #region Metadata   

        List<MetadataModel> MetadataGetListByCategoryIdAndLevel(long categoryID, int level, MetadataEnum.Status status, bool iscache = true);

        /// <summary>
        /// A call passing null as the second argument binds to this string overload, since null
        /// cannot convert to bool.
        /// </summary>
        List<MetadataModel> MetadataGetListByCode(string categoryCode, string parentCode, MetadataEnum.Status status = MetadataEnum.Status.Enabled);

        List<MetadataModel> MetadataGetListByCode(string categoryCode, bool isAll, MetadataEnum.Status status = MetadataEnum.Status.Enabled);

        MetadataModel MetadataGetByID(long categoryID, long id, bool iscache = true);

        List<MetadataModel> MetadataGetListByParentID(long categoryID, long parentId, MetadataEnum.Status status, bool iscache = true);

        long MetadataAdd(long categoryID, int level, long parentID, string code, string name, int order, bool status, string mapping, string localization, string ext, string description);
        
        bool MetadataEditStatusById(bool status, long categoryID, long id);
        
        bool MetadataEditStatusByCategoryId(bool status, long categoryID);
        
        /// <summary>
        /// Both the current and the new category ID are passed, so an item can move to a parent in
        /// another category.
        /// </summary>
        bool MetadataMoveByID(long ID, long categoryID, long newParentID, long newcategoryID);
        
        /// <summary>
        /// Unlike MetadataAdd, code, level and parent are not set here; the order value is passed
        /// as orderby.
        /// </summary>
        bool MetadataEditByID(long categoryID, long id, string name, string mapping, string localization, string ext, string description, bool status, int orderby);

        #endregion
    }
}

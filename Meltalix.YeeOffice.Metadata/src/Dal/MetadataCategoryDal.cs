/*
 * Reads and writes metadata category rows through the stored procedures named in
 * Proc.MetadataCategory. Every method takes its connection from the caller, so the caller decides
 * whether the call goes to the read or the write database, for example one from ConnectionManager.
 * Writes pack model fields or arguments into MySqlParameter arrays, run the procedure through
 * MeltalixMySqlHelper and turn the affected row count into a bool. The query loads a DataSet and
 * maps each row of its first table to a MetadataCategoryModel with DBDataToModel, which relies on
 * the column readers inherited from DalBase.
 */
using Meltalix.Core.DataAccess;
using Meltalix.YeeOffice.Metadata.Entity;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace Meltalix.YeeOffice.Metadata.Dal
{
    public class MetadataCategoryDal : DalBase
    {
        /// <summary>
        /// 元数据分类 添加
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool MetadataCategoryAdd(MeltalixMySqlConnection conn, MetadataCategoryModel model)
        {
            int rows = 0;
            // Parameter names are bound to the Insert procedure's parameters, so renaming one on
            // either side breaks the call; the model's Created and Modified values are never sent.
            MySqlParameter[] parms = new MySqlParameter[]
                {
                  new MySqlParameter("@_TenantID", model.TenantID),
                  new MySqlParameter("@_CategoryID", model.CategoryID),
                  new MySqlParameter("@_Code", model.Code),
                  new MySqlParameter("@_Name", model.Name),
                  new MySqlParameter("@_Status", model.Status),
                  new MySqlParameter("@_Localization", model.Localization),
                  new MySqlParameter("@_Ext", model.Ext),
                  new MySqlParameter("@_Description", model.Description),
                  new MySqlParameter("@_CreatedBy", model.CreatedBy),
                  new MySqlParameter("@_ModifiedBy", model.ModifiedBy)
                };
            rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.MetadataCategory.MetaDataCategory_Insert, parms);
            // Success requires exactly one affected row: 0 returns false, and so would 2, even
            // though the procedure ran.
            return rows == 1;
        }

        /// <summary>
        /// 元数据分类 查询
        /// </summary>
        /// <param name="TenantID"></param>
        /// <returns></returns>
        public static List<MetadataCategoryModel> MetadataCategoryByID(MeltalixMySqlConnection conn, long TenantID)
        {
            List<MetadataCategoryModel> List = new List<MetadataCategoryModel>();
            MySqlParameter[] parameters = new MySqlParameter[]
            {
                new MySqlParameter("@_TenantID",TenantID)};
            DataSet ds = MeltalixMySqlHelper.GetDataSet(conn, CommandType.StoredProcedure, Proc.MetadataCategory.MetaDataCategory_GetByID, parameters);
            // A result with no tables or an empty first table returns an empty list, never null;
            // any tables after the first are ignored.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    List.Add(DBDataToModel(dr));
                }
            }
            return List;
        }

        /// <summary>
        /// 元数据分类 修改 状态
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="status"></param>
        /// <param name="TenantID"></param>
        /// <param name="categoryid"></param>
        /// <returns></returns>
        public static bool MetadataCategoryEditStatus(MeltalixMySqlConnection conn, int status, long TenantID, long categoryid, long modifiedby = 0)
        {
            int rows = 0;
            // When modifiedby is omitted, 0 is sent as the modifier.
            MySqlParameter[] parms = new MySqlParameter[]
            {
                new MySqlParameter("@_TenantID", TenantID),
                new MySqlParameter("@_categoryID", categoryid),
                new MySqlParameter("@_Status", status),
                new MySqlParameter("@_modifiedby", modifiedby),
            };
            rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.MetadataCategory.MetaDataCategory_EditStatus, parms);
            // Any positive count is success, so a change that touches several rows still returns
            // true; a count of 0, as when no row matched, returns false.
            return rows > 0;
        }
        /// <summary>
        /// 元数据分类 修改
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tenantid"></param>
        /// <param name="categoryid"></param>
        /// <param name="name"></param>
        /// <param name="status"></param>
        /// <param name="localization"></param>
        /// <param name="ext"></param>
        /// <param name="description"></param>
        /// <param name="modifiedby"></param>
        /// <returns></returns>
        public static bool MetadataCategoryEditByID(MeltalixMySqlConnection conn, long tenantid, long categoryid, string name, int status, string localization, string ext, string description, long modifiedby)
        {
            // Code, CreatedBy and the dates are not passed; only name, status, localization, ext,
            // description and the modifier go in, alongside the tenant and category IDs.
            MySqlParameter[] parms = new MySqlParameter[]
            {
                new MySqlParameter("@_tenantid",tenantid),
                new MySqlParameter("@_categoryid",categoryid),
                new MySqlParameter("@_name",name),
                new MySqlParameter("@_status",status),
                new MySqlParameter("@_localization",localization),
                new MySqlParameter("@_ext",ext),
                new MySqlParameter("@_description",description),
                new MySqlParameter("@_modifiedby",modifiedby)
            };
            int rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.MetadataCategory.MetaDataCategory_EditByID, parms);
            return rows > 0;
        }
        /// <summary>
        /// 元数据分类 赋值
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static MetadataCategoryModel DBDataToModel(DataRow row)
        {
            // Column names must match the result columns of the GetByID procedure exactly; every
            // model property is filled here, including Created and Modified.
            MetadataCategoryModel model = new MetadataCategoryModel()
            {
                TenantID = GetLong(row, "TenantID"),
                CategoryID = GetLong(row, "CategoryID"),
                Code = GetString(row, "Code"),
                Name = GetString(row, "Name"),
                Status = GetInt(row, "Status"),
                Localization = GetString(row, "Localization"),
                Ext = GetString(row, "Ext"),
                Description = GetString(row, "Description"),
                CreatedBy = GetLong(row, "CreatedBy"),
                Created = GetDateTime(row, "Created"),
                ModifiedBy = GetLong(row, "ModifiedBy"),
                Modified = GetDateTime(row, "Modified"),
            };
            return model;
        }
    }
}

/*
 * Reads and writes metadata entries through the stored procedures named in Proc.Metadata, running
 * each one on a connection the caller passes in. Every write packs its arguments into
 * MySqlParameter values, runs MeltalixMySqlHelper.ExecuteNonQuery and turns the affected row count
 * into a bool. The one read fills a DataSet and maps each row of its first table through
 * DBDataToModel. The tenant ID goes into every call. No method here opens or closes the connection
 * or starts a transaction, so any grouping of several calls is left to the caller.
 */
using Meltalix.Core.DataAccess;
using Meltalix.YeeOffice.Metadata.Entity;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace Meltalix.YeeOffice.Metadata.Dal
{
    /// <summary>
    /// Data access for entries; each call runs one stored procedure on the given connection.
    /// </summary>
    public class MetadataDal : DalBase
    {
        /// <summary>
        /// 元数据服务 添加 元数据
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public static bool MetadataAdd(MeltalixMySqlConnection conn, MetadataModel model)
        {
            // ID is read from the model and sent as @_ID, so the caller chooses the entry's ID
            // before inserting. Code is also sent here, and none of the edit methods below takes a
            // code, so this is the only place in this class where Code is written.
            int rows = 0;
            MySqlParameter[] parms = new MySqlParameter[] {
                new MySqlParameter("@_ID", model.ID),
                new MySqlParameter("@_TenantID", model.TenantID),
                new MySqlParameter("@_CategoryID", model.CategoryID),
                new MySqlParameter("@_Level", model.Level),
                new MySqlParameter("@_ParentID", model.ParentId),
                new MySqlParameter("@_Code",model.Code),
                new MySqlParameter("@_Name", model.Name),
                new MySqlParameter("@_Order",model.Order),
                new MySqlParameter("@_Status",model.Status),
                new MySqlParameter("@_Mapping",model.Mapping),
                new MySqlParameter("@_Localization",model.Localization),
                new MySqlParameter("@_Ext",model.Ext),
                new MySqlParameter("@_Description", model.Description),
                new MySqlParameter("@_CreatedBy",model.CreatedBy),
                new MySqlParameter("@_ModifiedBy",model.ModifiedBy)
                };
            rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.Metadata.MetaData_Insert, parms);
            // Success needs exactly one affected row.
            return rows == 1;
        }
        /// <summary>
        /// 元数据服务 查询  元数据模型列表 
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tenantid"></param>
        /// <param name="categoryid"></param>
        /// <returns></returns>
        public static List<MetadataModel> MetadataGetByCategoryId(MeltalixMySqlConnection conn, long tenantid, long categoryid)
        {
            List<MetadataModel> Metadatalist = new List<MetadataModel>();
            MySqlParameter[] parms = new MySqlParameter[]
            {
                new MySqlParameter("@_tenantID",tenantid),
                new MySqlParameter("@_categoryID",categoryid)
            };
            DataSet ds = MeltalixMySqlHelper.GetDataSet(conn, CommandType.StoredProcedure, Proc.Metadata.MetaData_GetByCategoryId, parms);
            // Returns an empty list, never null, when nothing is found.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Only the first table of the DataSet is read; any further result sets the
                // procedure returns are ignored.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Each row becomes a new MetadataModel through DBDataToModel, in the order the
                    // procedure returns the rows; nothing here sorts by Order or Level.
                    Metadatalist.Add(DBDataToModel(dr));
                }
            }
            return Metadatalist;
        }
        /// <summary>
        /// 元数据服务 根据元数据Id修改数据状态
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="status"></param>
        /// <param name="tenantid"></param>
        /// <param name="categoryid"></param>
        /// <param name="id"></param>
        /// <param name="modifyuser"></param>
        /// <returns></returns>
        public static bool MetadataEditStatusByID(MeltalixMySqlConnection conn, int status, long tenantid, long categoryid, long id, long modifyuser)
        {
            // Tenant, category and entry ID are all sent together to pick the row. Any count above
            // zero is success, so the method still returns true if the procedure changes more than
            // one row.
            int rows = 0;
            MySqlParameter[] parms = new MySqlParameter[]
            {
                new MySqlParameter("@_TenantID",tenantid),
                new MySqlParameter("@_CategoryId", categoryid),
                new MySqlParameter("@_ID", id),
                new MySqlParameter("@_Status", status),
                new MySqlParameter("@_ModifiedBy", modifyuser),
        };
            rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.Metadata.MetaData_EditStatusByID, parms);
            return rows > 0;
        }
        /// <summary>
        /// 元数据服务 根据元数据分类ID修改数据状态
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="status"></param>
        /// <param name="tenantid"></param>
        /// <param name="modifyuser"></param>
        /// <param name="categoryid"></param>
        /// <returns></returns>
        public static bool MetadataEditStatusByCategoryId(MeltalixMySqlConnection conn, int status, long tenantid, long modifyuser, long categoryid = 0)
        {
            // categoryid defaults to 0 when the caller omits it, and that 0 is sent unchanged as
            // @_categoryId; how a zero category is treated is decided inside the procedure, not
            // here.
            int rows = 0;
            MySqlParameter[] parms = new MySqlParameter[]
            {
                new MySqlParameter("@_TenantID",tenantid),
                new MySqlParameter("@_categoryId",categoryid),
                new MySqlParameter("@_ModifiedBy", modifyuser),
                new MySqlParameter("@_Status", status),
        };
            // A false result cannot tell an unknown category from a category with no entries,
            // because both come back as zero affected rows.
            rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.Metadata.MetaData_EditStatusByCategoryId, parms);
            return rows > 0;
        }

        /// <summary>
        /// 元数据服务 修改父级ID
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="newparentid"></param>
        /// <param name="parentid"></param>
        /// <param name="tenantid"></param>
        /// <param name="categoryid"></param>
        /// <param name="id"></param>
        /// <param name="modifiedby"></param>
        /// <returns></returns>
        public static bool MetadataEditParentId(MeltalixMySqlConnection conn, long newparentid, long parentid, long tenantid, long categoryid, long modifiedby, long id = 0)
        {
            // Both the current parent and the new parent are passed exactly as given. id defaults
            // to 0 when omitted, and that 0 is sent as @_ID.
            int rows = 0;
            MySqlParameter[] parms = new MySqlParameter[]
            {
                new MySqlParameter("@_NewParentID", newparentid),
                new MySqlParameter("@_ParentID",parentid),
                new MySqlParameter("@_TenantID",tenantid),
                new MySqlParameter("@_CategoryID",categoryid),
                new MySqlParameter("@_ID",id),
                new MySqlParameter("@_ModifiedBy",modifiedby)
            };
            rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.Metadata.MetaData_EditParentID, parms);
            // Returns true if any rows changed, so a move of a subtree can affect more than one
            // row.
            return rows > 0;
        }
        /// <summary>
        /// 元数据服务 根据分类ID 加ID 将该节点移动到目的节点下
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tenantID"></param>
        /// <param name="ID"></param>
        /// <param name="categoryID"></param>
        /// <param name="newParentID"></param>
        /// <param name="newcategoryID"></param>
        /// <param name="Opuser"></param>
        /// <returns></returns>
        public static bool MoveByID(MeltalixMySqlConnection conn, long tenantID, long ID, long categoryID, long newParentID, long newcategoryID, long Opuser)
        {
            // Unlike MetadataEditParentId, this method also sends a target category alongside the
            // target parent. For example, moving entry 42 from category 3 to sit under parent 7 in
            // category 5 passes ID 42, CategoryID 3, NewParentID 7 and NewCategoryID 5.
            int rows = 0;
            MySqlParameter[] parms = new MySqlParameter[]
                {
                  new MySqlParameter("@_ID",ID),
                  new MySqlParameter("@_NewParentID",newParentID),
                  new MySqlParameter("@_TenantID",tenantID),
                  new MySqlParameter("@_CategoryID", categoryID),
                  new MySqlParameter("@_NewCategoryID",newcategoryID),
                  new MySqlParameter("@_ModifiedBy", Opuser),
                };
            rows  = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, Proc.Metadata.MetaData_MoveByID, parms);
            // Any positive row count counts as success.
            return rows > 0;
        }
        /// <summary>
        /// 元数据服务 根据ID修改数据
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tenantid"></param>
        /// <param name="categoryid"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="mapping"></param>
        /// <param name="localization"></param>
        /// <param name="ext"></param>
        /// <param name="description"></param>
        /// <param name="status"></param>
        /// <param name="orderby"></param>
        /// <param name="modifiedby"></param>
        /// <returns></returns>
        public static bool MetadataEditByID(MeltalixMySqlConnection conn, long tenantid, long categoryid, long id, string name, string mapping, string localization, string ext, string description, int status, int orderby, long modifiedby)
        {
            // Every field is a required argument with no default, so a caller changing only the
            // name still has to pass the current values of the rest. orderby is sent as @_orderby
            // and carries the value the model keeps in Order. Code and Level are not among the
            // arguments.
            MySqlParameter[] parms = new MySqlParameter[]
            {
                new MySqlParameter("@_tenantid",tenantid),
                new MySqlParameter("@_categoryid",categoryid),
                new MySqlParameter("@_id",id),
                new MySqlParameter("@_name",name),
                new MySqlParameter("@_localization",localization),
                new MySqlParameter("@_mapping",mapping),
                new MySqlParameter("@_ext",ext),
                new MySqlParameter("@_description",description),
                new MySqlParameter("@_status",status),
                new MySqlParameter("@_orderby",orderby),
                new MySqlParameter("@_modifiedby",modifiedby)
                };
            // As with the other edits, any positive count is success, whereas the insert needs
            // exactly one affected row.
            int rows = MeltalixMySqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure,  Proc.Metadata.MetaData_EditByID, parms);
            return rows > 0;
        }

        /// <summary>
        /// 元数据服务 赋值
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static MetadataModel DBDataToModel(DataRow row)
        {
            // The column names here must match the names in the procedure's result set, including
            // ParentId and Order. Converting each column's value, nulls included, is done by the
            // GetLong, GetInt, GetString and GetDateTime helpers this class inherits from DalBase.
            MetadataModel model = new MetadataModel()
            {
                ParentId = GetLong(row, "ParentId"),
                TenantID = GetLong(row, "TenantID"),
                CategoryID = GetLong(row, "CategoryID"),
                ID = GetLong(row, "ID"),
                Level = GetInt(row, "Level"),
                Code = GetString(row, "Code"),
                Name = GetString(row, "Name"),
                Mapping = GetString(row, "Mapping"),
                Order = GetInt(row, "Order"),
                Status = GetInt(row, "Status"),
                Localization = GetString(row, "Localization"),
                Ext = GetString(row, "Ext"),
                Description = GetString(row, "Description"),
                CreatedBy = GetLong(row, "CreatedBy"),
                Created = GetDateTime(row, "Created"),
                ModifiedBy = GetLong(row, "ModifiedBy"),
                Modified = GetDateTime(row, "Modified")
            };
            // Created and Modified are filled only from the database. The insert and edit calls in
            // this class send CreatedBy and ModifiedBy but never the timestamps themselves.
            return model;
        }
    }
}

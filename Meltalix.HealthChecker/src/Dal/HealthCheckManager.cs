/*
 * Maps health-check definition and log rows from MySQL into model objects and wraps the stored
 * procedures named in Consts. Each call opens a connection through MeltalixMySqlHelper. The
 * definition query uses the read connection string and every other call uses the write one,
 * including the notification query, even though it returns rows. The static row mappers serve the
 * two list queries, and the instance methods are called by the host, the checkers and the cleaning
 * job. Nothing is kept between calls.
 */
using Meltalix.Core.DataAccess;
using Meltalix.HealthChecker.Model;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;
using Meltalix.HealthChecker.Dal;

namespace Meltalix.HealthChecker.Dal
{
    /// <summary>
    /// 数据操作类
    /// </summary>
    public partial class HealthCheckManager : DalBase
    {
        /// <summary>
        /// Builds a definition from one row of the definition result set; these column names must
        /// match what Select_HealthCheckDefinition returns, and Id comes from a lowercase id
        /// column.
        /// </summary>
        public static HealthCheckDefinitionModel GetHealthCheckDefinitionModel(DataRow dr)
        {
            HealthCheckDefinitionModel model=new HealthCheckDefinitionModel();		
			model.Id=GetInt(dr,"id");		
			model.Name=GetString(dr,"Name");		
			model.ServerAddress=GetString(dr,"ServerAddress");		
			model.ServerPort=GetInt(dr,"ServerPort");		
			model.ServiceType=GetType<ServiceTypeEnum>(dr,"ServiceType");		
			model.MQUrl=GetString(dr,"MQUrl");		
			model.MQName=GetString(dr,"MQName");		
			model.Frequency=GetInt(dr,"Frequency");		
			model.MQDelayCheck=GetInt(dr,"MQDelayCheck");		
			model.NotifyFreezeSend=GetInt(dr,"NotifyFreezeSend");		
			model.Enabled=GetBool(dr,"Enabled");		
			model.CreatedBy=GetString(dr,"CreatedBy");		
			model.Created=GetDateTime(dr,"Created");		
			model.ModifiedBy=GetString(dr,"ModifiedBy");		
			model.Modified=GetDateTime(dr,"Modified");
			return model;
        }

        /// <summary>
        /// Builds a log entry from one row returned by the notification query; Id is read as ulong
        /// to match the id Add_HealthCheckLog returns and the update procedures take.
        /// </summary>
        public static HealthCheckLogModel GetHealthCheckLogModel(DataRow dr)
        {
            HealthCheckLogModel model=new HealthCheckLogModel();		
			model.Id=GetULong(dr,"id");		
			model.HealthCheckId=GetInt(dr,"HealthCheckId");		
			model.Name=GetString(dr,"Name");		
			model.Status=GetType<LogStatusEnum>(dr,"Status");		
			model.Source=GetString(dr,"Source");		
			model.Message=GetString(dr,"Message");		
			model.Notified=GetInt(dr,"Notified");		
			model.CreatedBy=GetString(dr,"CreatedBy");		
			model.Created=GetDateTime(dr,"Created");		
			model.ModifiedBy=GetString(dr,"ModifiedBy");		
			model.Modified=GetDateTime(dr,"Modified");
			return model;
        }
		/// <summary>
        /// 更新已检测时间
        /// </summary>
        /// <param name="id">id</param>
        public int Update_HealthCheckDelayCheck(ulong id)
        {
			MySqlParameter[] para = new MySqlParameter[]{
							new MySqlParameter("@id",MySqlDbType.UInt64,20)};
			
						para[0].Value=id;
						
			// Returns the affected-row count; its only caller, MQChecker.CompleteMQCheck, discards
			// it.
			int result = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Meltalix.JobCenter.Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_Update_HealthCheckDelayCheck, para);
			return result;
        }

		/// <summary>
        /// 清理日志历史
        /// </summary>
        public int Delete_HealthCheckCleanning()
        {
						// Takes no parameters; JobHealthCheckCleanning reads a count of zero or
						// less as a sign that the checkers are not writing logs.
						int result = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Meltalix.JobCenter.Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_Delete_HealthCheckCleanning, null);
			return result;
        }

		/// <summary>
        /// 添加健康检测日志
        /// </summary>
        /// <param name="HealthCheckId">HealthCheckId</param>
        /// <param name="Status">Status</param>
        /// <param name="Source">Source</param>
        /// <param name="Message">Message</param>
        public ulong Add_HealthCheckLog(int HealthCheckId,int Status,string Source,string Message)
        {
			// Source and Message may be null: every checker passes null for Source, and JobChecker
			// passes null for Message on success.
			MySqlParameter[] para = new MySqlParameter[]{
							new MySqlParameter("@HealthCheckId",MySqlDbType.Int32,11),
							new MySqlParameter("@Status",MySqlDbType.Int32,2),
							new MySqlParameter("@Source",MySqlDbType.VarChar,100),
							new MySqlParameter("@Message",MySqlDbType.VarChar,5000)};
			
						para[0].Value=HealthCheckId;					
						para[1].Value=Status;					
						para[2].Value=Source;					
						para[3].Value=Message;					
			// The new log id is the first column of the first row the procedure returns;
			// Convert.ToUInt64 turns a null result into 0 and throws on DBNull.
			object objResult=MeltalixMySqlHelper.ExecuteScalar(MeltalixMySqlHelper.GetConnection(Meltalix.JobCenter.Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_Add_HealthCheckLog, para);
			return Convert.ToUInt64(objResult);
        }


        /// <summary>
        /// 查询健康检测配置
        /// </summary>
        public List<HealthCheckDefinitionModel> Select_HealthCheckDefinition()
        {
            List<HealthCheckDefinitionModel> result = new List<HealthCheckDefinitionModel>();
            // Only the first table of the DataSet is mapped; an empty table gives an empty list.
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Meltalix.JobCenter.Common.GetDBRead()), CommandType.StoredProcedure, Consts.P_Select_HealthCheckDefinition, null);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                result.Add(GetHealthCheckDefinitionModel(dr));                           	
			}
			return result;
        }

		/// <summary>
        /// 查询告警
        /// </summary>
        public List<HealthCheckLogModel> UpdateSelect_HealthCheckNotification()
        {
            List<HealthCheckLogModel> result = new List<HealthCheckLogModel>();
            // Each row of the first table becomes a log model that HealthCheckerHost then filters
            // and sends.
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Meltalix.JobCenter.Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_UpdateSelect_HealthCheckNotification, null);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                result.Add(GetHealthCheckLogModel(dr));                           	
			}
			return result;
        }

		/// <summary>
        /// 更新已通知
        /// </summary>
        /// <param name="id">id</param>
        public bool Update_HealthCheckNotified(ulong id)
        {
			MySqlParameter[] para = new MySqlParameter[]{
							new MySqlParameter("@id",MySqlDbType.UInt64,20)};
			
						para[0].Value=id;
						
			// True only when at least one row changed; HealthCheckerHost.SendNotification sends a
			// message only on true, so this update gates each notification.
			int rows = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Meltalix.JobCenter.Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_Update_HealthCheckNotified, para);
			return rows > 0;
        }

    }
}

/*
 * Wraps MySQL stored procedures for a job scheduler and turns their result rows into job server,
 * job definition and job log models. Each method builds its own parameter array and opens a
 * connection through MeltalixMySqlHelper, using either the write or the read connection string
 * from Common. It runs one procedure named in Consts. The result is either mapped from the
 * returned DataSet by one of the three row mappers, or reduced from an affected-row count or
 * scalar to a bool or int. The class holds no state of its own, so calls do not depend on one
 * another.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Meltalix.Core.DataAccess;
using Meltalix.Core.Job;
using MySql.Data.MySqlClient;
using System.Data.Common;

namespace Meltalix.JobCenter.Dal
{
    /// <summary>
    /// Every member is static and relies on the GetString, GetInt, GetULong, GetBool, GetDateTime
    /// and GetEnum helpers, which are reached unqualified through DalBase.
    /// </summary>
    public class JobCenterManager : DalBase
    {

        /// <summary>
        /// 获得当前作业服务器实例
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static JobServerModel GetJobServerModel(DataRow dr)
        {
            // Reads the row by column name, so any procedure feeding this mapper must return the
            // columns JobServer, CheckFrequency, RunningJobs and Status; the JobServer column
            // lands in the Server property.
            JobServerModel model = new JobServerModel();
            model.Server = GetString(dr, "JobServer");
            model.CheckFrequency = GetInt(dr, "CheckFrequency");
            model.RunningJobs = GetInt(dr, "RunningJobs");
            model.Status = GetInt(dr, "Status");
            return model;
        }
        /// <summary>
        /// 获得作业定义实体
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static JobDefinitionModel GetJobDefinitionModel(DataRow dr)
        {
            // The schedule, not-processed, paged and by-key queries all map through this method,
            // so each of those procedures must return every column read below.
            JobDefinitionModel model = new JobDefinitionModel();
            model.Id = GetInt(dr, "id");
            model.Name = GetString(dr, "Name");
            model.JobClass = GetString(dr, "JobClass");
            model.Server = GetString(dr, "Server");
            // Trigger is read through GetEnum into JobTriggerEnum rather than as a plain integer,
            // so the column value has to correspond to a member of that enum.
            model.Trigger = GetEnum<JobTriggerEnum>(dr, "Trigger");
            model.TriggerDetail = GetDateTime(dr, "TriggerDetail");
            model.RunningInService = GetBool(dr, "RunningInService");
            model.Status = GetInt(dr, "Status");
            model.RetryTimes = GetInt(dr, "RetryTimes");
            model.NextRun = GetDateTime(dr, "NextRun");
            model.DelayCheck = GetInt(dr, "DelayCheck");
            model.Overdue = GetInt(dr, "Overdue");
            model.Enabled = GetBool(dr, "Enabled");
            model.Start = GetDateTime(dr, "Start");
            model.End = GetDateTime(dr, "End");
            model.Created = GetDateTime(dr, "Created");
            model.CreatedBy = GetString(dr, "CreatedBy");
            model.Modified = GetDateTime(dr, "Modified");
            model.ModifiedBy = GetString(dr, "ModifiedBy");
            model.Param = GetString(dr, "Param");
            return model;
        }



        //获得作业实体
        public static JobModel GetJobModel(DataRow dr)
        {
            // The job log row carries the definition's name in a column called Name, which is
            // stored in JobName. Id and RetryRef are read as ulong while JobID is an int, matching
            // the UInt64 ids that the job log methods below accept.
            JobModel model = new JobModel();
            model.Id = GetULong(dr, "id");
            model.JobID = GetInt(dr, "JobID");
            model.JobName = GetString(dr, "Name");
            model.JobClass = GetString(dr, "JobClass");
            model.Server = GetString(dr, "Server");
            model.Status = GetInt(dr, "Status");
            model.Start = GetDateTime(dr, "Start");
            model.End = GetDateTime(dr, "End");
            model.Steps = GetInt(dr, "Steps");
            model.RetrySeq = GetInt(dr, "RetrySeq");
            model.RetryRef = GetULong(dr, "RetryRef");
            model.RetryTimes = GetInt(dr, "RetryTimes");
            model.Notified = GetBool(dr, "Notified");
            model.Message = GetString(dr, "Message");
            model.Created = GetDateTime(dr, "Created");
            model.Modified = GetDateTime(dr, "Modified");
            model.Param = GetString(dr, "Param");
            return model;
        }

        #region 
        ///<summary>
        /// 运行作业计划
        /// </summary>
        /// <returns></returns>
        public static int ScheduleNextRun()
        {
            // Runs the scheduling procedure with no parameters on the write connection and hands
            // back the affected-row count as MySQL reports it, without turning it into success or
            // failure.
            int rs = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobDefinition_ScheduleForNextRun);
            return rs;
        }

        /// <summary>
        /// 代理调用后，更新作业定义表
        /// </summary>
        /// <param name="isInService"></param>
        /// <returns>true 运行成功；false 运行失败</returns>
        public static bool ScheduleForAddJobLog(bool isInService)
        {
            // The scalar is unboxed straight to int, so the procedure's first column must come
            // back as a 32-bit integer; a value of 0 gives true and any other value gives false.
            int rs = (int)MeltalixMySqlHelper.ExecuteScalar(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobDefinition_UpdateForAddJobLog,
              new MySqlParameter("@IsInService", isInService));
            return rs == 0;
        }

        /// <summary>
        /// Claims a job log entry for the given server name through the write connection; the
        /// caller receives a JobModel only when the first result set holds exactly one row.
        /// </summary>
        public static JobModel RequestJob(string server)
        {
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobLog_Request,
              new MySqlParameter("@_server", server));
            // Zero rows, more than one row, or no result set at all each give null, so callers
            // must treat null as nothing to run.
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1)
            {
                return GetJobModel(ds.Tables[0].Rows[0]);
            }
            return null;
        }

        /// <summary>
        /// 运行一个调度作业
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool StartJob(ulong id)
        {
            // Success is judged only by the affected-row count. The result is true when at least
            // one row changed and false for 0, for example when no job log row has that id.
            int result = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobLog_Start,
              new MySqlParameter("@_id", id));
            return result > 0;
        }

        /// <summary>
        /// Records the final status, step count and message for one job log id, returning true when
        /// the procedure reports at least one affected row.
        /// </summary>
        public static bool CompleteJob(UInt64 ID, int Status, int Steps, string Message)
        {
            // The parameter names here must match the procedure's argument names, because the call
            // is made as CommandType.StoredProcedure and the values are bound to those names.
            MySqlParameter[] param ={
               new MySqlParameter("@_id",MySqlDbType.UInt64,20){ Value=ID},
               new MySqlParameter("@_status",MySqlDbType.Int32,2){ Value=Status},
               new MySqlParameter("@_steps",MySqlDbType.Int32,3){ Value=Steps},
               new MySqlParameter("@_message",MySqlDbType.VarChar,1000){ Value=Message}
                                    };
            int result = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobLog_Complete,
             param);
            return result > 0;
        }


        /// <summary>
        /// Unlike CompleteJob, this returns the raw affected-row count, so a caller sees 0 rather
        /// than false when nothing matched the id.
        /// </summary>
        public static int UpdateJobProgress(UInt64 ID, int Steps, int Progress, string Message)
        {
            // Progress travels alongside Steps and Message, and nothing in this method checks its
            // range; whatever the caller passes reaches the procedure unchanged.
            MySqlParameter[] param ={
               new MySqlParameter("@_id",MySqlDbType.UInt64,20){ Value=ID},
               new MySqlParameter("@_steps",MySqlDbType.Int32,3){ Value=Steps},
               new MySqlParameter("@_progress",MySqlDbType.Int32,3){ Value=Progress},
               new MySqlParameter("@_message",MySqlDbType.VarChar,1000){ Value=Message}
                                    };
            return  MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobLog_UpdateProgress,
             param);
        }
        /// <summary>
        /// 获取失败的作业记录
        /// </summary>
        /// <returns>JobModel 列表</returns>
        public static List<JobModel> ProcessErrors()
        {
            // Runs on the write connection and maps every row of the first result set to a
            // JobModel; an empty first table gives an empty list, never null.
            List<JobModel> List = new List<JobModel>();
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobLog_ProcessErrors);
            // Tables[0] is read directly, so the procedure must always return at least one result
            // set, even an empty one.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                List.Add(GetJobModel(dr));
            }
            return List;
        }


        /// <summary>
        /// 把过期作业再次放在作业日志表里，待下次执行
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="JobID"></param>
        /// <param name="Server"></param>
        /// <param name="Steps"></param>
        /// <param name="RetrySeq"></param>
        /// <param name="RetryRef"></param>
        /// <param name="RetryTimes"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static bool AddJobRetry(UInt64 ID, int JobID, string Server, int Steps, int RetrySeq, UInt64 RetryRef, int RetryTimes, string param)
        {
            // Copies the fields of a job log entry into the retry procedure's arguments: its id,
            // definition id, server, steps, retry sequence, the id it refers back to, the retry
            // limit and its parameter string.
            MySqlParameter[] _Params ={
               new MySqlParameter("@_id",MySqlDbType.UInt64,20){ Value=ID},
               new MySqlParameter("@_jobID",MySqlDbType.Int32,11){ Value=JobID},
               new MySqlParameter("@_server",MySqlDbType.VarChar,100){ Value=Server},
               new MySqlParameter("@_steps",MySqlDbType.Int32,3){ Value=Steps},
               new MySqlParameter("@_retrySeq",MySqlDbType.Int32,5){ Value=RetrySeq},
               new MySqlParameter("@_retryRef",MySqlDbType.UInt64,20){ Value=RetryRef},
               new MySqlParameter("@_retryTimes",MySqlDbType.Int32,5){ Value=RetryTimes},
               new MySqlParameter("@_param",MySqlDbType.VarChar,5000){ Value=param}
                                    };
            object result = MeltalixMySqlHelper.ExecuteScalar(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobLog_AddJobRetry, _Params);
            // Convert.ToInt32 turns a null scalar into 0, so a procedure that returns no row
            // counts as success here; any other number, such as 1, gives false.
            return (Convert.ToInt32(result) == 0);
        }

        /// <summary>
        /// 作业是否已通知
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static bool JobNotified(UInt64 ID)
        {
            // Flags the job log row with this id through the notified procedure and reports true
            // when at least one row was affected.
            int result = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
              CommandType.StoredProcedure, Consts.Proc.JobLog_Notified,
              new MySqlParameter("@_id", MySqlDbType.UInt64, 20) { Value = ID });
            return result > 0;
        }

        /// <summary>
        /// Sends the server name and its check frequency; the bool is true only for a positive
        /// affected-row count, so a call that changes nothing returns false.
        /// </summary>
        public static bool JobServer_Register(string Server, int Frequency)
        {
            MySqlParameter[] param = {
                new MySqlParameter("@_server",MySqlDbType.VarChar,100){Value=Server},
                new MySqlParameter("@_frequency",MySqlDbType.Int32,11){Value =Frequency}
                                     };

            return MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
                CommandType.StoredProcedure, Consts.Proc.JobServer_Register, param) > 0;
        }
        /// <summary>
        /// Writes the status, next run time and modified stamp of one definition. It returns the
        /// raw affected-row count, so the caller can tell 0 (no matching id) from a positive count.
        /// </summary>
        public static int JobDefinition_UpdateNextRun(int id, int status, DateTime nextRun, DateTime modified)
        {
            MySqlParameter[] param ={
               new MySqlParameter("@_id",MySqlDbType.Int32){ Value=id},
               new MySqlParameter("@_status",MySqlDbType.Int16) { Value=status},
               new MySqlParameter("@_nextRun",MySqlDbType.DateTime) { Value=nextRun},
                new MySqlParameter("@_modified",MySqlDbType.DateTime) { Value=modified}
                                    };
            return MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
                CommandType.StoredProcedure, Consts.Proc.JobDefinition_UpdateNextRun, param);
        }
        public static bool JobServer_Update(string Server, int Frequency, int Status)
        {
            MySqlParameter[] param = {
                new MySqlParameter("@_server",MySqlDbType.VarChar,200){Value=Server},
                new MySqlParameter("@_frequency",MySqlDbType.Int32,11){Value =Frequency},
                 new MySqlParameter("@_s",MySqlDbType.Int32,2){Value =Status}
                                     };

            return MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
                CommandType.StoredProcedure, Consts.Proc.JobServer_Update, param) > 0;
        }

        /// <summary>
        /// Uses the read connection; every row of the first result set becomes a JobServerModel,
        /// and an empty set gives an empty list.
        /// </summary>
        public static List<JobServerModel> Select_GetAvailableServers()
        {
            List<JobServerModel> List = new List<JobServerModel>();
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()),
                CommandType.StoredProcedure, Consts.P_Select_GetAvailableServers);
            foreach (DataRow dr in ds.Tables[0].Rows)
                List.Add(GetJobServerModel(dr));
            return List;
        }
        /// <summary>
        /// 作业服务器置为inactive状态
        /// </summary>
        /// <returns>1：设置不活动成功；0：设置不活动失败</returns>
        public static int JobServer_AutoInactive()
        {
            // The value is the affected-row count from ExecuteNonQuery, passed on unchanged; the
            // method itself does not limit it to 0 or 1.
            return MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()),
                CommandType.StoredProcedure, Consts.Proc.JobServer_AutoInactive);
        }

        /// <summary>
        /// Uses the read connection and sends no arguments, so the selection of which definitions
        /// come back is made entirely by the procedure. Each row passes through
        /// GetJobDefinitionModel.
        /// </summary>
        public static List<JobDefinitionModel> JobDefinition_SelectForSchedule()
        {
            List<JobDefinitionModel> List = new List<JobDefinitionModel>();
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()),
                CommandType.StoredProcedure, Consts.Proc.JobDefinition_SelectForSchedule);
            foreach (DataRow dr in ds.Tables[0].Rows)
                List.Add(GetJobDefinitionModel(dr));
            return List;
        }


        /// <summary>
        /// 获取未执行的作业信息
        /// </summary>
        /// <returns>JobDefinitionModel 列表</returns>
        public static List<JobDefinitionModel> Select_JobNotProcessed()
        {
            // Uses the same mapping as JobDefinition_SelectForSchedule but against the
            // not-processed procedure; an empty result set yields an empty list.
            List<JobDefinitionModel> List = new List<JobDefinitionModel>();
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()),
                CommandType.StoredProcedure, Consts.Proc.JobDefinition_SelectNotProcessed);
            foreach (DataRow dr in ds.Tables[0].Rows)
                List.Add(GetJobDefinitionModel(dr));
            return List;
        }
        #endregion

        #region 获得作业服务器表的分页显示
        /// <summary>
        /// 获得作业服务器表的分页显示
        /// </summary>
        /// <returns></returns>
        public static List<JobServerModel> Select_AllJobServer_Page(JobServerModel model, int pageSize, int pageCurrent, out int _PageCount)
        {
            // _PageCount starts at 0, so the out value is defined even when no second result set
            // arrives.
            _PageCount = 0;
            // Only the Status and Server of the passed model are read, and they go to the
            // procedure as filter values together with the page number and size.
            MySqlParameter[] MySqlParams = {
                                               new MySqlParameter("@_status", MySqlDbType.Int32,2){Value =model.Status},
                                               new MySqlParameter("@_jobserver", MySqlDbType.VarChar,200){Value=model.Server},
                                               new MySqlParameter("@_pageCurrent",MySqlDbType.Int32,11){Value=pageCurrent},
                                               new MySqlParameter("@_pageSize",MySqlDbType.Int32,11){Value=pageSize}
                                           };
            List<JobServerModel> List = new List<JobServerModel>();
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()), CommandType.StoredProcedure, Consts.P_Select_AllJobServer_Page, MySqlParams);
            // The first result set holds the page of rows; the null and count checks let a missing
            // or empty result give an empty list.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    List.Add(GetJobServerModel(dr));
                }
            }
            if (ds != null && ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                // The second result set's first cell holds the page count. It goes through
                // ToString and int.TryParse, so a cell of 7 gives 7, while an unparsable value
                // leaves _PageCount at 0.
                int.TryParse(ds.Tables[1].Rows[0][0].ToString(), out _PageCount);
            }
            return List;
        }
        #endregion

        #region 
        public static List<JobModel> Select_JobLog_Page(JobModel model, int pageSize, int pageCurrent, out int _PageCount)
        {
            _PageCount = 0;
            // Every filter field of the model is sent, including Notified as a bit and Start and
            // End as datetimes; how defaults such as 0 or DateTime.MinValue are treated is decided
            // by the procedure.
            MySqlParameter[] MySqlParams = {
                                               new MySqlParameter("@_id",MySqlDbType.UInt64,20){Value= model.Id},
                                               new MySqlParameter("@_jobid",MySqlDbType.Int32,11){Value= model.JobID},
                                               new MySqlParameter("@_server",MySqlDbType.VarChar,100){Value=model.Server},
                                               new MySqlParameter("@_status", MySqlDbType.Int32,2){Value =model.Status},
                                               new MySqlParameter("@_notified",MySqlDbType.Bit){Value = model.Notified},
                                               new MySqlParameter("@_start",MySqlDbType.DateTime){Value =model.Start},
                                               new MySqlParameter("@_end",MySqlDbType.DateTime){Value =model.End},
                                               new MySqlParameter("@_pagecurrent",MySqlDbType.Int32,11){Value=pageCurrent},
                                               new MySqlParameter("@_pagesize",MySqlDbType.Int32,11){Value=pageSize}
                                           };
            List<JobModel> List = new List<JobModel>();
            // The result layout matches the job server page: job log rows in the first table, the
            // page count in the first cell of the second.
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()), CommandType.StoredProcedure, Consts.P_Select_JobLog_Page, MySqlParams);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    List.Add(GetJobModel(dr));
                }
            }
            if (ds != null && ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                // When the second table is absent, empty or unparsable, _PageCount stays at the 0
                // set on entry.
                int.TryParse(ds.Tables[1].Rows[0][0].ToString(), out _PageCount);
            }
            return List;
        }

        public static List<JobDefinitionModel> Select_JobDefinition_Page(JobDefinitionModel model, int pageSize, int pageCurrent, out int _PageCount)
        {
            _PageCount = 0;
            // Trigger is converted to its integer value with Convert.ToInt32 before binding, so
            // the procedure receives the enum's number.
            MySqlParameter[] MySqlParams = {
                                               new MySqlParameter("@_id",MySqlDbType.Int32){Value= model.Id},
                                               new MySqlParameter("@_name",MySqlDbType.VarChar,100){Value=model.Name},
                                               new MySqlParameter("@_server",MySqlDbType.VarChar,100){Value=model.Server},
                                               new MySqlParameter("@_status",MySqlDbType.Int32){Value =model.Status},
                                               new MySqlParameter("@_trigger",MySqlDbType.Int32){Value = Convert.ToInt32(model.Trigger)},
                                               new MySqlParameter("@_enabled",MySqlDbType.Bit){Value =model.Enabled},
                                               new MySqlParameter("@_pagecurrent",MySqlDbType.Int32){Value=pageCurrent},
                                               new MySqlParameter("@_pagesize",MySqlDbType.Int32){Value=pageSize
                                               }
                                           };
            List<JobDefinitionModel> List = new List<JobDefinitionModel>();
            // Rows of the first table become definitions through GetJobDefinitionModel, and the
            // second table supplies the page count in the same way as the two paged queries above.
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()), CommandType.StoredProcedure, Consts.P_Select_JobDefinition_Page, MySqlParams);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    List.Add(GetJobDefinitionModel(dr));
                }
            }
            if (ds != null && ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
            {
                int.TryParse(ds.Tables[1].Rows[0][0].ToString(), out _PageCount);
            }
            return List;
        }

        #endregion

        #region
        /// <summary>
        /// Creates a job log entry from only the JobID and Server of the model; every other field
        /// of the model is ignored.
        /// </summary>
        public static bool Insert_JobLog(JobModel model)
        {
            int result = -1;
            MySqlParameter[] param ={
                    new MySqlParameter("@_JobID",MySqlDbType.Int32,11){Value=model.JobID},
                    new MySqlParameter("@_Server",MySqlDbType.VarChar,100){Value=model.Server}
                                   };
            // Convert.ToInt32 maps a null scalar to 0, so both an explicit 0 and an empty result
            // count as success; the initial -1 is overwritten before it is read.
            result = Convert.ToInt32(MeltalixMySqlHelper.ExecuteScalar(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_Insert_JobLog, param));
            return result == 0;
        }

        /// <summary>
        /// Sends every definition field except Created and Modified, including CreatedBy and Param,
        /// and reports success when at least one row was affected.
        /// </summary>
        public static bool InsertJobDefinition(JobDefinitionModel model)
        {
            int result = 0;
            MySqlParameter[] param ={
                                      new MySqlParameter("@_id",MySqlDbType.Int32,11){Value=model.Id},
                                        new MySqlParameter("@_Name",MySqlDbType.VarChar,100){Value=model.Name},
                                        new MySqlParameter("@_JobClass",MySqlDbType.VarChar,500){Value=model.JobClass},
                                        new MySqlParameter("@_Server",MySqlDbType.VarChar,100){Value=model.Server},
                                        new MySqlParameter("@_Trigger",MySqlDbType.Int32,11){Value=model.Trigger},
                                        new MySqlParameter("@_TriggerDetail", MySqlDbType.DateTime){Value	= model.TriggerDetail},
                                        new MySqlParameter("@_RunningInService",MySqlDbType.Bit){Value=model.RunningInService},
                                        new MySqlParameter("@_Status",MySqlDbType.Int32,2){Value=model.Status},
                                        new MySqlParameter("@_RetryTimes",MySqlDbType.Int32,5){Value=model.RetryTimes},
                                        new MySqlParameter("@_NextRun",MySqlDbType.DateTime){Value=model.NextRun},
                                        new MySqlParameter("@_DelayCheck",MySqlDbType.Int32,11){Value=model.DelayCheck},
                                        new MySqlParameter("@_Overdue",MySqlDbType.Int32,11){Value=model.Overdue},
                                        new MySqlParameter("@_Enabled",MySqlDbType.Bit){Value=model.Enabled},
                                        new MySqlParameter("@_CreatedBy",MySqlDbType.VarChar,100){Value=model.CreatedBy},
                                        new MySqlParameter("@_ModifiedBy",MySqlDbType.VarChar,100){Value=model.ModifiedBy},
                                        new MySqlParameter("@_param",MySqlDbType.VarChar,5000){Value=model.Param}

                                   };
            result = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_insert_Jobdefinition, param);
            return result > 0;
        }

        /// <summary>
        /// Sends the same fields as InsertJobDefinition except CreatedBy and Param, so neither of
        /// those two model values reaches the procedure; the result is true when at least one row
        /// changed.
        /// </summary>
        public static bool UpdateJobDefinition(JobDefinitionModel model)
        {
            int result = 0;
            MySqlParameter[] param ={
                                      new MySqlParameter("@_id",MySqlDbType.Int32,11){Value=model.Id},
                                        new MySqlParameter("@_Name",MySqlDbType.VarChar,100){Value=model.Name},
                                        new MySqlParameter("@_JobClass",MySqlDbType.VarChar,500){Value=model.JobClass},
                                        new MySqlParameter("@_Server",MySqlDbType.VarChar,100){Value=model.Server},
                                        new MySqlParameter("@_Trigger",MySqlDbType.Int32,11){Value=model.Trigger},
                                        new MySqlParameter("@_TriggerDetail", MySqlDbType.DateTime){Value	= model.TriggerDetail},
                                        new MySqlParameter("@_RunningInService",MySqlDbType.Bit){Value=model.RunningInService},
                                        new MySqlParameter("@_Status",MySqlDbType.Int32,2){Value=model.Status},
                                        new MySqlParameter("@_RetryTimes",MySqlDbType.Int32,5){Value=model.RetryTimes},
                                        new MySqlParameter("@_NextRun",MySqlDbType.DateTime){Value=model.NextRun},
                                        new MySqlParameter("@_DelayCheck",MySqlDbType.Int32,11){Value=model.DelayCheck},
                                        new MySqlParameter("@_Overdue",MySqlDbType.Int32,11){Value=model.Overdue},
                                        new MySqlParameter("@_Enabled",MySqlDbType.Bit){Value=model.Enabled},
                                        new MySqlParameter("@_ModifiedBy",MySqlDbType.VarChar,100){Value=model.ModifiedBy}
                                   };
            result = MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()), CommandType.StoredProcedure, Consts.P_update_Jobdefinition, param);
            return result > 0;
        }



        /// <summary>
        /// Fetches a definition by id from the read connection. When the first result set has rows,
        /// only the first one is mapped; no table or no row gives null.
        /// </summary>
        public static JobDefinitionModel SelectJobDefinitionByPrimaryKey(int id)
        {
            MySqlParameter[] param ={
                                        new MySqlParameter("@_ID",MySqlDbType.Int32){Value=id}
                                    };
            DataSet ds = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()), CommandType.StoredProcedure, Consts.p_select_JobDefinition_ByPrimaryKey, param);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return GetJobDefinitionModel(ds.Tables[0].Rows[0]);
            }
            return null;
        }

        #endregion
    }
}

/*
 * Turns socket requests from worker servers and management callers into JobCenterManager calls and
 * wraps each result in a SocketResponse. A worker registers, polls RequestJob for work, claims it
 * with StartJob, reports through UpdateProgress and CompleteJob, and deactivates itself with
 * UnregisterJobServer. The handlers keep no state of their own; everything lives behind
 * JobCenterManager. Work-flow refusals use distinct codes: 100 for no job, 101 for already started
 * and 102 for not running. The paging, insert, update and lookup handlers always build a success
 * reply and put the manager's result in its data.
 */
using System;
using Meltalix.Core.Job;
using Meltalix.Core.SocketModel;
using Meltalix.JobCenter.Dal;

namespace Meltalix.JobCenter
{
    /// <summary>
    /// Handlers for worker server requests arriving over the socket link; each parses the payload
    /// and replies with a SocketResponse.
    /// </summary>
    public class SocketService : SocketClientBase
    {
        static LogHelper log = LogHelper.GetLogger(typeof(SocketService));
        /// <summary>
        /// Success depends only on the boolean from JobServer_Register, which gets the server name
        /// and check frequency from the parsed JobServerModel.
        /// </summary>
        public static SocketResponse RegisterJobServer(SocketRequest request)
        {
            var server = request.ParseData<JobServerModel>();

            if (JobCenterManager.JobServer_Register(server.Server, server.CheckFrequency))
            {
                return SocketResponse.SuccessResponse();
            }

            return SocketResponse.ErrorResponse("Register job server failed.");
        }

        /// <summary>
        /// This goes through JobServer_Update rather than a removal call, so the reported check
        /// frequency is passed along with the inactive flag.
        /// </summary>
        public static SocketResponse UnregisterJobServer(SocketRequest request)
        {
            var server = request.ParseData<JobServerModel>();

            // Sending 0 as the last argument marks the server as no longer active.
            if (JobCenterManager.JobServer_Update(server.Server, server.CheckFrequency, 0))
            {
                return SocketResponse.SuccessResponse();
            }

            return SocketResponse.ErrorResponse("Register job server failed.");
        }

        /// <summary>
        /// Nothing returned by UpdateJobProgress is examined, so the reply is success unless the
        /// call throws.
        /// </summary>
        public static SocketResponse UpdateProgress(SocketRequest request)
        {
            var job = request.ParseData<JobModel>();

            JobCenterManager.UpdateJobProgress(job.Id, job.Steps, job.Progress, job.Message);

            return SocketResponse.SuccessResponse();
        }

        /// <summary>
        ///  远程过程调用06(JSON): RequestJob 请求任务
        ///  描述　　: 请求取不同服务器上的任务，内部存储过程为乐观锁
        /// </summary>
        public static SocketResponse RequestJob(SocketRequest request)
        {
            var server = request.ParseData<JobServerModel>();
            // A null result is the only case treated as nothing to hand out for this server.
            var jobModel = JobCenterManager.RequestJob(server.Server);
            if(jobModel != null)
            {
                return SocketResponse.SuccessResponse(jobModel);
            }
            else
            {
                // Code 100 lets the worker tell an empty queue apart from the 101 and 102 refusals
                // further down.
                return SocketResponse.ExceptionResponse(100,"No Job");
            }
        }

        public static SocketResponse StartJob(SocketRequest request)
        {
            var job = request.ParseData<JobModel>();

            // False means another caller has already started this job; code 101 tells the worker
            // not to run it.
            bool result = JobCenterManager.StartJob(job.Id);
            if(result)
            {
                return SocketResponse.SuccessResponse();
            }
            else
            {
                // The message includes the job Id, so the worker's log shows which claim it lost.
                return SocketResponse.ExceptionResponse(101, string.Format("Job [{0}] Already Started", job.Id));
            }   
        }

        public static SocketResponse CompleteJob(SocketRequest request)
        {
            var job = request.ParseData<JobModel>();

			// False means the job was not running, for example already completed; code 102 tells
			// the worker its report was refused.
			bool result = JobCenterManager.CompleteJob(job.Id, job.Status, job.Steps, job.Message);
			if(result)
			{
				return SocketResponse.SuccessResponse();
			}
			else
			{
				return SocketResponse.ExceptionResponse(102, "Job Not In Running");
			}
        }

        /// <summary>
        /// Page handlers pass the filter, page size and index through and return the rows together
        /// with the total count for paging.
        /// </summary>
        public static SocketResponse SelectJobServerByPage(SocketRequest request)
        {
            // The reply is created as success before the query runs, so no error reply is built
            // here if the query throws.
            var response = SocketResponse.SuccessResponse();
            var data = request.ParseData<BasePage<JobServerModel>>();
            int totalCount;
            var servers = JobCenterManager.Select_AllJobServer_Page(data.Params, data.PageSize, data.PageIndex, out totalCount);
            // A new page object is returned instead of the request's, so only Data and TotalCount
            // are filled; Params, PageSize and PageIndex are not echoed back.
            var page = new BasePage<JobServerModel>();
            page.Data = servers;
            page.TotalCount = totalCount;
            response.SetData(page);            
            return response;
        }
        public static SocketResponse SelectJobLogByPage(SocketRequest request)
        {
            // Follows the same steps as the server page above, with JobModel rows from the job
            // log.
            var response = SocketResponse.SuccessResponse();
            var data = request.ParseData<BasePage<JobModel>>();
            int totalCount;
            var jobs = JobCenterManager.Select_JobLog_Page(data.Params, data.PageSize, data.PageIndex, out totalCount);
            var page = new BasePage<JobModel>();
            page.Data = jobs;
            page.TotalCount = totalCount;
            response.SetData(page);
            return response;
        }
        /// <summary>
        /// Follows the same pattern again for job definitions.
        /// </summary>
        public static SocketResponse SelectJobDefinitionByPage(SocketRequest request)
        {
            var response = SocketResponse.SuccessResponse();
            var data = request.ParseData<BasePage<JobDefinitionModel>>();
            int totalCount;
            var jobs = JobCenterManager.Select_JobDefinition_Page(data.Params, data.PageSize, data.PageIndex, out totalCount);
            var page = new BasePage<JobDefinitionModel>();
            page.Data = jobs;
            page.TotalCount = totalCount;
            response.SetData(page);
            return response;
        }
        public static SocketResponse Insert_JobLog(SocketRequest request)
        {
            var response = SocketResponse.SuccessResponse();
            var data = request.ParseData<JobModel>();
           
            // The reply's data tells whether the log row was stored.
            var result = JobCenterManager.Insert_JobLog(data);
            response.SetData(result);
            return response;
        }


        /// <summary>
        /// As with Insert_JobLog, the reply status is always success, so a caller must read the
        /// data to learn whether the insert worked.
        /// </summary>
        public static SocketResponse InsertJobDefinition(SocketRequest request)
        {
            var response = SocketResponse.SuccessResponse();
            var data = request.ParseData<JobDefinitionModel>();

            var result = JobCenterManager.InsertJobDefinition(data); 
            response.SetData(result);
            return response;
        }

        /// <summary>
        /// The reply is again success, and the data carries the manager's result; the status alone
        /// does not show whether the update succeeded.
        /// </summary>
        public static SocketResponse UpdateJobDefinition(SocketRequest request)
        {
            var response = SocketResponse.SuccessResponse();
            var data = request.ParseData<JobDefinitionModel>();
             

            var result = JobCenterManager.UpdateJobDefinition(data); 
            response.SetData(result);
            return response;
        }

        public static SocketResponse SelectJobDefinitionByPrimaryKey(SocketRequest request)
        {
            var response = SocketResponse.SuccessResponse();
            // Only the Id of the parsed model is used; any other fields sent in the request are
            // ignored.
            var data = request.ParseData<JobDefinitionModel>();

            var jobDefinition = JobCenterManager.SelectJobDefinitionByPrimaryKey(data.Id);
            // Whatever the manager returns for that Id is placed in the success reply unchanged.
            response.SetData(jobDefinition);
            return response;
        }
    }
}

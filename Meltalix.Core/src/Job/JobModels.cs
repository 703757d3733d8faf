/*
 * Plain data shapes for the job system: one run of a job, a job definition with its trigger and
 * retry settings, a job server's state, a generic page request and answer, and a time window. They
 * hold no logic apart from ToString on the two job types, which turns the whole object into JSON
 * through SerializationService.
 */
using System;
using System.Collections.Generic;

namespace Meltalix.Core.Job
{
    /// <summary>
    /// One run of a job definition (a job log row).
    /// </summary>
    public class JobModel
    {
        public ulong Id { get; set; }
        public int JobID { get; set; }
        public string JobName { get; set; }
        public string JobClass { get; set; }
        public string Server { get; set; }
        public int Status { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public int Steps { get; set; }
        public int Progress { get; set; }
        public int RetrySeq { get; set; }
        public ulong RetryRef { get; set; }
        public int RetryTimes { get; set; }
        public bool Notified { get; set; }
        public string Message { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public string Param { get; set; }

        /// <summary>
        /// Newtonsoft writes every public property, so a logged run shows all its fields; an unset
        /// Start or End appears as DateTime.MinValue because these DateTime properties are not
        /// nullable.
        /// </summary>
        public override string ToString()
        {
            return SerializationService.SerializationToJson(this);
        }
    }

    public class JobDefinitionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string JobClass { get; set; }
        public string Server { get; set; }
        /// <summary>
        /// With no enum converter shown, Newtonsoft writes this as its number, for example 1 for
        /// Hourly.
        /// </summary>
        public JobTriggerEnum Trigger { get; set; }
        public DateTime TriggerDetail { get; set; }
        public bool RunningInService { get; set; }
        public int Status { get; set; }
        public int RetryTimes { get; set; }
        public DateTime NextRun { get; set; }
        public int DelayCheck { get; set; }
        public int Overdue { get; set; }
        public bool Enabled { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Modified { get; set; }
        public string ModifiedBy { get; set; }
        public string Param { get; set; }

        /// <summary>
        /// Same JSON form as JobModel.ToString, which makes a definition readable in logs.
        /// </summary>
        public override string ToString()
        {
            return SerializationService.SerializationToJson(this);
        }
    }

    public class JobServerModel
    {
        public string Server { get; set; }
        public int CheckFrequency { get; set; }
        public int RunningJobs { get; set; }
        public int Status { get; set; }
    }

    /// <summary>
    /// A page request (Params as the filter, PageSize, PageIndex) and its answer (Data, TotalCount).
    /// </summary>
    public class BasePage<T>
    {
        /// <summary>
        /// One T type serves both as the filter and as the row type, so a filter is shaped like a
        /// row.
        /// </summary>
        public T Params { get; set; }
        public int PageSize { get; set; }
        public int PageIndex { get; set; }
        /// <summary>
        /// Stays null until a query fills it, so callers must check it before enumerating.
        /// </summary>
        public List<T> Data { get; set; }
        public int TotalCount { get; set; }
    }

    /// <summary>
    /// The system maintenance window.
    /// </summary>
    public class MaintenanceModel
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}

using System;
namespace Meltalix.HealthChecker.Model
{
	/// <summary>
	/// 数据实体类
	/// </summary>
	[Serializable]
	public class HealthCheckLogModel
	{
		/// <summary>
		/// id
		/// </summary>
		public ulong Id {get;set;}
		
		/// <summary>
		/// HealthCheckId
		/// </summary>
		public int HealthCheckId {get;set;}
		
		/// <summary>
		/// Name
		/// </summary>
		public string Name {get;set;}
		
		/// <summary>
		/// Status
		/// </summary>
		public LogStatusEnum Status {get;set;}
		
		/// <summary>
		/// Notified
		/// </summary>
		public int Notified {get;set;}
		
		/// <summary>
		/// Source
		/// </summary>
		public string Source {get;set;}
		
		/// <summary>
		/// Message
		/// </summary>
		public string Message {get;set;}
		
		/// <summary>
		/// CreatedBy
		/// </summary>
		public string CreatedBy {get;set;}
		
		/// <summary>
		/// Created
		/// </summary>
		public DateTime Created {get;set;}
		
		/// <summary>
		/// ModifiedBy
		/// </summary>
		public string ModifiedBy {get;set;}
		
		/// <summary>
		/// Modified
		/// </summary>
		public DateTime Modified {get;set;}
		
		public override string ToString()
		{
			return SerializationService.SerializationToJson(this);
		}
	}
}

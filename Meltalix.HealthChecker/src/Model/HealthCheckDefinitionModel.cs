using System;
namespace Meltalix.HealthChecker.Model
{
	/// <summary>
	/// 数据实体类
	/// </summary>
	[Serializable]
	public class HealthCheckDefinitionModel
	{
		/// <summary>
		/// id
		/// </summary>
		public int Id {get;set;}
		
		/// <summary>
		/// 名称
		/// </summary>
		public string Name {get;set;}
		
		/// <summary>
		/// ServerAddress
		/// </summary>
		public string ServerAddress {get;set;}
		
		/// <summary>
		/// ServerPort
		/// </summary>
		public int ServerPort {get;set;}
		
		/// <summary>
		/// ServiceType
		/// </summary>
		public ServiceTypeEnum ServiceType {get;set;}
		
		/// <summary>
		/// MQUrl
		/// </summary>
		public string MQUrl {get;set;}
		
		/// <summary>
		/// MQName
		/// </summary>
		public string MQName {get;set;}
		
		/// <summary>
		/// 监控频率（毫秒）
		/// </summary>
		public int Frequency {get;set;}
		
		/// <summary>
		/// MQ检测时长（秒）
		/// </summary>
		public int MQDelayCheck {get;set;}
		
		/// <summary>
		/// 告警抑制时间（秒）
		/// </summary>
		public int NotifyFreezeSend {get;set;}
		
		/// <summary>
		/// Enabled
		/// </summary>
		public bool Enabled {get;set;}
		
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

/*
 * Holds one metadata item inside a category, placed in a parent-child structure by ParentId, Level
 * and Order; the service's lookups filter on these fields, on Code and on Status.
 */
using System;

namespace Meltalix.YeeOffice.Metadata.Entity
{
	public class MetadataModel
	{
		public long ID { get; set; }

		public long TenantID { get; set; }

		public long CategoryID { get; set; }

		public int Level { get; set; }

		public long ParentId { get; set; }

		public string Code { get; set; }

		public string Name { get; set; }

		public int Order { get; set; }

		public int Status { get; set; }

		public string Mapping { get; set; }

		public string Localization { get; set; }

		public string Ext { get; set; }

		public string Description { get; set; }

		public long CreatedBy { get; set; }

		public DateTime Created { get; set; }

		public long ModifiedBy { get; set; }

		public DateTime Modified { get; set; }
	}
}

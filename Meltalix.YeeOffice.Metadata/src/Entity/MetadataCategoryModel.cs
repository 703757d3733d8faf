/*
 * Carries one metadata category row; DBDataToModel fills every property from a result row, and
 * MetadataCategoryAdd sends every property except Created and Modified.
 */
using System;


namespace Meltalix.YeeOffice.Metadata.Entity
{

	public class MetadataCategoryModel
	{
		public long TenantID { get; set; }

		public long CategoryID { get; set; }

		public string Code { get; set; }

		public string Name { get; set; }

		public string Localization { get; set; }

		public string Ext { get; set; }

		public int Status { get; set; }

		public string Description { get; set; }

		public long CreatedBy { get; set; }

		public DateTime Created { get; set; }

		public long ModifiedBy { get; set; }

		public DateTime Modified { get; set; }

	}

}

/*
 * Enumerates status values for queries, with Description attributes giving display text; All (-1)
 * asks for every status, so only Disabled (0) and Enabled (1) describe an item itself.
 */
using System.ComponentModel;

namespace Meltalix.YeeOffice.Metadata
{
    public class MetadataEnum
    {
        public enum Status
        {
            /// <summary>
            /// 查询所有状态
            /// </summary>
            [Description("查询所有状态")]
            All = -1,
            /// <summary>
            /// 禁用
            /// </summary>
            [Description("禁用")]
            Disabled = 0,

            /// <summary>
            /// 启用
            /// </summary>
            [Description("启用")]
            Enabled = 1
        }
    }
}

namespace Meltalix.YeeOffice.Metadata.CacheConstants
{
   public class MetadataCategoryKey
    {
        /// <summary>
        /// 获取元数据分类 根据租户id  新增修改删除租户信息的时候 清除此数据
        /// </summary>
        public const string MetaDataCategoryByIDKey = "metadatacategory_{0}";
    }
}

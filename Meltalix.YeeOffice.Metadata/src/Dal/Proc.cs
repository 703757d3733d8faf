/*
 * Maps each data-access operation to the name of the MySQL stored procedure it calls, grouped by
 * entity in nested classes. The DAL passes these names with CommandType.StoredProcedure, so each
 * value must match a procedure in the database exactly, character for character.
 */
namespace Meltalix.YeeOffice.Metadata.Dal
{
    public class Proc
    {
        /// <summary>
        /// Procedure names for single metadata items: insert, lookup by category, status changes,
        /// parent change, move and edit.
        /// </summary>
        public class Metadata
        {
            public const string MetaData_Insert ="Flowcraft_MetaData_Insert";
            public const string MetaData_GetByCategoryId= "Flowcraft_MetaData_GetByCategoryId";                
            public const string MetaData_EditStatusByID ="Flowcraft_MetaData_EditStatusByID";            
            public const string MetaData_EditStatusByCategoryId ="Flowcraft_MetaData_EditStatusByCategoryID";
            public const string MetaData_EditParentID = "Flowcraft_MetaData_EditParentID";
            public const string MetaData_MoveByID ="Flowcraft_MetaData_MoveByID";
            public const string MetaData_EditByID ="Flowcraft_MetaData_EditByID";
        }       
        /// <summary>
        /// Used by MetadataCategoryDal, one constant for each of its four database methods.
        /// </summary>
        public class MetadataCategory
        {
            public const string MetaDataCategory_Insert= "Flowcraft_MetaDataCategory_Insert";
            public const string MetaDataCategory_GetByID = "Flowcraft_MetaDataCategory_GetByID";
            public const string MetaDataCategory_EditStatus = "Flowcraft_MetaDataCategory_EditStatus";
            /// <summary>
            /// Unlike the other entries, the procedure name says Date; changing the value would
            /// call a different procedure.
            /// </summary>
            public const string MetaDataCategory_EditByID = "Flowcraft_MetaDateCategory_EditByID";
        }      
    }
}

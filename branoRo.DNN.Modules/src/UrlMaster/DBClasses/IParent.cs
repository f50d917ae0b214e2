namespace branoRo.DNN.Modules.UrlMaster.DBClasses
{
    using System.Collections;
    using System.Data;

    /// <summary>
    /// This interface is used before XML serialization so that the children of this object as well as
    /// parent-child relationships can be removed. The normal serialization has difficulty with cyclical
    /// references (we can't implement ISerializable because this would stop the use of the XmlSerializer)
    /// </summary>
    public interface IParent
    {
        /// <summary>
        /// level lets the caller reach an ancestor further up the chain; its meaning is decided by
        /// each implementation.
        /// </summary>
        IParent Parent(int level);
        void SetParent(IParent parent);
        /// <summary>
        /// Gives access to the underlying object so a graph can be walked through IParent without
        /// knowing each concrete type.
        /// </summary>
        object ObjectValue { get; }
    }

    /// <summary>
    /// This implemented for SQL Server-specific Saving - thus saving the SQL Server 
    /// namespace being referenced by the base database classes.
    /// </summary>
    public interface ISQLDBSaving<T>
    {
        /// <summary>
        /// This method returns the Saving Stored Procedure name for the object that
        /// this interface it implemented for.
        /// </summary>
        /// <param name="saveObject"></param>
        /// <returns></returns>
        string SaveSPName(T saveObject);

        /// <summary>
        /// Generate the SQLParameters used by the SaveSPName Stored Proecduire used
        /// to save the saveObject
        /// </summary>
        /// <param name="saveObject">The object being saved</param>
        /// <returns>Array of SqlParameters used by the Save method</returns>
        IDbDataParameter[] GetSaveSQLParameters(T saveObject);


        /// <summary>
        /// Get a Hashtable of Output parameter names and a reference to the properties they
        /// are linked too
        /// </summary>
        Hashtable GetOutputParameterPropertyNames(T saveObject);
    }


    /// <summary>
    /// This implemented for SQL Server-specific Saving - thus saving the SQL Server 
    /// namespace being referenced by the base database classes.
    /// </summary>
    public interface ISQLDBDeleting<T>
    {
        /// <summary>
        /// This method returns the delete Stored Procedure name for the object that
        /// this interface it implemented for.
        /// </summary>
        /// <param name="deleteObject">The object to be deleted</param>
        string DeleteSPName(T deleteObject);


        /// <summary>
        /// Generate the SQLParameters used by the DeleteSPName Stored Proecduire used
        /// to delete the deleteObject
        /// </summary>
        /// <param name="deleteObject">The object being deleted</param>
        /// <returns>Array of SqlParameters used by the Save method</returns>
        IDbDataParameter[] GetDeleteSQLParameters(T deleteObject);
    }

    /// <summary>
    /// This implemented for SQL Server-specific loading - thus saving the SQL Server 
    /// namespace being referenced by the base database classes.
    /// </summary>
    public interface ISQLDBLoading<T>
    {
        /// <summary>
        /// Load an object from the database Data Reader
        /// </summary>
        /// <param name="dbReader">The SSDataReader object to read the attributes from</param>
        /// <param name="fillObject">The object being filled</param>
        bool Fill(IDataReader dbReader, T fillObject);

        /// <summary>
        /// Load an object from the database Data Reader (with option to deeply load collections)
        /// </summary>
        /// <param name="dbReader">The SSDataReader object to read the attributes from</param>
        /// <param name="fillObject">The object being filled</param>
        bool Fill(IDataReader dbReader, T fillObject, bool deep);
    }
}

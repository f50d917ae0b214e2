using System;

namespace branoRo.DNN.Modules.UrlMaster.DBClasses
{
	/// <summary>
	/// Exception thrown when a property is requested that doesn't exist
	/// or is improperly configured
	/// </summary>
    public class PropertyNotFoundException : ApplicationException
	{
		/// <summary>
		/// This default constructor nests the property name that
		/// was ont found in the standard exception and allows us to 
		/// produce customized error log messages
		/// </summary>
		/// <param name="propertyName">the property name that was not found</param>
        public PropertyNotFoundException(string className, string propertyName)
            : base("Property (" + propertyName + ") was not found in class (" + className + ").") 
		{
		}

		/// <summary>
		/// This constructor permits nesting of another exception within
		/// this new one.  The nested exception is stored in the Inner property
		/// and then reference by the base ToString() method
		/// </summary>
		/// <param name="propertyName">the property name that was not found</param>
		/// <param name="inner">the exception to nest</param>
		public PropertyNotFoundException(string className, string propertyName, Exception inner) 
            : base("Property (" + propertyName + ") was not found in class (" + className + ").", inner)
		{
		}
	}


}

/*
 * Builds an exception that keeps the parent type, the child type and the calling procedure name in
 * fields, and assembles them into its Message only when that property is read.
 */
using System;

namespace branoRo.DNN.Modules.UrlMaster.DBClasses
{
	/// <summary>
	/// Exception thrown when the requested parent object of a child
	/// object was not found
	/// </summary>
    public class ParentNotFoundException : ApplicationException
	{
        protected string mParentClassName;
        protected string mChildClassName;
        protected string mCallingProcName;


        public ParentNotFoundException(string parentClassName, string childClassName, string callingProcedureName)
		{
            mParentClassName = parentClassName;
            mChildClassName = childClassName;
            mCallingProcName = callingProcedureName;
		}

        public override string Message
        {
            get
            {
                // The text is built on every read from the three stored fields. A null field shows
                // as empty text inside its parentheses.
                return "The requested parent of type (" + mParentClassName + "), parent of type (" + mChildClassName + "), was not found. Calling Procedure was (" + mCallingProcName + ").";
            }
        }
	}


}

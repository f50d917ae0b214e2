/*
 * Keyed, parent-aware collection of Site404LogInfo items; the parameterless constructor leaves it
 * without a parent.
 */
using System;


namespace branoRo.DNN.Modules.UrlMaster.Entities
{
	[Serializable]
	public class Site404LogInfoCol : branoRo.DNN.Modules.UrlMaster.DBClasses.DBCollection<Site404LogInfo>
	{
		public Site404LogInfoCol() : base(null) {}
		public Site404LogInfoCol(branoRo.DNN.Modules.UrlMaster.DBClasses.IParent parent) : base(parent) {}
	}
}

/*
 * Two marker attributes for classes; the context one also carries an optional master page alias
 * string.
 */
using System;

namespace LANDETRO.Common.Web.FEViews
{
    [AttributeUsage(AttributeTargets.Class)]
	public class MasterPageAttribute: Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ContextPageAttribute : Attribute
    {
        /// <summary>
        /// Starts empty rather than null, so the parameterless constructor reports an empty alias.
        /// </summary>
        private string _MasterPageAlias = string.Empty;

        public ContextPageAttribute()
        {
        }

        public ContextPageAttribute( string masterPageAlias)
        {
            _MasterPageAlias = masterPageAlias;
        }

        public string MasterPageAlias
        {
            get { return _MasterPageAlias; }
            set { _MasterPageAlias = value; }
        }
    }
}

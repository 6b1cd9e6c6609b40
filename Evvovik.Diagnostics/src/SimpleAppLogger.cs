/*
 * Gives callers a log writer bound to one object type and hands every entry to the shared
 * AppLogManager instance.
 */
using System;

namespace Evvovik.Diagnostics
{
    /// <summary>
    /// Represents a log writer for application objects.
    /// </summary>
    public sealed class SimpleAppLogger : IAppLog
	{
		#region PRIVATE DATA...
		/// <summary>
		/// Set once in the constructor and passed along with each entry.
		/// </summary>
		private Type m_ObjectType;
		#endregion
        
		#region INTERNAL CONSTRUCTORS/DESTRUCTORS...
		internal SimpleAppLogger( Type objectType )
		{
			m_ObjectType = objectType;
		}
		#endregion
        
		#region IAppLog IMPLEMENTATION...
		public void WriteEntry( object sender, AppLogEntryType entryType, string message )
		{
			AppLogManager.Instance.Write( m_ObjectType, sender, entryType, message );
		}
		#endregion
	}
}

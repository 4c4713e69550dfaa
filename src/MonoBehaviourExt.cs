/*
 * A MonoBehaviour base that caches its Transform lookup and offers leveled logging helpers. The
 * helpers' calls are removed at compile time unless the matching LOGGING_LEVEL_* symbol is
 * defined.
 */
using System.Diagnostics;
using UnityEngine;

public class MonoBehaviourExt : MonoBehaviour
{
	Transform _transform = null;
	
	protected Logging.ILogger log = null;
	
	new public Transform transform 
	{ 
		get
		{
			// Looked up once on first access and reused after that; the new keyword hides the base
			// transform property.
			return _transform != null ? _transform : _transform = base.GetComponent<Transform>();
		}
	}
	
	/// <summary>
	/// Must be called before any enabled log helper, since each one dereferences log and would
	/// throw while it is null.
	/// </summary>
	protected void LogTo(string loggerName)
	{
		log = Logging.GetLogger( loggerName );
	}
	
	/// <summary>
	/// With the symbol undefined, the call, including evaluation of its arguments, is dropped from
	/// callers.
	/// </summary>
	[Conditional( "LOGGING_LEVEL_DEBUG" )]
	protected void Debug_(string f, params object[] a) { log.Debug( this.gameObject, f, a ); }
	[Conditional( "LOGGING_LEVEL_INFO" )]
	protected void Info(string f, params object[] a) { log.Info( this.gameObject, f, a ); }
	[Conditional( "LOGGING_LEVEL_WARN" )]
	protected void Warn(string f, params object[] a) { log.Warn( this.gameObject, f, a ); }
	[Conditional( "LOGGING_LEVEL_ERROR" )]
	protected void Error(string f, params object[] a) { log.Error( this.gameObject, f, a ); }
	[Conditional( "LOGGING_LEVEL_CRITICAL" )]
	protected void Critical(string f, params object[] a) { log.Critical( this.gameObject, f, a ); }

	[Conditional( "LOGGING_LEVEL_DEBUG" )]
	protected void DebugCond( bool condition, string f, params object[] a ) { }
	
}

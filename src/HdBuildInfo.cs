/// <summary>
/// Fixed build metadata: date and time pairs under three time-zone prefixes, the building user and
/// host, version strings, project name and path, the preprocessor define list, the engine version
/// and a changelist. As static readonly fields, these strings are read at runtime rather than being
/// inlined into callers as constants would be.
/// </summary>
public static class HdBuildInfo
{
	public static readonly string kPstDate           = "11/05/2015";
	public static readonly string kPstTime           = "01:53";
	public static readonly string kIstDate           = "05/11/2015";
	public static readonly string kIstTime           = "15:23";
	public static readonly string kUkDate            = "05/11/2015";
	public static readonly string kUkTime            = "09:53";
	public static readonly string kUser              = "builduser";
	public static readonly string kHost              = "build-mac.example";
	public static readonly string kVersion           = "3.0.0";
	public static readonly string kShortVersion      = "3.0.0";
	public static readonly string kProjectName       = "Term_WW300";
	public static readonly string kProjectPath       = "/Users/builduser/Perforce/builduser_workspace/Projects/Terminator/Branches/iOS/Term_WW300/";
	public static readonly string kPreprocessorDefines = "HELIOS FLURRYADS ADCOLONY RBC_PLAYHAVEN USE_SERVER_TIME BUILD_DEBUG ASSERTION_ENABLED LOGGING_ENABLED";
	public static readonly string kUnityVersion      = "4.6.9f1";
	public static readonly string kChangelist        = "unknown";
}

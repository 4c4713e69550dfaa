using System;
using System.Xml.Serialization;

/// <summary>
/// One time window of an override, read from the start and end attributes of a timing element.
/// </summary>
public class Timing
{
	[XmlAttribute]
	public DateTime start;

	[XmlAttribute]
	public DateTime end;

	/// <summary>
	/// Null while the window has not begun at time; a window that is already over is still
	/// returned, and the caller drops it as not touching time.
	/// </summary>
	public TimeRange GetCloseRange(DateTime time)
	{
		if (time < start)
		{
			return null;
		}
		return new TimeRange(start, end);
	}
}

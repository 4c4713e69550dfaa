using System.IO;

/// <summary>
/// A text file that log lines are appended to.
/// </summary>
public class OutputFile
{
	private StreamWriter mWriter;

	public OutputFile(string path)
	{
		mWriter = new StreamWriter(path, true);
	}

	public void close()
	{
		if (mWriter != null)
		{
			mWriter.Close();
			mWriter = null;
		}
	}
}

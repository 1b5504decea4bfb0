using System;
using System.IO;

/// <summary>
/// Reads a string line by line, as the level files are read. Close may be called before the
/// using block ends.
/// </summary>
public class FastStringReader : IDisposable
{
    StringReader reader;

    public FastStringReader(string text)
    {
        reader = new StringReader(text ?? "");
    }

    /// <summary>
    /// The next line without its line break, or null at the end or once closed.
    /// </summary>
    public string ReadLine()
    {
        if (reader == null) return null;
        return reader.ReadLine();
    }

    public void Close()
    {
        Dispose();
    }

    public void Dispose()
    {
        if (reader != null)
        {
            reader.Dispose();
            reader = null;
        }
    }
}

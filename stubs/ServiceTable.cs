// Stand-in for what Windows keeps itself and Mono on Linux lacks: the table of this machine's
// services that the service control manager and WMI's Win32_Service read and change. It is not
// part of the program; on Windows the project uses the real System.ServiceProcess and
// System.Management instead.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.ServiceProcess
{
  /// <summary>
  /// The service table is a text file, one service a line: name, status, start mode in WMI's
  /// words and whether it accepts pause and continue, for example "MSSQLSERVER Running Auto yes".
  /// A fifth field "fails" marks a service that stops again as soon as it is started.
  /// Every read reads the file and every change is written at once, so other programs see it.
  /// </summary>
  internal static class ServiceTable
  {
    internal const int NAME = 0;
    internal const int STATUS = 1;
    internal const int STARTMODE = 2;
    internal const int PAUSABLE = 3;
    internal const int FAILS = 4;
    private static readonly object tablelock = new object();

    // SERVICES_FILE names the table, else services.txt beside this assembly.
    private static string FileName()
    {
      string name = System.Environment.GetEnvironmentVariable("SERVICES_FILE");
      if (string.IsNullOrEmpty(name))
      {
        name = Path.Combine(Path.GetDirectoryName(typeof(ServiceTable).Assembly.Location), "services.txt");
      }
      return name;
    }

    // Lines starting with # and lines with fewer than four fields are not services.
    private static string[] Fields(string line)
    {
      string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      if (fields.Length < 4 || fields[NAME].StartsWith("#"))
      { return null; }
      return fields;
    }

    internal static List<string[]> Read()
    {
      lock (tablelock)
      {
        List<string[]> rows = new List<string[]>();
        foreach (string line in File.ReadAllLines(FileName()))
        {
          string[] fields = Fields(line);
          if (fields != null)
          { rows.Add(fields); }
        }
        return rows;
      }
    }

    // Service names are compared without regard to case, as Windows does. Null when not found.
    internal static string[] Find(string servicename)
    {
      foreach (string[] row in Read())
      {
        if (string.Equals(row[NAME], servicename, StringComparison.OrdinalIgnoreCase))
        { return row; }
      }
      return null;
    }

    internal static void Set(string servicename, int field, string value)
    {
      lock (tablelock)
      {
        string[] lines = File.ReadAllLines(FileName());
        for (int i = 0; i < lines.Length; i++)
        {
          string[] fields = Fields(lines[i]);
          if (fields != null && string.Equals(fields[NAME], servicename, StringComparison.OrdinalIgnoreCase))
          {
            fields[field] = value;
            lines[i] = string.Join(" ", fields);
          }
        }
        File.WriteAllLines(FileName(), lines);
      }
    }
  }
}

// Stand-in for WMI's Win32_Service, which Mono on Linux lacks: it reads and changes the start
// mode of the services in the table of ServiceTable.cs. It is not part of the program; on Windows
// the project uses the real System.Management instead.
using System;
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace System.Management
{
  public class ManagementException : System.SystemException
  {
    public ManagementException(string message) : base(message)
    {
    }
  }

  public class ManagementPath
  {
    internal string path;

    public ManagementPath(string path)
    {
      this.path = path;
    }
  }

  public class ManagementObject : IDisposable
  {
    private string servicename;

    // Only the path form the program uses is known: Win32_Service.Name='<service>'.
    public ManagementObject(ManagementPath path)
    {
      Match m = Regex.Match(path.path, "^Win32_Service\\.Name='(.*)'$");
      if (m.Success)
      { this.servicename = m.Groups[1].Value; }
    }

    public object this[string propertyName]
    {
      get
      {
        if (propertyName != "StartMode")
        { throw new ManagementException("Not found"); }
        return this.Row()[ServiceTable.STARTMODE];
      }
    }

    // ChangeStartMode returns 0 when done and 21 (invalid parameter) for a mode it does not take.
    public object InvokeMethod(string methodName, object[] args)
    {
      this.Row();
      if (methodName != "ChangeStartMode")
      { throw new ManagementException("Method not found"); }
      string mode = (string)args[0];
      if (mode == "Automatic")
      { mode = "Auto"; }
      else if (mode != "Manual")
      { return (uint)21; }
      ServiceTable.Set(this.servicename, ServiceTable.STARTMODE, mode);
      return (uint)0;
    }

    public void Dispose()
    {
    }

    private string[] Row()
    {
      string[] row = (this.servicename == null) ? null : ServiceTable.Find(this.servicename);
      if (row == null)
      { throw new ManagementException("Not found"); }
      return row;
    }
  }
}

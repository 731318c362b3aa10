// Stand-in for the Windows service control manager, which Mono on Linux lacks: it acts on the
// services of the table in ServiceTable.cs. It is not part of the program; on Windows the project
// uses the real System.ServiceProcess instead. Changes take effect at once, with no pending states.
using System;
using System.ComponentModel;
using System.Threading;

namespace System.ServiceProcess
{
  public enum ServiceControllerStatus
  {
    Stopped = 1,
    StartPending = 2,
    StopPending = 3,
    Running = 4,
    ContinuePending = 5,
    PausePending = 6,
    Paused = 7
  }

  public class TimeoutException : SystemException
  {
    public TimeoutException(string message) : base(message)
    {
    }
  }

  public class ServiceController
  {
    private string servicename;

    public ServiceController()
    {
    }

    public string ServiceName
    {
      get { return this.servicename; }
      set { this.servicename = value; }
    }

    public ServiceControllerStatus Status
    {
      get { return StatusOf(this.Row()); }
    }

    public bool CanPauseAndContinue
    {
      get { return this.Row()[ServiceTable.PAUSABLE] == "yes"; }
    }

    public void Start()
    {
      string[] row = this.Row();
      if (row[ServiceTable.STARTMODE] == "Disabled")
      {
        throw new InvalidOperationException("Cannot start service " + this.servicename + ".",
          new Win32Exception(1058, "The service is disabled: its start mode does not allow it to be started."));
      }
      // A service that fails in its start is accepted, but stops again at once.
      bool fails = row.Length > ServiceTable.FAILS && row[ServiceTable.FAILS] == "fails";
      this.Change("start", false, fails ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);
    }

    public void Stop()
    {
      this.Change("stop", false, ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
    }

    public void Pause()
    {
      this.Change("pause", true, ServiceControllerStatus.Paused, ServiceControllerStatus.Running);
    }

    public void Continue()
    {
      this.Change("continue", true, ServiceControllerStatus.Running, ServiceControllerStatus.Paused);
    }

    public void WaitForStatus(ServiceControllerStatus desiredStatus)
    {
      this.WaitForStatus(desiredStatus, TimeSpan.MaxValue);
    }

    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
      DateTime begun = DateTime.Now;
      while (this.Status != desiredStatus)
      {
        if (DateTime.Now - begun >= timeout)
        {
          throw new TimeoutException("Service " + this.servicename + " did not reach the " + desiredStatus + " state in time.");
        }
        Thread.Sleep(250);
      }
    }

    public void Refresh()
    {
      // Nothing is kept between reads: every member reads the table afresh.
    }

    public static ServiceController[] GetServices()
    {
      System.Collections.Generic.List<ServiceController> services = new System.Collections.Generic.List<ServiceController>();
      foreach (string[] row in ServiceTable.Read())
      {
        ServiceController sc = new ServiceController();
        sc.ServiceName = row[ServiceTable.NAME];
        services.Add(sc);
      }
      return services.ToArray();
    }

    private string[] Row()
    {
      string[] row = ServiceTable.Find(this.servicename);
      if (row == null)
      {
        throw new InvalidOperationException("Service " + this.servicename + " was not found on this computer.");
      }
      return row;
    }

    private static ServiceControllerStatus StatusOf(string[] row)
    {
      return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), row[ServiceTable.STATUS]);
    }

    // Moves the service to the new state from one of the states that allow it; pause and continue
    // also need a service that accepts them.
    private void Change(string action, bool pausing, ServiceControllerStatus to, params ServiceControllerStatus[] from)
    {
      string[] row = this.Row();
      ServiceControllerStatus status = StatusOf(row);
      if (Array.IndexOf(from, status) < 0 || (pausing && row[ServiceTable.PAUSABLE] != "yes"))
      {
        throw new InvalidOperationException("Cannot " + action + " service " + this.servicename + " while it is " + status + ".");
      }
      ServiceTable.Set(this.servicename, ServiceTable.STATUS, to.ToString());
    }
  }
}

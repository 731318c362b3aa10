using System;
using System.Data;
using System.ServiceProcess;

namespace SQL2005_Service_Manager
{
  /// <summary>
  /// Finds the SQL Server 2005 instances and services of the local machine. The services are read
  /// afresh on every call, so a refresh sees services added or removed since.
  /// </summary>
  public class SQLServiceList
  {
    /// <summary>
    /// These services serve every instance and are listed under each of them.
    /// </summary>
    private static readonly string[] sharedservices = { "MSDTC", "MSDTSSERVER", "SQLBROWSER" };

    /// <summary>
    /// The instance names joined by ",", or null when the machine has no instance.
    /// </summary>
    public string InstanceList()
    {
      DataTable instances = this.Instances();
      if (instances.Rows.Count == 0)
      { return null; }
      string[] names = new string[instances.Rows.Count];
      for (int i = 0; i < names.Length; i++)
      {
        names[i] = instances.Rows[i]["InstanceName"].ToString();
      }
      return string.Join(",", names);
    }

    public DataTable Instances()
    {
      DataTable instances = new DataTable("Instances");
      // The key finds an instance already listed, without regard to case.
      instances.PrimaryKey = new DataColumn[] { instances.Columns.Add("InstanceName", typeof(string)) };
      foreach (ServiceController sc in ServiceController.GetServices())
      {
        string instance = this.InstanceOf(sc.ServiceName);
        if (instance != null && instances.Rows.Find(instance) == null)
        { instances.Rows.Add(instance); }
      }
      return instances;
    }

    /// <summary>
    /// The services of one instance, the shared ones included. The columns are InstanceName,
    /// ServiceName (as SC and WMI know it) and DisplayName (as the form shows it), in this order.
    /// </summary>
    public DataTable Services(string instance)
    {
      DataTable services = new DataTable("Services");
      services.Columns.Add("InstanceName", typeof(string));
      services.Columns.Add("ServiceName", typeof(string));
      services.Columns.Add("DisplayName", typeof(string));
      foreach (ServiceController sc in ServiceController.GetServices())
      {
        string display = this.ServiceToDisplay(sc.ServiceName);
        string owner = this.InstanceOf(sc.ServiceName);
        if (display != null && (owner == null || string.Equals(owner, instance, StringComparison.OrdinalIgnoreCase)))
        { services.Rows.Add(instance, sc.ServiceName, display); }
      }
      return services;
    }

    /// <summary>
    /// The display name of a SQL Server service name, or null for any other service. A named
    /// instance's service is PREFIX$INSTANCE; the default instance's has no "$".
    /// </summary>
    public string ServiceToDisplay(string servicename)
    {
      int i = servicename.IndexOf('$');
      string key = (i < 0) ? servicename.ToUpperInvariant() : servicename.Substring(0, i + 1).ToUpperInvariant();
      switch (key)
      {
        case "MSSQLSERVER":
        case "MSSQL$":
          return "SQL Server";
        case "SQLSERVERAGENT":
        case "SQLAGENT$":
          return "SQL Server Agent";
        case "MSSQLSERVEROLAPSERVICE":
        case "MSOLAP$":
          return "Analysis Services";
        case "MSFTESQL":
        case "MSFTESQL$":
          return "Full Text Search";
        case "REPORTSERVER":
        case "REPORTSERVER$":
          return "Reporting Services";
        case "MSDTC":
          return "Distributed Transaction Coordinator";
        case "MSDTSSERVER":
          return "SSIS Service";
        case "SQLBROWSER":
          return "SQL Server Browser";
      }
      return null;
    }

    // The instance a service belongs to: the machine itself for the default instance's services,
    // MACHINE\X for PREFIX$X. Null for the shared services and for any other service.
    private string InstanceOf(string servicename)
    {
      if (this.ServiceToDisplay(servicename) == null
          || Array.IndexOf(sharedservices, servicename.ToUpperInvariant()) > -1)
      { return null; }
      int i = servicename.IndexOf('$');
      if (i < 0)
      { return System.Environment.MachineName; }
      return System.Environment.MachineName + "\\" + servicename.Substring(i + 1);
    }
  }
}

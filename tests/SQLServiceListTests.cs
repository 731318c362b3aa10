/*
 * Checks SQLServiceList against one table of eight services: a default instance, two named ones,
 * shared services and one unrelated service, with names in mixed case. SetUp writes that table
 * through JobTests.WriteTable, which points SERVICES_FILE at it. TearDown deletes the file that
 * the variable names.
 */
using System;
using System.Data;
using System.IO;
using NUnit.Framework;

namespace SQL2005_Service_Manager.Tests
{
  /// <summary>
  /// The rules by which SQLServiceList finds instances and services in the machine's services.
  /// </summary>
  [TestFixture]
  public class SQLServiceListTests
  {
    private static readonly string MACHINE = JobTests.MACHINE;
    private SQLServiceList sl = new SQLServiceList();

    [SetUp]
    public void SetUp()
    {
      JobTests.WriteTable("mssql$alpha Running Auto no", "Spooler Running Auto no", "MSSQLSERVER Stopped Manual no",
        "MSDTC Running Auto no", "SQLAgent$ALPHA Stopped Manual no", "MSOLAP$BETA Running Auto no",
        "SQLBrowser Running Auto no", "MsDtsServer Stopped Manual no");
    }

    [TearDown]
    public void TearDown()
    {
      File.Delete(System.Environment.GetEnvironmentVariable("SERVICES_FILE"));
    }

    [Test]
    public void InstancesAreTheMachineAndItsNamedInstancesOnceEach()
    {
      DataTable instances = this.sl.Instances();
      // In table order, mssql$alpha gives MACHINE\alpha, MSSQLSERVER gives MACHINE and MSOLAP$BETA
      // gives MACHINE\BETA. SQLAgent$ALPHA gives MACHINE\ALPHA, which the key finds already
      // listed, so the first spelling stays.
      Assert.AreEqual(3, instances.Rows.Count);
      Assert.AreEqual(MACHINE + "\\alpha," + MACHINE + "," + MACHINE + "\\BETA", this.sl.InstanceList());
    }

    [Test]
    public void ServicesAreTheInstancesOwnAndTheSharedOnes()
    {
      DataTable services = this.sl.Services(MACHINE + "\\alpha");
      Assert.AreEqual("InstanceName", services.Columns[0].ColumnName);
      Assert.AreEqual("ServiceName", services.Columns[1].ColumnName);
      Assert.AreEqual("DisplayName", services.Columns[2].ColumnName);
      // The services are in table order. MSSQLSERVER and MSOLAP$BETA belong to other instances,
      // and Spooler is no SQL Server service. SQLAgent$ALPHA matches alpha without regard to case.
      string[] expected = { "mssql$alpha", "MSDTC", "SQLAgent$ALPHA", "SQLBrowser", "MsDtsServer" };
      Assert.AreEqual(expected.Length, services.Rows.Count);
      for (int i = 0; i < expected.Length; i++)
      {
        Assert.AreEqual(expected[i], services.Rows[i]["ServiceName"]);
      }
      Assert.AreEqual("SQL Server", services.Rows[0]["DisplayName"]);
      // The default instance gets MSSQLSERVER and the three shared services.
      Assert.AreEqual(4, this.sl.Services(MACHINE).Rows.Count);
    }

    [Test]
    public void ServiceToDisplayNamesTheDefaultAndNamedServicesWithoutRegardToCase()
    {
      Assert.AreEqual("SQL Server", this.sl.ServiceToDisplay("MSSQLSERVER"));
      Assert.AreEqual("SQL Server", this.sl.ServiceToDisplay("MSSQL$X"));
      Assert.AreEqual("SQL Server Agent", this.sl.ServiceToDisplay("sqlagent$x"));
      Assert.AreEqual("SQL Server Agent", this.sl.ServiceToDisplay("SQLSERVERAGENT"));
      Assert.AreEqual("Analysis Services", this.sl.ServiceToDisplay("MSSQLServerOLAPService"));
      Assert.AreEqual("Analysis Services", this.sl.ServiceToDisplay("MSOLAP$X"));
      Assert.AreEqual("Full Text Search", this.sl.ServiceToDisplay("msftesql$X"));
      Assert.AreEqual("Reporting Services", this.sl.ServiceToDisplay("ReportServer$X"));
      Assert.AreEqual("Distributed Transaction Coordinator", this.sl.ServiceToDisplay("MSDTC"));
      Assert.AreEqual("SSIS Service", this.sl.ServiceToDisplay("MsDtsServer"));
      Assert.AreEqual("SQL Server Browser", this.sl.ServiceToDisplay("SQLBrowser"));
      Assert.IsNull(this.sl.ServiceToDisplay("Spooler"));
      // The part up to and including the $ is MSSQLSERVER$, which no case names.
      Assert.IsNull(this.sl.ServiceToDisplay("MSSQLSERVER$X"));
    }

    [Test]
    public void InstanceListIsNullWithoutAnInstance()
    {
      // Only shared services and Spooler are listed, so no service gives an instance.
      JobTests.WriteTable("MSDTC Running Auto no", "SQLBrowser Running Auto no", "Spooler Running Auto no");
      Assert.AreEqual(0, this.sl.Instances().Rows.Count);
      Assert.IsNull(this.sl.InstanceList());
    }
  }
}

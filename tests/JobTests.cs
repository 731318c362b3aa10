/*
 * Runs MainForm through its jobs on a service table written for each test, and checks three
 * things: the form's private controls, the tray icon's text and menu, and the table file itself.
 * Start writes the table before it creates the form, and TearDown disposes the form and deletes
 * that file. Work the form hands to its BackgroundWorker fields is awaited with Wait, which pumps
 * the message loop so that the worker's completion can run. Call reaches handlers that a click
 * cannot, such as the handler of a disabled button.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace SQL2005_Service_Manager.Tests
{
  /// <summary>
  /// One test for each job of the program, each on its own copy of the service table. The form is
  /// created and shown as Program.Main does; its private controls and handlers are reached by
  /// reflection.
  /// </summary>
  [TestFixture]
  public class JobTests
  {
    /// <summary>
    /// Instance names are built from the machine name: the default instance is the bare name and a
    /// named one is MACHINE\NAME. SQLServiceListTests shares this value.
    /// </summary>
    internal static readonly string MACHINE = System.Environment.MachineName;
    /// <summary>
    /// Static, so the WriteTable calls from SQLServiceListTests set it too; Row and TearDown act on
    /// the last table written.
    /// </summary>
    private static string table;
    private MainForm form;

    // Writes the lines as the service table the stand-in reads, or copies the sample for none.
    internal static void WriteTable(params string[] lines)
    {
      // A new file name on each call keeps one test's changes out of the other tests' tables; the
      // N format gives 32 hex digits with no hyphens.
      table = Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N") + ".txt");
      // With no lines, the sample services.txt beside the test assembly is copied. The tests that
      // call Start() with no lines expect it to hold a default instance and a SQLEXPRESS instance.
      if (lines.Length == 0)
      { File.Copy(Path.Combine(Path.GetDirectoryName(typeof(JobTests).Assembly.Location), "services.txt"), table); }
      else
      { File.WriteAllLines(table, lines); }
      // The service table looks up SERVICES_FILE on every read and write, so every later call
      // reaches the new file.
      System.Environment.SetEnvironmentVariable("SERVICES_FILE", table);
    }

    // The fields of a service's line in the table: name, status, start mode, pausable.
    private static string[] Row(string service)
    {
      foreach (string line in File.ReadAllLines(table))
      {
        // The trailing space stops MSSQLSERVER from matching a longer name that begins with it.
        // The match is case-sensitive, so callers spell the name as the table does. Splitting on
        // one space fits lines joined with one space, as ServiceTable.Set writes them.
        if (line.StartsWith(service + " "))
        { return line.Split(' '); }
      }
      return null;
    }

    private void Start(params string[] lines)
    {
      // The table is written first so that everything the new form reads about services comes from
      // it.
      WriteTable(lines);
      this.form = new MainForm();
      // Application.Run shows the form, which raises Load.
      this.form.Show();
      // Handles the messages that Show queued before the test looks at the controls.
      Application.DoEvents();
    }

    [TearDown]
    public void TearDown()
    {
      if (this.form != null)
      {
        // OkToClose is set true before the form is disposed, unlike a plain Close, which only
        // hides the form.
        this.Set("OkToClose", true);
        this.form.Dispose();
        this.form = null;
      }
      File.Delete(table);
    }

    private T Get<T>(string name)
    {
      // GetField returns null for a name MainForm lacks, so a misspelt name fails here with
      // NullReferenceException; a wrong T fails the cast.
      return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.form);
    }

    private void Set(string name, object value)
    {
      typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this.form, value);
    }

    private void Call(string handler)
    {
      // The handler gets the form as sender and EventArgs.Empty. It runs even while its control is
      // disabled, and any exception it throws arrives wrapped in TargetInvocationException.
      typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this.form, new object[] { this.form, EventArgs.Empty });
    }

    // Pumps the message loop until the worker's completion has run.
    private void Wait(string worker)
    {
      BackgroundWorker w = this.Get<BackgroundWorker>(worker);
      // The wait is at most 20 seconds, checked about every 20 ms.
      DateTime limit = DateTime.Now.AddSeconds(20);
      do
      {
        // The worker's completion is delivered through this thread's message loop, so the loop
        // must be pumped here. The do loop pumps at least once, even for a worker that is already
        // idle.
        Application.DoEvents();
        Thread.Sleep(20);
      } while (w.IsBusy && DateTime.Now < limit);
      // The test fails instead of hanging when the worker is still busy at the limit.
      Assert.IsFalse(w.IsBusy, worker + " did not finish");
    }

    private void Tray(string item)
    {
      this.Get<MenuItem>(item).PerformClick();
      // The tray's service actions are expected to run on ServiceActionWorker, so each click is
      // followed by a wait for it.
      this.Wait("ServiceActionWorker");
    }

    private void SelectService(string display)
    {
      ComboBox services = this.Get<ComboBox>("cmbService");
      // FindStringExact ignores case and gives -1 for a text that is not listed, which leaves no
      // service selected.
      services.SelectedIndex = services.FindStringExact(display);
    }

    private string TrayText()
    {
      return this.Get<NotifyIcon>("notifyIcon").Text;
    }

    [Test]
    public void StartShowsTheDefaultInstanceAndItsSqlServerService()
    {
      this.Start();
      ComboBox instances = this.Get<ComboBox>("cmbInstance");
      // The sample table is expected to give two instances, with the default one first.
      Assert.AreEqual(2, instances.Items.Count);
      Assert.AreEqual(MACHINE, instances.SelectedValue);
      // The items are DataRowViews, so the combo is bound to a table with an InstanceName column.
      Assert.AreEqual(MACHINE + "\\SQLEXPRESS", ((DataRowView)instances.Items[1])["InstanceName"]);
      Assert.AreEqual("MSSQLSERVER", this.Get<ComboBox>("cmbService").SelectedValue);
      Assert.AreEqual("服务正在运行", this.Get<ToolStripStatusLabel>("svcStatusLabel").Text);
      Assert.IsFalse(this.Get<Button>("btnStart").Enabled);
      // Pause is enabled because the sample's MSSQLSERVER accepts pause, as
      // PauseOnlyAServiceThatAcceptsIt also relies on.
      Assert.IsTrue(this.Get<Button>("btnPause").Enabled);
      Assert.IsTrue(this.Get<Button>("btnStop").Enabled);
      Assert.IsTrue(this.Get<CheckBox>("chkAutoStart").Checked);
      // "\\\\" is two backslashes, so on a machine named PC the text reads Running - \\PC - SQL
      // Server.
      Assert.AreEqual("Running - \\\\" + MACHINE + " - SQL Server", this.TrayText());
      Assert.IsTrue(this.Get<MenuItem>("CurrentInstancetoolStripMenuItem").MenuItems[0].Checked);
    }

    [Test]
    public void OpenFromTheTrayAndCloseBackToIt()
    {
      this.Start();
      this.form.Close();
      // Close leaves the form hidden but not disposed, so the tray's Open item can show it again.
      Assert.IsFalse(this.form.Visible);
      Assert.IsFalse(this.form.IsDisposed);
      this.Get<MenuItem>("openMenuItem").PerformClick();
      Assert.IsTrue(this.form.Visible);
      Assert.AreEqual(FormWindowState.Normal, this.form.WindowState);
    }

    [Test]
    public void ChooseTheInstanceFromTheTray()
    {
      this.Start();
      MenuItem instances = this.Get<MenuItem>("CurrentInstancetoolStripMenuItem");
      // The submenu is expected to list instances in the same order as the instance combo, so item
      // 1 is SQLEXPRESS.
      instances.MenuItems[1].PerformClick();
      ComboBox services = this.Get<ComboBox>("cmbService");
      Assert.AreEqual(MACHINE + "\\SQLEXPRESS", this.Get<ComboBox>("cmbInstance").SelectedValue);
      Assert.AreEqual(5, services.Items.Count);
      Assert.AreEqual("MSSQL$SQLEXPRESS", services.SelectedValue);
      Assert.IsFalse(instances.MenuItems[0].Checked);
      Assert.IsTrue(instances.MenuItems[1].Checked);
      // The tray's service entries are enabled only for the services of this instance.
      Assert.IsTrue(this.Get<MenuItem>("sQLAgentToolStripMenuItem").Enabled);
      Assert.IsTrue(this.Get<MenuItem>("mSDTCToolStripMenuItem").Enabled);
      Assert.IsFalse(this.Get<MenuItem>("analysisServicesToolStripMenuItem").Enabled);
      Assert.IsFalse(this.Get<MenuItem>("fullTextSearchToolStripMenuItem").Enabled);
      Assert.IsFalse(this.Get<MenuItem>("reportingServicesToolStripMenuItem").Enabled);
    }

    [Test]
    public void ChooseTheServiceFromTheTrayAndTheCombo()
    {
      // msftesql and MSSQLSERVER both give MACHINE, which is found first; MSSQL$LONGINSTANCENAME
      // gives the second instance. The lower-case msftesql still maps to Full Text Search, because
      // ServiceToDisplay upper-cases the name.
      this.Start("msftesql Stopped Manual no", "MSSQLSERVER Running Auto yes",
        "MSSQL$LONGINSTANCENAME Running Auto no", "MSDTC Running Auto no");
      this.Get<MenuItem>("fullTextSearchToolStripMenuItem").PerformClick();
      // The selected value keeps the table's spelling.
      Assert.AreEqual("msftesql", this.Get<ComboBox>("cmbService").SelectedValue);
      Assert.AreEqual("Stopped - \\\\" + MACHINE + " - Full Text Search", this.TrayText());
      // The tray text of this choice is longer than the 63 characters a tray tooltip takes.
      this.Get<ComboBox>("cmbInstance").SelectedIndex = 1;
      this.SelectService("Distributed Transaction Coordinator");
      Assert.AreEqual("MSDTC", this.Get<ComboBox>("cmbService").SelectedValue);
      // The full text is 67 characters plus the machine name: 12 for "Running - \\", 17 for
      // "\LONGINSTANCENAME" and 38 for the rest. It is therefore always over 63 and cut.
      Assert.AreEqual(("Running - \\\\" + MACHINE + "\\LONGINSTANCENAME - Distributed Transaction Coordinator").Substring(0, 63), this.TrayText());
      // MSDTC is a shared service, so it is listed under this instance as well and its tray item
      // is checked.
      Assert.IsTrue(this.Get<MenuItem>("mSDTCToolStripMenuItem").Checked);
    }

    [Test]
    public void StartAStoppedServiceAndContinueAPausedOne()
    {
      this.Start();
      this.form.Show();
      this.SelectService("SQL Server Agent");
      this.Tray("serviceStartToolStripMenuItem");
      Assert.AreEqual("Running", Row("SQLSERVERAGENT")[1]);
      Assert.AreEqual("服务正在运行", this.Get<ToolStripStatusLabel>("svcStatusLabel").Text);
      Assert.IsTrue(this.Get<Button>("btnStop").Enabled);
      this.SelectService("Analysis Services");
      // The same action goes through the Start button's handler.
      this.Call("btnStart_Click");
      this.Wait("ServiceActionWorker");
      // Row is case-sensitive, so the name is spelt as in the sample table.
      Assert.AreEqual("Running", Row("MSSQLServerOLAPService")[1]);
    }

    [Test]
    public void PauseOnlyAServiceThatAcceptsIt()
    {
      this.Start();
      this.form.Show();
      this.Tray("servicePauseToolStripMenuItem");
      Assert.AreEqual("Paused", Row("MSSQLSERVER")[1]);
      Assert.AreEqual("服务已经暂停", this.Get<ToolStripStatusLabel>("svcStatusLabel").Text);
      Assert.AreEqual("Paused - \\\\" + MACHINE + " - SQL Server", this.TrayText());
      this.SelectService("Full Text Search");
      Assert.IsFalse(this.Get<Button>("btnPause").Enabled);
      // The disabled button cannot be clicked, so its handler is called directly. The row must
      // still read Running, because the table marks this service as refusing pause.
      this.Call("btnPause_Click");
      this.Wait("ServiceActionWorker");
      Assert.AreEqual("Running", Row("msftesql")[1]);
    }

    [Test]
    public void StopARunningService()
    {
      this.Start();
      this.form.Show();
      this.Tray("serviceStopToolStripMenuItem");
      Assert.AreEqual("Stopped", Row("MSSQLSERVER")[1]);
      Assert.AreEqual("服务已经停止", this.Get<ToolStripStatusLabel>("svcStatusLabel").Text);
      Assert.IsTrue(this.Get<Button>("btnStart").Enabled);
    }

    [Test]
    public void TheAutoStartBoxWritesTheStartModeOnlyWhenTheUserChangesIt()
    {
      this.Start();
      this.form.Show();
      CheckBox autostart = this.Get<CheckBox>("chkAutoStart");
      // Setting Checked from code raises the box's change handler. The start mode is read back at
      // once, with no worker to wait for.
      autostart.Checked = false;
      Assert.AreEqual("Manual", Row("MSSQLSERVER")[2]);
      autostart.Checked = true;
      // Checking the box is stored as Auto, the word the table keeps for Automatic.
      Assert.AreEqual("Auto", Row("MSSQLSERVER")[2]);
      // Showing a Disabled service after an automatic one leaves its start mode alone.
      this.Get<ComboBox>("cmbInstance").SelectedIndex = 1;
      this.SelectService("SQL Server Agent");
      Assert.IsFalse(autostart.Checked);
      Assert.AreEqual("Disabled", Row("SQLAgent$SQLEXPRESS")[2]);
    }

    [Test]
    public void RefreshKeepsTheCurrentServiceWhenOneIsAddedAheadOfIt()
    {
      this.Start("MSSQLSERVER Running Auto yes", "SQLSERVERAGENT Stopped Manual no");
      this.SelectService("SQL Server Agent");
      // msftesql goes ahead of the selected service, so SQL Server Agent moves from index 1 to 2.
      // Keeping the index instead of the service name would select SQL Server.
      File.WriteAllLines(table, new string[] { "msftesql Running Auto no", "MSSQLSERVER Running Auto yes", "SQLSERVERAGENT Stopped Manual no" });
      this.Call("btnRefresh_Click");
      ComboBox services = this.Get<ComboBox>("cmbService");
      Assert.AreEqual(3, services.Items.Count);
      Assert.AreEqual("SQLSERVERAGENT", services.SelectedValue);
      Assert.AreEqual("SQLSERVERAGENT", this.Get<string>("currentservice"));
    }

    [Test]
    public void PollingFollowsAChangeMadeOutsideTheProgram()
    {
      this.Start();
      this.form.Close();
      // The change is made in the file, as another program would make it. With the form hidden,
      // only the tray shows the result.
      File.WriteAllText(table, File.ReadAllText(table).Replace("MSSQLSERVER Running", "MSSQLSERVER Stopped"));
      // The timer's handler is called directly instead of waiting for a tick.
      this.Call("ServiceStatusTimer_Tick");
      this.Wait("ServiceStatusWorker");
      Assert.AreEqual("Stopped - \\\\" + MACHINE + " - SQL Server", this.TrayText());
      Assert.IsTrue(this.Get<MenuItem>("serviceStartToolStripMenuItem").Enabled);
    }

    [Test]
    public void ARefusedStartShowsOneErrorBoxAndLeavesTheControlsUsable()
    {
      this.Start();
      this.form.Show();
      this.Get<ComboBox>("cmbInstance").SelectedIndex = 1;
      this.SelectService("SQL Server Agent");
      // The error box is modal: a timer running in its message loop reads and closes it.
      System.Collections.Generic.List<string> boxes = new System.Collections.Generic.List<string>();
      // A Forms timer ticks on this thread, so it also ticks inside the modal box's message loop
      // that keeps Tray from returning.
      System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
      closer.Interval = 100;
      closer.Tick += delegate
      {
        foreach (Form open in Application.OpenForms)
        {
          if (open != this.form)
          {
            // Text holds the box's caption; the message is read from the private msgbox_text field
            // of the box's form type.
            FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            boxes.Add(open.Text + ": " + text.GetValue(open));
            open.Close();
            // At most one box is read and closed per tick.
            break;
          }
        }
      };
      closer.Start();
      this.Tray("serviceStartToolStripMenuItem");
      Assert.AreEqual(1, boxes.Count);
      // The box gives the exception's message and then, on a new line, the message of the inner
      // Win32Exception.
      StringAssert.StartsWith("SQL2005 Service Manager - 出现错误: Cannot start service SQLAgent$SQLEXPRESS.", boxes[0]);
      StringAssert.Contains(System.Environment.NewLine + "The service is disabled", boxes[0]);
      Assert.AreEqual("Stopped", Row("SQLAgent$SQLEXPRESS")[1]);
      Assert.IsTrue(this.Get<ComboBox>("cmbService").Enabled);
      Assert.IsTrue(this.Get<Button>("btnStart").Enabled);
      // A service that stops again as soon as it is started ends the wait with an error too.
      File.WriteAllText(table, File.ReadAllText(table).Replace("Stopped Disabled no", "Stopped Manual no fails"));
      // starttimeout is lowered to 1 so that the wait for a Running state that never comes ends
      // soon.
      this.Set("starttimeout", 1);
      this.Tray("serviceStartToolStripMenuItem");
      closer.Stop();
      Assert.AreEqual(2, boxes.Count);
      StringAssert.StartsWith("SQL2005 Service Manager - 出现错误: ", boxes[1]);
      Assert.IsTrue(this.Get<Button>("btnStart").Enabled);
    }

    [Test]
    public void ExitEndsTheProgram()
    {
      this.Start();
      this.Get<MenuItem>("exitToolStripMenuItem").PerformClick();
      // Exit disposes the form and disables the polling timer.
      Assert.IsTrue(this.form.IsDisposed);
      Assert.IsFalse(this.Get<System.Windows.Forms.Timer>("ServiceStatusTimer").Enabled);
    }

    [Test]
    public void AMachineWithoutSqlServerStartsWithItsControlsDisabled()
    {
      // MSDTC has a display name but is shared, so it gives no instance; Spooler is not a SQL
      // Server service at all.
      this.Start("Spooler Running Auto no", "MSDTC Running Auto no");
      Assert.AreEqual(0, this.Get<ComboBox>("cmbInstance").Items.Count);
      Assert.AreEqual(0, this.Get<MenuItem>("CurrentInstancetoolStripMenuItem").MenuItems.Count);
      Assert.IsFalse(this.Get<Button>("btnStart").Enabled);
      Assert.IsFalse(this.Get<ComboBox>("cmbService").Enabled);
      Assert.IsFalse(this.Get<MenuItem>("serviceStartToolStripMenuItem").Enabled);
    }
  }
}

/*
 * Runs a Windows Forms window that sits in the tray, lists service instances and their services,
 * shows the state of the selected service, and starts, stops, pauses it or changes its start mode.
 * The two combo boxes and the tray menus all write into currentinstance and currentservice. Every
 * status read or action first points the one shared ServiceController SC at currentservice. Start,
 * stop and pause requests run ServiceAction on ServiceActionWorker, and a timer runs
 * ServiceStatusWorker every polling seconds to refresh SC. Both completion handlers end in
 * UpdateNotifyIcon, which repaints the tray icon and menu and, while the form is shown, the status
 * picture, buttons and auto-start box. Flags such as StartingUp, ChangingInstance,
 * RefreshingServices and SettingAutoStart mark changes made by code, so the event handlers skip
 * them.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Management;
using System.Text.RegularExpressions;
using SQL2005_Service_Manager.Properties;

namespace SQL2005_Service_Manager
{
  /// <summary>
  /// Summary description for MainForm.
  /// </summary>
  public class MainForm : System.Windows.Forms.Form
  {
    /// <summary>
    /// Used as the prefix of the caption of every error box shown by ShowError.
    /// </summary>
    private const string APP_NAME = "SQL2005 Service Manager";
    string servername = System.Environment.MachineName;
    /// <summary>
    /// Source of everything listed: the instance menu, both combo boxes, and the display names that
    /// UpdateNotifyIcon and SetContextMenuText switch on all come from this object.
    /// </summary>
    private SQLServiceList sl = new SQLServiceList();
    /// <summary>
    /// Starts as the local machine name. PopulateComboBoxes and SetInstanceToolBarText select the
    /// entry equal to it exactly, or the first entry when none matches.
    /// </summary>
    string defaultinstance = System.Environment.MachineName;
    /// <summary>
    /// Seconds between timer-driven status polls. InitializeTimer converts it to milliseconds, so
    /// 30 gives an Interval of 30000.
    /// </summary>
    private int polling = 30;
    // A start waits at most this many seconds for the service to run.
    private int starttimeout = 60;

    /// <summary>
    /// Display name that is selected after each repopulation or instance change when it is present.
    /// Otherwise the first service in the list is taken.
    /// </summary>
    private string defaultservice= "SQL Server";

    /// <summary>
    /// Action codes passed as the single RunWorkerAsync argument and matched by the switch in
    /// ServiceAction.
    /// </summary>
    private const string START = "START";
    private const string STOP = "STOP";
    private const string PAUSE = "PAUSE";

    /// <summary>
    /// STARTUP_AUTO is compared with the StartMode that WMI reports when reading. STARTUP_AUTOMATIC
    /// and STARTUP_MAN are the values passed to ChangeStartMode when writing.
    /// </summary>
    private const string STARTUP_AUTO = "Auto";
    private const string STARTUP_AUTOMATIC = "Automatic";
    private const string STARTUP_MAN = "Manual";

    /// <summary>
    /// Stays true until MainForm_Load finishes. Until then the timer tick and the combo and
    /// checkbox handlers ignore the selection changes made while the controls are first filled, and
    /// UpdateStatusIcon still draws although the form is hidden.
    /// </summary>
    private bool StartingUp = true;
    /// <summary>
    /// The selection that every status read and action works on. currentservice holds the
    /// ServiceName value, not the display name shown in the combo.
    /// </summary>
    private string currentinstance;
    private string currentservice;
    private int ErrorCount;
    /// <summary>
    /// RefreshingServices silences both combo handlers while btnRefresh_Click rebuilds the lists.
    /// ChangingInstance silences the service combo handler, the auto-start handler and timer ticks
    /// while the service list is rebound for a new instance.
    /// </summary>
    private bool RefreshingServices;
    private bool ChangingInstance;
    private bool SettingAutoStart;
    /// <summary>
    /// Stays false until Exit is chosen or the system shuts down, so MainForm_FormClosing turns
    /// every other close into a hide.
    /// </summary>
    private bool OkToClose;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ComboBox cmbInstance;
    private System.Windows.Forms.ComboBox cmbService;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button btnRefresh;
    private System.Windows.Forms.PictureBox pbStatus;
    private System.Windows.Forms.Button btnStart;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Button btnPause;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Button btnStop;
    private System.Windows.Forms.StatusStrip ServicestatusStrip;
    private System.Windows.Forms.ToolStripStatusLabel svcStatusLabel;
    private System.Windows.Forms.ToolTip txtToolTip;
    private System.Windows.Forms.NotifyIcon notifyIcon;
    private System.Windows.Forms.ContextMenu ctxMenu;
    private System.Windows.Forms.MenuItem openMenuItem;
    private System.Windows.Forms.MenuItem currentServiceToolStripMenuItem;
    private System.Windows.Forms.MenuItem analysisServicesToolStripMenuItem;
    private System.Windows.Forms.MenuItem fullTextSearchToolStripMenuItem;
    private System.Windows.Forms.MenuItem mSDTCToolStripMenuItem;
    private System.Windows.Forms.MenuItem sQLServerToolStripMenuItem;
    private System.Windows.Forms.MenuItem sQLAgentToolStripMenuItem;
    private System.Windows.Forms.MenuItem reportingServicesToolStripMenuItem;
    private System.Windows.Forms.MenuItem toolStripSeparator1;
    private System.Windows.Forms.MenuItem serviceStartToolStripMenuItem;
    private System.Windows.Forms.MenuItem servicePauseToolStripMenuItem;
    private System.Windows.Forms.MenuItem serviceStopToolStripMenuItem;
    private System.Windows.Forms.MenuItem toolStripSeparator2;
    private System.Windows.Forms.MenuItem exitToolStripMenuItem;
    private System.Windows.Forms.CheckBox chkAutoStart;
    /// <summary>
    /// One controller reused for every service. Each user sets ServiceName before reading it, and
    /// it is used from the UI thread and from both worker threads.
    /// </summary>
    private System.ServiceProcess.ServiceController SC;
    private System.ComponentModel.BackgroundWorker ServiceStatusWorker;
    private System.ComponentModel.BackgroundWorker ServiceActionWorker;
    private System.Windows.Forms.ToolStripProgressBar ServiceActionProgressBar;
    private System.Windows.Forms.MenuItem CurrentInstancetoolStripMenuItem;
    /// <summary>
    /// Forms timer, so Tick is raised on the UI thread and may start ServiceStatusWorker from
    /// there.
    /// </summary>
    private System.Windows.Forms.Timer ServiceStatusTimer;
    private System.Windows.Forms.MenuItem sSISServiceToolStripMenuItem;
    private System.Windows.Forms.MenuItem sQLBrowserToolStripMenuItem;
  
    public MainForm()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // Must follow InitializeComponent, because both helpers configure the timer and workers that
      // it creates.
      InitializeBackgoundWorkers();
      InitializeTimer();
    }

    #region Form Events

    /// <summary>
    /// Hides the window so the application starts in the tray. It then fills the lists and the
    /// instance menu, and only after that enables polling and clears StartingUp.
    /// </summary>
    private void MainForm_Load(object sender, System.EventArgs e)
    {
      this.Hide();
      // StartingUp is still true here, so the UpdateNotifyIcon call inside PopulateComboBoxes also
      // draws the hidden form's status picture, buttons and auto-start box.
      PopulateComboBoxes();
      SetInstanceToolBarText();
      ServiceStatusTimer.Enabled = true;
      StartingUp = false;
    }

    #endregion
    #region Code Tidiness

    /// <summary>
    /// Neither worker reports progress or can be cancelled. The status bar therefore uses a
    /// marquee, and an action runs until its WaitForStatus returns or throws.
    /// </summary>
    private void InitializeBackgoundWorkers()
    {
      this.ServiceStatusWorker.WorkerReportsProgress = false;
      this.ServiceStatusWorker.WorkerSupportsCancellation = false;

      this.ServiceActionWorker.WorkerReportsProgress = false;
      this.ServiceActionWorker.WorkerSupportsCancellation = false;

    }
    
    private void InitializeTimer()
    {
      ServiceStatusTimer.Interval = this.polling*1000;
      // Polling stays off here. MainForm_Load turns it on once the lists and the current selection
      // exist.
      ServiceStatusTimer.Enabled = false;
    }
    #endregion
    #region Methods - Backgounds

    private void ServiceStatusWorker_DoWork(object sender, DoWorkEventArgs e) 
    {
      // Only SC is refreshed on the pool thread. All drawing happens later in
      // ServiceStatusWorker_RunWorkerCompleted on the UI thread.
      BackgroundRefreshService();
    }

    private void ServiceActionWorker_DoWork(object sender, DoWorkEventArgs e) 
    {
      // Because RunWorkerAsync() can only pass a single argument
      this.ErrorCount = 0;
      // The argument is START, STOP or PAUSE from the button handlers. The instance and service
      // are read from the fields as they stand when the worker runs.
      string action = e.Argument.ToString();
      // ServiceAction hands back an exception instead of throwing, so the completion handler
      // receives it in e.Result; null means the action succeeded or there was nothing to do.
      e.Result = ServiceAction(this.currentinstance, this.currentservice, action);
    }

    private void ServiceStatusWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) 
    {
      // Runs on the UI thread after each poll, so the tray icon and, when the form is visible, the
      // form show the refreshed state.
      UpdateNotifyIcon();
    }

    private void ServiceActionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) 
    {
      // Hides the marquee bar that the button handler showed before starting the worker.
      this.ServiceActionProgressBar.Enabled = false;
      ServiceActionProgressBar.Visible = false;
      // ErrorCount is reset to 0 at the start of every action run, so each run shows at most one
      // error box.
      if (e.Result != null && this.ErrorCount==0)
      {
        this.ErrorCount ++;
        ShowError((Exception)e.Result);
      }
      // The controls come back whether or not the action failed. When the form is visible,
      // UpdateNotifyIcon then narrows the buttons to those valid for the new state.
      EnableAllControls(true);
      UpdateNotifyIcon();
    }

    /// <summary>
    /// This is the event handler for the event the timer fires when it raises an event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ServiceStatusTimer_Tick(object sender, EventArgs e)
    {
      //check to see if anything is running
      //if not skip it.
      //check to see if the worker is already running if so skip it
      if (this.currentservice != null  
          && !this.StartingUp  
          && !this.ChangingInstance 
          && !this.ServiceStatusWorker.IsBusy
          && !this.ServiceActionWorker.IsBusy )
      {
        // The guard means a poll never overlaps another poll or an action that uses the shared SC,
        // and never runs before a service is chosen or while an instance is changing.
        this.ServiceStatusWorker.RunWorkerAsync();
      }
    }

    private void BackgroundRefreshService()
    {
      if (this.currentservice != null)
      {
        // With no current service SC is left untouched, and the completion handler then redraws
        // nothing either.
        SC.ServiceName = this.currentservice;
        SC.Refresh();
      }
    }

    // Invoked by the actions and hence the backgroundworkers
    private Exception ServiceAction(string currentinstance, string currentservice, string action)
    {
      // A null argument turns the call into a no-op that returns null. Status is read once and
      // decides the step: START starts a stopped service or continues a paused one that allows it,
      // STOP stops only a running service, PAUSE pauses only a running service that allows it. Any
      // other combination changes nothing and returns null.
      if (currentservice != null && currentinstance != null && action != null)
      {
        SC.ServiceName = currentservice;
        ServiceControllerStatus s;
        try
        {
          // Reading Status can throw itself, for example when no service has that name, and the
          // catch below handles that the same way as a failed control call.
          s = SC.Status;
          switch (action)
          {
            case START:
            if (s == ServiceControllerStatus.Stopped)
            {
              SC.Start();
              // WaitForStatus blocks until the service runs, or throws once starttimeout has passed,
              // as when the service stops again. It runs on the action worker, which keeps the form
              // responsive while it waits.
              SC.WaitForStatus(ServiceControllerStatus.Running, System.TimeSpan.FromSeconds(this.starttimeout));

            }
            else if (s == ServiceControllerStatus.Paused)
            {
              if ( SC.CanPauseAndContinue)
              {
                SC.Continue();
                // This wait has no timeout, unlike the start path, so the worker blocks until the
                // service reports Running. The stop and pause waits below behave the same way.
                SC.WaitForStatus(ServiceControllerStatus.Running);
              }
            }
            break;

            case STOP:
            if (s == ServiceControllerStatus.Running)
            {
              SC.Stop();
              SC.WaitForStatus(ServiceControllerStatus.Stopped);
            }
            break;

            case PAUSE:
            if (SC.CanPauseAndContinue && s == ServiceControllerStatus.Running)
            {
              SC.Pause();
              SC.WaitForStatus(ServiceControllerStatus.Paused);
            }
            break;
          }
        }
        catch (Exception ex)
        {
          // Return the exception - the only safe way to return an out parameter from backgroundworkers
          return ex;
        }
        // refresh the service in use
        SC.Refresh();
        // A successful action and a skipped one both report null, so the completion handler shows
        // no error for either.
        return null;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Reads the service's StartMode through WMI, using an object path built from the name; for
    /// Svc1 the path is Win32_Service.Name='Svc1'. Returns true only for the exact value Auto. Any
    /// failure shows an error box and returns false. The WMI object is disposed in every case.
    /// </summary>
    private bool ServiceStartupIsAutomatic(string servicename)
    {
      string startmode; 
      string path = "Win32_Service.Name='" + servicename + "'";
      ManagementPath p = new ManagementPath(path);
      ManagementObject service = new ManagementObject(p);
      
      try
      {
        // WMI properties are fetched on this first access, so a bad name or an access failure
        // surfaces here, inside the try.
        startmode = service["StartMode"].ToString();
        if (startmode == STARTUP_AUTO)
        { return true;} 
        else 
        { return false; }
      }
      catch (System.Management.ManagementException ex)
      {
        ShowError(ex);
        return false;
      }
      catch (Exception ex)
      {
        ShowError(ex);
        return false;
      }
      finally
      {
        service.Dispose();
        service = null;
      }
    }

    /// <summary>
    /// Calls the WMI method ChangeStartMode with startuptype as its only argument. Polling is off
    /// for the duration and is turned back on in finally even when the call fails. Failures are
    /// shown in an error box, not rethrown.
    /// </summary>
    private void SetServiceStartupType(string servicename, string startuptype)
    {
      //stop the polling
      ServiceStatusTimer.Enabled = false;
      string path = "Win32_Service.Name='" + servicename + "'";
      ManagementPath p = new ManagementPath(path);
      ManagementObject service = new ManagementObject(p);
      try
      {
        object[] mParams = new object[1];
        mParams[0] = startuptype;
        service.InvokeMethod("ChangeStartMode", mParams);
      }
      catch (System.Management.ManagementException ex)
      {
        ShowError(ex);
      }
      catch (Exception ex)
      {
        ShowError(ex);
      }
      finally 
      {
        service.Dispose();
        service = null;
        ServiceStatusTimer.Enabled = true;
      }
    }
    #endregion
    #region Methods - Menus, Buttons, ContextMenus etc


    /// <summary>
    /// Rebuilds the instance submenu from the comma-separated string that sl.InstanceList returns.
    /// It adds one item per entry, each wired to instanceToolStripMenuItem_Click, and checks the
    /// one equal to defaultinstance. Example: "A,B,C" with default B adds three items and checks
    /// index 1. A null string leaves the submenu empty.
    /// </summary>
    private void SetInstanceToolBarText()
    {
      this.CurrentInstancetoolStripMenuItem.MenuItems.Clear();
      

      string instancelist = this.sl.InstanceList();
      if (instancelist != null)
      {
        int i = 0; int j = 0;
        int count = CountStrings(instancelist, ",");
        string[] instances = instancelist.Split(",".ToCharArray());
        foreach (string instance in instances)
        {
          if (instance == this.defaultinstance) {j = i;}
          this.CurrentInstancetoolStripMenuItem.MenuItems.Add(new MenuItem(instance, new System.EventHandler(this.instanceToolStripMenuItem_Click)));
          i++;
        }
        // j stays 0 when no entry equals defaultinstance, so the first item is checked instead.
        MenuItem m = this.CurrentInstancetoolStripMenuItem.MenuItems[j];
        m.Checked = true;
      }
    }

    // set the checked menu item on the instances menu
    private void SetInstanceToolBarCheck()
    {
      ClearSelectedInstanceItem();
      foreach (MenuItem m in this.CurrentInstancetoolStripMenuItem.MenuItems)
      {
        // Only the first item whose text equals currentinstance is checked. If none matches, all
        // items stay unchecked.
        if (m.Text == this.currentinstance)
        {m.Checked = true; break;}
      }
    }

    // clear the selected menu items on the Instances menu
    private void ClearSelectedInstanceItem()
    {
      foreach (MenuItem m in this.CurrentInstancetoolStripMenuItem.MenuItems)
      {
        m.Checked = false;
      }
    }

    /// <summary>
    /// Toggles the buttons, both combos and the action and selection menu items together. The
    /// auto-start box, the Open and Exit items and the per-service items are left as they are.
    /// </summary>
    private void EnableAllControls(bool enable)
    {
      this.btnPause.Enabled = enable;
      this.btnStop.Enabled = enable;
      this.btnStart.Enabled = enable;
      this.btnRefresh.Enabled = enable;
      this.cmbInstance.Enabled = enable;
      this.cmbService.Enabled = enable;

      this.serviceStopToolStripMenuItem.Enabled = enable;
      this.serviceStartToolStripMenuItem.Enabled = enable;
      this.servicePauseToolStripMenuItem.Enabled = enable;
      this.currentServiceToolStripMenuItem.Enabled = enable;
      this.CurrentInstancetoolStripMenuItem.Enabled = enable;

    }
    
    /// <summary>
    /// Rebinds the instance combo and selects defaultinstance or the first entry. It then binds the
    /// service combo to that instance's services and selects defaultservice or the first. The combo
    /// handlers are silenced by StartingUp or RefreshingServices in both callers, so the fields are
    /// set here directly. The UI is enabled and the tray and menu refreshed only when both an
    /// instance and a service were found.
    /// </summary>
    private void PopulateComboBoxes()
    {
      // Clear the sources
      this.cmbInstance.DataSource = null;
      this.cmbService.DataSource = null;

      this.cmbInstance.DataSource = this.sl.Instances() ;
      this.cmbInstance.DisplayMember = "InstanceName";
      this.cmbInstance.ValueMember = "InstanceName";
      if (this.cmbInstance.Items.Count > 0)
      {
        if (this.defaultinstance != null)
        {
          int i =  this.cmbInstance.FindStringExact(this.defaultinstance);
          if (i>-1)
          { this.cmbInstance.SelectedIndex = i;}
          else 
          { this.cmbInstance.SelectedIndex = 0; }
        }
        // SelectedValue is the InstanceName column, because ValueMember was set to it just above.
        this.currentinstance = this.cmbInstance.SelectedValue.ToString();
        this.cmbService.DataSource = this.sl.Services(this.currentinstance);
        this.cmbService.DisplayMember = "DisplayName";
        this.cmbService.ValueMember = "ServiceName";
        if ( this.cmbService.Items.Count > 0)
        {
          if (this.defaultservice != null)
          {
            int i = this.cmbService.FindStringExact(this.defaultservice);
            if (i > -1)
              { this.cmbService.SelectedIndex = i;}
            else 
            { this.cmbService.SelectedIndex = 0; }
          } 
          // currentservice takes the ServiceName column, while defaultservice and the menus match
          // on DisplayName.
          this.currentservice = this.cmbService.SelectedValue.ToString();
        }
      }
      if (this.currentinstance != null && this.currentservice != null)
      { 
        EnableAllControls(true);
        UpdateNotifyIcon();
        SetToolBarMenu();
      }
      else
      { EnableAllControls(false); }
    }

    /// <summary>
    /// Disables every per-service tray item, then re-enables each one whose text appears in column
    /// 2 of some service row. The tray menu therefore offers only services the current instance
    /// has. The case strings equal the menu item texts.
    /// </summary>
    private void SetToolBarMenu()
    {
      this.analysisServicesToolStripMenuItem.Enabled = false;
      this.fullTextSearchToolStripMenuItem.Enabled = false;
      this.mSDTCToolStripMenuItem.Enabled = false;
      this.reportingServicesToolStripMenuItem.Enabled = false;
      this.sQLAgentToolStripMenuItem.Enabled = false;
      this.sQLServerToolStripMenuItem.Enabled = false;
      this.sSISServiceToolStripMenuItem.Enabled = false;
      this.sQLBrowserToolStripMenuItem.Enabled = false;
      if (this.cmbService.Items.Count > 0)
      {
        for (int i = 0; i < this.cmbService.Items.Count; i++)
        { 
          // Items are rows of the bound source. Column 2 is read by position, so the column order
          // of the table returned by sl.Services matters.
          DataRowView c = (DataRowView)cmbService.Items[i];
          string s = c[2].ToString();
          switch (s)
          { 
            case "Analysis Services":
            this.analysisServicesToolStripMenuItem.Enabled = true;
            break;
            case "Full Text Search":
            this.fullTextSearchToolStripMenuItem.Enabled = true;
            break;
            case "Distributed Transaction Coordinator":
            this.mSDTCToolStripMenuItem.Enabled = true;
            break;
            case "Reporting Services":
            this.reportingServicesToolStripMenuItem.Enabled = true;
            break;
            case "SQL Server Agent":
            this.sQLAgentToolStripMenuItem.Enabled = true;
            break;
            case "SQL Server":
            this.sQLServerToolStripMenuItem.Enabled = true;
            break;
            case "SSIS Service":
            this.sSISServiceToolStripMenuItem.Enabled = true;
            break;
            case "SQL Server Browser":
            this.sQLBrowserToolStripMenuItem.Enabled = true;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Joins the message of the exception and of every inner exception, outermost first and one per
    /// line, into a single error box. Example: an error wrapping one inner error gives two lines.
    /// </summary>
    internal static void ShowError(Exception ex)
    {
      string exceptionmessage = ex.Message;
      while (ex.InnerException != null)
      {
        exceptionmessage = exceptionmessage + Environment.NewLine+ex.InnerException.Message;
        ex = ex.InnerException;
      }
      MessageBox.Show(exceptionmessage, APP_NAME+" - 出现错误", MessageBoxButtons.OK, MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
    }

    /// <summary>
    /// Runs only while the form is visible or still starting. It disposes the old picture,
    /// refreshes SC for the current service, and then sets the picture, status text, buttons and
    /// auto-start box from one status read. Any state other than running, stopped or paused shows
    /// the unknown image and empty text.
    /// </summary>
    private void UpdateStatusIcon()
    {
      if (this.currentservice != null)
      {
        if (this.Visible || this.StartingUp)
        {
          if (this.pbStatus.Image != null)
          {
            this.pbStatus.Image.Dispose();
          }
          SC.ServiceName = this.currentservice;
          SC.Refresh();
          // Refresh and this read sit before the try, so a failure here reaches the caller instead
          // of being swallowed below.
          ServiceControllerStatus scs = SC.Status;
          try
          { 
            switch (scs)
            {
              case ServiceControllerStatus.Running:
              this.pbStatus.Image = Resources.run;
              this.svcStatusLabel.Text = "服务正在运行";
              break;
              case ServiceControllerStatus.Stopped:
              this.pbStatus.Image = Resources.stop;
              this.svcStatusLabel.Text = "服务已经停止";
              break;
              case ServiceControllerStatus.Paused:
              this.pbStatus.Image = Resources.pause;
              this.svcStatusLabel.Text = "服务已经暂停";
              break;
              default:
              this.pbStatus.Image = Resources.unknown;
              this.svcStatusLabel.Text = "";
              break;
            }
            // Uses the same status snapshot scs as the picture, so the buttons and the picture
            // always agree.
            UpdateButtons(scs);
            // Setting Checked from code raises CheckedChanged. SettingAutoStart marks the change
            // as the code's own, so that handler writes nothing back through WMI.
            this.SettingAutoStart = true;
            // This WMI read runs on the UI thread at each redraw. If it fails,
            // ServiceStartupIsAutomatic shows its own error box and the box is left unchecked.
            this.chkAutoStart.Checked = ServiceStartupIsAutomatic(this.currentservice);
            this.SettingAutoStart = false;
          }
          catch
          {
            // ignored for now
          }
        }
      }
    }

    /// <summary>
    /// Start is offered for stopped and paused services, because ServiceAction continues a paused
    /// one. Stop and Pause are offered only while running, and Pause only if the service allows it.
    /// Pending states disable all three.
    /// </summary>
    private void UpdateButtons(ServiceControllerStatus state)
    {
      switch (state)
      {
        case ServiceControllerStatus.Running:
        this.btnPause.Enabled = SC.CanPauseAndContinue;
        this.btnStop.Enabled = true;
        this.btnStart.Enabled = false;
        break;
        case ServiceControllerStatus.Stopped:
        this.btnPause.Enabled = false;
        this.btnStop.Enabled = false;
        this.btnStart.Enabled = true;
        break;
        case ServiceControllerStatus.Paused:
        this.btnPause.Enabled = false; 
        this.btnStop.Enabled = false;
        this.btnStart.Enabled = true;
        break;
        default:
        this.btnPause.Enabled = false; 
        this.btnStop.Enabled = false;
        this.btnStart.Enabled = false;
        break;
      }
    }

    /// <summary>
    /// The central refresh, called after polls, actions, selection changes and opening the form. It
    /// reads the current status, builds the tooltip, updates the tray menu, picks a tray icon by
    /// display name and state, and redraws the form when it is visible or starting.
    /// </summary>
    private void UpdateNotifyIcon()
    {
      if (this.currentservice != null)
      {
        SC.ServiceName = this.currentservice;
        ServiceControllerStatus state = SC.Status;
        // The display name drives the icon choice below; ServiceName itself is never matched
        // there.
        string svc = this.sl.ServiceToDisplay(this.currentservice);
        // This produces tooltip text such as "Running - \\HOST - SQL Server". NotifyIcon.Text
        // rejects strings longer than 63 characters with an ArgumentException, so it is cut there.
        string notifymessage = SC.Status+" - \\\\"+this.currentinstance+" - "+svc;
        if (notifymessage.Length > 63)
        { notifymessage = notifymessage.Substring(0, 63); }
        this.currentServiceToolStripMenuItem.Enabled = true;
        SetContextMenuText(this.currentservice);
        // A display name matching none of these cases falls to the default branch and gets the
        // same icon whatever its state.
        switch (svc)
        {
          case "SQL Server":
          case "Distributed Transaction Coordinator":
          case "Reporting Services":
          case "SSIS Service":
          case "SQL Server Browser":
            switch (state)
            {
              case ServiceControllerStatus.Running:
              notifyIcon.Icon = Resources._16_1_001; 
              break;
              case ServiceControllerStatus.Paused:
              notifyIcon.Icon = Resources._16_1_003; 
              break;
              case ServiceControllerStatus.Stopped:
              notifyIcon.Icon = Resources._16_1_002; 
              break;
              default:
              notifyIcon.Icon = Resources._16_1_005; 
              break;
            }
            break;
          case "SQL Server Agent":
            switch (state)
            {
              case ServiceControllerStatus.Running:
              notifyIcon.Icon = Resources._16_1_012; 
              break;
              case ServiceControllerStatus.Paused:
              notifyIcon.Icon = Resources._16_1_011; 
              break;
              case ServiceControllerStatus.Stopped:
              notifyIcon.Icon = Resources._16_1_010; 
              break;
              default:
              notifyIcon.Icon = Resources._16_1_005; 
              break;
            }
            break;
          case "Analysis Services":
            switch (state)
            {
              case ServiceControllerStatus.Running:
              notifyIcon.Icon = Resources._16_1_050; 
              break;
              case ServiceControllerStatus.Paused:
              notifyIcon.Icon = Resources._16_1_049; 
              break;
              case ServiceControllerStatus.Stopped:
              notifyIcon.Icon = Resources._16_1_048; 
              break;
              default:
              notifyIcon.Icon = Resources._16_1_051; 
              break;
            }
            break;
          case "Full Text Search":
            switch (state)
            {
              case ServiceControllerStatus.Running:
              notifyIcon.Icon = Resources._16_1_042; 
              break;
              case ServiceControllerStatus.Paused:
              notifyIcon.Icon = Resources._16_1_041; 
              break;
              case ServiceControllerStatus.Stopped:
              notifyIcon.Icon = Resources._16_1_040; 
              break;
              default:
              notifyIcon.Icon = Resources._16_1_043; 
              break;
            }
            break;
          default:
            notifyIcon.Icon = Resources._16_1_005; 
            break;
        }
        notifyIcon.Text = notifymessage;
        // UpdateStatusIcon repeats this visibility check; doing it here also skips the call while
        // the form is hidden.
        if (this.Visible || this.StartingUp)
        { this.UpdateStatusIcon();} 
      }
    }

    /// <summary>
    /// Checks the one per-service item whose text matches the display name and unchecks the rest.
    /// An unmatched name leaves all checks as they were. The action items are then retitled with
    /// the display name and enabled by state, following the same rules UpdateButtons applies to the
    /// buttons.
    /// </summary>
    private void SetContextMenuText(string currentservice)
    {
      string svc = this.sl.ServiceToDisplay(currentservice);
      // No refresh here, because UpdateNotifyIcon has just pointed SC at the current service
      // before calling.
      ServiceControllerStatus state = SC.Status;
      switch (svc)
      {
        case "Analysis Services":
          analysisServicesToolStripMenuItem.Checked = true;
          mSDTCToolStripMenuItem.Checked = false;
          fullTextSearchToolStripMenuItem.Checked = false;
          reportingServicesToolStripMenuItem.Checked = false;
          sQLAgentToolStripMenuItem.Checked = false;
          sQLServerToolStripMenuItem.Checked = false;
          sSISServiceToolStripMenuItem.Checked = false;
          sQLBrowserToolStripMenuItem.Checked = false;
          break;
        case "Distributed Transaction Coordinator":
          analysisServicesToolStripMenuItem.Checked = false;
          mSDTCToolStripMenuItem.Checked = true;
          fullTextSearchToolStripMenuItem.Checked = false;
          reportingServicesToolStripMenuItem.Checked = false;
          sQLAgentToolStripMenuItem.Checked = false;
          sQLServerToolStripMenuItem.Checked = false;
          sSISServiceToolStripMenuItem.Checked = false;
          sQLBrowserToolStripMenuItem.Checked = false;
          break;
        case "Reporting Services":
          analysisServicesToolStripMenuItem.Checked = false;
          mSDTCToolStripMenuItem.Checked = false;
          fullTextSearchToolStripMenuItem.Checked = false;
          reportingServicesToolStripMenuItem.Checked = true;
          sQLAgentToolStripMenuItem.Checked = false;
          sQLServerToolStripMenuItem.Checked = false;
          sSISServiceToolStripMenuItem.Checked = false;
          sQLBrowserToolStripMenuItem.Checked = false;
          break;
        case "Full Text Search":
          analysisServicesToolStripMenuItem.Checked = false;
          mSDTCToolStripMenuItem.Checked = false;
          fullTextSearchToolStripMenuItem.Checked = true;
          reportingServicesToolStripMenuItem.Checked = false;
          sQLAgentToolStripMenuItem.Checked = false;
          sQLServerToolStripMenuItem.Checked = false;
          sSISServiceToolStripMenuItem.Checked = false;
          sQLBrowserToolStripMenuItem.Checked = false;
          break;
        case "SQL Server Agent":
          analysisServicesToolStripMenuItem.Checked = false;
          mSDTCToolStripMenuItem.Checked = false;
          fullTextSearchToolStripMenuItem.Checked = false;
          reportingServicesToolStripMenuItem.Checked = false;
          sQLAgentToolStripMenuItem.Checked = true;
          sQLServerToolStripMenuItem.Checked = false;
          sSISServiceToolStripMenuItem.Checked = false;
          sQLBrowserToolStripMenuItem.Checked = false;
          break;
        case "SQL Server":
          analysisServicesToolStripMenuItem.Checked = false;
          mSDTCToolStripMenuItem.Checked = false;
          fullTextSearchToolStripMenuItem.Checked = false;
          reportingServicesToolStripMenuItem.Checked = false;
          sQLAgentToolStripMenuItem.Checked = false;
          sQLServerToolStripMenuItem.Checked = true;
          sSISServiceToolStripMenuItem.Checked = false;
          sQLBrowserToolStripMenuItem.Checked = false;
          break;
        case "SSIS Service":
          analysisServicesToolStripMenuItem.Checked = false;
          mSDTCToolStripMenuItem.Checked = false;
          fullTextSearchToolStripMenuItem.Checked = false;
          reportingServicesToolStripMenuItem.Checked = false;
          sQLAgentToolStripMenuItem.Checked = false;
          sQLServerToolStripMenuItem.Checked = false;
          sSISServiceToolStripMenuItem.Checked = true;
          sQLBrowserToolStripMenuItem.Checked = false;
          break;
        case "SQL Server Browser":
          analysisServicesToolStripMenuItem.Checked = false;
          mSDTCToolStripMenuItem.Checked = false;
          fullTextSearchToolStripMenuItem.Checked = false;
          reportingServicesToolStripMenuItem.Checked = false;
          sQLAgentToolStripMenuItem.Checked = false;
          sQLServerToolStripMenuItem.Checked = false;
          sSISServiceToolStripMenuItem.Checked = false;
          sQLBrowserToolStripMenuItem.Checked = true;
          break;
        }
      // currentinstance here is the field; only the service name arrives as a parameter.
      this.currentServiceToolStripMenuItem.Text = @"\\"+currentinstance+" 上的当前服务";
      this.serviceStartToolStripMenuItem.Text = svc+" - 启动";
      this.serviceStopToolStripMenuItem.Text = svc+" - 停止";
      this.servicePauseToolStripMenuItem.Text = svc+" - 暂停";

      if (state == ServiceControllerStatus.Running)
      {
        this.serviceStartToolStripMenuItem.Enabled = false;
        if (SC.CanPauseAndContinue)
        {
          this.servicePauseToolStripMenuItem.Enabled = true;
        } 
        else
        {
          this.servicePauseToolStripMenuItem.Enabled = false;
        }
        this.serviceStopToolStripMenuItem.Enabled = true;
      }
      else if (state == ServiceControllerStatus.Stopped)
      {
        serviceStartToolStripMenuItem.Enabled = true;
        servicePauseToolStripMenuItem.Enabled = false;
        serviceStopToolStripMenuItem.Enabled = false;
      }
      else if (state == ServiceControllerStatus.Paused)
      {
        this.serviceStartToolStripMenuItem.Enabled = true;
        this.servicePauseToolStripMenuItem.Enabled = false;
        this.serviceStopToolStripMenuItem.Enabled = false;
      }
      else
      {
        this.serviceStartToolStripMenuItem.Enabled = false;
        this.servicePauseToolStripMenuItem.Enabled = false;
        this.serviceStopToolStripMenuItem.Enabled = false;
      }
    }

    /// <summary>
    /// Counts the regex matches of regexStr in str, so "A,B,C" with "," yields 2. The pattern is
    /// treated as a regex, so characters such as a dot match more than themselves.
    /// </summary>
    private static int CountStrings(string str, string regexStr)
    {
      Regex r = new Regex(regexStr);
      return r.Matches(str).Count;
    }

    private void btnRefresh_Click(object sender, System.EventArgs e)
    {
      // Polling stops during the rebuild, so a tick cannot start a worker while the lists and
      // fields are being replaced.
      ServiceStatusTimer.Enabled = false;
      this.RefreshingServices = true;
      // The current instance and service are kept by name before repopulating, because
      // PopulateComboBoxes moves the selection back to the defaults. Their indices are then found
      // in the refreshed lists.
      string instance = this.currentinstance;
      // The service is kept by its display name, because FindStringExact searches the
      // DisplayMember text.
      string service = this.sl.ServiceToDisplay(this.currentservice);
      PopulateComboBoxes();
      // RefreshingServices is cleared before reselecting, so setting SelectedIndex below runs the
      // combo handlers as usual, and they update the fields and the tray.
      this.RefreshingServices = false;
      this.cmbInstance.SelectedIndex = this.cmbInstance.FindStringExact(instance);
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(service);
      ServiceStatusTimer.Enabled = true;
      System.Windows.Forms.Application.DoEvents();
    }

    private void btnStart_Click(object sender, System.EventArgs e)
    {
      // The tray menu also calls this handler while the form is hidden; the marquee is shown only
      // when there is a window to show it in.
      if (this.Visible)
      {
        this.ServiceActionProgressBar.Enabled = true;
        ServiceActionProgressBar.Visible = true;
      }
      this.svcStatusLabel.Text = "正在启动服务";
      // Disabling the buttons and tray action items first keeps a second request from reaching
      // RunWorkerAsync, which throws while the worker is busy.
      // ServiceActionWorker_RunWorkerCompleted re-enables them.
      EnableAllControls(false);
      this.ServiceActionWorker.RunWorkerAsync(START);
      System.Windows.Forms.Application.DoEvents();
    }

    private void btnStop_Click(object sender, System.EventArgs e)
    {
      if (this.Visible)
      {
        this.ServiceActionProgressBar.Enabled = true;
        ServiceActionProgressBar.Visible = true;
      }
      this.svcStatusLabel.Text = "正在停止服务";
      EnableAllControls(false);
      // Same sequence as btnStart_Click, with STOP as the action.
      this.ServiceActionWorker.RunWorkerAsync(STOP);
      System.Windows.Forms.Application.DoEvents();
    }

    private void btnPause_Click(object sender, System.EventArgs e)
    {
      if (this.Visible)
      {
        this.ServiceActionProgressBar.Enabled = true;
        ServiceActionProgressBar.Visible = true;
      }
      this.svcStatusLabel.Text = "正在暂停服务";
      EnableAllControls(false);
      // Same sequence as btnStart_Click, with PAUSE as the action.
      this.ServiceActionWorker.RunWorkerAsync(PAUSE);
      System.Windows.Forms.Application.DoEvents();
    }

    /// <summary>
    /// Ignored during startup and refresh, and when the selection already equals currentinstance.
    /// Otherwise it rebinds the service combo for the new instance and picks defaultservice or the
    /// first entry. It then updates currentinstance, the instance menu check, the per-service menu
    /// and the tray.
    /// </summary>
    private void cmbInstance_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (!(this.StartingUp || this.RefreshingServices))
      {
        string newinstance = this.cmbInstance.SelectedValue.ToString();
        if (newinstance != this.currentinstance) 
        {
          // Set before the service list is rebound, so cmbService_SelectedIndexChanged, the
          // auto-start handler and timer ticks ignore the intermediate selections while
          // currentinstance still names the old instance.
          this.ChangingInstance = true;
          //reset the sources of the comboboxes
          //...the [ .DataSource = null; ] unbinds the object
          this.cmbService.DataSource = null;
          //...the [.Items.clear() ] clears the available selection
          this.cmbService.Items.Clear();
          this.cmbService.DataSource = this.sl.Services(newinstance);
          this.cmbService.DisplayMember = "DisplayName";
          this.cmbService.ValueMember = "ServiceName";
          if ( this.cmbService.Items.Count > 0)
          {
            if (this.defaultservice != null)
            {
              int i = this.cmbService.FindStringExact(this.defaultservice);
              if (i > -1)
              { this.cmbService.SelectedIndex = i;}
              else 
              { this.cmbService.SelectedIndex = 0; }
            } 
            this.currentservice = this.cmbService.SelectedValue.ToString();
          }
          // Changed only after the service list is rebound, and SetInstanceToolBarCheck reads it
          // on the next line.
          this.currentinstance = newinstance;
          SetInstanceToolBarCheck();
          // Cleared before UpdateNotifyIcon. The auto-start box that UpdateNotifyIcon may set is
          // guarded separately by SettingAutoStart.
          this.ChangingInstance = false;
          SetToolBarMenu();
          UpdateNotifyIcon();
        }
      }
    }

    /// <summary>
    /// Ignored while code is changing the lists. Otherwise a new ServiceName value becomes
    /// currentservice and the tray and form are redrawn. Reselecting the same service does nothing.
    /// </summary>
    private void cmbService_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (!(this.StartingUp || this.RefreshingServices || this.ChangingInstance))
      {  
        string s = this.cmbService.SelectedValue.ToString();
        if (s != null)
        {
          if (s != this.currentservice)
          {
            this.currentservice = s;
            UpdateNotifyIcon();
          }
        }
      }
    }

    /// <summary>
    /// Any close other than a system shutdown, or one after Exit has set OkToClose, is cancelled
    /// and turned into a hide. The title bar close button therefore sends the application back to
    /// the tray.
    /// </summary>
    private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      if (e.CloseReason == System.Windows.Forms.CloseReason.WindowsShutDown)
      {
        OkToClose = true;
      }
      if (!OkToClose)
      {
        e.Cancel = true;
        this.Hide();
      }
    }

    /// <summary>
    /// Also wired to the tray icon's double-click. A visible but minimized window is only restored;
    /// otherwise the form is shown and restored. UpdateNotifyIcon then runs with Visible true, so
    /// the status picture and buttons are current when the window appears.
    /// </summary>
    private void openMenuItem_Click(object sender, System.EventArgs e)
    {
      if (FormWindowState.Minimized == this.WindowState && this.Visible)
      {
        this.WindowState = FormWindowState.Normal;
      }
      else
      {
        Show();
        WindowState = FormWindowState.Normal;
      }
      this.UpdateNotifyIcon();
      System.Windows.Forms.Application.DoEvents();
    }

    private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      try 
      {
        // force OkToClose to true so the form doesn't get hidden instead.
        OkToClose = true;
        // Tidy up everything
        this.ServiceStatusTimer.Enabled = false;
        // Polling is stopped before the workers are disposed, so no tick can start one during
        // shutdown. Application.Exit in finally runs whether or not any of this throws.
        this.ServiceStatusWorker.Dispose();
        this.ServiceActionWorker.Dispose();
        Close();
      }
      // add a catch to deal with utter disposal failures (so the app also never crashes!)
      catch // no (Exception ex) we don't care what the error is, just that there is one!
      {
        // we don't need to do anything - as the user has exited and all this is just tidying up
      }
      finally
      {
        Application.Exit();
      }
    }

    private void serviceStartToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      // The tray action items reuse the button handlers, so both paths share the same disabling,
      // marquee and worker start.
      this.btnStart_Click(sender,e);
    }

    private void servicePauseToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      this.btnPause_Click(sender, e);
    }

    private void serviceStopToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      this.btnStop_Click(sender, e);
    }


    /// <summary>
    /// Each per-service item selects the combo row whose display text equals its own text. That
    /// change raises cmbService_SelectedIndexChanged, which updates currentservice and the tray,
    /// and SetContextMenuText then sets the checks again by display name.
    /// </summary>
    private void analysisServicesToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      analysisServicesToolStripMenuItem.Checked = true;
      // The menu text is matched exactly against the display names in the service combo.
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.analysisServicesToolStripMenuItem.Text);
    }

    private void fullTextSearchToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      fullTextSearchToolStripMenuItem.Checked = true;
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.fullTextSearchToolStripMenuItem.Text);
    }

    private void mSDTCToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      mSDTCToolStripMenuItem.Checked = true;
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.mSDTCToolStripMenuItem.Text);
    }

    private void reportingServicesToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      reportingServicesToolStripMenuItem.Checked = true;
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.reportingServicesToolStripMenuItem.Text);
    }

    private void sQLAgentToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      sQLAgentToolStripMenuItem.Checked = true;
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.sQLAgentToolStripMenuItem.Text);
    }

    private void sQLServerToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      sQLServerToolStripMenuItem.Checked = true;
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.sQLServerToolStripMenuItem.Text);
    }

    /// <summary>
    /// Same pattern as the other per-service items, keyed on this item's text.
    /// </summary>
    private void sSISServiceToolStripMenuItem_Click(object sender, EventArgs e)
    {
      sSISServiceToolStripMenuItem.Checked = true;
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.sSISServiceToolStripMenuItem.Text);
    }
    
    private void sQLBrowserToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      sQLBrowserToolStripMenuItem.Checked = true;
      this.cmbService.SelectedIndex = this.cmbService.FindStringExact(this.sQLBrowserToolStripMenuItem.Text);
    }

    private void chkAutoStart_CheckedChanged(object sender, System.EventArgs e)
    {
      // StartingUp, ChangingInstance and SettingAutoStart mark changes made by code rather than
      // by the user. Only user clicks reach SetServiceStartupType.
      if (!(this.StartingUp || this.ChangingInstance || this.SettingAutoStart))
      {
        // The new state is written to the service straight away through WMI: checked becomes
        // Automatic and unchecked becomes Manual.
        if (this.chkAutoStart.CheckState == CheckState.Checked)
        {
          this.SetServiceStartupType(this.currentservice,STARTUP_AUTOMATIC);
        } 
        else
        {
          this.SetServiceStartupType(this.currentservice,STARTUP_MAN);
        }
      }
    }

    /// <summary>
    /// Shared by every item that SetInstanceToolBarText creates; sender is the item clicked. Its
    /// text is looked up in the instance combo, and the resulting selection change runs
    /// cmbInstance_SelectedIndexChanged, which performs the actual switch.
    /// </summary>
    private void instanceToolStripMenuItem_Click(object sender, System.EventArgs e)
    {
      ClearSelectedInstanceItem();
      MenuItem instance = (MenuItem)sender;
      instance.Checked = true;
      this.cmbInstance.SelectedIndex = this.cmbInstance.FindStringExact(instance.Text);
    }

    private void ctxMenu_Popup(object sender, System.EventArgs e)
    {
    }
    #endregion
    #region Dispose
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          // Disposes the tool tip, tray icon and timer that InitializeComponent created with this
          // container.
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    #endregion
    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this.label1 = new System.Windows.Forms.Label();
      this.cmbInstance = new System.Windows.Forms.ComboBox();
      this.cmbService = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.btnRefresh = new System.Windows.Forms.Button();
      this.pbStatus = new System.Windows.Forms.PictureBox();
      this.btnStart = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.btnPause = new System.Windows.Forms.Button();
      this.label5 = new System.Windows.Forms.Label();
      this.btnStop = new System.Windows.Forms.Button();
      this.ServicestatusStrip = new System.Windows.Forms.StatusStrip();
      this.svcStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.ServiceActionProgressBar = new System.Windows.Forms.ToolStripProgressBar();
      this.txtToolTip = new System.Windows.Forms.ToolTip(this.components);
      this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
      this.ctxMenu = new System.Windows.Forms.ContextMenu();
      this.openMenuItem = new System.Windows.Forms.MenuItem();
      this.CurrentInstancetoolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.currentServiceToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.analysisServicesToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.fullTextSearchToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.mSDTCToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.reportingServicesToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.sQLAgentToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.sQLBrowserToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.sQLServerToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.sSISServiceToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.toolStripSeparator1 = new System.Windows.Forms.MenuItem();
      this.serviceStartToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.servicePauseToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.serviceStopToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.toolStripSeparator2 = new System.Windows.Forms.MenuItem();
      this.exitToolStripMenuItem = new System.Windows.Forms.MenuItem();
      this.chkAutoStart = new System.Windows.Forms.CheckBox();
      this.SC = new System.ServiceProcess.ServiceController();
      this.ServiceStatusWorker = new System.ComponentModel.BackgroundWorker();
      this.ServiceActionWorker = new System.ComponentModel.BackgroundWorker();
      this.ServiceStatusTimer = new System.Windows.Forms.Timer(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.pbStatus)).BeginInit();
      this.ServicestatusStrip.SuspendLayout();
      this.SuspendLayout();
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(12, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(47, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "服务器:";
      this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

      this.cmbInstance.DropDownStyle = ComboBoxStyle.DropDownList;

      this.cmbInstance.FormattingEnabled = true;
      this.cmbInstance.Location = new System.Drawing.Point(75, 9);
      this.cmbInstance.Name = "cmbInstance";
      this.cmbInstance.Size = new System.Drawing.Size(201, 21);
      this.cmbInstance.TabIndex = 1;
      this.cmbInstance.SelectedIndexChanged += new System.EventHandler(this.cmbInstance_SelectedIndexChanged);

      this.cmbService.DropDownStyle = ComboBoxStyle.DropDownList;

      this.cmbService.FormattingEnabled = true;
      this.cmbService.Location = new System.Drawing.Point(75, 36);
      this.cmbService.Name = "cmbService";
      this.cmbService.Size = new System.Drawing.Size(201, 21);
      this.cmbService.TabIndex = 3;
      this.cmbService.SelectedIndexChanged += new System.EventHandler(this.cmbService_SelectedIndexChanged);
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(12, 39);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(35, 13);
      this.label2.TabIndex = 2;
      this.label2.Text = "服务:";
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnRefresh.Location = new System.Drawing.Point(75, 63);
      this.btnRefresh.Name = "btnRefresh";
      this.btnRefresh.Size = new System.Drawing.Size(201, 23);
      this.btnRefresh.TabIndex = 4;
      this.btnRefresh.Text = "刷新服务";
      this.btnRefresh.UseVisualStyleBackColor = true;
      this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
      this.pbStatus.Image = global::SQL2005_Service_Manager.Properties.Resources.unknown;
      this.pbStatus.Location = new System.Drawing.Point(15, 118);
      this.pbStatus.Name = "pbStatus";
      this.pbStatus.Size = new System.Drawing.Size(50, 50);
      this.pbStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.pbStatus.TabIndex = 5;
      this.pbStatus.TabStop = false;
      this.btnStart.Image = ((System.Drawing.Image)(resources.GetObject("btnStart.Image")));
      this.btnStart.Location = new System.Drawing.Point(89, 101);
      this.btnStart.Name = "btnStart";
      this.btnStart.Size = new System.Drawing.Size(30, 23);
      this.btnStart.TabIndex = 6;
      this.btnStart.UseVisualStyleBackColor = true;
      this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(134, 106);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(59, 13);
      this.label3.TabIndex = 7;
      this.label3.Text = "开始/继续";
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(134, 135);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(31, 13);
      this.label4.TabIndex = 9;
      this.label4.Text = "暂停";
      this.btnPause.Image = ((System.Drawing.Image)(resources.GetObject("btnPause.Image")));
      this.btnPause.Location = new System.Drawing.Point(89, 130);
      this.btnPause.Name = "btnPause";
      this.btnPause.Size = new System.Drawing.Size(30, 23);
      this.btnPause.TabIndex = 8;
      this.btnPause.UseVisualStyleBackColor = true;
      this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(134, 164);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(31, 13);
      this.label5.TabIndex = 11;
      this.label5.Text = "停止";
      this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
      this.btnStop.Location = new System.Drawing.Point(89, 159);
      this.btnStop.Name = "btnStop";
      this.btnStop.Size = new System.Drawing.Size(30, 23);
      this.btnStop.TabIndex = 10;
      this.btnStop.UseVisualStyleBackColor = true;
      this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
      this.ServicestatusStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
      this.ServicestatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.svcStatusLabel,
            this.ServiceActionProgressBar});
      this.ServicestatusStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
      this.ServicestatusStrip.Location = new System.Drawing.Point(0, 225);
      this.ServicestatusStrip.Name = "ServicestatusStrip";
      this.ServicestatusStrip.Size = new System.Drawing.Size(288, 21);
      this.ServicestatusStrip.SizingGrip = false;
      this.ServicestatusStrip.TabIndex = 12;
      this.ServicestatusStrip.Text = "statusStrip1";
      this.svcStatusLabel.AutoSize = false;
      this.svcStatusLabel.Name = "svcStatusLabel";
      this.svcStatusLabel.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
      this.svcStatusLabel.Size = new System.Drawing.Size(100, 16);
      this.svcStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.ServiceActionProgressBar.Maximum = 140;
      this.ServiceActionProgressBar.Name = "ServiceActionProgressBar";
      this.ServiceActionProgressBar.Size = new System.Drawing.Size(140, 15);
      this.ServiceActionProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
      this.ServiceActionProgressBar.Visible = false;
      this.notifyIcon.ContextMenu = this.ctxMenu;

      this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
      this.notifyIcon.Visible = true;
      this.notifyIcon.DoubleClick += new System.EventHandler(this.openMenuItem_Click);
      this.ctxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.openMenuItem,
            this.CurrentInstancetoolStripMenuItem,
            this.currentServiceToolStripMenuItem,
            this.toolStripSeparator1,
            this.serviceStartToolStripMenuItem,
            this.servicePauseToolStripMenuItem,
            this.serviceStopToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
      this.ctxMenu.Popup += new System.EventHandler(this.ctxMenu_Popup);
      this.openMenuItem.Index = 0;
      this.openMenuItem.Text = "打开 SQL Server 2005 服务管理器";
      this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);

      this.CurrentInstancetoolStripMenuItem.Index = 1;
      this.CurrentInstancetoolStripMenuItem.Text = "当前服务器";
      this.currentServiceToolStripMenuItem.Index = 2;
      this.currentServiceToolStripMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.analysisServicesToolStripMenuItem,
            this.fullTextSearchToolStripMenuItem,
            this.mSDTCToolStripMenuItem,
            this.reportingServicesToolStripMenuItem,
            this.sQLAgentToolStripMenuItem,
            this.sQLBrowserToolStripMenuItem,
            this.sQLServerToolStripMenuItem,
            this.sSISServiceToolStripMenuItem});
      this.currentServiceToolStripMenuItem.Text = "当前服务";
      this.analysisServicesToolStripMenuItem.Index = 0;
      this.analysisServicesToolStripMenuItem.Text = "Analysis Services";
      this.analysisServicesToolStripMenuItem.Click += new System.EventHandler(this.analysisServicesToolStripMenuItem_Click);
      this.fullTextSearchToolStripMenuItem.Index = 1;
      this.fullTextSearchToolStripMenuItem.Text = "Full Text Search";
      this.fullTextSearchToolStripMenuItem.Click += new System.EventHandler(this.fullTextSearchToolStripMenuItem_Click);
      this.mSDTCToolStripMenuItem.Index = 2;
      this.mSDTCToolStripMenuItem.Text = "Distributed Transaction Coordinator";
      this.mSDTCToolStripMenuItem.Click += new System.EventHandler(this.mSDTCToolStripMenuItem_Click);
      this.reportingServicesToolStripMenuItem.Index = 3;
      this.reportingServicesToolStripMenuItem.Text = "Reporting Services";
      this.reportingServicesToolStripMenuItem.Click += new System.EventHandler(this.reportingServicesToolStripMenuItem_Click);
      this.sQLAgentToolStripMenuItem.Index = 4;
      this.sQLAgentToolStripMenuItem.Text = "SQL Server Agent";
      this.sQLAgentToolStripMenuItem.Click += new System.EventHandler(this.sQLAgentToolStripMenuItem_Click);
      this.sQLBrowserToolStripMenuItem.Index = 5;
      this.sQLBrowserToolStripMenuItem.Text = "SQL Server Browser";
      this.sQLBrowserToolStripMenuItem.Click += new EventHandler(this.sQLBrowserToolStripMenuItem_Click);
      this.sQLServerToolStripMenuItem.Index = 6;
      this.sQLServerToolStripMenuItem.Text = "SQL Server";
      this.sQLServerToolStripMenuItem.Click += new System.EventHandler(this.sQLServerToolStripMenuItem_Click);
      this.sSISServiceToolStripMenuItem.Index = 7;
      this.sSISServiceToolStripMenuItem.Text = "SSIS Service";
      this.sSISServiceToolStripMenuItem.Click += new System.EventHandler(this.sSISServiceToolStripMenuItem_Click);
      this.toolStripSeparator1.Index = 3;
      this.toolStripSeparator1.Text = "-";
      this.serviceStartToolStripMenuItem.Index = 4;
      this.serviceStartToolStripMenuItem.Text = "服务 - 开始";
      this.serviceStartToolStripMenuItem.Click += new System.EventHandler(this.serviceStartToolStripMenuItem_Click);
      this.servicePauseToolStripMenuItem.Index = 5;
      this.servicePauseToolStripMenuItem.Text = "服务 - 暂停";
      this.servicePauseToolStripMenuItem.Click += new System.EventHandler(this.servicePauseToolStripMenuItem_Click);
      this.serviceStopToolStripMenuItem.Index = 6;
      this.serviceStopToolStripMenuItem.Text = "服务 - 停止";
      this.serviceStopToolStripMenuItem.Click += new System.EventHandler(this.serviceStopToolStripMenuItem_Click);
      this.toolStripSeparator2.Index = 7;
      this.toolStripSeparator2.Text = "-";
      this.exitToolStripMenuItem.Index = 8;
      this.exitToolStripMenuItem.Text = "退出";
      this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
      this.chkAutoStart.Location = new System.Drawing.Point(15, 190);
      this.chkAutoStart.Name = "chkAutoStart";
      this.chkAutoStart.Size = new System.Drawing.Size(198, 20);
      this.chkAutoStart.TabIndex = 14;
      this.chkAutoStart.Text = "当启动 OS 的时候自动启动服务";
      this.chkAutoStart.TextAlign = System.Drawing.ContentAlignment.TopLeft;
      this.chkAutoStart.UseVisualStyleBackColor = true;
      this.chkAutoStart.CheckedChanged += new System.EventHandler(this.chkAutoStart_CheckedChanged);
      this.ServiceStatusWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ServiceStatusWorker_DoWork);
      this.ServiceStatusWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ServiceStatusWorker_RunWorkerCompleted);
      this.ServiceActionWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ServiceActionWorker_DoWork);
      this.ServiceActionWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ServiceActionWorker_RunWorkerCompleted);
      this.ServiceStatusTimer.Tick += new System.EventHandler(this.ServiceStatusTimer_Tick);
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(288, 246);
      this.Controls.Add(this.ServicestatusStrip);
      this.Controls.Add(this.chkAutoStart);
      this.Controls.Add(this.pbStatus);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.btnStop);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.btnPause);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.btnStart);
      this.Controls.Add(this.btnRefresh);
      this.Controls.Add(this.cmbService);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.cmbInstance);
      this.Controls.Add(this.label1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MaximumSize = new System.Drawing.Size(296, 273);
      this.MinimumSize = new System.Drawing.Size(296, 273);
      this.Name = "MainForm";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "SQL Server 2005 服务管理器";
      this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.pbStatus)).EndInit();
      this.ServicestatusStrip.ResumeLayout(false);
      this.ServicestatusStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }

}

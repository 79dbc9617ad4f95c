	/*
	 * Main window that lists the saved alarms from AlarmsConfig.xml, which sits beside the
	 * executable, and schedules the next one to ring. Each change (new, edit, delete, or switching
	 * off a one-off alarm that has fired) rewrites that XML file and then calls FetchAlarmData.
	 * FetchAlarmData reloads the list and calls GetNextNotificationInfo. That method finds the
	 * soonest enabled alarm for today and, if it is within the hour, arms timerNotify to fire one
	 * minute early. timerNotify_Tick then asks the system to launch SDAlarmExec.exe at the alarm
	 * minute, and timerAlarm repeats the search at least hourly and just after midnight.
	 */
	namespace SmartAlarm
	{
	using System;
	using System.Drawing;
	using System.Data;
	using System.IO;
	using System.Windows.Forms;
using System.Reflection;	
		
	public class MainWin : System.Windows.Forms.Form
	{
		/// <summary>
		/// Full path of the first module with its file name removed, which leaves the folder
		/// including its trailing separator; ConfigFile replaces the name with AlarmsConfig.xml
		/// instead.
		/// </summary>
		private string AppPath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName.Replace(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].Name,"");
		private string ConfigFile = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName.Replace(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].Name,"AlarmsConfig.xml");
		private int MilliSecondsPerHour = 3600000;
		/// <summary>
		/// ID of the alarm that timerNotify is armed for, where 0 means none.
		/// </summary>
		private int nextAlarmUp = 0;
		/// <summary>
		/// Launch time last handed to the system; the next-alarm search skips alarms before it, so
		/// the alarm just scheduled is not picked again. MinValue means it has no effect until the
		/// first launch.
		/// </summary>
		private DateTime runAppTime = DateTime.MinValue;

		#region " Controls "

		private System.Windows.Forms.MainMenu mainAppMenu;
		private System.Windows.Forms.MenuItem mnuNew1;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuNew2;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.ListView lstAlarms;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.MenuItem mnuEdit;
		private System.Windows.Forms.Timer timerNotify;
		private System.Windows.Forms.Timer timerAlarm;
    
		#endregion " Controls "

		public MainWin()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region " Windows Form Designer generated code "

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.timerAlarm = new System.Windows.Forms.Timer();
			this.lstAlarms = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.mainAppMenu = new System.Windows.Forms.MainMenu();
			this.mnuNew1 = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuNew2 = new System.Windows.Forms.MenuItem();
			this.mnuEdit = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.timerNotify = new System.Windows.Forms.Timer();
			// 
			// timerAlarm
			this.timerAlarm.Tick += new System.EventHandler(this.timerAlarm_Tick);
			// 
			// lstAlarms
			// 
			this.lstAlarms.Columns.Add(this.columnHeader1);
			this.lstAlarms.Location = new System.Drawing.Point(8, 8);
			this.lstAlarms.Size = new System.Drawing.Size(144, 160);
			this.lstAlarms.View = System.Windows.Forms.View.Details;
			this.lstAlarms.ItemActivate += new System.EventHandler(this.lstAlarms_ItemActivate);
			this.lstAlarms.SelectedIndexChanged += new System.EventHandler(this.lstAlarms_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Alarms";
			this.columnHeader1.Width = 140;
			// 
			// mainAppMenu
			// 
			this.mainAppMenu.MenuItems.Add(this.mnuNew1);
			this.mainAppMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuNew1
			// 
			this.mnuNew1.Text = "New";
			this.mnuNew1.Click += new System.EventHandler(this.mnuNew1_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuNew2);
			this.mnuMenu.MenuItems.Add(this.mnuEdit);
			this.mnuMenu.MenuItems.Add(this.mnuDelete);
			this.mnuMenu.MenuItems.Add(this.mnuExit);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuNew2
			// 
			this.mnuNew2.Text = "New";
			this.mnuNew2.Click += new System.EventHandler(this.mnuNew2_Click);
			// 
			// mnuEdit
			// 
			this.mnuEdit.Text = "Edit";
			this.mnuEdit.Click += new System.EventHandler(this.mnuEdit_Click);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// timerNotify
			// 
			this.timerNotify.Interval = 600000;
			this.timerNotify.Tick += new System.EventHandler(this.timerNotify_Tick);
			// 
			// MainWin
			// 
			this.BackColor = Color.WhiteSmoke;
			this.Controls.Add(this.lstAlarms);
			this.Menu = this.mainAppMenu;
			this.Text = "Smart Alarms";
			this.Load += new System.EventHandler(this.MainWin_Load);
		}
		#endregion

		static void Main() 
		{
			Application.Run(new MainWin());
		}

		private void mnuNew1_Click(object sender, System.EventArgs e)
		{
			this.ExecuteNew();
		}

		private void mnuNew2_Click(object sender, System.EventArgs e)
		{
			this.ExecuteNew();
		}

		private void MainWin_Load(object sender, System.EventArgs e)
		{
			// Stretch the list so that its left margin is repeated on the right.
			this.lstAlarms.Width = this.ClientSize.Width - (2* this.lstAlarms.Left);
			this.timerAlarm.Interval = this.MilliSecondsPerHour;
			this.timerAlarm.Enabled = true;
			this.FetchAlarmData();
			// Edit and Delete stay off until an item is selected, when
			// lstAlarms_SelectedIndexChanged turns them on.
			this.mnuEdit.Enabled = false;
			this.mnuDelete.Enabled = false;
		}

		private void ExecuteNew()
		{
			frmAlarmOptions newAlarm = new frmAlarmOptions();
			// ShowDialog blocks until the options form closes, and by then the form may have
			// written the XML, so the list is reloaded afterwards.
			newAlarm.ShowDialog();
			this.FetchAlarmData();
		}

		private void ExecuteUpdate(int ID)
		{
			frmAlarmOptions newAlarm = new frmAlarmOptions();
			// A nonzero ID makes the options form load that row and overwrite it instead of adding
			// a new one.
			newAlarm.ID = ID;
			newAlarm.ShowDialog();
			this.FetchAlarmData();
		}

		private void ExecuteDelete(int ID)
		{
			DataSet ds = new DataSet();
			if(File.Exists(this.ConfigFile))
			{
				ds.ReadXml(ConfigFile);
				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					if(Convert.ToInt32(dr["ID"]) == ID)
					{
						// Breaking right after the removal ends the loop before the changed row
						// collection is enumerated again; the whole file is then rewritten.
						ds.Tables[0].Rows.Remove(dr);
						ds.AcceptChanges();
						ds.WriteXml(ConfigFile);
						break;
					}
				}
			}
			this.FetchAlarmData();
		}

		private void ExecuteDisable()
		{
			DataSet ds = new DataSet();
			if(File.Exists(this.ConfigFile) && nextAlarmUp != 0)
			{
				ds.ReadXml(ConfigFile);
				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					// Only a one-off alarm is switched off once it has been scheduled; recurring
					// ones stay enabled for their next day.
					if(Convert.ToInt32(dr["ID"]) == nextAlarmUp && !Convert.ToBoolean(dr["Recurring"]))
					{
						dr["Enabled"] = false;
						ds.AcceptChanges();
						ds.WriteXml(ConfigFile);
						break;
					}
				}
			}
			nextAlarmUp = 0;
			this.FetchAlarmData();
		}

		private void FetchAlarmData()
		{
			this.lstAlarms.Items.Clear();

			DataSet ds = new DataSet();
			if(File.Exists(this.ConfigFile))
			{
				ds.ReadXml(ConfigFile);
				if(ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
				{
					foreach(DataRow dr in ds.Tables[0].Rows)
					{
						// The item text "Alarm <ID>" is the only link back to the row; the menu
						// and activate handlers strip "Alarm " to recover the ID.
						this.lstAlarms.Items.Add(new ListViewItem("Alarm " +Convert.ToString(dr["ID"])));
					}
				}
			}
			GetNextNotificationInfo();
		}
		private void lstAlarms_ItemActivate(object sender, System.EventArgs e)
		{
			if(lstAlarms.SelectedIndices.Count == 1)
			{
				foreach(ListViewItem lvItem in this.lstAlarms.Items)
				{
					if(this.lstAlarms.SelectedIndices.Contains(lvItem.Index))
					{
						this.ExecuteUpdate(Convert.ToInt32(lvItem.Text.Replace("Alarm ","")));
						break;
					}
				}
			}
		}
		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			if(lstAlarms.SelectedIndices.Count == 1)
			{
				foreach(ListViewItem lvItem in this.lstAlarms.Items)
				{
					if(this.lstAlarms.SelectedIndices.Contains(lvItem.Index))
					{
						this.ExecuteDelete(Convert.ToInt32(lvItem.Text.Replace("Alarm ","")));
						break;
					}
				}
			}
		}

		private void lstAlarms_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(this.lstAlarms.SelectedIndices.Count > 0)
			{
				this.mnuEdit.Enabled = true;
				this.mnuDelete.Enabled = true;
			}
		}

		private void timerAlarm_Tick(object sender, System.EventArgs e)
		{
			this.GetNextNotificationInfo();
		}

		private void GetNextNotificationInfo()
		{
			nextAlarmUp = 0;
			timerNotify.Enabled = false;
			// The next check comes in an hour, or just after midnight if that is sooner. At 23:30
			// the interval is 1,800,001 ms, so the search runs again on the new day.
			timerAlarm.Interval = (int)Math.Min(MilliSecondsPerHour, (DateTime.Today.AddDays(1) - DateTime.Now).TotalMilliseconds + 1);
			DataSet ds = new DataSet();
			if(File.Exists(this.ConfigFile))
			{
				ds.ReadXml(ConfigFile);
				if(ds.Tables.Count != 0 && ds.Tables[0].Rows.Count != 0)
				{
					// Computed Int64 copy of TimeInTicks, so the filter and sort compare numbers
					// even though the file is read without a schema.
					ds.Tables[0].Columns.Add("Ticks", System.Type.GetType("System.Int64"), "Convert(TimeInTicks, 'System.Int64')");
					DateTime rightNow = DateTime.Now;
					long currTimeTicks = rightNow.TimeOfDay.Ticks;
					int dayOfWeek = (int)rightNow.DayOfWeek;

					// Selects enabled alarms at or after the later of now and runAppTime, whose
					// day list contains today's DayOfWeek number (Sunday 0 to Saturday 6),
					// earliest first.
					string find = "Enabled = true AND Ticks >= " + Math.Max(currTimeTicks, (runAppTime - rightNow.Date).Ticks) +
						" AND Days LIKE '%" + Convert.ToString(dayOfWeek) + "%'";
					string sort = "Ticks ASC";
					DataRow[] selRow = ds.Tables[0].Select(find,sort);
					if(selRow.Length > 0)
					{
						DataRow dr = selRow[0];
						long alarmTime = Convert.ToInt64( dr["TimeInTicks"]);
						if(alarmTime > currTimeTicks)
						{
							TimeSpan tsTime = new TimeSpan(Convert.ToInt64( dr["TimeInTicks"]));
							TimeSpan tsDiffTime = (tsTime - rightNow.TimeOfDay);
							// Only an alarm less than an hour away is armed; a later one is picked
							// up by a following timerAlarm tick.
							if(tsDiffTime.TotalSeconds < (60 * 60))
							{
								nextAlarmUp = Convert.ToInt32(dr["ID"]);
								// Fire one minute early so the launch can be registered for the
								// alarm minute. An alarm at 07:00 seen at 06:30 gives 1,800,000 −
								// 60,000 = 1,740,000 ms, ticking at 06:59; an alarm under a minute
								// away gives 1 ms.
								timerNotify.Interval = Math.Max(1, Convert.ToInt32(tsDiffTime.TotalMilliseconds - 60000));
								timerNotify.Enabled = true;
							}
							else
							{
								nextAlarmUp = 0;
								timerNotify.Enabled = false;
							}
						}
					}
				}
			}
		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
            this.Close();
		}

		private void timerNotify_Tick(object sender, System.EventArgs e)
		{
			// Stop the timer first so it does not repeat; the search below re-arms it for the next
			// alarm.
			timerNotify.Enabled = false;
			runAppTime = DateTime.Now.AddMinutes(1);
			// Registers SDAlarmExec.exe from the application folder to be started by the system
			// one minute from now.
			OpenNETCF.Win32.Notify.Notify.RunAppAtTime(AppPath + "SDAlarmExec.exe",
				runAppTime);
			ExecuteDisable();
			GetNextNotificationInfo();
		}

		private void mnuEdit_Click(object sender, System.EventArgs e)
		{
			if(lstAlarms.SelectedIndices.Count == 1)
			{
				foreach(ListViewItem lvItem in this.lstAlarms.Items)
				{
					if(this.lstAlarms.SelectedIndices.Contains(lvItem.Index))
					{
						this.ExecuteUpdate(Convert.ToInt32(lvItem.Text.Replace("Alarm ","")));
						break;
					}
				}
			}
		}

	}
}

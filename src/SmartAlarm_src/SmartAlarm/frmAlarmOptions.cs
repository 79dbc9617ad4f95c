/*
 * Dialog for creating or editing one alarm row in AlarmsConfig.xml. The caller leaves ID at 0 for
 * a new alarm, or sets it beforehand to edit an existing one; on load, a positive ID fills the
 * checkboxes and time from the matching row. OK checks that a day is chosen, then writes the row
 * with days encoded by GetDays as DayOfWeek numbers and the time as ticks since midnight, and
 * rewrites the whole file. The controls sit on a panel taller than the form, and each control's
 * GotFocus handler calls SetScrollPosition to shift the panel so the focused control is in view.
 */
namespace SmartAlarm
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Data;
	using System.Windows.Forms;
	using System.Reflection;
	using System.IO;
	
	public class frmAlarmOptions : System.Windows.Forms.Form
	{
		private string AppPath = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName.Replace(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].Name,"");
		private string ConfigFile = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName.Replace(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].Name,"AlarmsConfig.xml");
		/// <summary>
		/// 0 means a new alarm; a positive value selects the row to edit, and mnuOK_Click also
		/// stores the newly assigned ID here.
		/// </summary>
		public int ID = 0;
		private bool isAdd = true;

		#region " Controls "

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.VScrollBar vScrollBar1;
		private System.Windows.Forms.CheckBox chkSunday;
		private System.Windows.Forms.CheckBox chkSaturday;
		private System.Windows.Forms.CheckBox chkFriday;
		private System.Windows.Forms.CheckBox chkThursday;
		private System.Windows.Forms.CheckBox chkWednesday;
		private System.Windows.Forms.CheckBox chkTuesday;
		private System.Windows.Forms.CheckBox chkRecurring;
		private System.Windows.Forms.Label lblTime;
		private System.Windows.Forms.CheckBox chkEnabled;
		private System.Windows.Forms.MenuItem mnuOK;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.CheckBox chkMonday;
		private OpenNETCF.Windows.Forms.DateTimePicker dtAlarmTime;
		
		#endregion " Controls "

		public frmAlarmOptions()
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
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblTime = new System.Windows.Forms.Label();
			this.chkMonday = new System.Windows.Forms.CheckBox();
			this.chkTuesday = new System.Windows.Forms.CheckBox();
			this.chkWednesday = new System.Windows.Forms.CheckBox();
			this.chkThursday = new System.Windows.Forms.CheckBox();
			this.chkFriday = new System.Windows.Forms.CheckBox();
			this.chkSaturday = new System.Windows.Forms.CheckBox();
			this.chkSunday = new System.Windows.Forms.CheckBox();
			this.chkRecurring = new System.Windows.Forms.CheckBox();
			this.chkEnabled = new System.Windows.Forms.CheckBox();
			this.dtAlarmTime = new OpenNETCF.Windows.Forms.DateTimePicker();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuOK = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.lblTime);
			this.panel1.Controls.Add(this.chkMonday);
			this.panel1.Controls.Add(this.chkTuesday);
			this.panel1.Controls.Add(this.chkWednesday);
			this.panel1.Controls.Add(this.chkThursday);
			this.panel1.Controls.Add(this.chkFriday);
			this.panel1.Controls.Add(this.chkSaturday);
			this.panel1.Controls.Add(this.chkSunday);
			this.panel1.Controls.Add(this.chkRecurring);
			this.panel1.Controls.Add(this.chkEnabled);
			this.panel1.Controls.Add(this.dtAlarmTime);
			this.panel1.Size = new System.Drawing.Size(168, 248);
			// 
			// lblTime
			// 
			this.lblTime.Location = new System.Drawing.Point(8, 144);
			this.lblTime.Size = new System.Drawing.Size(48, 24);
			this.lblTime.Text = "Time:";
			// 
			// chkMonday
			// 
			this.chkMonday.Location = new System.Drawing.Point(8, 8);
			this.chkMonday.Size = new System.Drawing.Size(144, 22);
			this.chkMonday.Text = "Monday";
			this.chkMonday.GotFocus += new System.EventHandler(this.chkMonday_GotFocus);
			// 
			// chkTuesday
			// 
			this.chkTuesday.Location = new System.Drawing.Point(8, 26);
			this.chkTuesday.Size = new System.Drawing.Size(144, 22);
			this.chkTuesday.Text = "Tuesday";
			this.chkTuesday.GotFocus += new System.EventHandler(this.chkTuesday_GotFocus);
			// 
			// chkWednesday
			// 
			this.chkWednesday.Location = new System.Drawing.Point(8, 44);
			this.chkWednesday.Size = new System.Drawing.Size(144, 22);
			this.chkWednesday.Text = "Wednesday";
			this.chkWednesday.GotFocus += new System.EventHandler(this.chkWednesday_GotFocus);
			// 
			// chkThursday
			// 
			this.chkThursday.Location = new System.Drawing.Point(8, 62);
			this.chkThursday.Size = new System.Drawing.Size(144, 22);
			this.chkThursday.Text = "Thursday";
			this.chkThursday.GotFocus += new System.EventHandler(this.chkThursday_GotFocus);
			// 
			// chkFriday
			// 
			this.chkFriday.Location = new System.Drawing.Point(8, 80);
			this.chkFriday.Size = new System.Drawing.Size(144, 22);
			this.chkFriday.Text = "Friday";
			this.chkFriday.GotFocus += new System.EventHandler(this.chkFriday_GotFocus);
			// 
			// chkSaturday
			// 
			this.chkSaturday.Location = new System.Drawing.Point(8, 98);
			this.chkSaturday.Size = new System.Drawing.Size(144, 22);
			this.chkSaturday.Text = "Saturday";
			this.chkSaturday.GotFocus += new System.EventHandler(this.chkSaturday_GotFocus);
			// 
			// chkSunday
			// 
			this.chkSunday.Location = new System.Drawing.Point(8, 116);
			this.chkSunday.Size = new System.Drawing.Size(144, 22);
			this.chkSunday.Text = "Sunday";
			this.chkSunday.GotFocus += new System.EventHandler(this.chkSunday_GotFocus);
			// 
			// chkRecurring
			// 
			this.chkRecurring.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Bold);
			this.chkRecurring.Location = new System.Drawing.Point(8, 200);
			this.chkRecurring.Size = new System.Drawing.Size(144, 24);
			this.chkRecurring.Text = "Recurring";
			this.chkRecurring.GotFocus += new System.EventHandler(this.chkRecurring_GotFocus);
			// 
			// chkEnabled
			// 
			this.chkEnabled.Checked = true;
			this.chkEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkEnabled.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Bold);
			this.chkEnabled.Location = new System.Drawing.Point(8, 224);
			this.chkEnabled.Size = new System.Drawing.Size(144, 16);
			this.chkEnabled.Text = "Enabled";
			this.chkEnabled.GotFocus += new System.EventHandler(this.chkEnabled_GotFocus);
			// 
			// dtAlarmTime
			// 
			this.dtAlarmTime.CustomFormat = "HH:mm";
			this.dtAlarmTime.Format = OpenNETCF.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtAlarmTime.Location = new System.Drawing.Point(8, 168);
			this.dtAlarmTime.ShowUpDown = true;
			this.dtAlarmTime.Size = new System.Drawing.Size(96, 25);
			this.dtAlarmTime.Value = new System.DateTime(2005, 7, 11, 16, 9, 0, 0);
			this.dtAlarmTime.GotFocus += new System.EventHandler(this.dtAlarmTime_GotFocus);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuOK);
			this.mainMenu1.MenuItems.Add(this.mnuCancel);
			// 
			// mnuOK
			// 
			this.mnuOK.Text = "OK";
			this.mnuOK.Click += new System.EventHandler(this.mnuOK_Click);
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// vScrollBar1
			// 
			this.vScrollBar1.Location = new System.Drawing.Point(168, 0);
			this.vScrollBar1.Maximum = 91;
			this.vScrollBar1.Size = new System.Drawing.Size(6, 100);
			// 
			// frmAlarmOptions
			// 
			this.ClientSize = new System.Drawing.Size(176, 249);
			this.Controls.Add(this.vScrollBar1);
			this.Controls.Add(this.panel1);
			this.Menu = this.mainMenu1;
			this.Text = "Alarm Options";
			this.Load += new System.EventHandler(this.frmAlarmOptions_Load);
		}
		#endregion

		private void frmAlarmOptions_Load(object sender, System.EventArgs e)
		{
			// Pin the scroll bar to the right edge at full height; its range is how far the panel
			// overhangs the window, plus a 5 pixel margin.
			this.vScrollBar1.Height = this.ClientSize.Height;
			this.vScrollBar1.Left = this.ClientSize.Width - this.vScrollBar1.Width;
			this.vScrollBar1.Minimum = 0;
			this.vScrollBar1.Maximum = this.panel1.Height - this.ClientSize.Height + 5;

			foreach (Control c in this.panel1.Controls)
			{
				if(c is Label || c is TextBox || c is CheckBox)
				{
					// Widen labels, text boxes and checkboxes to the room left beside the scroll
					// bar, keeping the left margin on the right as well.
					c.Width = this.ClientSize.Width - (2 * c.Left) - this.vScrollBar1.Width;
				}
			}
			
			if(this.ID > 0) {FetchAlarmData();}
		}

		private void FetchAlarmData()
		{
			DataSet ds = new DataSet();
			if(File.Exists(ConfigFile))
			{
				ds.ReadXml(ConfigFile);
				// The ID is matched as a quoted string, and the form is filled only if exactly one
				// row matches.
				DataRow[] selRow = ds.Tables[0].Select("ID='" + this.ID + "'");
				if(selRow.Length == 1)
				{
					DataRow dr = selRow[0];
					SetDays(Convert.ToString(dr["Days"]));
					TimeSpan tsTime = new TimeSpan(Convert.ToInt64( dr["TimeInTicks"]));
					DateTime currDate = DateTime.Now;
					// Only the time of day matters; it is placed on today's date because the
					// picker needs a full DateTime.
					DateTime newTime = new DateTime(currDate.Year,currDate.Month,
						currDate.Day,tsTime.Hours,tsTime.Minutes,tsTime.Seconds);
					this.dtAlarmTime.Value = newTime;
					this.chkRecurring.Checked = Convert.ToBoolean(dr["Recurring"]);
					this.chkEnabled.Checked = Convert.ToBoolean(dr["Enabled"]); 
				}
			}
		}
		
		/// <summary>
		/// Scrolls the panel so that the span from topSender's top to bottomSender's bottom, in
		/// panel coordinates, is in view. Nothing moves if the span starts below the scroll offset
		/// and ends inside the visible height. If it ends past the bottom, as with chkEnabled
		/// ending at 240 with offset 0 and a 200 pixel client, the offset becomes 240 − 200 + 5 =
		/// 45 and the panel's top becomes −45.
		/// </summary>
		private void SetScrollPosition(object topSender,object bottomSender)
		{
			int topValue = ((Control)topSender).Top;
			int bottomValue = ((Control)bottomSender).Bottom;
			
            //Calculate height of control
			int heightValue = ((Control)bottomSender).Bottom - ((Control)topSender).Top;
			//Get Scroll Height
			int scrollValue = this.vScrollBar1.Value ;
			
			if(scrollValue < topValue)
			{
				if(bottomValue < (scrollValue + this.ClientSize.Height))
					return;
			}
			
			// The span's top is above the scroll offset, so scroll back until its top is at the
			// top of the window.
			if(bottomValue < (scrollValue + heightValue))
			{
				this.vScrollBar1.Value = ((Control)topSender).Top;
			}

			if(bottomValue > (scrollValue + this.ClientSize.Height))
			{
				this.vScrollBar1.Value = bottomValue - this.ClientSize.Height + 5;
			}
			
			// Scrolling works by moving the panel up by the offset; the scroll bar itself does not
			// move any controls.
			this.panel1.Top = 0 - this.vScrollBar1.Value;
			
		}

		private void chkMonday_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkMonday,sender);
		}
		
		private void chkTuesday_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkTuesday,sender);
		}

		private void chkWednesday_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkWednesday,sender);
		}

		private void chkThursday_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkThursday,sender);
		}

		private void chkFriday_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkFriday,sender);
		}

		private void chkSaturday_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkSaturday,sender);
		}

		private void chkSunday_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkSunday,sender);
		}

		private void dtAlarmTime_GotFocus(object sender, System.EventArgs e)
		{
			// Scrolls using the "Time:" label above the picker as both ends of the span.
			SetScrollPosition(this.lblTime,this.lblTime);
		}

		private void chkRecurring_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkRecurring,sender);
		}

		private void chkEnabled_GotFocus(object sender, System.EventArgs e)
		{
			SetScrollPosition(this.chkEnabled,sender);
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void mnuOK_Click(object sender, System.EventArgs e)
		{
			// At least one day is required, because the main window only finds alarms whose day
			// list contains today's number.
			if(!this.chkMonday.Checked & !this.chkTuesday.Checked & !this.chkWednesday.Checked &
				!this.chkThursday.Checked & !this.chkFriday.Checked & 
				!this.chkSaturday.Checked & !this.chkSunday.Checked )
			{
				MessageBox.Show("Please select alteast one day for creating an alarm",
					"Alarm Options",MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
				this.chkMonday.Focus();
				return;
			}

			DataSet ds = new DataSet();
			if(File.Exists(ConfigFile)) {ds.ReadXml(ConfigFile);}
			
			DataTable dt;
			// With no file, or a file holding no table, build the Alarms table with the five
			// columns the rest of the program reads.
			if (ds.Tables.Count == 0)
			{
				dt = new DataTable("Alarms") ;
 
				// Add five columns to the DataColumn.
				dt.Columns.Add("ID" , System.Type.GetType("System.Int32"));
				dt.Columns.Add("Days" , System.Type.GetType("System.String"));
				dt.Columns.Add("TimeInTicks" , System.Type.GetType("System.Int64"));
				dt.Columns.Add("Recurring" , System.Type.GetType("System.Boolean"));
				dt.Columns.Add("Enabled" , System.Type.GetType("System.Boolean"));

				ds.Tables.Add(dt);
			};
			
			int rows = ds.Tables[0].Rows.Count;
			DataRow dr = null;

			// A new alarm gets one more than the ID of the last row in file order, for example 4
			// after a last row of 3, or 1 when the table is empty.
			if(this.ID == 0)
			{
				isAdd = true;
				this.ID = 1;
				if(rows > 0)
				{
					this.ID = Convert.ToInt32(ds.Tables[0].Rows[rows-1]["ID"]) + 1;
				}
                //Add New Record
				dr = ds.Tables[0].NewRow();
			}
			else
			{
				isAdd = false;
				// Editing overwrites the existing row in place; it is not added again below.
				DataRow[] selRow = ds.Tables[0].Select("ID='" + this.ID + "'");
				if(selRow.Length == 1)
				{
					dr = selRow[0];
				}
			}
			dr["ID"] = this.ID;
			dr["Days"] = GetDays();
			// Only the picker's time of day is kept, as ticks since midnight, which is the value
			// the main window compares against the current time.
			dr["TimeInTicks"] = this.dtAlarmTime.Value.TimeOfDay.Ticks;
			dr["Recurring"] = this.chkRecurring.Checked;
			dr["Enabled"] = this.chkEnabled.Checked;
			if(isAdd) {ds.Tables[0].Rows.Add(dr);}
			// The whole data set is written back, replacing the file; the main window reloads it
			// once this dialog closes.
			ds.AcceptChanges();
			ds.WriteXml(this.ConfigFile);
			this.Close();
		}
		/// <summary>
		/// Builds a comma list of DayOfWeek numbers in Monday-first order, with Sunday as 0 at the
		/// end: Monday, Wednesday and Sunday give "1,3,0".
		/// </summary>
		private string GetDays()
		{
			string days = "";
			if(this.chkMonday.Checked)
				days = Convert.ToString(1);
			if(this.chkTuesday.Checked)
			{
				if(days != "") {days = days + ",";}
				days = days + Convert.ToString(2);
			}
			if(this.chkWednesday.Checked)
			{
				if(days != "") {days = days + ",";}
				days = days + Convert.ToString(3);
			}
			if(this.chkThursday.Checked)
			{
				if(days != "") {days = days + ",";}
				days = days + Convert.ToString(4);
			}
			if(this.chkFriday.Checked)
			{
				if(days != "") {days = days + ",";}
				days = days + Convert.ToString(5);
			}
			if(this.chkSaturday.Checked)
			{
				if(days != "") {days = days + ",";}
				days = days + Convert.ToString(6);
			}
			if(this.chkSunday.Checked)
			{
				if(days != "") {days = days + ",";}
				days = days + Convert.ToString(0);
			}
			return days;
		}

		/// <summary>
		/// Reverse of GetDays: ticks the box for each number in the list. Boxes are only set, never
		/// cleared, and numbers outside 0 to 6 are ignored.
		/// </summary>
		private void SetDays(string Days)
		{
			string[] data = Days.Split(',');
			foreach(string s in data)
			{
				switch(Convert.ToInt32(s))
				{
					case 0:
						this.chkSunday.Checked = true;
						break;
					case 1:
						this.chkMonday.Checked = true;
						break;
					case 2:
						this.chkTuesday.Checked = true;
						break;
					case 3:
						this.chkWednesday.Checked = true;
						break;
					case 4:
						this.chkThursday.Checked = true;
						break;
					case 5:
						this.chkFriday.Checked = true;
						break;
					case 6:
						this.chkSaturday.Checked = true;
						break;
				}
			}
		}
	}
}

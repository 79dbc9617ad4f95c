/*
 * Drives the alarm program's two forms, MainWin and frmAlarmOptions, by reflection on their
 * private fields, menus and handlers, as a user would, and checks the alarms they write back. Each
 * test first lays down AlarmsConfig.xml with ShowOver, then shows the form, so the form starts
 * from the prepared alarms. After a menu click, Alarms reads the file back. Every test rewrites
 * that one file, so the tests run one at a time.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share AlarmsConfig.xml beside SmartAlarm.exe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartAlarm.Tests
{
	public class JobTests
	{
		/// <summary>
		/// GetField returns null for a wrong name, so a misspelt field shows up as a
		/// NullReferenceException rather than as a failed assertion.
		/// </summary>
		static T Field<T>(object form, string name)
		{
			return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		/// <summary>
		/// Arguments go through as given, so event handlers are called with (null,
		/// EventArgs.Empty).
		/// </summary>
		static void Call(object form, string method, params object[] args)
		{
			form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		/// <summary>
		/// PerformClick raises the item's Click event as if it had been chosen from the menu.
		/// </summary>
		static void Click(object form, string menuItem)
		{
			Field<MenuItem>(form, menuItem).PerformClick();
		}

		/// <summary>
		/// Tick only ever sets boxes on; tests clear a box by setting its field directly.
		/// </summary>
		static void Tick(object form, params string[] checkBoxes)
		{
			foreach(string name in checkBoxes) {Field<CheckBox>(form, name).Checked = true;}
		}

		/// <summary>
		/// Builds one Alarms element with ID, Days, TimeInTicks, Recurring and Enabled in that
		/// order, with the booleans lower-cased; for example, six hours gives TimeInTicks
		/// 216000000000.
		/// </summary>
		static string Alarm(int id, string days, TimeSpan time, bool recurring, bool enabled)
		{
			return "<Alarms><ID>" + id + "</ID><Days>" + days + "</Days><TimeInTicks>" + time.Ticks +
				"</TimeInTicks><Recurring>" + recurring.ToString().ToLower() + "</Recurring><Enabled>" +
				enabled.ToString().ToLower() + "</Enabled></Alarms>";
		}

		// Lays AlarmsConfig.xml, where the form reads it, with these alarms (none: no file), then shows the form.
		static void ShowOver(Form form, params string[] alarms)
		{
			// The file is deleted first, so a call with no alarms leaves no file at all rather
			// than an empty set.
			string configFile = Field<string>(form, "ConfigFile");
			File.Delete(configFile);
			if(alarms.Length > 0) {File.WriteAllText(configFile, "<NewDataSet>" + string.Concat(alarms) + "</NewDataSet>");}
			form.Show();
		}

		static DataRowCollection Alarms(Form form)
		{
			DataSet ds = new DataSet();
			// ReadXml infers every column as a string, so the assertions compare text such as "1"
			// and "true".
			ds.ReadXml(Field<string>(form, "ConfigFile"));
			return ds.Tables[0].Rows;
		}

		static string[] Listed(MainWin win)
		{
			return Field<ListView>(win, "lstAlarms").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
		}

		[Fact]
		public void StartOpensTheWindowWithItsMenusAndNoAlarms()
		{
			// Checks that the program's entry point is declared on MainWin.
			Assert.Equal(typeof(MainWin), typeof(MainWin).Assembly.EntryPoint.DeclaringType);
			MainWin win = new MainWin();
			ShowOver(win);
			Assert.Equal("Smart Alarms", win.Text);
			Assert.Equal(new[] {"New", "Menu"}, win.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.Equal(new[] {"New", "Edit", "Delete", "Exit"}, win.Menu.MenuItems[1].MenuItems.Cast<MenuItem>().Select(m => m.Text));
			Assert.Empty(Listed(win));
			Assert.False(Field<MenuItem>(win, "mnuEdit").Enabled || Field<MenuItem>(win, "mnuDelete").Enabled);
			win.Close();
		}

		[Fact]
		public void NewWritesTheAlarmOnOkAndNothingOnCancel()
		{
			frmAlarmOptions cancelled = new frmAlarmOptions();
			ShowOver(cancelled);
			Tick(cancelled, "chkMonday");
			Click(cancelled, "mnuCancel");
			Assert.True(cancelled.IsDisposed);
			Assert.False(File.Exists(Field<string>(cancelled, "ConfigFile")));

			frmAlarmOptions first = new frmAlarmOptions();
			ShowOver(first);
			Tick(first, "chkFriday", "chkMonday", "chkRecurring");
			Field<DateTimePicker>(first, "dtAlarmTime").Value = new DateTime(2026, 12, 11, 7, 30, 0);
			Click(first, "mnuOK");
			Assert.True(first.IsDisposed);
			DataRow dr = Alarms(first).Cast<DataRow>().Single();
			// With no file the first ID is 1. Friday and Monday were ticked in that order, yet
			// Days reads "1,5" by DayOfWeek numbers, and only the picker's time of day, 07:30, is
			// kept as ticks.
			Assert.Equal(new object[] {"1", "1,5", new TimeSpan(7, 30, 0).Ticks.ToString(), "true", "true"}, dr.ItemArray);

			frmAlarmOptions next = new frmAlarmOptions();
			ShowOver(next, Alarm(7, "3", new TimeSpan(6, 0, 0), false, true));
			Tick(next, "chkSunday", "chkTuesday");
			Click(next, "mnuOK");
			// The new ID is one past the highest existing ID, 7 → 8. Tuesday and Sunday give
			// "2,0", so Days follows a week starting on Monday, with Sunday numbered 0 and placed
			// last.
			Assert.Equal(new[] {"7", "8"}, Alarms(next).Cast<DataRow>().Select(row => (string)row["ID"]));
			Assert.Equal("2,0", Alarms(next)[1]["Days"]);
		}

		[Fact]
		public void EditShowsTheAlarmAndUpdatesItsOwnRow()
		{
			frmAlarmOptions edit = new frmAlarmOptions();
			// Setting ID before the form is shown makes it open alarm 2 for editing.
			edit.ID = 2;
			ShowOver(edit, Alarm(1, "1", new TimeSpan(7, 0, 0), false, true), Alarm(2, "0,6", new TimeSpan(21, 15, 0), true, false),
				Alarm(10, "3", new TimeSpan(6, 0, 0), false, true));
			// Days "0,6" should tick exactly Saturday and Sunday.
			Assert.Equal(new[] {false, false, false, false, false, true, true},
				new[] {"chkMonday", "chkTuesday", "chkWednesday", "chkThursday", "chkFriday", "chkSaturday", "chkSunday"}.Select(day => Field<CheckBox>(edit, day).Checked));
			Assert.Equal(new TimeSpan(21, 15, 0), Field<DateTimePicker>(edit, "dtAlarmTime").Value.TimeOfDay);
			Assert.True(Field<CheckBox>(edit, "chkRecurring").Checked);
			Assert.False(Field<CheckBox>(edit, "chkEnabled").Checked);

			Field<CheckBox>(edit, "chkSaturday").Checked = false;
			Tick(edit, "chkEnabled");
			Click(edit, "mnuOK");
			DataRowCollection alarms = Alarms(edit);
			Assert.Equal(3, alarms.Count);
			// The edited alarm stays in its place as the second row, keeping its ID, and now holds
			// only Sunday.
			Assert.Equal(new object[] {"2", "0", new TimeSpan(21, 15, 0).Ticks.ToString()}, alarms[1].ItemArray.Take(3));
			Assert.True(Convert.ToBoolean(alarms[1]["Enabled"]));
			Assert.Equal("1", alarms[0]["Days"]);
		}

		[Fact]
		public void ListShowsEveryAlarmAndFollowsNew()
		{
			MainWin win = new MainWin();
			ShowOver(win, Alarm(1, "1", new TimeSpan(7, 0, 0), false, true), Alarm(2, "5", new TimeSpan(8, 0, 0), true, true));
			ListView list = Field<ListView>(win, "lstAlarms");
			Assert.Equal(new[] {"Alarm 1", "Alarm 2"}, Listed(win));
			// A positive width shows that the second item is actually laid out in the list.
			Assert.True(list.Items[1].Bounds.Width > 0);

			list.Items[1].Selected = true;
			Assert.True(Field<MenuItem>(win, "mnuEdit").Enabled && Field<MenuItem>(win, "mnuDelete").Enabled);

			frmAlarmOptions newAlarm = new frmAlarmOptions();
			newAlarm.Show();
			Tick(newAlarm, "chkWednesday");
			Click(newAlarm, "mnuOK");
			// The list is reread by hand here, because the test does not pass the new alarm to the
			// window.
			Call(win, "FetchAlarmData");
			Assert.Equal(new[] {"Alarm 1", "Alarm 2", "Alarm 3"}, Listed(win));
			win.Close();
		}

		[Fact]
		public void DeleteRemovesTheSelectedAlarm()
		{
			MainWin win = new MainWin();
			ShowOver(win, Alarm(1, "1", new TimeSpan(7, 0, 0), false, true), Alarm(2, "5", new TimeSpan(8, 0, 0), true, true));
			Field<ListView>(win, "lstAlarms").Items[0].Selected = true;
			Click(win, "mnuDelete");
			Assert.Equal(new[] {"Alarm 2"}, Listed(win));
			Assert.Equal(new[] {"2"}, Alarms(win).Cast<DataRow>().Select(row => (string)row["ID"]));
			win.Close();
		}

		[Fact]
		public void ExitClosesTheProgram()
		{
			MainWin win = new MainWin();
			ShowOver(win);
			Click(win, "mnuExit");
			Assert.True(win.IsDisposed);
		}

		[Fact]
		public void NotifyGoesOffForTodaysNextAlarmAndDisablesItUnlessRecurring()
		{
			foreach(bool recurring in new[] {false, true})
			{
				// Waits out the last two seconds and the first minute of the day, so "today" and
				// the times built from now stay on one day.
				while(DateTime.Now.TimeOfDay > new TimeSpan(23, 59, 58) || DateTime.Now.TimeOfDay < TimeSpan.FromMinutes(1)) {Thread.Sleep(500);}
				DateTime now = DateTime.Now;
				string today = ((int)now.DayOfWeek).ToString();
				// The time is 30 seconds ahead, capped at the day's last tick; for example, now
				// 10:00:00 gives 10:00:30.
				TimeSpan at = TimeSpan.FromTicks(Math.Min(now.TimeOfDay.Ticks + 30 * TimeSpan.TicksPerSecond, TimeSpan.TicksPerDay - 1));
				MainWin win = new MainWin();
				// Alarms 2 and 3 were earlier today: their tick counts have a digit fewer, so as text they sort after alarm 1.
				ShowOver(win, Alarm(1, today, at, recurring, true),
					Alarm(2, today, TimeSpan.FromTicks(at.Ticks / 10 + 1), false, true), Alarm(3, today, TimeSpan.FromTicks(at.Ticks / 10 + 2), false, true));
				System.Windows.Forms.Timer timerNotify = Field<System.Windows.Forms.Timer>(win, "timerNotify");
				Assert.True(timerNotify.Enabled);
				Assert.InRange(timerNotify.Interval, 1, 60000);
				// Alarm 1 is the only alarm still ahead today, so it is the one picked.
				Assert.Equal(1, Field<int>(win, "nextAlarmUp"));

				Assert.True(File.Exists(Field<string>(win, "AppPath") + "SDAlarmExec.exe"));
				// Runs the timer's handler directly instead of waiting for the timer. Afterwards
				// the alarm keeps Enabled only when it is recurring.
				Call(win, "timerNotify_Tick", null, EventArgs.Empty);
				Assert.Equal(recurring, Convert.ToBoolean(Alarms(win)[0]["Enabled"]));
				// Handed on to go off within the minute, no alarm is handed on again before then.
				Assert.False(timerNotify.Enabled);
				win.Close();
			}

			MainWin deleting = new MainWin();
			// An alarm three minutes ahead arms the timer; deleting it must disarm the timer
			// again.
			ShowOver(deleting, Alarm(1, ((int)DateTime.Now.DayOfWeek).ToString(), DateTime.Now.TimeOfDay.Add(TimeSpan.FromMinutes(3)), false, true));
			Assert.True(Field<System.Windows.Forms.Timer>(deleting, "timerNotify").Enabled);
			Field<ListView>(deleting, "lstAlarms").Items[0].Selected = true;
			Click(deleting, "mnuDelete");
			Assert.False(Field<System.Windows.Forms.Timer>(deleting, "timerNotify").Enabled);
			deleting.Close();
		}
	}
}

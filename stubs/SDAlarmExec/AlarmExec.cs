// Stand-in for SDAlarmExec.exe, the phone program that sounds Smart Alarm's alarms, which can't be had here:
// started at the alarm time, it only says that the alarm is up, with the time.
namespace SDAlarmExec
{
	using System;
	using System.Windows.Forms;

	public class AlarmExec
	{
		static void Main()
		{
			MessageBox.Show("The alarm is up: it is " + DateTime.Now.ToString("HH:mm") + ".", "Smart Alarm");
		}
	}
}

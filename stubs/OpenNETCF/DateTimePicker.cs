// Stand-in for OpenNETCF.Windows.Forms.DateTimePicker of the OpenNETCF Smart Device Framework,
// which can't be had here: it hands on to Windows Forms' own DateTimePicker.
namespace OpenNETCF.Windows.Forms
{
	public enum DateTimePickerFormat
	{
		Custom = System.Windows.Forms.DateTimePickerFormat.Custom
	}

	public class DateTimePicker : System.Windows.Forms.DateTimePicker
	{
		public new DateTimePickerFormat Format
		{
			get { return (DateTimePickerFormat)base.Format; }
			set { base.Format = (System.Windows.Forms.DateTimePickerFormat)value; }
		}
	}
}

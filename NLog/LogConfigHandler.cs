/*
 * Maps the LogSettings configuration section to typed properties, each reading and writing the
 * section's value store under its attribute name. System.Configuration checks the validator
 * attributes when the section is loaded. A number outside its range, or a string with a listed
 * character, makes the load fail, so it never reaches the logging code.
 */
using System.Configuration;

namespace NLog
{
	/// <summary>
	/// Binds the LogSettings section in MiteniaConfigSectionGroup. Values outside the validators'
	/// ranges are rejected when the section is read.
	/// </summary>
	public class LogConfigHandler : ConfigurationSection
	{
		public LogConfigHandler()
		{
		}

		/// <summary>
		/// Accepts only 0 or 1; LogEntryModel saves log rows to the database when the value is
		/// above zero.
		/// </summary>
		[IntegerValidator(MinValue=0,MaxValue=1),
		ConfigurationProperty("sql", DefaultValue=0, IsRequired=true)]
        public int SqlLog {
            get { return (int)this["sql"]; }
            set { this["sql"] = value; }
        }
		/// <summary>
		/// Accepts 0 to 2. At 1, LogEntryModel writes events and exceptions to the Windows event
		/// log. At 2, the log is set up but receives only failures reported from the SQL path.
		/// </summary>
		[IntegerValidator(MinValue=0,MaxValue=2),
		ConfigurationProperty("eventlog", DefaultValue=0, IsRequired=true)]
        public int EventLog {
            get { return (int)this["eventlog"]; }
            set { this["eventlog"] = value; }
        }
		[ConfigurationProperty("logname", DefaultValue="", IsRequired=false),
		StringValidator(MinLength=0,MaxLength=60,InvalidCharacters="~!@#$%^&*()[]{}/;'\"|\\")]
        public string LogName {
            get { return (string)this["logname"]; }
            set { this["logname"] = value; }
        }
		[ConfigurationProperty("logsource", DefaultValue="", IsRequired=false),
		StringValidator(MinLength=0,MaxLength=60,InvalidCharacters="~!@#$%^&*()[]{}/;'\"|\\")]
        public string LogSource {
            get { return (string)this["logsource"]; }
            set { this["logsource"] = value; }
        }
		[IntegerValidator(MinValue=0,MaxValue=2),
		ConfigurationProperty("textfile", DefaultValue=0, IsRequired=true)]
        public int TextFileLog {
            get { return (int)this["textfile"]; }
            set { this["textfile"] = value; }
        }
		[ConfigurationProperty("filename", DefaultValue="", IsRequired=false),
		StringValidator(MinLength=0,MaxLength=60,InvalidCharacters="~!@#$%^&*()[]{}/;'\"|\\")]
        public string FileName {
            get { return (string)this["filename"]; }
            set { this["filename"] = value; }
        }
		[IntegerValidator(MinValue=0,MaxValue=2),
		ConfigurationProperty("console", DefaultValue=0, IsRequired=true)]
        public int ConsoleLog {
            get { return (int)this["console"]; }
            set { this["console"] = value; }
        }
	}
}

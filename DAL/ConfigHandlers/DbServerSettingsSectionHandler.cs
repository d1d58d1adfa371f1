using System.Configuration;

namespace DAL.ConfigHandlers
{
	/// <summary>
	/// Binds the DbServerSettings section in FrameworkConfigSectionGroup: the connection's class
	/// (created from System.Data), its connection string, and the Type that picks the
	/// "&lt;Type&gt;DAOFactorySettings" section.
	/// </summary>
	public class DbServerSettingsSectionHandler : ConfigurationSection
	{
		[ConfigurationProperty("class", IsRequired=true)]
		public string Class {
			get { return (string)this["class"]; }
			set { this["class"] = value; }
		}
		[ConfigurationProperty("connectionstring", IsRequired=true)]
		public string ConnectionString {
			get { return (string)this["connectionstring"]; }
			set { this["connectionstring"] = value; }
		}
		[ConfigurationProperty("type", IsRequired=true)]
		public string Type {
			get { return (string)this["type"]; }
			set { this["type"] = value; }
		}
	}
}

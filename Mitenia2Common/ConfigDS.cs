using System;
using System.Data;

namespace Mitenia2Common
{
	/// <summary>
	/// Typed DataSet of nutConfig, the settings row that MiteniaModel reads. The key is filled by
	/// the database, so new rows leave it empty.
	/// </summary>
	public class ConfigDS : DataSet
	{
		private nutConfigDataTable tablenutConfig;

		public ConfigDS()
		{
			this.DataSetName = "ConfigDS";
			tablenutConfig = new nutConfigDataTable();
			this.Tables.Add(tablenutConfig);
		}

		public nutConfigDataTable nutConfig
		{
			get { return tablenutConfig; }
		}

		public class nutConfigDataTable : DataTable
		{
			public nutConfigDataTable() : base("nutConfig")
			{
				this.Columns.Add("config_UniId", typeof(int));
				this.Columns.Add("config_Lock", typeof(bool));
				this.Columns.Add("config_UpdateURLPrefix", typeof(string));
				this.Columns.Add("config_UpdateDirectory", typeof(string));
			}

			protected override Type GetRowType()
			{
				return typeof(nutConfigRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new nutConfigRow(builder);
			}
		}

		public class nutConfigRow : DataRow
		{
			internal nutConfigRow(DataRowBuilder rb) : base(rb)
			{
			}

			public bool config_Lock
			{
				get { return (bool)this["config_Lock"]; }
				set { this["config_Lock"] = value; }
			}
		}
	}
}

/*
 * DAO over a relational database: a main adapter loads and saves the table, and a filter adapter
 * loads subsets by filling placeholders in its select command. All instances share one static
 * transaction. Save enlists in it only on the same connection, and then writes the snapshot
 * recorded by the base class, which Commit later merges back. Load, FilteredLoad and Save lock the
 * data source object, so only DAOs sharing an uncloned source are serialized.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace DAL
{
	public class RDBMSDAO : DAO
	{
		private DbDataAdapter dataAdapter = null;
		private DbDataAdapter filterDataAdapter = null;

		protected DbDataAdapter DataAdapter
		{
			get { return dataAdapter; }
			set { dataAdapter = value; }
		}

		protected DbDataAdapter FilterDataAdapter
		{
			get { return filterDataAdapter; }
			set { filterDataAdapter = value; }
		}
		/// <summary>
		/// Commit and Rollback close the connection only if this instance's BeginTransaction opened
		/// it.
		/// </summary>
		private bool closeConn = false;

		/// <summary>
		/// Static, so a transaction begun through any RDBMSDAO is seen by all of them.
		/// </summary>
		private static DbTransaction transaction = null;
		public DbTransaction Transaction
		{
			get { return RDBMSDAO.transaction; }
			set { RDBMSDAO.transaction = value; }
		}
		public RDBMSDAO(DataSource dataSource) : base(dataSource)
		{
		}
		/// <summary>
		/// Opens a closed connection temporarily, creates missing select commands and binds both to
		/// it, closing again only if it started closed; null adapters are skipped, so assign them
		/// first.
		/// </summary>
		public override void Init()
		{
			ConnectionState state = ((RDBMSDataSource)this.DataSource).Connection.State;
			if (((RDBMSDataSource)this.DataSource).Connection.State == ConnectionState.Closed)
			{
				((RDBMSDataSource)this.DataSource).Connection.Open();
			}
			if(DataAdapter!=null && DataAdapter.SelectCommand == null)
				DataAdapter.SelectCommand = ((RDBMSDataSource)this.DataSource).Connection.CreateCommand();
			if(DataAdapter!=null) DataAdapter.SelectCommand.Connection = ((RDBMSDataSource)this.DataSource).Connection;
			if(FilterDataAdapter!=null && FilterDataAdapter.SelectCommand == null)
				FilterDataAdapter.SelectCommand = ((RDBMSDataSource)this.DataSource).Connection.CreateCommand();
			if(FilterDataAdapter!=null) FilterDataAdapter.SelectCommand.Connection = ((RDBMSDataSource)this.DataSource).Connection;
			if (state == ConnectionState.Closed) ((RDBMSDataSource)this.DataSource).Connection.Close();

		}
		public override void Load()
		{
			lock(this.DataSource)
			{
				if (DataAdapter == null) throw new DataAdapterReferenceNotSetException();
				// Load does not enlist in the shared transaction.
				if (DataAdapter.SelectCommand == null || DataAdapter.SelectCommand.CommandText == "" || DataAdapter.SelectCommand.Connection == null)
				{
					throw new DataAdapterNotSetException();
				}
				DataAdapter.Fill(Table);
			}
		}
		public override void FilteredLoad(String filterExpr,String sortExpr,ArrayList attributes)
		{
			lock(this.DataSource)
			{
				if (FilterDataAdapter != null && FilterDataAdapter.SelectCommand != null && FilterDataAdapter.SelectCommand.CommandText != "")
				{	       
					String originalSql = FilterDataAdapter.SelectCommand.CommandText;
					// Attributes are joined with ", " and no separator after the last, so [Id,
					// Name] gives "Id, Name"; a null or empty list gives "*".
					String columns = ""; int i=0;
					if(attributes == null || attributes.Count == 0){
						columns = "*";
					}
					else foreach(String atr in attributes)
						     if((++i) < attributes.Count) columns = columns + atr + ", ";
						     else columns +=atr;
					// For "SELECT @columns FROM T WHERE @filters ORDER BY @sort" with no filter,
					// sort "Id" and no attributes, the text becomes "SELECT * FROM T WHERE  ORDER
					// BY Id", then "SELECT * FROM T  ORDER BY Id".
					if(FilterDataAdapter.SelectCommand.CommandType == CommandType.Text)
					{
						FilterDataAdapter.SelectCommand.CommandText = FilterDataAdapter.SelectCommand.CommandText.Replace("@columns",columns);
						
						FilterDataAdapter.SelectCommand.CommandText = FilterDataAdapter.SelectCommand.CommandText.Replace("@filters",filterExpr != null ? filterExpr : "");
						FilterDataAdapter.SelectCommand.CommandText = FilterDataAdapter.SelectCommand.CommandText.Replace("@sort",sortExpr != null ? sortExpr : "");

						if(filterExpr == null || filterExpr == "")
						{
							// Removes every "WHERE " in the text, not just the placeholder's
							// keyword.
							FilterDataAdapter.SelectCommand.CommandText = FilterDataAdapter.SelectCommand.CommandText.Replace("WHERE ","");
						}

						if(sortExpr == null || sortExpr == "")
						{
							FilterDataAdapter.SelectCommand.CommandText = FilterDataAdapter.SelectCommand.CommandText.Replace("ORDER BY ","");
						}
					}
					else if(FilterDataAdapter.SelectCommand.CommandType == CommandType.StoredProcedure)
					{
						
						//must declare in your SP!
						if(FilterDataAdapter.SelectCommand.Parameters.Contains("@columns"))
						{
							FilterDataAdapter.SelectCommand.Parameters["@columns"].Value = columns;
						}

						if(FilterDataAdapter.SelectCommand.Parameters.Contains("@filters"))
						{
							// A null filter or sort is sent as DBNull, while columns is always
							// set, to "*" when no attributes are given.
							FilterDataAdapter.SelectCommand.Parameters["@filters"].Value = filterExpr != null ? (object)filterExpr : DBNull.Value;
						}

						if(FilterDataAdapter.SelectCommand.Parameters.Contains("@sort"))
						{
							FilterDataAdapter.SelectCommand.Parameters["@sort"].Value = sortExpr != null ? (object)sortExpr : DBNull.Value;
						}
					}
					// The shared transaction is used only on the connection it was begun on.
					FilterDataAdapter.SelectCommand.Transaction = (this.Transaction != null && this.Transaction.Connection == FilterDataAdapter.SelectCommand.Connection) ? this.Transaction : null;
					try
					{
						FilterDataAdapter.Fill(Table);
					}
					finally
					{
						if(FilterDataAdapter.SelectCommand.CommandType == CommandType.Text)
						{
							//restore original (not destroy fluent api use feature), also when Fill fails
							FilterDataAdapter.SelectCommand.CommandText = originalSql;
						}
					}
				}
				else
				{
					// Reached when the adapter, its select command or its text is missing; nothing
					// is loaded.
					if (FilterDataAdapter == null)
					{
						throw new FilterDataAdapterReferenceNotSetException();
					}
					if (FilterDataAdapter.SelectCommand == null ||FilterDataAdapter.SelectCommand.Connection == null  || FilterDataAdapter.SelectCommand.CommandText == "")
					{
						throw new FilterDataAdapterNotSetException();
					}
				}
			}
		}
		public override void Save()
		{
			lock(this.DataSource)
			{
				if (DataAdapter == null) throw new DataAdapterReferenceNotSetException();
				if (DataAdapter.SelectCommand?.Connection == null ||
					DataAdapter.InsertCommand?.Connection == null ||
					DataAdapter.DeleteCommand?.Connection == null ||
					DataAdapter.UpdateCommand?.Connection == null)
				{
					throw new DataAdapterNotSetException();
				}

			
				base.Save();

				// Inside a transaction only the snapshot's table is updated, leaving live rows
				// pending until Commit merges the copy back; otherwise the live table is written
				// directly.
				if(Transaction != null && Transaction.Connection == ((RDBMSDataSource)this.DataSource).Connection)
				{
					if(dataAdapter.SelectCommand != null)dataAdapter.SelectCommand.Transaction = RDBMSDAO.transaction;
					if(dataAdapter.InsertCommand != null)dataAdapter.InsertCommand.Transaction = RDBMSDAO.transaction;
					if(dataAdapter.DeleteCommand != null)dataAdapter.DeleteCommand.Transaction = RDBMSDAO.transaction;
					if(dataAdapter.UpdateCommand != null)dataAdapter.UpdateCommand.Transaction = RDBMSDAO.transaction;
					try
					{
						if(changesDatasets[Table.DataSet] != null)
						{
							DataAdapter.Update(((DataSet)changesDatasets[Table.DataSet]).Tables[Table.TableName]);
						}
					}
					catch(DbException)
					{
						// A database error rolls back the shared transaction and discards the
						// pending edits of every recorded DataSet before rethrowing.
						this.Rollback();
						throw;
					}
				}
				else
				{
					DataAdapter.Update(Table);
				}
			}
		}
		/// <summary>
		/// A transaction is begun only if none is shared yet, and later calls from any instance
		/// reuse it; the base call clears old snapshots first.
		/// </summary>
		public override void BeginTransaction()
		{
			//mindig ugyanazt a Transaction-t használjuk
			if(Transaction == null)
			{
				if(((RDBMSDataSource)this.DataSource).Connection.State != ConnectionState.Open)
				{
					((RDBMSDataSource)this.DataSource).Connection.Open();
					closeConn = true;
				}
				else closeConn=false;

				base.BeginTransaction();
				Transaction = ((RDBMSDataSource)this.DataSource).Connection.BeginTransaction();
			}
		}
		public override void Commit()
		{
			// Requires an active transaction, since it is used without a null check; the database
			// commits before the snapshots are merged.
			Transaction.Commit();
			Transaction = null;
			base.Commit();
			if(closeConn) ((RDBMSDataSource)this.DataSource).Connection.Close();
		}
		public override void Rollback()
		{
			if(Transaction != null) Transaction.Rollback();
			Transaction = null;
			base.Rollback();
			if(closeConn) ((RDBMSDataSource)this.DataSource).Connection.Close();
		}
	}
}

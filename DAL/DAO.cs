/*
 * Base for data access objects that fill and save a DataTable through a DataSource, with
 * snapshot-based transactions. Save records a copy of each DataSet's pending changes in a static
 * map shared by every DAO. BeginTransaction empties that map. Rollback rejects the live changes of
 * each recorded DataSet, while Commit rejects them and merges the recorded copy back. The shorter
 * FilteredLoad overloads pass null for the missing sort and column list.
 */
using System;
using System.Data;
using System.Collections;

namespace DAL 
{
	public abstract class DAO
	{
		private DataTable table;
		/// <summary>
		/// Keyed by DataSet, so DAOs whose tables share a DataSet share one snapshot; null means
		/// nothing was saved since the last transaction boundary.
		/// </summary>
		protected static Hashtable changesDatasets = null;
		public DataTable Table
		{
			get { return table; }
			set { table = value; }
		}

		private DataSource dataSource;
		public DataSource DataSource
		{
			get { return dataSource; }

		}

		public DAO(DataSource dataSource)
		{
			this.dataSource = dataSource;
		}

		//abstract methods
		public abstract void Init();
		public abstract void Load();
		public abstract void FilteredLoad(String filterExpr,String sortExpr,ArrayList attributes);

		//virtual methods
		public virtual void FilteredLoad(String filterExpr,String sortExpr)
		{
			FilteredLoad(filterExpr,sortExpr,null);
		}

		public virtual void FilteredLoad(String filterExpr)
		{
			FilteredLoad(filterExpr,null);
		}

		public virtual void Save()
		{
			if(changesDatasets == null) changesDatasets = new Hashtable();
			if(!changesDatasets.ContainsKey(this.table.DataSet))
			{
				changesDatasets.Add(this.table.DataSet,this.table.DataSet.GetChanges());
			}
			// A table first edited after the snapshot was taken adds its changes to it.
			else
			{
				DataSet changes = (DataSet)changesDatasets[this.table.DataSet];
				if(changes == null) changesDatasets[this.table.DataSet] = this.table.DataSet.GetChanges();
				else if(changes.Tables[this.table.TableName].Rows.Count == 0 && this.table.GetChanges() != null) changes.Merge(this.table.GetChanges());
			}
		}
		public virtual void BeginTransaction()
		{
			changesDatasets = null;
		}

		public virtual void Commit()
		{
			if(changesDatasets != null)
			{
				foreach(DataSet ds in changesDatasets.Keys)
				{
					ds.RejectChanges();
					if(changesDatasets[ds]!= null) ds.Merge((DataSet)changesDatasets[ds]);
				}
				//reset changed
				changesDatasets = null;
			}
		}

		public virtual void Rollback()
		{
			if(changesDatasets != null)
			{
				foreach(DataSet ds in changesDatasets.Keys)
				{
					ds.RejectChanges();
				}
				//reset changed
				changesDatasets = null;
			}
		}

		
	}
}

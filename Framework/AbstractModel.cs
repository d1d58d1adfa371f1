using System.Data;
using System.Collections;

using DAL;

namespace Framework
{
	/// <summary>
	/// Summary description for AbstractModel.
	/// </summary>
	public abstract class AbstractModel : Observerable, ICommand 
	{
		#region Private vars

		/// <summary>
		/// Subclasses must assign dao, normally in Init. Table, Load, FilteredLoad and Save all
		/// throw DAOReferenceNotSetException without it.
		/// </summary>
		protected DAOFactory daoFactory;
		protected ModelFactory modelFactory;
		protected DAO dao;
		#endregion
		#region Properties
		/// <summary>
		/// A model hátterében lévő DataTable
		///	</summary>
		/// <value>
		/// A model dao-jának a DataTable-ja.
		///</value>
		public DataTable Table
		{get
		{
			if(dao == null)
				throw new DAOReferenceNotSetException();

			return dao.Table;
		}
		set
		{
			if(dao == null)
				throw new DAOReferenceNotSetException();
			// TableChanged runs after the new table is in the DAO, so overrides see the new value.
			dao.Table = value;
			this.TableChanged();
		}
	}

		object id;
		/// <summary>
		/// A model-hez tarozó adatbázis rekord ID — az adott rekord
		/// azonosítja ami alapján azonosítható a háttérben és így lekérdezhető 
		/// a hozzá tartozó rekordok listája.
		/// 
		/// Ha a model még nem tárolja perzisztensen az adatait az ID értéke
		/// null kell legyen (Adatmódosítások során ez fontos információ lehet)
		/// </summary>
		public object ID
		{
			get
			{
				return id;
			}
			set
			{
				// IdChanged fires on every assignment, even when the value is unchanged.
				id = value;
				this.IdChanged();
			}
		}
		#endregion
		#region ctor

		public AbstractModel(DAOFactory daoFactory, ModelFactory modelFactory)
		{
			this.daoFactory = daoFactory;
			this.modelFactory = modelFactory;
		}
		#endregion
		#region Methods

		/// <summary>
		/// Elvégzi a model inicializálásával kapcsolatos feladatokat - pl:
		/// <list>
		/// <item> A modell DAO-jának beállítása</item>
		/// </list>
		/// </summary>
		public virtual void Init()
		{
			// Subclasses set dao first and then call base.Init, as ServerSettingsModel does.
			if(dao != null)
				dao.Init();
			else
				throw new DAOReferenceNotSetException();
		}

		/// <summary>
		/// Betölti a modellhez tartozó adatokat
		/// </summary>
		public virtual void Load()
		{
			if(dao != null)
				dao.Load();
			else
				throw new DAOReferenceNotSetException();
		}

		/// <summary>
		/// Betölti a modell-hez tartozó adatokat az SQL WHERE, ORDER BY kifejezéseknek megfelelően.
		/// </summary>
		/// <param name="filterExpr">Szűrő kifejezés SQL WHERE záradék formátumában pl.: "column LIKE '%' and column2 != NULL"</param>
		/// <param name="sortExpr">Rendezési kifejezés SQL ORDER BY záradék formátumában pl.: kategoria_neve ASC, termek_neve DESC</param>
		public virtual void FilteredLoad(string filterExpr, string sortExpr, ArrayList attributes)
		{
			if(dao != null)
				dao.FilteredLoad(filterExpr, sortExpr, attributes);
			else
				throw new DAOReferenceNotSetException();
		}

		/// <summary>
		/// Omitted sort and attribute arguments are passed down as null.
		/// </summary>
		public virtual void FilteredLoad(string filterExpr, string sortExpr)
		{
			FilteredLoad(filterExpr, sortExpr, null);
		}

		public virtual void FilteredLoad(string filterExpr)
		{
			FilteredLoad(filterExpr, null);
		}


		/// <summary>
		/// Elvégzi a model perzisztenciával kapcsolatos feladatait - pl:
		/// <list type="unordered">
		///	<item>Beállítja a model dao-hoz tartozó DataTable-t</item>
		///	<item>Menti a model State-eit</item>
		/// </list>
		/// </summary>
		public virtual void Save()
		{
			if(dao != null)
				dao.Save();
			else
				throw new DAOReferenceNotSetException();
		}

		protected virtual void TableChanged()
		{	
		}
		protected virtual void IdChanged()
		{
		}

		public virtual void DoCommand(Command cmd)
		{
			// Adds the model's ToString() text, not the object, and this entry counts toward
			// Route.Count in AbstractControl.DoCommand.
			cmd.AddRouteNode(this.ToString());
	
			// The return value is not used, and nothing here marks the command handled. An
			// override must call SetHandled, or the controls keep routing the command.
			this.BeforeDoCommand(cmd);

			this.AfterDoCommand(cmd);
		}
		
		public virtual bool BeforeDoCommand(Command cmd)
		{
			return true;
		}

		public virtual void AfterDoCommand(Command cmd)
		{
		}
		#endregion
	}
}

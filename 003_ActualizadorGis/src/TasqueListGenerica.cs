/*
 * Runs a list of child tasks in insertion order as one task, passing each child's before/after
 * events on as its own and folding the child results into one result. The children are also
 * exposed as a read-only IList/IBindingList with browsable ITasque property descriptors, so a
 * Windows Forms control can bind to them. TasqueListGenericaShowAllErrors marks children added
 * with one argument as ignorable and reports ignored failures as Falhou.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using GWCommonNET;

namespace ActualizadorGis
{

	public class TasqueListGenerica : TasqueBase, ITypedList, IBindingList, IList
	{
		/// <summary>
		/// Browsable ITasque properties, looked up once in the constructor and returned for every
		/// GetItemProperties call.
		/// </summary>
		private PropertyDescriptorCollection properties;
		/// <summary>
		/// Protected so subclasses can run their own loop over the same children in insertion
		/// order.
		/// </summary>
		protected List<ITasque> listaTasques;


		public TasqueListGenerica(string descr)
			: base(descr)
		{
			listaTasques = new List<ITasque>();
			properties = TypeDescriptor.GetProperties(typeof(ITasque),
											new Attribute[] { new BrowsableAttribute(true) });

		}

		/// <summary>
		/// Children added here stop the list on failure and are marked to run.
		/// </summary>
		public virtual void AddTasque(ITasque tk)
		{
			AddTasque(tk, false, true);
		}


		public virtual void AddTasque(ITasque tk, bool ignorarSeDerErro)
		{
			AddTasque(tk, ignorarSeDerErro, true);
		}

		/// <summary>
		/// Sets the child's flags and parent link before storing it. Duplicates are not checked, so
		/// the same task added twice runs twice.
		/// </summary>
		public virtual void AddTasque(ITasque tk, bool ignorarSeDerErro, bool executarTarefa)
		{
			tk.IgnorarSeDerErro = ignorarSeDerErro;
			tk.ExecutarTarefa = executarTarefa;
			tk.ParentTasque = this;
			listaTasques.Add(tk);
		}

        protected override void DefinirParametrosAntesDeExecutar(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode)
        {
        }

		protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
            bool aSucedeu = false, algumaCoisaFalhou = false, algoFalhouIgnorou = false;
			log = "";
            foreach (ITasque tk in listaTasques)
			{
                // Handlers are attached only for this child's run and detached right after. A
                // child's events therefore surface as this list's events only while it runs.
                TasqueEventHandler beforeMethod = new TasqueEventHandler(ExecutionInfo_BeforeActionExecute);
                TasqueEventHandler afterMethod = new TasqueEventHandler(ExecutionInfo_AfterActionExecute);

                tk.BeforeActionExecute += beforeMethod;
                tk.AfterActionExecute += afterMethod;

				TasqueResultEnum result = tk.Executar(executionInfo, executionMode);

                tk.BeforeActionExecute -= beforeMethod;
                tk.AfterActionExecute -= afterMethod;

                // In Testar mode every failure is tolerated, so the whole list gets checked. In
                // Executar mode only children with IgnorarSeDerErro are skipped. Any other failure
                // returns Falhou at once, and later children do not run.
                if (result == TasqueResultEnum.Falhou)
				{
					if (tk.IgnorarSeDerErro || executionMode == TasqueExecutionModeEnum.Testar)
					{
						algoFalhouIgnorou = true;
						continue;
					}
					return TasqueResultEnum.Falhou;
				}

				if (result == TasqueResultEnum.Sucesso)
				{
					aSucedeu = true;
				}
				else if (result == TasqueResultEnum.ConcluiuComErros)
				{
					algumaCoisaFalhou = true;
				}
			}
            // Precedence: any ConcluiuComErros or ignored failure gives ConcluiuComErros, then any
            // success gives Sucesso, else NaoExecutado. For example, Sucesso, ignored Falhou,
            // Sucesso gives ConcluiuComErros, and an empty list gives NaoExecutado.
            if (algumaCoisaFalhou)
            {
                return TasqueResultEnum.ConcluiuComErros;
            }
            if (algoFalhouIgnorou)
            {
                return TasqueResultEnum.ConcluiuComErros;
            }
            if (aSucedeu)
            {
                return TasqueResultEnum.Sucesso;
            }
            return TasqueResultEnum.NaoExecutado;
		}


        /// <summary>
        /// Re-raises the child's event arguments as this list's own event. Nested lists thus pass
        /// events up the whole tree, though the child's sender is not passed on.
        /// </summary>
        protected void ExecutionInfo_BeforeActionExecute(object sender, TasqueEventArgs e)
        {
            this.OnBeforeActionExecute(e);
        }

        protected void ExecutionInfo_AfterActionExecute(object sender, TasqueEventArgs e)
        {
            this.OnAfterActionExecute(e);

        }

		/// <summary>
		/// Children are reset before the list's own result.
		/// </summary>
		public override void ResetResultado()
		{
			foreach (ITasque tk in listaTasques)
			{
				tk.ResetResultado();
			}
			base.ResetResultado();
		}

		/// <summary>
		/// Builds one element holding the list's own report, followed by a Taskblock element with
		/// each child's report in order. The block is left out when there are no children.
		/// </summary>
		public override HReportElement HResultado()
		{
			HReportElement hre = new HReportElement();

			hre.AddChild(base.HResultado());

			if (listaTasques.Count > 0)
			{
				HReportElement blocoTasques = hre.AddChild(HReportBlockTypes.Taskblock);

				foreach (ITasque tk in listaTasques)
				{
					blocoTasques.AddChild(tk.HResultado());
				}
			}
			return hre;
		}

		#region a implementar IList

		/// <summary>
		/// Through IList, children cannot be added, inserted, removed or replaced; only AddTasque
		/// adds them.
		/// </summary>
		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Empties the list even though IsReadOnly reports true, and raises no ListChanged.
		/// </summary>
		public virtual void Clear()
		{
			listaTasques.Clear();
		}

		public bool Contains(object value)
		{
			// A value that is not an ITasque throws InvalidCastException instead of returning
			// false.
			return listaTasques.Contains((ITasque)value);
		}

		public int IndexOf(object value)
		{
			return listaTasques.IndexOf((ITasque)value);
		}

		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public bool IsFixedSize
		{
			get { return true; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public object this[int index]
		{
			get
			{
				return listaTasques[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Writes every child into array starting at index, so the array needs Count free slots
		/// from there.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			int linhaDest = index;
			for (int i = 0; i < this.Count; i++)
			{
				array.SetValue(listaTasques[i], linhaDest);
				linhaDest++;
			}
		}

		public int Count
		{
			get { return listaTasques.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			// Returns the inner list itself, so locking on it locks the list used for execution.
			get { return listaTasques; }
		}

		public IEnumerator GetEnumerator()
		{
			return listaTasques.GetEnumerator();
		}

		#endregion

		#region ITypedList Members

		/// <summary>
		/// listAccessors is ignored; the same ITasque descriptors are always returned.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return properties;
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return typeof(ITasque).Name;
		}

		#endregion

		#region IBindingList Members

		/// <summary>
		/// Raises ListChanged to any subscribers through the backing delegate below.
		/// </summary>
		protected virtual void OnListChanged(ListChangedEventArgs ev)
		{
			if (onListChanged != null)
				onListChanged(this, ev);
		}

		/// <summary>
		/// Backing delegate for the explicit add/remove accessors of ListChanged.
		/// </summary>
		ListChangedEventHandler onListChanged = null;

		// Summary:
		//     Indicates that the collection changed.
		public event ListChangedEventHandler ListChanged
		{
			add
			{
				onListChanged += value;
			}
			remove
			{
				onListChanged -= value;
			}
		}

		#endregion

		#region IBindingList Members


		/// <summary>
		/// The index, sort, search and AddNew members throw a plain Exception. AllowNew,
		/// SupportsSearching and SupportsSorting are false, so binding clients are told not to use
		/// them.
		/// </summary>
		public void AddIndex(PropertyDescriptor property)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public object AddNew()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// AllowEdit true lets a bound control edit properties of the existing child tasks.
		/// </summary>
		public bool AllowEdit
		{
			get { return true; }
		}

		public bool AllowNew
		{
			get { return false; }
		}

		public bool AllowRemove
		{
			get { return false; }
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public int Find(PropertyDescriptor property, object key)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool IsSorted
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void RemoveSort()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public ListSortDirection SortDirection
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public PropertyDescriptor SortProperty
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}

		public bool SupportsChangeNotification
		{
			get { return true; }
		}

		public bool SupportsSearching
		{
			get { return false; }
		}

		public bool SupportsSorting
		{
			get { return false; }
		}

		#endregion
	}

	/// <summary>
	/// Same runner, but children added with one argument tolerate failure, and any ignored failure
	/// still makes the list report Falhou.
	/// </summary>
	public class TasqueListGenericaShowAllErrors : TasqueListGenerica
	{
		public TasqueListGenericaShowAllErrors(string descr)
			: base(descr)
		{
		}

		/// <summary>
		/// Only this overload forces ignoring. The two- and three-argument overloads keep whatever
		/// flag the caller gives.
		/// </summary>
		public override void AddTasque(ITasque tk)
		{
			base.AddTasque(tk, true);
		}

        /// <summary>
        /// Same loop as the base class; only the final precedence of results differs.
        /// </summary>
        protected override TasqueResultEnum ExecutarTasque(ITasqueExecutionInfo executionInfo, TasqueExecutionModeEnum executionMode, out string log)
		{
			bool aSucedeu = false, algumaCoisaFalhou = false, algoFalhouIgnorou = false;
			log = "";
			foreach (ITasque tk in listaTasques)
			{
                TasqueEventHandler beforeMethod = new TasqueEventHandler(ExecutionInfo_BeforeActionExecute);
                TasqueEventHandler afterMethod = new TasqueEventHandler(ExecutionInfo_AfterActionExecute);

                tk.BeforeActionExecute += beforeMethod;
                tk.AfterActionExecute += afterMethod;

                TasqueResultEnum result = tk.Executar(executionInfo, executionMode);

                tk.BeforeActionExecute -= beforeMethod;
                tk.AfterActionExecute -= afterMethod;
			    
			    if (result == TasqueResultEnum.Falhou)
				{
					if (tk.IgnorarSeDerErro || executionMode == TasqueExecutionModeEnum.Testar)
					{
						algoFalhouIgnorou = true;
						continue;
					}
					return TasqueResultEnum.Falhou;
				}

				if (result == TasqueResultEnum.Sucesso)
				{
					aSucedeu = true;
				}
				else if (result == TasqueResultEnum.ConcluiuComErros)
				{
					algumaCoisaFalhou = true;
				}
			}
			if (algumaCoisaFalhou)
			{
				return TasqueResultEnum.ConcluiuComErros;
			}
			// Unlike the base class, an ignored failure returns Falhou unless some child concluded
			// with errors. For example, Sucesso plus an ignored Falhou gives Falhou, and adding a
			// ConcluiuComErros gives ConcluiuComErros.
			if (algoFalhouIgnorou)
			{
				return TasqueResultEnum.Falhou;
			}
			if (aSucedeu)
			{
				return TasqueResultEnum.Sucesso;
			}
			return TasqueResultEnum.NaoExecutado;
		}

	}
}

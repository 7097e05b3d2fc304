/*
 * Presents a C1DataSet to data binding as a one-item typed list whose item properties are the data
 * set's table views and the relations reachable from them. DataSetTypedList holds a single
 * ListCustomTypeDescriptor, which answers every property query by calling back into the list's
 * GetItemProperties with no accessors. GetItemProperties and GetListName read a chain of list
 * accessors, a TableViewPropertyDescriptor first and then RelationPropertyDescriptors, and turn it
 * into item descriptors or a dotted name. Both return empty results while the data set's
 * operations are disabled.
 */
namespace App.Data
{
	using System;
	using System.Collections;
    using System.ComponentModel;
	using C1.Data.SchemaObjects;

	/// <summary>
	/// A wrapper class for the one returned by GetItemProperties() of ITypedList,
	/// exposing the item properties of the typed list as its own.
	/// </summary>
	[TypeConverter(typeof(C1.Data.Design.UniversalNullValueConverter))]
	class ListCustomTypeDescriptor : System.ComponentModel.ICustomTypeDescriptor, IEditableObject
	{
		ITypedList				m_typedList;
		IList					m_list;

		internal ListCustomTypeDescriptor(ITypedList typedList, IList list)
		{
			m_typedList = typedList;
			m_list = list;
		}

		#region ICustomTypeDescriptor implementation

		AttributeCollection ICustomTypeDescriptor.GetAttributes()
		{
			return new AttributeCollection(new Attribute[0]);
		}

		string ICustomTypeDescriptor.GetClassName()
		{
			return null;
		}

		string ICustomTypeDescriptor.GetComponentName()
		{
			return null;
		}

		TypeConverter ICustomTypeDescriptor.GetConverter()
		{
			return null;
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
		{
			return null;
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
		{
			return null;
		}

		object ICustomTypeDescriptor.GetEditor(Type c)
		{
			return null;
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
		{
			return null;
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] c)
		{
			return null;
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
		{
            // Null accessors give the top level: one descriptor per named table view, plus
            // expandable ones.
            return m_typedList.GetItemProperties(null);
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] c)
		{
			// The attribute filter is not applied, so both overloads return the same set.
			return m_typedList.GetItemProperties(null);
		}

		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor c)
		{
			// Property values are read with the wrapper itself as the component.
			return this;
		}

		void IEditableObject.BeginEdit()
		{
		}

		void IEditableObject.EndEdit()
		{
		}

		void IEditableObject.CancelEdit()
		{
			// The wrapper is the list's only item, not a new row, so cancelling an edit keeps it.
		}
		#endregion
	}


	/// <summary>
	/// The list's only item is the wrapper added by the constructor, so binding sees one row whose
	/// columns are the table views.
	/// </summary>
	class DataSetTypedList : CollectionBase, ITypedList
	{
		C1DataSet	m_dataSet;

		internal DataSetTypedList(C1DataSet dataSet)
		{
			m_dataSet = dataSet;

			// always put ourself as the 1st one
            List.Add(new ListCustomTypeDescriptor(this, List));
		}

		/// <summary>
		/// Example: accessors [view Customers, relation Orders] with last null give
		/// "Customers.Orders". Returns "" if the first accessor is not a table view or any later
		/// one is not a relation.
		/// </summary>
		internal static string BuildPathName(C1DataSet owner, PropertyDescriptor[] listAccessors, TableView last)
		{
			if (listAccessors == null || listAccessors.Length == 0)
			{
				// without accessors, return the table view's name or else the site's name
				if (last != null)
					return last.Name;
				return (owner.Site != null) ? owner.Site.Name : "";
			}

			Diagram diagram = owner.Diagram;
			if (diagram == null)
				return "";

			// Table views are refreshed before names or descriptors are read from the diagram.
			diagram.RefreshTableViews();

			string listName = "";
			int i = 0;
			if (last == null)
			{
				// If last == null, we should extract last from listAccessors[0].
				TableViewPropertyDescriptor first = listAccessors[0] as TableViewPropertyDescriptor;
				if (first == null)
					return "";

				last = first.TableView;
				// The first accessor has now been consumed, so the relation loop starts at the
				// second.
				++i;
			}
			listName = last.Name;

			for (int j = i; j < listAccessors.Length; ++j)
			{
				RelationPropertyDescriptor relPropDesc = listAccessors[j] as RelationPropertyDescriptor;
				if (relPropDesc == null)
					return "";

				listName += "." + relPropDesc.Relation.Name;
				last = relPropDesc.Relation.Child;
			}
			return listName;
		}

		/// <summary>
		/// Builds the item properties for the list reached through the given list accessors.
		/// </summary>
		internal static PropertyDescriptorCollection GetChildDescriptors(BoundDataView dataView, C1DataSet owner, PropertyDescriptor[] listAccessors, TableView last)
		{
			Diagram diagram = owner.Diagram;
			if (diagram == null)
				return new PropertyDescriptorCollection(new PropertyDescriptor[0]);

			diagram.RefreshTableViews();

			if (listAccessors == null || listAccessors.Length == 0)
			{
				ArrayList al = new ArrayList();
				// Must add descriptor for Parent table
				for (int j = 0; j < diagram.TableViews.Count; ++j)
				{
					TableView diagEntity = diagram.TableViews[j];
					if (diagEntity.Name == "")
						continue;
					al.Add(new TableViewPropertyDescriptor(owner, diagEntity, false));
				}

				// A second, "_"-prefixed expandable descriptor is added for each named view with a
				// relation exposed in binding; the break keeps it to one per view. Web components
				// get only the plain descriptors.
				if (!owner.IsWebComponent)
				{
					for (int j = 0; j < diagram.TableViews.Count; ++j)
					{
						TableView diagEntity = diagram.TableViews[j];
						if (diagEntity.Name == "")
							continue;
						foreach (ViewRelation rel in diagEntity.Children)
						{
							if (rel.ExposedInBinding)
							{
								al.Add(new TableViewPropertyDescriptor(owner, diagEntity, true));
								break;
							}
						}
					}
				}

				return new PropertyDescriptorCollection((PropertyDescriptor[]) al.ToArray(typeof(PropertyDescriptor)));
			}

			bool	fine = true;
			int		i = 0;
			bool	expandable = true;
			{
				// Holds each view visited on the path, so a relation leading back to one of them
				// ends the walk.
				ArrayList	nestedEntities = new ArrayList();

				if (last == null)
				{
					// If last == null, we should extract last from listAccessors[0].
					TableViewPropertyDescriptor first = listAccessors[0] as TableViewPropertyDescriptor;
					if (first == null)
						return new PropertyDescriptorCollection(new PropertyDescriptor[0]);

					last = first.TableView;
					nestedEntities.Add(last);
					++i;
					// A non-expandable first descriptor stops the loop at once, so later accessors
					// are ignored and descriptors come from the first view alone.
					expandable = first.IsExpandable;
				}


				// Example: [view Customers (expandable), relation Orders, relation back to
				// Customers] adds Orders, then finds Customers already visited, sets fine to false
				// and returns an empty collection.
				for (; fine && expandable && i < listAccessors.Length; ++i)
				{
					// Let's search inside the list for next point of join
					RelationPropertyDescriptor rdesc = listAccessors[i] as RelationPropertyDescriptor;
					if (rdesc == null)
						fine = false;
					else
					{
						last = rdesc.Relation.Child;
						if (last == null)
							fine = false;
						else if (nestedEntities.IndexOf(last) != -1)
							// duplicated entry
							fine = false;
						else
							nestedEntities.Add(last);
					}
				}

				// The descriptors come from the last view reached, with the visited list passed
				// on.
				return fine ? BoundDataView.BuildPropertyDescriptors(dataView, owner, last, null, expandable, nestedEntities) 
					: new System.ComponentModel.PropertyDescriptorCollection(new PropertyDescriptor[0]);
			}
		}

#region ITypedList implementation

        /// <summary>
        /// Implementation of ITypedList.GetItemProperties() method.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if (m_dataSet.AreOperationsDisabled)
                return new PropertyDescriptorCollection(new PropertyDescriptor[0]);

            // Outside design mode the data set's structure is refreshed before descriptors are
            // built.
            if (!m_dataSet.InDesignMode)
                m_dataSet.RefreshStructure();

            return GetChildDescriptors(null, m_dataSet, listAccessors, null);
        }

		/// <summary>
		/// Implementation of ITypedList.GetListName() method.
		/// </summary>
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
            if (m_dataSet.AreOperationsDisabled)
                return "";

			string prefix = "";
			if (listAccessors != null && listAccessors.Length != 0)
			{
				TableViewPropertyDescriptor first = listAccessors[0] as TableViewPropertyDescriptor;
				// The "_" prefix matches the name TableViewPropertyDescriptor gives expandable
				// views, so the list name lines up with the property name.
				if (first != null && first.IsExpandable)
					prefix = "_";
			}
			return prefix + BuildPathName(m_dataSet, listAccessors, null);
		}

#endregion
	}
}

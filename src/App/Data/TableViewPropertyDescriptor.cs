namespace App.Data
{
    using System;
    using System.ComponentModel;
    using C1.Data.SchemaObjects;

    /// <summary>
    /// Subclass of PropertyDescriptor for TableViews in the DataSet.
    /// </summary>
    class TableViewPropertyDescriptor : PropertyDescriptor
    {
        C1DataSet m_dataSet;
        TableView m_diagEntity;
        bool	  m_expandable;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSet"> DataSet this descriptor associate with. </param>
        /// <param name="diagEntity"> TableView instance this descriptor associate with. </param>
        /// <param name="expandable"> True if return type of this descriptor is parent related type; otherwise false. </param>
        public TableViewPropertyDescriptor(C1DataSet dataSet, TableView diagEntity, bool expandable)
            : base((expandable ? "_": "") + diagEntity.Name, null)
        {
            m_dataSet = dataSet;
            m_diagEntity = diagEntity;
            m_expandable = expandable;
        }

#region PropertyDescriptor implementation

        /// <summary>
        /// Implementation of PropertyDescriptor.ComponentType property.
        /// </summary>
        public override Type ComponentType
        {
            // The owning type is reported as C1DataTable, though GetValue ignores the component
            // passed in.
            get { return typeof(C1DataTable); }
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.IsReadOnly property.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.PropertyType property.
        /// </summary>
        public override Type PropertyType
        {
            // Bound controls treat this property as a child list, which is what GetValue returns.
            get { return typeof(IBindingList); }
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.GetChildProperties() method.
        /// </summary>
        public override PropertyDescriptorCollection GetChildProperties(object instance, Attribute[] filter)
        {
            return base.GetChildProperties(instance, filter);
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.GetValue() method.
        /// </summary>
        public override object GetValue(object component)
        {
            // A new view is built on each call, so two reads never share an instance.
            return new BoundDataView(m_dataSet, m_diagEntity, null, m_expandable, null, null);
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.SetValue() method.
        /// </summary>
        public override void SetValue(object component, object value)
        {
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.CanResetValue() method.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.ResetValue() method.
        /// </summary>
        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Implementation of PropertyDescriptor.ShouldSerializeValue() method.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

#endregion

        /// <summary>
        /// TableView instance this descriptor associate with.
        /// </summary>
        internal TableView TableView { get { return m_diagEntity; } }

        /// <summary>
        /// True if return type of this descriptor is parent related type; otherwise false.
        /// </summary>
        internal bool IsExpandable { get { return m_expandable; } }
    }
}

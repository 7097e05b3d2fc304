/*
 * Abstract base for designer collection editors that show a collection in a
 * BaseCollectionEditorCtrl. The control is hosted either in a modal BaseCollectionEditorForm
 * (EditValue, ManualEdit) or in a control the caller supplies (ModelessEdit). Subclasses implement
 * add, remove and swap through the abstract methods. They may override the virtual hooks for
 * rename, clipboard, sort, item text and image indexes, whose defaults turn those features off.
 * Both edit paths assign CollectionEditor before Collection on the control, because the control's
 * Collection setter calls back into GetItemText and GetObjectId. BeforeEdit runs after setup;
 * AfterEdit runs only after the modal dialog closes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Collections;
using App.Data;

namespace C1.Data.Designer
{
	public abstract class BaseCollectionEditor:CollectionEditor
	{
        #region declarations
        private Type _itemType;
		protected bool _simpleMode = false;
		protected BaseCollectionEditorForm _formEditor = null;
		protected BaseCollectionEditorCtrl _ctrlEditor;
		/// <summary>
		/// Fraction of the control's width given to the item list. The control multiplies its width
		/// by it, so 0.5 on a 408-pixel control gives a 204-pixel list.
		/// </summary>
		protected double _splitterPosition = 50 / 100.0;
		protected object _collection;
		protected string _caption = Consts.strCollection;
        protected bool _enableRename;
        #endregion declarations

        #region Constructors
		public BaseCollectionEditor(Type type):base(type)
		{
			_itemType = type;
            _enableRename = true;
		}
        #endregion Constructors

        #region Public methods
        /// <summary>
        /// The control calls this for any toolbar button other than its four built-in ones;
        /// returning true marks the designer as changed.
        /// </summary>
        virtual public bool OnCustomAction(ToolBarButton btn)
		{
			return false;
		}
		virtual public void BeforeEdit()
		{
		}
		virtual public void AfterEdit()
		{
		}
		public abstract object AddItem();
		public abstract bool RemoveItem(object obj);
		public abstract void DoSwap(int index1, int index2);

		virtual public bool RenameItem(object obj, string newName)
		{
			return false;
		}

		virtual public void CopyItemsToClipboard(ArrayList items)
		{
		}

		virtual public bool CanPaste()
		{
			return false;
		}

		virtual public bool CanCopy(object obj)
		{
			return false;
		}

		virtual public bool CanRemove(object obj)
		{
			return true;
		}

		virtual public void PasteFromClipboard()
		{
		}
		virtual public string GetItemText(object obj)
		{
			return obj.ToString();
		}
        /// <summary>
        /// The instance's ToString and type name form the window title. ShowDialog blocks until the
        /// form closes, and the same value object is returned, so edits are made to it in place.
        /// </summary>
        internal object EditCollection(object instance, Object value)
		{
			_collection = value;
			_formEditor = new BaseCollectionEditorForm();
			_ctrlEditor = _formEditor.ctrlEditor;
			_ctrlEditor.propertyGrid.ToolbarVisible = !this.SimpleMode;
			_ctrlEditor.CollectionEditor = this;
			_ctrlEditor.Collection = value;
			_ctrlEditor.itemStatusPanel.Text = _caption;
			_formEditor.Text = instance.ToString() + "(" + instance.GetType().ToString() + ") - " + _caption;
			_ctrlEditor.SplitterPosition = _splitterPosition;
			// By default the add button gets image index -1, because GetNewObjectId returns -1
			// unless it is overridden.
			_ctrlEditor.addButton.ImageIndex = GetNewObjectId();
			BeforeEdit();
			_formEditor.ShowDialog();
			AfterEdit();
			return value;
		}

        public object ManualEdit(object instance, Object value)
		{
            return EditCollection(instance, value);
		}

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
		{
			return EditCollection(context.Instance, value);
		}
		virtual public int GetObjectId(object obj)
		{
			return -1;
		}
		virtual public int GetNewObjectId()
		{
			return -1;
		}
		/// <summary>
		/// Locking keeps the control's Collection setter from rebuilding the tree during DoSwap.
		/// UnlockUpdate then rebuilds the tree once and selects its first node, so node index2 is
		/// selected afterwards to follow the moved item. For example, moving up from index 3 swaps
		/// 3 and 2 and selects node 2.
		/// </summary>
		public void Swap(int index1, int index2)
		{
			_ctrlEditor.LockUpdate();
			DoSwap(index1, index2);
			_ctrlEditor.UnlockUpdate();
			_ctrlEditor.itemTree.SelectedNode = _ctrlEditor.itemTree.Nodes[index2];
		}
		virtual public void Sort()
		{
		}

        /// <summary>
        /// Unlike EditCollection, no form is created and AfterEdit is never called here; the caller
        /// supplies and keeps editorControl.
        /// </summary>
        public void ModelessEdit(BaseCollectionEditorCtrl editorControl, object instance, string propName, object value)
		{
			_collection = value;
			_formEditor = null;
			_ctrlEditor = editorControl;
			_ctrlEditor.propertyGrid.ToolbarVisible = !_simpleMode;
			_ctrlEditor.CollectionEditor = this;
			_ctrlEditor.Collection = value;
			_ctrlEditor.ModelessEditing = true;
			_ctrlEditor.itemStatusPanel.Text = _caption;
			_ctrlEditor.SplitterPosition = _splitterPosition;
			_ctrlEditor.addButton.ImageIndex = GetNewObjectId();
			BeforeEdit();
		}
		internal void RemoveTreeNode(object item)
		{
			for(int i=0;i<_ctrlEditor.itemTree.Nodes.Count;i++)
			{
				// Tags are compared by reference, so only the first node holding this exact object
				// is removed; if none matches, nothing happens.
				if(_ctrlEditor.itemTree.Nodes[i].Tag==item)
				{
					_ctrlEditor.itemTree.Nodes[i].Remove();
					return;
				}
			}
		}
		/// <summary>
		/// Refreshes the text and icon of the node already tagged with item, or appends and selects
		/// a new node; in either case the tree receives focus.
		/// </summary>
		internal void UpsertTreeNode(object item)
		{
			TreeNode node = null;
			for(int i=0;i<_ctrlEditor.itemTree.Nodes.Count;i++)
			{
				if(_ctrlEditor.itemTree.Nodes[i].Tag==item)
				{
					node = _ctrlEditor.itemTree.Nodes[i];
					node.Text = GetItemText(item);
					node.ImageIndex = GetObjectId(item);
					node.SelectedImageIndex = node.ImageIndex;
					break;
				}
			}
			if(node==null)
			{
				node = _ctrlEditor.itemTree.Nodes.Add(GetItemText(item));
				node.ImageIndex = GetObjectId(item);
				node.SelectedImageIndex = node.ImageIndex;
				node.Tag = item;
                _ctrlEditor.itemTree.SelectedNode = node;
			}
			_ctrlEditor.itemTree.Focus();
		}
        #endregion Public methods

        #region Properties
        public bool EnableRename
        {
            get
            {
                return _enableRename;
            }
        }
		public bool SimpleMode
		{
			get 
			{
				return _simpleMode;
			}
		}
		virtual public bool CanSort
        {
			get
			{
				return false;
			}
		}
        #endregion Properties
	}
}

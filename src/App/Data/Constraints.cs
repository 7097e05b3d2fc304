using System;
using System.Collections;

namespace App.Data
{
	//-------------------------------------------------------------
	// ConstraintException

	/// <summary>Represents an exception thrown if an error occurs while updating or setting a field in a <see cref="C1DataTable"/>.</summary>
	public class ConstraintException : System.Exception {
		/// <summary>
		/// These are set only in the constructor and have no setters, so they describe the failure
		/// exactly as it was reported.
		/// </summary>
		private C1DataTable errtable;
		private DataField errfield;
		private object errdata;
		
		/// <summary>Creates an instance of the <see cref="ConstraintException"/> class with the given message, <see cref="C1DataTable"/> where the violation occurred, <see cref="DataField"/> that failed integrity check, and the data that failed the integrity check.</summary>
		/// <param name="message">All exceptions allow you to specify an exception message that is stored in <see cref="Exception.Message"/> as a string. </param>
		/// <param name="table">The erroneous <see cref="C1DataTable"/>.</param>
		/// <param name="field">The erroneous <see cref="DataField"/>.</param>
		/// <param name="data">The data that failed the check.</param>
		public ConstraintException(string message, C1DataTable table, DataField field, object data) : base(message) {
			errtable = table;
			errfield = field;
			errdata = data;
		}
		
		/// <summary>Locates the erroneous <see cref="C1DataTable"/>.</summary>
		public C1DataTable ErrorTable { get {return errtable;}}
		
		/// <summary>Locates the erroneous <see cref="DataField"/>.</summary>
		public DataField ErrorField {get {return errfield;}}
		
		/// <summary>Returns the data that failed the check.</summary>
		public object ErrorData {get {return errdata;}}
	}
	
	//-------------------------------------------------------------
	// ConstraintInfo

	/// <summary>Holds the definition of one integrity constraint.</summary>
	public class ConstraintInfo {
		/// <summary>Boolean expression. Constraint violated if this expression is false (or returns NULL). The Expression should reflect the database behavior, that is, generally to return false if any of the operands are NULL. For example, the boolean expression Not[MyField] returns false if the value of MyField is NULL.</summary>
		#region ** fields
		private string expr = "";
		
		/// <summary>Boolean expression that defines under which conditions the constraint applies.</summary>
		private string cond = "";
		
		/// <summary>Error description.</summary>
		private string msg = "";
		#endregion

		#region ** object model
		/// <summary>
		/// XmlAttribute writes the value as an attribute. DefaultValue("") lets designers and
		/// serializers omit it when empty, and empty is also the field's initial value.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute] 
		[System.ComponentModel.DefaultValue("")]
		public string Expression {get {return this.expr;} set {this.expr = value;}}
		
		/// <summary>Boolean expression that defines under which conditions the constraint applies.</summary>
		[System.Xml.Serialization.XmlAttributeAttribute] 
		[System.ComponentModel.DefaultValue("")]
		public string Condition {get {return this.cond;} set {this.cond = value;}}
		
		/// <summary>Error description.</summary>
		[System.Xml.Serialization.XmlAttributeAttribute] 
		[System.ComponentModel.DefaultValue("")]
		public string ErrorDescription {get {return this.msg;} set {this.msg = value;}}
		
		/// <summary>Carries the object to associate with the error.</summary>
		public object ErrorObj = null;

		#endregion
	}
	
	//-------------------------------------------------------------
	// ConstraintCollection

	/// <summary>A collection of <see cref="ConstraintInfo"/> objects that define the "pending" constraints on a <see cref="C1DataField"/> or <see cref="C1DataTable"/>.</summary>
	public class ConstraintCollection : CollectionBase{

		/// <summary>Returns a specific element of the ConstraintCollection.</summary>
		/// <param name="index">The index of the constraint to return.</param>
		/// <returns>Reference to the constraint.</returns>
		public new ConstraintInfo this[int index]  {
			// The cast assumes that only ConstraintInfo objects are ever stored in the list. An
			// out-of-range index throws from the underlying list.
			get {return (ConstraintInfo)(List[index]);}
		}
			
		/// <summary>Adds a new constraint to the collection.</summary>
		/// <param name="constraint">The constraint to add.</param>
		public void Add(ConstraintInfo constraint) {
			List.Add(constraint);
		}
		
		/// <summary>Inserts a new constraint at the specified index position.</summary>
		/// <param name="index">The index position of where the item is to to be inserted into this collection.</param>
		/// <param name="constraint">The constraint to add.</param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] public void Insert(int index, ConstraintInfo constraint) {
		
			List.Insert(index, constraint);
		}
		
		/// <summary>Removes a constraint from the collection.</summary>
		/// <param name="constraint">The constraint to remove.</param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] public void Remove(ConstraintInfo constraint) {
		
			List.Remove(constraint);
		}

	}//ConstraintCollection

	//-------------------------------------------------------------
	// ConstraintValidator

	internal class ConstraintValidator {

		#region ** fields
		protected BaseRowset tableView;
		protected BaseField fieldDef;
		protected RowExpressionEvaluator mainEvaluator;
		protected RowExpressionEvaluator conditionEvaluator;
		protected bool isFieldLevel;
		protected ConstraintInfo info;

		#endregion
		
		#region ** ctor
		/// <summary>
		/// The validator compiles its expressions here, but names are not resolved until Prepare is
		/// called.
		/// </summary>
		internal ConstraintValidator(BaseRowset rowset, BaseField field, ConstraintInfo info, bool isFieldLevel) {
			tableView = rowset;
			fieldDef = field;
			this.info = info;
			this.isFieldLevel = isFieldLevel;

			// The expression is compiled to return a bool. For a field-level check,
			// UseLatestVersion makes it read the value currently being edited.
			DataExpression expr = new DataExpression(info.Expression, typeof(bool));
			if(this.isFieldLevel) expr.UseLatestVersion = true;
			mainEvaluator = new RowExpressionEvaluator(expr, rowset);

			// An empty Condition means the constraint always applies. In that case
			// conditionEvaluator stays null, and both Prepare and ValidateRow check for that.
			if (info.Condition != "") {
				expr = new DataExpression(info.Condition, typeof(bool));
				conditionEvaluator = new RowExpressionEvaluator(expr, rowset);
			}
		}
		#endregion
		
		#region ** methods

		/// <summary>
		/// Call this before ValidateRow, so that both expressions are resolved against the rowset.
		/// </summary>
		internal void Prepare()
		{
			mainEvaluator.Resolve();
			if (this.conditionEvaluator != null)
				conditionEvaluator.Resolve();
		}

		/// <summary>Check constraint.</summary>
		/// <param name="row">Row number.</param>
		internal void ValidateRow(int row)
		{
			// When the condition is present and false for this row, the constraint does not apply
			// and the row passes.
			if (conditionEvaluator != null
				&& !conditionEvaluator.ComputeBool(row)
			) {
				return;
			}

			// An empty main expression never fails.
			if (mainEvaluator.Text == "")
			{
				return;
			}
			// The row fails when the expression computes false. The exception carries a null field
			// for table-level constraints, which have no fieldDef.
			if (!mainEvaluator.ComputeBool(row))
			{
				throw new ConstraintException(this.info.ErrorDescription, tableView.Table, this.fieldDef==null? null: this.fieldDef.DataField, this.info.ErrorObj);
			}

		}	//ValidateRow
		
		#endregion
	}//ConstraintValidator

	/// <summary>A collection of <see cref="ConstraintInfo"/> objects that define the "pending"
	/// constraints on a <see cref="C1DataField"/> or <see cref="C1DataTable"/>.</summary>
	internal class ConstraintValidatorCollection : CollectionBase {
		#region ** fields
		private BaseRowset rowset;
		private BaseField fld;
		protected bool isFieldLevel;
		/// <summary>
		/// These are the definitions. The base List holds the validators built from them. AddInfo
		/// changes only this list, so new definitions take effect after RebuildValidators.
		/// </summary>
		private ArrayList constraints = new ArrayList();
		#endregion
		
		#region ** ctor
		internal ConstraintValidatorCollection(BaseRowset rowset, BaseField field, bool isFieldLevel) {
			this.rowset = rowset;
			fld = field;
			this.isFieldLevel = isFieldLevel;
		}
		#endregion
		
		#region ** methods
		/// <summary>
		/// This rebuilds every validator from the stored definitions in order, replacing the
		/// previous ones. PrepareAll must run again afterwards.
		/// </summary>
		internal void RebuildValidators()
		{
			Clear();
			foreach (ConstraintInfo info in constraints)
				List.Add(new ConstraintValidator(rowset, fld, info, isFieldLevel));
		}

		internal void PrepareAll()
		{
			foreach(ConstraintValidator c in List)
				c.Prepare();
		}

		internal void ValidateRowAll(int index) {
			// Validators run in list order. The first failure throws, and the remaining
			// constraints for that row are not checked.
			foreach (ConstraintValidator c in List) {
				c.ValidateRow(index);
			}
		} //ValidateRowAll()
		
		public void AddInfo(ConstraintInfo c) {
			this.constraints.Add(c);
		}
		#endregion
		
		#region ** object model
		/// <summary>Gets the central, native list for this collection.</summary>
		internal System.Collections.IList Validators {get {return List;}}
		#endregion
		
	}//ConstraintValidatorCollection
}//App.Data

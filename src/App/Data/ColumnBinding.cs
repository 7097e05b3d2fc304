/*
 * Binds one schema field to its storage ordinal in a table writer. For each row it answers whether
 * the column goes into the SET part of an update, helps locate the row, or has its value
 * refreshed. Fields with an empty DbFieldName take part in none of these. For a cascade key, the
 * write and refresh checks also ask the writer's HasMatchingParent, and the column is neither
 * written nor refreshed while that returns true.
 */
namespace App.Data {
	internal class ColumnBinding {
		protected TableWriterBase Writer;
		protected C1.Data.SchemaObjects.DbTableField Field;
		protected int Ordinal;
		protected bool IsCascadeKey;

		internal ColumnBinding(TableWriterBase entityWriter, C1.Data.SchemaObjects.DbTableField entityField, int storageOrdinal, bool isCascadeKey) {
			Writer = entityWriter;
			Field = entityField;
			Ordinal = storageOrdinal;
			IsCascadeKey = isCascadeKey;
		}

		/// <summary>
		/// Byte-array columns are never used to locate a row. In PrimaryKeyAndChangedFields mode a
		/// key field always qualifies, and a non-key field qualifies when the row has a Current
		/// version and either has no Original version or its Current value differs from the
		/// Original. Example: Original 10 and Current 12 qualifies; 10 and 10 does not.
		/// </summary>
		private bool IsLocateCandidate(StorageRow dvr) {
			if (Field.DbFieldName == "") { return false; }
			if (!Field.UpdateLocate) { return false; }
			if (Field.Type == typeof(System.Byte[])) { return false; }
			switch (Field.Table.UpdateLocateMode) {
				case C1.Data.SchemaObjects.TableUpdateLocateModeEnum.PrimaryKey:
					return Field.PrimaryKey;
				case C1.Data.SchemaObjects.TableUpdateLocateModeEnum.PrimaryKeyAndChangedFields:
					if (!dvr.HasVersion(System.Data.DataRowVersion.Current)) { return Field.PrimaryKey; }
					if (!dvr.HasVersion(System.Data.DataRowVersion.Original)) { return true; }
					return (Field.PrimaryKey || !(dvr[Ordinal, System.Data.DataRowVersion.Current].Equals(dvr[Ordinal, System.Data.DataRowVersion.Original])));
				case C1.Data.SchemaObjects.TableUpdateLocateModeEnum.AllFields:
					return true;
				default:
					return true;
			}
		}

		/// <summary>
		/// Columns auto-incremented by the server are never set. In IfChanged mode a row without an
		/// Original version always writes the column; otherwise the column is written only when
		/// Current differs from Original under Equals.
		/// </summary>
		private bool IsSetCandidate(StorageRow dvr) {
			if (Field.DbFieldName == "") { return false; }
			if (Field.DataSourceReadOnly) { return false; }
			C1.Data.SchemaObjects.AutoIncrementEnum autoIncrement = Field.AutoIncrement;
			if (autoIncrement == C1.Data.SchemaObjects.AutoIncrementEnum.Server || autoIncrement == C1.Data.SchemaObjects.AutoIncrementEnum.ClientAndServer) { return false; }
			switch (Field.UpdateSet) {
				case C1.Data.SchemaObjects.FieldUpdateSetModeEnum.Always:
					return true;
				case C1.Data.SchemaObjects.FieldUpdateSetModeEnum.Never:
					return false;
				case C1.Data.SchemaObjects.FieldUpdateSetModeEnum.IfChanged:
					if (!dvr.HasVersion(System.Data.DataRowVersion.Original)) { return true; }
					return !(dvr[Ordinal, System.Data.DataRowVersion.Current].Equals(dvr[Ordinal, System.Data.DataRowVersion.Original]));
				default:
					return true;
			}
		}

		internal bool ShouldUpdate(StorageRow dvr) {
			return IsSetCandidate(dvr) && !Field.DataSourceReadOnly && !Field.UpdateIgnore;
		}

		internal bool ShouldRefresh(StorageRow dvr) {
			return (Field.DbFieldName != "") && Field.UpdateRefresh;
		}

		internal bool ShouldLocate(StorageRow dvr) {
			return (Field.DbFieldName != "") && IsLocateCandidate(dvr) && !Field.UpdateIgnore;
		}

		/// <summary>
		/// Same test as ShouldUpdate, plus the cascade-key check against the writer.
		/// </summary>
		internal bool ShouldWrite(StorageRow dvr) {
			if (!IsSetCandidate(dvr) || Field.DataSourceReadOnly || Field.UpdateIgnore) { return false; }
			if (IsCascadeKey && Writer.HasMatchingParent(dvr, this)) { return false; }
			return true;
		}

		internal bool ShouldLocateOnUpdate(StorageRow dvr) {
			return (Field.DbFieldName != "") && IsLocateCandidate(dvr) && !Field.UpdateIgnore;
		}

		internal bool ShouldRefreshValue(StorageRow dvr) {
			if ((Field.DbFieldName == "") || !Field.UpdateRefresh) { return false; }
			if (IsCascadeKey && Writer.HasMatchingParent(dvr, this)) { return false; }
			return true;
		}

		internal C1.Data.SchemaObjects.DbTableField DbField {
			get  {
				return Field;
			}
		}

		internal int Index {
			get  {
				return Ordinal;
			}
		}
	}
}

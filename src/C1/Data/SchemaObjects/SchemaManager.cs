/*
 * Routes change events from the schema collections and objects to one process-wide ISchemaManager,
 * and holds a fixed table of numeric codes. TableCollection, RelationCollection and
 * DataSetDefCollection override the CollectionBase completion hooks and call the static Notify
 * methods here, and their Swap methods call NotifySchemaDirty. Each Notify method reads the static
 * _Manager and, when it is set, hands its argument to one matching ISchemaManager method. The
 * manager is shared by every Schema, and events raised while it is null are dropped, so it must be
 * set before the changes it should observe.
 */
namespace C1.Data.SchemaObjects
{
	#region Constants
	/// <summary>
	/// Holds the codes as static readonly ints grouped by hundreds, plus an array that lists them
	/// all in ascending order.
	/// </summary>
	internal class SchemaConstants
	{
		/// <summary>
		/// Returns the stored array itself rather than a copy, so every caller sees the same
		/// instance; index 0 holds None, index 1 holds 100 and index 25 holds 200.
		/// </summary>
		internal static int[] ErrorCodes
		{
			get
			{
				return _errorCodes;
			}
		}

		/// <summary>
		/// Message for the exception that the SchemaManager constructor always throws.
		/// </summary>
		internal static readonly string InstanceErrorMessage = "SchemaManager class cannot be instantiated directly";

		/// <summary>
		/// Zero, the value that the code array starts with.
		/// </summary>
		internal static readonly int None = 0;
		/// <summary>
		/// First message of a verification run; it shares None's slot, whose text is "Verifying...".
		/// </summary>
		internal static readonly int VerifyingCode = None;
		/// <summary>
		/// Each group is contiguous: 100 to 123, 200 to 210, 300 to 309, 400 to 403, then three
		/// codes each for 500, 600, 700 and 800, and 1000 stands alone.
		/// </summary>
		internal static readonly int ErrorCode100 = 100;
		internal static readonly int ErrorCode101 = 101;
		internal static readonly int ErrorCode102 = 102;
		internal static readonly int ErrorCode103 = 103;
		internal static readonly int ErrorCode104 = 104;
		internal static readonly int ErrorCode105 = 105;
		internal static readonly int ErrorCode106 = 106;
		internal static readonly int ErrorCode107 = 107;
		internal static readonly int ErrorCode108 = 108;
		internal static readonly int ErrorCode109 = 109;
		internal static readonly int ErrorCode110 = 110;
		internal static readonly int ErrorCode111 = 111;
		internal static readonly int ErrorCode112 = 112;
		internal static readonly int ErrorCode113 = 113;
		internal static readonly int ErrorCode114 = 114;
		internal static readonly int ErrorCode115 = 115;
		internal static readonly int ErrorCode116 = 116;
		internal static readonly int ErrorCode117 = 117;
		internal static readonly int ErrorCode118 = 118;
		internal static readonly int ErrorCode119 = 119;
		internal static readonly int ErrorCode120 = 120;
		internal static readonly int ErrorCode121 = 121;
		internal static readonly int ErrorCode122 = 122;
		internal static readonly int ErrorCode123 = 123;
		internal static readonly int ErrorCode200 = 200;
		internal static readonly int ErrorCode201 = 201;
		internal static readonly int ErrorCode202 = 202;
		internal static readonly int ErrorCode203 = 203;
		internal static readonly int ErrorCode204 = 204;
		internal static readonly int ErrorCode205 = 205;
		internal static readonly int ErrorCode206 = 206;
		internal static readonly int ErrorCode207 = 207;
		internal static readonly int ErrorCode208 = 208;
		internal static readonly int ErrorCode209 = 209;
		internal static readonly int ErrorCode210 = 210;
		internal static readonly int ErrorCode300 = 300;
		internal static readonly int ErrorCode301 = 301;
		internal static readonly int ErrorCode302 = 302;
		internal static readonly int ErrorCode303 = 303;
		internal static readonly int ErrorCode304 = 304;
		internal static readonly int ErrorCode305 = 305;
		internal static readonly int ErrorCode306 = 306;
		internal static readonly int ErrorCode307 = 307;
		internal static readonly int ErrorCode308 = 308;
		internal static readonly int ErrorCode309 = 309;
		internal static readonly int ErrorCode400 = 400;
		internal static readonly int ErrorCode401 = 401;
		internal static readonly int ErrorCode402 = 402;
		internal static readonly int ErrorCode403 = 403;
		internal static readonly int ErrorCode500 = 500;
		internal static readonly int ErrorCode501 = 501;
		internal static readonly int ErrorCode502 = 502;
		internal static readonly int ErrorCode600 = 600;
		internal static readonly int ErrorCode601 = 601;
		internal static readonly int ErrorCode602 = 602;
		internal static readonly int ErrorCode700 = 700;
		internal static readonly int ErrorCode701 = 701;
		internal static readonly int ErrorCode702 = 702;
		internal static readonly int ErrorCode800 = 800;
		internal static readonly int ErrorCode801 = 801;
		internal static readonly int ErrorCode802 = 802;
		internal static readonly int ErrorCode1000 = 1000;

		/// <summary>
		/// Static fields initialize in textual order, so this array must stay below the code
		/// fields; placed above them it would read each one before it is assigned and hold 63
		/// zeros. In its current place it holds 63 distinct values.
		/// </summary>
		private static int[] _errorCodes = new int[]
			{
				None,
				ErrorCode100, ErrorCode101, ErrorCode102, ErrorCode103, ErrorCode104, ErrorCode105, ErrorCode106,
				ErrorCode107, ErrorCode108, ErrorCode109, ErrorCode110, ErrorCode111, ErrorCode112, ErrorCode113,
				ErrorCode114, ErrorCode115, ErrorCode116, ErrorCode117, ErrorCode118, ErrorCode119, ErrorCode120,
				ErrorCode121, ErrorCode122, ErrorCode123,
				ErrorCode200, ErrorCode201, ErrorCode202, ErrorCode203, ErrorCode204, ErrorCode205, ErrorCode206,
				ErrorCode207, ErrorCode208, ErrorCode209, ErrorCode210,
				ErrorCode300, ErrorCode301, ErrorCode302, ErrorCode303, ErrorCode304, ErrorCode305, ErrorCode306,
				ErrorCode307, ErrorCode308, ErrorCode309,
				ErrorCode400, ErrorCode401, ErrorCode402, ErrorCode403,
				ErrorCode500, ErrorCode501, ErrorCode502,
				ErrorCode600, ErrorCode601, ErrorCode602,
				ErrorCode700, ErrorCode701, ErrorCode702,
				ErrorCode800, ErrorCode801, ErrorCode802,
				ErrorCode1000
			};
	}
	#endregion

	/// <summary>
	/// Acts as the single point of contact that forwards schema change notifications
	/// to the registered ISchemaManager.
	/// </summary>
	public class SchemaManager
	{
		#region Member variables
		/// <summary>
		/// One manager for the whole process, not one per schema; Schema's constructor installs a
		/// C1DataSchemaManager only when this is null, so a manager set earlier is kept.
		/// </summary>
		private static ISchemaManager _Manager;
		#endregion

		#region Constructor
		/// <summary>
		/// Always throws, so no instance is ever created and every member is reached statically.
		/// </summary>
		internal SchemaManager() : base()
		{
			throw new System.Exception(SchemaConstants.InstanceErrorMessage);
		}
		#endregion

		#region ISchemaManager mimicry
		#region Schema
		/// <summary>
		/// The Swap methods of the three collections call this after exchanging two entries,
		/// because a reorder changes neither count nor contents and so fires no insert or remove
		/// hook.
		/// </summary>
		internal static void NotifySchemaDirty(Schema schema)
		{
			if (_Manager != null)
			{
				_Manager.Dirty(schema);
			}		
		}
		#endregion

		#region Entities
		/// <summary>
		/// TableCollection calls this from OnInsertComplete, which CollectionBase runs after the
		/// table is already in the list. CollectionBase.Clear runs OnClear hooks instead of
		/// OnRemoveComplete, so clearing a collection sends no removal notices through these
		/// methods.
		/// </summary>
		internal static void NotifyTableInserted(Table tableEntity)
		{
			if (_Manager != null)
			{
				_Manager.Entities_InsertComplete(tableEntity);
			}
		}

		/// <summary>
		/// Reached from TableCollection.OnRemoveComplete, after the table has left the list.
		/// </summary>
		internal static void NotifyTableRemoved(Table tableEntity)
		{
			if (_Manager != null)
			{
				_Manager.Entities_RemoveComplete(tableEntity);
			}
		}

		internal static void NotifyTableRenamed(Table tableEntity)
		{
			if (_Manager != null)
			{
				_Manager.Entity_NameChangeComplete(tableEntity);
			}
		}

		internal static void NotifyFieldInserted(TableField tableEntityField)
		{
			if (_Manager != null)
			{
				_Manager.EntityFields_InsertComplete(tableEntityField);
			}
		}

		internal static void NotifyFieldRemoved(TableField tableEntityField)
		{
			if (_Manager != null)
			{
				_Manager.EntityFields_RemoveComplete(tableEntityField);
			}
		}

		/// <summary>
		/// Receives the owning table rather than a field, so the manager learns which table's field
		/// list was cleared.
		/// </summary>
		internal static void NotifyFieldsCleared(Table tableEntity)
		{
			if (_Manager != null)
			{
				_Manager.EntityFields_ClearComplete(tableEntity);
			}		
		}

		internal static void NotifyFieldRenamed(Field entityField)
		{
			if (_Manager != null)
			{
				_Manager.Field_NameChangeComplete(entityField);
			}
		}

		/// <summary>
		/// Forwarded with the field itself, so the manager reads the current PrimaryKey value from
		/// it.
		/// </summary>
		internal static void NotifyPrimaryKeyChanged(TableField tableEntityField)
		{
			if (_Manager != null)
			{
				_Manager.TableField_PrimaryKeyChangeComplete(tableEntityField); 
			}
		}

		internal static void NotifyDiagramFieldChanged(TableField compositeEntityField)
		{
			if (_Manager != null)
			{
				_Manager.ComplexEntityField_DiagramEntityFieldChangeComplete(compositeEntityField);
			}		
		}
		#endregion

		#region Diagrams
		/// <summary>
		/// DataSetDefCollection passes its DataSetDef items here on insert, so data set definitions
		/// are reported through the diagram methods of the manager.
		/// </summary>
		internal static void NotifyDiagramInserted(Diagram eventDefL)
		{
			if (_Manager != null)
			{
				_Manager.Diagrams_InsertComplete(eventDefL);
			}		
		}

		/// <summary>
		/// DataSetDefCollection calls this from OnRemoveComplete, after the item has left the list.
		/// </summary>
		internal static void NotifyDiagramRemoved(Diagram eventDefL)
		{
			if (_Manager != null)
			{
				_Manager.Diagrams_RemoveComplete(eventDefL);
			}		
		}

		internal static void NotifyDiagramRenamed(Diagram eventDefL)
		{
			if (_Manager != null)
			{
				_Manager.Diagram_NameChangeComplete(eventDefL);
			}
		}

		internal static void NotifyDiagramTableInserted(TableView tableViewL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramEntities_InsertComplete(tableViewL);
			}		
		}

		internal static void NotifyDiagramTableRemoved(TableView tableViewL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramEntities_RemoveComplete(tableViewL);
			}		
		}

		internal static void NotifyDiagramRelationInserted(ViewRelation viewRelationL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramRelationships_InsertComplete(viewRelationL);
			}		
		}

		internal static void NotifyDiagramRelationRemoved(ViewRelation viewRelationL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramRelationships_RemoveComplete(viewRelationL);
			}		
		}

		/// <summary>
		/// This and the two methods below differ only in which ISchemaManager method receives the
		/// view relation, so callers must pick the one matching the property that changed.
		/// </summary>
		internal static void NotifyViewRelationChanged(ViewRelation viewRelationL)
		{
			if (_Manager != null)
			{
				_Manager.ViewRelation_RelationChangeComplete(viewRelationL);
			}		
		}

		internal static void NotifyViewRelationParentChanged(ViewRelation viewRelationL)
		{
			if (_Manager != null)
			{
				_Manager.ViewRelation_ParentChangeComplete(viewRelationL);
			}			
		}

		internal static void NotifyViewRelationChildChanged(ViewRelation viewRelationL)
		{
			if (_Manager != null)
			{
				_Manager.ViewRelation_ChildChangeComplete(viewRelationL);
			}					
		}

		internal static void NotifyDiagramTableRenamed(TableView tableViewL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramEntity_NameChangeComplete(tableViewL);
			}		
		}

		/// <summary>
		/// The only forwarder with two arguments; both reach the manager together in one call.
		/// </summary>
		internal static void NotifyDiagramTableDefChanged(TableView tableViewL, Table tableEntityL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramEntity_EntityDefChangeComplete(tableViewL, tableEntityL);
			}		
		}

		internal static void NotifyDiagramColumnRemoved(TableViewField tableViewFieldL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramEntityFields_RemoveComplete(tableViewFieldL);
			}		
		}

		internal static void NotifyDiagramColumnInserted(TableViewField tableViewFieldL)
		{
			if (_Manager != null)
			{
				_Manager.DiagramEntityFields_InsertComplete(tableViewFieldL);
			}		
		}
		#endregion

		#region Relationships
		/// <summary>
		/// RelationCollection calls this from OnRemoveComplete once the relation has left the list;
		/// replacing an entry through its int indexer runs the set hooks, not this one.
		/// </summary>
		internal static void NotifyRelationRemoved(Relation relationshipDefL)
		{
			if (_Manager != null)
			{
				_Manager.Relationships_RemoveComplete(relationshipDefL);
			}		
		}

		/// <summary>
		/// RelationCollection calls this from OnInsertComplete, so Add and Insert both reach the
		/// manager after the list has grown.
		/// </summary>
		internal static void NotifyRelationInserted(Relation relationshipDefL)
		{
			if (_Manager != null)
			{
				_Manager.Relationships_InsertComplete(relationshipDefL);
			}		
		}

		internal static void NotifyRelationRenamed(Relation relationshipDefL)
		{
			if (_Manager != null)
			{
				_Manager.Relationship_NameChangeComplete(relationshipDefL);
			}
		}

		internal static void NotifyRelationParentChanged(Relation relationshipDefL)
		{
			if (_Manager != null)
			{
				_Manager.Relationship_ParentChangeComplete(relationshipDefL);
			}
		}

		internal static void NotifyRelationChildChanged(Relation relationshipDefL)
		{
			if (_Manager != null)
			{
				_Manager.Relationship_ChildChangeComplete(relationshipDefL);
			}		
		}

		/// <summary>
		/// For joins this class forwards removal and field changes but has no insert forwarder.
		/// </summary>
		internal static void NotifyJoinRemoved(JoinCondition joinL)
		{
			if (_Manager != null)
			{
				_Manager.Relationship_JoinsRemoveComplete(joinL);
			}
		}

		internal static void NotifyJoinParentFieldChanged(JoinCondition joinL)
		{
			if (_Manager != null)
			{
				_Manager.Relationship_JoinParentFieldChangeComplete(joinL);
			}
		}

		internal static void NotifyJoinChildFieldChanged(JoinCondition joinL)
		{
			if (_Manager != null)
			{
				_Manager.Relationship_JoinChildFieldChangeComplete(joinL);
			}
		}
		#endregion

		#region Connections
		/// <summary>
		/// Connection events follow the same remove, insert and rename pattern as tables and
		/// relations.
		/// </summary>
		internal static void NotifyConnectionRemoved(Connection connectionDefL)
		{
			if (_Manager != null)
			{
				_Manager.Connections_RemoveComplete(connectionDefL);
			}
		}

		internal static void NotifyConnectionInserted(Connection connectionDefL)
		{
			if (_Manager != null)
			{
				_Manager.Connections_InsertComplete(connectionDefL);
			}		
		}

		internal static void NotifyConnectionRenamed(Connection connectionDefL)
		{
			if (_Manager != null)
			{
				_Manager.Connection_NameChangeComplete(connectionDefL);
			}		
		}
		#endregion

		#region DesignTimeInfo
		/// <summary>
		/// Takes a plain object, so any value reaches the manager without a type check here.
		/// </summary>
		internal static void NotifyDesignTimeInfoChanged(object designTimeInfoL)
		{
			if (_Manager != null)
			{
				_Manager.DesignTimeInfoChangeComplete(designTimeInfoL);
			}		
		}
		#endregion
		#endregion

		/// <summary>
		/// Gets or sets the manager that receives the schema change notifications.
		/// </summary>
		public static ISchemaManager Manager
		{
			// Read by every Notify method, each checking it for null before forwarding.
			get
			{
				return _Manager;
			}
			// Accepts null, which makes every Notify method a no-op; events raised while it is
			// null are not queued or replayed once a manager is set again.
			set
			{
				_Manager = value;
			}
		}
	}
}

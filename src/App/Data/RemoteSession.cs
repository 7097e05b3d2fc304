/*
 * Server-side state for one remote request. LoadSchema resolves a schema definition by class name
 * and caches it in a process-wide map, and OpenDiagram takes a pooled DiagramSession for a named
 * diagram. FetchData fetches through that session, copies both data sets, and returns the session
 * to the pool. That means OpenDiagram must come before each FetchData. ApplyChanges uses its own
 * non-pooled session built from the loaded schema, merges the client's changes into it and writes
 * them through an UpdateCoordinator.
 */
using C1.Data.Internal;
using C1.Data.SchemaObjects;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Runtime.Remoting;

namespace App.Data
{
	public class RemoteSession
	{
		/// <summary>
		/// the schema
		/// </summary>
		private C1SchemaDef c1Schema;
		/// <summary>
		/// The DiagramSession
		/// </summary>
		private DiagramSession session;

		internal RemoteSession()
		{}

		/// <summary>
		/// Fetches the data through the session
		/// </summary>
		/// <param name="filterConditions"></param>
		/// <param name="virtInfo"></param>
		/// <param name="diagEntityNames"></param>
		/// <param name="dynamicConnections">contains the  information of the dynamic connections</param>
		internal SerializableDataSet FetchData (FilterConditions filterConditions, VirtualFetchInfo virtInfo, 
			string [] diagEntityNames, C1.Data.SchemaObjects.ConnectionCollection dynamicConnections)
		{
			// The second argument is true only when the session has not loaded yet.
			session.Fetch (filterConditions, !session.HasLoaded, true, virtInfo, diagEntityNames, dynamicConnections);
			SerializableDataSet result = new SerializableDataSet ();
			result.InternalDataSet = session.InternalDataSet.Copy();
			result.ExposedDataSet = session.ExposedDataSet.Copy();
			// The copies are taken before the session goes back to the pool. After that the field
			// is null, so a second FetchData needs another OpenDiagram.
			c1Schema.ObjectPool.ReturnDiagramSessionToPool(session);
			session = null;
			return result;
		}

		/// <summary>
		/// Update the data into a data source
		/// </summary>
		/// <param name="diagramName"></param>
		/// <param name="changesDataSet"></param>
		/// <param name="error"></param>
		/// <param name="dynamicConnections"></param>
		/// <returns></returns>
		internal DataSet ApplyChanges (string diagramName, DataSet changesDataSet, 
			ref string error, C1.Data.SchemaObjects.ConnectionCollection dynamicConnections)
		{
			// Requires LoadSchema to have set c1Schema. UpdateDataRemote checks first that the
			// diagram name exists.
			Diagram dataSetDef = c1Schema.Schema.DataSetDefs [diagramName];
			DiagramSession tmpSession = new DiagramSession (null, c1Schema, dataSetDef);
			tmpSession.MergeChanges (changesDataSet);
			UpdateCoordinator du = new UpdateCoordinator (tmpSession);
			try
			{
				du.Update (dynamicConnections, ref error);
			}
			finally
			{
				// The writers are disposed even when Update throws. The exception still
				// propagates.
				du.DisposeWriters ();
			}
			return tmpSession.ExposedDataSet;
		}

		/// <summary>
		/// Loads the schema needed to create the data set or update it.
		/// </summary>
		/// <param name="schemaClassName"></param>
		/// <returns></returns>
		internal C1.Data.SchemaObjects.Schema LoadSchema (string schemaClassName)
		{
			// A schema already held by this instance is returned without consulting the shared
			// map.
			if (c1Schema != null)
			{
				return c1Schema.Schema;
			}
			lock (schemaHolder)
			{
				c1Schema = schemaHolder [schemaClassName] as C1SchemaDef;
			}
			if (c1Schema != null)
			{
				return c1Schema.Schema;
			}
			// Without a cached entry, the type is resolved by name. An unknown name returns null
			// instead of throwing.
			Type t = Type.GetType (schemaClassName, false);
			if (t == null)
			{
				return null;
			}
			c1Schema = C1DataSet.LoadSchemaDefinition (t, false, null);
			if (c1Schema == null)
			{
				return null;
			}
			// Marked as running on the three-tier server before it is stored or returned.
			c1Schema.RunsAtOverride = RunsAtEnum.ThreeTierServer;
			lock (schemaHolder)
			{
				// Another caller may have stored a schema for this name while this one was
				// loading. The stored instance wins, so all sessions share one definition per
				// class name.
				if (schemaHolder.Contains (schemaClassName))
				{
					c1Schema = schemaHolder [schemaClassName] as C1SchemaDef;
				}
				else
				{
					schemaHolder.Add (schemaClassName, c1Schema);
				}
			}
			return c1Schema.Schema;
		}

		/// <summary>
		/// Loads the schema and gets a session for the diagram.
		/// </summary>
		/// <param name="schemaClassName"></param>
		/// <param name="diagramName"></param>
		/// <returns></returns>
		internal DiagramSession OpenDiagram (string schemaClassName, string diagramName)
		{
			if (session != null)
			{
				return session;
			}
			LoadSchema (schemaClassName);
			if (c1Schema == null)
			{
				throw new RemotingException (MessageStrings.OperationNotAllowedWhenClosed);
			}
			if (c1Schema.Schema.DataSetDefs.IndexOf(diagramName) == -1)
			{
				throw new RemotingException (MessageStrings.OperationNotAllowedWhenClosed);
			}
			DataSetDef dataSetDef = c1Schema.Schema.DataSetDefs [diagramName];
			session = c1Schema.ObjectPool.GetDiagramSessionFromPool (null, 
				c1Schema, dataSetDef);
			// A null session from the pool is treated like an unknown diagram.
			if (session == null)
			{
				throw new RemotingException (MessageStrings.OperationNotAllowedWhenClosed);
			}
			return session;
		}


		internal C1.Data.SchemaObjects.Schema Schema
		{
			get
			{
				if (c1Schema != null)
				{
					return c1Schema.Schema;
				}
				return null;
			}
		}

		internal C1.Data.Internal.DiagramSession DiagramSession
		{
			get
			{
				return session;
			}
		}

		// Map of classNames to registered schemas.
		static ListDictionary schemaHolder = new ListDictionary();
	}
}

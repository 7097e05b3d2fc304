/*
 * Server-side remote data access: a client sets up its remoting channel once, then calls
 * GetDataRemote or UpdateDataRemote, which run on the server. Each call builds a fresh
 * RemoteSession from the schema class name and diagram name. It turns the serialized filter and
 * connection strings into objects and passes them to the virtual GetData or UpdateData methods.
 * Results go back to the client as a SerializableDataSet, which holds copies of both data sets
 * plus the BOF/EOF flags of a virtual fetch.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Security.Principal;
using System.Xml.Schema;
using System.Windows.Forms;

namespace App.Data
{
	/// <summary>
	/// Sent back to the client by GetData. BOF and EOF stay false unless the fetch was virtual,
	/// because GetData copies them only when a VirtualFetchInfo was given.
	/// </summary>
	[Serializable]
	public class SerializableDataSet
	{
		public DataSet ExposedDataSet;
		public DataSet InternalDataSet;
		public bool BOF;
		public bool EOF;

		public SerializableDataSet (DataSet exposedDataSet, DataSet internalDataSet)
		{
			ExposedDataSet = exposedDataSet;
			InternalDataSet = internalDataSet;
		}

		/// <summary>
		/// Used by RemoteSession.FetchData, which fills the two data set fields after constructing
		/// the object.
		/// </summary>
		public SerializableDataSet ()
		{
		}
	}

	/// <summary>
	/// This class provides remote data access through a schema
	/// </summary>
	public class RemoteDataService : System.MarshalByRefObject
	{
		/// <summary>
		/// Shared by the whole process. Once it is true, ConfigureChannel skips both
		/// ConfigureClient and channel registration for every later instance.
		/// </summary>
		public static bool ClientConfigured;

		public RemoteDataService ()
		{}

		/// <summary>
		/// The CLIENT of a remoting call (typically a winform) should create an instance of this class and
		/// then call this method, to initialize the remoting client and register any needed channels.
		/// </summary>
		public virtual void ConfigureClient ()
		{}

		/// <summary>
		/// This method is called by the RemoteDataService class to allow the entire proxy infrastructure
		/// to be initialized (after constructing), always on the CLIENT side
		/// </summary>
		/// <param name="proxyObj"></param>
		public virtual void ConfigureProxyObject (RemoteDataService proxyObj)
		{
		}

		internal void ConfigureChannel ()
		{
			// The flag is set right after ConfigureClient, so the override runs at most once even
			// though ConfigureChannel may be called from many instances.
			if (!ClientConfigured)
			{
				ConfigureClient ();
				ClientConfigured = true;
				// Assuming here that we (the client) need to register an HTTP channel for communications.
				System.Runtime.Remoting.Channels.IChannel [] channels = 
					System.Runtime.Remoting.Channels.ChannelServices.RegisteredChannels;
				// An HTTP channel is registered only when no channel exists yet, so a channel
				// registered by a ConfigureClient override takes its place.
				if (channels == null  ||  channels.Length == 0)
				{
					System.Collections.Specialized.ListDictionary props = new System.Collections.Specialized.ListDictionary();
					// Makes the HTTP channel send the default credentials of the current process.
					props.Add ("useDefaultCredentials", true);
					System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel (
						new System.Runtime.Remoting.Channels.Http.HttpChannel (
						props, null, null
						));
				}
			}
		}

		internal void ConfigureProxy (RemoteDataService proxyObj)
		{
			ConfigureProxyObject (proxyObj);
		}

		/// <summary>
		/// Retrieves data for a CLIENT in a 3-tier application. This method must be called on the REMOTING SERVER!!
		/// </summary>
		/// <param name="schemaClassName"></param>
		/// <param name="diagramName"></param>
		/// <param name="filters"></param>
		/// <param name="virtInfo"></param>
		/// <param name="diagEntityNames"></param>
		/// <param name="substituteConnections"></param>
		/// <returns></returns>
		public SerializableDataSet GetDataRemote (string schemaClassName, string diagramName, string filters,
			VirtualFetchInfo virtInfo, string [] diagEntityNames, string substituteConnections)
		{
			RemoteSession session = new RemoteSession();
			session.OpenDiagram (schemaClassName, diagramName);
			// The filter XML is resolved against the diagram of the session opened on the previous
			// line, so OpenDiagram must run before this call.
			FilterConditions filterConditions = SerializableFilterConditions.FromXml (filters, session.DiagramSession.OwnerDiagram);
			C1.Data.SchemaObjects.ConnectionCollection connections
				= C1.Data.Internal.SerializableConnections.DeserializeConnections (substituteConnections, session.Schema);
			// When deserialization yields null, an empty collection is used instead, so GetData
			// always gets a non-null connection collection.
			if (connections == null)
			{
				connections = new C1.Data.SchemaObjects.ConnectionCollection (null);
			}
			// The collection is locked before it is handed to the session.
			connections.IsLocked = true;
			return GetData (session, filterConditions, virtInfo, diagEntityNames, connections);
		}

		/// <summary>
		/// Update method to be called from deployed clients
		/// </summary>
		/// <param name="schemaClassName"></param>
		/// <param name="diagramName"></param>
		/// <param name="changesDataSet"></param>
		/// <param name="error"></param>
		/// <param name="substituteConnections"></param>
		/// <returns></returns>
		public DataSet UpdateDataRemote (string schemaClassName, string diagramName, DataSet changesDataSet, ref string error, string substituteConnections)
		{
			RemoteSession session = new RemoteSession ();
			session.LoadSchema (schemaClassName);
			// LoadSchema returns null when the type cannot be resolved or loaded. A missing schema
			// and an unknown diagram name raise the same exception.
			if (session.Schema == null)
			{
				throw new System.Runtime.Remoting.RemotingException (MessageStrings.OperationNotAllowedWhenClosed);
			}
			if (session.Schema.DataSetDefs.IndexOf(diagramName) == -1)
			{
				throw new System.Runtime.Remoting.RemotingException (MessageStrings.OperationNotAllowedWhenClosed);
			}
			C1.Data.SchemaObjects.ConnectionCollection connections 
				= C1.Data.Internal.SerializableConnections.DeserializeConnections (substituteConnections, session.Schema);
			if (connections == null)
			{
				connections = new C1.Data.SchemaObjects.ConnectionCollection (null);
			}
			connections.IsLocked = true;
			return UpdateData (session, diagramName, changesDataSet, ref error, connections);
		}

		/// <summary>
		/// Gets the data of a session
		/// </summary>
		/// <param name="session">The session that reads the data</param>
		/// <param name="filterConditions">Dynamic filter conditions</param>
		/// <param name="virtInfo"></param>
		/// <param name="diagEntityNames"></param>
		/// <param name="dynamicConnections"></param>
		/// <returns></returns>
		public virtual SerializableDataSet GetData (RemoteSession session, FilterConditions filterConditions,
			VirtualFetchInfo virtInfo, string [] diagEntityNames, C1.Data.SchemaObjects.ConnectionCollection dynamicConnections)
		{
			SerializableDataSet result = session.FetchData (filterConditions, virtInfo, diagEntityNames, dynamicConnections);
			// The flags are read after FetchData returns, so they carry whatever state virtInfo
			// has at that point.
			if (virtInfo != null)
			{
				result.BOF = virtInfo.BOF;
				result.EOF = virtInfo.EOF;
			}
			return result;
		}

		/// <summary>
		/// Overridable hook. By default it forwards to RemoteSession.ApplyChanges and returns its
		/// data set.
		/// </summary>
		public virtual DataSet UpdateData (RemoteSession session, string diagramName, DataSet changesDataSet, ref string error, C1.Data.SchemaObjects.ConnectionCollection dynamicConnections)
		{
			return session.ApplyChanges (diagramName, changesDataSet, ref error, dynamicConnections);
		}
	}
}

// Stand-in for the ADODB COM interop assembly (ADO, Windows only): the connection object that
// the connection designer hands to the Data Link dialog (stubs/MSDASC.cs), with the one member
// it uses.
namespace ADODB
{
	public interface Connection
	{
		string ConnectionString { get; set; }
	}

	public class ConnectionClass : Connection
	{
		private string _connectionString;

		public string ConnectionString
		{
			get { return _connectionString; }
			set { _connectionString = value; }
		}
	}
}

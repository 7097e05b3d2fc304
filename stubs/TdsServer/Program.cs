// Stands in for Microsoft SQL Server: a TDS listener on 127.0.0.1 (port C1TEST_TDS_PORT, default
// 11433) for System.Data.SqlClient, which hands every statement to PostgreSQL through Npgsql
// (settings C1TEST_PG_*, see TdsSession.Login). Start: mono TdsServer.exe
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TdsServer
{
	internal static class Program
	{
		static void Main()
		{
			int port = int.Parse(Setting("C1TEST_TDS_PORT", "11433"));
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("TdsServer listening on 127.0.0.1:" + port);
			while (true)
			{
				TdsSession session = new TdsSession(listener.AcceptTcpClient());
				Thread t = new Thread(session.Run);
				t.IsBackground = true;
				t.Start();
			}
		}

		internal static string Setting(string name, string defaultValue)
		{
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? defaultValue : v;
		}
	}
}

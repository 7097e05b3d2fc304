using System;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace C1.Data.Designer.Common
{
	/// <summary>Settings of the designer kept in the registry: options, window state, recent files.</summary>
	public class ApplicationServices
	{
		private static string _registryPath;
		private static StringCollection _mruList = new StringCollection();
		private static int _mruCount;

		/// <summary>The registry key that holds the settings.</summary>
		public static string RegistryPath
		{
			get { return _registryPath; }
			set { _registryPath = value; }
		}

		/// <summary>The recently used files, most recent first.</summary>
		public static StringCollection MRUList
		{
			get { return _mruList; }
		}

		/// <summary>The most files the recent list keeps.</summary>
		public static int MRUCount
		{
			get { return _mruCount; }
			set { _mruCount = value; }
		}

		public static void LoadMruList(string name)
		{
			throw new NotImplementedException();
		}

		public static void SaveMruList(string name)
		{
			throw new NotImplementedException();
		}

		public static void AddToRecentFilesList(string fileName)
		{
			throw new NotImplementedException();
		}

		public static void RemoveFromRecentFilesList(string fileName)
		{
			throw new NotImplementedException();
		}

		public static object GetRegValue(string name, object defaultValue)
		{
			throw new NotImplementedException();
		}

		public static void SetRegValue(string name, object value)
		{
			throw new NotImplementedException();
		}

		public static FormWindowState LoadFormState(Form form)
		{
			throw new NotImplementedException();
		}

		public static void SaveFormState(Form form)
		{
			throw new NotImplementedException();
		}
	}
}

using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace C1.Data.Designer.Common
{
	/// <summary>
	/// Settings of the designer kept in the registry (the current user's key RegistryPath): options,
	/// window state, recent files.
	/// </summary>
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
			set
			{
				_mruCount = value;
				while (_mruList.Count > _mruCount)
					_mruList.RemoveAt(_mruList.Count - 1);
			}
		}

		private static RegistryKey OpenKey(string subKey)
		{
			return Registry.CurrentUser.CreateSubKey(subKey == null ? RegistryPath : RegistryPath + "\\" + subKey);
		}

		/// <summary>Reads the recent files list from the subkey name: its size (Count, 4 when none is stored) and File0, File1...</summary>
		public static void LoadMruList(string name)
		{
			using (RegistryKey key = OpenKey(name))
			{
				_mruCount = Convert.ToInt32(key.GetValue("Count", 4));
				_mruList.Clear();
				for (int i = 0; i < _mruCount; i++)
				{
					string file = key.GetValue("File" + i) as string;
					if (file != null && file != "")
						_mruList.Add(file);
				}
			}
		}

		public static void SaveMruList(string name)
		{
			Registry.CurrentUser.DeleteSubKeyTree(RegistryPath + "\\" + name, false);
			using (RegistryKey key = OpenKey(name))
			{
				key.SetValue("Count", _mruCount);
				for (int i = 0; i < _mruList.Count; i++)
					key.SetValue("File" + i, _mruList[i]);
			}
		}

		/// <summary>Puts the file first in the recent files list, the oldest files past MRUCount falling off.</summary>
		public static void AddToRecentFilesList(string fileName)
		{
			RemoveFromRecentFilesList(fileName);
			_mruList.Insert(0, fileName);
			MRUCount = _mruCount;
		}

		public static void RemoveFromRecentFilesList(string fileName)
		{
			for (int i = _mruList.Count - 1; i >= 0; i--)
			{
				if (string.Compare(_mruList[i], fileName, true) == 0)
					_mruList.RemoveAt(i);
			}
		}

		/// <summary>The value stored under name in RegistryPath, or defaultValue when there is none.</summary>
		public static object GetRegValue(string name, object defaultValue)
		{
			using (RegistryKey key = OpenKey(null))
			{
				return key.GetValue(name, defaultValue);
			}
		}

		/// <summary>Stores the value under name in RegistryPath: numbers as numbers, anything else as its text.</summary>
		public static void SetRegValue(string name, object value)
		{
			using (RegistryKey key = OpenKey(null))
			{
				if (value is int)
					key.SetValue(name, value);
				else
					key.SetValue(name, value.ToString());
			}
		}

		/// <summary>
		/// Puts the form where it was when its state was saved, and returns the window state it had
		/// then (Normal for a form that was minimized, or when nothing is stored).
		/// </summary>
		public static FormWindowState LoadFormState(Form form)
		{
			string prefix = form.Name;
			object left = GetRegValue(prefix + "Left", null);
			if (left != null)
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Bounds = new Rectangle(Convert.ToInt32(left), Convert.ToInt32(GetRegValue(prefix + "Top", 0)),
					Convert.ToInt32(GetRegValue(prefix + "Width", form.Width)), Convert.ToInt32(GetRegValue(prefix + "Height", form.Height)));
			}
			FormWindowState state = (FormWindowState) Convert.ToInt32(GetRegValue(prefix + "WindowState", (int) FormWindowState.Normal));
			return state == FormWindowState.Minimized ? FormWindowState.Normal : state;
		}

		/// <summary>Stores the form's window state, and its place when it is neither minimized nor maximized.</summary>
		public static void SaveFormState(Form form)
		{
			string prefix = form.Name;
			if (form.WindowState == FormWindowState.Normal)
			{
				SetRegValue(prefix + "Left", form.Left);
				SetRegValue(prefix + "Top", form.Top);
				SetRegValue(prefix + "Width", form.Width);
				SetRegValue(prefix + "Height", form.Height);
			}
			SetRegValue(prefix + "WindowState", (int) form.WindowState);
		}
	}
}

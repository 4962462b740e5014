// Stand-in for SQLite.Net-PCL: its connection and attributes, handing on to sqlite-net-pcl.
using System;
using System.Collections.Generic;

namespace SQLite.Net.Interop
{
	public interface ISQLitePlatform { }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform { }
}

namespace SQLite.Net.Attributes
{
	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property)]
	public class AutoIncrementAttribute : Attribute { }
}

namespace SQLite.Net
{
	public class SQLiteConnection : IDisposable
	{
		readonly global::SQLite.SQLiteConnection connection;

		/// <summary>
		/// The platform is ignored here, while SQLite.Net uses it to reach native SQLite.
		/// </summary>
		public SQLiteConnection(SQLite.Net.Interop.ISQLitePlatform platform, string databasePath)
		{
			connection = new global::SQLite.SQLiteConnection(databasePath);
		}

		public List<T> Query<T>(string query, params object[] args) where T : new() => connection.Query<T>(query, args);

		public void Dispose() => connection.Dispose();
	}
}

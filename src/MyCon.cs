using System;
using System.Data.SQLite;


namespace TormeNia.Main
{
	/// <summary>
	/// Connecting to the database, query it and handle result set.
	/// </summary>
	public class MyCon
	{
		/// <summary>
		/// SQLite handler
		/// </summary>
		private SQLiteConnection m_dbConnection;

		public static String syncVar = "syncVar";

		/// <summary>
		/// It connects to an SQLite database file.
		/// </summary>
		/// <param name="fileName">database filename</param>
		/// <param name="isCreate">if true, the database file will be created</param>
		/// <returns>false if has problem</returns>
		public bool getConnection(String fileName, bool isCreate)
		{
			if (isCreate)
			{
				SQLiteConnection.CreateFile(fileName);
			} //#if

			m_dbConnection = new SQLiteConnection("Data Source=" + fileName + ";Version=3;");
			m_dbConnection.Open();
			return true;
		} //#getConnection()


		/// <summary>
		/// Execute non-query SQL
		/// </summary>
		/// <param name="sql">SQL</param>
		/// <returns>false if has problem</returns>
		public bool sqlExecute(String sql, MyVector paramV = null)
		{
			lock (syncVar)
			{
				createCommand(sql, paramV).ExecuteNonQuery();
				return true;
			} //#lock
		} //#sqlExecute()


		/// <summary>
		/// Get the first result set of an SQL.
		/// </summary>
		/// <param name="sqlStr">select SQL</param>
		/// <param name="typeV">It is an array of table column types</param>
		/// <returns>
		/// the dataset
		/// </returns>
		public MyDataStore getFirstResultSet(String sqlStr, MyVector typeV, MyVector paramV = null)
		{
			lock (syncVar)
			{
				MyDataStore ds = null;
				SQLiteDataReader reader = null;

				try
				{
					reader = createCommand(sqlStr, paramV).ExecuteReader();
					if (reader != null)
					{
						ds = new MyDataStore(this, reader, typeV);
					} //#if
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
						reader = null;
					} //#if
				} //#finnaly
				return ds;
			} //#lock
		} //#getFirstResultSet()


		/// <summary>
		/// The values of paramV are bound in order to the ? placeholders of sql; null binds NULL.
		/// </summary>
		private SQLiteCommand createCommand(String sql, MyVector paramV)
		{
			SQLiteCommand command = new SQLiteCommand(sql, m_dbConnection);
			if (paramV != null)
			{
				foreach (object value in paramV)
				{
					command.Parameters.AddWithValue(null, value ?? DBNull.Value);
				} //#foreach
			} //#if
			return command;
		} //#createCommand()


		/// <summary>
		/// Close the database connection.
		/// </summary>
		public void close()
		{
			if (m_dbConnection != null)
			{
				m_dbConnection.Close();
			} //#if
		} //#close()


	} //#class
} //#ns

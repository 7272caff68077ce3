using System;
using System.Linq;


namespace TormeNia.Main
{
	/// <summary>
	/// Abstract item for Modules in dbFile.
	/// </summary>
	public abstract class MyDbItem
	{
		/// <summary>
		/// for searching, if the searchable string is found in code
		/// </summary>
		public const int FIELD_TYPE_CODE = 1;

		/// <summary>
		/// for searching, if the searchable string is found in name
		/// </summary>
		public const int FIELD_TYPE_NAME = 2;

		/// <summary>
		/// for searching, if the searchable string is found in description
		/// </summary>
		public const int FIELD_TYPE_DESCRIPTION = 3;

		/// <summary>
		/// for searching, if the searchable string is found in comment
		/// </summary>
		public const int FIELD_TYPE_COMMENT = 4;

		/// <summary>
		/// for searching, if the searchable string is found in inserted
		/// </summary>
		public const int FIELD_TYPE_INSERTED = 5;

		/// <summary>
		/// for searching, if the searchable string is found in filename
		/// </summary>
		public const int FIELD_TYPE_FILENAME = 6;

		/// <summary>
		/// for searching, if the searchable string is found in the etymology from
		/// </summary>
		public const int FIELD_TYPE_ETYMOLOGYFROM = 7;

		/// <summary>
		/// for searching, if the searchable string is found in the etymology to
		/// </summary>
		public const int FIELD_TYPE_ETYMOLOGYTO = 8;

		/// <summary>
		/// for cutting descriptions from the full description
		/// </summary>
		public const string specDelim = ",;?.:'\"\r\n\t";


		//about databases:
		//-item: the lowest level object in the structure of dbFile. It corresponds to one row of an itemDS dataset.
		//-item_id: the rowid of the dataset means this definition. 


		/// <summary>
		/// Get item_id
		/// </summary>
		/// <returns>item_id</returns>
		/// <see cref="setItem_id"/>
		public abstract int getItem_id();

		/// <summary>
		/// Set the item_id and the database this item belongs to.
		/// </summary>
		/// <param name="db">the database this item belongs</param>
		/// <param name="item_id">item_id which is item instance identifier in the database</param>
		/// <see cref="getItem_id"/>
		public abstract void setItem_id(MyDb db, int item_id);

		/// <summary>
		/// Returns the code of item which is identifier sometimes usefull in database.
		/// </summary>
		/// <returns>code or null if there is no code in the table field</returns>
		public abstract Object getCode();

		/// <summary>
		/// Returns the name of item.
		/// </summary>
		/// <returns>word or name of the item</returns>
		public abstract String getName();
	
		/// <summary>
		/// Returns the whole description of item.
		/// </summary>
		/// <returns>description</returns>
		public abstract String getDbItemDescription();

		/// <summary>
		/// Returns the first N chars of description of item.
		/// </summary>
		/// <param name="onlyFirstN">N</param>
		/// <returns>description or null if there is no description in the table field</returns>
		public abstract String getDbItemDescription(int onlyFirstN);

		/// <summary>
		/// Returns the etymology from.
		/// </summary>
		/// <returns>etymological formula</returns>
		public abstract String getEtymologyFrom();

		/// <summary>
		/// Returns the etymology to.
		/// </summary>
		/// <returns>etymological formula</returns>
		public abstract String getEtymologyTo();


	}
}

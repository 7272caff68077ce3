using System;
using System.Linq;


namespace TormeNia.Main
{
	/// <summary>
	/// Items are small objects. The datastore module gets the item content from the files.
	/// </summary>
	public class MyDbItemFile : MyDbItem
	{

		private int item_id;
		private MyDbFile myDb;


		/// <summary>
		/// cache code
		/// </summary>
		Object cacheCode;

		/// <summary>
		/// cache name
		/// </summary>
		string cacheName;

		/// <summary>
		/// cache description
		/// </summary>
		String cacheDescription;


		/// <summary>
		/// <see cref="MyDbItem.getItem_id"/>
		/// </summary>
		/// <returns>item_id</returns>
		/// <see cref="setItem_id"/>
		public override int getItem_id()
		{
			return item_id;
		} //#getItem_id()


		/// <summary>
		/// <see cref="MyDbItem.setItem_id"/>
		/// </summary>
		/// <param name="db">the database this item belongs</param>
		/// <param name="item_id">item_id which is item instance identifier in the database</param>
		/// <see cref="getItem_id"/>
		public override void setItem_id(MyDb db, int item_id)
		{
			myDb = (MyDbFile)db;
			this.item_id = item_id;
		} //#setItem_id()


		/// <summary>
		/// <see cref="MyDbItem.getCode"/>
		/// </summary>
		/// <returns>code</returns>
		public override Object getCode()
		{
			if (myDb.ITEM_CODE == -1)
			{
				return null;
			} //#if
			if (cacheCode != null)
			{
				return cacheCode;
			} //#if
			cacheCode = myDb.itemDS.getValueAt(item_id, myDb.ITEM_CODE);
			return cacheCode;
		} //#getCode()


		/// <summary>
		/// <see cref="MyDbItem.getName"/>
		/// </summary>
		/// <returns>name</returns>
		public override String getName()
		{
			cacheName = myDb.itemDS.getStringValueAt(item_id, myDb.ITEM_WORDSCRIPT);
			return cacheName;
		} //#getName()


		/// <summary>
		/// <see cref="MyDbItem.getDbItemDescription()"/>
		/// </summary>
		/// <returns>description</returns>
		public override String getDbItemDescription()
		{
			cacheDescription = myDb.getDbItemDescription(item_id);
			return cacheDescription;
		} //#getDbItemDescription()


		/// <summary>
		/// <see cref="MyDbItem.getDbItemDescription(int)"/>
		/// </summary>
		/// <param name="onlyFirstN">N</param>
		/// <returns>description</returns>
		public override String getDbItemDescription(int onlyFirstN)
		{
			return myDb.getDbItemDescription(item_id, onlyFirstN);
		} //#getDbItemDescription()


		public override String getEtymologyFrom()
		{
			return myDb.itemDS.getStringValueAt(item_id, "ETYMOLOGY_FROM");
		} //#getEtymologyFrom()


		public override String getEtymologyTo()
		{
			return myDb.itemDS.getStringValueAt(item_id, "ETYMOLOGY_TO");
		} //#getEtymologyTo()


	}

}

using System;
using System.Linq;


namespace TormeNia.Main
{
	/// <summary>
	/// Class for Blogs
	/// </summary>
	public class MyBlog
	{
		/// <summary>
		/// ID
		/// </summary>
		public int id;

		/// <summary>
		/// Code of Blog
		/// </summary>
		public string code;

		/// <summary>
		/// Title of Blog
		/// </summary>
		public string title;

		/// <summary>
		/// Subtitle of Blog
		/// </summary>
		public string subtitle;

		/// <summary>
		/// Text of Blog
		/// </summary>
		public string text;

		/// <summary>
		/// Received date and time of Blog
		/// </summary>
		public DateTime? received_datetime = DateTime.Now;

		/// <summary>
		/// Valid To datetime of Blog, ignore if null
		/// </summary>
		public DateTime? valid_to_datetime;

		/// <summary>
		/// The user has already read this blog if true.
		/// </summary>
		public bool isRead = false;

		/// <summary>
		/// Display in blogs?
		/// </summary>
		public bool isVisible = true;

		/// <summary>
		/// Valid popup from datetime of Blog, ignore if null
		/// </summary>
		public DateTime? popup_from_datetime;

		/// <summary>
		/// Valid popup to datetime of Blog, ignore if null
		/// </summary>
		public DateTime? popup_to_datetime;

		/// <summary>
		/// If not 0 then it shows at user install date plus n days.
		/// </summary>
		public int popup_days_from_install = 0;

		/// <summary>
		/// If not 0 then it  shows at user updated last install date plus n days.
		/// </summary>
		public int popup_days_from_last_install = 0;


		/// <summary>
		/// Default constructor for empty blog.
		/// </summary>
		public MyBlog()
		{
		} //#MyBlog()


		/// <summary>
		/// Constructs the object by id
		/// </summary>
		/// <param name="id">ID </param>
		public MyBlog(int id)
		{
			MyDataStore blogDS = AppUtil.sysDataDb.getBlogs(id, null);
			if (blogDS != null && blogDS.getRowCount() > 0)
			{
				fill(blogDS, 0);
			} //#if
		} //#MyBlog()


		/// <summary>
		/// Constructs the object by rowid
		/// </summary>
		/// <param name="blogDS">dataset</param>
		/// <param name="rowID">rowid</param>
		public MyBlog(MyDataStore blogDS, int rowID)
		{
			fill(blogDS, rowID);
		} //#MyBlog()


		/// <summary>
		/// Fill the object from dataset
		/// </summary>
		/// <param name="blogDS">dataset</param>
		/// <param name="rowID">rowid</param>
		private void fill(MyDataStore blogDS, int rowID)
		{
			id = (int)blogDS.getIntegerValueAt(rowID, "id");
			code = blogDS.getStringValueAt(rowID, "code");
			title = blogDS.getStringValueAt(rowID, "title");
			subtitle = blogDS.getStringValueAt(rowID, "subtitle");
			text = blogDS.getStringValueAt(rowID, "text");

			received_datetime = null;
			String s = blogDS.getStringValueAt(rowID, "received_datetime");
			if (!MyUtilBase.isEmpty(s))
			{
				try
				{
					received_datetime = MyUtilBase.getInstallDateTime(s);
				}
				catch (Exception ex)
				{
					MyUtil.msgError(ex);
				}
			} //#if

			valid_to_datetime = null;
			s = blogDS.getStringValueAt(rowID, "valid_to_datetime");
			if (!MyUtilBase.isEmpty(s))
			{
				try
				{
					valid_to_datetime = MyUtilBase.getInstallDateTime(s);
				}
				catch (Exception ex)
				{
					MyUtil.msgError(ex);
				}
			} //#if

			isRead = false;
			s = blogDS.getStringValueAt(rowID, "is_read");
			if (!MyUtilBase.isEmpty(s))
			{
				isRead = MyUtilBase.stringToBoolean(s);
			} //#if

			isVisible = true;
			s = blogDS.getStringValueAt(rowID, "is_visible");
			if (!MyUtilBase.isEmpty(s))
			{
				isVisible = MyUtilBase.stringToBoolean(s);
			} //#if

			popup_from_datetime = null;
			s = blogDS.getStringValueAt(rowID, "popup_from_datetime");
			if (!MyUtilBase.isEmpty(s))
			{
				try
				{
					popup_from_datetime = MyUtilBase.getInstallDateTime(s);
				}
				catch (Exception ex)
				{
					MyUtil.msgError(ex);
				}
			} //#if

			popup_to_datetime = null;
			s = blogDS.getStringValueAt(rowID, "popup_to_datetime");
			if (!MyUtilBase.isEmpty(s))
			{
				try
				{
					popup_to_datetime = MyUtilBase.getInstallDateTime(s);
				}
				catch (Exception ex)
				{
					MyUtil.msgError(ex);
				}
			} //#if

			popup_days_from_install = (int)blogDS.getIntegerValueAt(rowID, "popup_days_from_install");
			popup_days_from_last_install = (int)blogDS.getIntegerValueAt(rowID, "popup_days_from_last_install");
		} //#fill()


	} //#class
} //#ns

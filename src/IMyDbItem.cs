namespace TormeNia.Main
{
    /**
     * The item_id searching and storing by key etc.
     */
    public interface IMyDbItem
    {
        int getItem_id();                      // get item_id
        /// <summary>
        /// The database is passed along with the id, so an id is set in the context of one
        /// database.
        /// </summary>
        void setItem_id(MyDb db, int item_id);    // set item_id

        object getCode();       // key field
        string getName();      // value as word_eng, word_hun
        string getDescription();
        /// <summary>
        /// onlyFirstN limits how much of the description is returned.
        /// </summary>
        string getDescription(int onlyFirstN);
        string getEtymologyFrom();
        string getEtymologyTo();
    }

}

/*
 * Lets a listener supply the value at a given row and column of a data store.
 */
namespace TormeNia.Main
{
    public interface MyDataStoreListener {
        object myGetValueAt(MyDataStoreBase ds, MyVector fullRowV, int nRow, int nCol);
    }
}

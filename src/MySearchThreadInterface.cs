/*
 * Contract for a search consumer. initListView prepares the result list, and initSearchResults
 * receives the source data store, the parts to search for, and whether the current search is in
 * English.
 */
using System.Windows.Media; // DataContext

using System.Windows; // SystemFonts, application
using System.Windows.Input; // MouseEventArgs
using System.Windows.Documents; // adornerdecorator
using System.Windows.Controls;
using LanguageResources;

namespace TormeNia.Main
{
    public interface MySearchThreadInterface
    {
        void initListView();
        void initSearchResults(MySearchDataStore sourceDS, MyVector toSearchPartV, bool isSearchEnglishCurrently);
        
    }
}

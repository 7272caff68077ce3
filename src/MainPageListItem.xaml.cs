/*
 * A clickable list entry on the main page: it keeps the code given at construction and, on a left
 * click of its border, asks the main page to load that category panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeNia.Main
{
    public partial class MainPageListItem : UserControl
    {
        private string Code { get; set; }

        public MainPageListItem()
        {
            InitializeComponent();
        }

        public MainPageListItem(String code)
        {
            InitializeComponent();
            this.Code = code;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppUtil.mainPageInstance.loadCategoryPanel(Code);
        }
    }
}

/*
 * Shows text, converted from HTML by MyDocument.fromHtml, inside an Ok-only dialog titled with the
 * localized information string; build it with the string constructor, then call Show.
 */
using System.Windows;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
  /// <summary>
  /// MyInformationPanel
  /// </summary>
  public partial class MyInformationPanel : UserControl
  {

    private ICustomContentDialog Dialog { get; set; }
    public MyInformationPanel()
    {
      InitializeComponent();
    }
    //Initializálás
    public MyInformationPanel(string text)
    {
      InitializeComponent();
      Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(
                this, LanguageResources.Resources.Information, DialogMode.Ok);
      MyDocument.fromHtml(text, this.InfoTextBlock);
    }

    /// <summary>
    /// Dialog is set only by the string constructor.
    /// </summary>
    public void Show()
    {Dialog.Show();}
    
   
  }
}

/*
 * Represents one preset Hfw Length offered in the preview menu. Its command is created on first
 * access and passes the click parameter string, together with this Length, to the parent view
 * model's PreviewHere.
 */
namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
  using Common.ViewModels;
  using Rendario.Types;

  public class PreviewHereOptionViewModel
  {
    private ViewerContextMenuViewModel viewerContextMenuVM;

    public PreviewHereOptionViewModel(Length length, ViewerContextMenuViewModel parent)
    {
      this.Length = length;
      this.viewerContextMenuVM = parent;
    }

    public Length Length { get; private set; }

    private RelayCommand previewHereCommand;
    public RelayCommand PreviewHereCommand
    {
      get
      {
        if(previewHereCommand == null)
        {
          previewHereCommand = new RelayCommand(param => viewerContextMenuVM.PreviewHere((string)param, this.Length));
        }
        return previewHereCommand;
      }
    }
  }
}

/*
 * Holds the Hfw length and the horizontal and vertical resolutions that a dialog asks for, and
 * records whether the user confirmed or canceled. Each property setter stores a changed value,
 * recomputes DoneEnabled through UpdateState, then raises its own change notification, so Done
 * becomes enabled only once all three values are non-null. CancelCommand and DoneCommand only set
 * Canceled, which the caller reads afterwards.
 */
using System.Windows.Input;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
  public class MissingGdiParamsViewModel : ViewModelBase
  {
    private ICommand cancelCommand;
    private ICommand doneCommand;
    private bool doneEnabled;
    private Length hfw;
    private int? horizontalResolution;
    private int? verticalResolution;

    public MissingGdiParamsViewModel(Length hfw, int? hres, int? vres)
    {
      this.hfw = hfw;
      this.horizontalResolution = hres;
      this.verticalResolution = vres;
      this.Canceled = false;
      // Computes DoneEnabled from the constructor arguments, so passing all three values starts
      // with Done already enabled.
      this.UpdateState();
    }

    /// <summary>
    /// For example, hres 1024, vres 768 and a null hfw leave DoneEnabled false until Hfw is
    /// assigned a non-null value.
    /// </summary>
    private void UpdateState()
    {
      this.DoneEnabled = this.hfw != null && this.horizontalResolution != null && this.verticalResolution != null;
    }

    public ICommand CancelCommand
    {
      get
      {
        if (cancelCommand == null)
        {
          // Created on first access and then reused, so every binding gets the same command
          // instance.
          cancelCommand = new RelayCommand((param) =>
          {
            this.Cancel();
          });
        }

        return cancelCommand;
      }
    }

    private void Cancel()
    {
      this.Canceled = true;
    }

    public ICommand DoneCommand
    {
      get
      {
        if (doneCommand == null)
        {
          doneCommand = new RelayCommand((param) =>
          {
            this.Done();
          });
        }

        return doneCommand;
      }
    }

    private void Done()
    {
      // Resets Canceled, so Cancel followed by Done reports a confirmed result.
      this.Canceled = false;
    }

    public bool Canceled { get; private set; }

    public bool DoneEnabled
    {
      get
      {
        return this.doneEnabled;
      }
      set
      {
        if (doneEnabled != value)
        {
          doneEnabled = value;
          OnPropertyChanged("DoneEnabled");
        }
      }
    }

    public Length Hfw
    {
      get
      {
        return this.hfw;
      }

      set
      {
        if (hfw != value)
        {
          this.hfw = value;
          // UpdateState runs before the Hfw notification, so any DoneEnabled notification is
          // raised first.
          UpdateState();
          OnPropertyChanged("Hfw");
        }
      }
    }

    public int? HorizontalResolution
    {
      get
      {
        return this.horizontalResolution;
      }
      set
      {
        if (this.horizontalResolution != value)
        {
          this.horizontalResolution = value;
          UpdateState();
          OnPropertyChanged("HorizontalResolution");
        }
      }
    }

    public int? VerticalResolution
    {
      get
      {
        return this.verticalResolution;
      }
      set
      {
        if (this.verticalResolution != value)
        {
          this.verticalResolution = value;
          UpdateState();
          OnPropertyChanged("VerticalResolution");
        }
      }
    }
  }
}

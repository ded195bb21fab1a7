/*
 * Drives the toolbar's beam selector: it exposes the beams the microscope manager offers, the
 * selected beam, and whether the selector is shown and usable. The selection flows both ways.
 * Setting CurrentBeam pushes the beam to the manager while it is connected, and the manager's
 * CurrentBeamTypeChanged event writes back into CurrentBeam. The overridden UpdateState recomputes
 * whether the selector is usable from the connection and lock state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Common.Metadata;
using Rendario.Logging;


namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
   public class ToolbarViewModel : MicroscopeActionsViewModel
   {
      #region Public Variables and Properties


      #region CurrentBeamVisible Property

      private bool currentBeamVisible;

      public bool CurrentBeamVisible
      {
         get
         {
            return currentBeamVisible;
         }
         set
         {
            if (currentBeamVisible != value)
            {
               currentBeamVisible = value;
               OnPropertyChanged("CurrentBeamVisible");
            }
         }
      }

      #endregion

      #region CurrentBeamEnabled Property

      private bool currentBeamEnabled;

      public bool CurrentBeamEnabled
      {
         get
         {
            return currentBeamEnabled;
         }
         set
         {
            if (currentBeamEnabled != value)
            {
               currentBeamEnabled = value;
               OnPropertyChanged("CurrentBeamEnabled");
            }
         }
      }

      #endregion

      #region Beam Property

      private BeamType currentBeam;

      public BeamType CurrentBeam
      {
         get
         {
            return currentBeam;
         }
         set
         {
            if (currentBeam != value)
            {
               currentBeam = value;
               // The new beam is sent to the microscope only while connected; offline the choice
               // is only kept here and notified.
               if (xtMicroscopeManager.IsConnected)
               {
                  xtMicroscopeManager.CurrentBeamType = currentBeam;
               }
               OnPropertyChanged("CurrentBeam");
            }
         }
      }

      #endregion

      #region AvailableBeams Property

      private ReadOnlyCollection<BeamType> availableBeams;

      public ReadOnlyCollection<BeamType> AvailableBeams
      {
         get { return availableBeams; }
         set
         {
            if (availableBeams != value)
            {
               availableBeams = value;
               OnPropertyChanged("AvailableBeams");
            }
         }
      }

      #endregion

      #endregion


      #region Constructors

      public ToolbarViewModel(IServiceFactory services, IXtMicroscopeManager microscopeManager, INavCamManager navCamManager, XtAppSettings appSettings)
         : base(services, microscopeManager, navCamManager, appSettings)
      {
         AvailableBeams = xtMicroscopeManager.AvailableBeams;
         // An empty list from the manager is replaced by a single SEMColumn entry, so
         // AvailableBeams[0] below always has an element; assigning the backing field raises no
         // AvailableBeams notification for this replacement.
         if (AvailableBeams.Count == 0)
         {
            availableBeams = new List<BeamType>() { BeamType.SEMColumn }.AsReadOnly();
         }

         // A connected microscope keeps its current beam; otherwise the first listed beam is shown.
         CurrentBeam = xtMicroscopeManager.IsConnected ? xtMicroscopeManager.CurrentBeamType : AvailableBeams[0];
         // Visibility is set only here, from the beam count; with one beam, such as the SEMColumn
         // fallback, the selector is hidden.
         CurrentBeamEnabled = AvailableBeams.Count > 1;
         CurrentBeamVisible = AvailableBeams.Count > 1;
         xtMicroscopeManager.CurrentBeamTypeChanged += xtMicroscopeManager_CurrentBeamTypeChanged;


         // UpdateState runs last and overwrites CurrentBeamEnabled with a rule that also requires
         // a connection and no system lock.
         UpdateState();
      }

      #endregion

      protected override void UpdateState()
      {
         base.UpdateState();
         try
         {
            bool isMicroscopeConnected = xtMicroscopeManager.IsConnected;
            bool isLocked = systemLockService.IsLocked;

            // Connected, unlocked and two beams gives true; a lock or a disconnection disables the
            // selector even with several beams.
            CurrentBeamEnabled = isMicroscopeConnected && !isLocked && AvailableBeams != null && AvailableBeams.Count > 1;

         }
         catch (Exception ex)
         {
            // Failures are logged and swallowed, leaving CurrentBeamEnabled at its previous value.
            Log.WriteException("Error updating toolbar state", "InternalError", "ToolbarViewModel", ex);
         }
      }

      private void xtMicroscopeManager_CurrentBeamTypeChanged(object sender, EventArgs e)
      {
         // Going through the setter raises CurrentBeam; while connected, the setter also writes
         // the same beam back to the manager.
         CurrentBeam = xtMicroscopeManager.CurrentBeamType;
      }
   }
}

/*
 * Lets the user list, check, add and remove GDI assembly entries held in XtAppSettings, mirroring
 * config.GdiEntries in an observable collection of GdiEntryViewModel rows. Each row calls back
 * into Test or Remove. Add prompts for a DLL, loads it through GenericInterfaceFactory to read its
 * properties, and only then records it in the settings. Every public action catches its
 * exceptions, logs them and shows the message through IMessageService, so errors do not propagate
 * to the caller or the bound command.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Logging;
using RENDARIO.Applications.GenericInterfaceFactory;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class GdiConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept in step with config.GdiEntries by hand: the constructor copies it once, and Add and
        /// Remove change both lists together.
        /// </summary>
        private readonly ObservableCollection<GdiEntryViewModel> entries = new ObservableCollection<GdiEntryViewModel>();
        private readonly XtAppSettings config;
        private readonly IMessageService messageService;
        private ICommand addCommand;

        public GdiConfigurationViewModel(XtAppSettings config, IMessageService messageService)
        {
            this.config = config;
            this.messageService = messageService;
            foreach (var e in config.GdiEntries)
            {
                entries.Add(new GdiEntryViewModel(e, this));
            }
        }

        public ObservableCollection<GdiEntryViewModel> Entries
        {
            get { return entries; }
        }

        /// <summary>
        /// Public entry point used by a row's TestCommand; the name returned by the private
        /// overload is discarded here.
        /// </summary>
        public void Test(GdiEntry entry)
        {
            try
            {
                Test(entry.AssemblyPath);
            }
            catch (Exception e)
            {
                Log.WriteException("Error while testing a GDI entry.", "InternalError", "GdiConfigurationViewModel", e);
                messageService.ShowMessage(
                    e.Message, "Error while testing a GDI entry.", ShowMessageButtons.OK, ShowMessageImage.Error);
            }
        }

        /// <summary>
        /// Loads the assembly as a setup activity, shows its company, name, version, detector type
        /// and interface version in a "GDI Properties" message, and returns its name. Any load or
        /// property failure throws out of here before a message is shown, which is what Add relies
        /// on to reject a bad file.
        /// </summary>
        private string Test(string assemblyPath)
        {
            var factory = new GenericInterfaceFactory();
            var activity = factory.CreateSetupActivity(assemblyPath);
            var name = activity.Name;
            var message = string.Format(
                "Company: {0}\nName: {1}\nVersion: {2}\nType: {3}\nInterface Version: {4}",
                activity.Company,
                name,
                activity.Version,
                activity.DetectorType,
                activity.GdiVersion());
            // The activity is disposed only when it implements IDisposable, and only after all its
            // properties have been read into the message.
            var disposable = activity as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            messageService.ShowMessage(message, "GDI Properties");
            return name;
        }

        public void Remove(GdiEntryViewModel entryVM)
        {
            try
            {
                // The settings are changed first: if this throws, the catch runs and the displayed
                // row stays, so the two lists stay in agreement.
                config.GdiEntries.Remove(entryVM.GdiEntry);
                entries.Remove(entryVM);
            }
            catch (Exception e)
            {
                Log.WriteException("Error while removing a GDI entry.", "InternalError", "GdiConfigurationViewModel", e);
                messageService.ShowMessage(
                    e.Message, "Error while removing a GDI entry.", ShowMessageButtons.OK, ShowMessageImage.Error);
            }
        }

        public void Add()
        {
            try
            {
                var results = messageService.PromptForOpenFile(
                    "Select the GDI assembly",
                    null,
                    string.Empty,
                    "GDI Assembly (*.dll)|*.dll",
                    "dll");
                // A cancelled dialog leaves both the settings and the list untouched.
                if (results.Result == PromptResult.OK)
                {
                    // Will throw exception if invalid assembly.
                    var name = Test(results.SelectedFilename);
                    // Save config only if assembly test comes out clean. (Exception if assembly is bad.)
                    var entry = config.Add(results.SelectedFilename, name);
                    entries.Add(new GdiEntryViewModel(entry, this));
                }
            }
            catch (Exception e)
            {
                Log.WriteException("Error while adding a GDI entry.", "InternalError", "GdiConfigurationViewModel", e);
                messageService.ShowMessage(e.Message, "Error while adding a GDI entry.", ShowMessageButtons.OK, ShowMessageImage.Error);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding gets the same
                // command object.
                return addCommand = addCommand ?? new RelayCommand(param => this.Add());
            }
        }
    }
}

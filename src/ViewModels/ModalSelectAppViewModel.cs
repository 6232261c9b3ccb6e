using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Model;
using Draberia.Services;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Lists the running applications to pick one for a connection rule, or browses for an
    /// executable. Closes with IsOk and SelectedPath set once one is chosen.
    /// </summary>
    internal class ModalSelectAppViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private RelayCommand<ProcessData> _selectCommand;
        private RelayCommand _browseCommand;
        private RelayCommand _cancelCommand;

        internal ModalSelectAppViewModel(IEventAggregator eventAggregator, IDialogService dialogService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            Processes = GetRunningProcesses();
        }

        public bool IsOk { get; set; }

        public string SelectedPath { get; private set; }

        public List<ProcessData> Processes { get; }

        public ICommand SelectCommand => _selectCommand ?? (_selectCommand = new RelayCommand<ProcessData>(process => Select(process.Path)));

        public ICommand BrowseCommand => _browseCommand ?? (_browseCommand = new RelayCommand(ExecuteBrowseCommand));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(() => _eventAggregator.Publish(new ModalCloseEvent(this))));

        /// <summary>
        /// One entry per executable, by name. Processes whose main module cannot be read (system
        /// processes, or those of other users without elevation) are left out.
        /// </summary>
        private static List<ProcessData> GetRunningProcesses()
        {
            var processes = new List<ProcessData>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        processes.Add(new ProcessData(process.ProcessName, process.MainModule.FileName));
                    }
                    catch
                    {
                        // No access to this process's main module: it is left out.
                    }
                }
            }

            return processes
                .GroupBy(p => p.Path, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First())
                .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        private void ExecuteBrowseCommand()
        {
            // A cancelled dialog leaves the modal open.
            string path = _dialogService.BrowseForFile($"{TranslationService.GetValue("Application")} (*.exe)|*.exe",
                TranslationService.GetValue("BrowseForApplication"),
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            if (path != null)
            {
                Select(path);
            }
        }

        private void Select(string path)
        {
            SelectedPath = path;
            IsOk = true;
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}

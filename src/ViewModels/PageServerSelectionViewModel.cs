/*
 * Lets the user pick servers in up to two phases. The entry phase ends with Next, which disables
 * the chosen entry and switches to phase two to pick the exit. Back undoes that switch. Change
 * publishes ServerLocationChanged with true and the chosen ids, and Cancel publishes it with false
 * and nulls. Selection is highlighted per country: every country is cleared first, then the one
 * whose Id matches the city Id's first two characters is marked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Draberia.Common;
using Draberia.Enums;
using Draberia.Events;
using Draberia.Interfaces;
using Draberia.Model;

namespace Draberia.ViewModels
{
	internal class PageServerSelectionViewModel : ObservableObject
	{
		private IEventAggregator _eventAggregator;
		private RelayCommand _cancelCommand;
		private RelayCommand _changeCommand;
		private RelayCommand _backCommand;
		private RelayCommand _nextCommand;
		private DataModel _newExitServer;
		private DataModel _newEntryServer;
		private bool _isPhaseTwo;

		internal PageServerSelectionViewModel(IEventAggregator eventAggregator, List<CountryModel> locations, CityModel entryServer, CityModel exitServer, ConnectionMode connectionMode)
		{
			this._eventAggregator = eventAggregator;
			Locations = locations;
			EntryServer = entryServer;
			ExitServer = exitServer;
			ConnectionMode = connectionMode;

			// In manual multi-hop the entry's country is highlighted first. Any other mode
			// highlights the exit's country.
			if (connectionMode == ConnectionMode.MultiHopManual)
			{
				SetSelectionOnCountry(entryServer);
			}
			else
			{
				SetSelectionOnCountry(exitServer);
			}
		}

		public List<CountryModel> Locations { get; set; }

		public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand));

		public ICommand ChangeCommand => _changeCommand ?? (_changeCommand = new RelayCommand(ExecuteChangeCommand, CanExecuteChangeCommand));

		public ICommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));

		public ICommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(ExecuteNextCommand, CanExecuteNextCommand));

		public CityModel EntryServer { get; }

		public CityModel ExitServer { get; }

		public DataModel NewEntryServer
		{
			get => _newEntryServer;
			set
			{
				_newEntryServer = value;
				OnPropertyChanged(nameof(NewEntryServer));
				// Refreshing the command's state makes Next re-evaluate as soon as the entry
				// changes. The exit setter does the same for Change.
				_nextCommand?.RaiseCanExecuteChanged();
			}
		}

		public DataModel NewExitServer
		{
			get => _newExitServer;
			set
			{
				_newExitServer = value;
				OnPropertyChanged(nameof(NewExitServer));
				_changeCommand?.RaiseCanExecuteChanged();
			}
		}

		public ConnectionMode ConnectionMode { get; set; }

		public bool IsPhaseTwo
		{
			get => _isPhaseTwo;
			set
			{
				_isPhaseTwo = value;
				OnPropertyChanged(nameof(IsPhaseTwo));
			}
		}

		/// <summary>
		/// Change needs an exit that is set and isn't a whole country, since only a city can be
		/// applied.
		/// </summary>
		private bool CanExecuteChangeCommand()
		{
			return NewExitServer != null && !(NewExitServer is CountryModel);
		}

		private void ExecuteChangeCommand()
		{
			// Passes null ids for any side that was never chosen.
			_eventAggregator.Publish(new ServerLocationChanged(true, NewExitServer?.Id, NewEntryServer?.Id));
		}

		private void ExecuteCancelCommand()
		{
			_eventAggregator.Publish(new ServerLocationChanged(false, null, null));
		}

		private bool CanExecuteNextCommand()
		{
			return NewEntryServer != null && !(NewEntryServer is CountryModel);
		}

		private void ExecuteNextCommand()
		{
			// The chosen entry is marked disabled while the exit is picked. Back enables it again.
			NewEntryServer.IsEnabled = false;
			// An exit picked before Back that is now the entry can no longer be applied.
			if (NewExitServer == NewEntryServer)
			{
				NewExitServer = null;
			}
			IsPhaseTwo = true;
			SetSelectionOnCountry(ExitServer);
		}

		private void ExecuteBackCommand()
		{
			if (IsPhaseTwo)
			{
				NewEntryServer.IsEnabled = true;
				IsPhaseTwo = false;
				// Only reachable in phase two, where Next has already required a non-country
				// entry, so this cast holds. The entry stays chosen, as the entry tree still shows
				// it selected.
				SetSelectionOnCountry((CityModel) NewEntryServer);
			}
		}

		private void SetSelectionOnCountry(CityModel cityModel)
		{
			// Locations must be non-null here, since the list is enumerated before the
			// null-conditional lookup below.
			Locations.OfType<CountryModel>().ToList().ForEach(x => { x.IsSelected = false; });

			if (cityModel != null)
			{
				// For example, an Id of "DEFRA" looks up country "DE". An Id of two or fewer
				// characters is used whole, and a country with no match is left unselected.
				var countryId = cityModel.Id.Length > 2 ? cityModel.Id.Substring(0, 2) : cityModel.Id;
				var country = Locations?.FirstOrDefault(x => x.Id == countryId);

				if (country != null)
				{
					country.IsSelected = true;
				}
			}
		}
	}
}

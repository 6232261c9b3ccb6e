/*
 * Holds fixed error texts for a modal, each set once in the constructor. The two visibility flags
 * are derived from whether ErrorCode and ButtonText are empty. Only OK closes the modal; the extra
 * button publishes OpenUrlEvent and leaves it open.
 */
using System.Windows.Input;
using Draberia.Common;
using Draberia.Events;
using Draberia.Interfaces;

namespace Draberia.ViewModels
{
    /// <summary>
    /// Error dialog: title, message, an optional support code and an optional extra button that
    /// opens a link. OK closes it.
    /// </summary>
    internal class ModalErrorViewModel : ObservableObject, IModal
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly string _buttonLink;
        private RelayCommand _okCommand;
        private RelayCommand _buttonCommand;

        internal ModalErrorViewModel(IEventAggregator eventAggregator, string title, string message, string errorCode, string buttonText = null, string buttonLink = null)
        {
            _eventAggregator = eventAggregator;
            Title = title;
            Message = message;
            ErrorCode = errorCode;
            ButtonText = buttonText;
            _buttonLink = buttonLink;
        }

        /// <summary>
        /// Set to true by OK, the only command here that closes the modal.
        /// </summary>
        public bool IsOk { get; set; }

        public string Title { get; }

        public string Message { get; }

        public string ErrorCode { get; }

        /// <summary>
        /// A null code and an empty string both give false and hide the code line.
        /// </summary>
        public bool IsErrorCodeVisible => !string.IsNullOrEmpty(ErrorCode);

        public string ButtonText { get; }

        public bool IsButtonVisible => !string.IsNullOrEmpty(ButtonText);

        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(ExecuteOkCommand));

        public ICommand ButtonCommand => _buttonCommand ?? (_buttonCommand = new RelayCommand(() => _eventAggregator.Publish(new OpenUrlEvent(_buttonLink))));

        private void ExecuteOkCommand()
        {
            // Set before publishing, so a close handler reads true.
            IsOk = true;
            _eventAggregator.Publish(new ModalCloseEvent(this));
        }
    }
}

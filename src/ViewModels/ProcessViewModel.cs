/*
 * Caliburn.Micro screen named "Process" whose Title setter notifies bound views of every change.
 */
using Caliburn.Micro;

namespace seldanix.ViewModels
{
    class ProcessViewModel:Screen
    {
        public ProcessViewModel()
        {
            base.DisplayName = "Process";
        }

        private string title;

        public string Title
        {
            get { return title; }
            set { title = value; NotifyOfPropertyChange(() => Title); }
        }
    }
}

/*
 * Describes a session participant by email address and gives it two commands. Each command only
 * passes this participant to a static event, so confirmation and removal are left to subscribers.
 */
using ZenneNo.Shared;
using System;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace ZenneNo
{
    public class Participant
    {
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public Uri Icon { get; set; }

        /// <summary>
        /// Kept out of data-contract serialization, so only the address, display name and icon are
        /// serialised.
        /// </summary>
        [IgnoreDataMember]
        public ICommand ConfirmRemoveCommand { get; set; }

        [IgnoreDataMember]
        public ICommand RemoveCommand { get; set; }


        public static event Action<Participant> OnConfirmRemoveParticipant;
        public static event Action<Participant> OnRemoveParticipant;

        /// <summary>
        /// The display name starts as the email address.
        /// </summary>
        public Participant(string emailAddress)
        {
            EmailAddress = emailAddress;
            DisplayName = emailAddress;
            ConfirmRemoveCommand = new DelegateCommand(RemoveUserConfirmation);
            RemoveCommand = new DelegateCommand(RemoveUser);
        }

        private void RemoveUserConfirmation(object param)
        {
            OnConfirmRemoveParticipant?.Invoke(this);
        }

        private void RemoveUser(object param)
        {
            OnRemoveParticipant?.Invoke(this);
        }
    }
}

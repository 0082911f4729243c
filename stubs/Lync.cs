// Stand-in for the Lync / Skype for Business client SDK (Microsoft.Lync.Model): the client is a host
// program that is not rebuilt here. It keeps what is published on the own contact, signed in as the
// user of this machine, and holds the conversations that the client would have.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Microsoft.Lync.Model.Conversation;

namespace Microsoft.Lync.Model
{
    public enum ContactAvailability
    {
        Free = 3500,
        Busy = 6500
    }

    // The first four stand at the values of PublishableContactInformationType that publish them.
    public enum ContactInformationType
    {
        Availability,
        ActivityId,
        PersonalNote,
        Location,
        DisplayName
    }

    public enum PublishableContactInformationType
    {
        Availability,
        ActivityId,
        PersonalNote,
        LocationName
    }

    public class LyncClient
    {
        private static readonly LyncClient client = new LyncClient();

        /// <summary>
        /// sideBySide is ignored and the one shared instance comes back; the real SDK throws
        /// ClientNotFoundException when no Lync client is running.
        /// </summary>
        public static LyncClient GetClient(bool sideBySide)
        {
            return client;
        }

        public Self Self { get; } = new Self();

        public ConversationManager ConversationManager { get; } = new ConversationManager();

        public IList<DelegatorClient> DelegatorClients { get; } = new List<DelegatorClient>();
    }

    public class Self
    {
        public Contact Contact { get; } = new Contact();

        /// <summary>
        /// Runs synchronously and calls callback before returning, unlike the real asynchronous
        /// publication.
        /// </summary>
        public IAsyncResult BeginPublishContactInformation(IDictionary<PublishableContactInformationType, object> values, AsyncCallback callback, object state)
        {
            Task publish = new Task(s =>
            {
                foreach (KeyValuePair<PublishableContactInformationType, object> value in values)
                {
                    Contact.Information[(ContactInformationType)value.Key] = value.Value;
                }
            }, state);
            publish.RunSynchronously();
            callback?.Invoke(publish);
            return publish;
        }
    }

    public class Contact
    {
        internal readonly ConcurrentDictionary<ContactInformationType, object> Information = new ConcurrentDictionary<ContactInformationType, object>();

        internal Contact()
        {
            Information[ContactInformationType.Availability] = ContactAvailability.Free;
            Information[ContactInformationType.DisplayName] = Environment.UserName;
            // Uri is built from this machine's user and domain here, where the real SDK gives the
            // signed-in account's SIP address.
            Uri = "sip:" + Environment.UserName + "@" + Environment.UserDomainName.ToLowerInvariant();
        }

        public string Uri { get; }

        public object GetContactInformation(ContactInformationType type)
        {
            object value;
            return Information.TryGetValue(type, out value) ? value : null;
        }
    }

    public class DelegatorClient
    {
        public ConversationManager ConversationManager { get; } = new ConversationManager();
    }
}

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityTypes
    {
        InstantMessage,
        AudioVideo
    }

    public enum ModalityState
    {
        Invalid,
        Connected
    }

    public class Modality
    {
        public ModalityState State { get; set; }
    }

    public class Conversation
    {
        public IDictionary<ModalityTypes, Modality> Modalities { get; } = new Dictionary<ModalityTypes, Modality>();
    }

    public class ConversationManagerEventArgs : EventArgs
    {
    }

    // Removing a conversation from Conversations raises ConversationRemoved, as the client does when a call ends.
    public class ConversationManager
    {
        public ConversationManager()
        {
            Conversations.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    ConversationRemoved?.Invoke(this, new ConversationManagerEventArgs());
                }
            };
        }

        public ObservableCollection<Conversation> Conversations { get; } = new ObservableCollection<Conversation>();

        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;
    }
}

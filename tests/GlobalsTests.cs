/*
 * Checks Globals against the Lync stub: what setLyncStatus and setLyncLocation leave published on
 * the own contact, when HasAudioCall finds a connected audio call, and how CheckAllReg, GetKey and
 * SetKey treat stored settings. Each test gets a new instance that points Globals.lc at the one
 * shared client. Dispose empties that client's conversations and delegators and deletes the three
 * settings the tests write, but published contact values carry over between tests.
 */
using System;
using System.Collections.Generic;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Xunit;

// The tests share Globals' static state and the one Lync client of the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelraDor.Tests
{
    public class GlobalsTests : IDisposable
    {
        private readonly LyncClient lc = LyncClient.GetClient(false);

        public GlobalsTests()
        {
            // As MainWindow.Window_Loaded joins them.
            Globals.lc = lc;
        }

        public void Dispose()
        {
            // ObservableCollection.Clear raises Reset rather than Remove, so no
            // ConversationRemoved handler runs during cleanup.
            lc.ConversationManager.Conversations.Clear();
            lc.DelegatorClients.Clear();
            foreach (string name in new[] { "WrapTime", "StartMinimized", "PublishLocation" })
            {
                Globals.MyRegKey.DeleteValue(name, false);
            }
        }

        /// <summary>
        /// Gives null for any type not yet published, as the stub's GetContactInformation does.
        /// </summary>
        private object Published(ContactInformationType type)
        {
            return lc.Self.Contact.GetContactInformation(type);
        }

        /// <summary>
        /// One modality per conversation lets each case set the modality type and state on their
        /// own.
        /// </summary>
        private static Conversation Call(ModalityTypes modality, ModalityState state)
        {
            Conversation conversation = new Conversation();
            conversation.Modalities[modality] = new Modality { State = state };
            return conversation;
        }

        [Fact]
        public void BreakThenReadyPublishesAvailabilityActivityAndNote()
        {
            Globals.setLyncStatus(ContactAvailability.Busy, "On a Break", "On Break");
            Assert.Equal(ContactAvailability.Busy, Published(ContactInformationType.Availability));
            Assert.Equal("On a Break", Published(ContactInformationType.ActivityId));
            Assert.Equal("On Break", Published(ContactInformationType.PersonalNote));

            Globals.setLyncStatus(ContactAvailability.Free, "Ready for Call", "Available");
            Assert.Equal(ContactAvailability.Free, Published(ContactInformationType.Availability));
            Assert.Equal("Ready for Call", Published(ContactInformationType.ActivityId));
            // myStatus is expected to follow the third argument, the note.
            Assert.Equal("Available", Globals.myStatus);
        }

        [Fact]
        public void SameAvailabilityIsNotPublishedAgain()
        {
            // Boxed once so that Assert.Same can tell this object from a newly boxed Busy; it is
            // published straight through the stub, not through Globals.
            object current = ContactAvailability.Busy;
            lc.Self.BeginPublishContactInformation(
                new Dictionary<PublishableContactInformationType, object> { { PublishableContactInformationType.Availability, current } }, null, null);

            Globals.setLyncStatus(ContactAvailability.Busy, "Wrapping Up", "Wrapping Up");

            // A new publication would have put a new boxed value in its place.
            Assert.Same(current, Published(ContactInformationType.Availability));
            Assert.Equal("Wrapping Up", Published(ContactInformationType.ActivityId));
        }

        [Fact]
        public void EmptyActivityAndNoteAreLeftOut()
        {
            Globals.setLyncStatus(ContactAvailability.Busy, "On a Break", "On Break");
            // With an empty activity and note, availability moves to Free while the activity and
            // note from the call above stay.
            Globals.setLyncStatus(ContactAvailability.Free, "", "");

            Assert.Equal(ContactAvailability.Free, Published(ContactInformationType.Availability));
            Assert.Equal("On a Break", Published(ContactInformationType.ActivityId));
            Assert.Equal("On Break", Published(ContactInformationType.PersonalNote));
        }

        [Fact]
        public void LocationIsPublishedAndAnEmptyOneIsNot()
        {
            Globals.setLyncLocation("Lyon, ARA, FR");
            // The empty location is expected to leave the Lyon value published under Location.
            Globals.setLyncLocation("");

            Assert.Equal("Lyon, ARA, FR", Published(ContactInformationType.Location));
        }

        [Fact]
        public void AudioCallIsFoundInOwnOrDelegatorConversations()
        {
            // Starts false because Dispose cleared any conversations and delegators added by
            // earlier tests.
            Assert.False(Globals.HasAudioCall());

            lc.ConversationManager.Conversations.Add(Call(ModalityTypes.InstantMessage, ModalityState.Connected));
            // Neither a connected instant-message call nor an unconnected audio modality counts.
            lc.ConversationManager.Conversations.Add(Call(ModalityTypes.AudioVideo, ModalityState.Invalid));
            Assert.False(Globals.HasAudioCall());

            DelegatorClient delegator = new DelegatorClient();
            delegator.ConversationManager.Conversations.Add(Call(ModalityTypes.AudioVideo, ModalityState.Connected));
            lc.DelegatorClients.Add(delegator);
            Assert.True(Globals.HasAudioCall());

            lc.DelegatorClients.Clear();
            // With the delegators gone, a connected audio call in the own conversations is found
            // too.
            lc.ConversationManager.Conversations.Add(Call(ModalityTypes.AudioVideo, ModalityState.Connected));
            Assert.True(Globals.HasAudioCall());
        }

        [Fact]
        public void CheckAllRegWritesDefaultsWhereAbsentAndKeepsSetValues()
        {
            // Clears the three settings first, so CheckAllReg finds WrapTime set and the other two
            // absent.
            Dispose();
            Globals.SetKey("WrapTime", "45");

            Globals.CheckAllReg();

            // WrapTime keeps its set 45, while the absent StartMinimized and PublishLocation get
            // the defaults 0 and 1.
            Assert.Equal("45", Globals.GetKey("WrapTime"));
            Assert.Equal("0", Globals.GetKey("StartMinimized"));
            Assert.Equal("1", Globals.GetKey("PublishLocation"));
        }

        [Fact]
        public void GetKeyGivesBackWhatSetKeyWroteAndEmptyForNone()
        {
            Globals.SetKey("StartMinimized", "1");

            Assert.Equal("1", Globals.GetKey("StartMinimized"));
            // A name never written reads back as an empty string, not null.
            Assert.Equal("", Globals.GetKey("NeverSet"));
        }
    }
}
